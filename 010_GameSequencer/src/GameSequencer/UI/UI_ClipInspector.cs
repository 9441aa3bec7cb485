/*
 * Edits the creature clip selected in the sequencer: its action type, its action text, and the
 * target, victim, reset creatures and three world points picked with the mouse. Select turns on
 * one pick mode, and Update then raycasts from the cursor each frame, previewing positions and
 * committing on left mouse release, after which the mode ends. Walk generation instead chains move
 * or rotate clips by duplicating the open clip at each click. Any pick mode ends when the object
 * is disabled, which also happens whenever the manager rebuilds clips and hides this inspector.
 */
using Bounce.Unmanaged;
using UnityEngine;

namespace GameSequencer.UI
{
    public class UI_ClipInspector : UIMonoBehaviour
    {
        #pragma warning disable 
        [SerializeField]
        private SerializableCollisionQueryFilter raycastMask;
        [SerializeField]
        private SerializableCollisionQueryFilter raycastMaskTiles;
        
        [SerializeField]
        private TMPro.TMP_Dropdown actionDropdown;
        
        [SerializeField]
        private TMPro.TMP_InputField textInput;
        
        [SerializeField]
        private TMPro.TextMeshProUGUI targetText;
        
        [SerializeField]
        private TMPro.TextMeshProUGUI victimText;

        [SerializeField]
        private UI_GameSequencer manager;
        #pragma warning restore 
        
        private CreatureClip   _clip;

        /// <summary>
        /// Values are cast from the int passed to Select, so button indices must follow this order,
        /// from 1 for Target through 7 for WalkGenerator.
        /// </summary>
        private enum Selection
        {
            None,
            Target,
            Victim,
            Pos01,
            Pos02,
            Rot,
            ResetCreature,
            WalkGenerator,
        }

        private Selection      _selection;

        private void Awake()
        {
            // Lists the names of the first 16 Action values so that a dropdown index equals the
            // enum's integer, which SetActionType and Open rely on.
            actionDropdown.ClearOptions();
            var actions = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 16; i++)
            {
                var act = (CreatureClip.Action)i;
                actions.Add(act.ToString());
            }
            actionDropdown.AddOptions(actions);
        }

        public void SetActionType(int index)
        {
            if(_clip!=null)
                _clip.actionType = (CreatureClip.Action)index;
        }
        /// <summary>
        /// Non-creature clips are ignored and leave the previous clip in place. Fields are filled
        /// without notification so that opening does not write back into the clip.
        /// </summary>
        public void Open(Clip clip)
        {
            if(!(clip is CreatureClip creatureClip))
                return;
            _clip = creatureClip;
            actionDropdown.SetValueWithoutNotify((int) _clip.actionType);
            textInput.SetTextWithoutNotify(_clip.ActionString);
            gameObject.SetActive(true);
            TryToFindTarget(_clip);
            TryToFindVictim(_clip);
        }
        public void Duplicate()
        {
            if (_clip != null)
            {
                // UpdateClips hides this inspector, and its OnDisable clears _clip, so the
                // duplicate is not opened here.
                _clip.Duplicate();
                manager.UpdateClips(manager.SequencerManager.CutsceneData);
            }
        }
        private void TryToFindTarget(CreatureClip clip)
        {
            // A default guid means no target was set and skips the lookup, and a guid with no
            // asset on the board also shows [None].
            if ((clip.TargetNGuid != default) &&
                (CreaturePresenter.TryGetAsset(new CreatureGuid(clip.TargetNGuid), out CreatureBoardAsset first)))
            {
                targetText.SetText("Target : <color=green>" + first.Creature.Name + "</color>");
            }
            else
            {
                targetText.SetText("Target : [None]");
            }
        }
        
        private void TryToFindVictim(CreatureClip clip)
        {
            if ((clip.VictimNGuid != default) &&
                (CreaturePresenter.TryGetAsset(new CreatureGuid(clip.VictimNGuid), out CreatureBoardAsset first)))
            {
                victimText.SetText("Victim : <color=red>" + first.Creature.Name + "</color>");
            }
            else
            {
                victimText.SetText("Victim : [None]");
            }
        }
        public void SetText(string text)
        {
            if(_clip == null)
                return;
            _clip.ActionString = text;
        }

        private void OnDisable()
        {
            _clip = null;
            _selection = Selection.None;
            // Priority 8 is the slot this inspector uses for every cursor icon it sets or clears.
            MouseManager.CursorIcon.ClearIconAtPriority(8);
        }

        public void Select(int index)
        {
            // Acts as a toggle: while any mode is active, another call cancels it instead of
            // switching to the new index.
            if (_selection != Selection.None)
            {
                _selection = Selection.None;
                MouseManager.CursorIcon.ClearIconAtPriority(8);
            }
            else
            {
                _selection = (Selection) index;
                MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.SamplerEmpty,
                                                8);   
            }
            
        }

        /// <summary>
        /// Horizontal plane that bounds position picks; it sits at y -100 until Shift is pressed
        /// and goes to -1000 after Shift is released or a pick is committed.
        /// </summary>
        private Plane _p = new Plane(Vector3.down, new Vector3(0,-100, 0));
            
        private void Update()
        {
            if (_selection == Selection.None)
                return;
            
            if(_clip == null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            // Picks pause while the pointer is over UI so that clicks on the panel don't land in
            // the world.
            if (MouseManager.IsHoveringOverUI)
            {
                return;
            }

            if (_selection == Selection.WalkGenerator)
            {
                WalkGeneratorUpdate();
                return;
            }
            
            Ray ray = ActiveCameraManager.ActiveCamera.ScreenPointToRay(MouseManager.Position);
            BouncePhysics.HitInfo hitInfo = default;
            BouncePhysics.HitInfo hitInfo2 = default;
            if (_selection == Selection.Target || _selection == Selection.Victim || _selection == Selection.ResetCreature)
            {
                // Creature picks raycast up to 100 units against the creature mask, and a miss
                // leaves the cursor icon unchanged.
                if (BouncePhysics.Raycast(ray, out hitInfo, 100, raycastMask))
                {
                    if (hitInfo.POI is CreatureBoardAsset poi)
                    {
                        Debug.Log("Found A creature");
                        MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Sample,
                                                        8);
                        if (Input.GetMouseButtonUp(0))
                        {
                            if (_selection == Selection.Target)
                            {
                                _clip.SetTarget(poi.Creature);
                                TryToFindTarget(_clip);
                                MouseManager.CursorIcon.ClearIconAtPriority(8);
                            }
                            else if(_selection == Selection.Victim)
                            {
                                _clip.SetVictim(poi.Creature);
                                TryToFindVictim(_clip);
                                MouseManager.CursorIcon.ClearIconAtPriority(8);
                            }
                            else if (_selection == Selection.ResetCreature)
                            {
                                // Toggles membership: a creature already in the list, matched by
                                // NGuid, is removed, otherwise a snapshot of its current values is
                                // added.
                                bool poiExist = false;
                                for (int i = 0; i < _clip.resetCreatures.Count; i++)
                                {
                                    if (_clip.resetCreatures[i].NGuid == poi.Creature.CreatureId.Value)
                                    {
                                        _clip.resetCreatures.RemoveAt(i);
                                        poiExist = true;
                                        break;
                                    }
                                }

                                if (!poiExist)
                                    _clip.resetCreatures.Add(CreatureClip.ResetCreatureValues.Create(poi.Creature));
                                
                                MouseManager.CursorIcon.ClearIconAtPriority(8);
                            }
                            
                            // Every creature pick ends the mode after one click.
                            _selection = Selection.None;
                            return;
                        }
                    }
                    else
                    {
                        MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.SamplerEmpty,
                                                        8);
                        return;
                    }
                }
            }
            else if (BouncePhysics.Raycast(ray, out hitInfo2, 100, raycastMaskTiles))
            {
                // Holding left Shift locks picks to the height of the tile that was under the
                // cursor when Shift went down.
                if (Input.GetKeyDown(KeyCode.LeftShift))
                    _p = new Plane(Vector3.down, new Vector3(0,hitInfo2.point.y, 0));
                
                if (Input.GetKeyUp(KeyCode.LeftShift))
                    _p = new Plane(Vector3.down, new Vector3(0,-1000, 0));
                
                _p.Raycast(ray, out float e);
                // Takes whichever point comes first along the ray: a tile hit at distance 30 with
                // the plane at 20 gives the plane point, while a plane at 40 gives the tile point.
                Vector3 newpos = e > hitInfo2.distance ? (Vector3)hitInfo2.point : ray.GetPoint(e);
                
                // The point is written every frame while hovering, so the clip previews it; only
                // the release ends the mode and resets the plane.
                switch (_selection)
                {
                    case Selection.Pos01:
                        _clip.pos01 = newpos;
                        break;
                    case Selection.Pos02:
                        _clip.pos02 = newpos;
                        break;
                    case Selection.Rot:
                        _clip.rotDir = newpos;
                        break;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    _selection = Selection.None;
                    MouseManager.CursorIcon.ClearIconAtPriority(8);
                    _p = new Plane(Vector3.down, new Vector3(0,-1000, 0));
                }
            }
        }

        private void WalkGeneratorUpdate()
        {
            // Only Move and Rotate clips can generate walks, and other action types ignore clicks
            // in this mode.
            if(!(_clip.actionType == CreatureClip.Action.Move || _clip.actionType == CreatureClip.Action.Rotate))
                return;

            Ray ray = ActiveCameraManager.ActiveCamera.ScreenPointToRay(MouseManager.Position);

            BouncePhysics.HitInfo hitInfo2 = default;
            if (BouncePhysics.Raycast(ray, out hitInfo2, 100, raycastMaskTiles))
            {
                // The end point follows the cursor over tiles until release.
                _clip.pos02 = hitInfo2.point;

                if (Input.GetMouseButtonUp(0))
                {
                    if (!MouseManager.IsHoveringOverUI)
                    {
                        // The duplicate's first point is the clicked point, which is also the
                        // original's end point. UpdateClips then hides this inspector, and
                        // OnDisable clears the mode and clip, so Open reattaches the new clip and
                        // the scrub puts the time 0.1 s into it.
                        var nextClip = _clip.Duplicate();
                        nextClip.pos01  = hitInfo2.point;
                        manager.UpdateClips(manager.SequencerManager.CutsceneData);
                        Open(nextClip);
                        manager.ScrubTime(nextClip.StartTime+0.1f);
                        return;
                    }
                    
                    _selection = Selection.None;
                    MouseManager.CursorIcon.ClearIconAtPriority(8);
                }
            }
        }
    }
}
