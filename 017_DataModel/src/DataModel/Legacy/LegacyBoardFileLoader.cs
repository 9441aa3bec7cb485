using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Collections;
using UnityEngine;
using Bounce;
using Bounce.ManagedCollections;
using LegacyDataModel.V4;

namespace DataModel.Legacy
{
    public static class LegacyBoardFileLoader
    {
        // Should only need to use for old boards before the new Package format was introduced
        public static PersistDeserializeResult LoadLegacyFromPersistenceFile(string boardPath,
            ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation, 
            IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider,
            IBoardModificationTracker boardModificationTracker,
            NativeArray<SubBoardMask> subBoardMasks,
            out Board board, out byte boardMatColorIndex,
            out AtmosphereData atmosphere, out float north, out WaterState waterState, out List<MarkerBlock> markers)
        {
            // Temp allocation, freed by the using block, so the list must not escape this method.
            using ( NativeList<byte> data = new NativeList<byte>(16384, Allocator.Temp) )
            {
                // Takes the legacy board, uncompresses it, redserializes it then loads it from the new format rather than from its current native structures.
                DecompressFileIntoNativeByteList(boardPath, data);

                Reader reader = new Reader();
                reader.Reset(data, 0);
                return DeserializeLegacyForPersistence(reader, creaturePresentation, hideVolumePresentation,
                    gmBlockPresentation, timeProvider, boardModificationTracker,
                    out board, out boardMatColorIndex, out atmosphere, out north, out waterState, out markers);
            }
        }

        private static PersistDeserializeResult DeserializeLegacyForPersistence(
            Reader reader, ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation,
            IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider,
            IBoardModificationTracker boardModificationTracker,
            out Board board, out byte boardMatColorIndex, out AtmosphereData atmosphere,
            out float north, out WaterState waterState, out List<MarkerBlock> markers)
        {
            // A short file is only logged; the header read that follows still runs.
            if (reader.Length < 8)
            {
                Debug.LogError("board data size is " + reader.Length.ToString() + ", something has gone wrong");
            }

            DeserializeBoardHeaderAndAdvance(reader,
                out uint version, out UInt64 persistedMostRecentId, out int activeHistoryLength);
            // Set first so board has a value on the newer-version path.
            board = default;

            // Upgrade
            if (version >= Board.VERSION)
            {
                boardMatColorIndex = 0;
                atmosphere = new AtmosphereData();
                north = 0;
                waterState = new WaterState();
                markers = null;
                return PersistDeserializeResult.NewerVersionError;
            }
            else
            {
                Debug.LogWarning("WILL NOW UPGRADE BOARD FORMAT VERSION FROM " + version.ToString() + " TO " +  Board.VERSION.ToString());
                
                // Turn Version XX Board to V4 Board
                var v4MaybeUpgraded = LegacyDataModel.V4.Board.DeserializeForPersistence(reader, version);

                // Turn V4 Board to current Board
                (board, boardMatColorIndex, atmosphere, north, waterState, markers) = Board.UpgradeFrom(
                    v4MaybeUpgraded, creaturePresentation, hideVolumePresentation,
                    gmBlockPresentation, timeProvider, boardModificationTracker,
                    activeHistoryLength);

                return PersistDeserializeResult.Success;
            }
        }
        
        private static void DeserializeBoardHeaderAndAdvance(
            Reader reader, out uint version, out ulong mostRecentGlobalId, out int activeHistoryLength)
        {
            // A little sanity check. A Random int sequence must be the first thing in the file, if it is not there's either a catastrophic deserialization bug or we have somehow deserialized from the wrong place (like the middle of the description or something)
            reader.Read(out uint fmtCheckCode);
            // Must match the first four bytes of the file; any other value fails hard before the
            // version is read.
            const uint shouldBe = Board.MAGIC_HEX;
            BDebug.AssertHard(fmtCheckCode == shouldBe, "Invalid format check-code {0}", fmtCheckCode);
            
            // After we know it's legit, read the version etc
            reader.Read(out version);
            reader.Read(out mostRecentGlobalId);
            reader.Read(out activeHistoryLength);
        }
        
        private static void DecompressFileIntoNativeByteList(string boardPath, NativeList<byte> nList)
        {
            // Disposing the GZipStream also closes the file stream it wraps.
            using (GZipStream zipStream = new GZipStream(File.OpenRead(boardPath), CompressionMode.Decompress))
            {
                zipStream.StreamIntoNativeByteList(nList);
            }
        }
    }
}
