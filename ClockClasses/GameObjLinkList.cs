/// <summary>
/// Holds GameObjLinkNode entries in a doubly linked list with head and tail pointers. Nodes are
/// appended at the tail and unlinked in place, and their links are cleared on removal, so ManyList
/// can move a node between its live and dead lists.
/// </summary>
public class GameObjLinkList
{

    public GameObjLinkList()
    {
        head = null;
        tail = null;
    }

    /// <summary>
    /// Matches by GameObj id rather than by reference, skips nodes with no obj, and walks the whole
    /// list in the worst case.
    /// </summary>
    public bool ObjInList(GameObj checkObj)
    {
        if (checkObj == null)
            return false;

        GameObjLinkNode currentNode = head;

        while (currentNode != null)
        {
            if (currentNode.obj != null && currentNode.obj.id == checkObj.id)
                return true;

            currentNode = currentNode.next;
        }
        return false;
    }

    /// <summary>
    /// The node's num is stamped with the caller's running count, so each node created through
    /// ManyList gets a different number.
    /// </summary>
    public GameObjLinkNode AddNewObj(GameObj newObj, int currentMade)
    {
        GameObjLinkNode newNode = new GameObjLinkNode(newObj);
        newNode.num = currentMade;

        AddOldNode(newNode);
        return newNode;
    }

    /// <summary>
    /// Appends at the tail without clearing node.next, so the node must already be detached, as
    /// Remove leaves it.
    /// </summary>
    public GameObjLinkNode AddOldNode(GameObjLinkNode node)
    {
        if (head == null)
        {
            head = node;
            tail = node;
        }
        else
        {
            tail.next = node;
            node.prev = tail;
            tail = node;
        }

        return node;
    }

    /// <summary>
    /// Assumes the node belongs to this list, and returns true for any non-null node.
    /// </summary>
    public bool Remove(GameObjLinkNode node)
    {
        if (node != null)
        {
            if (head == node)
            {
                head = head.next;
                if (head != null)
                    head.prev = null;
                else
                    tail = null;
                node.prev = null;
                node.next = null;
            }
            else
            {
                if (node == tail)
                    tail = node.prev;

                if (node.next != null)
                    node.next.prev = node.prev;

                if (node.prev != null)
                    node.prev.next = node.next;

                node.prev = null;
                node.next = null;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Each node is detached in turn, so its links are cleared before it is reused or dropped.
    /// </summary>
    public void RemoveAll()
    {  // removes all nodes from the list
        while (head != null)
        {
            Remove(head);
        }
    }

    public GameObjLinkNode head = null;
    public GameObjLinkNode tail = null;
}
