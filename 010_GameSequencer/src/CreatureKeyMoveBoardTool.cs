/*
 * Moves the selected creature one grid step in a camera-relative direction and animates the move.
 * A static call picks the direction and snaps it to a world axis. Begin picks the creature up and
 * sets a target cell. It sends a navigation capsule toward that cell and starts an AnalyzePath
 * that watches the capsule's progress. Each frame the creature is interpolated from where it was
 * picked up toward the target, which gives way to the last legal placement for grounded creatures.
 * Once the path check finishes and the idle timer passes 0.3, the creature is dropped and the tool
 * switches back to its default.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public class CreatureKeyMoveBoardTool : BoardTool {
    private static CreatureKeyMoveBoardTool _instance;
    private CreatureBoardAsset _pickupObject;

    [SerializeField] private AnimationCurve _moveTransition;
    [SerializeField] private AnimationCurve _verticalMoveTransition;
    
    [SerializeField] private AnimationCurve _flyingTransition;
    [SerializeField] private AnimationCurve _verticalFlyingTransition;

    [SerializeField] private CreatureNavigationController _nav;
    private Creature.LegalPlacement _legalPlacement;
    private float3 _pickUpLocation;
    private float3 _roundedPickupLocation;
    private AnalyzePath _analyzePath = new AnalyzePath();

    public enum Dir {
        FORWARD,
        BACKWARDS,
        LEFT,
        RIGHT,
        CLOCKWISE,
        COUNTERCLOCKWISE,
    }

    [SerializeField] private SerializableCollisionQueryFilter _tileAndMatQuery;
    private Dir _direction;

    /// <summary>
    /// Does nothing until Awake has stored an instance. CLOCKWISE and COUNTERCLOCKWISE leave the
    /// previous vector in place, which is then snapped like any other. The direction must be set
    /// before Begin, which derives the target from it.
    /// </summary>
    public static void SetMoveWorldDirection(Dir dir) {
        if (_instance != null) {
            _instance._direction = dir;
            switch (dir) {
                case Dir.FORWARD:
                    _instance._movePosition = CameraController.Forward;
                    break;
                case Dir.BACKWARDS:
                    _instance._movePosition = -CameraController.Forward;
                    break;
                case Dir.LEFT:
                    _instance._movePosition = -CameraController.Right;
                    break;
                case Dir.RIGHT:
                    _instance._movePosition = CameraController.Right;
                    break;
                case Dir.CLOCKWISE:
                    break;
                case Dir.COUNTERCLOCKWISE:
                    break;
            }

            // Snaps the vector to the world axis with the largest dot product. A zero vector gives
            // a dot of 0 for every axis; forward is tested first and wins, because the later zeros
            // are not greater than 0.
            float maxDot = -1;
            float3[] targets = new[] {(float3)Vector3.forward, (float3)(-Vector3.forward), (float3)(Vector3.right), (float3)(-Vector3.right)};
            float3 desired = (float3) Vector3.forward;
            for (int i = 0; i < targets.Length; i++) {
                var d = Vector3.Dot(_instance._movePosition, targets[i]);
                if (d > maxDot) {
                    maxDot = d;
                    desired = targets[i];
                }
            }
            _instance._movePosition = desired;
        }
    }
    private void Awake() {
        // The static pointer holds whichever instance woke last.
        _instance = this;
    }

    private void OnEnable() {
        // The placement checker exists only while the component is enabled, so Begin and the
        // update methods rely on the component being enabled.
        _legalPlacement = new Creature.LegalPlacement();
    }
    private void OnDisable() {
        _legalPlacement.Dispose();
        _legalPlacement = null;
    }

    public override void Begin() {
        CreatureBoardAsset obj;
        // With no asset for the selected creature, the tool switches away before base.Begin runs.
        if (!CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out obj)) {
            SwitchToOwnDefaultTool();
            return;
        }

        _pickupObject = obj;
        base.Begin();
        SingletonBehaviour<BoardToolManager>.Instance.MovableHandle.Attach(_pickupObject);
        _pickupObject.Pickup();
        _pickUpLocation = _pickupObject.transform.position;
        // The start cell comes from the last drop location rather than the current transform. The
        // target is one axis unit scaled by 1.1 from that cell, then snapped back to the creature
        // grid.
        _roundedPickupLocation = Explorer.RoundToCreatureGrid(_pickupObject.LastDropLocation, Mathf.Round(_pickupObject.CreatureScale));
        _targetEndPosition = Explorer.RoundToCreatureGrid(_roundedPickupLocation + _movePosition * 1.1f, Mathf.Round(_pickupObject.CreatureScale));

        if (_pickupObject.IsFlying) {
            BeginFlying();
            return;
        }
        BeginNormal();
    }

    private void BeginNormal() {
        // The first size argument shrinks with scale, for example 1 × 0.475 − 0.15 = 0.325 for a
        // scale-1 creature.
        _nav.SetSize(_pickupObject.CreatureScale * 0.475f - 0.15f, 0.8f);
        _nav.EnableNav(_roundedPickupLocation, CreatureNavigationController.States.Normal);
        _moveDirection = (_targetEndPosition - _roundedPickupLocation);
        _moveDirection.Normalize();
        // The capsule is pushed at ten units per second along the unit direction toward the
        // target.
        _nav.SetTargetVelocity(_moveDirection * 10);
        _legalPlacement.Init(_roundedPickupLocation, default, false);
        _analyzePath.Setup(_roundedPickupLocation, _targetEndPosition, OnFinished);
        ResetIdleTimer();
    }


    private void UpdateNormal() {
        // Legal placement is sampled only until the path check finishes, so the last legal spot is
        // frozen from then on.
        _analyzePath.Analyze(_nav.GetCapsuleBottomPosition());
        if (!_analyzePath.IsFinished) {
            _legalPlacement.UpdateLegalCheck(_nav.GetCapsuleBottomPosition(), 0.3f, 0.6f);
        }

        // Vector3.Lerp clamps t, so after idleTimer reaches 0.125 the goal is fully the last legal
        // spot. At 0.0625 it lies halfway between the target and that spot.
        var lerpTargetOffsetByTimer = Vector3.Lerp(_targetEndPosition, _legalPlacement.GetMostCurrentLegal(), idleTimer * 8);
        
        DebugExtension.DebugWireSphere(_targetEndPosition, 0.2f);
        DebugExtension.DebugWireSphere(_legalPlacement.GetMostCurrentLegal(), 0.2f);
        if (_pickupObject.IsFlying) {
            var m = Vector3.Lerp(_pickUpLocation, lerpTargetOffsetByTimer, _flyingTransition.Evaluate(idleTimer * 4));
            m.y += _verticalFlyingTransition.Evaluate(idleTimer * 4);
            _pickupObject.RotateTowards(m + _moveDirection);
            _pickupObject.MoveTo(m);
        } else {
            // The curves are sampled at idleTimer × 4, so a curve keyed over 0 to 1 plays out in a
            // quarter of the timer's range.
            var m = Vector3.Lerp(_pickUpLocation, lerpTargetOffsetByTimer, _moveTransition.Evaluate(idleTimer * 4));
            m.y += _verticalMoveTransition.Evaluate(idleTimer * 4);
            _pickupObject.RotateTowards(m + _moveDirection);
            _pickupObject.MoveTo(m);
        }

        // Both conditions are needed: the drop waits for the path check to end and for at least
        // 0.3 of idle time.
        if (idleTimer > 0.3f && _analyzePath.IsFinished) {
            DropCreature();
        }
    }


    private void BeginFlying() {
        _nav.SetSize(_pickupObject.CreatureScale * 0.475f - 0.15f, 0.8f);
        _nav.EnableNav(_roundedPickupLocation, CreatureNavigationController.States.Normal);
        _moveDirection = (_targetEndPosition - _roundedPickupLocation);
        _moveDirection.Normalize();
        _nav.SetTargetVelocity(_moveDirection * 10);
        _legalPlacement.Init(_roundedPickupLocation, default, false);
        _analyzePath.Setup(_roundedPickupLocation, _targetEndPosition, OnFinished);
        ResetIdleTimer();
    }
    private void UpdateFlying() {
        // Flying creatures skip legal checks; the capsule's bottom position is tracked each frame
        // until the path check ends.
        _analyzePath.Analyze(_nav.GetCapsuleBottomPosition());
        if (!_analyzePath.IsFinished) {
            flyingEndPosition = _nav.GetCapsuleBottomPosition();
        }

        // Both ends are the target, so flying creatures always head for the computed target cell,
        // not a legal spot.
        var lerpTargetOffsetByTimer = Vector3.Lerp(_targetEndPosition, _targetEndPosition, idleTimer * 4);
        DebugExtension.DebugWireSphere(_targetEndPosition, 0.2f);
        DebugExtension.DebugWireSphere(_legalPlacement.GetMostCurrentLegal(), 0.2f);
        var m = Vector3.Lerp(_pickUpLocation, lerpTargetOffsetByTimer, _flyingTransition.Evaluate(idleTimer * 4));
        m.y += _verticalFlyingTransition.Evaluate(idleTimer * 4);
        _pickupObject.RotateTowards(m + _moveDirection);
        _pickupObject.MoveTo(m);

        if (idleTimer > 0.3f && _analyzePath.IsFinished) {
            DropCreature();
        }
    }

    /// <summary>
    /// The success flag is ignored; arrival and timeout both run the same handling.
    /// </summary>
    private void OnFinished(bool obj) {
        PassedLine();
    }

    public override void End() {
        base.End();
        _nav.DisableNav();
    }

    public override void CallUpdate() {
        // The update path is chosen each frame from the creature's current flying state, before
        // the base update.
        if (_pickupObject.IsFlying) {
            UpdateFlying();
        } else {
            UpdateNormal();
        }

        base.CallUpdate();
    }

    private RaycastHit[] _charHit = new RaycastHit[10];

    private Vector3 _moveDirection;
    private Vector3 flyingEndPosition;
    private float3 _targetEndPosition;


    /// <summary>
    /// Measures how far a position has progressed along the straight line from start to target. It
    /// ends the move on arrival or after a time limit, and reports the outcome exactly once.
    /// </summary>
    private class AnalyzePath {
        private Vector3 _startPosition;
        private Vector3 _targetEndPosition;
        private Vector3 _dir;
        private float _distance;
        private float _timer;

        /// <summary>
        /// The helper transform is created lazily and reused by every later Setup.
        /// </summary>
        public Transform Rotator {
            get {
                if (_rotator == null) {
                    _rotator = new GameObject("CreatureKeyMoveRotator").transform;
                }

                return _rotator;
            }
        }

        private Transform _rotator;
        private float _journeySoFar;
        private bool _finished;
        public bool IsFinished => _finished;
        private event System.Action<bool> OnFinished;

        public void Setup(Vector3 start, Vector3 targetEnd, System.Action<bool> onFinished) {
            _startPosition = start;
            _targetEndPosition = targetEnd;
            _dir = (_targetEndPosition - _startPosition).normalized;
            _distance = Vector3.Distance(_startPosition, _targetEndPosition);
            // The rotator is placed at the start and faced along the path, so local z measures
            // distance along the path.
            Rotator.transform.position = _startPosition;
            Rotator.forward = _dir;
            OnFinished = onFinished;
            _finished = false;
            _timer = 0;
            _journeySoFar = 0;
        }

        private int _journeyPoints = 4;
        private float CheckPositionOnPath(Vector3 pos) {
            // A new GameObject has unit scale, so local z is in world units. For example, with a
            // distance of 1, z = 0.5 gives 0.5 and z = 1.2 clamps to 1, which counts as arrival.
            // When the distance is 0, InverseLerp returns 0, so only the timer can end the check.
            var m = Rotator.InverseTransformPoint(pos);
            return Mathf.InverseLerp(0, _distance, m.z);       
        }

        public void Analyze(Vector3 navPosition) {
            if (_finished) {
                return;
            }
            var r = CheckPositionOnPath(navPosition);
            if (r >= 1f) {
                Finished(true);
                return;
            }

            // If the capsule has not arrived after more than 0.4 seconds of accumulated frame
            // time, the check ends unsuccessfully.
            if (_timer > 0.4f) {
                Finished(false);
                return;
            }

            _timer += Time.deltaTime;
        }

        private void Finished(bool success) {
            // The callback runs before the finished flag is set. Clearing the event afterwards
            // stops a second call from firing it again.
            OnFinished?.Invoke(success);
            _finished = true;
            OnFinished = null;
        }
    }
    
    private float3 _movePosition = float3.zero;
    
    /// <summary>
    /// Runs once when the path check ends. A flying creature's end point is snapped to the grid; a
    /// grounded creature gets one more legal check at the snapped capsule position.
    /// </summary>
    private void PassedLine() {
        if (_pickupObject.IsFlying) {
            var pos = Explorer.RoundToCreatureGrid(_nav.GetCapsuleBottomPosition(), Mathf.Round(_pickupObject.CreatureScale));
            flyingEndPosition = pos;
            return;
        }
        
        var p = Explorer.RoundToCreatureGrid(_nav.GetCapsuleBottomPosition(), Mathf.Round(_pickupObject.CreatureScale));
        _legalPlacement.UpdateLegalCheck(p, 0.3f, 0.6f);
    }
    
    public override bool HandleCameraMovement() {
        return true;
    }

    private void DropCreature() {
        if (_pickupObject.IsFlying) {
            var pos = flyingEndPosition;
            // A flying creature never drops below its current height.
            pos.y = Mathf.Max(pos.y, _pickupObject.transform.position.y);
            _pickupObject.Drop(pos, pos.y);
        } else {
            // The creature is moved to the last legal spot before the drop, and the drop keeps the
            // current y.
            _pickupObject.MoveTo(_legalPlacement.GetMostCurrentLegal());
            _pickupObject.Drop(_legalPlacement.GetMostCurrentLegal(),
                _pickupObject.transform.position.y);
        }

        SingletonBehaviour<BoardToolManager>.Instance.MovableHandle.Detach();
        _pickupObject = null;
        // The camera follows the last legal placement, which was also initialised for flying
        // creatures in their Begin.
        CameraController.MoveToPosition(_legalPlacement.GetMostCurrentLegal());
        SwitchToOwnDefaultTool();
    }
}
