// The player's creature on the board (see Player.cs), when the command line asks for it: the game master on the board
// (--place-creature) places the first creature of the loaded content, as the creature tool places one, and prints the
// creatures the board shows once it is joined.
using System;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Start
{
    public sealed partial class Player
    {
        public bool PlaceCreature;
        int m_CreaturesSeen = -1;

        /// <summary>The creatures on the board, printed when their number changes; one placed at (1, 0, 1) if asked for.</summary>
        void Creatures()
        {
            if (CreaturePresenter.AllCreatureAssets.Count != m_CreaturesSeen)
            {
                m_CreaturesSeen = CreaturePresenter.AllCreatureAssets.Count;
                Console.WriteLine($"[Player] sees {m_CreaturesSeen} creature(s) on the board: {BounceMisc.Join(", ", CreaturePresenter.AllCreatureAssets, a => a.CreatureId.Value)}");
            }
            if (!PlaceCreature) return;
            using var creatures = AssetDb.Creatures.GetKeyArray(Allocator.Temp);
            if (creatures.Length > 0)
            {
                Console.WriteLine($"[Player] places creature {creatures[0]}");
                CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(creatures[0]), new float3(1, 0, 1), Quaternion.identity);
            }
            else
                Console.WriteLine("[Player] finds no creature in the loaded content");
            PlaceCreature = false;
        }
    }
}
