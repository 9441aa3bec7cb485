using System.IO;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class PhotoModeTests
    {
        /// <summary>
        /// Photo mode's Take Photo button: a moment later the picture of the screen is written under the photos folder
        /// (nothing is drawn here, so it is blank) and its path is copied for the player.
        /// </summary>
        [Fact]
        public void APhotoIsWrittenAtTheScreensSizeAndItsPathCopied()
        {
            var go = new GameObject("PhotoMode");
            go.SetActive(false);
            var gui = go.AddComponent<GUIPhotoMode>();
            PlayerLoop.FillSerializedReferences(gui);
            go.SetActive(true);
            GUIUtility.systemCopyBuffer = "";
            try
            {
                gui.TakePhoto();
                for (int i = 0; i < 10; i++)
                    PlayerLoop.RunFrame(0.05f);

                string path = GUIUtility.systemCopyBuffer;
                Assert.StartsWith(Path.Combine(Application.dataPath, "Photos"), path);
                var photo = new Texture2D(1, 1);
                Assert.True(photo.LoadImage(File.ReadAllBytes(path)));
                Assert.Equal((Screen.width, Screen.height), (photo.width, photo.height));
                File.Delete(path);
            }
            finally
            {
                Object.DestroyImmediate(go);
            }
        }
    }
}
