// The player's part, when the command line asks for it: once signed in with the campaign list shown, the player
// creates a campaign (--create-campaign NAME) with the main menu's own controls (its create button, the name typed
// into the dialog that asks for it, the dialog's accept button), and (--join) picks the first campaign listed and
// presses play. It acts between frames, as input comes in.
using System;
using TMPro;
using UnityEngine;

namespace Start
{
    public sealed class Player
    {
        public string CreateCampaign;
        public bool Join;
        int m_Step;
        CampaignUIListItem m_Row;

        public void Act()
        {
            switch (m_Step)
            {
                case 0:
                    var panel = UnityEngine.Object.FindObjectOfType<CampaignPanel>();
                    if (panel == null || !BackendManager.HasConnectionToBackend) return;
                    if (CreateCampaign != null)
                    {
                        Console.WriteLine("[Player] clicks: create campaign");
                        panel.CreateCampaign();
                    }
                    m_Step = CreateCampaign != null ? 1 : 2;
                    break;
                case 1:
                    var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageTextField>();
                    if (dialog == null) return;
                    Console.WriteLine($"[Player] types \"{CreateCampaign}\" and clicks: {SceneBuild.Field<TextMeshProUGUI>(dialog, "_acceptText").text}");
                    SceneBuild.Field<TMP_InputField>(dialog, "_input").text = CreateCampaign;
                    dialog.PressAcceptBtn();
                    m_Step = 2;
                    break;
                case 2:
                    if (!Join) return;
                    // A row is clicked once it has been on screen for a frame.
                    if (m_Row == null)
                    {
                        m_Row = UnityEngine.Object.FindObjectOfType<CampaignUIListItem>();
                        return;
                    }
                    Console.WriteLine($"[Player] clicks campaign: {m_Row.GetCampaignData().Alias}");
                    m_Row.Click();
                    m_Step = 3;
                    break;
                case 3:
                    Console.WriteLine("[Player] clicks: play");
                    UnityEngine.Object.FindObjectOfType<HostOrJoin>().PlayButton();
                    m_Step = 4;
                    break;
            }
        }
    }
}
