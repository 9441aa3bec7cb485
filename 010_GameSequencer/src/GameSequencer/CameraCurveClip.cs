/*
 * Animates a camera along a recorded path. The position and the look-at target are each stored as
 * three per-axis curves whose keys share indices. `KeyMovement` records keys from the live camera,
 * and `OnUpdate` places `runCamTransform` on the path and aims it at the target. While playback is
 * stopped, the path is drawn as gizmos and keys can be dragged, either on the rail or with a free
 * camera. The selection indices carry state between frames for dragging. A second mechanism maps
 * seven animation channels to photo-mode settings, the hide plane height and camera wobble. Every
 * edit here touches all six curves with the same index or time, which lets key `i` of `x` and of
 * `target_x` be read as one position/target pair.
 */
using System;
using Bounce.Singletons;
using Shapes;
using UnityEngine;

namespace GameSequencer
{
    // External Camera
    [System.Serializable]
    public class CameraCurveClip : Clip
    {
        public string GUID = "";
        [SerializeField]
        private AnimCurve x = new AnimCurve();
        [SerializeField]
        private AnimCurve y = new AnimCurve();
        [SerializeField]
        private AnimCurve z = new AnimCurve();
        [SerializeField]
        private AnimCurve target_x = new AnimCurve();
        [SerializeField]
        private AnimCurve target_y = new AnimCurve();
        [SerializeField]
        private AnimCurve target_z = new AnimCurve();

        /// <summary>
        /// -1 means no key is selected. `FreeCamInteraction` sets these by ray picking, and
        /// `HandleToolInteraction` clears them during playback.
        /// </summary>
        private int _selectionIndex = -1;
        private int _selectedTargetIndex = -1;

        public override Color ClipColor => new Color(.2f, .4f, 0.8f);

        public override bool UIShouldDrawKeys => true;
        /// <summary>
        /// Only the `x` curve is shown on the timeline. Because the six curves share key indices,
        /// an index chosen there is applied to all of them.
        /// </summary>
        public override AnimCurve GetKeysForViewing => x;

        public override void SetKeyLocalTime(int index, float localTime)
        {
            // Only the index returned for `x` is checked; when it is not -1, all six curves are
            // re-smoothed after the move.
            int keyIndex = x.ChangeTime(index, localTime);
            y.ChangeTime(index, localTime);
            z.ChangeTime(index, localTime);

            target_x.ChangeTime(index, localTime);
            target_y.ChangeTime(index, localTime);
            target_z.ChangeTime(index, localTime);

            if (keyIndex != -1)
            {
                x.SmoothAll();
                y.SmoothAll();
                z.SmoothAll();

                target_x.SmoothAll();
                target_y.SmoothAll();
                target_z.SmoothAll();
            }

        }

        /// <summary>
        /// Records the camera's current pose: `runCamTransform` when riding the curve, otherwise
        /// `captureCamTransform`. It returns without a manager.
        /// </summary>
        public void KeyMovement(float time)
        {
            if (_manager == null)
            {
                return;
            }

            Vector3 pos = _manager.IsCameraOnCurve ? _manager.runCamTransform.position : _manager.captureCamTransform.position;
            float localTime = LocalTime(time);

            x.Record(localTime, pos.x);
            y.Record(localTime, pos.y);
            z.Record(localTime, pos.z);

            // The target is stored one unit ahead along the camera's forward vector, so `LookAt`
            // later reproduces the same facing. For example, a camera at (0,2,0) facing +z gives
            // the target (0,2,1).
            Vector3 camPos = pos + (_manager.IsCameraOnCurve ? _manager.runCamTransform.forward : _manager.captureCamTransform.forward);
            target_x.Record(localTime, camPos.x);
            target_y.Record(localTime, camPos.y);
            target_z.Record(localTime, camPos.z);
        }

        public override void DeleteKey(int index)
        {
            x.DeleteKey(index);
            y.DeleteKey(index);
            z.DeleteKey(index);

            target_x.DeleteKey(index);
            target_y.DeleteKey(index);
            target_z.DeleteKey(index);
        }

        public override void OnUpdate(float globalTime, bool isPlaying)
        {
            EvaluateMovement(globalTime);
        }

        /// <summary>
        /// Used each frame by `OnUpdate` and right after a rail drag, so the camera shows an edit
        /// at once. It uses `_manager` without a null check.
        /// </summary>
        private void EvaluateMovement(float time)
        {
            float localTime = LocalTime(time);

            Vector3 pos = EvaluatePosition(localTime);
            Vector3 targetPos = EvaluateTarget(localTime);

            // The position is set before `LookAt` so the rotation is computed from the new
            // position.
            _manager.runCamTransform.position = pos;
            _manager.runCamTransform.LookAt(targetPos);
        }

        private Vector3 EvaluatePosition(float localTime)
        {
            return new Vector3(x.Evaluate(localTime), y.Evaluate(localTime), z.Evaluate(localTime));
        }

        private Vector3 EvaluateTarget(float localTime)
        {
            return new Vector3(target_x.Evaluate(localTime), target_y.Evaluate(localTime), target_z.Evaluate(localTime));
        }

        public override void OnKeysSlide(float slideAmount)
        {
            x.SlideKeys(slideAmount);
            y.SlideKeys(slideAmount);
            z.SlideKeys(slideAmount);

            target_x.SlideKeys(slideAmount);
            target_y.SlideKeys(slideAmount);
            target_z.SlideKeys(slideAmount);
        }

        public override void OnScaleKeys(float scaleFactor)
        {
            x.ScaleKeys(scaleFactor);
            y.ScaleKeys(scaleFactor);
            z.ScaleKeys(scaleFactor);

            target_x.ScaleKeys(scaleFactor);
            target_y.ScaleKeys(scaleFactor);
            target_z.ScaleKeys(scaleFactor);
        }

        public override void OnInitialize()
        {
            Debug.Log("Initalized");
        }

        public override void DrawWorldGizmos(float globalTime, bool isPlaying)
        {
            // Nothing is drawn during playback or while riding the curve.
            if (isPlaying || _manager.IsCameraOnCurve)
            {
                return;
            }

            // The path is sampled 100 times at steps of Duration/100. For example, a duration of 4
            // gives samples at 0, 0.04, …, 3.96.
            float frequency = Duration / 100.0f;

            using (var path = new PolylinePath())
            {
                for (int i = 0; i < 100; ++i)
                {
                    Vector3 pos = EvaluatePosition(frequency * i);
                    path.AddPoints(new Vector3[] { pos });
                }

                Draw.Polyline(path, false, 0.05f, Color.white);
            }

            // For each key, a black line joins the position to its target, and the target sphere
            // turns yellow when it is the selected target.
            for (int i = 0; i < target_x.curve.length; ++i)
            {
                Vector3 pos = new Vector3(x.curve[i].value, y.curve[i].value, z.curve[i].value);
                Vector3 posTarget = new Vector3(target_x.curve[i].value, target_y.curve[i].value, target_z.curve[i].value);

                Draw.Line(pos, posTarget, 0.02f, Color.black);
                Draw.Sphere(posTarget, 0.1f, (_selectedTargetIndex == i) ? Color.yellow : Color.blue);
            }

            using (var path = new PolylinePath())
            {
                for (int i = 0; i < 100; ++i)
                {
                    Vector3 pos = EvaluateTarget(frequency * i);
                    path.AddPoints(new Vector3[] { pos });
                }

                Draw.Polyline(path, false, 0.02f, Color.grey);
            }

            for (int i = 0; i < x.curve.length; ++i)
            {
                Vector3 pos = new Vector3(x.curve[i].value, y.curve[i].value, z.curve[i].value);
                Draw.Sphere(pos, 0.2f, (_selectionIndex == i) ? Color.yellow : Color.grey);
            }

            // Marks the playhead's pose: a green sphere at the target and a red sphere at the
            // camera position.
            Draw.Line(EvaluateTarget(LocalTime(globalTime)), EvaluatePosition(LocalTime(globalTime)), 0.01f, Color.white);
            Draw.Sphere(EvaluateTarget(LocalTime(globalTime)), 0.13f, Color.green);
            Draw.Sphere(EvaluatePosition(LocalTime(globalTime)), 0.13f, Color.red);
        }

        public override void HandleToolInteraction(float globalTime, bool isPlaying, Camera cam)
        {
            // Starting playback drops any selection, so a drag does not resume afterwards.
            if (isPlaying)
            {
                _selectionIndex = -1;
                _selectedTargetIndex = -1;
                return;
            }
            // No editing without a mouse manager or while the cursor is over UI.
            if (!MouseManager.HasInstance || MouseManager.IsHoveringOverUI)
            {
                return;
            }

            if (_manager.IsCameraOnCurve)
            {
                RailCamInteraction(globalTime, cam);
            }
            else
            {
                FreeCamInteraction(globalTime, cam);
            }
        }

        /// <summary>
        /// Acts only when the playhead is within 0.01 local time of a key on `x`, so the user must
        /// scrub onto a key. All edits need Left Shift held. The middle button moves only the
        /// target, in the camera's up/right plane. The right button moves position and target
        /// together in that plane. The left button moves both along the camera's forward vector,
        /// scaled by 4.
        /// </summary>
        private void RailCamInteraction(float globalTime, Camera cam)
        {
            float localTime = LocalTime(globalTime);
            if (x.TryFindCloseKey(localTime, 0.01f, out int selection))
            {
                // Evaluates at the key's own time rather than the playhead, so the edit starts
                // from that key's values.
                float time = x.GetTimeAtIndex(selection);
                Vector3 selectedPosition = EvaluatePosition(time);
                Vector3 selectedTargetPosition = EvaluateTarget(time);

                if (Input.GetKey(KeyCode.LeftShift))
                {
                    Transform camT = cam.transform;

                    if (MouseManager.MiddleButton.IsDown())
                    {
                        Vector3 dir = camT.up * (-MouseManager.ViewPortDelta.y);
                        dir += camT.right * (-MouseManager.ViewPortDelta.x);
                        selectedTargetPosition += dir;

                        MoveTarget(selection, selectedTargetPosition);
                        // After one button's edit the method returns, so only one button is
                        // handled per frame.
                        EvaluateMovement(globalTime);
                        return;
                    }
                    if (MouseManager.RightButton.IsDown())
                    {
                        Vector3 dir = camT.up * (-MouseManager.ViewPortDelta.y);
                        dir += camT.right * (-MouseManager.ViewPortDelta.x);

                        selectedPosition += dir;
                        selectedTargetPosition += dir;

                        MovePosition(selection, selectedPosition);
                        MoveTarget(selection, selectedTargetPosition);

                        EvaluateMovement(globalTime);
                        return;
                    }
                    if (MouseManager.LeftButton.IsDown())
                    {
                        Vector3 dir = camT.forward * (-MouseManager.ViewPortDelta.y);
                        dir *= 4.0f;

                        selectedPosition += dir;
                        selectedTargetPosition += dir;
                        MovePosition(selection, selectedPosition);
                        MoveTarget(selection, selectedTargetPosition);

                        EvaluateMovement(globalTime);
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// Sets the three position values of one key and re-smooths all three curves; `MoveTarget`
        /// does the same for the target.
        /// </summary>
        private void MovePosition(int index, Vector3 pos)
        {
            x.ChangeValue(index, pos.x);
            y.ChangeValue(index, pos.y);
            z.ChangeValue(index, pos.z);

            x.SmoothAll();
            y.SmoothAll();
            z.SmoothAll();
        }

        private void MoveTarget(int index, Vector3 pos)
        {
            target_x.ChangeValue(index, pos.x);
            target_y.ChangeValue(index, pos.y);
            target_z.ChangeValue(index, pos.z);

            target_x.SmoothAll();
            target_y.SmoothAll();
            target_z.SmoothAll();
        }

        private void FreeCamInteraction(float globalTime, Camera cam)
        {
            // While the left button is held and a position key is selected, it is dragged; a
            // selected position key takes precedence over a selected target.
            if (Input.GetMouseButton(0) && _selectionIndex != -1)
            {
                Vector3 pos = new Vector3(x.curve[_selectionIndex].value, y.curve[_selectionIndex].value, z.curve[_selectionIndex].value);

                // The plane faces the camera and passes through the key, so the drag keeps the key
                // at its current depth along the view.
                Plane clickPlane = new Plane(cam.transform.forward, pos);
                Ray ray = cam.ScreenPointToRay(Input.mousePosition);

                // If the ray misses the plane, for example when parallel to it, the key stays
                // unchanged this frame.
                if (clickPlane.Raycast(ray, out float enter))
                {
                    Vector3 movePos = ray.GetPoint(enter);
                    MovePosition(_selectionIndex, movePos);
                }
                return;
            }



            if (Input.GetMouseButton(0) && _selectedTargetIndex != -1)
            {
                Vector3 pos = new Vector3(target_x.curve[_selectedTargetIndex].value, target_y.curve[_selectedTargetIndex].value, target_z.curve[_selectedTargetIndex].value);

                Plane clickPlane = new Plane(cam.transform.forward, pos);
                Ray ray = cam.ScreenPointToRay(Input.mousePosition);

                if (clickPlane.Raycast(ray, out float enter))
                {
                    Vector3 movePos = ray.GetPoint(enter);
                    MoveTarget(_selectedTargetIndex, movePos);
                }
                return;
            }

            // When no drag is in progress, selection is cleared and picked again from the mouse
            // ray.
            _selectionIndex = -1;
            _selectedTargetIndex = -1;

            for (int i = 0; i < x.curve.length; ++i)
            {
                Vector3 pos = new Vector3(x.curve[i].value, y.curve[i].value, z.curve[i].value);
                // Each key is picked with a cube 0.2 wide (0.1 either side of the key). The first
                // index hit wins; a position key and a target key can both end up selected.
                Bounds bounds = new Bounds(pos, Vector3.one * 0.2f);

                Ray ray = cam.ScreenPointToRay(Input.mousePosition);
                if (bounds.IntersectRay(ray))
                {
                    _selectionIndex = i;
                    break;
                }
            }

            for (int i = 0; i < target_x.curve.length; ++i)
            {
                Vector3 pos = new Vector3(target_x.curve[i].value, target_y.curve[i].value, target_z.curve[i].value);
                Bounds bounds = new Bounds(pos, Vector3.one * 0.2f);

                Ray ray = cam.ScreenPointToRay(Input.mousePosition);
                if (bounds.IntersectRay(ray))
                {
                    _selectedTargetIndex = i;

                    break;
                }
            }
        }

        /// <summary>
        /// Runs when clip has an animation key. Used to modify an outside value based on the keys value.
        /// </summary>
        protected override void OnAnimChannelUpdate(int channel, float value, float globalTime)
        {
            // Channels 0 to 6 follow the order of the lane's channel names. It returns without
            // photo mode or a camera controller, and any other channel number is ignored.
            if (_manager.GUIPhotoMode == null || !CameraController.HasInstance)
            {
                return;
            }

            if (channel == 0)
            {
                _manager.GUIPhotoMode.SetAperture(value);
            }
            else if (channel == 1)
            {
                _manager.GUIPhotoMode.SetFocusDistance(value);
            }
            else if (channel == 2)
            {
                _manager.GUIPhotoMode.SetVignette(value);
            }
            else if (channel == 3)
            {
                _manager.GUIPhotoMode.SetChromaticAberration(value);
            }
            else if (channel == 4)
            {
                _manager.GUIPhotoMode.SetFieldOfView(value);
            }
            else if (channel == 5)
            {
                CameraController.SetHidePlaneHeight(value);
            }
            else if (channel == 6)
            {
                _manager.CamShaker.WobbleAmount = value;
            }
        }

        /// <summary>
        /// Use when the clip has control over its animation keys. Used for adding a key to this clip
        /// </summary>
        public override void AddChannelKeyLocalTime(int channel, float localTime)
        {
            // Each new key stores the setting's current value, so adding a key captures the
            // present state. Only photo mode is checked for null.
            if (_manager.GUIPhotoMode == null)
            {
                return;
            }

            if (channel == 0)
            {
                animChannels[channel].curve.AddKey(localTime, _manager.GUIPhotoMode.GetAperture());
            }
            else if (channel == 1)
            {
                animChannels[channel].curve.AddKey(localTime, _manager.GUIPhotoMode.GetFocusDistance());
            }
            else if (channel == 2)
            {
                animChannels[channel].curve.AddKey(localTime, _manager.GUIPhotoMode.GetVignette());
            }
            else if (channel == 3)
            {
                animChannels[channel].curve.AddKey(localTime, _manager.GUIPhotoMode.GetChromaticAberration());
            }
            else if (channel == 4)
            {
                animChannels[channel].curve.AddKey(localTime, _manager.GUIPhotoMode.GetFieldOfView());
            }
            else if (channel == 5)
            {
                animChannels[channel].curve.AddKey(localTime, CameraController.HidePlaneHeight);
            }
            else if (channel == 6)
            {
                animChannels[channel].curve.AddKey(localTime, _manager.CamShaker.WobbleAmount);
            }
        }
    }
}
