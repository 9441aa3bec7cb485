using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static BrSerialize;

namespace Tests017
{
    /// <summary>
    /// A test board as Board.CreateTestBoard makes it, with a host that orders the local ops and
    /// sends them back committed, as the game's host link does over the network.
    /// </summary>
    internal sealed class TestBoard : IHostLink<DumbLocalMessageQueue>, System.IDisposable
    {
        public static readonly Client Local = new Client(0);
        /// <summary>A 2 by 1 tile, half a unit high.</summary>
        public static readonly NGuid Tile = MakePlaceable(new NGuid(new uint4(17, 1, 0, 1)), PlaceableKind.Tile, new Bounds(new Vector3(1f, 0.25f, 0.5f), new Vector3(2f, 0.5f, 1f)));
        public static readonly NGuid Prop = MakePlaceable(new NGuid(new uint4(17, 2, 0, 1)), PlaceableKind.Prop, new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(0.5f, 1f, 0.5f)));
        /// <summary>A prop whose script runs all its assets' scripts, so each placed one has a script state.</summary>
        public static readonly NGuid ScriptedProp = MakePlaceable(new NGuid(new uint4(17, 3, 0, 1)), PlaceableKind.Prop, new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(0.5f, 1f, 0.5f)), scripted: true);

        public readonly TestBoardPresentation Presentation = new TestBoardPresentation();
        public readonly Board Board;
        /// <summary>Another player's board, given the same committed ops, when asked for.</summary>
        public readonly Board Remote;
        private readonly TestBoardPresentation _remotePresentation;
        private readonly ExternalSyncManager _externalSyncManager;
        private ulong _globalId;

        public TestBoard(bool withRemote = false)
        {
            Board = Board.CreateTestBoard(Local, Presentation);
            _externalSyncManager = ExternalSyncManager.RegisterProvidersAndCreateLocked(Board, _ => { });
            if (!withRemote) return;
            _remotePresentation = new TestBoardPresentation();
            Remote = Board.CreateTestBoard(new Client(1), _remotePresentation);
        }

        public static NGuid MakePlaceable(NGuid id, PlaceableKind kind, Bounds colliderBounds, bool scripted = false)
        {
            using var builder = new BlobBuilder(Allocator.Temp);
            ref var placeable = ref builder.ConstructRoot<PlaceableData>();
            PlaceableData.ConstructDummyPlaceable(builder, ref placeable, id);
            placeable.Kind = kind;
            placeable.ColliderBoundsBound = colliderBounds;
            if (scripted)
            {
                ref var script = ref builder.Allocate(ref placeable.StateMachineScript);
                Spaghet.Compiler.CompileResults.ConstructRunAll(builder, ref script.Compiled);
                builder.Allocate(ref script.Menus, 0);
            }
            var blob = builder.CreateBlobAssetReference<PlaceableData>(Allocator.Persistent);
            AssetDb.Placeables[id] = blob.TakeView();
            return id;
        }

        public ClientGuid HostClientGuid => default;

        public void RegisterReceiver(IOpReceiver board) { }

        /// <summary>Gives each op the next global id and queues it back to the board.</summary>
        public void SubmitToHost(DumbLocalMessageQueue msgQueue)
        {
            foreach (var op in msgQueue.Ops)
            {
                var bytes = msgQueue.OpAsArray(op);
                using var native = new NativeArray<byte>(bytes, Allocator.Temp);
                var reader = new Reader();
                reader.Reset(native, 0);
                OrderedMessageHelper.UnpackRawAndAdvance(reader, out var payload, out var info);
                var committed = new MessageInfo { Ids = new HistoryIds(++_globalId, info.Ids.LocalHistoryId), Kind = info.Kind, Client = info.Client };
                var header = NativeHelpers.UnmanagedToByteArray(committed);
                var data = new byte[header.Length + payload.Length];
                header.CopyTo(data, 0);
                payload.CopyTo(data, header.Length);
                InboundMessageQueue.Push(Board, 1, data);
                if (Remote != null) InboundMessageQueue.Push(Remote, 1, data);
            }
        }

        /// <summary>
        /// One frame applies the queued local ops and sends them, the next applies the host's
        /// committed copies.
        /// </summary>
        public void Step()
        {
            for (var i = 0; i < 2; i++)
            {
                Frame(Board, _externalSyncManager);
                if (Remote != null) Frame(Remote, null);
                // The host's answer comes after the copy's clipboard text is made, as it does over
                // the network; a copy is committed only once that thread is done.
                var copied = Board.GetMostRecentCopied_LocalOnly();
                var wait = System.Diagnostics.Stopwatch.StartNew();
                while (copied != null && copied.String == null && wait.ElapsedMilliseconds < 5000)
                    System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>A frame of the game: the board updated, then materialized.</summary>
        private void Frame(Board board, ExternalSyncManager syncManager)
        {
            var result = board.Update(this, syncManager);
            Assert.True(result == BoardUpdateResult.Success, $"{result}: {board.LastException}");
            result = board.Materialize();
            Assert.True(result == BoardUpdateResult.Success, $"{result}: {board.LastException}");
        }

        /// <summary>The enabled committed placeables of the local client in the zones around the origin.</summary>
        public List<(short3 zone, NGuid assetId, Placeable placeable)> Placed() => Placed(Board);

        public static List<(short3 zone, NGuid assetId, Placeable placeable)> Placed(Board board)
        {
            var result = new List<(short3, NGuid, Placeable)>();
            var sets = new List<IAssetSet>();
            for (short x = -3; x <= 3; x++)
            for (short y = -1; y <= 1; y++)
            for (short z = -3; z <= 3; z++)
            {
                if (!board.TryGetZone(x, y, z, out var zone)) continue;
                sets.Clear();
                zone.ProvideActiveAssetSets(sets);
                foreach (var set in sets)
                {
                    if (!(set is ClientZoneData data) || data.Client != Local) continue;
                    var assets = data.Placeables.ActiveAsArray();
                    var index = 0;
                    foreach (var layout in data.ActiveLayouts)
                    {
                        for (var i = 0; i < layout.AssetCount; i++, index++)
                        {
                            if (!layout.IsDisabled && !assets[index].DisabledBy.IsSet)
                                result.Add((new short3(x, y, z), layout.AssetId, assets[index]));
                        }
                    }
                }
            }
            return result;
        }

        public void Dispose()
        {
            Board.Dispose();
            Presentation.Dispose();
            Remote?.Dispose();
            _remotePresentation?.Dispose();
        }
    }
}
