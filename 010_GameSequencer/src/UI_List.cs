/*
 * Stacks its active children in one column or one row with pixelGap between them. It then resizes
 * its parent, or resizeParent when set, to the stacked length, never below _minHeight.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class UI_List : UIMonoBehaviour
{
    public enum Direction
    {
        HORIZONTAL,VERTICAL
    }

    [SerializeField] private int pixelGap = 4;
    [SerializeField] private int _minHeight = 150;
    [SerializeField] private Direction _dir = Direction.VERTICAL;
    [SerializeField] private int _topOffset;
    [SerializeField] private Transform resizeParent;
    public float GetWidth => Rect.sizeDelta.x;

    public void Arrange()
    {
        if (_dir == Direction.VERTICAL)
        {
            ArrangeVertical();
        }
        else
        {
            ArrangeHorizontal();
        }
    }

    void ArrangeVertical()
    {
        float offset = _topOffset;
        float totalPixelHeight = 0;
        for(int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                // Steps past the sibling at i-1, active or not, by its height plus the gap; the
                // first child sits at _topOffset.
                if (i != 0)
                {
                    offset -= transform.GetChild(i - 1).GetComponent<RectTransform>().GetHeight();  
                    offset -= pixelGap;     
                }

                child.localPosition = new Vector3(0,offset,0);
                // With heights 30 and 50, gap 4 and offset 0, the children sit at 0 and -34, the
                // total is 88, and the default _minHeight raises the parent to 150.
                totalPixelHeight += child.GetComponent<RectTransform>().GetHeight() + pixelGap;
            }
        }

        // _topOffset is taken off the total, so an offset of 8 turns 88 into 80.
        totalPixelHeight -= _topOffset;
        if (resizeParent == null)
        {
            transform.parent.GetComponent<RectTransform>().SetHeight(Mathf.Max(totalPixelHeight, _minHeight));
        }
        else
        {
            resizeParent.GetComponent<RectTransform>().SetHeight(Mathf.Max(totalPixelHeight, _minHeight));
        }
    }

    void ArrangeHorizontal()
    {
        float offset = 0;
        float totalPixelHeight = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                if (i != 0)
                {
                    offset -= transform.GetChild(i - 1).GetComponent<RectTransform>().GetWidth();  
                    offset -= pixelGap;     
                }

                // The offset grows negative, so negating it places the children rightward along x.
                child.localPosition = new Vector3(-offset,0,0);
                totalPixelHeight += child.GetComponent<RectTransform>().GetWidth() + pixelGap;
            }
        }

        totalPixelHeight -= _topOffset;
        if (resizeParent == null)
        {
            // Horizontal mode reuses the same fields: the summed widths, still reduced by
            // _topOffset, are clamped by _minHeight and applied as a width.
            transform.parent.GetComponent<RectTransform>().SetWidth(Mathf.Max(totalPixelHeight, _minHeight));
        }
        else
        {
            resizeParent.GetComponent<RectTransform>().SetWidth(Mathf.Max(totalPixelHeight, _minHeight));
        }
    }
}
