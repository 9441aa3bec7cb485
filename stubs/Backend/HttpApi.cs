// Stand-in for the game's server (stubs/Backend): the JSON requests of BackendHttpsRequests (PUT /api/<method>) and GET /api/ping.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace BackendStandIn
{
    public sealed class HttpApi
    {
        readonly Store _store;

        public HttpApi(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// Returns the JSON answer, or null for a method the client never calls.
        /// </summary>
        public string Handle(string method, string body)
        {
            using var doc = JsonDocument.Parse(string.IsNullOrEmpty(body) ? "{}" : body);
            var req = doc.RootElement;
            lock (_store.Lock)
            {
                switch (method)
                {
                    case "signin_via_steam": return SigninViaSteam(Str(req, "Alias"), Str(req, "SessionTicket"));
                    case "signin": return Signin(Str(req, "SignInName"), Str(req, "Password"));
                    case "signout": return Signout(Str(req, "SessionId"));
                    case "email_taken": return Taken(u => string.Equals(u.Email, Str(req, "Email"), StringComparison.OrdinalIgnoreCase));
                    case "signin_name_taken": return Taken(u => string.Equals(u.SignInName, Str(req, "SignInName"), StringComparison.OrdinalIgnoreCase));
                    case "signup": return Signup(Str(req, "Email"), Str(req, "Password"), Str(req, "SignInName"));
                    case "check_client": return Json(new Dictionary<string, object> { ["Success"] = true });
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The ticket is the Steamworks stand-in's: 16 bytes as upper-case hex, "STK1", the
        /// SteamID64 and the ticket handle, both little-endian. ResCode 2 is the client's "could not
        /// confirm ownership from steam", also given when the SteamID64 is no individual account of
        /// the public universe (universe in the top byte 1, account type in the next four bits 1), as
        /// Steam confirms no other.
        /// </summary>
        string SigninViaSteam(string alias, string ticketHex)
        {
            byte[] ticket;
            try { ticket = Convert.FromHexString(ticketHex ?? ""); }
            catch (FormatException) { ticket = Array.Empty<byte>(); }
            if (ticket.Length < 16 || Encoding.ASCII.GetString(ticket, 0, 4) != "STK1"
                || BinaryPrimitives.ReadUInt64LittleEndian(ticket.AsSpan(4, 8)) >> 52 != 0x011)
                return Json(new Dictionary<string, object> { ["Alias"] = alias, ["ResCode"] = 2, ["SessionId"] = "", ["UserIdNoncrit"] = "" });

            var steamId = BinaryPrimitives.ReadUInt64LittleEndian(ticket.AsSpan(4, 8));
            var user = _store.UserBySteamId(steamId, alias);
            var session = _store.NewSession(user);
            Log($"signin_via_steam: {user.Alias} (steam {steamId}) session {session}");
            return Json(new Dictionary<string, object>
            {
                ["Alias"] = user.Alias,
                ["ResCode"] = 0,
                ["SessionId"] = session.ToString("D"),
                ["UserIdNoncrit"] = user.Id.ToString("D"),
            });
        }

        /// <summary>
        /// ResCode 3 is the client's "username or password not recognised". SigninResponse holds the
        /// session as an NGuid, whose one field is a uint4 named Data, so it goes out in that shape.
        /// </summary>
        string Signin(string signInName, string password)
        {
            var user = _store.UserBySignInName(signInName);
            if (user == null || user.Password != password)
                return Json(new Dictionary<string, object> { ["Alias"] = "", ["ResCode"] = 3, ["SessionId"] = NGuidJson(Guid.Empty), ["UserIdNoncrit"] = "" });
            var session = _store.NewSession(user);
            Log($"signin: {user.Alias} session {session}");
            return Json(new Dictionary<string, object>
            {
                ["Alias"] = user.Alias,
                ["ResCode"] = 0,
                ["SessionId"] = NGuidJson(session),
                ["UserIdNoncrit"] = user.Id.ToString("D"),
            });
        }

        string Signout(string sessionId)
        {
            var removed = Guid.TryParse(sessionId, out var id) && _store.Sessions.Remove(id);
            return Json(new Dictionary<string, object> { ["Reason"] = removed ? "" : "Unknown session", ["Success"] = removed });
        }

        string Taken(Func<User, bool> match)
        {
            var taken = false;
            foreach (var u in _store.Users.Values)
                taken |= match(u);
            return Json(new Dictionary<string, object> { ["Reason"] = "", ["Success"] = true, ["Taken"] = taken });
        }

        string Signup(string email, string password, string signInName)
        {
            if (string.IsNullOrEmpty(signInName) || _store.UserBySignInName(signInName) != null)
                return Json(new Dictionary<string, object> { ["Reason"] = "Sign-in name taken", ["Success"] = false });
            var user = new User { Id = Guid.NewGuid(), Alias = signInName, SignInName = signInName, Email = email, Password = password };
            _store.Users.Add(user.Id, user);
            Log($"signup: {signInName}");
            return Json(new Dictionary<string, object> { ["Reason"] = "", ["Success"] = true });
        }

        static Dictionary<string, object> NGuidJson(Guid id)
        {
            var b = id.ToByteArray();
            return new Dictionary<string, object>
            {
                ["Data"] = new Dictionary<string, object>
                {
                    ["x"] = BitConverter.ToUInt32(b, 0),
                    ["y"] = BitConverter.ToUInt32(b, 4),
                    ["z"] = BitConverter.ToUInt32(b, 8),
                    ["w"] = BitConverter.ToUInt32(b, 12),
                },
            };
        }

        static string Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        static string Json(Dictionary<string, object> value) => JsonSerializer.Serialize(value);

        static void Log(string s) => Console.WriteLine("[http] " + s);
    }
}
