// The Systems scene's campaign upgrade (see SystemsScene.cs): the UIChimeraUpgrade that CampaignUpgrader shows while it
// upgrades a campaign from the main menu, on a canvas of its own: its processing panel (the progress text, the count of
// boards done, a row a board: name, spinner and check mark, hired from its prefab into the panel), the upgrade panel and
// its canvas group; and, last in the Systems hub, the sector and creature upload managers, whose updates carry the
// uploads of a board's upgrade at the main menu as they do those of a board being played.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static class CampaignUpgradePanel
    {
        public static void Build(GameObject hub)
        {
            Object(nameof(SectorUploadManager), hub.transform, typeof(SectorUploadManager));
            Object(nameof(CreatureUploadManager), hub.transform, typeof(CreatureUploadManager));

            GameObject canvas = UiObject("CampaignUpgrade", null, typeof(Canvas), typeof(CanvasScaler));
            var ui = UiObject("ChimeraUpgrade", canvas.transform, typeof(UIChimeraUpgrade)).GetComponent<UIChimeraUpgrade>();
            var processing = UiObject("Processing", ui.transform, typeof(ProcessItemsPanel)).GetComponent<ProcessItemsPanel>();
            var row = UiObject("BoardRow", Prefabs(processing.transform), typeof(ProcessItemsPanelItem)).GetComponent<ProcessItemsPanelItem>();
            Set(row, "rect", row.GetComponent<RectTransform>());
            Set(row, "spinnerSpeedCurve", new AnimationCurve());
            Fill(row, 0);
            object factory = Field<object>(processing, "itemFactory");
            Set(factory, "prefab", row);
            Set(factory, "parent", processing.transform);
            Set(factory, "poolParent", UiObject("Pool", processing.transform).transform);
            Fill(processing, 0);
            Set(ui, "processingPanel", processing);
            Fill(ui, 0);
            Set(Get<CampaignUpgrader>(hub), "_ui", ui);
        }
    }
}
