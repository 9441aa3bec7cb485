/*
 * One thumbnail entry in the cutscene panel. It holds a CutsceneData and has CameraController
 * render that view into a RawImage. The render callback sets the texture, tints it white and
 * activates the object. A pool return deselects the entry, blanks the image to black and clears
 * the data. Selection is exclusive through UI_Cutscene.DeselectExcept, and only the party GM can
 * push a selected cutscene as the shared focus.
 */
using Bounce.Unmanaged;
using UnityEngine;
using UnityEngine.UI;

public class UI_CamCacheItem : FactoryItemBehaviour, GUIDisplaySendChangeMessage.IOnOpen
{
    private UI_Cutscene _cutsceneTools;
    [SerializeField] private RawImage image;
    [SerializeField] private Image selectedImage;
    private CutsceneData _state;
    public NGuid Id => _state.Guid;
    public bool Selected { get; private set; }

    public void Setup(UI_Cutscene cutsceneTools, CutsceneData state)
    {
        _cutsceneTools = cutsceneTools;
        _state = state;
        CameraController.RenderThumbnail(ScreenGrabCallback, _state);
    }

    public void OnOpen()
    {
        // Refreshes the thumbnail each time the panel opens, but skips data that reports itself as
        // not valid.
        if (_state.IsValid)
        {
            CameraController.RenderThumbnail(ScreenGrabCallback, _state);
        }
    }

    private void ScreenGrabCallback(Texture2D texture)
    {
        image.texture = texture;
        image.color = Color.white;
        gameObject.SetActive(true);
    }

    public void Remove()
    {
        // Focus is cleared with an empty CutsceneData before removal, but only when this entry was
        // selected and the local client is party GM.
        if (Selected && LocalClient.IsPartyGm)
        {
            CutsceneManager.SetCutsceneFocus(new CutsceneData());
        }

        CutsceneManager.RemoveCutscene(Id);
    }

    public void SyncCamera()
    {

        // Acts as a toggle. Any client can deselect locally, but only the party GM selects, sets
        // focus or clears focus; other clients get an info message instead.
        if (Selected)
        {
            Deselect();
            if (LocalClient.IsPartyGm)
            {
                CutsceneManager.SetCutsceneFocus(new CutsceneData());
            }
        }
        else
        {
            if (LocalClient.IsPartyGm)
            {
                Select();
                CutsceneManager.SetCutsceneFocus(_state);
            }
            else
            {
                SystemMessage.DisplayInfoText("You can not lock the players to this view as you are not currently the party-gm", 6);
            }
        }
    }

    public void Select()
    {
        _cutsceneTools.DeselectExcept(this);
        Selected = true;
        selectedImage.enabled = true;
    }
    
    public void Deselect()
    {
        Selected = false;
        selectedImage.enabled = false;
    }

    protected override void OnReturnToFactory()
    {
        Deselect();
        image.texture = null;
        image.color = Color.black;
        _state = default;
        base.OnReturnToFactory();
    }

    public void PreviewCamera()
    {
        CameraController.PreviewCutsceneState(_state);
    }

}
