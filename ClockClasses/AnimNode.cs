using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public class AnimNode
{
    // useful colors
    static public Vector3 colorSelected = new Vector3(1f, 0.7f, 0.7f);
    static public Vector3 colorParentSelected = new Vector3(1, 0.2f, 0.2f);
    static public Vector3 colorPossibleSelection = new Vector3(1, 1, 0.7f);
    static public Vector3 colorWireframe = new Vector3(0.4f, 0.4f, 0.4f);
    static public Vector3 bindNodeColor = new Vector3(0.7f, 0.7f, 0.4f);
    static public float selectedRad = 2f;

    // <summary>
    // Option to mark deleted nodes recursively,
    // so BIND nodes know not to do anything while their node family is being deleted.
    // Otherwise, you get stuff like zero-bind crashing the Editor.
    // </summary>
    protected bool deleted;

    // <summary>
    // This is recursively assigned to itself and all child nodes to the node holding everything (a Scene, AnimObj, or LowObj)
    // It's used by Binding Nodes, so they won't try searching for a bind-parent if they don't have one (like a particle from a gun)
    // </summary>
    protected LowObj ownerObj;
    
    public int id;

    // TBox Node Box
    public AnimNodeBox nodeBox;
    protected float angle = 0;

    // <summary>
    // SELECTED MEANS CLICKED ON TO EDIT
    // SELECTED: THIS NODE OR PARENT(S)
    // POSSIBLESELECTION:  MOUSEOVER (IF NODE IN NODE BOX, THEN MOUSELOCK)
    // </summary>
    bool parentSelected;

    // <summary>
    // Done so the updater will know when newly selected nodes were originally selected when last updated.
    // </summary>
    bool justSelected;
    bool possibleSelection;
    bool selected;
    protected AnimNode startChild;
    protected AnimNode next;
    protected AnimNode prev;

    // parent can be a LowObj (like a scene), AnimNode, CollNode, or Joint
    protected AnimNode parent;

    protected int loadedBindJointId = -1;
    protected Joint bindJoint;

    public enum NodeType
    {
        SINGLE,
        ONE_JOINT,
        TWO_JOINT
    };

    #region Definitions
    // <summary>
    // deleted flags all AnimNodes below it as "deleted" as well,
    // so the TBoxes know not to sync values properly, crashing the program.
    // </summary>
    public bool Deleted
    {
        get { return deleted; }
    }
    
    // <summary>
    // Owner Object  -  When making an object, this is automatically set by the starting node.
    // </summary>
    public LowObj OwnerObj
    {
        get { return ownerObj; }
        set { ownerObj = value; }
    }

    // <summary>
    // Adjusts Depth.
    // 1 = same depth  -  0.5 = half depth  -  2 = double depth  -  0 = infinite depth  -  etc
    // </summary>
    public static Vector2 DepthMod(Vector2 ofsPos, float checkDepth)
    {
        Vector2.Multiply(ref ofsPos, checkDepth + 1f, out ofsPos);
        return ofsPos;
    }

    // <summary>
    // The opposite of DepthMod:  Gives a "Normal" Depth
    // Adjusts Depth.
    // 1 = same depth  -  0.5 = half depth  -  2 = double depth  -  0 = infinite depth  -  etc
    // </summary>
    public static Vector2 DepthModInverse(Vector2 ofsPos, float checkDepth)
    {
        Vector2.Multiply(ref ofsPos, 1f / (checkDepth + 1f), out ofsPos);
        return ofsPos;
    }

    public virtual int LoadedBindJointId
    {
        set { loadedBindJointId = value; }
        get { return loadedBindJointId; }
    }

    // <summary>
    // LoadedBindJointTwoId is a dummy property.  It's not used for anything useful;
    // however, the Editor references it when saving levels,
    // so I were to remove it - no data would be saved!
    // </summary>
    public virtual int LoadedBindJointTwoId
    {
        set { ; }
        get { return -1; }
    }

    /// <summary>
    /// Pos and DrawPos both read and write pos here. Subclasses may override them separately.
    /// </summary>
    public virtual Vector2 Pos
    {
        set { pos = value; }
        get { return pos; }
    }

    // <summary>
    // DrawPos = position for drawing.
    // DO _NOT_ modify this to change an object's position!
    // </summary>
    public virtual Vector2 DrawPos
    {
        set { pos = value; }
        get { return pos; }
    }

    public virtual Vector2 Scale
    {
        set { scale = value; }
        get { return scale; }
    }

    /// <summary>
    /// This base version returns Scale itself as the half size, so a scale of (1,1) means a 2 by 2
    /// box.
    /// </summary>
    public virtual Vector2 HalfSize
    {
        get { return new Vector2(Scale.X, Scale.Y); }
    }

    public virtual float HalfSizeX
    {
        get { return Scale.X; }
    }

    public virtual float HalfSizeY
    {
        get { return Scale.Y; }
    }

    public virtual float Angle
    {
        set { angle = value; }
        get { return angle; }
    }

    // <summary>
    // Stores the depth of the node: All images are drawn to the game automatically
    // (unless you manually call their Draw function yourself manually.)
    // </summary>
    public virtual float Depth
    {
        set { ; }
        get { return 0f; }
    }

    public virtual Vector3 Tint
    {
        set { ; }
        get { return Vector3.Zero; }
    }

    public virtual float Alpha
    {
        set { ; }
        get { return 0f; }
    }

    /// <summary>
    /// The box is reached whenever TBoxes are enabled, so nodeBox must exist in that mode.
    /// </summary>
    public virtual bool DrawOn
    {
        set
        {
            this.drawOn = value;

            if(LowGame.allowTBoxes)
                nodeBox.ObjHidden = !this.drawOn;
        }
        get { return drawOn; }
    }

    /// <summary>
    /// Applies the value to node, all its descendants and all of its following siblings, not only
    /// to node's own subtree.
    /// </summary>
    public static void RecursiveDrawOnToggle(AnimNode node, bool drawValue)
    {
        node.DrawOn = drawValue;

        if (node.StartChild != null)
            RecursiveDrawOnToggle(node.StartChild, drawValue);

        if (node.Next != null)
            RecursiveDrawOnToggle(node.Next, drawValue);
    }

    public bool ParentSelected
    {
        set { this.parentSelected = value; }
        get { return this.parentSelected; }
    }

    // <summary>
    // Done so the updater will know when newly selected nodes were originally selected when last updated.
    // </summary>
    public bool JustSelected
    {
        set { this.justSelected = value; }
        get { return this.justSelected; }
    }

    public bool PossibleSelection
    {
        set { this.possibleSelection = value; }
        get { return this.possibleSelection; }
    }

    public bool Selected
    {
        set
        {
            // Setting Selected also sets JustSelected to the same value. This protects the node
            // from RecursiveClearOldSelected until its next Update.
            this.selected = value;

            justSelected = selected;
        }
        get { return this.selected; }
    }

    public AnimNode StartChild
    {
        get { return this.startChild; }
    }

    public AnimNode Next
    {
        get { return this.next; }
    }

    public AnimNode Prev
    {
        get { return this.prev; }
    }

    /// <summary>
    /// Walks to the last sibling and appends value there, keeping prev and next consistent and
    /// mirroring the link in the node boxes.
    /// </summary>
    private static void RecurseSetSibling(ref AnimNode node, ref AnimNode value)
    {
        if (node.next == null)
        {
            node.next = value;
            value.prev = node;

            if (LowGame.allowTBoxes)
                node.nodeBox.Next = node.next.nodeBox;
        }
        else
            RecurseSetSibling(ref node.next, ref value);
    }

    public AnimNode Child
    {
        set
        {
            if (value != null)
            {
                // The parent is set before linking, so the new child is attached whether it
                // becomes startChild or a later sibling.
                value.Parent = this;

                if (startChild == null)
                {
                    startChild = value;

                    if (LowGame.allowTBoxes)
                        // <summary>
                        // if NodeBox isn't null, then this is a Scene or Obj that's also an AnimNode...
                        // Scenes override the Child property with this version,
                        // and don't add any child nodes of their own
                        // </summary>
                        this.nodeBox.Child = startChild.nodeBox;
                }
                else    // Recursively set this node as the startChild's sibling
                    RecurseSetSibling(ref startChild, ref value);
            }
        }
    }

    /// <summary>
    /// Places newChild directly before this node under the same parent. parent must not be null,
    /// because its startChild is checked first.
    /// </summary>
    public void Insert(AnimNode newChild)
    {
        if (LowGame.allowTBoxes)
            nodeBox.Insert(newChild.nodeBox);

        // When this node is the first child, newChild becomes the parent's first child. prev is
        // null in that case, so there is no previous link to patch.
        if (parent.startChild == this)
        {
            parent.startChild = newChild;
            prev = newChild;
            newChild.next = this;
            newChild.parent = parent;
            return;
        }
        if (prev != null)
            prev.next = newChild;
        newChild.prev = prev;
        newChild.next = this;
        prev = newChild;
        newChild.parent = parent;
    }

    // <summary>
    // can by null in most cases, good to check for this when you're finding it recursively
    // </summary>
    public virtual AnimNode Parent
    {
        set
        {
            this.parent = value;
        }
        get { return this.parent; }
    }

    // <summary>
    // Only used on the AnimNode's directly beneath a Scene recursively.
    // (i.e. if a Scene or Scene-drived class is the Parent)
    // </summary>
    public Scene ParentScene
    {
        get
        {
            if (parent is Scene)
                return (Scene)parent;

            return null;
        }
    }

    // <summary>
    // Only used on the AnimNode's directly beneath a Scene recursively.
    // (i.e. if a Scene or Scene-drived class is the Parent)
    // </summary>
    public LowGame Editor
    {
        get
        {
            if (parent is Scene)
            {
                Scene scene = (Scene)parent;
                return scene.editor;
            }

            return null;
        }
    }

    // <summary>
    // Pseudo-dummy, in case you're calling a two Joint Node like a set Primary Bind one.
    // </summary>
    public virtual Joint BindJoint
    {
        set { this.bindJoint = value; }
        get { return this.bindJoint; }
    }

    public virtual Joint BindJointTwo
    {
        set { ; }
        get { return null; }
    }

    // <summary>
    // dummy property in case it's being called on an anim node that only binds to one joint
    // </summary>
    public virtual Joint BindJointThree
    {
        set { ; }
        get { return null; }
    }

    // <summary>
    // dummy property in case it's being called on an anim node that only binds to one joint
    // </summary>
    public virtual Joint BindJointFour
    {
        set { ; }
        get { return null; }
    }

    public virtual int BindJointId
    {
        get
        {
            if (bindJoint != null)
                return bindJoint.id;
            else
                return -1;
        }
    }

    public virtual int BindJointTwoId
    {
        get { return -1; }
    }

    public virtual int BindJointThreeId
    {
        get { return -1; }
    }

    public virtual int BindJointFourId
    {
        get { return -1; }
    }
    #endregion
    #region Functions

    /// <summary>
    /// Returns the last node in the sibling chain starting at node. node must not be null.
    /// </summary>
    public static AnimNode RecursiveFindNextEnd(AnimNode node)
    {
        if (node.next == null)
            return node;
        else
            return RecursiveFindNextEnd(node.next);
    }

    /// <summary>
    /// Appends newChild as the last child of this node. Unlike Child, it writes parent directly and
    /// does not go through the virtual Parent setter.
    /// </summary>
    public void SetChildDirect(AnimNode newChild)
    {
        newChild.parent = this;

        if (startChild == null)
        {
            startChild = newChild;

            if (LowGame.allowTBoxes)
                this.nodeBox.Child = newChild.nodeBox;
        }
        else
        {
            // <summary>
            // sure, it's recursive, but, I'll probably never use a lot of next-nodes for the start node.
            // </summary>
            AnimNode last = AnimNode.RecursiveFindNextEnd(startChild);
            last.next = newChild;
            newChild.prev = last;

            if (LowGame.allowTBoxes)
                last.nodeBox.SetLastNext(newChild.nodeBox);
        }
    }

    /// <summary>
    /// Overwrites this.next without relinking the old next node, so any sibling that followed is
    /// dropped from the chain.
    /// </summary>
    public void SetNextDirect(AnimNode newNext)
    {
        newNext.parent = this.parent;
        // <summary>
        // needs to be set on the outside.  However, the TBoxes aren't Insert()'d like AnimNodes, so they get sent here.
        // </summary>
        newNext.prev = this;
        this.next = newNext;    //  <- since the TBoxes aren't set this way, this 'next' needs to be set manually
        
        if (LowGame.allowTBoxes)
            nodeBox.Next = newNext.nodeBox;
    }

    /// <summary>
    /// Keeps the node box ON state matching the selection.
    /// </summary>
    public void ToggleSelect()
    {
        Selected = !Selected;

        if(LowGame.allowTBoxes)
            nodeBox.ON = Selected;
    }

    #region Recursive Quad Functions

    /// <summary>
    /// Depth-first search that returns the first selected node. The search stops descending once
    /// retNode is set, so callers must pass it in as null.
    /// </summary>
    public static void RecursiveFindSelected(AnimNode node, ref AnimNode retNode)
    {
        if (node != null)
        {
            if (node.Selected)
            {
                retNode = node;
                return;
            }

                if (node.startChild != null)
                    RecursiveFindSelected(node.startChild, ref retNode);

                if (retNode == null && node.next != null)
                    RecursiveFindSelected(node.next, ref retNode);
        }
    }

    /// <summary>
    /// Like RecursiveFindSelected, but also matches a node whose box is ON. This dereferences
    /// nodeBox, so it needs TBoxes enabled.
    /// </summary>
    public static void RecursiveFindSelectedOrON(AnimNode node, ref AnimNode retNode)
    {
        if (node != null)
        {
            if (node.Selected || node.nodeBox.ON)
            {
                retNode=node;
                return;
            }

                if (node.startChild != null)
                    RecursiveFindSelectedOrON(node.startChild, ref retNode);

                if (retNode==null && node.next != null)
                    RecursiveFindSelectedOrON(node.next, ref retNode);
        }
    }

    public static void RecursiveClearOldSelected(AnimNode node)
    {
        if (node != null)
        {
            // this is for newly clicked on nodes being marked as selected,
            // and the TBoxes ALSO checking if a thing is selected
            // so the node/TBox will know (and have a chance to flash itself)
            if (node.Selected && !node.JustSelected)
            {
                node.Selected = false;
                node.nodeBox.ON = false;
            }

            if (node.startChild != null)
                RecursiveClearOldSelected(node.startChild);

            if (node.next != null)
                RecursiveClearOldSelected(node.next);
        }
    }

    /// <summary>
    /// Walks upward only through Joint, Quad and CollNode parents. Any other kind of parent stops
    /// the climb and gives false. node must not be null.
    /// </summary>
    public static bool RecursiveNodeIsChild(AnimNode parentNode, AnimNode node)
    {
        if (node.parent == parentNode)
            return true;

        if (node == parentNode)
            return true;

        if (node != null && (node.Parent is Joint || node.Parent is Quad || node.Parent is CollNode))
            return RecursiveNodeIsChild(parentNode, node.Parent);

        return false;
    }
    #endregion

    public delegate void RecurseCallback(AnimNode node);
    private void RecursiveCallbackSetDeleted(AnimNode node)
    {
        node.deleted = true;
    }
    private void RecursiveSetDeleted(AnimNode node)
    {
        RecursiveCall(node, this.RecursiveCallbackSetDeleted);
    }

    // <summary>
    // If there are quads or CollNodes attached to this object, you should make sure their parents
    // are set to null after you call this function.
    // </summary>
    public virtual void Delete()
    {
        if (LowGame.allowTBoxes)
            nodeBox.Delete();

        // if there aren't any copies, delete everything outright
        RecursiveCallbackSetDeleted(this);

        if (this.StartChild != null)
            RecursiveSetDeleted(this.StartChild);

        // Either the parent's head pointer or the previous sibling's next is patched, but never
        // both. A first child has no prev.
        if (parent != null && parent.startChild == this)
            parent.startChild = next;
        else if (prev != null)
            prev.next = next;

        if (next != null)
            next.prev = prev;

        // Clearing the links detaches this node, but startChild is kept, so the deleted subtree
        // still hangs off it.
        prev = null;
        next = null;
        parent = null;
    }
    #endregion
    #region New Constructor

    protected Vector2 pos = Vector2.Zero;

    protected Vector2 scale = new Vector2(1f, 1f);

    protected bool drawOn = true;
    public AnimNode(string nodeName)
    {
        if (LowGame.allowTBoxes)
            // <summary>
            // Y is an offset, to make the TBox Text and box look better
            // </summary>
            nodeBox = new AnimNodeBox(this, nodeName, Vector2.Zero, TBox.buttonColor, LowGame.fonts[0], LowGame.colorSquare);
    }
    #endregion

    public void ASSERT(bool condition, string message)
    {
    }
    #region Functions

    // <summary>
    // SETS: Pos
    // CALL THIS SEPARATELY FROM QUAD AND COLLNODE COPY!
    // </summary>
    public virtual void Copy(AnimNode node)
    {
        this.pos = node.pos;
    }

    public virtual void SetToWorldSpace()
    {
    }

    public virtual void Draw(GraphicsDeviceManager graphics, CamInfo camInfo)
    {

    }

    public virtual void DebugDraw(DebugDraw ddraw)
    {

    }

    public virtual void DebugDrawLevEditor(DebugDraw ddraw)
    {
    }

    public virtual void DebugDrawGame(DebugDraw ddraw)
    {
    }

    public virtual void DebugDrawSelected(DebugDraw ddraw)
    {
    }

    /// <summary>
    /// Used for getting mouse access to nodes.  If False, they recursive through all nodes.
    /// </summary>
    public virtual bool MouseTouching(GameMouse gameMouse, CamInfo camInfo)
    {
        return false;
    }

    /// <summary>
    /// Recursively uses call back to unbind any joint.
    /// </summary>
    public static void RecursiveUnbind(AnimNode node, Joint checkJoint)
    {
        if (node.StartChild != null)
            RecursiveUnbind(node.StartChild, checkJoint);

        if (node.Next != null)
            RecursiveUnbind(node.Next, checkJoint);

        if (node.BindJoint == checkJoint || node.BindJointTwo == checkJoint || node.BindJointThree == checkJoint || node.BindJointFour == checkJoint)
            node.Unbind();
    }

    public virtual void Bind(Joint newJoint)
    {
    }

    public virtual void Rebind(Joint newJoint, Scene parentScene)
    {
    }

    public virtual void DuplicateBind(AnimNode source, Joint newJoint)
    {
    }

    public virtual void Bind(Joint newJoint, Joint newJointTwo)
    {
    }

    public virtual void Rebind(Joint newJoint, Joint newJointTwo, Scene parentScene)
    {
    }

    public virtual void DuplicateBind(AnimNode source, Joint newJoint, Joint newJointTwo)
    {
    }

    public virtual void Unbind()
    {
    }

    public virtual TBox MakeInfoBox()
    {
        return null;
    }

    /// <summary>
    /// Recursively expands node TBox's from any AnimNode.
    /// </summary>
    public static void ExpandParents(AnimNode sObj)
    {
        for (AnimNode curSObj = sObj; curSObj.Parent != null && curSObj.Parent.nodeBox != null && curSObj.Parent.nodeBox.Expander != null; curSObj = curSObj.Parent)
            curSObj.Parent.nodeBox.Expander.ON = true;
    }

    /// <summary>
    /// True only when the great-grandparent is a Scene, for a Scene, object, parent, this-node
    /// chain.
    /// </summary>
    public virtual bool ParentIsStartNode()
    {
        // There should be Scene > LowObj/LowAnimObj > node
        if (parent != null && parent.parent != null && parent.parent.parent != null && parent.parent.parent is Scene)
            return true;
        else
            return false;
    }

    #region Recursive callback functions
    /// <summary>
    /// Pre-order walk: the node first, then its children, then its following siblings. A null node
    /// does nothing.
    /// </summary>
    public static void RecursiveCall(AnimNode node, RecurseCallback callback)
    {
        if (node != null)
        {
            callback(node);

            if(node.StartChild != null)
                RecursiveCall(node.StartChild, callback);

            if(node.Next != null)
                RecursiveCall(node.Next, callback);
        }
    }

    public delegate bool RecurseCallbackResetable(AnimNode node);

    /// <summary>
    /// Task:  
    /// 1.  Set resetNode = node.
    /// 2.  Recursive through callback.Invoke() and a child/next recursing until...
    /// a.  Either callback.Invoke() True flag resets node to the original node, or...
    /// b.  Function ends, as if nothing happened.
    /// 
    /// Used for:  BindJointHandler.FindNextNamedQuad - 
    /// The actual recursive function part is below, as a recursive helper.
    /// </summary>
    /// <param name="resetNode">The node which resets any callback.Invoke() nodes.</param>
    /// <param name="node">The nodes that are recursively being enumerated.</param>
    /// <param name="callback">For resetting the node.  Original node can either (true) be reset, or not (false)</param>
    private static void RecursiveCallResetableInternal(AnimNode resetNode, AnimNode node, RecurseCallbackResetable callback)
    {
        if (node != null)
        {
            if (callback(node))
                node = resetNode;

            if (node.StartChild != null)
                RecursiveCallResetableInternal(resetNode, node.StartChild, callback);

            if (node.Next != null)
                RecursiveCallResetableInternal(resetNode, node.Next, callback);
        }
    }

    public static void RecursiveCallResetable(AnimNode node, RecurseCallbackResetable callback)
    {
        RecursiveCallResetableInternal(node, node, callback);
    }
    #endregion

    /// <summary>
    /// Draws two lines from the ends of a segment of length equal to the smaller half size, set at
    /// right angles to the direction of the joint, so the link looks like a wedge.
    /// </summary>
    public virtual void DebugDrawConnect(DebugDraw ddraw, Joint connectNode, Vector3 drawColor)
    {
        // We want to connect the node to whatever node it's connected to, so it'll look all pretty and nice!
        float halfMin = this.HalfSizeX;

        if (halfMin > HalfSizeY)
            halfMin = HalfSizeY;

        // We have a semi-default connection if it's perpendicular
        Vector2 offsetVec = new Vector2(halfMin, 0);

        // Main Direction to angle
        Vector2 toJoint = connectNode.drawInfo.pos - DrawPos;
        // Adding pi/2 turns the offset so it lies perpendicular to the line toward the joint.
        float mainAngle = (float)(Math.Atan2(toJoint.Y, toJoint.X) + Math.PI / 2);

        offsetVec = MathHelp.RotateVector(offsetVec, mainAngle);
        ddraw.DrawLine(offsetVec + DrawPos, connectNode.drawInfo.pos, drawColor);

        Vector2 oppOfsVec = MathHelp.RotateVector(offsetVec, MathHelper.Pi);
        ddraw.DrawLine(oppOfsVec + DrawPos, connectNode.drawInfo.pos, drawColor);
    }

    public virtual void DebugDrawAxes(DebugDraw ddraw)
    {
        Vector2 xAxisHalfSz = HalfSizeX * MathHelp.AngToVector(Angle) + DrawPos;
        ddraw.DrawLine(DrawPos, xAxisHalfSz, Vector3.UnitX);

        xAxisHalfSz = HalfSizeY * MathHelp.AngToVector(MathHelper.PiOver2 + Angle) + DrawPos;
        ddraw.DrawLine(DrawPos, xAxisHalfSz, Vector3.UnitY);
    }

    public static void RecurseDebugDrawGame(AnimNode drawNode, DebugDraw ddraw)
    {
        drawNode.DebugDrawGame(ddraw);

        if (drawNode.StartChild != null)
            RecurseDebugDrawGame(drawNode.StartChild, ddraw);

        if (drawNode.Next != null)
            RecurseDebugDrawGame(drawNode.Next, ddraw);
    }

    public static void RecurseDebugDrawLevEditor(AnimNode drawNode, DebugDraw ddraw)
    {
        drawNode.DebugDrawLevEditor(ddraw);

        if (drawNode.StartChild != null)
            RecurseDebugDrawLevEditor(drawNode.StartChild, ddraw);

        if (drawNode.Next != null)
            RecurseDebugDrawLevEditor(drawNode.Next, ddraw);
    }

    public static void RecurseDebugDraw(AnimNode drawNode, DebugDraw ddraw)
    {
        drawNode.DebugDraw(ddraw);

        if (drawNode.StartChild != null)
            RecurseDebugDraw(drawNode.StartChild, ddraw);

        if (drawNode.Next != null)
            RecurseDebugDraw(drawNode.Next, ddraw);
    }

    /// <summary>
    /// Skips the node whose id matches stopQuad and everything below it. Its following siblings are
    /// skipped too, because they are reached through this call.
    /// </summary>
    public static void RecurseDrawLimit(AnimNode quad, AnimNode stopQuad, GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        // Basically, the AnimFrame version of this function stops drawing at the animtrigger (using node id's)
        if (quad.id == stopQuad.id)
            return;

        quad.Draw(graphics, camInfo);

        if (quad.StartChild != null)
            RecurseDrawLimit(quad.StartChild, stopQuad, graphics, camInfo);

        if (quad.Next != null)
            RecurseDrawLimit(quad.Next, stopQuad, graphics, camInfo);
    }

    public static void RecurseDraw(AnimNode quad, GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        quad.Draw(graphics, camInfo);

        if(quad.StartChild!=null)
            RecurseDraw(quad.StartChild, graphics, camInfo);

        if (quad.Next!=null)
            RecurseDraw(quad.Next, graphics, camInfo);
    }

    /// <summary>
    /// Returns the first match in a pre-order walk. destQuad must start as null for the early
    /// returns to work.
    /// </summary>
    public static void RecurseFindQuadByJointId(AnimNode recurseQuad, int jointId, ref AnimNode destQuad)
    {
        if (recurseQuad.BindJoint != null && recurseQuad.BindJoint.id == jointId)
        {
            destQuad = recurseQuad;
            return;
        }

        if (recurseQuad.StartChild != null)
        {
            RecurseFindQuadByJointId(recurseQuad.StartChild, jointId, ref destQuad);

            if (destQuad != null)
                return;
        }

        if (recurseQuad.Next != null)
        {
            RecurseFindQuadByJointId(recurseQuad.Next, jointId, ref destQuad);

            if (destQuad != null)
                return;
        }
    }

    public static void RecursiveUpdate(AnimNode drawNode, GameMouse gameMouse,
        GraphicsDeviceManager graphics, FrameTime frameTime)
    {
        drawNode.Update(gameMouse, graphics, frameTime);

        if (drawNode.StartChild != null)
            RecursiveUpdate(drawNode.StartChild, gameMouse, graphics, frameTime);

        if (drawNode.Next != null)
            RecursiveUpdate(drawNode.Next, gameMouse, graphics, frameTime);
    }
    /// <summary>
    /// Children and siblings are searched before the node itself. The first match wins, and retNode
    /// must start as null.
    /// </summary>
    public static void RecursiveFindNodeById(AnimNode startNode, int findId, ref AnimNode retNode)
    {
        if (startNode.StartChild != null && retNode == null)
            RecursiveFindNodeById(startNode.StartChild, findId, ref retNode);

        if (startNode.Next != null && retNode == null)
            RecursiveFindNodeById(startNode.Next, findId, ref retNode);

        if (retNode == null && startNode.id == findId)
            retNode = startNode;
    }

    /// <summary>
    /// Clearing JustSelected here lets the next RecursiveClearOldSelected pass clear a selection
    /// that is no longer fresh.
    /// </summary>
    public virtual void Update(GameMouse gameMouse, GraphicsDeviceManager graphics,
        FrameTime frameTime)
    {
        JustSelected = false;
    }

    /// <summary>
    /// When saving data, make sure to have an active colon when adding normal data.
    /// i.e.:  "PosX: "  "PosY: ", or "IMAGE NAME: "
    /// This allows the loader easy parsing of data.
    /// </summary>
    #region Saving/Loading/Serializer functions
    public virtual void Save(FileStream fs, float version)
    {
    }

    public virtual void Load(ByteArray sr, float version, ContentManager contentMan)
    {
    }

    /// <summary>
    /// Removes only the first '\r' found, sized one byte shorter, so text written by AddText keeps
    /// "\n" line ends. Any later '\r' bytes stay in the output.
    /// </summary>
    private static byte[] RemoveSlashR(byte[] oldInfo)
    {
        bool foundSlashR = false;
        for(int index=0; index<oldInfo.Length; index++)
            if (oldInfo[index] == slashR)
                foundSlashR = true;

        if (foundSlashR)
        {
            byte[] newInfo = new byte[oldInfo.Length - 1];

            foundSlashR = false;
            int newIndex = 0;
            for (int index = 0; index < oldInfo.Length; index++)
            {
                if (oldInfo[index] == slashR && !foundSlashR)
                    foundSlashR = true;
                else
                {
                    newInfo[newIndex] = oldInfo[index];
                    newIndex++;
                }
            }

            return newInfo;
        }
        return oldInfo;
    }

    /// <summary>
    /// Basic Auto-Converter to UTF-8
    /// </summary>
    /// <param name="fs">Filestream to add a line to.</param>
    /// <param name="value">String to parse.</param>
    public static void AddText(FileStream fs, string value)
    {
        // UTF8Encoding(true) only controls the preamble, and GetBytes never emits one, so no BOM
        // is written here.
        Byte[] info = new UTF8Encoding(true).GetBytes(value);
        byte[] dInfo = RemoveSlashR(info);
        fs.Write(dInfo, 0, dInfo.Length);
    }

    /// <summary>
    /// Automatically adds a '\n' to the end of a string.
    /// </summary>
    /// <param name="fs">Filestream for parsing.</param>
    /// <param name="value">String to parse.</param>
    public static void AddTextLine(FileStream fs, string value)
    {
        String dump = value + '\n';
        Byte[] info = new UTF8Encoding(true).GetBytes(dump);
        byte[] dInfo = RemoveSlashR(info);
        fs.Write(dInfo, 0, dInfo.Length);
    }

    /// <summary>
    /// Automatically adds a '\n' to the end of a string.
    /// </summary>
    /// <param name="fs">Filestream for parsing.</param>
    /// <param name="value">String to parse.</param>
    public static void AddTextLine(BinaryWriter fs, string value)
    {
        String dump = value + '\n';
        Byte[] info = new UTF8Encoding(true).GetBytes(dump);
        byte[] dInfo = RemoveSlashR(info);
        fs.Write(dInfo, 0, dInfo.Length);
    }

    public static void WriteBool(BinaryWriter fs, bool pval)
    {
        if (pval)
            AddTextLine(fs, trueStringShort);
        else
            AddTextLine(fs, falseStringShort);
    }

    /// <summary>
    /// Deserialize: Converts the stream data from a structured array of data into single values.
    /// Slow-ish, since it works by increasing parse value.
    /// </summary>
    public static float ReadFloat(BinaryReader sr)
    {
        int index=0;
        char[] charArray = ReadCharArray(sr, ref index);

        return BuildFloat(charArray, index);
    }

    public static int ReadInt(BinaryReader sr)
    {
        int index=0;
        char[] charArray = ReadCharArray(sr, ref index);

        return BuildInt(charArray, index);
    }

    public static long ReadLong(BinaryReader sr)
    {
        string myIntString = ReadString(sr);

        // The fixed en-US culture keeps '.' as the decimal separator whatever the machine's
        // locale.
        CultureInfo usCulture = new CultureInfo("en-US", false);

        return Convert.ToInt64(myIntString, usCulture);
    }

    public static bool ReadBool(BinaryReader sr)
    {
        int index=0;
        char[] charArray = ReadCharArray(sr, ref index);

        // Only the first character is checked: 'F' means false and anything else, including "T" or
        // "True", means true. This matches WriteBool's "T"/"F" as well as the longer "False".
        if (charArray[0] == falseChar)
            return false;

        return true;
    }

    public static Vector2 ReadVector2(BinaryReader sr)
    {
        float x = AnimNode.ReadFloat(sr);
        float y = AnimNode.ReadFloat(sr);

        return new Vector2(x, y);
    }
    
    // <summary>
    // for some reason, used to LOAD A BYTE ARRAY TO A STRING!
    // </summary>
    public static string ReadString(BinaryReader sr)
    {
        if (sr.PeekChar() == -1)
            return null;

        // <summary>
        // copy input up to settings.
        // </summary>
        int cpChar = 0;
        int max = 256;

        // <summary>
        // check 256 characters for nothing.
        // </summary>
        char[] chars = new char[max];
        // Reads until '\n' or 256 characters. If no '\n' is found, IndexOf returns -1 and Remove
        // throws. A '\r' before the '\n' stays in the returned string.
        while (cpChar < max)
        {
            chars[cpChar]=sr.ReadChar();
            if (chars[cpChar] == '\n')
                break;

            cpChar++;
        }

        // done??
        string fullString = new string(chars);
        // The array is freshly allocated, so the unused tail is '\0' characters. Cutting at the
        // '\n' drops it.
        int endIndex = fullString.IndexOf('\n');
        int length = fullString.Length;
        fullString=fullString.Remove(endIndex, length-endIndex);

        return fullString;
    }

    public static float ReadFloatInternational(BinaryReader sr)
    {
        string myFloatString = ReadString(sr);

        CultureInfo usCulture=new CultureInfo("en-US", false);

        return Convert.ToSingle(myFloatString, usCulture);
    }

    public static int ReadIntInternational(BinaryReader sr)
    {
        string myIntString = ReadString(sr);

        CultureInfo usCulture = new CultureInfo("en-US", false);

        return Convert.ToInt32(myIntString, usCulture);
    }

    public static long ReadLongInternational(BinaryReader sr)
    {
        string myIntString = ReadString(sr);

        CultureInfo usCulture = new CultureInfo("en-US", false);

        return Convert.ToInt64(myIntString, usCulture);
    }

    public static bool ReadBoolInternational(BinaryReader sr)
    {
        string myBoolString = ReadString(sr);

        // Convert.ToBoolean accepts only "True" or "False" (any case), not the short "T"/"F" that
        // WriteBool writes.
        return Convert.ToBoolean(myBoolString);
    }

    /// <summary>
    /// 'Reads' the input stream, by recovering the type of data until it reaches a new line (ENTER) in the stream.
    /// You should have a specific reason if you're using it instead of any of the other Read functions.
    /// </summary>
    /// <param name="sr">Input object to read from</param>
    /// <param name="index">index, so you can know where you are in the text.</param>
    /// <returns>The actual char just made.</returns>
    public static char[] ReadCharArray(BinaryReader sr, ref int index)
    {
        // Returns null at end of stream, and ReadFloat, ReadInt and ReadBool then fail when they
        // use the result.
        if (sr.PeekChar() == -1)
            return null;

        // <summary>
        // copy input up to settings.
        // </summary>
        int max = 256;

        index = 0;

        char[] chars = new char[max];
        while (index < max)
        {
            // index ends on the '\n' position, so it equals the number of characters before the
            // line end and can be passed straight to BuildFloat or BuildInt.
            chars[index] = sr.ReadChar();

            // Reliable way to see if we're where we want to be :: '\n'
            if (chars[index] == '\n')
                break;

            index++;
        }

        return chars;
    }

    /// <summary>
    /// Deserialize: Converts the stream data from a structured array of data into single values.
    /// Slow-ish, since it works by increasing parse value.
    /// </summary>
    public static float BuildFloat(char[] charArray, int endIndex)
    {
        // <summary>
        // check exponent...
        // '1.234E-10' >> '1.234' * 10^('-10')
        // </summary>
        bool isExponent = false;
        int exponentIndex = 0;
        int exponentEnd = 0;
        int exponentI;
        // Characters after the first 'E' are copied into the shared floatChar buffer and parsed as
        // the exponent. The mantissa then ends at the 'E', so "1.5E-2" gives 1.5 * 10^-2 = 0.015.
        for (exponentI = 0; exponentI < endIndex; exponentI++)
        {
            if (!isExponent && charArray[exponentI] == 'E')
            {
                isExponent = true;
                exponentEnd = exponentI;
            }
            else if (isExponent)
            {
                // floatChar holds three characters, so an exponent longer than three characters,
                // such as "-100", overflows it.
                floatChar[exponentIndex] = charArray[exponentI];
                exponentIndex++;
            }
        }

        // This 1 is replaced whenever an 'E' is present, and it is only applied when one is, so a
        // value with no exponent is never scaled.
        int exponent = 1;
        if (isExponent)
        {
            endIndex = exponentEnd;
            exponent = BuildInt(floatChar, exponentIndex);
        }

        // add float values
        float fVal = 0;
        int charVal=0;
        float decimalVal = 1;
        // Walks the digits right to left, so each digit is weighted by the power of ten reached so
        // far. For "12.5", the '5' adds 5, then '.' divides by 10 to give 0.5 and resets the
        // weight, then '2' and '1' add 2 and 10, giving 12.5.
        for (int index = endIndex - 1; index >= 0; index--)
        {
            // <summary>
            // This is to avoid mis-typed input.
            // </summary>
            if (charArray[index] == '.')
            {
                // Dividing by the weight collected so far turns every digit read to the right of
                // the separator into a fraction. A second separator divides again by only the
                // digits read since the first one.
                fVal = fVal / decimalVal;
                decimalVal = 1;        // only multiply by the correct amount of tens (each numbers needs a specific amount...
            }
            else if (charArray[index] == ',')
            {
                fVal = fVal / decimalVal;
                decimalVal = 1;
            }
            else if (charArray[index] == '-')
                fVal = -fVal;
            else
            {
                // Any character other than a digit, '.', ',', '-' or 'E' still goes through this
                // subtraction and adds a wrong value instead of failing.
                charVal = charArray[index] - '0';    // convert from char to int
                fVal += charVal * decimalVal;    // add to counter
                decimalVal *= 10;   // increase power by one;
            }

        }

        if (isExponent)
        {
            decimalVal = (float)Math.Pow(10, exponent);
            fVal *= decimalVal;
        }

        return fVal;
    }

    public static float ReadFloat(ByteArray sr)
    {
        int index=0;
        ReadBytes(sr, ref index);

        return BuildFloat(readChars, index);
    }

    /// <summary>
    /// Deserialize: Converts the stream data from a structured array of data into single values.
    /// Slow-ish, since it works by increasing parse value.
    /// </summary>
    public static int BuildInt(char[] charArray, int endIndex)
    {
        // add float values
        int intVal = 0, charVal = 0;
        int decimalVal = 1;
        // Same right-to-left weighting as BuildFloat: "-42" adds 2, then 40, and the '-' negates
        // the sum to give -42. A long enough run of digits overflows int without any error.
        for (int index = endIndex - 1; index >= 0; index--)
        {
            if (charArray[index] == '-')
                intVal = -intVal;
            else
            {
                charVal = charArray[index] - '0';    // convert from char to int
                intVal += charVal * decimalVal;    // add to counter
                decimalVal *= 10;   // increase power by one;
            }

        }

        return intVal;
    }

    public static int ReadInt(ByteArray sr)
    {
        int index = 0;
        ReadBytes(sr, ref index);

        return BuildInt(readChars, index);
    }

    public static long ReadLong(ByteArray sr)
    {
        string myIntString = ReadString(sr);

        CultureInfo usCulture = new CultureInfo("en-US", false);

        return Convert.ToInt64(myIntString, usCulture);
    }

    public static bool ReadBool(ByteArray sr)
    {
        int index=0;
        char[] charArray = ReadBytes(sr, ref index);

        if (charArray[0] == falseChar)  // we're looking for 'False' (compressed += 'F')
            return false;

        return true;
    }

    public static Vector2 ReadVector2(ByteArray sr)
    {
        float x = AnimNode.ReadFloat(sr);
        float y = AnimNode.ReadFloat(sr);

        return new Vector2(x, y);
    }

    public static string ReadString(ByteArray sr)
    {
        return ReadBytesAsString(sr);
    }

    static int readCharsMax = 256;
    static public char[] readChars = new char[readCharsMax];
    static char[] floatChar = new char[3];
    static char slashR = '\r';

    public static string ReadBytesAsString(ByteArray sr)
    {
        // Returns null once the whole buffer has been consumed. This is the end-of-data signal for
        // loaders.
        if (sr.arrayIndex == sr.maxBytes)
            return null;

        // <summary>
        // copy input up to settings.  Note:  This is static, so writing new chars directly
        // doesn't create garbage!
        // </summary>
        int cpChar = 0;

        bool endedOnSlashR = false;

        // Stops at 256 characters even if no line end has been found. In that case neither '\n'
        // nor '\r' is in readChars, IndexOf returns -1, and Remove throws.
        while (cpChar < readCharsMax)
        {
            // Each byte is widened straight to a char, so only single-byte (ASCII) text comes back
            // intact. Multi-byte UTF-8 sequences arrive as separate chars.
            readChars[cpChar]=(char)sr.array[sr.arrayIndex];
            sr.arrayIndex++;
            // we'll break at either one '\n' or '\r\n' (both popular line reads, but differing in long-term OS files)
            if (readChars[cpChar] == '\n')
                break;
            else if (readChars[cpChar] == slashR)
            {
                endedOnSlashR = true;
                break;
            }

            cpChar++;
        }

        // done??
        string fullString = new string(readChars);

        // \r\n
        int endIndex;
        if (endedOnSlashR)
        {
            endIndex = fullString.IndexOf(slashR);

            // After a '\r', a following '\n' is swallowed too, so both "\n" and "\r\n" endings
            // leave the reader at the start of the next line.
            if (sr.array[sr.arrayIndex] == '\n')
                sr.arrayIndex++;
        }
        else
            endIndex = fullString.IndexOf('\n');

        int length = fullString.Length;
        fullString = fullString.Remove(endIndex, length - endIndex);

        return fullString;
    }

    public static char[] ReadBytes(ByteArray sr, ref int index)
    {
        // <summary>
        // copy input up to settings.  Note:  This is static, so writing new chars directly
        // doesn't create garbage!
        // </summary>
        index = 0;

        // Returns null at the end of the data, so callers that index the result, like ReadBool,
        // throw there.
        if (sr.arrayIndex == sr.maxBytes)
            return null;

        // The line ends at '\n' or '\r', but unlike ReadBytesAsString this does not skip the '\n'
        // of a "\r\n" pair. With "\r\n" endings the next read then returns an empty line.
        while (index < readCharsMax)
        {
            readChars[index] = (char)sr.array[sr.arrayIndex];
            sr.arrayIndex++;

            // as long as a string doesn't have one of these, it'll read properly
            if (readChars[index] == '\n' || readChars[index]==slashR)
                break;

            index++;
        }

        // The returned array is the shared static buffer, so it is overwritten by the next read.
        // Only the first index characters belong to this line.
        return readChars;
    }

    /// <summary>
    /// BuildFloat and ReadBool only look at the first character, so writing a single letter for
    /// true or false is enough.
    /// </summary>
    public static string falseString = "False";
    public static string falseStringShort = "F";
    public static string trueStringShort = "T";

    /// <summary>
    /// This is how we compress the 'False' (and eventually true) strings.
    /// Since only the (f)irst and (t)hird letter needs to be checked to see what value to use,
    /// If we know what they are, we can add them both to the stream.
    /// </summary>
    public static char falseChar = 'F';
    public static char trueChar = 'T';

    #endregion
    #endregion

}
