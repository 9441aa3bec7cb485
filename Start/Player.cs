// The player's part, when the command line asks for it (--create-campaign NAME): once signed in with the campaign list
// shown, the player creates a campaign with the main menu's own controls (its create button, the name typed into the
// dialog that asks for it, the dialog's accept button). It acts between frames, as input comes in.
using System;
using TMPro;
using UnityEngine;

namespace Start
{
    public sealed class Player
    {
        readonly string m_CampaignName;
        int m_Step;

        public Player(string campaignName) => m_CampaignName = campaignName;

        public void Act()
        {
            if (m_Step == 0)
            {
                var panel = UnityEngine.Object.FindObjectOfType<CampaignPanel>();
                if (panel == null || !BackendManager.HasConnectionToBackend) return;
                Console.WriteLine("[Player] clicks: create campaign");
                panel.CreateCampaign();
                m_Step = 1;
            }
            else if (m_Step == 1)
            {
                var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageTextField>();
                if (dialog == null) return;
                Console.WriteLine($"[Player] types \"{m_CampaignName}\" and clicks: {SceneBuild.Field<TextMeshProUGUI>(dialog, "_acceptText").text}");
                SceneBuild.Field<TMP_InputField>(dialog, "_input").text = m_CampaignName;
                dialog.PressAcceptBtn();
                m_Step = 2;
            }
        }
    }
}
