/*
 * Builds an editor window that lists release notes and opens it automatically once per newest
 * version. Each release is a Changelog holding an ordered list of content blocks (text, title,
 * image, link button, bulleted list, spacer) that draw themselves in immediate-mode GUI inside a
 * foldout. The notes sit in a static list, newest first, and the window's scroll position and
 * callback are static too, so they are shared by every instance. MaybeShowWhatsNew compares the
 * version stored on disk with the first real version in the list and, if they differ, opens the
 * window and registers a callback. Closing the window then writes that version to disk, so the
 * same notes do not reappear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Owns the stored "last read" version on disk and decides whether to open the window; an instance
/// is needed because the callback it registers is a bound instance method.
/// </summary>
public class WhatsNew
{
    /// <summary>
    /// All release data and the scroll position are static, so reopening the window or opening
    /// several instances shows the same list, foldout states and scroll offset.
    /// </summary>
    public class WhatsNewWindow : EditorWindow
    {
        /// <summary>
        /// One release entry; its foldout state lives on the instance, and because the instances
        /// sit in a static list, an expanded or collapsed section stays that way across window
        /// reopenings.
        /// </summary>
        private class Changelog
        {
            /// <summary>
            /// Each block draws itself with GUILayout calls, and Changelog.Draw runs them in list
            /// order, so the list order is the on-screen order.
            /// </summary>
            public abstract class ChangelogContent
            {
                public abstract void Draw();
            }
            public class TextContent : ChangelogContent
            {
                protected readonly string _text;

                public TextContent(string text) => _text = text;

                public override void Draw() => GUILayout.Label(_text, ToolkitStyles.skin.label);
            }
            /// <summary>
            /// Reuses the stored text from TextContent and only swaps the label style for the
            /// larger editor label.
            /// </summary>
            public class TitleContent : TextContent
            {
                public TitleContent(string text) : base(text) {}

                public override void Draw() => GUILayout.Label(_text, EditorStyles.largeLabel);
            }
            /// <summary>
            /// Shows an image from a Resources path, scaled down to at most 300 pixels wide with
            /// its aspect ratio kept.
            /// </summary>
            public class MediaContent : ChangelogContent
            {
                private string _source = null;

                public MediaContent(string source) => _source = source;

                public override void Draw()
                {
                    // The texture is loaded again on every Draw call, which runs on every OnGUI
                    // pass; a missing or non-texture asset yields null and the block draws nothing
                    // at all, not even its box.
                    Texture2D tex = Resources.Load(_source) as Texture2D;

                    // no texture, skip drawing
                    if(tex == null)
                        return;

                    // Only the width is capped; smaller images keep their native size.
                    int desiredWidth = Math.Min(300, tex.width);
                    Vector2 size = new Vector2(tex.width, tex.height);
                    if(desiredWidth < tex.width)
                    {
                        size.x = desiredWidth;
                        // Height is scaled by the same factor as the width, e.g. a 600x400 texture
                        // gives desiredWidth 300 and size (300, 200), while a 200x100 texture
                        // stays 200x100.
                        size.y = desiredWidth / (float)tex.width * tex.height;
                    }

                    DrawTexInBox(tex, size);
                }

                /// <summary>
                /// Reserves a layout rect whose minimum and maximum both equal the target size, so
                /// the layout cannot stretch or shrink the slot; the Vector2 size is converted
                /// implicitly to float2 for the overload below.
                /// </summary>
                private static void DrawTexInBox(Texture tex, Vector2 size) =>
                    DrawTexInBox(tex, GUILayoutUtility.GetRect(size.x, size.x, size.y, size.y), size);

                /// <summary>
                /// Draws a help box of exactly the target size centred in the reserved rect, then
                /// the texture inside it; the rect can be larger than the size if the layout
                /// widened it.
                /// </summary>
                private static void DrawTexInBox(Texture tex, Rect rect, float2 size)
                {
                    float2 halfSize = size / 2;

                    // Subtracting half the size from the rect centre gives the top-left corner of
                    // the centred box, e.g. centre (160, 110) with size (300, 200) gives position
                    // (10, 10).
                    Rect inner = new Rect((float2)rect.center - halfSize, size);

                    GUI.Box(inner, "", EditorStyles.helpBox);
                    // Rounding the position up and the size down keeps the texture on whole pixels
                    // inside the box, and ScaleToFit with the width/height aspect keeps the image
                    // undistorted.
                    if(tex != null)
                        GUI.DrawTexture(new Rect(math.ceil(inner.position), math.floor(inner.size)), tex, ScaleMode.ScaleToFit, true, size.x / size.y);
                }
            }
            /// <summary>
            /// An optional text label followed by a button that opens the URL in the system browser
            /// when clicked.
            /// </summary>
            public class LinkContent : ChangelogContent
            {
                private readonly string _url;
                private readonly string _label;
                private readonly string _buttonText;
                public LinkContent(string url, string buttonText, string label)
                {
                    _url = url;
                    _buttonText = buttonText;
                    _label = label;
                }

                public override void Draw()
                {
                    GUILayout.BeginHorizontal();
                    // A null label leaves just the button on the row.
                    if(_label != null)
                        GUILayout.Label(_label, ToolkitStyles.skin.label);
                    
                    // The spaces pad the button text, and ExpandWidth(false) keeps the button only
                    // as wide as its text.
                    if(ToolkitStyles.Button($" {_buttonText} ", GUILayout.ExpandWidth(false)))
                        Application.OpenURL(_url);
                    
                    // The flexible space takes up the rest of the row, keeping the label and
                    // button on the left.
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
            }
            /// <summary>
            /// Draws each string as its own row prefixed with a dash; an empty array draws nothing.
            /// </summary>
            public class ListContent : ChangelogContent
            {
                private readonly string[] _elements;
                public ListContent(string[] elements) => _elements = elements;

                public override void Draw()
                {
                    foreach(string element in _elements)
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.Label("- ", ToolkitStyles.skin.label);
                        GUILayout.Label(element, ToolkitStyles.skin.label);
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                    }
                }
            }
            /// <summary>
            /// Adds vertical space in pixels, 10 by default.
            /// </summary>
            public class SpacerContent : ChangelogContent
            {
                private readonly int _space = 0;
                public SpacerContent(int space = 10) => _space = space;

                public override void Draw() => GUILayout.Space(_space);
            }

            /// <summary>
            /// Shown as the foldout title and compared with the stored version to decide whether
            /// the window opens.
            /// </summary>
            public readonly string Version;

            private readonly List<ChangelogContent> _content;

            private bool _isOpen = false;
            public Changelog(string version, List<ChangelogContent> content, bool defaultOpened = false)
            {
                Version = version;
                _content = content;
                _isOpen = defaultOpened;
            }

            public void Draw()
            {
                GUILayout.BeginVertical(EditorStyles.helpBox);
                // The foldout writes its toggled state back, so a click changes what the next
                // OnGUI pass draws.
                _isOpen = EditorGUILayout.Foldout(_isOpen, Version);
                if(_isOpen)
                    foreach(ChangelogContent content in _content)
                    {
                        content.Draw();
                        // Adds a fixed 5-pixel gap after every block, including the last one.
                        GUILayout.Space(5);
                    }
                
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Static, so the scroll offset survives closing and reopening the window while the editor
        /// session lasts.
        /// </summary>
        private static Vector2 _scrollPos = new Vector2();

        /// <summary>
        /// Set only by MaybeShowWhatsNew; it is static and never cleared, so once set it also runs
        /// when a window opened from the menu is closed.
        /// </summary>
        private static Action<string> _destroyCallback = null;

        /// <summary>
        /// Must stay ordered newest first: NewestChangelogVersion returns the first usable entry,
        /// and only the first entry is expanded by default.
        /// </summary>
        private static readonly List<Changelog> _changelogs = new List<Changelog>
        {
            new Changelog(
                version: "0.0.70",
                content: new List<Changelog.ChangelogContent>()
                {
                    new Changelog.TitleContent("Tag Support and so much more!"),
                    new Changelog.TextContent("This release adds support for tagging your created miniatures for them to be easily searchable both on mod.io and when downloaded in-game.\n\nAdditionally, a whole host of bug fixes and quality of life improvements have been added."),
                    new Changelog.SpacerContent(),
                    new Changelog.TextContent("Creature Tags"),
                    new Changelog.TextContent("You can now tag your creatures using the tag questionnaire both in the normal editor, as well as in the bulk updater to add tags to your pre-existing minis in bulk.\nSimply click on the \"Add Tags\" button to open it and go through the questionnaire to end up with a solid set of tags. If you feel there's some missing after that, feel free to add some more tags manually or even create your own!"),
                    new Changelog.SpacerContent(),
                    new Changelog.TextContent("Quality of Life improvements"),
                    new Changelog.ListContent(
                        new string[]{
                            "Add \"model import settings\" (accessible in the main toolbar under \"TaleSpire\"), allowing to import models without automatic scaling or positioning.",
                            "Add support for mod.io's \"community options\", enabling to set the \"Allow in Collections\" flag from within TaleWeaver Lite",
                            "Improve some parts of the UI to be more legible and reactive to current state",
                            "Reword the Metallic, AO, Roughness texture to Metallic, AO, Smoothness which is what it actually is. Also add a toggle to invert the smoothness channel to behave like roughness instead.",
                            "Add support for retrying uploads to mod.io. The number of retries can be set in main toolbar under \"TaleSpire/Publisher Settings/Upload Settings\". This can be very helpful if you're on unstable network connections and have regular upload errors.",
                            "Add support for slabs uploaded to mod.io in bulk updater. This doesn't allow editing the slab data, but does allow editing mod.io profile data like visibility, allow in collections flag, name, etc",
                            "Add required metadata for a strict filter mode to work within TaleSpire",
                            "Improve handling of loading a mod profile from URL to update mods previously uploaded without TaleWeaverLite"
                        }
                    ),
                    new Changelog.SpacerContent(),
                    new Changelog.TextContent("Bug Fixes"),
                    new Changelog.ListContent(
                        new string[]
                        {
                            "Fix TaleWeaverLite failing to load and save anything on macOS and Linux",
                            "Fix deselecting a 3D model after already having selected one before causing an error, failing to actually deselect it properly",
                            "Fix content flag UI resetting when updating a creature from an older format to the newest, even though it did save correctly",
                            "Fix grammar errors/typos on some UI texts",
                            "Fix some occurrences of mismatched begin/end call errors in UI. This is usually a benign error but potentially confusing and definitely annoying"
                        }
                    )
                },
                defaultOpened: true
            ),
            new Changelog(
                version: "0.0.69",
                content: new List<Changelog.ChangelogContent>()
                {
                    new Changelog.TitleContent("\"What's new\" is new"),
                    new Changelog.TextContent("In this release we've added this \"What's New\" window, as well as a number of bug fixes and quality of life improvements:"),
                    new Changelog.ListContent(
                        new string[]
                        {
                            "Add button that links to the guide page.",
                            "Add an option on loading a mesh to not auto scale the mesh.",
                            "Fix a bug where the bulk updater sometimes failed to attach the correct TaleWeaver Lite version to file metadata.",
                            "Improve the color scheme to make the UI more legible."
                        }
                    )
                }
            ),
            new Changelog(
                version: "0.0.68",
                content: new List<Changelog.ChangelogContent>()
                {
                    new Changelog.TitleContent("Content Flags & mod.io integration"),
                    new Changelog.MediaContent("Images/Changelogs/publisher/pusblisher_ui"),
                    new Changelog.TextContent("This update adds the ability to specify \"Content Flags\" for created minis. These allow users to filter their search results to better match what they want to find.\n\nAdditionally, direct integration with mod.io was added in the form of a publishing UI that can directly upload your creations to mod.io from within TaleWeaver Lite. This also includes a Bulk Updater tool found under the \"TaleSpire\" menu tab which can update already uploaded minis in bulk."),
                    new Changelog.LinkContent("https://product-docs.example/creator-guide", buttonText: "our updated guide", label: "For more info and detailed instructions, see"),
                    new Changelog.SpacerContent(),
                    new Changelog.TextContent("This release also contains the following fixes:"),
                    new Changelog.ListContent(
                        new string[]
                        {
                            "TaleWeaver Lite now enforces minis to have a name of at least 2 characters",
                            "Fix cancelling loading a mini from file unloading currently active mini"
                        }
                    )
                }
            )
        };

        /// <summary>
        /// Also reachable from code: MaybeShowWhatsNew calls it to open the window automatically;
        /// GetWindow focuses an existing instance rather than creating a second one.
        /// </summary>
        [MenuItem("TaleSpire/What's New")]
        public static void Init()
        {
            WhatsNewWindow window = GetWindow<WhatsNewWindow>("What's New");
        }

        /// <summary>
        /// Sets the smallest size the user can shrink the window to.
        /// </summary>
        private void OnEnable() => minSize = new Vector2(200, 300);

        private void OnGUI()
        {
            // The returned offset is stored back so scrolling persists between GUI passes.
            _scrollPos = GUILayout.BeginScrollView(_scrollPos);
            
            foreach(Changelog log in _changelogs)
                log.Draw();
            
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Must be called after Init for the automatic path; the next window destroyed reports the
        /// newest version through it.
        /// </summary>
        public static void SetCallback(Action<string> destroyCallback) => _destroyCallback = destroyCallback;

        /// <summary>
        /// Reports the newest version when the window closes, whether or not the user expanded or
        /// scrolled through any notes.
        /// </summary>
        private void OnDestroy() => _destroyCallback?.Invoke(NewestChangelogVersion);

        /// <summary>
        /// Returns the first version in list order that differs from "0.0.0"; if the list is empty
        /// or every entry is "0.0.0", it falls back to "0.0.0", which is also what a missing
        /// version file yields.
        /// </summary>
        public static string NewestChangelogVersion
        {
            get
            {
                foreach(Changelog log in _changelogs)
                    if(log.Version != "0.0.0")
                        return log.Version;
                
                return "0.0.0";
            }
        }
    }

    /// <summary>
    /// Built once when WhatsNew is first used; the file holds just the version string written by
    /// StoreLastVersion.
    /// </summary>
    private static readonly string LAST_VERSION_PATH = Path.Combine(Application.persistentDataPath, "newestReadChangelog");
    
    private static string TryLoadLastVersion()
    {
        // No stored file is treated as "0.0.0", so on a first run any real version in the list
        // opens the window.
        if(!File.Exists(LAST_VERSION_PATH))
            return "0.0.0";

        // The whole file is returned untrimmed, so extra whitespace or a newline makes it differ
        // from every version string and the window keeps reopening.
        return File.ReadAllText(LAST_VERSION_PATH);
    }

    /// <summary>
    /// The check is plain string inequality rather than a version ordering, so a stored version
    /// that is newer, older or malformed all trigger the window.
    /// </summary>
    public void MaybeShowWhatsNew()
    {
        string lastVersion = TryLoadLastVersion();
        // Skips opening when any What's New window already exists, so the callback is not
        // re-registered on top of an open one.
        bool alreadyOpened = EditorWindow.HasOpenInstances<WhatsNewWindow>();

        if(lastVersion != WhatsNewWindow.NewestChangelogVersion
            && !alreadyOpened)
        {
            WhatsNewWindow.Init();
            // Registered after opening; the callback only matters when the window is destroyed, so
            // this order works.
            WhatsNewWindow.SetCallback(StoreLastVersion);
        }
    }
    
    /// <summary>
    /// Overwrites the file with the version passed from OnDestroy, which makes the next
    /// MaybeShowWhatsNew see a match and stay closed.
    /// </summary>
    private void StoreLastVersion(string firstVersionChangelog) => File.WriteAllText(LAST_VERSION_PATH, firstVersionChangelog);
}
