// Stand-in helper for the mod.io plug-in: the service, kept in a folder on disk and read back on each call: the mods
// with their profiles and metadata (mods/<id>/mod.json), media (mods/<id>/media/, each image's raw pixel data, as the
// texture stand-in encodes no PNG) and files (mods/<id>/files/<file id>.zip, zipped from their folder and served by
// LocalModFileServer). The folder is the setting MODIO_DATA_DIR from the environment, default "mod.io" under
// Application.persistentDataPath; the signed-in user is MODIO_USER_ID (default 1) and MODIO_USERNAME (default "player"),
// kept signed in (user.json in the folder) until signed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace ModIO
{
    internal static class LocalModService
    {
        static readonly object s_Lock = new object();
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        /// <summary>The folder the mods are kept in, chosen when the plug-in is initialized.</summary>
        internal static string Folder;

        internal static bool Initialized => Folder != null;
        /// <summary>Kept in the folder (user.json, the signed-in user), as the plug-in keeps its user between runs.</summary>
        internal static bool SignedIn
        {
            get => Folder != null && File.Exists(UserFile);
            set
            {
                if (value) File.WriteAllText(UserFile, JsonSerializer.Serialize(LocalUser, s_Json));
                else File.Delete(UserFile);
            }
        }

        static string UserFile => Path.Combine(Folder, "user.json");
        internal static ProgressHandle CurrentUploadHandle;

        internal static UserProfile LocalUser => new UserProfile
        {
            userId = long.TryParse(Environment.GetEnvironmentVariable("MODIO_USER_ID"), out long id) ? id : 1,
            username = Environment.GetEnvironmentVariable("MODIO_USERNAME") is string name && name.Length > 0 ? name : "player"
        };

        /// <summary>Takes the folder from the settings; what it already holds is served from now on.</summary>
        internal static void Initialize()
        {
            string folder = Environment.GetEnvironmentVariable("MODIO_DATA_DIR");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Application.persistentDataPath, "mod.io");
            Directory.CreateDirectory(Path.Combine(folder, "mods"));
            lock (s_Lock) Folder = Path.GetFullPath(folder);
        }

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
                return Read(modId.id, out ModProfile mod)
                    ? new ResultAnd<ModProfile>(Result.Success, Answer(mod))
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
                IEnumerable<ModProfile> found = ReadAll().Select(Answer)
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
                List<ModProfile> mods = ReadAll().ToList();
                var id = new ModId(mods.Select(m => m.id.id).DefaultIfEmpty(0).Max() + 1);
                var mod = new ModProfile
                {
                    id = id,
                    nameId = NameId(details.name, mods),
                    status = ModStatus.Accepted,
                    visible = true,
                    tags = Array.Empty<string>(),
                    metadataKeyValuePairs = Array.Empty<KeyValuePair<string, string>>(),
                    galleryImagesOriginal = Array.Empty<DownloadReference>(),
                    dateAdded = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    creator = LocalUser
                };
                Apply(ref mod, details);
                Write(mod);
                return new ResultAnd<ModId>(Result.Success, id);
            }
        }

        internal static Result Edit(ModProfileDetails details)
        {
            lock (s_Lock)
            {
                string refusal = Own(details?.modId, out ModProfile mod);
                if (refusal != null) return Result.Failure(refusal);
                Apply(ref mod, details);
                Write(mod);
                return Result.Success;
            }
        }

        /// <summary>Stores the logo and the gallery images (named as PNGs), replacing ones of the same name.</summary>
        internal static Result UploadMedia(ModProfileDetails details)
        {
            lock (s_Lock)
            {
                string refusal = Own(details?.modId, out ModProfile mod);
                if (refusal == null && details.images != null && (details.imagesNames == null || details.imagesNames.Length != details.images.Length))
                    refusal = "Each gallery image needs a name.";
                if (refusal != null) return Result.Failure(refusal);
                if (details.logo != null) StoreLogo(ref mod, details.logo);
                var gallery = mod.galleryImagesOriginal.ToList();
                for (int i = 0; details.images != null && i < details.images.Length; i++)
                {
                    string name = Path.GetFileNameWithoutExtension(details.imagesNames[i]) + ".png";
                    StoreImage(mod.id, name, details.images[i]);
                    gallery.RemoveAll(g => g.filename == name);
                    gallery.Add(new DownloadReference { filename = name });
                }
                mod.galleryImagesOriginal = gallery.ToArray();
                Write(mod);
                return Result.Success;
            }
        }

        internal static Result DeleteMedia(ModId modId, string[] filenames)
        {
            lock (s_Lock)
            {
                string refusal = Own(modId, out ModProfile mod);
                if (refusal != null) return Result.Failure(refusal);
                foreach (DownloadReference image in mod.galleryImagesOriginal.Where(g => filenames.Contains(g.filename)))
                    File.Delete(Path.Combine(ModFolder(modId.id), "media", image.filename));
                mod.galleryImagesOriginal = mod.galleryImagesOriginal.Where(g => !filenames.Contains(g.filename)).ToArray();
                Write(mod);
                return Result.Success;
            }
        }

        internal static Result AddMetadata(ModId modId, IEnumerable<KeyValuePair<string, string>> metadata)
        {
            lock (s_Lock)
            {
                string refusal = Own(modId, out ModProfile mod);
                if (refusal != null) return Result.Failure(refusal);
                mod.metadataKeyValuePairs = mod.metadataKeyValuePairs.Concat(metadata).ToArray();
                Write(mod);
                return Result.Success;
            }
        }

        internal static Result DeleteMetadata(ModId modId, IEnumerable<KeyValuePair<string, string>> metadata)
        {
            lock (s_Lock)
            {
                string refusal = Own(modId, out ModProfile mod);
                if (refusal != null) return Result.Failure(refusal);
                var kept = mod.metadataKeyValuePairs.ToList();
                foreach (KeyValuePair<string, string> pair in metadata.ToList()) kept.Remove(pair);
                mod.metadataKeyValuePairs = kept.ToArray();
                Write(mod);
                return Result.Success;
            }
        }

        /// <summary>Zips the folder's contents into the mod's files and makes it the mod's current file.</summary>
        internal static Result UploadModfile(ModfileDetails details, ProgressHandle handle)
        {
            lock (s_Lock)
            {
                string refusal = Own(details?.modId, out ModProfile mod)
                                 ?? (string.IsNullOrEmpty(details.directory) || !Directory.Exists(details.directory) ? "The mod file folder does not exist: " + details.directory : null);
                if (refusal != null)
                {
                    handle.Failed = true;
                    return Result.Failure(refusal);
                }
                long fileId = ReadAll().Select(m => m.modfile.id).DefaultIfEmpty(0).Max() + 1;
                string zip = Path.Combine(Folder, FilePath(mod.id.id, fileId));
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(zip));
                    ZipFile.CreateFromDirectory(details.directory, zip);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    handle.Failed = true;
                    return Result.Failure("The mod file could not be read: " + e.Message);
                }
                mod.modfile = new Modfile
                {
                    id = fileId,
                    version = details.version,
                    changelog = details.changelog,
                    metadata = details.metadata
                };
                Write(mod);
                // The upload finishes inside this call, so the handle jumps straight to full
                // progress and completion. The plug-in's handle reports progress as a network
                // upload goes along.
                handle.Progress = 1f;
                handle.Completed = true;
                return Result.Success;
            }
        }

        /// <summary>A mod file's path below the folder, which is also its address below LocalModFileServer.BaseUrl.</summary>
        static string FilePath(long modId, long fileId) => $"mods/{modId}/files/{fileId}.zip";

        static string ModFolder(long modId) => Path.Combine(Folder, "mods", modId.ToString());

        static bool Read(long modId, out ModProfile mod)
        {
            string path = Path.Combine(ModFolder(modId), "mod.json");
            mod = File.Exists(path) ? JsonSerializer.Deserialize<ModProfile>(File.ReadAllText(path), s_Json) : default;
            return File.Exists(path);
        }

        static IEnumerable<ModProfile> ReadAll()
        {
            foreach (string folder in Directory.EnumerateDirectories(Path.Combine(Folder, "mods")))
                if (long.TryParse(Path.GetFileName(folder), out long id) && Read(id, out ModProfile mod))
                    yield return mod;
        }

        static void Write(ModProfile mod)
        {
            Directory.CreateDirectory(ModFolder(mod.id.id));
            File.WriteAllText(Path.Combine(ModFolder(mod.id.id), "mod.json"), JsonSerializer.Serialize(mod, s_Json));
        }

        /// <summary>The stored mod with the addresses of this run's file server.</summary>
        static ModProfile Answer(ModProfile mod)
        {
            mod.profilePageUrl = LocalModFileServer.BaseUrl + "m/" + mod.nameId;
            if (mod.modfile.id != 0) mod.modfile.downloadBinaryUrl = LocalModFileServer.BaseUrl + FilePath(mod.id.id, mod.modfile.id);
            return mod;
        }

        static string Own(ModId? modId, out ModProfile mod)
        {
            mod = default;
            string refusal = Refusal(true);
            if (refusal != null) return refusal;
            if (modId == null || !Read(modId.Value.id, out mod)) return $"No mod with id {modId?.id.ToString() ?? "(none)"}.";
            if (mod.creator.userId != LocalUser.userId) return "The mod belongs to another user.";
            return null;
        }

        static void Apply(ref ModProfile p, ModProfileDetails details)
        {
            if (details.visible.HasValue) p.visible = details.visible.Value;
            if (details.name != null) p.name = details.name;
            if (details.summary != null) p.summary = details.summary;
            if (details.description != null) p.description = details.description;
            if (details.homepage_url != null) p.homePageUrl = details.homepage_url;
            if (details.maturityOptions.HasValue) p.maturityOptions = details.maturityOptions.Value;
            if (details.communityOptions.HasValue) p.communityOptions = details.communityOptions.Value;
            if (details.tags != null) p.tags = (string[])details.tags.Clone();
            if (details.logo != null) StoreLogo(ref p, details.logo);
        }

        static void StoreLogo(ref ModProfile mod, Texture2D logo)
        {
            StoreImage(mod.id, "logo.png", logo);
            mod.logoImageOriginal = new DownloadReference { filename = "logo.png" };
        }

        static void StoreImage(ModId modId, string filename, Texture2D image)
        {
            string media = Path.Combine(ModFolder(modId.id), "media");
            Directory.CreateDirectory(media);
            File.WriteAllBytes(Path.Combine(media, filename), image.GetRawTextureData<byte>().ToArray());
        }

        static bool Contains(string text, string phrase) => text != null && text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>The name as an address segment ("My Mod!" gives "my-mod"), made unique.</summary>
        static string NameId(string name, List<ModProfile> mods)
        {
            var sb = new StringBuilder();
            foreach (char c in name.ToLowerInvariant())
                if (char.IsLetterOrDigit(c)) sb.Append(c);
                else if (sb.Length > 0 && sb[sb.Length - 1] != '-') sb.Append('-');
            string baseId = sb.ToString().Trim('-');
            if (baseId.Length == 0) baseId = "mod";
            string nameId = baseId;
            for (int n = 2; mods.Any(m => m.nameId == nameId); n++) nameId = baseId + "-" + n;
            return nameId;
        }
    }
}
