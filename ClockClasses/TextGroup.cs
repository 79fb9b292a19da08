/*
 * Holds a list of text labels, copies it node by node, and saves and loads it as one flat Next
 * chain. The shared TextNode id counter is reset when a group is built, written at the head of a
 * save and restored on load, so new labels keep counting from there. Labels bound to joints get
 * those joints back by id after a copy or load. They are searched for in the parent scene.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using EHelp;

public class TextGroup : AnimNode
{
    public TextNode TextStart
    {
        get { return (TextNode)StartChild; }
        // With no start child the value goes through the Child setter; otherwise it replaces
        // startChild in place.
        set 
        {
            if (this.startChild == null)
                Child = value;
            else
                this.startChild = value;
        }
    }

    public TextGroup(string nodeName)
        : base(nodeName)
    {
        // The counter is static and shared by every TextNode, so building any group restarts id
        // numbering for all labels created after it.
        TextNode.nodeIdNum = 0;
    }

    /// <summary>
    /// Rebuilds a copy of the source tree depth-first. Next siblings are added as children of
    /// addTo, or at the top level chained after the copy before them; a start child is attached
    /// to the new copy of its parent, which is passed in as oldTextNode.
    /// </summary>
    private void RecursiveCopyBuild(TextNode copyFrom, ref TextNode startTextNode, 
                                    TextNode addTo,
                                    TextNode oldTextNode, bool parentStartChild)
    {
        TextNode newTextNode = null;

        switch (copyFrom.nodeType)
        {
            case NodeType.ONE_JOINT:
                // GameCopy below overwrites the id this new node takes at construction with the
                // source's id.
                newTextNode = new TextOneJoint(Vector2.Zero, String.Empty);
                break;
        }

        newTextNode.GameCopy(copyFrom);

        // An id of -1 marks an unbound label. This step rebinds only through the first joint id,
        // and only when the found node really is a Joint.
        if (newTextNode.LoadedBindJointId != -1)
        {
            AnimNode aNode = null;
            RecursiveFindNodeById(ParentScene, newTextNode.LoadedBindJointId, ref aNode);
            if (aNode != null && aNode is Joint)
            {
                newTextNode.Rebind((Joint)aNode, ParentScene);
            }
        }

        // Trace for a source A with Next B and start child C: A is the root; B arrives with addTo
        // null and parentStartChild false and is chained after A; C arrives with parentStartChild
        // true, so addTo becomes A's copy and C is added as its child.
        if (startTextNode == null)
        {
            startTextNode = newTextNode;
        }
        else if (addTo == null && !parentStartChild)
        {
            // A top-level sibling has no parent copy, so it follows the copy before it.
            oldTextNode.SetNextDirect(newTextNode);
        }
        else
        {
            //If you are a start child, and have an old animnode. Idea being that you need to attach to that one now.
            //Else, just return to normal you want to attach onto addTo.
            if (parentStartChild && oldTextNode != null)
                addTo = oldTextNode;

            addTo.SetChildDirect(newTextNode);
        }

        // The Next branch runs before the start-child branch, and both take this node's copy as
        // oldTextNode.
        if (copyFrom.Next != null)
        {
            oldTextNode = newTextNode;
            //I stop being your child if your my next in line.
            RecursiveCopyBuild((TextNode)copyFrom.Next, ref startTextNode, addTo, oldTextNode, false);
        }
        if (copyFrom.StartChild != null)
        {
            oldTextNode = newTextNode;
            //If I am special from being a start Child, that makes stuff break, so parentStartChild Back to true.
            //I only change it in here.
            RecursiveCopyBuild((TextNode)copyFrom.StartChild, ref startTextNode, addTo, oldTextNode, true);
        }
    }

    public void Copy(TextGroup source)
    {
        if (source.TextStart != null)
        {
            TextNode newStart = null;
            // The initial call passes a null addTo and oldTextNode, so the root copy lands in
            // newStart by reference.
            RecursiveCopyBuild(source.TextStart, ref newStart, null, null, true);
            // An empty source leaves this group's existing list untouched.
            this.startChild = newStart;
        }
    }

    public TextNode AddTextNode(Vector2 startPos)
    {
        // The counter is read for the name before the node is constructed, so with the TextNode
        // constructor the name's number matches the id the node gets.
        TextNode addNode = new TextOneJoint(startPos, "Text" + TextNode.nodeIdNum.ToString());
        if (TextStart == null)
        {
            TextStart = addNode;
        }
        else
        {
            AnimNode found = RecursiveFindNextEnd(TextStart);
            if (found != null)
            {
                found.SetNextDirect(addNode);
            }
            else
            {
                // If no end is found, the node is chained straight after TextStart.
                TextStart.SetNextDirect(addNode);
            }
        }
        return addNode;
    }
    
    public override void Draw(GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        if (TextStart != null && DrawOn)
        {
            // Drawing is wrapped in the effect-pass switch-off and the string reset, which each
            // TextNode.Draw also does per label.
            Quad.SetEffectPassOff(graphics);
            AnimNode.RecurseDraw(TextStart, graphics, camInfo);
            Quad.PostDrawStringReset(graphics);
        }
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        if (TextStart != null)
        {
            AnimNode.RecurseDebugDraw(TextStart, ddraw);
            ddraw.DrawCircle(TextStart.Pos, TextStart.Scale.X + Joint.debugRad + 2, TextNode.textNodeColor);
        }
    }
    
    public override void DebugDrawLevEditor(DebugDraw ddraw)
    {
        if (TextStart != null)
        {
            AnimNode.RecurseDebugDrawLevEditor(TextStart, ddraw);
        }
    }

    public override void DebugDrawGame(DebugDraw ddraw)
    {
        if (TextStart != null)
        {
            AnimNode.RecurseDebugDrawGame(TextStart, ddraw);
        }
    }

    private void DeleteUnbindCallback(AnimNode node)
    {
        // This cast throws on a non-TextNode, so the null check below only catches a null node.
        TextNode tNode = (TextNode)node;
        if (tNode != null)
        {
            // The && pairs bind tighter than ||, so the label is unbound when either bound joint
            // is deleted.
            if (tNode.BindJoint != null && tNode.BindJoint.Deleted ||
                tNode.BindJointTwo != null && tNode.BindJointTwo.Deleted)
            {
                tNode.Unbind();
            }
        }
    }

    public void DeleteUnbind()
    {
        if (TextStart != null)
        {
            AnimNode.RecursiveCall(TextStart, new RecurseCallback(this.DeleteUnbindCallback));
        }
    }

    TextNode LoadNode(ByteArray sr, float version, TBox.ONCallback setONCallback, ContentManager contentMan)
    {
        // The node type is read here, ahead of TextNode.Load, which starts at the id.
        NodeType newType = (NodeType)ReadInt(sr);
        TextNode newTNode = null;
        switch (newType)
        {
            case NodeType.ONE_JOINT:
                newTNode = new TextOneJoint(Vector2.Zero, String.Empty);
                break;
        }

        if (LowGame.allowTBoxes)
            newTNode.nodeBox.onCallback = setONCallback;
        newTNode.Load(sr, version, contentMan);

        if (newTNode.LoadedBindJointTwoId != -1 && newTNode.LoadedBindJointId != -1)
        {
            AnimNode aNodeOne = null;
            AnimNode aNodeTwo = null;
            ParentScene.FindJoint(newTNode.LoadedBindJointId, ref aNodeOne);
            ParentScene.FindJoint(newTNode.LoadedBindJointTwoId, ref aNodeTwo);
            // Both joints must be found, and both must be Joints; if either is missing, no binding
            // is made.
            if (aNodeOne != null && aNodeOne is Joint && aNodeTwo != null && aNodeTwo is Joint)
            {
                newTNode.Rebind((Joint)aNodeOne, (Joint)aNodeTwo, ParentScene);
            }
        }
        else if (newTNode.LoadedBindJointId != -1)
        {
            AnimNode aNode = null;
            RecursiveFindNodeById(ParentScene, newTNode.LoadedBindJointId, ref aNode);
            if (aNode != null && aNode is Joint)
            {
                newTNode.Rebind((Joint)aNode, ParentScene);
            }
        }

        return newTNode;
    }

    public override void Save(System.IO.FileStream fs, float version)
    {
        AnimNode.AddTextLine(fs, TextNode.nodeIdNum.ToString());
        AnimNode node = TextStart;
        int numNodes = 0;
        // Only the Next chain from TextStart is counted and saved; Load reads the same count and
        // relinks the nodes with SetNextDirect.
        while (node != null)
        {
            numNodes++;
            node = node.Next;
        }
        AnimNode.AddTextLine(fs, numNodes.ToString());
        if (TextStart != null)
        {
            node = TextStart;
            while (node != null)
            {
                node.Save(fs, version);
                node = node.Next;
            }
        }
    }

    public void Load(ByteArray sr, float version, TBox.ONCallback setONCallback, ContentManager contentMan)
    {
        // Each node built by LoadNode goes through the TextNode constructor, so after loading N
        // nodes the counter stands at the saved value plus N.
        TextNode.nodeIdNum = ReadInt(sr);
        int numNodes = ReadInt(sr);
        // Clears any previous list through the TextStart setter before reading.
        TextStart = null;
        if (numNodes > 0)
        {
            TextStart = LoadNode(sr,version, setONCallback, contentMan);
            TextStart.Selected = true;
            TextNode thisNode = TextStart;
            for (int i = 1; i < numNodes; i++)
            {
                TextNode newNode = LoadNode(sr,version, setONCallback, contentMan);
                thisNode.SetNextDirect(newNode);
                thisNode = newNode;
            }
        }
    }
}
