/*
 * Runs one creature action per clip, chosen by `actionType`. Most actions fire once in `OnEnter`:
 * attack, teleport, emote, spell, flying on or off, talk, resize, torch on or off, or restoring
 * saved creature placements. Move and Rotate instead pick the creature up on enter. `OnUpdate`
 * then interpolates from the pickup pose over the clip's duration, and `OnExit` drops it.
 * Creatures are named by string GUIDs that serialize, with parsed `NGuid` copies rebuilt in
 * `OnInitialize` or set together in `SetTarget` and `SetVictim`. An empty id makes the action do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;
using Shapes;
using UnityEngine;

namespace GameSequencer
{
    // CREATURES
    [System.Serializable]
    public class CreatureClip : Clip
    {
        public string TargetId = "";
        public string VictimId = "";
        public NGuid TargetNGuid;
        public NGuid VictimNGuid;
        public string ActionString = "";
        public string ActionInt = "";
        public Vector3 pos01;
        public Vector3 pos02;
        public Vector3 rotDir;
        public Action actionType;

        public List<ResetCreatureValues> resetCreatures = new List<ResetCreatureValues>();

        /// <summary>
        /// Copies the action settings, but not `resetCreatures`, into a clip one second later that
        /// is injected into the same lane. For example, start 3 and end 5 become 4 and 6.
        /// </summary>
        public CreatureClip Duplicate()
        {
            CreatureClip dupe = new CreatureClip();
            dupe.TargetId = this.TargetId;
            dupe.VictimId = this.VictimId;
            dupe.ActionString = this.ActionString;
            dupe.ActionInt = this.ActionInt;
            dupe.TargetNGuid = this.TargetNGuid;
            dupe.VictimNGuid = this.VictimNGuid;
            dupe.pos01 = this.pos01;
            dupe.pos02 = this.pos02;
            dupe.rotDir = this.rotDir;
            dupe.actionType = this.actionType;
            dupe.StartTime = this.StartTime + 1.0f;
            dupe.EndTime = this.EndTime + 1.0f;

            dupe.Initialize(_manager, this.LaneInfo);

            LaneInfo.InjectClip(dupe);

            return dupe;
        }

        public override Color ClipColor
        {
            get
            {
                if (actionType == Action.ResetCreatures)
                {
                    return BounceColors.calmRed;
                }
                return BounceColors.green;
            }
        }

        public override void OnKeysSlide(float slideAmount)
        {

        }

        public override void OnScaleKeys(float scaleFactor)
        {

        }

        /// <summary>
        /// Rebuilds the `NGuid` fields from the stored strings; an id that fails to parse leaves
        /// its `NGuid` as it was.
        /// </summary>
        public override void OnInitialize()
        {
            base.OnInitialize();

            if (Guid.TryParse(TargetId, out Guid guid))
            {
                TargetNGuid = new NGuid(guid);
            }

            if (Guid.TryParse(VictimId, out Guid guidVictim))
            {
                VictimNGuid = new NGuid(guidVictim);
            }
        }

        /// <summary>
        /// Sets the `NGuid` and its string form together so they agree after serialization.
        /// </summary>
        public void SetTarget(Creature creature)
        {
            TargetNGuid = creature.CreatureId.Value;
            TargetId = ((Guid)TargetNGuid).ToString();
        }

        public void SetVictim(Creature creature)
        {
            VictimNGuid = creature.CreatureId.Value;
            VictimId = ((Guid)VictimNGuid).ToString();
        }

        public override void OnEnter(float globalTime)
        {
            // `None` and `Spawn` have no case here and only reach `base.OnEnter`.
            switch (actionType)
            {
                case Action.Attack:
                    OnEnterAttack();
                    break;
                case Action.Teleport:
                    OnEnterTeleport();
                    break;
                case Action.Move:
                    PickupCreature();
                    break;
                case Action.MoveWithoutRotation:
                    PickupCreature();
                    break;
                case Action.CastSpell:
                    OnEnterSpell();
                    break;
                case Action.Emote:
                    OnEnterEmote();
                    break;
                case Action.Rotate:
                    OnBeginRotation();
                    break;
                case Action.ResetCreatures:
                    OnResetCreatures();
                    break;
                case Action.Fly:
                    EnableFlying();
                    break;
                case Action.NoFly:
                    DisableFlying();
                    break;
                case Action.Talk:
                    OnTalk();
                    break;
                case Action.ChangeSize:
                    OnCreatureScale();
                    break;
                case Action.TorchOn:
                    OnTorchEnable();
                    break;
                case Action.TorchOff:
                    OnTorchDisable();
                    break;
            }
            base.OnEnter(globalTime);
        }

        private void OnResetCreatures()
        {
            for (int i = 0; i < resetCreatures.Count; ++i)
            {
                resetCreatures[i].ResetCreature();
            }
        }

        private void OnEnterAttack()
        {
            // Both ids must be set and both creatures must have assets in `CreaturePresenter`;
            // otherwise no attack happens.
            if (String.IsNullOrEmpty(TargetId) || String.IsNullOrEmpty(VictimId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
            CreatureGuid victimGuid = new CreatureGuid(VictimNGuid);

            if (CreaturePresenter.TryGetAsset(targetGuid, out CreatureBoardAsset asset) && CreaturePresenter.TryGetAsset(victimGuid, out CreatureBoardAsset victim))
            {
                CreatureManager.AttackCreature(targetGuid, asset.CorrectPos, victimGuid, victim.CorrectPos);
            }
        }

        private void EnableFlying()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
            CreatureManager.SetCreatureFlyingState(targetGuid, true);
        }

        private void DisableFlying()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
            CreatureManager.SetCreatureFlyingState(targetGuid, false);
        }

        private void OnTalk()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            ChatManager.SendChatMessage(ActionString, TargetNGuid);
        }

        private void OnTorchEnable()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
            CreatureManager.SetCreatureTorchState(targetGuid, true);
        }

        private void OnCreatureScale()
        {
            if (String.IsNullOrEmpty(TargetId) || String.IsNullOrEmpty(ActionString))
            {
                return;
            }

            // Invariant culture means "1.5" parses the same on any system locale; text that is not
            // a number leaves the scale unchanged.
            if(double.TryParse(ActionString, NumberStyles.Float, CultureInfo.InvariantCulture, out double scale))
            {
                CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
                CreatureManager.SetCreatureScale(targetGuid, 0, (float)scale);
            }
        }

        private void OnTorchDisable()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
            CreatureManager.SetCreatureTorchState(targetGuid, false);
        }

        private void OnEnterEmote()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);

            if(CreaturePresenter.TryGetAsset(targetGuid, out CreatureBoardAsset asset))
            {
                asset.Creature.PlayEmote(ActionString);
            }
        }

        private void OnEnterSpell()
        {
            if (String.IsNullOrEmpty(TargetId) || String.IsNullOrEmpty(VictimId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);
            CreatureGuid victimGuid = new CreatureGuid(VictimNGuid);

            if (CreaturePresenter.TryGetAsset(targetGuid, out CreatureBoardAsset asset) && CreaturePresenter.TryGetAsset(victimGuid, out CreatureBoardAsset victim))
            {
                // The spell is played as a fixed target emote from the caster to the victim.
                asset.Creature.StartTargetEmote(victim.Creature, "TLA_MagicMissileAttack");
            }
        }

        private void OnEnterTeleport()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);

            if (CreaturePresenter.TryGetAsset(targetGuid, out CreatureBoardAsset asset))
            {
                CreaturePresenter.TeleportCreature(asset, pos01);
            }
        }

        private void OnBeginRotation()
        {
            PickupCreature();
        }

        /// <summary>
        /// Saves the starting position and facing so `MoveCreature` and `RotateCreature` can
        /// interpolate from the pose at entry. The handle is attached before the pickup.
        /// </summary>
        private void PickupCreature()
        {
            if (String.IsNullOrEmpty(TargetId))
            {
                return;
            }

            CreatureGuid targetGuid = new CreatureGuid(TargetNGuid);

            if (CreaturePresenter.TryGetAsset(targetGuid, out CreatureBoardAsset asset))
            {
                _pickupObject = asset;
                _pickupLocation = _pickupObject.transform.position;
                _pickupForwardDir = _pickupObject.Rotator.forward;

                SingletonBehaviour<BoardToolManager>.Instance.MovableHandle.Attach(asset);
                asset.Pickup();
            }
        }

        /// <summary>
        /// A flying creature is dropped at its current height, others at their current location;
        /// the handle is then detached and the pickup forgotten.
        /// </summary>
        private void DropCreature()
        {
            if (_pickupObject == null)
            {
                return;
            }

            if (_pickupObject.IsFlying)
            {
                _pickupObject.Drop(_pickupObject.transform.position, _pickupObject.transform.position.y);
            }
            else
            {
                _pickupObject.DropAtCurrentLocation();
            }

            SingletonBehaviour<BoardToolManager>.Instance.MovableHandle.Detach();

            _pickupObject = null;
        }

        public override void DrawWorldGizmos(float globalTime, bool isPlaying)
        {
            if (isPlaying)
            {
                return;
            }

            // `pos01` (red) is the move and teleport destination, and `rotDir` (green) is the
            // point the Rotate action turns toward.
            Shapes.Draw.Disc(pos01, new Vector3(0.0f, 1.0f, 0.0f), 0.3f, BounceColors.calmRed);
            Shapes.Draw.Disc(pos02, new Vector3(0.0f, 1.0f, 0.0f), 0.3f, BounceColors.blue);
            Shapes.Draw.Sphere(rotDir, 0.15f, BounceColors.green);

            if (actionType == Action.ResetCreatures)
            {
                for (int i = 0; i < resetCreatures.Count; ++i)
                {
                    Shapes.Draw.Disc(resetCreatures[i].Position, new Vector3(0.0f, 1.0f, 0.0f), 0.5f, BounceColors.lightGrey);
                }
            }
        }

        [System.Serializable]
        public class ResetCreatureValues
        {
            NGuid _nguid;
            public string Id;
            public Vector3 Position;
            public Vector3 LookAt;

            /// <summary>
            /// Captures a creature's current placement. `LookAt` is stored as a point: the position
            /// minus the asset rotator's right vector.
            /// </summary>
            public static ResetCreatureValues Create(Creature creature)
            {
                return new ResetCreatureValues()
                {
                    _nguid = creature.CreatureId.Value,
                    Id = ((Guid)creature.CreatureId.Value).ToString(),
                    Position = creature.transform.position,
                    LookAt = creature.transform.position - creature.BoardAsset.Rotator.right
                };
            }

            /// <summary>
            /// `_nguid` is private and not marked `SerializeField`, so Unity does not save it.
            /// After loading, it is parsed from `Id` on first use and cached.
            /// </summary>
            public NGuid NGuid 
            { 
                get 
                {
                    if (_nguid == default && Guid.TryParse(Id, out Guid guid))
                    {
                        _nguid = new NGuid(guid);
                    }

                    return _nguid;
                } 
            }

            public void ResetCreature()
            {
                // Entries without an id are skipped, as are creatures that have no asset.
                if (String.IsNullOrEmpty(Id))
                {
                    return;
                }

                CreatureGuid targetGuid = new CreatureGuid(NGuid);

                if (CreaturePresenter.TryGetAsset(targetGuid, out CreatureBoardAsset asset))
                {
                    CreaturePresenter.TeleportAndFaceCreature(asset, Position, LookAt);
                }
            }
        }

        public override void OnExit(float globalTime)
        {
            base.OnExit(globalTime);

            // Drops the creature picked up in `OnEnter`, so Move and Rotate leave it released at
            // the end of the clip.
            if (_pickupObject != null)
            {
                DropCreature();
            }
        }

        public override void OnUpdate(float globalTime, bool isPlaying)
        {
            switch (actionType)
            {
                case Action.Move:
                    MoveCreature(LocalTime(globalTime));
                    break;
                case Action.MoveWithoutRotation:
                    MoveCreature(LocalTime(globalTime));
                    break;
                case Action.Rotate:
                    RotateCreature(LocalTime(globalTime));
                    break;
            }
            base.OnUpdate(globalTime, isPlaying);
        }

        private void MoveCreature(float localTime)
        {
            if (_pickupObject == null)
            {
                return;
            }

            // `InverseLerp` clamps to 0..1 and returns 0 when `Duration` is 0. For example, with
            // duration 2 and local time 0.5 it gives 0.25, a quarter of the way from the pickup
            // point to `pos01`.
            float lerpTime = (Mathf.InverseLerp(0.0f, Duration, localTime));
            Vector3 lerpedPosition = Vector3.Lerp(_pickupLocation, pos01, lerpTime);
            if (actionType != Action.MoveWithoutRotation)
            {
                _pickupObject.RotateTowards(pos01);
            }
            _pickupObject.MoveTo(lerpedPosition, true);
        }

        private void RotateCreature(float localTime)
        {
            if (_pickupObject == null)
            {
                return;
            }

            float lerpTime = (Mathf.InverseLerp(0.0f, Duration, localTime));
            // Turns from the saved forward direction toward `rotDir`. `RotateTowards` takes a
            // point, so the interpolated direction is added to the pickup location.
            Vector3 lookAtPoint = (rotDir - _pickupLocation).normalized;
            Vector3 lerpedRotation = Vector3.Slerp(_pickupForwardDir, lookAtPoint, lerpTime);
            _pickupObject.RotateTowards(_pickupLocation + lerpedRotation);
        }

        /// <summary>
        /// Runtime pickup state. These fields are private and not serialized; they are set by
        /// `PickupCreature` and cleared by `DropCreature`.
        /// </summary>
        private Vector3 _pickupForwardDir;
        private CreatureBoardAsset _pickupObject;
        private Vector3 _pickupLocation;

        /// <summary>
        /// Unity stores enum fields by their numeric value, so inserting or reordering members
        /// changes which action saved clips run.
        /// </summary>
        public enum Action
        {
            None,
            Move,
            Teleport,
            Rotate,
            Emote,
            Attack,
            CastSpell,
            Spawn,
            Fly,
            NoFly,
            Talk,
            ChangeSize,
            TorchOn,
            TorchOff,
            ResetCreatures,
            MoveWithoutRotation,
            _COUNT
        }
    }
}
