/*
 * Keeps a grid cell's objects in a singly linked list of nodes, along with links to the four
 * neighbouring cells. AddObj appends an object to the end of the list and RemoveObj unlinks it.
 * Both match objects by id, not by reference, so the list holds at most one node per id. The
 * constructor runs Reset before it stores the grid.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ExtentsCellNode
{
    public ExtentsCellNode next;

    // this needs to be a GameObj - for collision and for templates
    public GameObj gameObj;
}

public class ExtentsCell
{
    // grid it belongs to
    public ExtentsGrid grid;

    // up down left right pointers
    public ExtentsCell cellUp;
    public ExtentsCell cellDown;
    public ExtentsCell cellLeft;
    public ExtentsCell cellRight;

    // Cell index is in cell size, not world size
    public int cellX;
    public int cellY;

    // linked list of gameobjs
    public ExtentsCellNode startNode;

    public ExtentsCell(ExtentsGrid newGrid, int newX, int newY)
    {
        cellX = newX;
        cellY = newY;
        // Reset sets grid to null, so the grid has to be assigned after this call; if the two
        // lines were swapped, every new cell would end up with no grid.
        Reset();
        grid = newGrid;
    }

    public void Reset()
    {
        grid = null;
        startNode = null;
        cellUp = null;
        cellDown = null;
        cellLeft = null;
        cellRight = null;
    }

    /// <summary>
    /// Returns true when the object is appended. Returns false if a node with the same id is
    /// already in the list, and in that case the list is left unchanged.
    /// </summary>
    public bool AddObj(GameObj newGameObj)
    {
        if (startNode == null)
        {
            startNode = new ExtentsCellNode();
            startNode.gameObj = newGameObj;
            startNode.next = null;
            return true;
        }

        ExtentsCellNode prevNode = startNode;
        // The loop stops on the last node without checking it, so the id check that follows covers
        // the tail. A one-node list is checked only by that later check.
        for (; prevNode.next != null; prevNode = prevNode.next)
        {
            if (prevNode.gameObj.id == newGameObj.id)
                return false; // obj already exists
        }

        if (prevNode.gameObj.id == newGameObj.id)
            return false; // obj already exists

        ExtentsCellNode newObjNode = new ExtentsCellNode();
        newObjNode.gameObj = newGameObj;
        prevNode.next = newObjNode;
        newObjNode.next = null;
        return true;
    }

    /// <summary>
    /// Unlinks only the first node whose id matches. Returns false when the list is empty or
    /// nothing matches.
    /// </summary>
    public bool RemoveObj(GameObj checkGameObj)
    {
        ExtentsCellNode prevNode = startNode;
        ExtentsCellNode checkNode = startNode;

        while (checkNode != null)
        {
            if (checkNode.gameObj.id == checkGameObj.id)
            {
                // Removing the head just moves startNode forward. Removing any other node joins
                // its predecessor to its successor.
                if (checkNode == startNode)
                {
                    startNode = startNode.next;
                    return true;
                }
                else
                {
                    prevNode.next = checkNode.next;
                    return true;
                }
            }

            prevNode = checkNode;
            checkNode = checkNode.next;
        }

        return false;
    }
}
