// The UI scene, loaded with the BuilderScene: the in-game GUI. GUIManager on the UI canvas (the canvas ToggleUIDrawing
// switches) with the panels and texts it hands out: the border panels (the atmosphere panel on the left), the chat (its
// message stack with the factories of its sections and messages, the input field) and the speech bubbles, the dice tray
// with its dice buttons and the roll result, the in-game texts and rulers, the initiative strip, the asset browser with
// its search and the inventory, the GM's request messages on the clients' portraits, the world icons and tool texts, the
// settings button, the board's name (its rename button's); beside it the cutscene sequencer and the screenshot key
// (UiScene.Panels.cs). List-item prefabs are kept under an inactive holder, out of play. Nothing is drawn; fields no
// code reads are left out.
using System;
using System.Collections.Generic;
using System.Reflection;
using GameChat.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class UiScene
    {
        /// <summary>The holder of the list-item prefabs, inactive.</summary>
        static Transform s_Prefabs;

        public static void Build()
        {
            GameObject gui = UiObject("GUI", null, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(GUIManager));
            s_Prefabs = Object("Prefabs", gui.transform).transform;
            s_Prefabs.gameObject.SetActive(false);
            var manager = gui.GetComponent<GUIManager>();
            Transform t = gui.transform;

            Set(manager, "_buildModeToggle", Add<Toggle>("BuildModeToggle", t));
            var role = Add<TMP_Dropdown>("RoleDropdown", t);
            role.AddOptions(new List<string> { "Player", "Game Master" });
            role.onValueChanged.AddListener(manager.SetPlayerMode);
            Set(manager, "_roleDropdown", role);
            // The override text shows only while the GUI override is on, the loading message only while a board loads (off
            // the board, whichever the role).
            Set(manager, "_OverrideText", Text("OverrideText", Shown("Override", t, "_forceShowInUIOverride")));
            Set(manager, "_loadingMessageText", Text("LoadingMessage", Shown("Loading", t, "_onlyWhileLoading", "_outsideOfBoard", "_player", "_gm")));
            var exitMenu = Add<GUIExitMenu>("ExitMenu", t);
            Set(exitMenu, "_tweener", exitMenu.gameObject.AddComponent<RectTransformTweener>());
            Set(manager, "_exitMenu", exitMenu);
            ExitMenu(exitMenu);
            // The GM request a player waits on: closed until a request opens it.
            var pending = Panel<UIPendingRequestPanel>("PendingRequest", t);
            pending.gameObject.AddComponent<UIPanel>();
            pending.gameObject.SetActive(false);
            Set(manager, "_playerRequestPending", pending);
            Add<UI_ToggleSettings>("SettingsButton", t);
            Panel<BoardName>("BoardName", t);

            BorderPanels(manager, t);
            CampaignPanels(manager);
            Chat(manager, t);
            Dice(manager, t);
            InGameTexts(manager, t);
            Initiative(t);
            AssetBrowser(manager, t);
            Requests(t);
            Cutscenes(t);
            ShotPanel(t);
            Menus(t);

            Values(gui);
        }

        /// <summary>
        /// The serialized values of the engine's own classes (events, curves) that are still null get a new one, as
        /// the engine gives them.
        /// </summary>
        internal static void Values(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                for (Type t = behaviour.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Type type = f.FieldType;
                        if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                        if (f.GetValue(behaviour) != null || !type.IsClass || type.IsAbstract || typeof(UnityEngine.Object).IsAssignableFrom(type)) continue;
                        if (!type.IsDefined(typeof(SerializableAttribute), false) || type.GetConstructor(Type.EmptyTypes) == null) continue;
                        Type engine = type;
                        while (engine != null && engine.Assembly != typeof(MonoBehaviour).Assembly) engine = engine.BaseType;
                        if (engine != null && engine != typeof(object)) f.SetValue(behaviour, Activator.CreateInstance(type));
                    }
        }

        /// <summary>
        /// The left border panels (atmosphere, building, board, tutorial) and the right ones, each container with its
        /// content, the button group its buttons are made into (a button's selection opens its panel) and their prefab.
        /// </summary>
        static void BorderPanels(GUIManager manager, Transform parent)
        {
            UI_BorderContainer left = BorderContainer("LeftBorder", parent);
            Transform content = Field<Transform>(left, "_contentContainer");
            Set(manager, "_AtmospherePanel", ContainerContent("AtmospherePanel", content, typeof(UIAtmosphereSettings)));
            Set(manager, "_BuildingPanel", ContainerContent("BuildingPanel", content));
            Set(manager, "_BoardPanel", ContainerContent("BoardPanel", content));
            Set(manager, "_TutorialPanel", ContainerContent("TutorialPanel", content));
            Atmosphere(content.Find("AtmospherePanel").GetComponent<UIAtmosphereSettings>());
            Set(manager, "_leftBornerContainer", left);
            Set(manager, "_rightBornerContainer", BorderContainer("RightBorder", parent));
        }

        static UI_BorderContainer BorderContainer(string name, Transform parent)
        {
            GameObject go = UiObject(name, parent, typeof(RectTransformTweener), typeof(UI_BorderContainer));
            var container = go.GetComponent<UI_BorderContainer>();
            Set(container, "_contentContainer", UiObject("Content", go.transform).transform);
            Set(container, "_contentMover", UiObject("ContentMover", go.transform).GetComponent<RectTransform>());
            var buttons = Add<UI_SelectGroup>("Buttons", go.transform);
            Set(buttons, "allowDeselection", true);
            On<GameObject>(buttons, "OnSelectionChange", container.SelectPanel);
            Set(container, "_buttonContainer", buttons);
            Set(container, "_buttonPool", UiObject("ButtonPool", go.transform).transform);
            Set(container, "_buttonPrefab", Prefab<UI_BorderContainerButton>("BorderButton"));
            Set(container, "_transitionCurve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f)));
            return container;
        }

        /// <summary>A border panel the game master sees a button for.</summary>
        static UIContainerContent ContainerContent(string name, Transform parent, params Type[] components)
        {
            var content = UiObject(name, parent, typeof(UIContainerContent)).GetComponent<UIContainerContent>();
            foreach (Type type in components) content.gameObject.AddComponent(type);
            content.GMVisable = true;
            Set(content, "_panelName", name);
            return content;
        }

        /// <summary>
        /// The chat: the message manager with its stack handler (the content the sections stack in, inside a frame;
        /// the factories of the sections, the event, dice result and chat messages; the pools of the dice result's
        /// cells), the input field, and the speech bubbles on a canvas of their own.
        /// </summary>
        static void Chat(GUIManager manager, Transform parent)
        {
            GameObject chat = UiObject("Chat", parent, typeof(UIChatMessageManager), typeof(UIMessageStackHandler), typeof(UIChatMessageSharedPool));
            var messages = chat.GetComponent<UIChatMessageManager>();
            var stack = chat.GetComponent<UIMessageStackHandler>();
            var shared = chat.GetComponent<UIChatMessageSharedPool>();
            Set(messages, "stackHandler", stack);
            Set(messages, "rect", chat.GetComponent<RectTransform>());
            var frame = UiObject("Frame", chat.transform).GetComponent<RectTransform>();
            var stackContent = UiObject("Content", frame).GetComponent<RectTransform>();
            Set(stack, "rect", stackContent);
            Set(stack, "btnGoToBottom", Add<Button>("GoToBottom", chat.transform));
            Set(stack, "sharedPool", shared);
            Transform pool = Pool("Pool", chat.transform);

            var section = Prefab<UIChatMessageSection>("Section", 1, typeof(Canvas));
            Set(section, "sectionCanvas", section.GetComponent<Canvas>());
            Factory(stack, "sectionFactory", section, stackContent, pool);
            Factory(stack, "chatEventFactory", Prefab<UIChatMessageEvent>("EventMessage"), stackContent, pool);
            Factory(stack, "chatMessageFactory", Prefab<UIChatMessageChat>("ChatMessage"), stackContent, pool);
            var roll = Prefab<UIChatMessageRollResult>("DiceResultMessage");
            Field<GameObject>(roll, "multipleDice").AddComponent<GridLayoutGroup>().constraintCount = 9;
            Factory(stack, "chatDiceResultFactory", roll, stackContent, pool);
            Factory(shared, "operatorFactory", Operator(), null, pool);
            Factory(shared, "diceScoreFactory", Prefab<UIDiceScoreItem>("DiceScore"), null, pool);
            Factory(shared, "totalTextFactory", Total(), null, pool);
            Set(manager, "chatMessageManager", messages);

            var input = Panel<UIChatInputField>("ChatInput", parent);
            Set(manager, "chatInput", input);

            GameObject bubbles = UiObject("TextBubbles", parent, typeof(Canvas), typeof(TextBubbleManager));
            var bubble = Prefab<TextBubble>("TextBubble", 0, typeof(Image));
            var tail = Add<TextBubbleTail>("Tail", bubble.transform);
            Set(tail, "_bubble", bubble);
            tail.gameObject.AddComponent<CanvasRenderer>();
            tail.points = new List<Vector3> { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
            Set(bubble, "_tail", tail);
            Fill(bubble, 0);
            Set(bubbles.GetComponent<TextBubbleManager>(), "_bubblePrefab", bubble);
        }

        /// <summary>
        /// The dice tray (the GM's spawn tray, the tray of chosen dice and the tray of a shared link's roll, with the
        /// item, operator, die and total prefabs and their pools), one button a die (the sides a link may name), the
        /// roll button, and the roll result with its own prefabs and pools.
        /// </summary>
        static void Dice(GUIManager manager, Transform parent)
        {
            GameObject trayObject = UiObject("DiceTray", parent, typeof(RectTransformTweener), typeof(UIDiceTray));
            var tray = trayObject.GetComponent<UIDiceTray>();
            Transform t = trayObject.transform;
            Set(tray, "_tweener", trayObject.GetComponent<RectTransformTweener>());
            Set(tray, "_gmSpawnTray", UiObject("GmSpawnTray", t));
            Set(tray, "_gmSpawnPool", Pool("TrayItemPool", t));
            Set(tray, "_diceTrayTransform", UiObject("Tray", t).GetComponent<RectTransform>());
            Set(tray, "_diceUrlTrayTransform", UiObject("UrlTray", t).GetComponent<RectTransform>());
            Set(tray, "_prefab", Prefab<UIDiceTrayItem>("TrayItem"));
            Set(tray, "_operatorPrefab", Operator());
            Set(tray, "_uiDiceScorePrefab", Prefab<UIDiceUrlItem>("UrlDie"));
            Set(tray, "_totalTextPrefab", Total());
            Set(tray, "_operatorFactoryPool", Pool("OperatorPool", t));
            Set(tray, "_scoreFactoryPool", Pool("ScorePool", t));
            Set(tray, "_totalTextFactoryPool", Pool("TotalPool", t));
            Set(manager, "_dicetray", tray);

            foreach (int sides in new[] { 4, 6, 8, 10, 12, 20, 100 })
            {
                GameObject go = UiObject("D" + sides, t, typeof(EventTrigger), typeof(UIAddDiceButton));
                var button = go.GetComponent<UIAddDiceButton>();
                Set(button, "_resourceName", "numbered1D" + sides);
                Fill(button, 0);
                button.m_SendDiceData = new DiceData();
                button.m_SendDiceData.AddListener(tray.UpdateTrayDice);
                Trigger(go.GetComponent<EventTrigger>(), EventTriggerType.PointerDown, button.PointerDown);
            }
            GameObject roll = UiObject("Roll", t, typeof(EventTrigger));
            Trigger(roll.GetComponent<EventTrigger>(), EventTriggerType.PointerDown, _ => tray.ButtonDown());
            Trigger(roll.GetComponent<EventTrigger>(), EventTriggerType.PointerClick, _ => tray.SpawnDice());

            var result = UiObject("DiceRollResult", parent, typeof(UIDiceRollResult)).GetComponent<UIDiceRollResult>();
            Transform r = result.transform;
            Set(result, "_portrait", Portrait("Portrait", r));
            Set(result, "_multipleDice", UiObject("MultipleDice", r));
            Set(result, "_operatorPrefab", Operator());
            Set(result, "_uiDiceScorePrefab", Prefab<UIDiceScoreItem>("ResultDie"));
            Set(result, "_totalTextPrefab", Total());
            Set(result, "_operatorFactoryPool", Pool("OperatorPool", r));
            Set(result, "_scoreFactoryPool", Pool("ScorePool", r));
            Set(result, "_totalTextFactoryPool", Pool("TotalPool", r));
            Fill(result, 1);
            Set(manager, "_diceRollResult", result);
        }

        /// <summary>The texts that follow world points (ruler lengths, names) with their item prefab, and the ruler buttons.</summary>
        static void InGameTexts(GUIManager manager, Transform parent)
        {
            var texts = Add<UIInGameText>("InGameText", parent);
            Set(texts, "prefab", Prefab<UIIngameTextItem>("InGameTextItem"));
            Set(texts, "poolTransform", Pool("Pool", texts.transform));
            Set(texts, "activeCanvasTransform", UiObject("Active", texts.transform).transform);
            Set(manager, "ingameTextManager", texts);
            Panel<UI_Rulers>("Rulers", parent);

            var indicator = Panel<ToolIndicatorUI>("ToolIndicator", parent);
            Factory(indicator, "textFactory", Prefab<TextFactoryItemBehaviour>("ToolText"), indicator.transform, Pool("Pool", indicator.transform));
            var icons = Panel<UIWorldIcons>("WorldIcons", parent);
            Set(icons, "_prefab", Prefab<UIWorldIconItem>("WorldIcon"));
        }

        /// <summary>
        /// The clients' portraits (the GM's own among them in GM mode), each with the message of the GM request that
        /// heads its client's queue (approve and decline).
        /// </summary>
        static void Requests(Transform parent)
        {
            GameObject go = UiObject("Clients", parent, typeof(GridLayoutGroup), typeof(UIClientsPanel));
            var clients = go.GetComponent<UIClientsPanel>();
            Set(clients, "_gridLayout", go.GetComponent<GridLayoutGroup>());
            Set(clients, "_portraitsPool", Pool("PortraitPool", go.transform));
            Set(clients, "_prefab", Portrait("ClientPortrait", s_Prefabs));
        }

        /// <summary>A client's portrait: names, avatars, the GM slot, and its GM request message.</summary>
        static UIClientPortrait Portrait(string name, Transform parent)
        {
            var portrait = UiObject(name, parent, typeof(UIClientPortrait)).GetComponent<UIClientPortrait>();
            var message = Add<UIEventMessage>("EventMessage", portrait.transform);
            Set(message, "_portrait", portrait);
            Set(message, "_text", Text("Text", message.transform));
            Set(portrait, "_uiEventMessage", message);
            Fill(portrait, 0);
            return portrait;
        }

        // ---- helpers

        static T Add<T>(string name, Transform parent) where T : Component => UiObject(name, parent, typeof(T)).GetComponent<T>();

        static TextMeshProUGUI Text(string name, Transform parent)
        {
            var text = Add<TextMeshProUGUI>(name, parent);
            text.text = "";
            return text;
        }

        /// <summary>Where a factory's free items wait (inactive themselves, so they wake when made).</summary>
        static Transform Pool(string name, Transform parent) => UiObject(name, parent).transform;

        /// <summary>
        /// A list-item prefab under the holder: T (and the other components), its own rect where it names one, and its
        /// serialized references filled to the depth.
        /// </summary>
        static T Prefab<T>(string name, int depth = 1, params Type[] components) where T : Component
        {
            GameObject go = UiObject(name, s_Prefabs, typeof(T));
            foreach (Type type in components) go.AddComponent(type);
            var item = go.GetComponent<T>();
            for (Type type = typeof(T); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (string field in new[] { "rect", "Rect", "rectTransform" })
                {
                    var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (f != null && f.FieldType == typeof(RectTransform)) f.SetValue(item, go.GetComponent<RectTransform>());
                }
            Fill(item, depth);
            return item;
        }

        /// <summary>The operator cell of a dice formula: a text ("+", "-", "=").</summary>
        static FactoryItemBehaviour Operator() =>
            UiObject("Operator", s_Prefabs, typeof(TextMeshProUGUI), typeof(FactoryItemBehaviour)).GetComponent<FactoryItemBehaviour>();

        /// <summary>The total cell of a dice formula: its own text.</summary>
        static UIDiceTotalItem Total()
        {
            GameObject go = UiObject("Total", s_Prefabs, typeof(TextMeshProUGUI), typeof(UIDiceTotalItem));
            Set(go.GetComponent<UIDiceTotalItem>(), "_text", go.GetComponent<TextMeshProUGUI>());
            return go.GetComponent<UIDiceTotalItem>();
        }

        /// <summary>A FactoryInspectorSetup field: the prefab, where hired items go and where free ones wait.</summary>
        static void Factory(Component owner, string field, Component prefab, Transform parent, Transform pool)
        {
            object setup = Activator.CreateInstance(FieldType(owner, field));
            Set(setup, "prefab", prefab);
            Set(setup, "parent", parent);
            Set(setup, "poolParent", pool);
            Set(owner, field, setup);
        }

        static void Trigger(EventTrigger trigger, EventTriggerType id, UnityAction<BaseEventData> action)
        {
            var entry = new EventTrigger.Entry { eventID = id };
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }

        /// <summary>A serialized UnityEvent field of the component, made if still null, with the listener added.</summary>
        static void On<T>(Component target, string field, UnityAction<T> listener)
        {
            var e = Field<UnityEvent<T>>(target, field);
            if (e == null)
            {
                e = (UnityEvent<T>)Activator.CreateInstance(FieldType(target, field), true);
                Set(target, field, e);
            }
            e.AddListener(listener);
        }

        static void On<T0, T1>(Component target, string field, UnityAction<T0, T1> listener)
        {
            var e = Field<UnityEvent<T0, T1>>(target, field);
            if (e == null)
            {
                e = (UnityEvent<T0, T1>)Activator.CreateInstance(FieldType(target, field), true);
                Set(target, field, e);
            }
            e.AddListener(listener);
        }

        static Type FieldType(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f.FieldType;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
