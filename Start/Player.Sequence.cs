// The player's use of the cinema tool's sequencer (see Player.cs), after the cutscene shot (--cutscene): the game master
// adds two shots in its camera lane (the needle moved between), saves the sequence under a name typed into the save
// dialog (which leaves the tool), opens the tool again and opens the sequence from its file list (the file clicked).
// What the opened sequence holds and whether the list closed is printed.
using System;
using System.Linq;
using GameSequencer;
using GameSequencer.FileList;
using GameSequencer.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Start
{
    public sealed partial class Player
    {
        void SaveAndOpenSequence()
        {
            Console.WriteLine("[Player] clicks: cinema tool");
            BoardToolManager.Instance.SwitchToTool<CinemaBoardTool>();
            var sequencer = UnityEngine.Object.FindObjectOfType<UI_GameSequencer>();
            var camera = Shown<UI_LaneHeader>().Single(h => SceneBuild.Field<TextMeshProUGUI>(h, "title").text == "Camera");
            Console.WriteLine("[Player] clicks in the camera lane: add, drags the needle to 2 s, clicks: add, save");
            camera.AddClip();
            sequencer.ScrubTime(2f);
            camera.AddClip();
            sequencer.SequencerManager.Save();
            var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageTextField>();
            Console.WriteLine("[Player] types \"Two Shots\" and clicks: " + SceneBuild.Field<TextMeshProUGUI>(dialog, "_acceptText").text);
            SubmitTyped("Two Shots");
            Console.WriteLine("[Player] clicks: cinema tool, open");
            BoardToolManager.Instance.SwitchToTool<CinemaBoardTool>();
            sequencer.SequencerManager.OpenFiles();
            var files = Shown<FileListItem>();
            Console.WriteLine($"[Player] file list: {string.Join(", ", files.Select(f => SceneBuild.Field<TextMeshProUGUI>(f, "text").text))}; clicks: Two Shots");
            files.First(f => SceneBuild.Field<TextMeshProUGUI>(f, "text").text == "Two Shots").OnPointerClick(new PointerEventData(EventSystem.current));
            var clips = sequencer.SequencerManager.CutsceneData.cameraCurveClips.clips;
            Console.WriteLine($"[Player] sees the sequence \"{sequencer.SequencerManager.CutsceneData.fileName}\": {clips.Count} shots, camera keys at "
                + string.Join(", ", clips.Select(c => string.Join(" ", new[] { "x", "y", "z" }.Select(a => SceneBuild.Field<AnimCurve>(c, a).curve)
                    .Select(curve => string.Join("/", curve.keys.Select(k => k.value.ToString("0.##")))))))
                + $"; the file list {(Shown<FileList>().Length == 0 ? "closed" : "open")}");
        }
    }
}
