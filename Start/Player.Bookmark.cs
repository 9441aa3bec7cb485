// The game master's bookmark (see Player.cs), when the command line asks for it (--bookmark NAME): on the board, a marker
// placed where the camera looks, as the GM overlay's marker tool places one, with that name (a named marker is a bookmark,
// as its menu's Convert to bookmark names it); the player prints the bookmark names it sees over the board.
using System;
using System.Linq;
using DataModel;
using TMPro;
using UnityEngine;

namespace Start
{
    public sealed partial class Player
    {
        public string Bookmark;
        string m_BookmarkNamesSeen = "";

        void PlaceBookmark()
        {
            if (Bookmark != null)
            {
                Console.WriteLine($"[Player] places a marker and names it: {Bookmark}");
                MarkerManager.AddMarker(new MarkerBlock(new MarkerGuid(Guid.NewGuid()))
                    { Position = CameraController.Position, Height = CameraController.HidePlaneHeight, Name = Bookmark });
                Bookmark = null;
            }
            string names = string.Join(", ", UnityEngine.Object.FindObjectsOfType(typeof(UIIngameTextItem)).Cast<UIIngameTextItem>()
                .Select(item => SceneBuild.Field<TextMeshProUGUI>(item, "text").text).Where(text => !string.IsNullOrEmpty(text)));
            if (names != m_BookmarkNamesSeen) Console.WriteLine($"[Player] sees over the board: {m_BookmarkNamesSeen = names}");
        }
    }
}
