/*
 * Lets the user carry a preview of a prop under the cursor, move, raise, rotate or snap it, and
 * place copies of it on the board. SetupPropForPlacement stores the chosen asset and its starting
 * pose in static fields and, when the tool exists, builds the preview through the nested
 * AssetHolder. While the tool is active, modifier buttons, clicks, drawing and updates are all
 * forwarded to the current state of a state machine. Each frame, CallUpdate clears the preview's
 * hover lift with BeginFrame, runs the state's logic on the pivot, and CallLateUpdate puts the
 * lift back with EndFrame. Clicks reach CheckForPropSpawn, which adds the prop at the pivot. End
 * removes the subscriptions and destroys the preview.
 */
using Bounce.Unmanaged;
using DataModel;
using Tweening;
using UnityEngine;
using System;
using Bounce.TaleSpire.AssetManagement;
using Unity.Mathematics;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;

public class PropPlaceBoardTool : BuildingBoardTool
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; SetupPropForPlacement builds the preview right away
	/// only when this is non-null.
	/// </summary>
	public static PropPlaceBoardTool Instance;
	private static NGuid _assetId;
	/// <summary>
	/// Static setup pose, shared by the static setup call and the nested states. SlideState also
	/// rewrites it when a slide ends.
	/// </summary>
	private static float3 _setupPosition;
	private static float _setupAngle = 0;
	private static Bounds _setupBounds = new Bounds();
	/// <summary>
	/// Horizontal plane with a downward normal at the setup height. MoveState and SnapState move
	/// the pivot across it while _pickedUp is set.
	/// </summary>
	private static Plane _setupPlane = new Plane();
	/// <summary>
	/// When false, InitializeState goes straight to Move and the preview is created at the build
	/// plane pointer instead of the given position.
	/// </summary>
	private static bool _alreadyOnBoard = false;
	
	private readonly SimpleStateMachine<State, State.States> _stateMachine = new SimpleStateMachine<State, State.States>();
	[SerializeField] private GameObject _arrowIndicator;
	[SerializeField] private SerializableCollisionQueryFilter _tileMatQueryFilter;
	[SerializeField] private Transform _indicator;
	private readonly PlaceableHandle _placeableHandle = new PlaceableHandle();
	/// <summary>
	/// Tells CheckForPropSpawn whether the left button was held when the tool began. It then picks
	/// spawn-and-leave on release, or spawn-and-stay on press.
	/// </summary>
	private bool _leftMouseButtonAlreadyDown = true;
	/// <summary>
	/// While set, MoveState and SnapState keep the prop on _setupPlane until its bounds centre is
	/// more than 0.5 units from the setup bounds centre.
	/// </summary>
	private bool _pickedUp;

	/// <summary>
	/// The static fields are written even when Instance is null. The preview is only created when
	/// an instance exists, and it is placed at the cursor when alreadyOnBoard is false. Switching
	/// to this tool is done only on request and only if a BoardToolManager exists.
	/// </summary>
	public static void SetupPropForPlacement(NGuid id, float3 position = new float3(), float rotationAngle = 0, Bounds bounds = new Bounds(), bool switchToTool = false, bool alreadyOnBoard = true)
	{
		_assetId = id;
		_setupPosition = position;
		_setupAngle = rotationAngle;
		_setupBounds = bounds;
		// A downward normal through _setupPosition gives a horizontal plane at the prop's original
		// height.
		_setupPlane = new Plane(Vector3.down, _setupPosition);
		_alreadyOnBoard = alreadyOnBoard;
		if (Instance != null)
		{
			Instance._pickedUp = true;
			Instance._assetHolder.Create(id, position, rotationAngle, !_alreadyOnBoard, alreadyOnBoard);
		}

		if (switchToTool && BoardToolManager.HasInstance)
		{
			BoardToolManager.Instance.SwitchToTool<PropPlaceBoardTool>(BoardToolManager.Type.Normal);
		}
	}


	
	private readonly AssetHolder _assetHolder = new AssetHolder();

	/// <summary>
	/// Registers one instance of each state under its enum key. Begin's switch to Initialize
	/// depends on these entries.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		_stateMachine.AddState(State.States.Initialize, new InitializeState(this));
		_stateMachine.AddState(State.States.Move, new MoveState(this));
		_stateMachine.AddState(State.States.Rotate, new RotateState(this));
		_stateMachine.AddState(State.States.Vertical, new VerticalState(this));
		_stateMachine.AddState(State.States.Slide, new SlideState(this));
		_stateMachine.AddState(State.States.Snap, new SnapState(this));
	}
	
	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Records whether the left button is already down, so the press that opened the tool is not
	/// read as a new placement. The hover lift is cleared before the Initialize state starts.
	/// </summary>
	public override void Begin()
	{
		ShowCursor = false;
		_leftMouseButtonAlreadyDown = MouseManager.LeftButton.IsDown();
		SubscribeButton(ControllerManager.Modifiers.BtnRotationMod, RotateObjectModifier);
		SubscribeButton(ControllerManager.Modifiers.BtnVerticalMod, VerticalModButton);
		SubscribeButton(ControllerManager.Modifiers.BtnSnapObjectModifier, SnapObjectModifier);
		SubscribeButton(ControllerManager.Modifiers.BtnSlideObjectModifier, SlideObjectModifier);
		SubscribeActionEvent(ControllerManager.ToolControls.BtnRotate90, Rotate90Degrees);
		base.Begin();
		_assetHolder.BeginFrame();
		_stateMachine.SwitchState(State.States.Initialize);
		_indicator.gameObject.SetActive(true);
		SetBuildMode(true);
		UI_HelpBar.DisplayHelpCollection(HelpBarCollection.HoldPropHelp, 2);
	}

	/// <summary>
	/// Each modifier handler passes "is pressed" to the current state. The base State switches
	/// states on press, and each specialised state returns to Move or Slide when its own button is
	/// released.
	/// </summary>
	private void VerticalModButton(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state)
	{
		_stateMachine.GetState().VerticalButton(state == ControllerManager.Button.ButtonInputState.Down);
	}
	
	private void RotateObjectModifier(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state)
	{
		_stateMachine.GetState().RotationButton(state == ControllerManager.Button.ButtonInputState.Down);
	}

	private void SlideObjectModifier(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state)
	{
		_stateMachine.GetState().SlideButton(state == ControllerManager.Button.ButtonInputState.Down);
	}
	
	private void SnapObjectModifier(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state)
	{
		_stateMachine.GetState().SnapButton(state == ControllerManager.Button.ButtonInputState.Down);
	}

	/// <summary>
	/// Only a completed tap rotates by 90 degrees.
	/// </summary>
	private void Rotate90Degrees(InputAction.CallbackContext context)
	{
		if (context.performed && context.interaction is TapInteraction)
		{
			_stateMachine.GetState().Rotate90Degrees();
		}
	}
	
	public override bool ReceiveEventsOnUIHover()
	{
		return false;
	}

	/// <summary>
	/// An event flagged isClick clears the flag before the state sees it. After the state runs, a
	/// left-button UP also clears it. So only the first left release after Begin can spawn and
	/// leave the tool; later presses spawn and stay.
	/// </summary>
	public override void OnCameraClick(CameraController.CameraClickEvent click)
	{
		if (_leftMouseButtonAlreadyDown && click.isClick)
		{
			_leftMouseButtonAlreadyDown = false;
		}
		
		_stateMachine.GetState().OnCameraClick(click);
		
		base.OnCameraClick(click);

		if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.UP)
		{
			_leftMouseButtonAlreadyDown = false;
		}
	}

	public override void DrawShapes()
	{
		_stateMachine.GetState().DrawShapes();
	}

	/// <summary>
	/// The hover lift is removed before the state reads or writes positions. The indicator follows
	/// the pivot unless the state moves it with SetIndicatorPos.
	/// </summary>
	public override void CallUpdate()
	{
		_assetHolder.BeginFrame();
		_indicator.transform.position = _assetHolder.PivotPos;
		_stateMachine.Update();
		HandleLoadingIcon();
	}

	/// <summary>
	/// The hover lift is applied only after all state logic has run, so the states work with the
	/// unlifted position.
	/// </summary>
	public override void CallLateUpdate()
	{
		base.CallLateUpdate();
		_assetHolder.EndFrame();
	}

	/// <summary>
	/// Leaves this tool for the default one, which ends it. CheckForPropSpawn relies on this after
	/// a release spawn.
	/// </summary>
	public override void Back()
	{
		SwitchToOwnDefaultTool();
	}

	/// <summary>
	/// Passing true to SubscribeButton and SubscribeActionEvent reverses the same handlers Begin
	/// registered. PreviewBuildPlane runs after DestroyTool, so PivotPos.y reads zero there because
	/// no asset remains.
	/// </summary>
	public override void End()
	{
		SubscribeButton(ControllerManager.Modifiers.BtnRotationMod, RotateObjectModifier, true);
		SubscribeButton(ControllerManager.Modifiers.BtnVerticalMod, VerticalModButton, true);
		SubscribeButton(ControllerManager.Modifiers.BtnSnapObjectModifier, SnapObjectModifier, true);
		SubscribeButton(ControllerManager.Modifiers.BtnSlideObjectModifier, SlideObjectModifier, true);
		SubscribeActionEvent(ControllerManager.ToolControls.BtnRotate90, Rotate90Degrees, true);
		_assetId = new NGuid();
		
		_arrowIndicator.SetActive(false);
		_placeableHandle?.Clear();
		_assetHolder.DestroyTool();
		BoardToolManager.BuildPlane.PreviewBuildPlane(false, _assetHolder.PivotPos.y, false);

		_indicator.gameObject.SetActive(false);
		_clippingOnStart = false;
		UI_HelpBar.ClearPrioritySlot(2);
		base.End();
	}

	/// <summary>
	/// Repeats End's unsubscriptions for when the component is disabled outside End.
	/// </summary>
	private void OnDisable()
	{
		SubscribeButton(ControllerManager.Modifiers.BtnRotationMod, RotateObjectModifier, true);
		SubscribeButton(ControllerManager.Modifiers.BtnVerticalMod, VerticalModButton, true);
		SubscribeButton(ControllerManager.Modifiers.BtnSnapObjectModifier, SnapObjectModifier, true);
		SubscribeButton(ControllerManager.Modifiers.BtnSlideObjectModifier, SlideObjectModifier, true);
		SubscribeActionEvent(ControllerManager.ToolControls.BtnRotate90, Rotate90Degrees, true);
	}
	
	/// <summary>
	/// While the preview asset is still loading, rents an hourglass world icon, keeps it at the
	/// pivot and spins it 360 degrees per second. Once the asset has loaded, the icon goes back to
	/// its factory. Nothing happens when there is no asset.
	/// </summary>
	private void HandleLoadingIcon()
	{
		if (_assetHolder.Asset == null) { return; }
		
		if (_assetHolder.Asset.HasLoaded)
		{
			if (_hoverIcon != null)
			{
				_hoverIcon.ForceReturnToFactory();
				_hoverIcon = null;
			}
		}
		else
		{
			Vector3 worldPos = _assetHolder.PivotPos;
			if (_hoverIcon == null)
			{
				_hoverIcon = UIWorldIcons.RentIcon();
				_hoverIcon.SetIcon(worldPos, Icons.GetIcon("hourglass"));
				_hoverIcon.SetSize(new Vector2(32,32));
			}

			_hoverIcon.SetPosition(worldPos);
			_hoverIcon.transform.Rotate(Vector3.forward, 360f * Time.deltaTime, Space.World);
			_hoverIcon.Show();
		}
	}

	private UIWorldIconItem _hoverIcon;
	private bool _clippingOnStart = false;

	/// <summary>
	/// Base state. By default, a modifier press switches to the matching state. Subclasses override
	/// the release of their own button to leave through SwitchToDefaultTool.
	/// </summary>
	class State : SimpleState<PropPlaceBoardTool>
	{
		protected static bool HasSetInitialCursorPos = false;
		
		public enum States { Initialize, Move, Slide, Rotate, Vertical, Snap }

		/// <summary>
		/// Reads the slide modifier. MoveState uses it to turn the prop to face a wall.
		/// </summary>
		protected static bool Snapping => ControllerManager.Modifiers.BtnSlideObjectModifier.IsDown;
		protected static BuildPlane BuildPlane => BoardToolManager.BuildPlane;
		protected bool VerticalModDown => ControllerManager.Modifiers.BtnVerticalMod.IsDown;
		protected bool RotationModDown => ControllerManager.Modifiers.BtnRotationMod.IsDown;
		protected bool SlideModDown => ControllerManager.Modifiers.BtnSlideObjectModifier.IsDown;
		protected bool SnapModDown => ControllerManager.Modifiers.BtnSnapObjectModifier.IsDown;
		protected AssetHolder Holder => _owner._assetHolder;

		protected State(string name, PropPlaceBoardTool owner) : base(name, owner)
		{
		}

		public virtual void OnCameraClick(CameraController.CameraClickEvent click) { }

		private Matrix4x4 _reuseMatrix;
		/// <summary>
		/// Rotates the local bounds centre (with y set to 0) by the pivot rotation, then adds the
		/// result to the position or subtracts it. Example: centre (1,0.5,0) at a 90 degree yaw
		/// gives offset (0,0,-1); with convertToDataStructure true, the pivot becomes position +
		/// (0,0,-1).
		/// </summary>
		protected void PlacePreviewWithRotationOffset(float3 position, bool convertToDataStructure)
		{
			_reuseMatrix.SetTRS(Vector3.zero, Holder.PivotRotation, Vector3.one);
			Vector3 localBoundsCenter = Holder.GetLocalBounds().center;
			localBoundsCenter.y = 0;
			float3 offset = _reuseMatrix.MultiplyPoint3x4(localBoundsCenter);
			if (convertToDataStructure)
			{
				Holder.PivotPos = position + offset;
			}
			else
			{
				Holder.PivotPos = position - offset;
			}
		}

		public virtual void DrawShapes() { }
		public virtual void VerticalButton(bool value)
		{
			if (value)
			{
				_owner._stateMachine.SwitchState(States.Vertical);
			}
		}

		protected void SetIndicatorPos(Vector3 pos)
		{
			_owner._indicator.transform.position = pos;
		}
		
		public virtual void RotationButton(bool value)
		{
			if (value)
			{
				_owner._stateMachine.SwitchState(States.Rotate);
			}
		}

		public virtual void SlideButton(bool value)
		{
			if (value)
			{
				_owner._stateMachine.SwitchState(States.Slide);
			}
		}

		public virtual void SnapButton(bool value)
		{
			if (value)
			{
				_owner._stateMachine.SwitchState(States.Snap);
			}
		}

		/// <summary>
		/// Returns to Slide while the build plane preview is shown, and to Move otherwise.
		/// </summary>
		protected void SwitchToDefaultTool()
		{
			if (BuildPlane.IsPreview)
			{
				_owner._stateMachine.SwitchState(States.Slide);	
			}
			else
			{
				_owner._stateMachine.SwitchState(States.Move);	
			}
		}
		
		/// <summary>
		/// Casts rays from just in front of the bounds centre to 16 points on the rotated box
		/// (corners and edge midpoints), over two passes. Each hit moves the start back by the
		/// overshoot along the hit normal's axes. The method returns the total shift, and callers
		/// subtract it from PivotPos.
		/// </summary>
		protected float3 PushOut(Bounds localBounds, float3 center, Transform t)
		{
			float3 defaultPivotPos = t.TransformPoint(localBounds.center);
			var pivotPos = defaultPivotPos;
			// Starting 0.02 units toward the camera keeps the rays from beginning inside the
			// surface the pivot sits on.
			var sweepStart = defaultPivotPos + (float3)(-CameraController.Forward * 0.02f);
			var extents = localBounds.extents;
			var points = new float3[] {
				new float3(-extents.x, -extents.y, -extents.z),
				new float3(extents.x, -extents.y, -extents.z),
				new float3(-extents.x, extents.y, -extents.z),
				new float3(-extents.x, -extents.y, extents.z),
				new float3(extents.x, extents.y, extents.z),
				new float3(-extents.x, extents.y, extents.z),
				new float3(extents.x, -extents.y, extents.z),
				new float3(extents.x, extents.y, -extents.z),
				new float3(0, -extents.y, -extents.z),
				new float3(0, -extents.y, -extents.z),
				new float3(0, extents.y, -extents.z),
				new float3(0, -extents.y, extents.z),
				new float3(extents.x, extents.y, 0),
				new float3(-extents.x, extents.y, 0),
				new float3(extents.x, -extents.y, 0),
				new float3(extents.x, extents.y, 0)
			};
			var hitInfo = new BouncePhysics.HitInfo();
			// The second pass repeats all rays from the moved start, so it catches contacts
			// exposed by the first pass's shifts.
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < points.Length; j++)
				{
					float3 localExtents = t.TransformDirection(points[j]);
					if (BouncePhysics.Raycast(new Ray(sweepStart, Vector3.Normalize(localExtents)), out hitInfo, math.length(localExtents), _owner._tileMatQueryFilter))
					{
						// Example: a ray to a point 0.5 below the centre hits a floor 0.3 below,
						// with normal (0,1,0). The end point minus the hit is (0,-0.2,0). The
						// returned offset is (0,-0.2,0), so the caller raises the pivot by 0.2.
						float3 diff = sweepStart + localExtents - hitInfo.point;
						diff *= math.abs(hitInfo.normal);
						defaultPivotPos -= diff;
						sweepStart -= diff;
						DebugExtension.DebugWireSphere(hitInfo.point, Color.yellow, 0.03f, 0);
					}
					Debug.DrawRay(defaultPivotPos, localExtents);
				}
			}
			return pivotPos - defaultPivotPos;
		}
		
		/// <summary>
		/// Returns true when a prop was added. A left release while the opening press is still
		/// marked spawns and leaves the tool. A fresh left press spawns and keeps the preview for
		/// more placements.
		/// </summary>
		public bool CheckForPropSpawn(CameraController.CameraClickEvent click)
		{
			if (click.interactionType == CameraController.ClickEventInteraction.UP && 
			    click.buttonID == 0 && 
			    _owner._leftMouseButtonAlreadyDown)
			{
				Holder.Spawn();
				_owner.Back();
				return true;
			}

			if (click.interactionType == CameraController.ClickEventInteraction.DOWN && 
			    click.buttonID == 0 && !_owner._leftMouseButtonAlreadyDown)
			{
				Holder.Spawn();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds 90 degrees to the current angle without snapping it to a multiple of 90 first.
		/// </summary>
		public virtual void Rotate90Degrees()
		{
			Holder.Rotate90(false);
		}
	}

	/// <summary>
	/// Waits one update after Begin so that setup made in the same frame settles. It then chooses
	/// the state from whichever modifier is held; the snap modifier is not checked here.
	/// </summary>
	class InitializeState : State
	{
		private bool _skipFrame = false;
		public InitializeState(PropPlaceBoardTool owner) : base("Initialize State", owner) { }

		/// <summary>
		/// For a prop already on the board, moves the pivot to the setup position and moves the
		/// cursor there, so later cursor rays start from the prop.
		/// </summary>
		public override void Begin()
		{
			HasSetInitialCursorPos = false;
			_skipFrame = true;
			Holder.BeginFrame();
			if (_alreadyOnBoard)
			{
				Holder.PivotPos = _setupPosition;
				MouseManager.SetCursorWorldPosition(Holder.PivotPos);
			}
			SetIndicatorPos(Holder.PivotPos);
			_owner._indicator.gameObject.SetActive(true);
			base.Begin();
		}
		
		public override void Update()
		{
			if (_skipFrame)
			{
				_skipFrame = false;
				return;
			}

			if (!_alreadyOnBoard)
			{
				_owner._stateMachine.SwitchState(States.Move);
				return;
			}
			
			if (RotationModDown)
			{
				_owner._stateMachine.SwitchState(States.Rotate);
				// Entering Rotate from here sets _clippingOnStart, which turns off push-out in
				// RotateState until End resets it.
				_owner._clippingOnStart = true;
			}
			else if (VerticalModDown)
			{
				_owner._stateMachine.SwitchState(States.Vertical);
			}
			else if (SlideModDown)
			{
				_owner._stateMachine.SwitchState(States.Slide);
			}
			else
			{
				_owner._stateMachine.SwitchState(States.Move);
			}
		}
	}


	
	class MoveState : State
	{
		public MoveState(PropPlaceBoardTool owner) : base("Move State", owner){}
		public override void Begin()
		{
			Holder.BeginFrame();
			MouseManager.SetCursorWorldPosition(Holder.PivotPos);
			_owner._indicator.gameObject.SetActive(true);
			Holder.Hover();
		}

		/// <summary>
		/// With no surface under the cursor, the pivot keeps its previous position. With no build
		/// plane hit, cursorProjection stays at the origin.
		/// </summary>
		public override void Update()
		{
			if (_owner._pickedUp && _alreadyOnBoard)
			{
				var ray = CameraController.GetCameraRay();
				if (_setupPlane.Raycast(CameraController.GetCameraRay(), out var hitDist))
				{
					Holder.PivotPos = ray.GetPoint(hitDist);
				}
				
				if (Vector3.Distance(Holder.GetWorldBounds().center, _setupBounds.center) > 0.5f)
				{
					_owner._pickedUp = false;
				}
				else
				{
					return;
				}
			}
			var cameraRay = CameraController.GetCameraRay();
			var buildPlane = BoardToolManager.BuildPlane.GetPlane();
			float3 cursorProjection = float3.zero;
			if (buildPlane.Raycast(cameraRay, out var dist))
			{
				cursorProjection = cameraRay.GetPoint(dist);
			}
			if (CameraController.Raycast.GetRayPoint(out var hitInfo, _owner._tileMatQueryFilter))
			{
				var normal = hitInfo.normal;
				var pointHit = hitInfo.point;
				var horizontal = new Vector3(hitInfo.normal.x, 0, hitInfo.normal.z).normalized;
				// When the build plane is in use, a hit below it is replaced by the plane point,
				// with an upward normal.
				if (BuildPlane.IsInUse)
				{
					if (pointHit.y < cursorProjection.y)
					{
						pointHit = cursorProjection;
						normal = Vector3.up;
					}
				}
				Holder.PivotPos = pointHit;
				var dot = Vector3.Dot(normal, Vector3.up);
				var worldBounds = Holder.GetWorldBounds();
				// An absolute dot product under 0.1 means the surface is nearly vertical (roughly
				// 84 to 96 degrees from up), so the footprint is pushed out of the wall.
				if (Mathf.Abs(dot) < 0.1f)
				{
					var distArr = new float[]
					{
						DistanceInHitNormalSpace(pointHit, horizontal, new Vector3(worldBounds.min.x, 0, worldBounds.min.z)),
						DistanceInHitNormalSpace(pointHit, horizontal, new Vector3(worldBounds.max.x, 0, worldBounds.min.z)),
						DistanceInHitNormalSpace(pointHit, horizontal, new Vector3(worldBounds.max.x, 0, worldBounds.max.z)),
						DistanceInHitNormalSpace(pointHit, horizontal, new Vector3(worldBounds.min.x, 0, worldBounds.max.z)),
					};
					// Keeps the most negative distance, which is the deepest footprint corner
					// behind the wall plane. Example: distances {0.3,-0.4,-0.1,0.5} give -0.4, so
					// the pivot moves 0.4 along the wall's horizontal normal.
					float maxDistForward = 0;
					for (int i = 0; i < distArr.Length; i++)
					{
						if (distArr[i] < maxDistForward)
						{
							maxDistForward = distArr[i];
						}
					}
					Holder.PivotPos += horizontal * -maxDistForward;

					// With the slide modifier held, the prop faces the wall normal and returns to
					// the hit point instead of using the footprint offset.
					if (Snapping)
					{
						Holder.Forward = normal;
						Holder.PivotPos = pointHit;
					}
				}
				Holder.PivotPos -= (Vector3)PushOut(Holder.GetLocalBounds(), Holder.GetLocalBounds().center, Holder.Transform);
			}
			
		}

		/// <summary>
		/// Multiplying a Vector3 by a Matrix4x4 treats it as a direction (w = 0), so only the
		/// inverse rotation applies. This is why hitPos is subtracted first. The z it returns
		/// equals the dot product of the offset with the normal.
		/// </summary>
		private float DistanceInHitNormalSpace(Vector3 hitPos, Vector3 hitNormal, Vector3 transformPoint)
		{
			var mat = new Matrix4x4();
			mat.SetTRS(hitPos, Quaternion.LookRotation(hitNormal, Vector3.up), Vector3.one);
			var iMat = mat.inverse;
			var convertedPoint = transformPoint - hitPos;
			return (iMat * convertedPoint).z;
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			CheckForPropSpawn(click);
		}
	}
	
	/// <summary>
	/// Moves the prop across the prop plane under the cursor while showing the build plane preview
	/// at the prop's height.
	/// </summary>
	class SlideState : State
	{
		/// <summary>
		/// The press that entered this state was handled by the previous state, so only a later
		/// press sets this.
		/// </summary>
		private bool _hasPressedShiftDuringState = false;

		public SlideState(PropPlaceBoardTool owner) : base("Clip Move State", owner) { }
		public override void Begin()
		{
			Holder.BeginFrame();
			MouseManager.SetCursorWorldPosition(Holder.PivotPos);
			BoardToolManager.BuildPlane.PreviewBuildPlane(true, Holder.PivotPos.y);
			_hasPressedShiftDuringState = false;
		}

		public override void End()
		{
		}

		/// <summary>
		/// Drops the hover lift. Puts the pivot at the cursor's point on the prop plane, or at the
		/// origin when the ray misses it.
		/// </summary>
		public override void Update()
		{
			Holder.NoHover();
			var cameraRay = CameraController.GetCameraRay();
			var buildPlane = BoardToolManager.BuildPlane.GetPropPlane();
			var cursorProjection = float3.zero;
			if (buildPlane.Raycast(cameraRay, out var dist))
			{
				cursorProjection = cameraRay.GetPoint(dist);
			}
			
			Holder.PivotPos = cursorProjection;
		}

		/// <summary>
		/// If a second press happened during the slide, the release records the current pose as a
		/// new setup pose and marks the prop as picked up from the board. The setup plane now sits
		/// at the bounds' bottom rather than at the pivot. The build plane preview is then hidden.
		/// </summary>
		public override void SlideButton(bool value)
		{
			if (!value)
			{
				if (BuildPlane.IsPreview && _hasPressedShiftDuringState)
				{
					Holder.BeginFrame();
					_setupPosition = Holder.PivotPos;
					_setupAngle = Holder.Angle;
					_setupBounds = Holder.GetWorldBounds();
					_setupPlane = new Plane(Vector3.down, _setupBounds.min);
					_owner._pickedUp = true;
					_alreadyOnBoard = true;
					BoardToolManager.BuildPlane.PreviewBuildPlane(false, _setupBounds.min.y);
				}
				
				SwitchToDefaultTool();
			}
			else
			{
				_hasPressedShiftDuringState = true;
			}
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			CheckForPropSpawn(click);
		}
	}
	
	/// <summary>
	/// Turns the prop to face the cursor in 15 degree steps while the rotation modifier is held,
	/// keeping the pivot at its starting position.
	/// </summary>
	class RotateState : State
	{
		private Matrix4x4 _mat;
		private float3 _cursorStartPos;
		private Vector3 beginPos;

		public RotateState(PropPlaceBoardTool owner) : base("Rotate State", owner) { }

		public override void Begin()
		{
			Holder.BeginFrame();
			Holder.NoHover();
			beginPos = Holder.PivotPos;
			_cursorStartPos = GetCursorPlanePosition();
			_owner._arrowIndicator.SetActive(true);
			MouseManager.SetCursorWorldPosition(Holder.PivotPos);
			_owner._indicator.gameObject.SetActive(true);
		}

		/// <summary>
		/// Rotation begins only after the cursor moves 0.2 units on the pivot's horizontal plane.
		/// Example: cursor straight along +x gives direction (-1,0), an angle of 90 to down, and a
		/// positive dot with left, so the yaw is 90. An angle of 37 rounds to 30.
		/// </summary>
		public override void Update()
		{
			var curPos = GetCursorPlanePosition();
			if (Vector3.Distance(_cursorStartPos, curPos) > 0.2f)
			{
				var dir = (float3)beginPos - curPos;
				var flatDir = new Vector2(dir.x, dir.z);
				flatDir.Normalize();

				var angle = Vector2.Angle(flatDir, Vector2.down);
				var r = 15f;
				angle = Mathf.Round(angle / r) * r;
				angle = math.dot(flatDir, Vector2.left) > 0 ? angle : -angle;
				Holder.SetRotation(angle);
				// Resetting to beginPos each update keeps repeated push-outs from carrying the
				// pivot away while rotating.
				Holder.PivotPos = beginPos;
			}
			
			var localBounds = Holder.GetLocalBounds();
			
			// Push-out is skipped when rotation started the tool or while the build plane preview
			// is shown.
			if (_owner._clippingOnStart || BuildPlane.IsPreview)
			{
				Holder.PivotPos = Holder.PivotPos;
			}
			else
			{
				Holder.PivotPos -= (Vector3)PushOut(Holder.GetLocalBounds(), localBounds.center, Holder.Transform);	
			}
			var t = Holder.Transform;
			// Places the arrow at the front centre of the rotated bounds, 0.05 past the front face
			// at half-extent height, pointing along the prop's forward.
			_owner._arrowIndicator.transform.position = t.TransformPoint(new Vector3((localBounds.max.x + localBounds.min.x) * 0.5f, localBounds.extents.y, localBounds.max.z + 0.05f));
			_owner._arrowIndicator.transform.forward = t.forward;
			Indicators.DrawBounds(new Bounds(Holder.Transform.TransformPoint(localBounds.center), localBounds.size), Holder.PivotRotation, Color.white);

			SetIndicatorPos(curPos);
		}

		/// <summary>
		/// Falls back to the pivot when the camera ray does not reach the pivot's horizontal plane.
		/// </summary>
		private float3 GetCursorPlanePosition()
		{
			var ray = CameraController.GetCameraRay();
			var plane = new Plane(Vector3.down, Holder.PivotPos);
			if (plane.Raycast(ray, out var dist))
			{
				return ray.GetPoint(dist);
			}

			return Holder.PivotPos;
		}

		public override void RotationButton(bool value)
		{
			if (!value)
			{
				SwitchToDefaultTool();
			}
		}

		public override void End()
		{
			var hold = CameraController.GetCamera().WorldToScreenPoint(Holder.PivotPos);
			_owner._arrowIndicator.SetActive(false);
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			CheckForPropSpawn(click);
		}
	}
	
	/// <summary>
	/// Changes only the height. x and z stay where the state began, and the build plane preview
	/// follows the height.
	/// </summary>
	class VerticalState : State
	{
		private float3 _currentPosition = float3.zero;
		private float3 _previousPosition;
		private float _startYOffset;

		public VerticalState(PropPlaceBoardTool owner) : base("Vertical State", owner) { }
		public override void Begin()
		{
			Holder.BeginFrame();
			Holder.NoHover();
			_previousPosition = Holder.PivotPos;
			_startYOffset = _owner.SampleOnVerticalPlane(_previousPosition, CameraController.GetCameraRay()).y;
			MouseManager.SetCursorWorldPosition(Holder.PivotPos);
			BoardToolManager.BuildPlane.PreviewBuildPlane(true, Holder.PivotPos.y);
		}

		/// <summary>
		/// Takes y from the point SampleOnVerticalPlane returns for the camera ray. x and z come
		/// from the position stored in Begin.
		/// </summary>
		public override void Update()
		{
			//Translation
			var newPosition = _previousPosition;
			_currentPosition = _owner.SampleOnVerticalPlane(_previousPosition, CameraController.GetCameraRay());
			newPosition.y = _currentPosition.y;
			Holder.PivotPos = newPosition;
			BoardToolManager.BuildPlane.PreviewBuildPlane(true, Holder.PivotPos.y);
		}

		/// <summary>
		/// Draws a 2-pixel dashed line from the pivot straight down to y = 0 to show the height.
		/// </summary>
		public override void DrawShapes()
		{
			Shapes.Draw.LineGeometry = Shapes.LineGeometry.Volumetric3D;
			Shapes.Draw.LineThicknessSpace = Shapes.ThicknessSpace.Pixels;
			Shapes.Draw.LineThickness = 2;
			Shapes.Draw.LineDashStyle = Shapes.DashStyle.DefaultDashStyleLine;
			Shapes.Draw.Line(Holder.PivotPos, new Vector3(Holder.PivotPos.x, 0, Holder.PivotPos.z));
		}

		public override void VerticalButton(bool value)
		{
			if (!value)
			{
				SwitchToDefaultTool();
			}
		}

		public override void End()
		{
			var hold = CameraController.GetCamera().WorldToScreenPoint(_currentPosition);
			_owner._arrowIndicator.SetActive(false);
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			CheckForPropSpawn(click);
		}
	}
	
	/// <summary>
	/// Like Move, but it can sit the prop on top of another picked prop and always turns the prop
	/// to face vertical surfaces.
	/// </summary>
	class SnapState : State
	{
		public SnapState(PropPlaceBoardTool owner) : base("Snap State", owner){}
		public override void Begin()
		{
			Holder.BeginFrame();
			MouseManager.SetCursorWorldPosition(Holder.PivotPos);
			_owner._indicator.gameObject.SetActive(true);
			Holder.Hover();
		}

		public override void Update()
		{
			// Unlike MoveState, this does not also need _alreadyOnBoard.
			if (_owner._pickedUp)
			{
				var ray = CameraController.GetCameraRay();
				if (_setupPlane.Raycast(CameraController.GetCameraRay(), out var hitDist))
				{
					Holder.PivotPos = ray.GetPoint(hitDist);
				}
				
				if (Vector3.Distance(Holder.GetWorldBounds().center, _setupBounds.center) > 0.5f)
				{
					_owner._pickedUp = false;
				}
				else
				{
					return;
				}
			}

			var picked = PixelPickingManager.TryGetPicked(out var pickedCoordinate, out var pickedPlaceable, out var pickedAsset, out var pickedContext);
			SetIndicatorPos(pickedCoordinate);
			if (picked == PixelPickingManager.PickedKind.Placeable)
			{
				// The handle keeps its last value when the new pick is not created. A prop picked
				// earlier can still serve as the stack target.
				var holder = _owner._placeableHandle;
				if (pickedPlaceable.IsCreated)
				{
					holder.SetValue(pickedPlaceable);	
				}

				if (holder.HasValue)
				{
					var pos = holder.Origin;
					var topBounds = holder.SelectionBounds.max.y;
					// Stacks on another prop at that prop's origin x and z and the top of its
					// selection bounds, skipping surface snapping for this frame.
					if (holder.Kind == PlaceableKind.Prop)
					{
						Holder.PivotPos = new Vector3(pos.x, topBounds, pos.z);
						return;
					}
				}
			}
			
			// Snap to planes
			var cameraRay = CameraController.GetCameraRay();
			var buildPlane = BoardToolManager.BuildPlane.GetPropPlane();
			var cursorProjection = float3.zero;
			if (buildPlane.Raycast(cameraRay, out var dist))
			{
				cursorProjection = cameraRay.GetPoint(dist);
			}
			if (CameraController.Raycast.GetRayPoint(out var hitInfo, _owner._tileMatQueryFilter))
			{
				var normal = hitInfo.normal;
				var pointHit = hitInfo.point;
				if (BuildPlane.IsInUse)
				{
					if (pointHit.y < cursorProjection.y)
					{
						pointHit = cursorProjection;
						normal = Vector3.up;
					}
				}
				Holder.PivotPos = pointHit;
				var dot = Vector3.Dot(normal, Vector3.up);
				var worldBounds = Holder.GetWorldBounds();
				// On a nearly vertical surface, the prop is turned to face the normal and moved
				// back onto the hit point before push-out.
				if (Mathf.Abs(dot) < 0.1f)
				{
					Holder.Forward = normal;
					Holder.PivotPos = pointHit;
				}
				Holder.PivotPos -= (Vector3)PushOut(Holder.GetLocalBounds(), Holder.GetLocalBounds().center, Holder.Transform);
			}
			
		}

		public override void SnapButton(bool value)
		{
			if (!value)
			{
				SwitchToDefaultTool();
			}
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			CheckForPropSpawn(click);
		}
	}

	/// <summary>
	/// Owns the preview asset, parented at zero local offset under a holder transform that is
	/// created when first needed. The pivot position and rotation belong to the holder. The asset's
	/// own local y carries only the hover lift.
	/// </summary>
	private class AssetHolder
	{
		private PropPreviewBoardAsset _asset;
		private Transform _holderTransform;
		private float _angle;
		private float _hoverAmount = 0.2f;
		private Tween _hoverTween;

		public PropPreviewBoardAsset Asset => _asset;
		private bool _wasAlreadyOnBoard = false;
		
		public Transform Transform
		{
			get
			{
				if (_holderTransform == null)
				{
					_holderTransform = new GameObject("PropHolderTransform").transform;
				}
				return _holderTransform;
			}
		}

		public Vector3 Forward
		{
			get => Transform.forward;
			set => SetForwardDir(value);
		}
		public Vector3 PivotPos
		{
			// Reads zero when there is no asset, but writing still moves the holder transform.
			get => _asset == null ? Vector3.zero : Transform.position;
			set => Transform.position = value;
		}

		public Quaternion PivotRotation => Transform.rotation;
		public float Angle => _angle;

		
		/// <summary>
		/// Destroys any previous preview first. The asset is spawned at position, then the holder
		/// moves to pos, which is the cursor's build plane point when spawnOnCursor is set. The
		/// asset is re-parented at zero offset.
		/// </summary>
		public void Create(NGuid id, float3 position, float angle, bool spawnOnCursor = false, bool alreadyOnBoard = false)
		{
			DestroyTool();
			_angle = angle;
			Vector3 pos = position;
			if (spawnOnCursor)
			{
				pos = GetLastBuildPlanePointerPos();
			}
			_asset = PropPreviewBoardAsset.Spawn(id, position, Quaternion.Euler(0, angle, 0f));
			Transform.position = pos;
			Transform.rotation = Quaternion.Euler(0, _angle, 0f);
			_asset.transform.SetParent(Transform);
			_asset.transform.localPosition = Vector3.zero;
			_wasAlreadyOnBoard = alreadyOnBoard;
			if (_asset == null) SystemMessage.SendSystemMessage("Error", "Tile spawn failed", "OK");
		}

		/// <summary>
		/// Adds a prop at the pivot with the current yaw and keeps the preview for further
		/// placements. Only props not already on the board are recorded in build history.
		/// </summary>
		public void Spawn()
		{
			if (Asset != null)
			{
				if (!_wasAlreadyOnBoard)
				{
					RecordInBuildHistory(_asset.AssetId);
				}
				BoardBuilder.AddAsset(PlaceableKind.Prop, _asset.AssetId, PivotPos, Angle);
			}
		}

		public void SetRotation(float angle)
		{
			_angle = angle;
			Transform.rotation = Quaternion.Euler(0, angle, 0);
		}
		
		/// <summary>
		/// Flattens the direction and takes the signed angle to up, rounded to 15 degrees. Example:
		/// (1,0,0) gives 90, a yaw that faces +x.
		/// </summary>
		public void SetForwardDir(Vector3 dir)
		{
			var flatDir = new Vector2(dir.x, dir.z);
			flatDir.Normalize();

			var angle = Vector2.SignedAngle(flatDir, Vector2.up);
			var r = 15f;
			angle = Mathf.Round(angle / r) * r;
			SetRotation(angle);
		}

		/// <summary>
		/// With round, the angle first snaps to the nearest multiple of 90. Example: 100 becomes
		/// 90, then 180; without round it becomes 190. The % keeps the sign of the angle, so -300
		/// becomes -210.
		/// </summary>
		public void Rotate90(bool round)
		{
			float angle = _angle;

			if (round)
			{
				angle = _angle == 0 ? 0 : Mathf.Round(_angle / 90f) * 90f;
			}
			angle = (angle + 90) % 360f;
			
			SetRotation(angle);
		}

		public Bounds GetLocalBounds()
		{
			return _asset.ColliderBoundsBound;
		}
		
		public Bounds GetWorldBounds()
		{
			return Asset.GetCollectiveWorldBounds();
		}

		public void DestroyTool()
		{
			if (_asset != null)
			{
				_asset.DeleteAsset();
				_asset = null;
			}
		}

		/// <summary>
		/// Any running hover tween is replaced. With transition, the new tween writes each step
		/// into _hoverAmount, which EndFrame applies as the asset's local height. Without it, the
		/// lift jumps to 0.2.
		/// </summary>
		public void Hover(bool transition = true)
		{
			_hoverTween?.Destroy();
			if (transition)
			{
				_hoverTween = Tween.to(_hoverAmount, 0.05f, 0.075f, Tween.EaseType.easeOutCubic,
					(tween) => { _hoverAmount = (float) tween.Value; }, null);
			}
			else
			{
				_hoverAmount = 0.2f;
			}
		}

		/// <summary>
		/// Same as Hover, but the immediate case drops the lift to 0.
		/// </summary>
		public void NoHover(bool transition = true)
		{
			_hoverTween?.Destroy();
			if (transition)
			{
				_hoverTween = Tween.to(_hoverAmount, 0.01f, 0.05f, Tween.EaseType.easeOutCubic,
					(tween) => { _hoverAmount = (float) tween.Value; }, null);
			}
			else
			{
				_hoverAmount = 0f;
			}
		}
		
		/// <summary>
		/// A plane with an upward normal and distance -PropHeight lies at y = PropHeight. Raycast's
		/// result is ignored, so a miss uses the distance Unity reports: zero when parallel,
		/// negative when behind.
		/// </summary>
		public float3 GetLastBuildPlanePointerPos()
		{
			var cameraRay = CameraController.GetCameraRay();
			var buildPlane = new Plane(Vector3.up, -BoardToolManager.BuildPlane.PropHeight);
			var cursorProjection = 0f;
			buildPlane.Raycast(cameraRay, out cursorProjection);
			return cameraRay.GetPoint(cursorProjection);
		}

		/// <summary>
		/// Sets the asset's local y to 0 so states read an unlifted pivot. It must pair with
		/// EndFrame each frame.
		/// </summary>
		public void BeginFrame()
		{
			if (Asset != null)
			{
				var assetTransform = Asset.transform;
				var localPos = assetTransform.localPosition;
				localPos.y = 0;
				assetTransform.localPosition = localPos;
			}
		}

		public void EndFrame()
		{
			if (Asset != null)
			{
				var assetTransform = Asset.transform;
				var localPos = assetTransform.localPosition;
				localPos.y = _hoverAmount;
				assetTransform.localPosition = localPos;
			}
		}
	}
}
