/*
 * Holds one keyframe of an animation channel as a node in a doubly linked list, with the channel
 * tracking its first node through NodeHead. Each node carries a frame number, the joint pose in
 * NodeInfo and four zero-scaled tangent poses for bezier interpolation. InsertNode and AddNodeEnd
 * splice a new node before or after an existing one and give it that node's channel. Delete
 * unlinks a node and moves NodeHead on when the head is removed.
 */
using System.Linq;

using Microsoft.Xna.Framework;

/// <summary>
/// AnimNodes join to make a channel.  
/// </summary>
public class AnimChannelNode
{
    private static int debugIdSeed;
    public int debugId;   //For debuging connection life cycles

    public bool tangentsUpdatted;    //For optimization don't need this every frame

    //Previous and next nodes in this channel
    protected AnimChannelNode next;
    protected AnimChannelNode prev;
    protected AnimChannel parent;

    //The joint this node refers to
    protected JointSpaceInfo nodeInfo;

    //The tangent at this node for bezier interpolation
    public JointSpaceInfo tangentInX;
    public JointSpaceInfo tangentInY;
    public JointSpaceInfo tangentOutX;
    public JointSpaceInfo tangentOutY;

    //the frame number of this node
    protected float frameNum;


    #region Get Set
    public AnimChannelNode Next
    {
        get { return next; }
        set { next = value; }
    }
    public AnimChannelNode Prev
    {
        get { return prev; }
        set { prev = value; }
    }
    public AnimChannel Parent
    {
        get { return parent; }
        set { parent = value; }
    }
    public JointSpaceInfo NodeInfo
    {
        get { return nodeInfo; }
        set { nodeInfo = value; }
    }


    public float FrameNum
    {
        get { return frameNum; }
        set { frameNum = value; }
    }
    #endregion

    /// <summary>
    /// Puts newNode directly before this node and gives it this node's channel; parent must be set,
    /// since its NodeHead is read first. When this node is the head, newNode becomes the new
    /// NodeHead.
    /// </summary>
    public void InsertNode(AnimChannelNode newNode)
    {
        if (parent.NodeHead == this)
        {
            parent.NodeHead = newNode;
            Prev = newNode;
            newNode.Next = this;
            newNode.Parent = Parent;
        }
        else
        {
            if (prev != null)
            {
                prev.Next = newNode;
            }

            newNode.Prev = Prev;
            newNode.Next = this;
            Prev = newNode;
            newNode.Parent = Parent;
        }
    }


    /// <summary>
    /// Only this node and newNode are relinked, so a node previously held in Next is not joined
    /// after newNode.
    /// </summary>
    public void AddNodeEnd(AnimChannelNode newNode)
    {
        Next = newNode;
        newNode.Prev = this;
        newNode.Parent = Parent;
    }

    //Unlink from prev and next. 
    public void Delete()
    {
        //Link previous to next
        if ( parent != null && parent.NodeHead == this)
        {
            // Removing the head hands NodeHead to the next node, which is null for a one-node
            // channel.
            parent.NodeHead = next;
        }
        else if (prev != null)
        {
            prev.next = next;
        }
        if (next != null)
        {
            next.prev = prev;
        }
        prev = null;
        next = null;
        parent = null;
    }

    public void Copy(ref AnimChannelNode destNode)
    {
        destNode.NodeInfo = NodeInfo;
    }

    public AnimChannelNode(float newFrameNum)
    {
        frameNum = newFrameNum;

        nodeInfo = new JointSpaceInfo((Joint)null);

        tangentInX = new JointSpaceInfo((Joint)null);
        tangentInX.scale = Vector2.Zero;

        tangentInY = new JointSpaceInfo((Joint)null);
        tangentInY.scale = Vector2.Zero;

        tangentOutX = new JointSpaceInfo((Joint)null);
        tangentOutX.scale = Vector2.Zero;

        tangentOutY = new JointSpaceInfo((Joint)null);
        tangentOutY.scale = Vector2.Zero;

        // Each node takes the current value of the shared seed, which then advances, so the first
        // three nodes get ids 0, 1 and 2.
        debugId = debugIdSeed;
        debugIdSeed++;
    }
}
