using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ModIO;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>The mod.io replacement keeps what the publisher sends it in its folder: a fresh start on a copy of
    /// that folder answers with the same mod, and a start on an empty folder knows no mods.</summary>
    public class ModIoFolderTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp root, and Dispose deletes it recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "modio-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The variable is cleared so later code does not keep pointing at the deleted folder.
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", null);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each call re-initializes on a new folder under the root, so whatever follows sees only
        /// that folder's data.
        /// </summary>
        private string Start(string folder)
        {
            folder = Path.Combine(_root, folder);
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", folder);
            Assert.True(ModIOUnity.InitializeForUser("default").Succeeded());
            return folder;
        }

        [Fact]
        public async Task AModIsReadBackFromTheFolderByAFreshStart()
        {
            string first = Start("first");
            // External authentication has to succeed before a profile is created.
            Assert.True((await ModIOUnityAsync.RequestExternalAuthentication()).result.Succeeded());
            var details = new ModProfileDetails { name = "Cave Troll", summary = "A troll", logo = new Texture2D(2, 2) };
            ResultAnd<ModId> created = await ModIOUnityAsync.CreateModProfile(ModIOUnity.GenerateCreationToken(), details);
            Assert.True(created.result.Succeeded());
            ModId id = created.value;
            // The second upload sends no logo, only the gallery image named side.jpg.
            details.modId = id;
            details.logo = null;
            details.images = new[] { new Texture2D(2, 2) };
            details.imagesNames = new[] { "side.jpg" };
            Assert.True((await ModIOUnityAsync.UploadModMedia(details)).Succeeded());
            Assert.True((await ModIOUnityAsync.AddModKvpMetadata(id, new[] { new KeyValuePair<string, string>("en", "Troll") })).Succeeded());
            string content = Directory.CreateDirectory(Path.Combine(_root, "content")).FullName;
            File.WriteAllText(Path.Combine(content, "troll.txt"), "grr");
            Assert.True((await ModIOUnityAsync.UploadModfile(new ModfileDetails { modId = id, directory = content, version = "1.0" })).Succeeded());

            foreach (string file in Directory.GetFiles(first, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to "first", so the copy has the same layout.
                string copy = Path.Combine(_root, "copy", Path.GetRelativePath(first, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Start("copy");
            ResultAnd<ModProfile> read = await ModIOUnityAsync.GetMod(id);
            Assert.True(read.result.Succeeded());
            Assert.Equal("Cave Troll", read.value.name);
            // The name id is derived from the name: "Cave Troll" becomes "cave-troll".
            Assert.Equal("cave-troll", read.value.nameId);
            Assert.Equal("logo.png", read.value.logoImageOriginal.filename);
            // The logo is stored as logo.png, and the gallery image sent as side.jpg comes back as
            // side.png.
            Assert.Equal(new[] { "side.png" }, read.value.galleryImagesOriginal.Select(g => g.filename));
            Assert.Equal(new[] { new KeyValuePair<string, string>("en", "Troll") }, read.value.metadataKeyValuePairs);
            Assert.Equal("1.0", read.value.modfile.version);
            ModPage mine = (await ModIOUnityAsync.GetCurrentUserCreations(new SearchFilter())).value;
            // The current user's creations list exactly this one mod.
            Assert.Equal(new long[] { id.id }, mine.modProfiles.Select(p => p.id.id));

            using var http = new HttpClient();
            // The download URL serves a zip that holds the single uploaded file.
            using var zip = new ZipArchive(new MemoryStream(await http.GetByteArrayAsync(read.value.modfile.downloadBinaryUrl)));
            Assert.Equal("troll.txt", zip.Entries.Single().FullName);

            Start("empty");
            Assert.False((await ModIOUnityAsync.GetMod(id)).result.Succeeded());
        }
    }
}
