/*
 * Keeps a tree of collision nodes under one group node, linked through StartChild for children and
 * Next for siblings. AddColl appends nodes at the top level, Copy clones another group's tree, and
 * Load rebuilds the top-level chain from a stream. Copied and loaded nodes are then rebound to the
 * scene joints whose ids they stored, so ParentScene and its joints must exist first. The hit-flag
 * and unbind helpers walk the tree, and the static CollNode.nodeIdNum counter is shared by all
 * groups.
 */
using Microsoft.Xna.Framework;

public class CollGroup : AnimNode
{
    /// <summary>
    /// With no first node yet, the value goes through the base Child setter; after that the
    /// startChild field is replaced directly.
    /// </summary>
    public CollNode CollStart { get { return (CollNode)StartChild; } 
        set {
            if (startChild == null)
            {
                Child = value;
            }
            else
            {
                startChild = value;
            }
        
        } }

    public CollGroup(string nodeName) : base(nodeName)
    {
        // Resets the static counter that AddColl uses in node names, for every group and not only
        // this one.
        CollNode.nodeIdNum = 0;
    }
    //Copy

    private void RecursiveCopyBuild(CollNode copyFrom, ref CollNode startCollNode, CollNode addTo, CollNode oldCollNode, bool parentStartChild)
    {
        // Copies copyFrom, then its later siblings, then its children. A new instance is made only
        // for ONE_JOINT and TWO_JOINT, and it takes copyFrom's data through GameCopy.
        CollNode newColl = null;
        switch (copyFrom.nodeType)
        {
            case AnimNode.NodeType.ONE_JOINT:
                newColl = new CollOneJoint(Vector2.Zero, string.Empty);
                break;
            case AnimNode.NodeType.TWO_JOINT:
                newColl = new CollTwoJoint(Vector2.Zero, string.Empty);
                break;
        }

        newColl.GameCopy(copyFrom);
        
        // -1 means no stored joint. The two-joint lookup needs both ids, so a node with only the
        // second id set is not rebound. A rebind is also skipped when a lookup finds nothing or
        // finds a node that is not a Joint.
        if (newColl.LoadedBindJointTwoId != -1 && newColl.LoadedBindJointId != -1)
        {
            AnimNode findNodeOne = null;
            ParentScene.FindJoint(newColl.LoadedBindJointId, ref findNodeOne);

            AnimNode findNodeTwo = null;
            ParentScene.FindJoint(newColl.LoadedBindJointTwoId, ref findNodeTwo);

            if (findNodeOne != null && findNodeOne is Joint && findNodeTwo != null && findNodeTwo is Joint)
            {
                newColl.Rebind((Joint)findNodeOne, (Joint)findNodeTwo, ParentScene);
            }
        }
        else if (newColl.LoadedBindJointId != -1)
        {
            AnimNode findNode = null;
            AnimNode.RecursiveFindNodeById(ParentScene, newColl.LoadedBindJointId, ref findNode);

            if (findNode != null && findNode is Joint)
            {
                newColl.Rebind((Joint)findNode, ParentScene);
            }
        }

        if (startCollNode == null)
        {
            startCollNode = newColl;
        }
        else if (addTo == null && parentStartChild == false)
        {
            // A top-level sibling has no parent copy, so it follows the copy before it.
            oldCollNode.SetNextDirect(newColl);
        }
        else
        {
            // Trace for A with sibling B and child C: A' becomes the root. B comes with addTo null
            // and parentStartChild false, giving A'.SetNextDirect(B'). C comes with oldCollNode A'
            // and parentStartChild true, so addTo becomes A' and A'.SetChildDirect(C') runs.
            if (parentStartChild == true && oldCollNode != null)
            {
                addTo = oldCollNode;
            }
            addTo.SetChildDirect(newColl);
        }

        // Siblings get this call's addTo, which may just have become the parent copy, so below the
        // top level they are also added with SetChildDirect.
        if (copyFrom.Next != null)
        {
            oldCollNode = newColl;
            RecursiveCopyBuild((CollNode)copyFrom.Next, ref startCollNode, addTo, oldCollNode, false);
        }

        if (copyFrom.StartChild != null)
        {
            oldCollNode = newColl;
            RecursiveCopyBuild((CollNode)copyFrom.StartChild, ref startCollNode, addTo, oldCollNode, true);
        }

    }

    public void Copy(CollGroup source)
    {
        if (source.CollStart != null)
        {

            CollNode newCollStart = null;

            RecursiveCopyBuild(source.CollStart, ref newCollStart, null, null, true);

            // The field is set directly, replacing any existing tree without going through the
            // CollStart setter.
            startChild = newCollStart;
        }
    }


    public CollNode AddColl(Vector2 startPos)
    {
        // New nodes are always CollTwoJoint and join the top-level chain, never a child list.
        CollNode newNode = new CollTwoJoint(startPos, "Coll" + CollNode.nodeIdNum.ToString());

        if (CollStart == null)
        {
            CollStart = newNode;
            return newNode;
        }

        AnimNode curNode = null;

        // Finds the last node along Next from CollStart; if that is null, CollStart itself takes
        // the new node.
        curNode = AnimNode.RecursiveFindNextEnd(CollStart);

        if (curNode != null)
        {
            curNode.SetNextDirect(newNode);
        }
        else
        {
            CollStart.SetNextDirect(newNode);
        }

        return newNode;
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        if (CollStart != null)
        {
            AnimNode.RecurseDebugDraw(CollStart, ddraw);

            // Rings the first node with a radius of scale X plus debugRad plus 2; scale X 4 with
            // debugRad 2 gives 8.
            ddraw.DrawCircle(CollStart.Pos, CollStart.Scale.X + Joint.debugRad + 2, CollNode.collNodeColor);
        }
    }

    public override void DebugDrawLevEditor(DebugDraw ddraw)
    {
        if (CollStart != null)
        {
            AnimNode.RecurseDebugDrawLevEditor(CollStart, ddraw);
        }
    }

    public override void DebugDrawGame(DebugDraw ddraw)
    {
        if (CollStart != null)
        {
            AnimNode.RecurseDebugDrawGame(CollStart, ddraw);
        }
    }

    private void DeleteUnbindCallback(AnimNode node)
    {
        CollNode cn = (CollNode)node;
        if (cn != null)
        {
            // Drops the binding when either bound joint is flagged Deleted, so the node stops
            // following a removed joint.
            if ((cn.BindJoint != null && cn.BindJoint.Deleted == true) ||
                (cn.BindJointTwo != null && cn.BindJointTwo.Deleted == true))
            {
                cn.Unbind();
            }
        }
    }

    public void DeleteUnbind()
    {
        if (CollStart != null)
        {
            AnimNode.RecursiveCall(CollStart, DeleteUnbindCallback);
        }
    }

    public void RecursiveOverrideHitFlags(CollNode cNode, int newHitFlags)
    {
        // Sets this node, recurses into its children, then goes along Next, so cNode's subtree and
        // all later siblings with their subtrees get the value.
        cNode.HitFlags = newHitFlags;

        if (cNode.StartChild != null)
        {
            RecursiveOverrideHitFlags((CollNode)cNode.StartChild, newHitFlags);
        }

        if (cNode.Next != null)
        {
            RecursiveOverrideHitFlags((CollNode)cNode.Next, newHitFlags);
        }
    }

    public void OverrideHitFlags(int newHitFlags)
    {
        if (CollStart != null)
        {
            RecursiveOverrideHitFlags(CollStart, newHitFlags);
        }
    }

    public void RecursiveAddHitFlags(CollNode cNode, int addHitFlags)
    {
        // ORs the bits in and keeps the existing ones: 0b0101 with 0b0010 becomes 0b0111.
        cNode.HitFlags |= addHitFlags;

        if (cNode.StartChild != null)
        {
            RecursiveAddHitFlags((CollNode)cNode.StartChild, addHitFlags);
        }

        if (cNode.Next != null)
        {
            RecursiveAddHitFlags((CollNode)cNode.Next, addHitFlags);
        }
    }

    public void AddHitFlags(int addHitFlags)
    {
        if (CollStart != null)
        {
            RecursiveAddHitFlags(CollStart, addHitFlags);
        }
    }

    private CollNode LoadNode(ByteArray sr, float version, TBox.ONCallback setONCallback, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        // The type number picks the class before the node reads the rest of its own record.
        int nodeTypeIndex = ReadInt(sr);
        CollNode newNode = null;
        switch (nodeTypeIndex)
        {
            case (int)NodeType.ONE_JOINT:
                newNode = new CollOneJoint(Vector2.Zero, string.Empty);
                break;
            case (int)NodeType.TWO_JOINT:
                newNode = new CollTwoJoint(Vector2.Zero, string.Empty);
                break;
        }

        // The callback goes on the node's text box before Load, and only when text boxes are
        // enabled.
        if (LowGame.allowTBoxes == true)
        {
            newNode.nodeBox.onCallback = setONCallback;
        }

        newNode.Load(sr, version, contentMan);
        // Same rebinding as in RecursiveCopyBuild, so the joints must be loaded into ParentScene
        // before this group.
        if (newNode.LoadedBindJointTwoId != -1 && newNode.LoadedBindJointId != -1)
        {
            AnimNode findNodeOne = null;
            ParentScene.FindJoint(newNode.LoadedBindJointId, ref findNodeOne);

            AnimNode findNodeTwo = null;
            ParentScene.FindJoint(newNode.LoadedBindJointTwoId, ref findNodeTwo);

            if (findNodeOne != null && findNodeOne is Joint && findNodeTwo != null && findNodeTwo is Joint)
            {
                newNode.Rebind((Joint)findNodeOne, (Joint)findNodeTwo, ParentScene);
            }
        }
        else if (newNode.LoadedBindJointId != -1)
        {
            AnimNode findNode = null;
            AnimNode.RecursiveFindNodeById(ParentScene, newNode.LoadedBindJointId, ref findNode);

            if (findNode != null && findNode is Joint)
            {
                newNode.Rebind((Joint)findNode, ParentScene);
            }
        }


        return newNode;
    }

    public override void Save(System.IO.FileStream fs, float version)
    {
        // Writes the id counter, then the count of nodes along Next from CollStart, then each of
        // those nodes' own records.
        AddTextLine(fs, CollNode.nodeIdNum.ToString());

        AnimNode useNode = CollStart;
        int countNum = 0;
        while (useNode != null)
        {
            countNum++;

            useNode = useNode.Next;
        }

        AddTextLine(fs, countNum.ToString());

        if (CollStart != null)
        {
            useNode = CollStart;
            while (useNode != null)
            {
                useNode.Save(fs, version);

                useNode = useNode.Next;
            }
        }
    }
    public void Load(ByteArray sr, float version, TBox.ONCallback setONCallback, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        // Restoring the counter lets later AddColl names continue from the saved value.
        CollNode.nodeIdNum = ReadInt(sr);

        int numNodes = ReadInt(sr);

        CollStart = null;

        if (numNodes > 0)
        {
            CollStart = LoadNode(sr, version, setONCallback, contentMan);

            CollStart.Selected = true;

            CollNode lastNode = CollStart;
            // Later nodes are chained after the first with SetNextDirect, in saved order; with
            // numNodes 0 the group stays empty.
            for (int i = 1; i < numNodes; i++)
            {
                CollNode tempNode = LoadNode(sr, version, setONCallback, contentMan);

                lastNode.SetNextDirect(tempNode);
                lastNode = tempNode;
            }
        }
    }
}
