/*
 * Lets the player pick a new spot for one creature and teleports it there on a left click. A
 * caller first passes in the creature with SetSelectedCreature, which also builds a ghost copy of
 * its renderers under the target indicator. Begin reads that creature, so it must already be set.
 * Each update moves the ghost to the cursor hit on tiles and the other indicator to the latest
 * legal spot found by the shared LegalPlacement, which OnEnable creates and OnDisable disposes.
 * End hides both indicators and destroys the ghost clones.
 */
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using static BouncePhysics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

public class CreatureTeleportBoardTool : BoardTool
{
    [SerializeField] private GameObject _teleportIndicator;
    [SerializeField] private GameObject _teleportTargetIndicator;
    [SerializeField] private Shader _ghostShader;
    [SerializeField] private SerializableCollisionQueryFilter tileQueryFilter;
    CreatureBoardAsset _selectedCreature;
    float _timer;

    private Creature.LegalPlacement _legalPlacement;

    void OnEnable()
    {
        _legalPlacement = new Creature.LegalPlacement();
    }

    void OnDisable()
    {
        _legalPlacement.Dispose();
        _legalPlacement = null;
    }

    public void SetSelectedCreature(CreatureBoardAsset creature)
    {
        _selectedCreature = creature;

        CopyRenderers(creature.gameObject);
    }

    public void CopyRenderers(GameObject go)
    {
        // Moving the indicator onto the creature first means clones that keep their world pose sit
        // at zero offset from it, so moving the indicator later moves the whole ghost.
        _teleportTargetIndicator.transform.position = go.transform.position;

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            GameObject clone = Instantiate(r.gameObject, _teleportTargetIndicator.transform, true);
            // Reading material gives each clone its own material copy, so swapping the shader does
            // not touch the creature's shared material.
            clone.GetComponent<Renderer>().material.shader = _ghostShader;
            clone.layer = 0;
        }
    }

    public void ClearRenderers()
    {
        int safetycount = 0;
        while (_teleportTargetIndicator.transform.childCount > 0)
        {
            GameObject child = _teleportTargetIndicator.transform.GetChild(0).gameObject;
            // Destroy only takes effect later in the frame, so the child is detached first to make
            // childCount drop and let the loop end; the counter caps it at 1000 passes.
            child.transform.SetParent(null);
            Destroy(child);
            safetycount++;
            if (safetycount > 1000)
            {
                Debug.LogError("This timed out, go look");
                break;
            }
        }
    }
    public override void Begin()
    {
        base.Begin();
        _timer = 0;

        Vector3 pos = _selectedCreature.transform.position;


        _teleportIndicator.transform.position = _selectedCreature.transform.position;
        _teleportIndicator.SetActive(true);
        _teleportTargetIndicator.SetActive(true);

        _legalPlacement.Init(pos);
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        // Clicks in the first 0.2 seconds after Begin are ignored, so the click that opened the
        // tool cannot teleport at once.
        if(click.isClick && click.buttonID == 0 && _timer > 0.2f)
        {
            CreaturePresenter.TeleportCreature(_selectedCreature, _legalPlacement.GetMostCurrentLegal());

            SwitchToOwnDefaultTool();
        }
    }

    public override void CallUpdate()
    {
        _timer += Time.deltaTime;
        HitInfo hit;
        if (CameraController.Raycast.GetRayPoint(out hit, tileQueryFilter))
        {
            float rad = _selectedCreature.BaseRadius;


            // The check point is raised by the base radius plus 0.05 above the hit, and both radii
            // are scaled from it: a radius of 0.5 gives a lift of 0.55 and values of 0.325 and
            // 0.4.
            _legalPlacement.UpdateLegalCheck(hit.point + new float3(0, rad + 0.05f, 0), rad * 0.65f, rad * 0.8f);

            _teleportIndicator.transform.position = _legalPlacement.GetMostCurrentLegal();
            _teleportTargetIndicator.transform.position = hit.point;
        }
    }

    public override void Back()
    {
        SwitchToOwnDefaultTool();
    }

    public override void End()
    {
        base.End();

        _selectedCreature = null;
        _teleportIndicator.SetActive(false);
        _teleportTargetIndicator.SetActive(false);

        ClearRenderers();
    }
}
