/*
 * Builds 28-byte messages aimed at one script: a 12-byte header (target id, expected op index,
 * kind) plus a 16-byte payload. Deliver switches on the kind and returns the payload handler's
 * result, or -1 for any kind without a handler.
 */
using System.Runtime.InteropServices;
using Spaghet.VM;
using Unity.Burst;
using Unity.Mathematics;

namespace Spaghet.Runtime
{
    [StructLayout(LayoutKind.Explicit, Size = 12 + 16)]
    [BurstCompile]
    public struct LocalMessageToScript
    {
        public enum MessageKind : ushort
        {
            Invalid,
            MenuChoice,
        }

        [FieldOffset(0)]
        public UniqueScriptId UniqueScriptId;

        [FieldOffset(8)]
        public ushort ExpectededOpIndex;

        [FieldOffset(10)]
        public MessageKind Kind;

        [FieldOffset(12)]
        public V128 Raw;
        
        /// <summary>
        /// Shares offset 12 with Raw, so writing either overwrites the other; Kind tells which view
        /// holds meaning.
        /// </summary>
        [FieldOffset(12)]
        public MenuChoice MenuChoice;

        public static LocalMessageToScript CreateMenuChoice(UniqueScriptId uniqueScriptId, ushort progressId, byte index)
        {
            return new LocalMessageToScript
            {
                UniqueScriptId = uniqueScriptId,
                ExpectededOpIndex = progressId,
                Kind = MessageKind.MenuChoice,
                MenuChoice = new MenuChoice{Index = index},
            };
        }

        public int Deliver(ref PrivateState privateState)
        {
            switch (Kind)
            {
                case MessageKind.MenuChoice:
                    return MenuChoice.Deliver(ref privateState);
            }

            return -1;
        }
    }

    public struct MenuChoice
    {
        public byte Index;

        public int Deliver(ref PrivateState privateState)
        {
            // Choice index 0 returns 1 and 255 returns 256.
            return Index+1;
        }
    }
}
