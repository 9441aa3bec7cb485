/*
 * Lays its children out on a grid of square cells gridSize wide. Vertical mode fills rows left to
 * right and grows downward; horizontal mode fills columns top to bottom and grows to the right.
 * Both modes resize this RectTransform and its parent's to cover the cells used. A width or height
 * argument of 0 means the parent's current size, and a gridSize of 0 means the serialized
 * _gridSize.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class UI_GridList : MonoBehaviour
{
    [SerializeField] private int _gridSize = 64;
    [SerializeField] private int _minHeight = 150;
    [SerializeField] private int _topOffset;
    public enum Direction
    {
        HORIZONTAL,VERTICAL
    }
    [SerializeField] private Direction _dir = Direction.VERTICAL;
    [SerializeField] private RectTransform viewport;

    public void Arrange(float parentWidth = 0, float parentHeight = 0, int gridSize = 0)
    {
        if (_dir == Direction.VERTICAL)
        {
            ArrangeVerticalGrid(parentWidth,parentHeight,gridSize);
        }
        else
        {
            ArrangeHorizontalGrid(parentWidth,parentHeight,gridSize);
        }
    }
    
    void ArrangeVerticalGrid(float parentWidth = 0, float parentHeight = 0, int gridSize = 0)
    {

        if (gridSize == 0)
        {
            gridSize = _gridSize;
        }
        
        RectTransform rect = GetComponent<RectTransform>();
        RectTransform viewPort = transform.parent.GetComponent<RectTransform>();
        Vector2 viewSize = new Vector2(parentWidth != 0 ? parentWidth : viewPort.GetWidth(), parentHeight != 0 ? parentHeight : viewPort.GetHeight());
        rect.SetWidth(viewSize.x);
        int cnt = rect.childCount;
        // Cells per row, at least 1 so a view narrower than one cell still gets a column and the
        // divisions below never divide by zero; width 200 with gridSize 64 gives 3.
        int rowCount = Mathf.FloorToInt(viewSize.x / gridSize);
        rowCount = rowCount == 0 ? 1 : rowCount;
        // With 3 per row, 7 children give 7/3 floored plus 1 = 3 rows and a height of 192; 6
        // children also give 3 rows, and 0 children give 1.
        int vertRowCount = Mathf.FloorToInt(cnt / (float) rowCount) + 1;
        rect.SetHeight(vertRowCount * gridSize);
        viewPort.SetHeight(vertRowCount * gridSize);
        for (int i = 0; i < cnt; i++)
        {
            var row = i == 0 ? 0 : Mathf.FloorToInt(i/ (float) rowCount);
            // Child 4 with 3 per row lands in column 1, row 1, at position (64, -64).
            rect.GetChild(i).GetComponent<RectTransform>().anchoredPosition = new Vector2(gridSize * (i % rowCount), -gridSize*row);
        }
    }
    
    void ArrangeHorizontalGrid(float parentWidth = 0, float parentHeight = 0, int gridSize = 0)
    {

        if (gridSize == 0)
        {
            gridSize = _gridSize;
        }

        RectTransform rect = GetComponent<RectTransform>();
        RectTransform viewPort = transform.parent.GetComponent<RectTransform>();
        Vector2 viewSize = new Vector2(parentWidth != 0 ? parentWidth : viewPort.GetWidth(), parentHeight != 0 ? parentHeight : viewPort.GetHeight());
        rect.SetWidth(viewSize.x);
        rect.SetHeight(viewSize.y);
        int cnt = rect.childCount;
        // With no children the container keeps the parent's size set just above.
        if (cnt == 0)
        {
            return;
        }
        int columnCount = Mathf.FloorToInt(viewSize.y / gridSize);
        columnCount = columnCount == 0 ? 1 : columnCount;
        int vertRowCount = Mathf.FloorToInt(cnt / (float) columnCount) + 1;
        rect.SetWidth(vertRowCount * gridSize);
        rect.SetHeight(columnCount * gridSize);
        viewPort.SetWidth(vertRowCount * gridSize);
        viewPort.SetHeight(columnCount * gridSize);
        for (int i = 0; i < cnt; i++)
        {
            var column = i == 0 ? 0 : Mathf.FloorToInt(i/ (float) columnCount);
            // The index divided by columnCount moves the child right, and the remainder moves it
            // down.
            rect.GetChild(i).GetComponent<RectTransform>().anchoredPosition = new Vector2(gridSize * (column), -gridSize*(i % columnCount));
        }
    }
}
