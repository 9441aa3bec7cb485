/*
 * A singleton on a Canvas that pools TextBubble objects and keeps active bubbles from overlapping
 * each other or registered renderers. Bubbles add and remove themselves through AddBubbleToManager
 * and RemoveBubbleFromManager, and other code registers renderers to avoid.
 * FindLegalPositionForBubble clamps a bubble onto the screen, gathers rects for the other bubbles
 * and visible renderers, then nudges it away from whatever it overlaps. Awake must run before
 * Hire, since it creates the pool and reads the canvas camera.
 */
using System;
using System.Collections.Generic;
using Bounce.TaleSpire.AssetManagement;
using Lansarex.TaleSpire.Runtime;
using DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class TextBubbleManager : SingletonBehaviour<TextBubbleManager>
{
    [SerializeField] private TextBubble _bubblePrefab;
    [SerializeField] private Camera _camera;

    private SpawnFactory<TextBubble> _availableBubbles;

    private List<TextBubble> _bubblesInUse = new List<TextBubble>();

    private List<Renderer> _renderersToAvoid = new List<Renderer>();

    /// <summary>
    /// Static shortcut to the canvas camera, used by bubbles and tails for screen-to-canvas
    /// conversion.
    /// </summary>
    public static Camera camera => Instance._camera;

    public TextBubble Hire()
    {
        var bubble = _availableBubbles.HireItem();
        // Parented without keeping world position and zeroed, so the bubble starts at the canvas
        // origin until Setup moves it.
        bubble.transform.SetParent(transform, false);
        bubble.transform.localPosition = new Vector3(0,0,0);
        return bubble;
    }

    public void RegisterRendererToAvoid(Renderer renderer)
    {
        if (renderer == null)
        {
            return;
        }

        // Null and duplicates are ignored, so each renderer is listed at most once.
        if (!_renderersToAvoid.Contains(renderer))
        {
            _renderersToAvoid.Add(renderer);
        }
    }

    public void UnregisterRendererToAvoid(Renderer renderer)
    {
        if (renderer == null)
        {
            return;
        }

        if (_renderersToAvoid.Contains(renderer))
        {
            _renderersToAvoid.Remove(renderer);
        }
    }

    public void AddBubbleToManager(TextBubble bubble)
    {
        if (_bubblesInUse.Contains(bubble)) return;

        _bubblesInUse.Add(bubble);
    }

    public void RemoveBubbleFromManager(TextBubble bubble)
    {
        if (!_bubblesInUse.Contains(bubble)) return;
        _bubblesInUse.Remove(bubble);
    }

    public void FindLegalPositionForBubble(TextBubble bubble)
    {
        // toResolve holds rects the bubble currently overlaps; _collisionRects holds every
        // obstacle, gathered once and not refreshed while the bubble moves.
        Stack<Rect> toResolve = new Stack<Rect>();
        List<Rect> _collisionRects = new List<Rect>();

        var failCheck = 0;

        MoveBubbleInsideFrame(bubble);
        for (int bubbleids = 0; bubbleids < _bubblesInUse.Count; bubbleids++)
        {
            TextBubble arrayBubble = _bubblesInUse[bubbleids];
            if (arrayBubble == bubble) continue;

            Rect toAdd = new Rect(arrayBubble.GetComponent<RectTransform>().rect);
            // Obstacle and bubble rects are both trimmed by 35 by 17 before testing, so bubbles
            // that only just touch still count as clear.
            toAdd.width -= 35;
            toAdd.height -= 17;

            // RectTransform.rect is in local space; re-centring on anchoredPosition puts it in the
            // canvas space the moving bubble uses.
            toAdd.center = arrayBubble.GetComponent<RectTransform>().anchoredPosition;

            _collisionRects.Add(toAdd);
        }

        for (int j = 0; j < _renderersToAvoid.Count; j++)
        {
            Renderer renderer = _renderersToAvoid[j];

            var camera = CameraController.GetCamera();

            var positionView = camera.WorldToViewportPoint(renderer.transform.position);

            // Renderers whose pivot lies outside the camera's viewport are skipped; only the x and
            // y of the viewport point are tested.
            if (!new Rect(0, 0, 1, 1).Contains(positionView)) continue;

            _collisionRects.Add(RendererToScreenSpaceRect(renderer));
            BRDebug.LogRect(RendererToScreenSpaceRect(renderer), Color.yellow, transform.localToWorldMatrix, 2f);
        }

        for (int k = 0; k < _collisionRects.Count; k++)
        {
            Rect rect = _collisionRects[k];

            Rect myRect = new Rect(bubble.GetComponent<RectTransform>().rect);
            myRect.width -= 35;
            myRect.height -= 17;

                myRect.center = bubble.GetComponent<RectTransform>().anchoredPosition;

                BRDebug.LogRect(myRect, Color.red, transform.localToWorldMatrix, 2f);
                BRDebug.LogRect(rect, Color.blue, transform.localToWorldMatrix, 2f);

            if (myRect.Overlaps(rect))
                {
                    toResolve.Push(rect);
                }
        }

        // Each pass sums unit vectors from every overlapping rect's centre toward the bubble,
        // moves it 10 units along the normalised sum, clamps it onscreen and retests. One obstacle
        // centred directly left pushes it 10 units right per pass. If the pushes cancel, the sum
        // is zero and the bubble stays put; after 50 passes it is left wherever it is, possibly
        // still overlapping.
        while (toResolve.Count > 0 && failCheck < 50)
        {
            failCheck++;
            Vector2 vectorToMoveBy = Vector2.zero;

            while (toResolve.Count > 0)
            {
                vectorToMoveBy += (bubble.GetComponent<RectTransform>().anchoredPosition - toResolve.Pop().center).normalized;
            }

            bubble.GetComponent<RectTransform>().anchoredPosition += (vectorToMoveBy.normalized * 10);

            MoveBubbleInsideFrame(bubble);

            foreach (Rect rect in _collisionRects)
            {

                Rect myRect = new Rect(bubble.GetComponent<RectTransform>().rect);
                myRect.width -= 35;
                myRect.height -= 17;

                    myRect.center = bubble.GetComponent<RectTransform>().anchoredPosition;

                    BRDebug.LogRect(myRect, Color.red, transform.localToWorldMatrix, 2f);
                    BRDebug.LogRect(rect, Color.blue, transform.localToWorldMatrix, 2f);

                if (myRect.Overlaps(rect))
                    {
                        toResolve.Push(rect);
                    }
            }
        }
    }

    /// <summary>
    /// Treats anchoredPosition as the bubble's centre on a canvas whose origin is the screen centre
    /// and shifts it inside plus or minus half the screen size. Right and top run after left and
    /// bottom, so a bubble larger than the screen ends aligned to the right and top edges.
    /// </summary>
    private void MoveBubbleInsideFrame(TextBubble bubble)
    {
        var component = bubble.GetComponent<RectTransform>();
        Rect rect = new Rect(component.anchoredPosition.x - component.GetWidth() * .5f, component.anchoredPosition.y - component.GetHeight() * .5f, component.GetWidth(),
            component.GetHeight());

        var position = component.anchoredPosition;
        if (rect.xMin < -Screen.width * 0.5f)
        {
            position.x = -Screen.width * 0.5f + rect.width * 0.5f;
        }

        if (rect.yMin < -Screen.height * 0.5f)
        {
            position.y = -Screen.height * 0.5f + rect.height * 0.5f;
        }

        if (rect.xMax > Screen.width * 0.5f)
        {
            position.x = Screen.width * 0.5f - rect.width * 0.5f;
        }

        if (rect.yMax > Screen.height * 0.5f)
        {
            position.y = Screen.height * 0.5f - rect.height * 0.5f;
        }

        component.anchoredPosition = position;
    }

    private void Awake()
    {
        // Any serialized camera is replaced by the canvas's world camera.
        _camera = GetComponent<Canvas>().worldCamera;
        _availableBubbles = new SpawnFactory<TextBubble>(_bubblePrefab);
    }

    private void Start()
    {
    }

    /// <summary>
    /// Projects all eight corners of the renderer's world bounds with the main camera, takes their
    /// min and max, and shifts by half the screen into the centre-origin space bubbles use. On a
    /// 1920 by 1080 screen, corners spanning pixels (900,500) to (1000,600) give a 100 by 100 rect
    /// at (-60,-40).
    /// </summary>
    public Rect RendererToScreenSpaceRect(Renderer renderer)
    {
        // create the bounds
        Vector3 center = renderer.bounds.center;
        Vector3 extent = renderer.bounds.extents;

        // find screen space positions of all the corners
        Vector2[] points = new Vector2[]
        {
            // Bottom faces
            Camera.main.WorldToScreenPoint(new Vector3(center.x - extent.x, center.y - extent.y, center.z - extent.z)),
            Camera.main.WorldToScreenPoint(new Vector3(center.x + extent.x, center.y - extent.y, center.z - extent.z)),
            Camera.main.WorldToScreenPoint(new Vector3(center.x - extent.x, center.y - extent.y, center.z + extent.z)),
            Camera.main.WorldToScreenPoint(new Vector3(center.x + extent.x, center.y - extent.y, center.z + extent.z)),
            
            // Top faces
            Camera.main.WorldToScreenPoint(new Vector3(center.x - extent.x, center.y + extent.y, center.z - extent.z)),
            Camera.main.WorldToScreenPoint(new Vector3(center.x + extent.x, center.y + extent.y, center.z - extent.z)),
            Camera.main.WorldToScreenPoint(new Vector3(center.x - extent.x, center.y + extent.y, center.z + extent.z)),
            Camera.main.WorldToScreenPoint(new Vector3(center.x + extent.x, center.y + extent.y, center.z + extent.z)),
        };

        Vector2 min = points[0];
        Vector2 max = points[0];
        foreach (var v in points)
        {
            min = Vector2.Min(min, v);
            max = Vector2.Max(max, v);
        }

        return new Rect(min.x -(Screen.width * 0.5f), min.y - (Screen.height * 0.5f), max.x - min.x, max.y - min.y);
    }
}
