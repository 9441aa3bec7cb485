/*
 * Models one board sector as a fixed 128-unit cube holding the zones that overlap it, and reads
 * and writes a sector's zones for saving. Writing happens in stages: zone prefixes are written
 * directly, then one job per zone appends its body, all chained because they share one writer, and
 * a separate job can add fog-of-war data as extension 0. Reading follows the same order: prefixes,
 * zone bodies as jobs, optional script state messages, then the fog extension if enough bytes
 * remain, and finally hide volumes and GM blocks are registered with the board. The returned
 * change kind is Placeable if any zone prefix was skipped, Additive if only additive changes were
 * seen, and Invalid otherwise.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static BrSerialize;
using Bounce;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

// ReSharper disable ArrangeTypeModifiers

#pragma warning disable 162

namespace DataModel
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
	public class Sector
	{
		/// <summary>
		/// Written before the version by SerializeSectorHeaderAndAppend and checked on read.
		/// </summary>
		public const uint MAGIC_HEX = 0xD1CEFACE;
		/// <summary>
		/// Marks the fog-of-war data after the zone bodies; it is written as a uint, which is the 4
		/// bytes counted by EXTENSION_HEADER_SIZE.
		/// </summary>
		public const uint EXTENSION0_HEX = 0xD1;
		public const int EXTENSION_HEADER_SIZE = 4;

		public readonly SubBoardSectorId Id;
		public readonly int Index;

		/// <summary>
		/// World-space bounds from CalcBoundsForBaseBoard; RegisterZone checks zones against them.
		/// </summary>
		public readonly MinMaxAABB AABB;

		private readonly List<Zone> _zones;
		public IReadOnlyList<Zone> Zones => _zones;

		static Sector()
		{
			BDebug.AssertHard(true, "It's time to upgrade the BoardUpgrader as it assumes that the Board class is v5.");
		}

		public Sector(SubBoardSectorId id, int index, int initialZonesCapacity)
		{
			Id = id;
			Index = index;

			AABB = CalcBoundsForBaseBoard(id);

			_zones = new List<Zone>(initialZonesCapacity);
		}

		/// <summary>
		/// A zone spanning several sectors can be registered with each of them; there is no
		/// duplicate check.
		/// </summary>
		public void RegisterZone(Zone zone)
		{
			var sectorBounds = new Bounds();
			sectorBounds.SetMinMax(AABB.Min, AABB.Max);

			BDebug.AssertHard(zone.Bounds.Intersects(sectorBounds), "Invalid attempt to register Zone[{0}] with Sector[{1}]", zone.Coord, Id);
			_zones.Add(zone);
		}

		/// <summary>
		/// Places sub-boards 512 apart and sectors 128 apart, then shifts by the offsets. For
		/// example, sub-board (0,0,0) with sector (1,0,2) gives a min of (-896, -512, -768) and a
		/// max 128 higher on each axis.
		/// </summary>
		private static MinMaxAABB CalcBoundsForBaseBoard(SubBoardSectorId id)
		{
			var (subBoard, sector) = id;

			const int subBoardSize = 512;
			const int sectorSize = 128;

			const int xzOffset = 1024;
			const int yOffset = 512;

			var (subBoardX, subBoardY, subBoardZ) = subBoard.ToCoord();
			var (sectorX, sectorY, sectorZ) = sector.ToCoord();

			var minX = subBoardX * subBoardSize + sectorX * sectorSize - xzOffset;
			var minY = subBoardY * subBoardSize + sectorY * sectorSize - yOffset;
			var minZ = subBoardZ * subBoardSize + sectorZ * sectorSize - xzOffset;

			var min = new float3(minX, minY, minZ);
			var max = min + new float3(sectorSize, sectorSize, sectorSize);

			return new MinMaxAABB { Min = min, Max = max };
		}

		/// <summary>
		/// Writes the zone count and every zone prefix on the calling thread, then chains one body
		/// job per zone. Each job depends on the previous one because all of them append to the
		/// same writer, so bodies land in zone order after all prefixes. The count is cast to
		/// ushort, which is the type DeserializeForPersistence reads back.
		/// </summary>
		public static JobHandle SerializeForPersistence(Writer writer, List<Zone.CollatedZoneData> zoneData, JobHandle collatedJobsHandle, JobHandle dependsOn)
		{
			var zoneCount = (ushort)zoneData.Count;
			writer.Write(zoneCount);

			for (var i = 0; i < zoneCount; i++)
			{
				Zone.SerializeZonePrefix(writer, zoneData[i]);
			}

			// The body jobs are built from the collated lists, so collation has to finish before
			// they are created.
			collatedJobsHandle.Complete();

			var dependency = dependsOn;
			for (var i = 0; i < zoneCount; i++)
			{
				var zone = zoneData[i];
				dependency = SerializeZoneBodies.Create (writer, zone.Placeables, zone.Layouts, zone.ScriptState, zone.ScriptIdHeads, zone.HideVolumes).Schedule (dependency);
			}

			return dependency;
		}

		/// <summary>
		/// Appends extension 0: the header, a ushort count of zones with fog data, then for each
		/// such zone its coord, a byte party count, and each party's data followed by its id.
		/// </summary>
		public struct SerializeExtension0Job : IJob
		{
			private Writer _writer;
			private GCHandle _gcHandle;

			/// <summary>
			/// The managed list is pinned through a GCHandle so the job struct can reach it; the
			/// handle is freed once Execute has taken the list.
			/// </summary>
			public static SerializeExtension0Job Create(Writer writer, List<Zone.CollatedZoneData> zoneData) => new SerializeExtension0Job { _writer = writer, _gcHandle = GCHandle.Alloc (zoneData) };

			public void Execute()
			{
				var list = (List<Zone.CollatedZoneData>)_gcHandle.Target;
				_gcHandle.Free();
				var zoneCount = list.Count;

				SerializeExtensionHeader0AndAppend (_writer);
				// Reserved now and patched at the end, because the number of zones with data is
				// known only after the loop.
				var countProxy = _writer.ReserveSpaceForUnmanaged<ushort>();

				var partiesWithData = 0;
				for (var zoneI = 0; zoneI < zoneCount; zoneI++)
				{
					var zd				  = list[zoneI];
					var fowDataPerParty	  = zd.FowData;
					var fowDataPerPartyLen = (fowDataPerParty?.Length ?? 0);
					// Zones with null or empty fog data are left out entirely and are not counted.
					var isValidForWriting = fowDataPerPartyLen > 0;

					if (!isValidForWriting)
						continue;

					var fowDataPerPartyLength = fowDataPerParty.Length;
					_writer.Write(zd.Coord);
					var countOfPartiesForZoneProxy = _writer.ReserveSpaceForUnmanaged<byte>();
					byte serializedPartyCountForZone = 0;
					for (var fowDataI = 0; fowDataI < fowDataPerPartyLength; fowDataI++)
					{
						var party	 = fowDataPerParty[fowDataI];
						var partyId	 = party.Item1;
						// The party id is written only when SerializeV0 reports that it wrote
						// data, so the byte count matches the entries the reader finds.
						if (party.Item2.SerializeV0(_writer))
						{
							// store key/party id:
							_writer.Write(partyId);
							serializedPartyCountForZone++;
						}
					}
					countOfPartiesForZoneProxy.SetValue(serializedPartyCountForZone);
					// Counts zones rather than parties; the reader takes this value as the number
					// of zones with fog data.
					partiesWithData++;
				}
				countProxy.SetValue((ushort)partiesWithData);
			}
		}

		/// <summary>
		/// Writes placeables, layouts, script state, then the script id heads only when script
		/// state is non-empty, then hide volumes; a reader has to follow the same order and
		/// condition.
		/// </summary>
		[BurstCompile]
		private struct SerializeZoneBodies : IJob
		{
			private Writer _writer;
			private NativeList<SerializedPlaceable> _placeables;
			private NativeList<SerializedPlaceableLayout> _layouts;
			private NativeList<PrivateState.Serialized> _scriptState;
			private NativeSharedIntArray _scriptIdHeads;
			private NativeArray<HideVolume> _hideVolumes;

			public static SerializeZoneBodies Create(Writer writer,
													 NativeList<SerializedPlaceable> placeables,
													 NativeList<SerializedPlaceableLayout> layouts,
													 NativeList<PrivateState.Serialized> scriptState,
													 NativeSharedIntArray scriptIdHeads,
													 NativeArray<HideVolume> hideVolumes) =>
				new SerializeZoneBodies
				{
					_writer = writer,
					_placeables = placeables,
					_layouts = layouts,
					_scriptState = scriptState,
					_scriptIdHeads = scriptIdHeads,
					_hideVolumes = hideVolumes,
				};

			public void Execute()
			{
				_writer.WriteCollection(_placeables);
				_writer.WriteCollection(_layouts);
				_writer.WriteCollection(_scriptState);

				if (_scriptState.Length != 0)
					_scriptIdHeads.SerializeAndAppend(_writer);

				_writer.WriteCollection(_hideVolumes);
			}
		}

		public static void SerializeSectorHeaderAndAppend(Writer writer, uint version)
		{
			writer.Write(MAGIC_HEX);
			writer.Write(version);
		}

		/// <summary>
		/// Fails the hard assert on a wrong check code before the version is read.
		/// </summary>
		public static void DeserializeSectorHeaderAndAdvance(Reader reader, out uint version)
		{
			reader.Read(out uint checkCode);

			BDebug.AssertHard(checkCode == MAGIC_HEX, "Invalid format check-code {0}", checkCode);
			reader.Read(out version);
		}

		private const int DEFAULT_STARTING_SAVE_BUFFER_SIZE = 512 * 1024;

		/// <summary>
		/// Reads a sector written by SerializeForPersistence, after its header has been read. Body
		/// jobs are completed before this returns; the returned handle combines only the hide
		/// volume jobs, which may still be running.
		/// </summary>
		public static unsafe (Sector sector, Board.ChangeKind changeKind, JobHandle jobHandle) DeserializeForPersistence(
			Board board,
			SubBoardSectorId subBoardSectorId, 
			NativeHashSet<NGuid> deletedHideVolumes,
			DictionaryList<ulong, Zone> boardZones,
			Reader reader,
			Board.DeserializeApproach approach)
		{
			reader.Read(out ushort zoneCount);

			var sector = board.GetSector(subBoardSectorId, zoneCount);
			// Starts as Invalid; a skipped zone sets it to Placeable, which later Additive results
			// never overwrite.
			var filledSector = Board.ChangeKind.Invalid;

			var zones = new List<Zone>(zoneCount);
			var zoneAssets = new List<GmDataAsset>(zoneCount);
			NativeHashMap<NGuid, PlaceableLoadState> existingPlaceableLoadStates = default;
			NativeList<JobHandle> handles;
			for (var i = 0; i < zoneCount; i++)
			{
				var (zone, gmDataAsset) = Zone.DeserializeZonePrefix(board, boardZones, reader, approach);
				// Skipped zones are left out of the body loop below, so zone indices from here on
				// refer only to kept zones.
				if (zone == null)
				{
					filledSector = Board.ChangeKind.Placeable;
					continue;
				}
				zones.Add(zone);
				zoneAssets.Add(gmDataAsset);
			}

			zoneCount = (ushort)zones.Count; // incase any where "null"

			NativeList<PlaceableLocalAssetData> localInternalPlaceableData = default;
			NativeList<PlaceableAssetCollider> placeableColliders = default;
			PlaceableManager.GetInternalPlaceableData(out localInternalPlaceableData, out existingPlaceableLoadStates, out placeableColliders);
			handles = new NativeList<JobHandle>(zoneCount, Allocator.Temp);
			try
			{
				for (var zoneI = 0; zoneI < zoneCount; zoneI++)
				{
					var (dependency, zoneChangeKind) = Zone.DeserializeBodyForPersistence (zones[zoneI], deletedHideVolumes, reader, default, approach);
					if (zoneChangeKind == Board.ChangeKind.Additive && filledSector != Board.ChangeKind.Placeable)
						filledSector = zoneChangeKind;
					handles.Add(dependency);
				}

				// Script state messages are read only with ApplyAdditively. Each one is recorded
				// with the modification tracker without marking the board modified, and is
				// delivered to its zone when that zone is present.
				if (approach == Board.DeserializeApproach.ApplyAdditively)
				{
					reader.Read(out bool includesScriptState);
					if (includesScriptState)
					{
						NativeArray<StateMessage> messages = default;
						reader.ReadCollection(out messages, Allocator.TempJob);
						for (var i = 0; i < messages.Length; i++)
						{
							ref readonly var message = ref messages.ElementReadOnlyRef(i);
							board.ModificationTracker.OnMessageDontMarkModified(subBoardSectorId, message);

							if (boardZones.TryGetValue(ZoneCode.Encode(message.QualifiedScriptId.ZoneCoord), out var zone))
								zone.ReceiveMessage(message, false);
						}

						messages.Dispose();
					}
				}

				const int defaultSerializeFowDataCount = 1;

				void TryDeserializeFowData(int expectedRemainingDataByteCount)
				{
					// Needs at least the 4-byte header plus one uint4-sized entry, 20 bytes in
					// all; with less, the data is treated as having no extension.
					if (expectedRemainingDataByteCount < Sector.EXTENSION_HEADER_SIZE + sizeof(uint4) * defaultSerializeFowDataCount) return;
					// A mismatched header has already consumed its four bytes when this returns.
					if (!Sector.DeserializeExtensionHeader0AndAdvance (reader)) return;

					reader.Read(out ushort zonesWithFowCount);
					for (int zoneI = 0; zoneI < zonesWithFowCount; zoneI++)
					{
						reader.Read(out Bounce.Mathematics.short3 zoneCoord);
						reader.Read(out byte partiesWithFowCount);

						var fowPerPartyBuffer = new SubkeyScanMap<int, PartyFowData>(64);
						for (int partyI = 0; partyI < partiesWithFowCount; partyI++)
						{
							PartyFowData.DeserializeV0(reader, out var fowData);
							reader.Read(out int partyId);
							fowPerPartyBuffer.Add(partyId, fowData);
						}

						if (board.TryGetZone(zoneCoord, out Zone zone))
						{
							zone.ReplaceFowData(fowPerPartyBuffer); 
							zone.GetAndClearFogModifiedState();
						}
						else
						{
							// Fog data for zones the board doesn't have is disposed here so its
							// native memory is not kept.
							var fowDatas = fowPerPartyBuffer.GetBuffer(out var remaining);
							for (int i = 0; i < remaining; i++)
							{
								fowDatas[i].Item2.Dispose();
							}
						}
					}
				}

				TryDeserializeFowData(expectedRemainingDataByteCount: reader.BytesRemaining);     // Attempt to read extension 0 if there's enough data left in the file buffer.

				// Finishes every body job before hide volumes and blocks are pushed; the list is
				// then cleared so it can collect the hide volume handles.
				JobHandle.CompleteAll(handles.AsArray());
				handles.Clear();

				// ExcludeThingsThatWillBeInAnAdditiveFile skips hide volumes, blocks and presenter
				// setup.
				if (approach != Board.DeserializeApproach.ExcludeThingsThatWillBeInAnAdditiveFile)
				{
					for (int zoneI = 0; zoneI < zoneCount; zoneI++)
					{
						var zone = zones[zoneI];
						var asset = zoneAssets[zoneI];

						var (hideDataDependency, wasHideVolumeChange) = Zone.PushHideVolumesToBoard (zone, forceDirty: true, markModified: false); // HideVolumes
						var wasBlockDeletedOrCreated = asset.RegisterGmBlocksWithBoard (board, markModified: false); // Blocks

						// A hide volume change or a block creation or deletion raises the result
						// to Additive unless it is already Placeable.
						if ((wasHideVolumeChange || wasBlockDeletedOrCreated) && filledSector != Board.ChangeKind.Placeable)
							filledSector = Board.ChangeKind.Additive;

						handles.Add(hideDataDependency);
					}

                    // If the board has an active presenter, hand it to every zone of this sector.
                    var boardPresenter = board.BoardPresentation;
                    if (boardPresenter != null)
                    {
						var time = board.Time;
						// Walks all zones registered with the sector, which may include zones
						// beyond the ones read here.
						var zoneList = sector._zones;
						foreach (var zone in zoneList)
						{
							zone.SetPresenter (boardPresenter, time);
						}
                    }
				}

				var completeDependency = JobHandle.CombineDependencies(handles.AsArray());

				return (sector, filledSector, completeDependency);
			}
			finally
			{
				// Only the list is freed; the combined handle returned above is a value and stays
				// usable.
				handles.Dispose();
			}
		}
		private static void SerializeExtensionHeader0AndAppend(Writer writer)
		{
			writer.Write(EXTENSION0_HEX);
		}
		private static bool DeserializeExtensionHeader0AndAdvance(Reader reader)
		{
			reader.Read(out uint extensionIdCheck);
			return extensionIdCheck == EXTENSION0_HEX;
		}

		/// <summary>
		/// Gives each zone the shared dependency and passes only created results to the collator,
		/// so zones that return no data are left out.
		/// </summary>
		public void CollateForPersistence(IZoneCollator zoneCollator, bool fullPersist, JobHandle dependsOn)
		{
			var activeZoneCount = _zones.Count;
			for (var i = 0; i < activeZoneCount; i++)
			{
				var zone = _zones[i];
				var zoneData = zone.CollectDataForSector(dependsOn, fullPersist);
				if (zoneData.IsCreated)
					zoneCollator.Add(zoneData);
			}
		}
	}
}
