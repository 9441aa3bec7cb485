/*
 * Links four draggable height pins (build plane, camera ground height, hide plane and water plane)
 * to the world systems they control. Pin values and world heights convert through _scaleValue: a
 * drag multiplies the pin value before pushing it out, and change events from CameraController,
 * BuildPlane, WaterPlane and BoardWaterManager divide before setting the pin. GM mode is forwarded
 * as a pair of opposite bool events. Every frame it also rebuilds the floor markers, showing one
 * per rounded height among the markers near the camera.
 */
using System;
using Bounce.Singletons;
using DataModel;
using Runtime.Scripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_FloorControllers : MonoBehaviour
{
	[Serializable]
	public class OnBoolChange : UnityEvent<bool> { }
	[Serializable]
	public class OnFloatChange : UnityEvent<float> {}
	
	[SerializeField] private int _minUnit;
	[SerializeField] private int _maxUnit;
	
	[SerializeField] private RectTransform _canvasTransform;
	[SerializeField] private UI_FloorPin _buildPin;
	[SerializeField] private UI_FloorPin _cameraPin;
	[SerializeField] private UI_FloorPin _hidePlanePin;
	[SerializeField] private UI_FloorPin _waterPlanePin;
	
	[SerializeField] private bool useBuildPin = true;
	[SerializeField] private bool useCameraPin = true;
	
	[Header("MARKERS ::")]
	[SerializeField] private UI_FloorMarkerItem _markerPrefab = null;
	[SerializeField] private Transform _itemParent = null;
	[SerializeField] private Transform _itemPool = null;
	private SpawnFactory<UI_FloorMarkerItem> _markerFactory;
	
	/// <summary>
	/// Cleared and refilled every frame: rounded marker height mapped to the marker kept for that
	/// height.
	/// </summary>
	private DictionaryList<int, Marker> _markerIncrements = new();
	
	[SerializeField] private LayerMask _creatureLayerMask = 0;

	/// <summary>
	/// Pin units times 0.05 give world height, so a pin at 20 is height 1.0, and a world height of
	/// 2.5 sets the pin to 50.
	/// </summary>
	private float _scaleValue = 0.05f;
	public float ScaleValue => _scaleValue;

	[SerializeField] private UI_FloorControllers.OnBoolChange OnGMModeChange = null;
	[SerializeField] private UI_FloorControllers.OnBoolChange OnGMModeInvertedChange = null;
	
	[SerializeField] private Toggle _cutBoxToggle = null;
	[SerializeField] private Toggle _hidePlaneLock = null;

	[SerializeField] private UI_FloorControllers.OnFloatChange OnWaterPlaneHeightChange;
	
	public void SetWaterPlaneHeight(float height)
	{
		_waterPlanePin.SetValue(height / _scaleValue);
	}

	void Start()
	{
		// Pin drag handlers are attached once here; the build mode and cut box subscriptions use
		// remove-then-add so a handler is never added twice.
		_markerFactory = new SpawnFactory<UI_FloorMarkerItem>(_markerPrefab,_itemParent,10,false,_itemPool);
		_buildPin.OnDragEvent += SetBuildPlane;
		_cameraPin.OnDragEvent += SetHeightPlane;
		_hidePlanePin.OnDragEvent += SetCutPlane;
		_waterPlanePin.OnDragEvent += SetWaterPlane;
		BoardBuilder.OnBuildModeToggle -= BoardBuilder_OnBuildModeToggle;
		BoardBuilder.OnBuildModeToggle += BoardBuilder_OnBuildModeToggle;
		CameraController.OnCutBoxChange -= OnCutBoxChange;
		CameraController.OnCutBoxChange += OnCutBoxChange;
		
		
		// The build pin starts at 0 and stays disabled until build mode turns it on, and only if
		// useBuildPin is set.
		_buildPin.SetValue(0.0f);
		_buildPin.Enable(false);
		
		if (!useCameraPin)
		{
			_cameraPin.Enable(false);
		}
	}

	/// <summary>
	/// Pins recompute their layout whenever this rect is resized.
	/// </summary>
	private void OnRectTransformDimensionsChange()
	{
		_buildPin.UpdateUI();
		_cameraPin.UpdateUI();
		_hidePlanePin.UpdateUI();
		_waterPlanePin.UpdateUI();
	}

	/// <summary>
	/// Updating without notify stops the camera's own change from firing ToggleCutBox back at it.
	/// </summary>
	void OnCutBoxChange(bool value)
	{
		if(_cutBoxToggle!=null)
			_cutBoxToggle.SetIsOnWithoutNotify(value);
	}

	public void ToggleCutBox(bool value)
	{
		if (CameraController.HasInstance)
		{
			CameraController.Instance.ToggleCutBox(value);
		}
	}
	

	void OnEnable()
	{
		// The camera's instance events are attached only if a camera exists when this enables; one
		// created later is not listened to until the next enable.
		if (CameraController.HasInstance)
		{
			CameraController.Instance.OnGroundHeightChange -= OnGroundHeightChange;
			CameraController.Instance.OnGroundHeightChange += OnGroundHeightChange;
			CameraController.Instance.OnHideHeightChange -= OnHideHeightChange;
			CameraController.Instance.OnHideHeightChange += OnHideHeightChange;
		}

		BuildPlane.OnBuildHeightChange -= OnBuildHeightChange;
		BuildPlane.OnBuildHeightChange += OnBuildHeightChange;
		WaterPlane.WaterLevelChangeEvent -= OnWaterLevelChange;
		WaterPlane.WaterLevelChangeEvent += OnWaterLevelChange;
		BoardSessionManager.OnLocalClientModeChange -= LocalClientModeChanged;
		BoardSessionManager.OnLocalClientModeChange += LocalClientModeChanged;

		BoardWaterManager.OnChangeWaterState -= OnWaterStateChange;
		BoardWaterManager.OnChangeWaterState += OnWaterStateChange;
		
		CameraController.OnCutBoxChange -= OnCutBoxChange; 
		
		// Brings the GM events and the lock toggle in line with the current state, without firing
		// the toggle's callback.
		SetGMMode(LocalClient.IsInGmMode);
		_hidePlaneLock.SetIsOnWithoutNotify(CameraController.HidePlaneLocked);
	}


	public void LockHidePlane(bool value)
	{
		CameraController.HidePlaneLocked = value;
	}

	void LocalClientModeChanged(ClientMode obj)
	{
		var gmMode = obj == ClientMode.GameMaster;
		SetGMMode(gmMode);
	}

	/// <summary>
	/// Always fires the two events with opposite values, so true gives OnGMModeChange(true) and
	/// OnGMModeInvertedChange(false).
	/// </summary>
	void SetGMMode(bool value)
	{
		if (value)
		{
			OnGMModeChange?.Invoke(true);
			OnGMModeInvertedChange?.Invoke(false);
		}
		else
		{
			OnGMModeChange?.Invoke(false);
			OnGMModeInvertedChange?.Invoke(true);
		}
	}

	void OnDisable()
	{
		if (CameraController.HasInstance)
		{
			CameraController.Instance.OnGroundHeightChange -= OnGroundHeightChange;
			CameraController.Instance.OnHideHeightChange -= OnHideHeightChange;
		}
		BoardSessionManager.OnLocalClientModeChange -= LocalClientModeChanged;
		BuildPlane.OnBuildHeightChange -= OnBuildHeightChange;
		WaterPlane.WaterLevelChangeEvent -= OnWaterLevelChange;
		BoardWaterManager.OnChangeWaterState -= OnWaterStateChange;
	}

	void OnGroundHeightChange(float value)
	{
		_cameraPin.SetValue(value/_scaleValue);
	}

	void OnHideHeightChange(float value)
	{
		_hidePlanePin.SetValue(value / _scaleValue);
	}

	void OnBuildHeightChange(float value)
	{
		_buildPin.SetValue(value / _scaleValue);
	}

	void OnWaterLevelChange(float value)
	{
		_waterPlanePin.SetValue(value / _scaleValue);
	}
	
	/// <summary>
	/// An authoritative water state moves both the water plane and its pin to the new depth.
	/// </summary>
	private void OnWaterStateChange(WaterState newState)
	{
		Debug.Log("UI_FloorControllers.OnWaterStateChange");
		WaterPlane.ChangeWaterLevel(newState.WaterDepth);
		_waterPlanePin.SetValue(newState.WaterDepth / _scaleValue);
	}
	
	private void BoardBuilder_OnBuildModeToggle(bool value)
	{
		if (useBuildPin)
		{
			_buildPin.Enable(value);
		}
	}
	
	/// <summary>
	/// Only the DRAG stage moves the camera height; begin and end events are ignored.
	/// </summary>
	public void SetHeightPlane(UI_FloorPin.EventStage stage, float value)
	{
		if (stage == UI_FloorPin.EventStage.DRAG)
		{
			CameraController.SetHeight(value*_scaleValue);
		}
	}

	/// <summary>
	/// During a drag the water level changes only locally; on release the final height is sent to
	/// BoardWaterManager as a new WaterState.
	/// </summary>
	public void SetWaterPlane(UI_FloorPin.EventStage stage, float value)
	{
		var worldValue = value * _scaleValue;
		if (stage == UI_FloorPin.EventStage.DRAG)
		{
			WaterPlane.ChangeWaterLevel(worldValue);
		}
		else if (stage == UI_FloorPin.EventStage.END_DRAG)
		{
			Debug.Log("Water pin end drag");
			BoardWaterManager.Instance.SetWaterState(new WaterState(0, worldValue, 0));
		}
	}
	
	public void SetBuildPlane(UI_FloorPin.EventStage stage, float value)
	{
		if (stage == UI_FloorPin.EventStage.DRAG)
		{
			// When the build plane is locked to the camera the drag does nothing, and the pin
			// snaps back to the plane's current height.
			if (!BoardToolManager.BuildPlane.LockToCamera)
			{
				BoardToolManager.BuildPlane.SetHeight(value * _scaleValue);
			}
			else
			{
				OnBuildHeightChange(BoardToolManager.BuildPlane.Height);
			}
		}
	}
	
	public void SetCutPlane(UI_FloorPin.EventStage stage, float value)
	{
		if (stage == UI_FloorPin.EventStage.DRAG)
			CameraController.SetHidePlaneHeight(value*_scaleValue);
	}

	void Update()
	{
		SearchForMarkers();
	}

	/// <summary>
	/// Marker placement happens through the board tool, so this only switches to it.
	/// </summary>
	public void AddMarker()
	{
		SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<MarkerGMBlockPlacerBoardTool>(
			BoardToolManager.Type.Normal);
	}

	private void SearchForMarkers()
	{
		// Runs only when a board is loaded and a camera exists.
		if (BoardSessionManager.Board==null|| !CameraController.HasInstance)
			return;
		
		_markerIncrements.Clear();
		
		var cameraWorldPosition = CameraController.Position;
		// An 18 by 18 box centred on the camera and 10000 tall, so only horizontal distance
		// (within 9 units on x and z) decides which markers count.
		var extents = new Bounds(CameraController.Position,new Vector3(18,10000,18));
		
		// Only the first markerCount entries of the returned buffer are valid.
		var markers = MarkerManager.MarkerList.GetBufferUnsafe(out var markerCount);
		for (int i = 0; i < markerCount; ++i)
		{
			var marker = markers[i];
			if(!extents.Contains(marker.Position))
				continue;
			
			// Markers share a slot by rounded height; RoundToInt rounds halves to even, so y
			// values of 1.6 and 2.4 both land in slot 2.
			var index = Mathf.RoundToInt(marker.Position.y);
			if (!_markerIncrements.ContainsKey(index))
			{
				_markerIncrements.Add(index,marker);
			}
			else
			{
				var closestMarker = Vector2.SqrMagnitude(new Vector2(cameraWorldPosition.x,cameraWorldPosition.z) - new Vector2(_markerIncrements[index].Position.x,_markerIncrements[index].Position.z)) ;
				var newMarker = Vector2.SqrMagnitude(new Vector2(cameraWorldPosition.x, cameraWorldPosition.z) - new Vector2(marker.Position.x, marker.Position.z));
					
				// Keeps whichever marker is closer to the camera on the x-z plane; on a tie the
				// one seen first stays.
				if (Mathf.Abs(closestMarker)> Mathf.Abs(newMarker))
				{
					_markerIncrements[index] = marker;
				}
			}
		}
		
		//Return all marker items to the factory
		for (int i = 0; i < _itemParent.childCount; i++)
		{
			var marker = _itemParent.GetChild(i).GetComponent<UI_FloorMarkerItem>();
			if (marker != null)
			{
				marker.ForceReturnToFactory();
				i--;//relies on the factory moving the item out of the parent
			}
		}
		
		// One item is hired per kept height, in the order the heights were first seen.
		for (var i = 0; i < _markerIncrements.List.Count; i++)
		{
			var marker = _markerIncrements.List[i];
			var item = _markerFactory.HireItem();
			item.Setup(this,marker.Position, marker.Height);
			item.gameObject.SetActive(true);
		}
	}

	private void OnDestroy()
	{
		BoardBuilder.OnBuildModeToggle -= BoardBuilder_OnBuildModeToggle;
	}
}
