using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


public class ExtentsGrid
{
    // size in world pos
    public float cellWidth;
    public float cellHeight;

    // size in number of cells index
    public int cellSizeX;
    public int cellSizeY;
    public int cellTotalCount;

    // origin (0, 0) pos in world pos, in 2d
    public Vector2 originPos;

    // origin cell is whatever the previous center used to be
    public ExtentsCell originCell;

    // cell count will start at zero, but there will be very few cells in reality

    public ExtentsGrid(float newCellWidth, float newCellHeight)
    {
        cellWidth = newCellWidth;
        cellHeight = newCellHeight;
        Reset();
    }

    void Reset()
    {
        originPos = Vector2.Zero;
        originCell = new ExtentsCell(this, 0, 0);
        cellSizeX = 0;
        cellSizeY = 0;
        cellTotalCount = 0;
    }

    /// <summary>
    /// Coordinates are floored to int and the cell size truncated, so a cellWidth of 99.5 divides by
    /// 99. A size below 1 becomes 0 and throws on division.
    /// </summary>
    public void FindCellPos(Vector2 checkPos, ref int cellX, ref int cellY)
    {
        // negative positions need special care because they will "round" towards 0 as integers
        // they also need to account for the back/topleft sides of the grid being filled by negative
        // planes - instead of extending to infinity like the positive planes.

        int xPos = (int)System.Math.Floor(checkPos.X - originPos.X);
        int yPos = (int)System.Math.Floor(checkPos.Y - originPos.Y);

        cellX = xPos / (int)cellWidth;
        cellY = yPos / (int)cellHeight;

        // Integer division rounds toward zero, so negative offsets that do not divide exactly are
        // shifted down one cell. For example, x = -30 with width 100 gives -30/100 = 0, then -1;
        // x = -100 stays -1. For x = 250 the cell is 2.
        cellX = xPos < 0 && xPos % (int)cellWidth != 0 ? cellX -= 1 : cellX;
        cellY = yPos < 0 && yPos % (int)cellHeight != 0 ? cellY -= 1 : cellY;
    }

    // the center of the cellGrid is kept at the center of the visible area, so this function simply checks how
    // far away a cell is and adds rows or columns until it is within the expected bound
    public ExtentsCell BridgeCellPath(int cellX, int cellY)
    {
        int newCellCount = 0;

        // origin always is located at 0, 0 but it is moveable to any cell
        ExtentsCell prevCell = originCell;
        ExtentsCell traverseCell = originCell;
        int xIndex = originCell.cellX;
        int yIndex = originCell.cellY;

        while (xIndex != cellX)
        {
            if (xIndex > cellX)
            {
                xIndex--;
                traverseCell = traverseCell.cellLeft;
            }
            else
            {
                xIndex++;
                traverseCell = traverseCell.cellRight;
            }

            // A new cell is linked only to the cell it was reached from. Cells in other rows are
            // not joined sideways here.
            if (traverseCell == null)
            {
                traverseCell = new ExtentsCell(this, xIndex, yIndex);
                newCellCount++;
                cellSizeX++;

                if (prevCell.cellX < xIndex)
                {
                    prevCell.cellRight = traverseCell;
                    traverseCell.cellLeft = prevCell;
                }
                else
                {
                    prevCell.cellLeft = traverseCell;
                    traverseCell.cellRight = prevCell;
                }
            }

            prevCell = traverseCell;
        }

        while (yIndex != cellY)
        {
            if (yIndex > cellY)
            {
                yIndex--;
                traverseCell = traverseCell.cellDown;
            }
            else
            {
                yIndex++;
                traverseCell = traverseCell.cellUp;
            }

            if (traverseCell == null)
            {
                traverseCell = new ExtentsCell(this, xIndex, yIndex);
                newCellCount++;
                cellSizeY++;

                if (prevCell.cellY < yIndex)
                {
                    prevCell.cellUp = traverseCell;
                    traverseCell.cellDown = prevCell;
                }
                else
                {
                    prevCell.cellDown = traverseCell;
                    traverseCell.cellUp = prevCell;
                }

                // When a column grows, the new cell is stitched to the matching cells beside it,
                // but only if those neighbors already exist one row over.
                ExtentsCell setNeighbor = prevCell.cellLeft;
                if (setNeighbor != null)
                {
                    if (prevCell.cellY < yIndex)
                        setNeighbor = setNeighbor.cellUp;
                    else
                        setNeighbor = setNeighbor.cellDown;

                    if (setNeighbor != null)
                    {
                        setNeighbor.cellRight = traverseCell;
                        traverseCell.cellLeft = setNeighbor;
                    }
                }

                setNeighbor = prevCell.cellRight;
                if (setNeighbor != null)
                {
                    if (prevCell.cellY < yIndex)
                        setNeighbor = setNeighbor.cellUp;
                    else
                        setNeighbor = setNeighbor.cellDown;

                    if (setNeighbor != null)
                    {
                        setNeighbor.cellLeft = traverseCell;
                        traverseCell.cellRight = setNeighbor;
                    }
                }
            }

            prevCell = traverseCell;
        }

        // Counts only cells created by this call.
        cellTotalCount += newCellCount;
        return traverseCell;
    }

    /// <summary>
    /// Creates any missing cells on the path. The cell is returned even when the object was already
    /// in it.
    /// </summary>
    public ExtentsCell AddObj(GameObj newObj)
    {
        int cellX = 0;
        int cellY = 0;

        FindCellPos(newObj.Pos, ref cellX, ref cellY);

        ExtentsCell cell = BridgeCellPath(cellX, cellY);

        cell.AddObj(newObj);

        return cell;
    }

    /// <summary>
    /// The cell is located from the object's current Pos, so this must be called before Pos
    /// changes. Otherwise a different cell is searched and false is returned.
    /// </summary>
    public bool RemoveObj(GameObj gameObj)
    {
        int cellX = 0;
        int cellY = 0;

        FindCellPos(gameObj.Pos, ref cellX, ref cellY);

        ExtentsCell cell = BridgeCellPath(cellX, cellY);

        return cell.RemoveObj(gameObj);
    }

    // will ADD cells to the grid if they don't exist, to make sure the entire grid is constructed
    public void AddCell(Vector2 newPos)
    {
        int cellX = 0;
        int cellY = 0;

        FindCellPos(newPos, ref cellX, ref cellY);

        BridgeCellPath(cellX, cellY);
    }

    static Vector3 drawCellColor = new Vector3(1.0f, 1.0f, 0.0f);
    static float debugAdd = 10.0f;

    // debug draw only draws the cells that already exist, not hypothetical others
    // must be called after load is complete
    public static void DebugDrawCell(ExtentsGrid grid, ExtentsCell drawCell, DebugDraw ddraw, Vector3 drawColor)
    {
        Vector2 cellCenter = new Vector2(grid.originPos.X + (drawCell.cellX * grid.cellWidth) + 0.5f * grid.cellWidth,
                                        grid.originPos.Y + (drawCell.cellY * grid.cellHeight) + 0.5f * grid.cellHeight);

        if (drawCell.cellRight != null)
        {
            ddraw.DrawLine(new Vector2(cellCenter.X, cellCenter.Y + debugAdd), new Vector2(cellCenter.X + grid.cellWidth, cellCenter.Y + debugAdd), Vector3.UnitX);
        }

        if (drawCell.cellLeft != null)
        {
            ddraw.DrawLine(new Vector2(cellCenter.X, cellCenter.Y - debugAdd), new Vector2(cellCenter.X - grid.cellWidth, cellCenter.Y - debugAdd), Vector3.UnitY);
        }

        if (drawCell.cellUp != null)
        {
            ddraw.DrawLine(new Vector2(cellCenter.X + debugAdd, cellCenter.Y), new Vector2(cellCenter.X + debugAdd, cellCenter.Y + grid.cellHeight), Vector3.UnitZ);
        }

        if (drawCell.cellDown != null)
        {
            ddraw.DrawLine(new Vector2(cellCenter.X - debugAdd, cellCenter.Y), new Vector2(cellCenter.X - debugAdd, cellCenter.Y - grid.cellHeight), Vector3.One);
        }

        ddraw.DrawCircle(cellCenter, 0.5f * grid.cellWidth, drawColor);
    }

    void DebugDrawUpDown(DebugDraw ddraw, ExtentsCell startCell)
    {
        ExtentsCell checkCell = startCell.cellUp;
        while (checkCell != null)
        {
            DebugDrawCell(this, checkCell, ddraw, drawCellColor);
            checkCell = checkCell.cellUp;
        }

        checkCell = startCell.cellDown;
        while (checkCell != null)
        {
            DebugDrawCell(this, checkCell, ddraw, drawCellColor);
            checkCell = checkCell.cellDown;
        }
    }

    /// <summary>
    /// Draws only cells reachable from the origin's row and then up or down each column. The
    /// rectangle marks the world origin at size one cell.
    /// </summary>
    public void DebugDraw(DebugDraw ddraw)
    {
        ddraw.DrawRect(Vector2.Zero, cellWidth, cellHeight, 0.0f, Vector3.UnitY);

        DebugDrawCell(this, originCell, ddraw, drawCellColor);
        DebugDrawUpDown(ddraw, originCell);

        ExtentsCell checkCell = originCell.cellRight;
        while (checkCell != null)
        {
            DebugDrawCell(this, checkCell, ddraw, drawCellColor);
            DebugDrawUpDown(ddraw, checkCell);
            checkCell = checkCell.cellRight;
        }

        checkCell = originCell.cellLeft;
        while (checkCell != null)
        {
            DebugDrawCell(this, checkCell, ddraw, drawCellColor);
            DebugDrawUpDown(ddraw, checkCell);
            checkCell = checkCell.cellLeft;
        }

    }
}
