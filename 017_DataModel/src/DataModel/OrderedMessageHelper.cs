/*
 * Converts op messages between object form and a byte stream in which each message is a raw
 * MessageInfo header followed by a payload whose length depends on its PayloadKind.
 * InboundMessageQueue reads headers itself, then skips payloads with AdvancePastPayload or decodes
 * and applies them with UnpackPayloadAdvanceAndApply. DumbLocalMessageQueue keeps ops as objects:
 * it applies them with JankyApply, and OpAsArray writes the header and then the payload with
 * JankyWrite. Fixed-size ops travel as raw unmanaged struct bytes, while variable-sized and
 * external ops start with a ushort byte count so a reader can step over them without decoding. The
 * four kind switches cover the same kinds, so a new PayloadKind needs a case in each or its
 * default branch throws.
 */
using System;
using System.Runtime.InteropServices;
using static BrSerialize;
using Bounce.Unmanaged;
using Unity.Collections;

namespace DataModel
{
    public static class OrderedMessageHelper
    {
        /// <summary>
        /// Kind values 0 to 127 count as history ops and 128 and above do not.
        /// </summary>
        internal const int UNCOMMITTED_SPLIT = 128;
        
        /// <summary>
        /// The kind is compared by its byte value, so a kind of 3 gives true and a kind of 130
        /// gives false.
        /// </summary>
        public static bool IsHistoryOp(PayloadKind kind) => (byte)kind < UNCOMMITTED_SPLIT;

        /// <summary>
        ///  WARNING: You better have a derefence context ready for this before you call this or you will segfault.
        /// </summary>
        public static unsafe MessageInfo UnpackInfo(byte* dataPtr)
        {
            // The header is taken by reinterpreting the first sizeof(MessageInfo) bytes at the
            // pointer as the struct, with no length check; InboundMessageQueue.PushImpl checks the
            // array is at least that long and pins it before calling this.
            var info = (MessageInfo*)(dataPtr);
            return *info;
        } 
        
        public static MessageInfo UnpackInfoAndAdvance(Reader reader)
        {
            reader.Read(out MessageInfo info);
            return info;
        }

        private static T UnpackTypedPayloadAndAdvance<T>(Reader reader) where T : unmanaged
        {
            // Fixed-size payloads are read as their raw struct bytes, matching writer.Write in
            // JankyWrite and the sizeof that PayloadKindToSize returns for the kind.
            reader.Read(out T payload);
            return payload;
        }
        
        /// <summary>
        /// size is the value of the ushort prefix, which covers the prefix and the body, and
        /// Deserialize asserts that the reader moved exactly that far.
        /// </summary>
        private static T UnpackVariableSizedPayloadAndAdvance<T>(Reader reader, out int size) where T : VariableSizedOp, new()
        {
            // variable size data needs to be deserialized, which makes it hard to skip past, so we have a sub-protocol
            return VariableSizedOp.Deserialize<T>(reader, out size);
        }

        /// <summary>
        /// The MessageInfo header followed by the raw payload, as UnpackRawAndAdvance reads them back.
        /// </summary>
        public static unsafe byte[] PackAsByteArray(MessageInfo info, byte[] payload)
        {
            // The header sits at offset 0 and the payload right after it; a 5-byte payload behind
            // a 16-byte header, for instance, would give a 21-byte array with the payload starting
            // at index 16.
            var data = new byte[sizeof(MessageInfo) + payload.Length];
            // The header is written as its in-memory bytes, the same layout UnpackInfo
            // reinterprets from a pointer.
            MemoryMarshal.Write(data, in info);
            payload.CopyTo(data, sizeof(MessageInfo));
            return data;
        }

        public static void UnpackRawAndAdvance(Reader reader, out byte[] payload, out MessageInfo info)
        {
            // After the header, the payload length is measured from the kind on a cloned reader,
            // so this reader still sits at the payload start when the bytes are copied.
            info = UnpackInfoAndAdvance(reader);
            var byteLength = PayloadKindToSize(info.Kind, reader);
            payload = new byte[byteLength];
            // For variable-sized and external kinds the copy starts at their leading ushort, so
            // the prefix is part of the returned payload.
            reader.ReadBytesInto(payload, byteLength);
        }

        public static void AdvancePastPayload(MessageInfo info, Reader reader)
        {
            // The header must already have been read so the reader sits at the payload start;
            // InboundMessageQueue uses this both for local commits and when scanning for a global
            // id.
            var byteLength = PayloadKindToSize(info.Kind, reader);
            reader.SkipBytes(byteLength);
        }

        /// <summary>
        /// InboundMessageQueue reads the next header straight after this returns, so each case has
        /// to consume exactly its own payload from the reader.
        /// </summary>
        public static ApplyResult UnpackPayloadAdvanceAndApply(ExternalSyncManager externalSyncManager, Board board,
            MessageInfo info, Reader reader)
        {
            // Every op applied here receives a default ClientGuid, whereas JankyApply passes the
            // host's guid.
            ClientGuid remote = default; // this doesn't appear to matter to anyone, null great
            switch (info.Kind)
            {
                // The board's result is returned unchanged; on AreaNotLoaded InboundMessageQueue
                // stops and keeps this message and the ones after it for a later pass.
                case PayloadKind.AddAsset:            return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<AddAssetOp>(reader));
                case PayloadKind.AddAssets:           return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<AddAssetsOp>(reader));
                case PayloadKind.DeleteAssetsInSelection:
                    return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<DeleteAssetsInSelectionOp>(reader));
                case PayloadKind.Copy:                return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<CopyOp>(reader));
                case PayloadKind.PasteCopied:         return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<PasteCopiedOp>(reader));
                case PayloadKind.Undo:                return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<UndoOp>(reader));
                case PayloadKind.Redo:                return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<RedoOp>(reader));
                case PayloadKind.DeleteSingleAsset:   return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<DeleteSingleAssetOp>(reader));
                case PayloadKind.ScriptState:         return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<ScriptStateOp>(reader));
                // Variable-sized kinds go through VariableSizedOp.Deserialize, which reads the
                // size prefix and then the body; the size is dropped here.
                case PayloadKind.PasteDataPart:       return board.ApplyOp(info, remote, UnpackVariableSizedPayloadAndAdvance<PasteDataPartOp>(reader, out _));
                case PayloadKind.RemoveHideVolume:    return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<RemoveHideVolumeOp>(reader));
                case PayloadKind.SetHideVolumeState:  return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<SetHideVolumeStateOp>(reader));
                case PayloadKind.SetAtmosphereBlock:  return board.ApplyOp(info, remote, UnpackVariableSizedPayloadAndAdvance<SetAtmosphereBlock>(reader, out _));
                case PayloadKind.SetTextBlock:        return board.ApplyOp(info, remote, UnpackVariableSizedPayloadAndAdvance<SetTextBlock>(reader, out _));
                case PayloadKind.SetCinematicBlock:   return board.ApplyOp(info, remote, UnpackVariableSizedPayloadAndAdvance<SetCinematicBlock>(reader, out _));
                case PayloadKind.RemoveGmBlock:       return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<RemoveGmBlockOp>(reader));
                case PayloadKind.AddFog:              return board.ApplyOp(info, remote, UnpackTypedPayloadAndAdvance<FogRegionOp>(reader));
                // External ops are handed to the ExternalSyncManager along with the reader and are
                // reported as Ok whatever it does.
                case PayloadKind.ExternalOp:
                    externalSyncManager.DeliverExternalOp(info, remote, reader);
                    return ApplyResult.Ok;
                default:
                    throw new Exception("Unknown message type " + info.Kind);
            }
        }

        /// <summary>
        /// Fixed-size kinds take their struct size; the variable-sized and external kinds take a
        /// ushort read from the front of the payload.
        /// </summary>
        private static unsafe int PayloadKindToSize(PayloadKind kind, in Reader srcReader)
        {
            //temp clone to peek at any variable sized data
            var clone = Reader.Clone(srcReader);
            // Reading happens on the clone, so srcReader keeps its position and callers can still
            // copy or skip from the payload start.
            switch (kind)
            {
                case PayloadKind.AddAsset:            return sizeof(AddAssetOp);
                case PayloadKind.AddAssets:           return sizeof(AddAssetsOp);
                case PayloadKind.DeleteAssetsInSelection: return sizeof(DeleteAssetsInSelectionOp);
                case PayloadKind.Undo:                return sizeof(UndoOp);
                case PayloadKind.Redo:                return sizeof(RedoOp);
                case PayloadKind.Copy:                return sizeof(CopyOp);
                case PayloadKind.PasteCopied:         return sizeof(PasteCopiedOp);
                case PayloadKind.DeleteSingleAsset:   return sizeof(DeleteSingleAssetOp);
                case PayloadKind.ScriptState:         return sizeof(ScriptStateOp);
                // VariableSizedOp.Serialize writes this ushort counting its own two bytes, so
                // skipping this many bytes passes over the prefix and the body together.
                case PayloadKind.PasteDataPart:       return VariableSizedOp.ReadSize(clone);
                case PayloadKind.RemoveHideVolume:    return sizeof(RemoveHideVolumeOp);
                case PayloadKind.SetHideVolumeState:  return sizeof(SetHideVolumeStateOp);
                case PayloadKind.SetAtmosphereBlock:  return VariableSizedOp.ReadSize(clone);
                case PayloadKind.SetTextBlock:        return VariableSizedOp.ReadSize(clone);
                case PayloadKind.SetCinematicBlock:   return VariableSizedOp.ReadSize(clone);
                case PayloadKind.RemoveGmBlock:       return sizeof(RemoveGmBlockOp);
                case PayloadKind.AddFog:              return sizeof(FogRegionOp);
                case PayloadKind.ExternalOp:
                    clone.Read<ushort>(out var payloadSize);
                    return payloadSize;
                default:
                    throw new Exception("Unknown message type " + kind);
            }
        }



        /// <summary>
        /// Applies an op kept in object form by DumbLocalMessageQueue, casting it to the type its
        /// kind names and passing hostId as the client guid; an object of a different type throws
        /// InvalidCastException.
        /// </summary>
        public static ApplyResult JankyApply(Board board, MessageInfo info, ClientGuid hostId, object op)
        {
            switch (info.Kind)
            {
                // Fixed-size ops are unmanaged structs boxed by DumbLocalMessageQueue.Push, so
                // each cast unboxes a copy of the stored value.
                case PayloadKind.AddAsset:
                    return board.ApplyOp(info, hostId, (AddAssetOp)op);
                case PayloadKind.AddAssets:
                    return board.ApplyOp(info, hostId, (AddAssetsOp)op);
                case PayloadKind.DeleteAssetsInSelection:
                    return board.ApplyOp(info, hostId, (DeleteAssetsInSelectionOp)op);
                case PayloadKind.Copy:
                    return board.ApplyOp(info, hostId, (CopyOp)op);
                case PayloadKind.PasteCopied:
                    return board.ApplyOp(info, hostId, (PasteCopiedOp)op);
                case PayloadKind.Undo:
                    return board.ApplyOp(info, hostId, (UndoOp)op);
                case PayloadKind.Redo:
                    return board.ApplyOp(info, hostId, (RedoOp)op);
                case PayloadKind.DeleteSingleAsset:
                    return board.ApplyOp(info, hostId, (DeleteSingleAssetOp)op);
                case PayloadKind.ScriptState:
                    return board.ApplyOp(info, hostId, (ScriptStateOp)op);
                // Variable-sized ops are VariableSizedOp subclasses, so the cast passes along the
                // stored instance itself.
                case PayloadKind.PasteDataPart:
                    return board.ApplyOp(info, hostId, (PasteDataPartOp)op);
                case PayloadKind.RemoveHideVolume:
                    return board.ApplyOp(info, hostId, (RemoveHideVolumeOp)op);
                case PayloadKind.SetHideVolumeState:
                    return board.ApplyOp(info, hostId, (SetHideVolumeStateOp)op);
                case PayloadKind.SetAtmosphereBlock:
                    return board.ApplyOp(info, hostId, (SetAtmosphereBlock)op);
                case PayloadKind.SetTextBlock:
                    return board.ApplyOp(info, hostId, (SetTextBlock)op);
                case PayloadKind.SetCinematicBlock:
                    return board.ApplyOp(info, hostId, (SetCinematicBlock)op);
                case PayloadKind.RemoveGmBlock:
                    return board.ApplyOp(info, hostId, (RemoveGmBlockOp)op);
                case PayloadKind.AddFog:
                    return board.ApplyOp(info, hostId, (FogRegionOp)op);
                case PayloadKind.ExternalOp:
                {
                    // PushExternalOp stores the handler and its op together in this tuple, letting
                    // the handler deliver an op type this switch knows nothing about.
                    var (handler, opPayload) = (Tuple<OpHandlerBase, object>)op;
                    handler.Deliver(info, hostId, opPayload);
                    return ApplyResult.Ok;
                }
                default:
                    throw new Exception("Unknown message type " + info.Kind);
            }
        }
        
        public static void JankyWrite(MessageInfo info, object op, Writer writer)
        {
            // Only the payload is written here; OpAsArray writes the header first, giving the
            // header-then-payload layout the readers above expect.
            switch (info.Kind)
            {
                // Fixed-size ops go out as raw struct bytes, so their length equals the sizeof
                // PayloadKindToSize returns for the kind.
                case PayloadKind.AddAsset:
                    writer.Write((AddAssetOp)op);
                    break;
                case PayloadKind.AddAssets:
                    writer.Write((AddAssetsOp)op);
                    break;
                case PayloadKind.DeleteAssetsInSelection:
                    writer.Write((DeleteAssetsInSelectionOp)op);
                    break;
                case PayloadKind.Copy:
                    writer.Write((CopyOp)op);
                    break;
                case PayloadKind.PasteCopied:
                    writer.Write((PasteCopiedOp)op);
                    break;
                case PayloadKind.Undo:
                    writer.Write((UndoOp)op);
                    break;
                case PayloadKind.Redo:
                    writer.Write((RedoOp)op);
                    break;
                case PayloadKind.DeleteSingleAsset:
                    writer.Write((DeleteSingleAssetOp)op);
                    break;
                case PayloadKind.ScriptState:
                    writer.Write((ScriptStateOp)op);
                    break;
                case PayloadKind.PasteDataPart:
                    ((PasteDataPartOp)op).Serialize(writer);
                    break;
                case PayloadKind.RemoveHideVolume:
                    writer.Write((RemoveHideVolumeOp)op);
                    break;
                case PayloadKind.SetHideVolumeState:
                    writer.Write((SetHideVolumeStateOp)op);
                    break;
                case PayloadKind.SetAtmosphereBlock:
                    ((SetAtmosphereBlock)op).Serialize(writer);
                    break;
                case PayloadKind.SetTextBlock:
                    ((SetTextBlock)op).Serialize(writer);
                    break;
                case PayloadKind.SetCinematicBlock:
                    ((SetCinematicBlock)op).Serialize(writer);
                    break;
                case PayloadKind.RemoveGmBlock:
                    writer.Write((RemoveGmBlockOp) op);
                    break;
                case PayloadKind.AddFog:
                    writer.Write((FogRegionOp) op);
                    break;
                case PayloadKind.ExternalOp:
                {
                    var (handler, opPayload) = (Tuple<OpHandlerBase, object>)op;
                    // The handler writes its own bytes; PayloadKindToSize expects them to start
                    // with a ushort byte count.
                    handler.Send(writer, opPayload);
                    break;
                }
                default:
                    throw new Exception("Unknown message type " + info.Kind);
            }
        }
    }
}
