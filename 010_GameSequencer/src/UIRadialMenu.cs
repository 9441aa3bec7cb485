/*
 * Spreads the children of a content transform evenly around a circle and highlights the item that
 * points closest to the mouse. Start places the children once and collects their UIRadialMenuItem
 * components. Each Update then turns a fill wedge one segment wide toward the mouse, calls Select
 * on the nearest item and calls Deselect on the others.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRadialMenu : MonoBehaviour
{
    [SerializeField] private Image _background;
    [SerializeField] private Image _fill;
    [SerializeField] private Transform _content;
    [SerializeField] private int _segments = 6;
    [SerializeField] private float _contentDistanceFromCenter = 160;
    private List<UIRadialMenuItem> _items = new List<UIRadialMenuItem>();

    private RectTransform rTransform;
    private Matrix4x4 _mat = new Matrix4x4();

    private void Awake() 
    {
        rTransform = GetComponent<RectTransform>();
        // Radial fill starts at 12 o'clock, which is the same reference the angle in Update is
        // measured from.
        _fill.fillOrigin = (int)(Image.Origin360.Top);
    }
    private void Start()
    {
        UpdateIconPositions();
    }

    private void Update() 
    {
        Vector2 mouseDir = (new Vector3(MouseManager.Position.x, MouseManager.Position.y) - rTransform.position).normalized;
        Debug.DrawRay(rTransform.position, mouseDir * 300, Color.red);

        _fill.fillAmount = 1f / _segments;
        // Vector2.Angle is unsigned, so the sign comes from the mouse's side: left of centre gives
        // a positive, counter-clockwise rotation and right of centre gives a negative one.
        float angle = Vector2.Dot(Vector2.right, mouseDir) < 0 ? Vector2.Angle(Vector2.up, mouseDir) :
            -Vector2.Angle(Vector2.up, mouseDir);
        // The half-segment offset, 30° with six segments, centres the wedge on the mouse direction
        // rather than starting it there.
        _fill.transform.rotation = Quaternion.Euler(0, 0, angle + 180f / _segments);

        UIRadialMenuItem closestItem = null;
        float closestAngle = -1;
        for (int i = 0; i < _items.Count; ++i)
        {
            float itemDirDot = Vector2.Dot(mouseDir, (Vector2)(_items[i].transform.position - transform.position).normalized);
            if (itemDirDot > closestAngle)
            {
                closestAngle = itemDirDot;
                closestItem = _items[i];
            }
        }

        for (int i = 0; i < _items.Count; ++i)
        {
            if (_items[i] == closestItem) _items[i].Select(); else _items[i].Deselect();
        }
    }

    private void UpdateIconPositions()
    {
        _items.Clear();

        _segments = _content.childCount;
        float currAngle = 0;
        float segSize = 360f / _segments;
        for (int i = 0; i < _content.childCount; ++i)
        {
            // Child i sits at i*segSize counter-clockwise from the top. With four children at
            // distance 160 they land at (0,160), (-160,0), (0,-160) and (160,0).
            _mat.SetTRS(Vector3.zero, Quaternion.Euler(0, 0, currAngle), Vector3.one);
            _content.GetChild(i).localPosition = _mat.MultiplyPoint(new Vector3(0, _contentDistanceFromCenter, 0));
            currAngle += segSize;

            UIRadialMenuItem item = _content.GetChild(i).gameObject.GetComponent<UIRadialMenuItem>();
            if (item != null) _items.Add(item);
        }
    }
}
