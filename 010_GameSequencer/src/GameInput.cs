// The project's input actions (InGameMap, General, MouseMap, PhotoMode) as the generated wrapper over its actions asset.
using UnityEngine.InputSystem;

/// <summary>
/// Every instance parses its own copy of the action data, so two instances keep separate enabled
/// states and separate binding overrides. Each map wrapper and action property below reaches back
/// into that one asset by name and caches nothing.
/// </summary>
public class GameInput
{
    /// <summary>
    /// Assigned only in the constructor and never replaced, so InputActionMap and InputAction
    /// objects taken from it stay the same for the life of this instance. Callers can also use it
    /// directly for asset-wide calls, such as enabling or disabling every map at once.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Each construction builds a new asset from the text below, so a malformed edit to that text
    /// fails here rather than at first use. Every map starts disabled, and no action reports input
    /// until a wrapper's Enable is called.
    /// </summary>
    public GameInput()
    {
        // Four maps, each listing its actions and then its bindings by action name. No binding
        // names a control scheme, so no binding is filtered out by one. A row marked isComposite
        // opens a composite, and the isPartOfComposite rows right after it fill that composite's
        // parts, so reordering rows can move a key into the wrong composite. Saved overrides refer
        // to the fixed binding ids, so changing an id leaves a stored override with nothing to
        // match. Several keys, such as left Ctrl, left Shift, C, X and the left mouse button, are
        // bound to more than one action.
        asset = InputActionAsset.FromJson(@"{ ""name"": ""GameInput"", ""maps"": [
  { ""name"": ""InGameMap"", ""id"": ""b2ec517f-e49b-52fd-bd73-9ac10f895b9c"", ""actions"": [
    {""name"": ""KbCameraMove"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
    {""name"": ""KbCameraRotate"", ""type"": ""Value"", ""expectedControlType"": ""Axis""},
    {""name"": ""KbCameraVertical"", ""type"": ""Value"", ""expectedControlType"": ""Axis""},
    {""name"": ""CameraRotate"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
    {""name"": ""MouseLeftButton"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Hold,MultiTap,Tap""},
    {""name"": ""MouseRightButton"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Hold,MultiTap,Tap""},
    {""name"": ""MouseMiddleButton"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Hold,MultiTap,Tap""},
    {""name"": ""DoubleClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""MultiTap""},
    {""name"": ""DoubleClickAlt"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""MultiTap""},
    {""name"": ""ElevationObjectModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""RotateObjectModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""SelectionModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""SlideObjectModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""SnapObjectModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""GMOverview"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""ExpandUI"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""RenameSelected"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""GotoBoardCenter"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""OpenAssetBrowser"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""Rotate90Degrees"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""Copy"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""Paste"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""Cut"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""Delete"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""Undo"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""Redo"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""AddFogToSelectedRegion"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""RemoveFogFromSelectedRegion"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Tap""},
    {""name"": ""SampleGridHeight"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""ToggleFlyingOnSelected"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""ToggleHideCreature"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""TeleportCreature"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""CreatureMovementModifier"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""CreatureMovement"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
    {""name"": ""SampleAssetForLibrary"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""ToggleFlashLight"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""PlayAsPlayer"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""PlayAsGM"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""OpenChatInput"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""Press(behavior=1)""},
    {""name"": ""QuickTool1"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""QuickTool2"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""QuickTool3"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""QuickTool4"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""ToggleBuildingMode"", ""type"": ""Button"", ""expectedControlType"": ""Button""}
  ], ""bindings"": [
    {""name"": ""2DVector"", ""id"": ""8115edb4-0e3f-5f59-8023-f79877e1c9c8"", ""path"": ""2DVector"", ""action"": ""KbCameraMove"", ""isComposite"": true},
    {""name"": ""up"", ""id"": ""d52aa94a-80d8-5fec-8758-e61f7b76e280"", ""path"": ""<Keyboard>/w"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""down"", ""id"": ""637c5e83-c01a-54a0-b0b2-f520837afd77"", ""path"": ""<Keyboard>/s"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""left"", ""id"": ""4ecb425a-9eaa-5b8e-8b02-4ce337b9953a"", ""path"": ""<Keyboard>/a"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""right"", ""id"": ""8b284ec3-18ee-582e-99cf-6df3b48ef0f1"", ""path"": ""<Keyboard>/d"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""1DAxis"", ""id"": ""3b1503b0-9f88-5bc9-82d5-2eacfa8f6f4d"", ""path"": ""1DAxis"", ""action"": ""KbCameraRotate"", ""isComposite"": true},
    {""name"": ""negative"", ""id"": ""8e9c8522-ffaf-5cb2-a8de-e0eff66f4f7f"", ""path"": ""<Keyboard>/q"", ""action"": ""KbCameraRotate"", ""isPartOfComposite"": true},
    {""name"": ""positive"", ""id"": ""27562fc2-93af-591f-ab9b-426857a5ee36"", ""path"": ""<Keyboard>/e"", ""action"": ""KbCameraRotate"", ""isPartOfComposite"": true},
    {""name"": ""1DAxis"", ""id"": ""e2cac5c4-ca12-5635-8290-642abec9ada5"", ""path"": ""1DAxis"", ""action"": ""KbCameraVertical"", ""isComposite"": true},
    {""name"": ""negative"", ""id"": ""8f5416ec-3049-54e4-943a-9d15e0e1c1a9"", ""path"": ""<Keyboard>/f"", ""action"": ""KbCameraVertical"", ""isPartOfComposite"": true},
    {""name"": ""positive"", ""id"": ""d189da3a-a6a9-529a-8ad5-d89f1ae69681"", ""path"": ""<Keyboard>/r"", ""action"": ""KbCameraVertical"", ""isPartOfComposite"": true},
    {""id"": ""924e9265-f24e-501e-a228-56320f2ffb57"", ""path"": ""<Mouse>/delta"", ""action"": ""CameraRotate""},
    {""id"": ""94301d3a-cfb8-5198-956c-ea67b20722ec"", ""path"": ""<Mouse>/leftButton"", ""action"": ""MouseLeftButton""},
    {""id"": ""bde4885c-d13d-5c7d-a007-2b6fa44b71e1"", ""path"": ""<Mouse>/rightButton"", ""action"": ""MouseRightButton""},
    {""id"": ""b71fb7bb-9e8c-5a31-b5a5-1a934bbe6eeb"", ""path"": ""<Mouse>/middleButton"", ""action"": ""MouseMiddleButton""},
    {""id"": ""f8c47ade-d792-58c5-b23a-bcb2bc1bc91d"", ""path"": ""<Mouse>/leftButton"", ""action"": ""DoubleClick""},
    {""name"": ""OneModifier"", ""id"": ""6b24e32c-26df-55ad-8c7e-3c2984645cb5"", ""path"": ""OneModifier"", ""action"": ""DoubleClickAlt"", ""isComposite"": true},
    {""name"": ""modifier"", ""id"": ""cdc35d76-3c2d-5677-9d76-4792a9bf5187"", ""path"": ""<Keyboard>/leftAlt"", ""action"": ""DoubleClickAlt"", ""isPartOfComposite"": true},
    {""name"": ""binding"", ""id"": ""cec68532-90a8-551e-8d82-ae198bd6f7af"", ""path"": ""<Mouse>/leftButton"", ""action"": ""DoubleClickAlt"", ""isPartOfComposite"": true},
    {""id"": ""fbdcd52d-4d67-582c-b628-52e2658bfad6"", ""path"": ""<Keyboard>/leftShift"", ""action"": ""ElevationObjectModifier""},
    {""id"": ""65e464c3-ff8f-59a9-bb4a-a32b139a510a"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""RotateObjectModifier""},
    {""id"": ""9751563c-496d-5159-b61c-08eff8bb0fdc"", ""path"": ""<Keyboard>/leftShift"", ""action"": ""SelectionModifier""},
    {""id"": ""0fbf049f-73f3-5e63-8693-a092a6cdff9b"", ""path"": ""<Keyboard>/leftAlt"", ""action"": ""SlideObjectModifier""},
    {""id"": ""2356f56c-f78f-509b-b4df-524f055d1c12"", ""path"": ""<Keyboard>/c"", ""action"": ""SnapObjectModifier""},
    {""id"": ""63314e09-740c-5c2e-8fbf-2b7bfc49c760"", ""path"": ""<Keyboard>/tab"", ""action"": ""GMOverview""},
    {""id"": ""f316e657-7f04-584e-80cc-0a8657aae585"", ""path"": ""<Keyboard>/space"", ""action"": ""ExpandUI""},
    {""id"": ""b1ae397f-947b-5167-b381-836ac25ed348"", ""path"": ""<Keyboard>/f2"", ""action"": ""RenameSelected""},
    {""id"": ""27072df5-9653-515f-886d-db0946a3236b"", ""path"": ""<Keyboard>/home"", ""action"": ""GotoBoardCenter""},
    {""id"": ""d063f72b-530e-56c4-a2e6-28a37eaffc5e"", ""path"": ""<Keyboard>/b"", ""action"": ""OpenAssetBrowser""},
    {""id"": ""f5e038c0-da54-55c4-9cef-b652c0e859da"", ""path"": ""<Keyboard>/x"", ""action"": ""Rotate90Degrees""},
    {""name"": ""OneModifier"", ""id"": ""c09c0f74-0754-57a4-a98c-a4a81cdfbe36"", ""path"": ""OneModifier"", ""action"": ""Copy"", ""isComposite"": true},
    {""name"": ""modifier"", ""id"": ""674d6dbd-ddcf-5f37-b6c5-6c3bb7e82a4f"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""Copy"", ""isPartOfComposite"": true},
    {""name"": ""binding"", ""id"": ""10afa91f-76fd-530a-871e-9318fe10f622"", ""path"": ""<Keyboard>/c"", ""action"": ""Copy"", ""isPartOfComposite"": true},
    {""name"": ""OneModifier"", ""id"": ""d5684214-53c8-5e77-82d1-80d20c2c6ae8"", ""path"": ""OneModifier"", ""action"": ""Paste"", ""isComposite"": true},
    {""name"": ""modifier"", ""id"": ""88a42d1a-6c67-50ed-b72b-b824c0c9f832"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""Paste"", ""isPartOfComposite"": true},
    {""name"": ""binding"", ""id"": ""6287c96e-ee10-5ac3-b119-2e824b9b4d6c"", ""path"": ""<Keyboard>/v"", ""action"": ""Paste"", ""isPartOfComposite"": true},
    {""name"": ""OneModifier"", ""id"": ""7fc0ac1b-ca33-5909-be62-21849e835cb9"", ""path"": ""OneModifier"", ""action"": ""Cut"", ""isComposite"": true},
    {""name"": ""modifier"", ""id"": ""7f9134f5-bb56-55ad-af53-4f2520256806"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""Cut"", ""isPartOfComposite"": true},
    {""name"": ""binding"", ""id"": ""53b77f4c-ba92-5133-b5f4-ecc3f21ec6e5"", ""path"": ""<Keyboard>/x"", ""action"": ""Cut"", ""isPartOfComposite"": true},
    {""id"": ""9d6bb12a-06ef-53a1-a0ca-b9a182095d26"", ""path"": ""<Keyboard>/delete"", ""action"": ""Delete""},
    {""name"": ""OneModifier"", ""id"": ""32f9f946-c287-5cb8-b071-6089f1c1cd0c"", ""path"": ""OneModifier"", ""action"": ""Undo"", ""isComposite"": true},
    {""name"": ""modifier"", ""id"": ""3d06a600-d35a-57ad-aa02-a7a097bba976"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""Undo"", ""isPartOfComposite"": true},
    {""name"": ""binding"", ""id"": ""51c5943f-3629-58d8-ab0d-01f32292498d"", ""path"": ""<Keyboard>/z"", ""action"": ""Undo"", ""isPartOfComposite"": true},
    {""name"": ""OneModifier"", ""id"": ""08c95bdc-9266-597e-be58-18434acca24f"", ""path"": ""OneModifier"", ""action"": ""Redo"", ""isComposite"": true},
    {""name"": ""modifier"", ""id"": ""ba3cfb2f-b67e-5017-a6b2-a19fdddf9e3a"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""Redo"", ""isPartOfComposite"": true},
    {""name"": ""binding"", ""id"": ""99890ee0-9cd1-5d00-a765-993573d77de8"", ""path"": ""<Keyboard>/y"", ""action"": ""Redo"", ""isPartOfComposite"": true},
    {""id"": ""443e4ed5-79f0-5547-bfc1-86bbb042d402"", ""path"": ""<Keyboard>/equals"", ""action"": ""AddFogToSelectedRegion""},
    {""id"": ""90d54263-a5eb-52ec-bdfb-0ca5ca607e84"", ""path"": ""<Keyboard>/minus"", ""action"": ""RemoveFogFromSelectedRegion""},
    {""id"": ""620eeaae-a46e-53cd-81f7-cd3e0e46e44e"", ""path"": ""<Keyboard>/g"", ""action"": ""SampleGridHeight""},
    {""id"": ""86e7bffd-5090-5338-bd70-04b458c5cc96"", ""path"": ""<Keyboard>/t"", ""action"": ""ToggleFlyingOnSelected""},
    {""id"": ""e6f059a3-e8e8-5429-b475-0c8e8138fae3"", ""path"": ""<Keyboard>/h"", ""action"": ""ToggleHideCreature""},
    {""id"": ""73eeecf0-b0a7-5b6d-9868-bc981015409c"", ""path"": ""<Keyboard>/leftCtrl"", ""action"": ""TeleportCreature""},
    {""id"": ""c6cfe504-9d06-55fd-9a0a-dce7d082eaa9"", ""path"": ""<Keyboard>/rightShift"", ""action"": ""CreatureMovementModifier""},
    {""name"": ""2DVector"", ""id"": ""6be20010-58d6-5159-818a-9a4067f20143"", ""path"": ""2DVector"", ""action"": ""CreatureMovement"", ""isComposite"": true},
    {""name"": ""up"", ""id"": ""e67b8a2a-f025-59e7-a506-80fe8894b66a"", ""path"": ""<Keyboard>/upArrow"", ""action"": ""CreatureMovement"", ""isPartOfComposite"": true},
    {""name"": ""down"", ""id"": ""35bd4a55-cfd8-53d8-8e93-9172a0abf94d"", ""path"": ""<Keyboard>/downArrow"", ""action"": ""CreatureMovement"", ""isPartOfComposite"": true},
    {""name"": ""left"", ""id"": ""5e4293ae-aeff-5f80-8f98-2d7563edd3a6"", ""path"": ""<Keyboard>/leftArrow"", ""action"": ""CreatureMovement"", ""isPartOfComposite"": true},
    {""name"": ""right"", ""id"": ""3229e299-b4b1-5dd1-b898-4c7174f15577"", ""path"": ""<Keyboard>/rightArrow"", ""action"": ""CreatureMovement"", ""isPartOfComposite"": true},
    {""id"": ""8400ea16-623b-5190-80f1-dfa40db138f3"", ""path"": ""<Keyboard>/p"", ""action"": ""SampleAssetForLibrary""},
    {""id"": ""2cf52a2c-1923-56f1-b607-342c61980d94"", ""path"": ""<Keyboard>/l"", ""action"": ""ToggleFlashLight""},
    {""id"": ""db563c61-bf0c-502b-b70f-a39ff96b08f7"", ""path"": ""<Keyboard>/f5"", ""action"": ""PlayAsPlayer""},
    {""id"": ""ea6ff49d-41c5-5512-983f-3638876d1a5a"", ""path"": ""<Keyboard>/f6"", ""action"": ""PlayAsGM""},
    {""id"": ""1487338b-9332-5791-aa8c-df66e07e086e"", ""path"": ""<Keyboard>/enter"", ""action"": ""OpenChatInput""},
    {""id"": ""89173203-5e0c-5216-befe-e2940fc243d5"", ""path"": ""<Keyboard>/1"", ""action"": ""QuickTool1""},
    {""id"": ""ff1bc098-95b6-5ff2-bce7-2982dd2683f8"", ""path"": ""<Keyboard>/2"", ""action"": ""QuickTool2""},
    {""id"": ""8cec5c20-79f0-5c4d-820c-42aedea97ead"", ""path"": ""<Keyboard>/3"", ""action"": ""QuickTool3""},
    {""id"": ""3d7631cb-f2f0-527a-995b-2980f858c79e"", ""path"": ""<Keyboard>/4"", ""action"": ""QuickTool4""},
    {""id"": ""6487c6b2-e2d6-531d-b300-9b9ee0fbb390"", ""path"": ""<Keyboard>/backquote"", ""action"": ""ToggleBuildingMode""}
  ] },
  { ""name"": ""General"", ""id"": ""c8564253-13bb-56f0-93b3-544897dcf471"", ""actions"": [
    {""name"": ""GoBack"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""PhotoModeToggle"", ""type"": ""Button"", ""expectedControlType"": ""Button""}
  ], ""bindings"": [
    {""id"": ""96209ec1-8aa5-5f92-a079-e3d49e6cae67"", ""path"": ""<Keyboard>/escape"", ""action"": ""GoBack""},
    {""id"": ""78812f2a-ce2f-5bd4-bfec-fdcb61bae826"", ""path"": ""<Keyboard>/f9"", ""action"": ""PhotoModeToggle""}
  ] },
  { ""name"": ""MouseMap"", ""id"": ""a664ac47-027b-556e-b2c0-c09a7a5ddc7b"", ""actions"": [
    {""name"": ""LMB"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""RMB"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
    {""name"": ""MMB"", ""type"": ""Button"", ""expectedControlType"": ""Button""}
  ], ""bindings"": [
    {""id"": ""018ce72e-c245-5391-8232-22313d9fc97b"", ""path"": ""<Mouse>/leftButton"", ""action"": ""LMB""},
    {""id"": ""15c3a297-a52f-543c-ba1d-573d2b7a3996"", ""path"": ""<Mouse>/rightButton"", ""action"": ""RMB""},
    {""id"": ""090d02f9-ae53-5b91-9127-556e09007ba2"", ""path"": ""<Mouse>/middleButton"", ""action"": ""MMB""}
  ] },
  { ""name"": ""PhotoMode"", ""id"": ""ee6f466d-b25c-50ed-a8ca-61b592b00389"", ""actions"": [
    {""name"": ""KbCameraMove"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
    {""name"": ""KbCameraRotate"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
    {""name"": ""KbCameraVertical"", ""type"": ""Value"", ""expectedControlType"": ""Axis""},
    {""name"": ""DoubleClick"", ""type"": ""Button"", ""expectedControlType"": ""Button"", ""interactions"": ""MultiTap""}
  ], ""bindings"": [
    {""name"": ""2DVector"", ""id"": ""49217ca8-541d-5107-b99f-4c72d5857fdd"", ""path"": ""2DVector"", ""action"": ""KbCameraMove"", ""isComposite"": true},
    {""name"": ""up"", ""id"": ""33c49011-54d4-5462-9916-06a35238b544"", ""path"": ""<Keyboard>/w"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""down"", ""id"": ""a93d7b3c-cc28-54d2-a50c-e56ba54e9f73"", ""path"": ""<Keyboard>/s"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""left"", ""id"": ""589b685d-422d-544b-adc2-9f944bd39a05"", ""path"": ""<Keyboard>/a"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""right"", ""id"": ""bd5a789b-15f0-5777-b13e-3f64a772451e"", ""path"": ""<Keyboard>/d"", ""action"": ""KbCameraMove"", ""isPartOfComposite"": true},
    {""name"": ""2DVector"", ""id"": ""5619bf9e-7182-561f-9026-c675095af5d5"", ""path"": ""2DVector"", ""action"": ""KbCameraRotate"", ""isComposite"": true},
    {""name"": ""up"", ""id"": ""70f17210-b6e6-5c23-bdd8-826d214a354c"", ""path"": ""<Keyboard>/upArrow"", ""action"": ""KbCameraRotate"", ""isPartOfComposite"": true},
    {""name"": ""down"", ""id"": ""a7ed6bf9-cf70-5c1c-aae5-345289c6b277"", ""path"": ""<Keyboard>/downArrow"", ""action"": ""KbCameraRotate"", ""isPartOfComposite"": true},
    {""name"": ""left"", ""id"": ""dca34faf-b29e-5c8a-b882-ccbc1760df9d"", ""path"": ""<Keyboard>/leftArrow"", ""action"": ""KbCameraRotate"", ""isPartOfComposite"": true},
    {""name"": ""right"", ""id"": ""88c1dd35-6b92-5e26-9ce4-bbc2cd2d7207"", ""path"": ""<Keyboard>/rightArrow"", ""action"": ""KbCameraRotate"", ""isPartOfComposite"": true},
    {""name"": ""1DAxis"", ""id"": ""732a5cd4-4507-52e8-b190-6abf54804dc7"", ""path"": ""1DAxis"", ""action"": ""KbCameraVertical"", ""isComposite"": true},
    {""name"": ""negative"", ""id"": ""cc46689c-181e-56ff-8a22-c0a0dc215935"", ""path"": ""<Keyboard>/f"", ""action"": ""KbCameraVertical"", ""isPartOfComposite"": true},
    {""name"": ""positive"", ""id"": ""6039adf9-d8cf-5813-b423-7ea64c0f0cfb"", ""path"": ""<Keyboard>/r"", ""action"": ""KbCameraVertical"", ""isPartOfComposite"": true},
    {""id"": ""327e0c46-ebda-5245-a217-ec6ab3a89ae9"", ""path"": ""<Mouse>/leftButton"", ""action"": ""DoubleClick""}
  ] }
] }");
    }

    /// <summary>
    /// Writes only the bindings whose paths, interactions or processors were changed at runtime,
    /// each recorded with its binding id, and not the whole asset. Because the ids come from fixed
    /// text, overrides saved from one instance can be loaded into another.
    /// </summary>
    public string SaveBindingOverridesAsJson() => asset.SaveBindingOverridesAsJson();

    /// <summary>
    /// Applies the overrides in json, matched by binding id, to the bindings parsed in the
    /// constructor. A GameInput created later starts without them, so this has to be called again
    /// on each new instance.
    /// </summary>
    public void LoadBindingOverridesFromJson(string json) => asset.LoadBindingOverridesFromJson(json);

    /// <summary>
    /// Builds a fresh wrapper on every read and looks the map up by name each time. throwIfNotFound
    /// turns a renamed or missing map into an exception here instead of a wrapper over null.
    /// Callers that read many actions can keep one wrapper, or the actions themselves.
    /// </summary>
    public InGameMapActions InGameMap => new InGameMapActions(asset.FindActionMap("InGameMap", throwIfNotFound: true));

    /// <summary>
    /// Holds only the map reference, so every copy acts on the same map. A default-constructed
    /// value has a null map and fails on any member.
    /// </summary>
    public struct InGameMapActions
    {
        /// <summary>
        /// Readonly, so a wrapper cannot be pointed at another map after construction.
        /// </summary>
        private readonly InputActionMap m_Map;
        /// <summary>
        /// Accepts any map. Nothing here checks that it holds the actions below, so a wrong map
        /// only shows when an action lookup throws.
        /// </summary>
        public InGameMapActions(InputActionMap map) { m_Map = map; }
        /// <summary>
        /// Every action property searches the map by name on each read and throws if the name is
        /// gone. This one reads a Vector2 from the W, S, A, D composite. Under the library's
        /// default normalized mode, W alone gives (0, 1) and W with D gives about (0.71, 0.71).
        /// </summary>
        public InputAction KbCameraMove => m_Map.FindAction("KbCameraMove", throwIfNotFound: true);
        /// <summary>
        /// Float axis from Q (negative) and E (positive). Q alone reads -1, E alone reads +1, and
        /// both held read 0 under the composite's default rule.
        /// </summary>
        public InputAction KbCameraRotate => m_Map.FindAction("KbCameraRotate", throwIfNotFound: true);
        /// <summary>
        /// Same axis pattern, with F as negative and R as positive.
        /// </summary>
        public InputAction KbCameraVertical => m_Map.FindAction("KbCameraVertical", throwIfNotFound: true);
        /// <summary>
        /// Bound to the mouse delta, so it reports movement since the last update rather than a
        /// position, and reads zero while the mouse is still.
        /// </summary>
        public InputAction CameraRotate => m_Map.FindAction("CameraRotate", throwIfNotFound: true);
        /// <summary>
        /// Carries Hold, MultiTap and Tap together on the left button. A callback tells which one
        /// produced it through the callback context's interaction property.
        /// </summary>
        public InputAction MouseLeftButton => m_Map.FindAction("MouseLeftButton", throwIfNotFound: true);
        /// <summary>
        /// The right and middle buttons get the same three interactions.
        /// </summary>
        public InputAction MouseRightButton => m_Map.FindAction("MouseRightButton", throwIfNotFound: true);
        public InputAction MouseMiddleButton => m_Map.FindAction("MouseMiddleButton", throwIfNotFound: true);
        /// <summary>
        /// MultiTap on the left button, which by default asks for two taps. That button also drives
        /// MouseLeftButton, DoubleClickAlt, MouseMap's LMB and PhotoMode's DoubleClick, in
        /// whichever of those maps are enabled.
        /// </summary>
        public InputAction DoubleClick => m_Map.FindAction("DoubleClick", throwIfNotFound: true);
        /// <summary>
        /// OneModifier composite: the left button counts only while left Alt is held, and the
        /// result still passes through MultiTap. Left Alt is also SlideObjectModifier's key.
        /// </summary>
        public InputAction DoubleClickAlt => m_Map.FindAction("DoubleClickAlt", throwIfNotFound: true);
        /// <summary>
        /// Left Shift, the same key as SelectionModifier, so pressing it actuates both.
        /// </summary>
        public InputAction ElevationObjectModifier => m_Map.FindAction("ElevationObjectModifier", throwIfNotFound: true);
        /// <summary>
        /// Left Ctrl, which is also TeleportCreature's key and the modifier of Copy, Paste, Cut,
        /// Undo and Redo.
        /// </summary>
        public InputAction RotateObjectModifier => m_Map.FindAction("RotateObjectModifier", throwIfNotFound: true);
        public InputAction SelectionModifier => m_Map.FindAction("SelectionModifier", throwIfNotFound: true);
        /// <summary>
        /// Left Alt, shared with DoubleClickAlt's modifier.
        /// </summary>
        public InputAction SlideObjectModifier => m_Map.FindAction("SlideObjectModifier", throwIfNotFound: true);
        /// <summary>
        /// The C key, which is also Copy's key, so Ctrl+C actuates this action as well.
        /// </summary>
        public InputAction SnapObjectModifier => m_Map.FindAction("SnapObjectModifier", throwIfNotFound: true);
        /// <summary>
        /// Bound to Tab. This and the next four (Space, F2, Home, B) are single keys without
        /// interactions and perform as soon as the key goes down.
        /// </summary>
        public InputAction GMOverview => m_Map.FindAction("GMOverview", throwIfNotFound: true);
        public InputAction ExpandUI => m_Map.FindAction("ExpandUI", throwIfNotFound: true);
        public InputAction RenameSelected => m_Map.FindAction("RenameSelected", throwIfNotFound: true);
        public InputAction GotoBoardCenter => m_Map.FindAction("GotoBoardCenter", throwIfNotFound: true);
        public InputAction OpenAssetBrowser => m_Map.FindAction("OpenAssetBrowser", throwIfNotFound: true);
        /// <summary>
        /// X with Tap, so it performs only on a short press followed by a release. X is also Cut's
        /// key.
        /// </summary>
        public InputAction Rotate90Degrees => m_Map.FindAction("Rotate90Degrees", throwIfNotFound: true);
        /// <summary>
        /// OneModifier composite of left Ctrl and C, with Tap. Ctrl must be down while C is tapped,
        /// and holding C past the tap time cancels the action instead of performing it.
        /// </summary>
        public InputAction Copy => m_Map.FindAction("Copy", throwIfNotFound: true);
        /// <summary>
        /// Paste, Cut, Undo and Redo repeat Copy's pattern with V, X, Z and Y.
        /// </summary>
        public InputAction Paste => m_Map.FindAction("Paste", throwIfNotFound: true);
        public InputAction Cut => m_Map.FindAction("Cut", throwIfNotFound: true);
        /// <summary>
        /// A plain Tap on the Delete key, with no modifier.
        /// </summary>
        public InputAction Delete => m_Map.FindAction("Delete", throwIfNotFound: true);
        public InputAction Undo => m_Map.FindAction("Undo", throwIfNotFound: true);
        public InputAction Redo => m_Map.FindAction("Redo", throwIfNotFound: true);
        /// <summary>
        /// Tap on the equals key. RemoveFogFromSelectedRegion works the same way on the minus key.
        /// </summary>
        public InputAction AddFogToSelectedRegion => m_Map.FindAction("AddFogToSelectedRegion", throwIfNotFound: true);
        public InputAction RemoveFogFromSelectedRegion => m_Map.FindAction("RemoveFogFromSelectedRegion", throwIfNotFound: true);
        /// <summary>
        /// G, T and H drive this and the next two actions as plain buttons.
        /// </summary>
        public InputAction SampleGridHeight => m_Map.FindAction("SampleGridHeight", throwIfNotFound: true);
        public InputAction ToggleFlyingOnSelected => m_Map.FindAction("ToggleFlyingOnSelected", throwIfNotFound: true);
        public InputAction ToggleHideCreature => m_Map.FindAction("ToggleHideCreature", throwIfNotFound: true);
        /// <summary>
        /// Left Ctrl alone, shared with RotateObjectModifier and the Ctrl shortcuts, so each of
        /// those also actuates this action.
        /// </summary>
        public InputAction TeleportCreature => m_Map.FindAction("TeleportCreature", throwIfNotFound: true);
        /// <summary>
        /// Right Shift. No other binding here uses it.
        /// </summary>
        public InputAction CreatureMovementModifier => m_Map.FindAction("CreatureMovementModifier", throwIfNotFound: true);
        /// <summary>
        /// Vector2 from the arrow keys, with the same composite pattern as KbCameraMove. PhotoMode
        /// binds these arrows to its own KbCameraRotate.
        /// </summary>
        public InputAction CreatureMovement => m_Map.FindAction("CreatureMovement", throwIfNotFound: true);
        /// <summary>
        /// P, L, F5 and F6 drive this and the next three actions.
        /// </summary>
        public InputAction SampleAssetForLibrary => m_Map.FindAction("SampleAssetForLibrary", throwIfNotFound: true);
        public InputAction ToggleFlashLight => m_Map.FindAction("ToggleFlashLight", throwIfNotFound: true);
        public InputAction PlayAsPlayer => m_Map.FindAction("PlayAsPlayer", throwIfNotFound: true);
        public InputAction PlayAsGM => m_Map.FindAction("PlayAsGM", throwIfNotFound: true);
        /// <summary>
        /// Press with behavior 1, the library's release-only setting, so it performs when Enter is
        /// released rather than when it goes down.
        /// </summary>
        public InputAction OpenChatInput => m_Map.FindAction("OpenChatInput", throwIfNotFound: true);
        /// <summary>
        /// QuickTool1 to QuickTool4 sit on the top-row keys 1 to 4, not on the numeric keypad.
        /// </summary>
        public InputAction QuickTool1 => m_Map.FindAction("QuickTool1", throwIfNotFound: true);
        public InputAction QuickTool2 => m_Map.FindAction("QuickTool2", throwIfNotFound: true);
        public InputAction QuickTool3 => m_Map.FindAction("QuickTool3", throwIfNotFound: true);
        public InputAction QuickTool4 => m_Map.FindAction("QuickTool4", throwIfNotFound: true);
        public InputAction ToggleBuildingMode => m_Map.FindAction("ToggleBuildingMode", throwIfNotFound: true);
        /// <summary>
        /// Enables every action in this map only; the other maps keep their own state. All wrappers
        /// for this map share one InputActionMap, so enabling through any of them is seen by all.
        /// </summary>
        public void Enable() { m_Map.Enable(); }
        /// <summary>
        /// Disabling also cancels any action of this map that is in progress, so a hold or
        /// multi-tap under way does not complete.
        /// </summary>
        public void Disable() { m_Map.Disable(); }
    }

    /// <summary>
    /// Same lookup pattern as InGameMap. General is its own map, so GoBack on Escape and
    /// PhotoModeToggle on F9 can stay enabled while InGameMap or PhotoMode is switched off.
    /// </summary>
    public GeneralActions General => new GeneralActions(asset.FindActionMap("General", throwIfNotFound: true));

    /// <summary>
    /// Same shape as InGameMapActions, and the same default-value and lookup rules hold.
    /// </summary>
    public struct GeneralActions
    {
        private readonly InputActionMap m_Map;
        public GeneralActions(InputActionMap map) { m_Map = map; }
        public InputAction GoBack => m_Map.FindAction("GoBack", throwIfNotFound: true);
        public InputAction PhotoModeToggle => m_Map.FindAction("PhotoModeToggle", throwIfNotFound: true);
        public void Enable() { m_Map.Enable(); }
        public void Disable() { m_Map.Disable(); }
    }

    /// <summary>
    /// Plain buttons on the left, right and middle mouse buttons with no interactions, unlike
    /// InGameMap's mouse actions. With both maps enabled, one click actuates an action in each.
    /// </summary>
    public MouseMapActions MouseMap => new MouseMapActions(asset.FindActionMap("MouseMap", throwIfNotFound: true));

    public struct MouseMapActions
    {
        private readonly InputActionMap m_Map;
        public MouseMapActions(InputActionMap map) { m_Map = map; }
        /// <summary>
        /// Performs on press with no tap or hold timing, so it fires for every click, including
        /// each click of a double click.
        /// </summary>
        public InputAction LMB => m_Map.FindAction("LMB", throwIfNotFound: true);
        public InputAction RMB => m_Map.FindAction("RMB", throwIfNotFound: true);
        public InputAction MMB => m_Map.FindAction("MMB", throwIfNotFound: true);
        public void Enable() { m_Map.Enable(); }
        public void Disable() { m_Map.Disable(); }
    }

    /// <summary>
    /// Shares action names with InGameMap but is a separate map. Its actions have their own enabled
    /// state, and an override on one map's KbCameraMove leaves the other's alone.
    /// </summary>
    public PhotoModeActions PhotoMode => new PhotoModeActions(asset.FindActionMap("PhotoMode", throwIfNotFound: true));

    public struct PhotoModeActions
    {
        private readonly InputActionMap m_Map;
        public PhotoModeActions(InputActionMap map) { m_Map = map; }
        /// <summary>
        /// Same W, S, A, D composite as InGameMap's KbCameraMove.
        /// </summary>
        public InputAction KbCameraMove => m_Map.FindAction("KbCameraMove", throwIfNotFound: true);
        /// <summary>
        /// Unlike InGameMap's Axis of the same name, this is a Vector2 from the arrow keys, so
        /// reading it as a float fails.
        /// </summary>
        public InputAction KbCameraRotate => m_Map.FindAction("KbCameraRotate", throwIfNotFound: true);
        public InputAction KbCameraVertical => m_Map.FindAction("KbCameraVertical", throwIfNotFound: true);
        public InputAction DoubleClick => m_Map.FindAction("DoubleClick", throwIfNotFound: true);
        /// <summary>
        /// Works as in InGameMapActions. Enabling PhotoMode alongside InGameMap leaves W, S, A, D,
        /// F, R and the left button driving actions in both.
        /// </summary>
        public void Enable() { m_Map.Enable(); }
        public void Disable() { m_Map.Disable(); }
    }
}
