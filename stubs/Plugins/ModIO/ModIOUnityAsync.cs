// Stand-in for ModIO.ModIOUnityAsync (mod.io plug-in): the calls that answer through a task; served by
// LocalModService from its folder on disk. The sign-in service is plain: asking for a sign-in code signs the local user in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ModIO
{
    public static class ModIOUnityAsync
    {
        public static Task<Result> IsAuthenticated()
        {
            string refusal = LocalModService.Refusal(true);
            return Task.FromResult(refusal == null ? Result.Success : Result.Failure(refusal));
        }

        public static Task<ResultAnd<ExternalAuthenticationToken>> RequestExternalAuthentication()
        {
            string refusal = LocalModService.Refusal(false);
            if (refusal != null)
                return Task.FromResult(new ResultAnd<ExternalAuthenticationToken>(Result.Failure(refusal), null));
            LocalModService.SignedIn = true;
            var token = new ExternalAuthenticationToken
            {
                url = LocalModFileServer.BaseUrl + "connect",
                code = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpperInvariant(),
                task = Task.FromResult(Result.Success)
            };
            return Task.FromResult(new ResultAnd<ExternalAuthenticationToken>(Result.Success, token));
        }

        public static Task<ResultAnd<ModProfile>> GetMod(ModId modId) => Task.FromResult(LocalModService.GetMod(modId));

        public static Task<ResultAnd<ModPage>> GetMods(SearchFilter filter) => Task.FromResult(LocalModService.Search(filter, false));

        public static Task<ResultAnd<ModPage>> GetCurrentUserCreations(SearchFilter filter) => Task.FromResult(LocalModService.Search(filter, true));

        public static Task<ResultAnd<ModId>> CreateModProfile(CreationToken token, ModProfileDetails modProfileDetails) =>
            Task.FromResult(LocalModService.Create(token, modProfileDetails));

        public static Task<Result> EditModProfile(ModProfileDetails modProfile) => Task.FromResult(LocalModService.Edit(modProfile));

        public static Task<Result> UploadModMedia(ModProfileDetails modProfileDetails) => Task.FromResult(LocalModService.UploadMedia(modProfileDetails));

        /// <summary>The result of deleting the gallery images, with the mod's id.</summary>
        public static Task<ResultAnd<ModId>> DeleteModMedia(ModId modId, string[] filenames) =>
            Task.FromResult(new ResultAnd<ModId>(LocalModService.DeleteMedia(modId, filenames), modId));

        public static Task<Result> AddModKvpMetadata(ModId modId, IEnumerable<KeyValuePair<string, string>> metadataKvps) =>
            Task.FromResult(LocalModService.AddMetadata(modId, metadataKvps));

        public static Task<Result> DeleteModKvpMetadata(ModId modId, IEnumerable<KeyValuePair<string, string>> metadataKvps) =>
            Task.FromResult(LocalModService.DeleteMetadata(modId, metadataKvps));

        /// <summary>Starts the upload; GetCurrentUploadHandle gives its progress.</summary>
        public static Task<Result> UploadModfile(ModfileDetails modfile)
        {
            var handle = new ProgressHandle();
            LocalModService.CurrentUploadHandle = handle;
            return Task.Run(() => LocalModService.UploadModfile(modfile, handle));
        }
    }
}
