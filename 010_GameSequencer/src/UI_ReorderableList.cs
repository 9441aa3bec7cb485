/*
 * Lays out its children in a horizontal row, one slot every distance units, and eases each child
 * toward its slot every frame. While a drag is active, slots at or right of the pointer shift half
 * a slot to open a gap, and the first such slot becomes the drop index. EndDragAtIndex ends the
 * drag and returns that index, and OnDragEnd fires on the next Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_ReorderableList : MonoBehaviour
{
	
	[SerializeField] private float distance = 50.0f;
	public UnityEvent OnDragEnd;
	
	private bool _announceDragEnd;
	
	private bool _isDraggin;
	private int _lastIndexRoom;
	
	private Vector2 _tempMousePos;

	private void Start()
	{
	}

	public void RegisterDrop(UI_ReorderableListItem item)
	{
	
	}
	
	public void StartDrag()
	{
		_isDraggin = true;
	}

	public int EndDragAtIndex()
	{
		_isDraggin = false;
		var localPosition = transform.localPosition;
		localPosition.x -= distance * 0.5f;
		_announceDragEnd = true;
		return _lastIndexRoom;
	}

	private void Update()
	{
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), Input.mousePosition, GUIManager.GetCanvas().worldCamera,out var position))
		{

			var indexPicked = false;
			for (int i = 0; i < transform.childCount; i++)
			{
				var c = transform.GetChild(i).GetComponent<RectTransform>();
				
				var targetPosition = c.localPosition;
				
				// With distance 50, child 0 sits at x 50 and child 1 at x 100, leaving one empty
				// slot at the start.
				targetPosition.x = (i + 1) * distance;
				targetPosition.y = 0;

				if (_isDraggin)
				{
				   
					if (position.x < targetPosition.x + c.rect.center.x)
					{
						targetPosition.x += distance * 0.5f;
							
						if (!indexPicked)
						{
							indexPicked = true;
							_lastIndexRoom = i;
						}
					}
				}

				transform.GetChild(i).localPosition = Vector3.Lerp(transform.GetChild(i).localPosition, targetPosition, Time.deltaTime * 8.0f);
			}
			//drop at the end of the list
			if (!indexPicked)
			{
				indexPicked = true;
				_lastIndexRoom = transform.childCount;
			}
		}

		// Width covers the children plus two slots, or three during a drag to make room for the
		// gap; height is fixed at 115.
		transform.GetComponent<RectTransform>().sizeDelta = new Vector2((transform.childCount + (_isDraggin ? 3 : 2)) * distance, 115);
		
		// Firing here instead of in EndDragAtIndex lets the caller set the item's sibling index
		// first, so listeners see the new order.
		if (_announceDragEnd)
		{
			_announceDragEnd = false;
			OnDragEnd?.Invoke();
		}
	}
}
