// Stand-in for the game's server (stubs/Backend): the unique-creature requests of the websocket (the creatures a campaign keeps across its boards: made unique, listed, updated, given to players, taken off a board, deleted), fields in the order of the GarteTro types.
using System;
using System.Collections.Generic;

namespace BackendStandIn
{
    public sealed partial class SocketApi
    {
        /// <summary>
        /// The unique creature of that id in the subscribed campaign.
        /// </summary>
        UniqueCreature FindUnique(Guid creatureId) => _campaign?.Uniques.Find(u => u.CreatureId == creatureId);

        /// <summary>
        /// Api5ListUniqueCreaturesRequest: no fields. Response: Creatures (Api5UniqueCreature) of the
        /// subscribed campaign, ResCode (1 outside a campaign).
        /// </summary>
        void ListUniqueCreatures(WireWriter w)
        {
            w.Records(_campaign?.Uniques, WriteUnique).Int(_campaign != null ? 0 : 1);
            if (_campaign != null)
                Log($"{_user.Alias}: listed {_campaign.Uniques.Count} unique creature(s) of \"{_campaign.Alias}\"");
        }

        /// <summary>
        /// Api5AddUniqueCreatureRequest: CampaignId, Creature. Response: ResCode (1 not a member),
        /// UniqueCreatureId (the creature's id). The campaign keeps it from now on (again under the
        /// same id, it replaces it); on a board, it joined it now. Event Api5NewUniqueAdded (5/2):
        /// Creature, to the campaign.
        /// </summary>
        void AddUniqueCreature(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            var u = r.Present() ? ReadUnique(r) : null;
            if (c == null || u == null)
            {
                w.Int(1).Guid(Guid.Empty);
                return;
            }
            if (u.Location != null && u.Location.BoardId != Guid.Empty)
                u.DatetimeJoinedBoard = DateTime.UtcNow.ToString("O");
            c.Uniques.RemoveAll(o => o.CreatureId == u.CreatureId);
            c.Uniques.Add(u);
            Log($"{_user.Alias}: made creature {u.CreatureId} \"{u.Alias}\" unique in \"{c.Alias}\"");
            w.Int(0).Guid(u.CreatureId);
            ToCampaign(c, Event(5, 2).Record(u, WriteUnique));
        }

        /// <summary>
        /// Api3CampaignRemoveUniqueCreatureRequest (3/72): CampaignId, SessionId, UniqueCreatureId.
        /// Response: ResCode (1 no such creature). Event Api3UniqueRemoved (3/55): CreatureId.
        /// </summary>
        void RemoveUniqueCreature(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            var id = r.Guid();
            var removed = c != null && c.Uniques.RemoveAll(u => u.CreatureId == id) > 0;
            w.Int(removed ? 0 : 1);
            if (removed)
                ToCampaign(c, Event(3, 55).Guid(id));
        }

        /// <summary>
        /// The updates of one unique creature of the subscribed campaign, each answered with ResCode
        /// (1 no such creature) and followed by its event with the request's fields to the campaign:
        /// Api4 location (4/8: CreatureId, ForceSummon, Location; event 4/9 without ForceSummon), name
        /// (4/10), stats (4/12), colours (4/14: Colors, CreatureId), hide state (4/16), torch (4/18),
        /// flying (4/20), scales (4/24), active emotes (4/30: ActiveEmoteIds, CreatureId); Api5 link
        /// (5/3), control given to and taken from a user (5/13, 5/15: CampaignId, CreatureId, UserId;
        /// events CreatureId, UserId); Api3 leaving its board (3/26: BoardId, CampaignId, CreatureId,
        /// SessionId; its location event 4/9, the board cleared).
        /// </summary>
        void UpdateUniqueCreature(byte api, byte msg, WireReader r, WireWriter w)
        {
            Guid id;
            Action<UniqueCreature> apply;
            WireWriter e = Event(api, msg + 1);
            switch (api, msg)
            {
                case (4, 8):
                    id = r.Guid();
                    r.Bool();
                    var location = ReadLocation(r);
                    apply = u => u.Location = location;
                    e.Guid(id).Record(location, WriteLocation);
                    break;
                case (4, 10):
                    id = r.Guid();
                    var name = r.String();
                    apply = u => u.Alias = name;
                    e.Guid(id).String(name);
                    break;
                case (4, 12):
                    id = r.Guid();
                    var stats = r.Present() ? r.Bytes(81) : null;
                    apply = u => u.Stats = stats;
                    e.Guid(id).Record(stats, (w, b) => w.Bytes(b));
                    break;
                case (4, 14):
                    var colors = r.Present() ? r.Bytes(20) : null;
                    id = r.Guid();
                    apply = u => u.Colors = colors;
                    e.Record(colors, (w, b) => w.Bytes(b)).Guid(id);
                    break;
                case (4, 16):
                case (4, 18):
                case (4, 20):
                    id = r.Guid();
                    var state = r.Bool();
                    apply = msg == 16 ? u => u.ExplicitlyHidden = state : msg == 18 ? u => u.TorchState = state : u => u.Flying = state;
                    e.Guid(id).Bool(state);
                    break;
                case (4, 24):
                    id = r.Guid();
                    var scales = r.Long();
                    apply = u => u.PackedScales = scales;
                    e.Guid(id).Long(scales);
                    break;
                case (4, 30):
                    var emotes = r.Array<Guid>();
                    id = r.Guid();
                    apply = u => u.ActiveEmoteIds = emotes;
                    e.Array(emotes).Guid(id);
                    break;
                case (5, 3):
                    id = r.Guid();
                    var link = r.String();
                    apply = u => u.Link = link;
                    e.Guid(id).String(link);
                    break;
                case (5, 13):
                case (5, 15):
                    r.Guid();
                    id = r.Guid();
                    var userId = r.Guid();
                    apply = u => u.Owners = Array.FindAll(u.Owners ?? Array.Empty<Guid>(), o => o != userId);
                    if (msg == 13)
                        apply += u => u.Owners = [.. u.Owners, userId];
                    e.Guid(id).Guid(userId);
                    break;
                default: // (3, 26)
                    r.Guid();
                    r.Guid();
                    id = r.Guid();
                    r.Guid();
                    apply = u => u.Location = u.Location == null ? null : new Location { Pose = u.Location.Pose };
                    e = null;
                    break;
            }
            var found = FindUnique(id);
            w.Int(found != null ? 0 : 1);
            if (found == null)
                return;
            apply(found);
            ToCampaign(_campaign, e ?? Event(4, 9).Guid(id).Record(found.Location, WriteLocation));
        }

        static UniqueCreature ReadUnique(WireReader r)
        {
            var u = new UniqueCreature
            {
                ActiveEmoteIds = r.Array<Guid>(), ActiveMorphIndex = r.Byte(), Alias = r.String(),
                Colors = r.Present() ? r.Bytes(20) : null, CreatureId = r.Guid(), DatetimeJoinedBoard = r.String(),
            };
            var count = r.UShort();
            if (count != 0xFFFF)
            {
                u.EmoteOverrides = new List<(Guid, ushort)>();
                for (int i = 0; i < count; i++)
                    if (r.Present())
                        u.EmoteOverrides.Add((r.Guid(), r.UShort()));
            }
            (u.ExplicitlyHidden, u.Flying, u.Inventory, u.Link) = (r.Bool(), r.Bool(), r.String(), r.String());
            u.Location = ReadLocation(r);
            (u.MorphAssetIds, u.Owners, u.PackedScales) = (r.Array<Guid>(), r.Array<Guid>(), r.Long());
            u.Stats = r.Present() ? r.Bytes(81) : null;
            u.TorchState = r.Bool();
            return u;
        }

        static void WriteUnique(WireWriter w, UniqueCreature u)
        {
            w.Array(u.ActiveEmoteIds).Byte(u.ActiveMorphIndex).String(u.Alias).Record(u.Colors, (w, b) => w.Bytes(b))
             .Guid(u.CreatureId).String(u.DatetimeJoinedBoard)
             .Records(u.EmoteOverrides, (w, o) => w.Guid(o.EmoteId).UShort(o.SlotIndex))
             .Bool(u.ExplicitlyHidden).Bool(u.Flying).String(u.Inventory).String(u.Link).Record(u.Location, WriteLocation)
             .Array(u.MorphAssetIds).Array(u.Owners).Long(u.PackedScales).Record(u.Stats, (w, b) => w.Bytes(b)).Bool(u.TorchState);
        }

        static Location ReadLocation(WireReader r) => r.Present() ? new Location { BoardId = r.Guid(), Pose = r.Bytes(28) } : null;

        static void WriteLocation(WireWriter w, Location l) => w.Guid(l.BoardId).Bytes(l.Pose);
    }
}
