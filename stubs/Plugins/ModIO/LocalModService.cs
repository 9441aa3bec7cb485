// Stand-in helper for the mod.io plug-in: the service, kept in memory for the run: the signed-in user, the mods with
// their profiles, media, metadata and files. Uploaded files are zipped from their folder and served by LocalModFileServer.
// The user is the settings MODIO_USER_ID (default 1) and MODIO_USERNAME (default "player") from the environment.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ModIO
{
    internal static class LocalModService
    {
        sealed class StoredMod
        {
            public ModProfile Profile;
            public Texture2D Logo;
            public readonly List<KeyValuePair<string, Texture2D>> Gallery = new List<KeyValuePair<string, Texture2D>>();
            public readonly List<KeyValuePair<string, string>> Metadata = new List<KeyValuePair<string, string>>();
        }

        static readonly object s_Lock = new object();
        static readonly Dictionary<long, StoredMod> s_Mods = new Dictionary<long, StoredMod>();
        static long s_LastModId;
        static long s_LastFileId;
        static long s_LastSubmission;

        internal static bool Initialized;
        internal static bool SignedIn;
        internal static ProgressHandle CurrentUploadHandle;

        internal static UserProfile LocalUser => new UserProfile
        {
            userId = long.TryParse(Environment.GetEnvironmentVariable("MODIO_USER_ID"), out long id) ? id : 1,
            username = Environment.GetEnvironmentVariable("MODIO_USERNAME") is string name && name.Length > 0 ? name : "player"
        };

        /// <summary>Null if the call may go ahead, else why not.</summary>
        internal static string Refusal(bool needsUser)
        {
            if (!Initialized) return "The plug-in has not been initialized.";
            if (needsUser && !SignedIn) return "No user is signed in.";
            return null;
        }

        internal static ResultAnd<ModProfile> GetMod(ModId modId)
        {
            lock (s_Lock)
            {
                string refusal = Refusal(false);
                if (refusal != null) return new ResultAnd<ModProfile>(Result.Failure(refusal), default);
                return s_Mods.TryGetValue(modId.id, out StoredMod mod)
                    ? new ResultAnd<ModProfile>(Result.Success, Snapshot(mod))
                    : new ResultAnd<ModProfile>(Result.Failure($"No mod with id {modId.id}."), default);
            }
        }

        /// <summary>The mods matching the filter, one page of them; onlyOwn for the signed-in user's creations,
        /// otherwise the public mods and the user's own.</summary>
        internal static ResultAnd<ModPage> Search(SearchFilter filter, bool onlyOwn)
        {
            lock (s_Lock)
            {
                string refusal = Refusal(onlyOwn);
                if (refusal != null) return new ResultAnd<ModPage>(Result.Failure(refusal), default);
                long me = SignedIn ? LocalUser.userId : -1;
                IEnumerable<ModProfile> found = s_Mods.Values.Select(Snapshot)
                    .Where(p => onlyOwn ? p.creator.userId == me : p.visible || p.creator.userId == me)
                    .Where(p => filter.tags.All(t => p.tags != null && p.tags.Contains(t)))
                    .Where(p => filter.searchPhrases.All(s => Contains(p.name, s) || Contains(p.summary, s) || Contains(p.description, s)))
                    .Where(p => filter.users.Count == 0 || filter.users.Contains(p.creator.userId))
                    .Where(p => filter.showMatureContent || p.maturityOptions == MaturityOptions.None);
                found = filter.SortBy == SortModsBy.Name
                    ? found.OrderBy(p => p.name, StringComparer.OrdinalIgnoreCase).ThenBy(p => p.id.id)
                    : found.OrderBy(p => p.dateAdded).ThenBy(p => p.id.id);
                List<ModProfile> all = found.ToList();
                if (!filter.GetIsAscending()) all.Reverse();
                int size = Math.Max(filter.GetPageSize(), 0);
                var page = new ModPage
                {
                    modProfiles = all.Skip(filter.GetPageIndex() * size).Take(size).ToArray(),
                    totalSearchResultsFound = all.Count
                };
                return new ResultAnd<ModPage>(Result.Success, page);
            }
        }

        internal static ResultAnd<ModId> Create(CreationToken token, ModProfileDetails details)
        {
            lock (s_Lock)
            {
                string refusal = Refusal(true)
                                 ?? (token == null || token.used ? "The creation token is missing or already used." : null)
                                 ?? (string.IsNullOrWhiteSpace(details?.name) ? "A mod needs a name." : null)
                                 ?? (string.IsNullOrWhiteSpace(details.summary) ? "A mod needs a summary." : null)
                                 ?? (details.logo == null ? "A mod needs a logo." : null);
                if (refusal != null) return new ResultAnd<ModId>(Result.Failure(refusal), default);
                token.used = true;
                var id = new ModId(++s_LastModId);
                string nameId = NameId(details.name);
                var mod = new StoredMod
                {
                    Profile = new ModProfile
                    {
                        id = id,
                        nameId = nameId,
                        profilePageUrl = LocalModFileServer.BaseUrl + "m/" + nameId,
                        status = ModStatus.Accepted,
                        visible = true,
                        tags = Array.Empty<string>(),
                        dateAdded = ++s_LastSubmission,
                        creator = LocalUser
                    }
                };
                s_Mods[id.id] = mod;
                Apply(mod, details);
                return new ResultAnd<ModId>(Result.Success, id);
            }
        }

        internal static Result Edit(ModProfileDetails details)
        {
            lock (s_Lock)
            {
                string refusal = Own(details?.modId, out StoredMod mod);
                if (refusal != null) return Result.Failure(refusal);
                Apply(mod, details);
                return Result.Success;
            }
        }

        /// <summary>Stores the logo and the gallery images (named as PNGs), replacing ones of the same name.</summary>
        internal static Result UploadMedia(ModProfileDetails details)
        {
            lock (s_Lock)
            {
                string refusal = Own(details?.modId, out StoredMod mod);
                if (refusal == null && details.images != null && (details.imagesNames == null || details.imagesNames.Length != details.images.Length))
                    refusal = "Each gallery image needs a name.";
                if (refusal != null) return Result.Failure(refusal);
                if (details.logo != null) mod.Logo = details.logo;
                for (int i = 0; details.images != null && i < details.images.Length; i++)
                {
                    string name = Path.GetFileNameWithoutExtension(details.imagesNames[i]) + ".png";
                    mod.Gallery.RemoveAll(g => g.Key == name);
                    mod.Gallery.Add(new KeyValuePair<string, Texture2D>(name, details.images[i]));
                }
                return Result.Success;
            }
        }

        internal static Result DeleteMedia(ModId modId, string[] filenames)
        {
            lock (s_Lock)
            {
                string refusal = Own(modId, out StoredMod mod);
                if (refusal != null) return Result.Failure(refusal);
                mod.Gallery.RemoveAll(g => filenames.Contains(g.Key));
                return Result.Success;
            }
        }

        internal static Result AddMetadata(ModId modId, IEnumerable<KeyValuePair<string, string>> metadata)
        {
            lock (s_Lock)
            {
                string refusal = Own(modId, out StoredMod mod);
                if (refusal != null) return Result.Failure(refusal);
                mod.Metadata.AddRange(metadata);
                return Result.Success;
            }
        }

        internal static Result DeleteMetadata(ModId modId, IEnumerable<KeyValuePair<string, string>> metadata)
        {
            lock (s_Lock)
            {
                string refusal = Own(modId, out StoredMod mod);
                if (refusal != null) return Result.Failure(refusal);
                foreach (KeyValuePair<string, string> pair in metadata.ToList()) mod.Metadata.Remove(pair);
                return Result.Success;
            }
        }

        /// <summary>Zips the folder's contents and makes it the mod's current file.</summary>
        internal static Result UploadModfile(ModfileDetails details, ProgressHandle handle)
        {
            lock (s_Lock)
            {
                string refusal = Own(details?.modId, out StoredMod mod)
                                 ?? (string.IsNullOrEmpty(details.directory) || !Directory.Exists(details.directory) ? "The mod file folder does not exist: " + details.directory : null);
                if (refusal != null)
                {
                    handle.Failed = true;
                    return Result.Failure(refusal);
                }
                byte[] zip;
                try
                {
                    using var stream = new MemoryStream();
                    ZipFile.CreateFromDirectory(details.directory, stream);
                    zip = stream.ToArray();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    handle.Failed = true;
                    return Result.Failure("The mod file could not be read: " + e.Message);
                }
                long fileId = ++s_LastFileId;
                mod.Profile.modfile = new Modfile
                {
                    id = fileId,
                    version = details.version,
                    changelog = details.changelog,
                    metadata = details.metadata,
                    downloadBinaryUrl = LocalModFileServer.Publish($"files/{mod.Profile.id.id}/{fileId}.zip", zip)
                };
                handle.Progress = 1f;
                handle.Completed = true;
                return Result.Success;
            }
        }

        static string Own(ModId? modId, out StoredMod mod)
        {
            mod = null;
            string refusal = Refusal(true);
            if (refusal != null) return refusal;
            if (modId == null || !s_Mods.TryGetValue(modId.Value.id, out mod)) return $"No mod with id {modId?.id.ToString() ?? "(none)"}.";
            if (mod.Profile.creator.userId != LocalUser.userId) return "The mod belongs to another user.";
            return null;
        }

        static void Apply(StoredMod mod, ModProfileDetails details)
        {
            ref ModProfile p = ref mod.Profile;
            if (details.visible.HasValue) p.visible = details.visible.Value;
            if (details.name != null) p.name = details.name;
            if (details.summary != null) p.summary = details.summary;
            if (details.description != null) p.description = details.description;
            if (details.homepage_url != null) p.homePageUrl = details.homepage_url;
            if (details.maturityOptions.HasValue) p.maturityOptions = details.maturityOptions.Value;
            if (details.communityOptions.HasValue) p.communityOptions = details.communityOptions.Value;
            if (details.tags != null) p.tags = (string[])details.tags.Clone();
            if (details.logo != null) mod.Logo = details.logo;
        }

        static ModProfile Snapshot(StoredMod mod)
        {
            ModProfile p = mod.Profile;
            p.tags = (string[])p.tags.Clone();
            p.metadataKeyValuePairs = mod.Metadata.ToArray();
            p.logoImageOriginal = new DownloadReference { filename = mod.Logo != null ? "logo.png" : null };
            p.galleryImagesOriginal = mod.Gallery.Select(g => new DownloadReference { filename = g.Key }).ToArray();
            return p;
        }

        static bool Contains(string text, string phrase) => text != null && text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>The name as an address segment ("My Mod!" gives "my-mod"), made unique.</summary>
        static string NameId(string name)
        {
            var sb = new StringBuilder();
            foreach (char c in name.ToLowerInvariant())
                if (char.IsLetterOrDigit(c)) sb.Append(c);
                else if (sb.Length > 0 && sb[sb.Length - 1] != '-') sb.Append('-');
            string baseId = sb.ToString().Trim('-');
            if (baseId.Length == 0) baseId = "mod";
            string nameId = baseId;
            for (int n = 2; s_Mods.Values.Any(m => m.Profile.nameId == nameId); n++) nameId = baseId + "-" + n;
            return nameId;
        }
    }
}
