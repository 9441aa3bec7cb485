// Stand-in for ModIO.ModIOUnity (mod.io plug-in): the calls that answer through a callback, or at once; served by
// LocalModService from its folder on disk.
using System;

namespace ModIO
{
    public static class ModIOUnity
    {
        public static Result InitializeForUser(string userProfileIdentifier)
        {
            LocalModService.Initialize();
            return Result.Success;
        }

        public static Result LogOutCurrentUser()
        {
            string refusal = LocalModService.Refusal(false);
            if (refusal != null) return Result.Failure(refusal);
            LocalModService.SignedIn = false;
            return Result.Success;
        }

        public static void GetCurrentUser(Action<ResultAnd<UserProfile>> callback, bool allowOfflineUser = false)
        {
            string refusal = LocalModService.Refusal(true);
            callback?.Invoke(refusal == null
                ? new ResultAnd<UserProfile>(Result.Success, LocalModService.LocalUser)
                : new ResultAnd<UserProfile>(Result.Failure(refusal), default));
        }

        public static void GetMod(ModId modId, Action<ResultAnd<ModProfile>> callback) => callback?.Invoke(LocalModService.GetMod(modId));

        public static CreationToken GenerateCreationToken() => new CreationToken();

        /// <summary>The handle of the upload started last.</summary>
        public static ProgressHandle GetCurrentUploadHandle() => LocalModService.CurrentUploadHandle;
    }
}
