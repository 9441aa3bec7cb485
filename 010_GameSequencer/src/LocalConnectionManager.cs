/*
 * Receives custom-scheme URLs from other processes over a named pipe and from the -url launch
 * argument, and turns them into in-game actions such as dice rolls, asset placement,
 * published-board imports and bookmark jumps. A background thread started at setup runs RunServer,
 * which reads one line per pipe connection and leaves a URL in the static _url field. Update on
 * the main thread then takes that value, clears it and dispatches it through
 * ProcessTaleSpireUrlImpl, so pipe input is handled on the main thread rather than the server
 * thread. On destroy, SendKill writes the per-process _killId to the same pipe, which breaks the
 * server loop and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using Bounce.BlobAssets;
using Bounce.Singletons;
using Bounce.Unmanaged;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class LocalConnectionManager : SimpleSingletonBehaviour<LocalConnectionManager>
{
    /// <summary>
    /// Both the server loop and SendKill open this name, so the kill line reaches the loop it has
    /// to stop.
    /// </summary>
    private const string PIPE_NAME = "com.lansarex.talespire.lcm_pipe";
    private const string URL_PREFIX = "talespire://";
    private const string GOTO_PREFIX = "talespire://goto/";
    private const string GOTO_BOOKMARK_PREFIX = "talespire://goto/bookmark/";

    /// <summary>
    /// Only the background server runs on this thread, and it ends once RunServer reads the kill
    /// line.
    /// </summary>
    private Thread _serverThread;

    protected override void OnInstanceSetup()
    {
        _serverThread = new Thread(RunServer);
        _serverThread.Start();
    }

    protected override void OnInstanceDestroy()
    {
        // SendKill can wait up to two seconds to connect; a missing server, a timeout or a broken
        // pipe surfaces as an exception that is swallowed here so teardown carries on.
        try
        {
            Log("LCM: OnInstanceDestroy: Sending Kill Message");
            SendKill();
        }
        catch (Exception)
        {
            //Backstop, in case other thread or pipe was brutally killed
        }
    }

    private void Update()
    {
        // Copying and clearing first means each URL is processed a single time, and a URL the pipe
        // thread writes while this one is being handled waits for the next frame.
        if (_url != null)
        {
            var url = _url;
            _url = null;
            ProcessTaleSpireUrlImpl(url);
        }

        // Launch arguments are read only after the backend is connected, and the static flag keeps
        // this to a single pass per process.
        if (!_hasHandledLaunchArgs && BackendManager.HasConnectionToBackend)
        {
            _hasHandledLaunchArgs = true;
            HandleLaunchArgs();
        }
    }

    /// <summary>
    /// Takes the argument after "-url"; if "-url" is absent or last, nothing happens. The value is
    /// only stored in _url, so it goes through the usual dispatch on the next Update without a
    /// prefix check.
    /// </summary>
    private static void HandleLaunchArgs()
    {
        var args = Environment.GetCommandLineArgs();
        var urlIndex = Array.IndexOf(args, "-url");
        if (urlIndex != -1 && urlIndex + 1 < args.Length)
        {
            _url = args[urlIndex + 1];
            Debug.Log($"# Launched with -url={_url}");
        }
    }

    /// <summary>
    /// Side counts the dice parser accepts; any other value, including 0 from an unparseable
    /// number, rejects the whole URL.
    /// </summary>
    private static readonly int[] _validSides = { 4, 6, 8, 10, 12, 20, 100 };
    /// <summary>
    /// Pending URL handed to Update from the pipe thread, the launch arguments or SetUrl; null
    /// means nothing is waiting.
    /// </summary>
    private static string _url;
    

    /// <summary>
    /// Runs a URL at once on the caller's thread, ignoring strings that do not start with
    /// URL_PREFIX; the check is case-sensitive and happens before trimming.
    /// </summary>
    public static void ProcessTaleSpireUrl(string url)
    {
        if (!url.StartsWith(URL_PREFIX))
        {
            return;
        }

        ProcessTaleSpireUrlImpl(url);
    }

    /// <summary>
    /// Drops the first URL_PREFIX.Length characters of the trimmed string without checking them and
    /// splits the rest on '/', e.g. the prefix followed by "goto/bookmark/ab12" gives ["goto",
    /// "bookmark", "ab12"]. A trimmed string shorter than the prefix makes Substring throw.
    /// </summary>
    public static string[] GetTaleSpireUrlParts(string url)
    {
        return url.Trim().Substring(URL_PREFIX.Length).Split('/');
    }

    private static void ProcessTaleSpireUrlImpl(string url)
    {
        var urlParts = GetTaleSpireUrlParts(url);
        if (urlParts.Length == 0)
        {
            return;
        }

        // The first segment picks the handler and unknown segments are ignored; each handler gets
        // the whole parts array, so its arguments start at index 1.
        switch (urlParts[0])
        {
            case "dice":
                // Before a dice URL is applied, a current dice board tool is sent Back().
                if (SingletonBehaviour<BoardToolManager>.HasInstance)
                {
                    var tool = BoardToolManager.CurrentTool as DiceBoardTool;
                    tool?.Back();
                }

                ProcessDiceUrl(urlParts, url);
                break;
            case "bigtitle":
                ProcessBigTitleUrl(urlParts);
                break;
            case "note":
                ProcessNoteUrl(urlParts);
                break;
            case "asset":
                ProcessAssetUrl(urlParts);
                break;

            case "published-board":
                ProcessPublishedBoard(urlParts);
                break;

            case "goto":
                ProcessGoto(urlParts);
                break;

        }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are removed from builds where
    /// UNITY_EDITOR is not defined.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void SetUrl(string url)
    {
        _url = url;
    }

    private static void Log(string str)
    {
        Debug.Log(str);
    }

// ReSharper disable once InconsistentNaming
    private void RunServer()
    {
        // Each pass creates a fresh server, waits for one client, reads one line and disposes the
        // server, so connections are served one after another; only the kill line exits the loop.
        while (true)
        {
            // Access rules and message pipes are Windows'; elsewhere a plain pipe (its lines read alike), one an instance
            // of the game in the process.
            var windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            // On Windows the world SID may write, read attributes and synchronize, which lets
            // other processes connect and send while the server itself only reads.
            var ar = windows ? new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.Write | PipeAccessRights.ReadAttributes | PipeAccessRights.Synchronize, AccessControlType.Allow) : null;
            var ps = windows ? new PipeSecurity() : null;
            ps?.AddAccessRule(ar);

            // Windows servers use message mode with at most two instances and 4 KiB buffers;
            // elsewhere byte mode with the maximum instance count is used.
            using (var pipeServerStream = windows ? NamedPipeServerStreamAcl.Create(PIPE_NAME, PipeDirection.In, 2, PipeTransmissionMode.Message, PipeOptions.None, 1024*4, 1024*4, ps)
                       : new NamedPipeServerStream(PIPE_NAME, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte))
            {
                Log("LCM: Awaiting connection");
                // Blocks this thread until a client connects; nothing else ends the wait, which is
                // why shutdown has to connect and send the kill line.
                pipeServerStream.WaitForConnection();

                using (var sr = new StreamReader(pipeServerStream))
                {
                    Log("LCM: waiting on message");
                    // Only the first line of each connection is read, and the rest is dropped when
                    // the reader closes; ReadLine gives null when the client disconnects without
                    // sending a line.
                    var msg = sr.ReadLine();
                    Log($"LCM: got >{msg}<");

                    if (msg != null)
                    {
                        // Breaking here leaves the while loop, so RunServer returns and the thread
                        // ends; the using blocks still dispose the reader and the pipe.
                        if (msg == _killId)
                        {
                            Log("LCM: Received kill signal");
                            break;
                        }
                        // Lines that are neither the kill id nor a URL are ignored, and a new URL
                        // overwrites one that Update has not taken yet.
                        if (msg.StartsWith(URL_PREFIX))
                        {
                            Log("LCM: Got an url");
                            _url = msg;
                        }
                    }

                    Log("LCM: disconnecting");
                }

                pipeServerStream.Close();
            }
        }
    }

    /// <summary>
    /// Connects as a client to this process's own server and writes the kill id; Connect throws if
    /// no server accepts within 2000 ms. WaitForPipeDrain keeps the client open until the server
    /// has read the bytes, so the line is not lost when the client closes.
    /// </summary>
    private static void SendKill()
    {
        Log("SendKill: Trying to connect");
        using (var pipeClientStream = new NamedPipeClientStream(".",PIPE_NAME, PipeDirection.Out))
        {
            pipeClientStream.Connect(2000);
            Log("SendKill: Connected");

            var writer = new StreamWriter(pipeClientStream){ AutoFlush = true };
            writer.WriteLine(_killId);

            pipeClientStream.WaitForPipeDrain();
        }
    }

    /// <summary>
    /// Generated fresh per process, so a server only stops for a sender that knows this value, and
    /// another instance's kill line never matches.
    /// </summary>
    private static readonly string _killId = Guid.NewGuid().ToString();

    private static bool _hasHandledLaunchArgs;

    /// <summary>
    /// True only while a board session exists and its state is Active; the asset, note and
    /// big-title handlers return early without it, and dice parsing only skips filling the tray.
    /// </summary>
    private static bool InBoard
    {
        get
        {
            return BoardSessionManager.HasInstance && BoardSessionManager.Instance.CurrentState.Is<BoardSessionManager.Active>();
        }
    }

    /// <summary>
    /// Each segment after "dice" is one dice group, optionally prefixed by a URL-encoded "name:",
    /// e.g. "atk:2d20+3-1d4". The regex yields 2D20 with modifier +3 and Add, then 1D4 with
    /// Subtract, so count becomes 3. Any invalid group shows a message and aborts the whole roll.
    /// </summary>
    private static void ProcessDiceUrl(string[] urlParts, string url)
    {
        var count = 0;
        // ReSharper disable once PossibleNullReferenceException
        var validSides = _validSides;
        var chunks = new List<DiceGroupDescriptor>(urlParts.Length);
        for (var chunksIndex = 1; chunksIndex < urlParts.Length; chunksIndex++)
        {
            var chunk = urlParts[chunksIndex];

            // An empty or blank segment, such as one made by a trailing or doubled '/', rejects
            // the URL.
            if (string.IsNullOrWhiteSpace(chunk))
            {
                SystemMessage.SendSystemMessage("Invalid Dice Spec", $"Empty dice group in url '{url}'", "OK", null, "", null);
                return;
            }

            var name = "";
            var firstColon = chunk.IndexOf(':');
            // The colon stays in the chunk; the regex does not match it and skips over it.
            if (firstColon != -1)
            {
                name = WebUtility.UrlDecode(chunk.Substring(0, firstColon));
                chunk = chunk.Substring(firstColon);
            }

            Log($"Dice group specifier >{chunk}<");

            // Group 1 is the sign, 2 an optional count, 3 the sides and 4 an optional signed
            // modifier; the D is case-insensitive and text between matches is skipped.
            var ms = Regex.Matches(chunk, @"(\+|\-|)(\d*)D(\d+)(\+\d+|\-\d+|)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            var dice = new DiceDescriptor[ms.Count];
            for (var index = 0; index < ms.Count; index++)
            {
                var m = ms[index];
                DiceManager.DiceOperator diceOperator = DiceManager.DiceOperator.Add;

                // Duplicate semantics from parse semantics
                switch (m.Groups[1]?.ToString())
                {
                    case "-":
                        diceOperator = DiceManager.DiceOperator.Subtract;
                        break;
                    case "+":
                    default:
                        diceOperator = DiceManager.DiceOperator.Add;
                        break;
                }

                Log($"Match: count = >{m.Groups[2]}< sides = >{m.Groups[3]}< modifier = >{m.Groups[4]}<");

                // NumberStyles.None rejects signs, so an empty count fails to parse and means 1. A
                // number too large for int also fails, giving a count of 1 or sides of 0, which
                // the valid-sides check rejects; a modifier outside the short range becomes 0.
                var numMatched = int.TryParse(m.Groups[2].ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out var numMatch);
                var num = numMatched ? numMatch : 1;
                var sideMatched = int.TryParse(m.Groups[3].ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out var sideMatch);
                var side = sideMatched ? sideMatch : 0;
                var modifierMatched = short.TryParse(m.Groups[4].ToString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var modifierMatch);
                var modifier = modifierMatched
                    ? modifierMatch
                    : (short) 0;

                if (!validSides.Contains(side))
                {
                    SystemMessage.SendSystemMessage("Invalid Dice Spec", $"TaleSpire does not support D{side} yet", "OK", null, "", null);
                    return;
                }

                count += num;
                // Dice are stored in reverse of their order in the chunk, so for "2d20+3-1d4"
                // index 0 holds the 1D4 and index 1 the 2D20.
                dice[ms.Count - 1 - index] = new DiceDescriptor("numbered1D" + side.ToString(), num, modifier, diceOperator);
            }

            // A segment with no matches still adds a group without dice; only a roll with no dice
            // at all is rejected below, through count.
            chunks.Add(new DiceGroupDescriptor(name, dice));
        }

        // The limit applies to the total over all groups, e.g. "20d6/21d6" counts 41 and is
        // refused.
        const int maximumNumberOfDice = 40;
        if (count > maximumNumberOfDice)
        {
            SystemMessage.SendSystemMessage("Invalid Dice Spec", $"The maximum number of dice currently supported for a single roll is {maximumNumberOfDice}. The url given has {count}.", "OK", null, "", null);
            return;
        }

        if (count == 0)
        {
            SystemMessage.SendSystemMessage("Invalid Dice Spec", $"Dice url must contain at least one die. The url in question was '{url}'", "OK", null, "", null);
            return;
        }

        var diceRollDescriptor = new DiceRollDescriptor(chunks.ToArray());
        // Outside a board a valid URL is parsed and then dropped without any message.
        if (InBoard)
        {
            GUIManager.DiceTray.SetDiceUrl(diceRollDescriptor);
        }
    }

    private static void ProcessBigTitleUrl(string[] urlParts)
    {
        if (!InBoard)
        {
            return;
        }

        if (urlParts.Length < 2)
        {
            return;
        }

        var message = urlParts[1];
    }

    private static void ProcessNoteUrl(string[] urlParts)
    {
        if (!InBoard)
        {
            return;
        }

        if (urlParts.Length < 2)
        {
            return;
        }

        var message = urlParts[1];
    }

    /// <summary>
    /// Needs a board, an id segment and GM mode; the id is tried as creature data first and
    /// placeable data second, and an unparseable or unknown id does nothing.
    /// </summary>
    private static void ProcessAssetUrl(string[] urlParts)
    {
        if (!InBoard)
        {
            return;
        }

        if (urlParts.Length < 2)
        {
            return;
        }

        if (!LocalClient.IsInGmMode)
        {
            SystemMessage.DisplayInfoText("Asset urls only work if you are in gm-mode");
            return;
        }

        BlobView<Bounce.TaleSpire.AssetManagement.CreatureData> creatureData = default;
        BlobView<Bounce.TaleSpire.AssetManagement.PlaceableData> placeableData = default;
        if (NGuid.TryParse(urlParts[1], out NGuid assetId))
        {
            if (AssetDb.TryGetCreatureData(assetId, ref creatureData))
            {
                CreatureSpawnerBoardTool.SwitchCreatureTool(new CreatureDataV2(assetId));
            }
            else if (AssetDb.TryGetPlaceableData(assetId, out placeableData))
            {
                TileBuilderBoardTool.SetupTileForPlacement(assetId, Unity.Mathematics.float3.zero, 0, default);
            }
        }
    }

    /// <summary>
    /// Expects "published-board/&lt;name&gt;/&lt;hex id&gt;" and, unlike the asset handler, does
    /// not require a board. The id is checked before the name, and the user is asked to add the
    /// board only when both decode.
    /// </summary>
    private static void ProcessPublishedBoard(string[] urlParts)
    {
        if (urlParts.Length < 3)
        {
            return;
        }

        if (!LocalClient.IsInGmMode)
        {
            SystemMessage.DisplayInfoText("Published board urls only work if you are in gm-mode");
            return;
        }

        NGuid lansaRexGuid = default;
        if (!NGuid.TryParseHexString(urlParts[2], out lansaRexGuid))
        {
            SystemMessage.DisplayInfoText("That does not seem to be a valid board uri");
            return;
        }

        if (!PublishedBoardManager.TryDecodeName(urlParts[1], out var boardName))
        {
            SystemMessage.DisplayInfoText("That does not seem to be a valid board uri name segment");
            return;
        }

        PublishedBoardManager.AskToAddPublishedBoardToCurrentCampaign(lansaRexGuid, boardName);
    }

    public static string MakeGotoBookmarkLink(MarkerGuid id)
    {
        // The id's four words as 8 hex digits each, as ProcessGoto parses it back (a published board's form).
        var data = id.Value.Data;
        // For words 1, 2, 3 and 4 the suffix is "00000001000000020000000300000004".
        return GOTO_BOOKMARK_PREFIX + $"{data.x:x8}{data.y:x8}{data.z:x8}{data.w:x8}";
    }

    /// <summary>
    /// Accepts exactly "goto/bookmark/&lt;hex id&gt;"; any other shape or second segment returns
    /// silently, while a bad hex id shows a message.
    /// </summary>
    private static void ProcessGoto(string[] urlParts)
    {
        if (urlParts.Length != 3)
        {
            return;
        }

        NGuid lansaRexGuid = default;
        switch (urlParts[1])
        {
            case "bookmark":
                if (NGuid.TryParseHexString(urlParts[2], out lansaRexGuid))
                {
                    MarkerManager.ProcessGotoBookmarkData(new MarkerGuid(lansaRexGuid));
                }
                else
                {
                    SystemMessage.DisplayInfoText("That does not seem to be a valid bookmark link");
                }
                break;
            default:
                return;
        }
    }
}
