/*
 * Holds one editable drawing object as four child groups (a skeleton of joints, a quad mesh,
 * collision nodes and text nodes) and moves, tints and fades them as one unit. Setting Pos, Angle,
 * Scale, Depth, Tint or Alpha walks the mesh, collision and text trees and changes every node with
 * no bound joint by the difference between the new and old value, so unbound nodes keep their
 * offset from the scene. Editor behaviour stays off until InitWithObjEditor is called; that call
 * links the tree boxes and turns on editor updating, tool overlays and tool callbacks during Load.
 * Save writes version, iteration, camera, skin list, skeleton, mesh, verlet, collision and text in
 * that order, and LoadHeader plus Load read them back in the same order. Static fields hold the
 * game, the reference pose and the content manager, which the content type readers use when no
 * scene instance is at hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xna = Microsoft.Xna.Framework;

using TaltaNex;

public class ObjScene : Scene
{
    /// <summary>
    /// Reference pose read by AnimTypeReader to build each clip's tree and connect its channels.
    /// </summary>
    public static Skeleton publicRefPose = null;
    /// <summary>
    /// Shared game object: each new scene takes it as its editor, and the type readers take their
    /// shared byte buffers from it.
    /// </summary>
    public static LowGame publicGame = null;
    /// <summary>
    /// Content manager handed to Load by DrawNodeTypeReader, so it must be set before the content
    /// pipeline reads a scene.
    /// </summary>
    private static ContentManager currentContentMan = null;
    /// <summary>
    /// Height in pixels of the top UI strip; it is used by DrawBorderTop, MouseInWorkScene and the
    /// node box position.
    /// </summary>
    public static float borderTop = 100f;
    /// <summary>
    /// Width in pixels of the left UI strip; it is used by DrawBorderLeft and MouseInWorkScene.
    /// </summary>
    public static float borderLeft = 120f;
    public static float nodeBoxOffsetX = 25f;
    public static float nodeBoxOffsetY = 50f;
    /// <summary>
    /// Colour of both UI border strips.
    /// </summary>
    public static Vector3 borderColor = new Vector3(0.2f, 0.2f, 0.2f);
    /// <summary>
    /// Outline colour of the fixed 640 by 480 screen rectangle drawn in the editor grid.
    /// </summary>
    public static Vector3 screenBoxColor = new Vector3(0.4f, 0.2f, 0.2f);
    public static ContentManager CurrentContentMan
    {
        get { return currentContentMan; }
        set { currentContentMan = value; }
    }
    /// <summary>
    /// False after construction and set to true only by InitWithObjEditor; it gates editor updates,
    /// overlays, tool callbacks and camera easing.
    /// </summary>
    private bool editorInUse;

    float depth;
    Vector3 tint;
    protected float alpha;

    Skeleton skeleton;
    Mesh mesh;
    CollGroup collGroup;
    TextGroup textGroup;

    /// <summary>
    /// Walks a first-child/next-sibling tree depth first, so one call on a group's start node
    /// reaches every node under and beside it. Only nodes with no BindJoint get the delta, because
    /// bound nodes are skipped here. Example: the scene moves from (0,0) to (10,5), so an unbound
    /// node at (3,3) ends at (13,8).
    /// </summary>
    private void RecursiveNonBindUpdateSetPos(AnimNode node, Vector2 newVal, Vector2 oldVal)
    {
        if (node.BindJoint == null)
        {
            node.Pos = node.Pos + (newVal - oldVal);
        }

        if (node.StartChild != null)
        {
            RecursiveNonBindUpdateSetPos(node.StartChild, newVal, oldVal);
        }

        if (node.Next != null)
        {
            RecursiveNonBindUpdateSetPos(node.Next, newVal, oldVal);
        }
    }

    /// <summary>
    /// Rescales unbound nodes by the ratio of new to old scale, component by component. Example:
    /// old (2,2), new (4,1), node scale (1,3) becomes (0.5,1.5) after the division and (2,1.5)
    /// after the multiplication.
    /// </summary>
    private void RecursiveNonBindUpdateSetScale(AnimNode node, Vector2 newVal, Vector2 oldVal)
    {
        if (node.BindJoint == null)
        {
            node.Scale = node.Scale / oldVal;
            node.Scale = node.Scale * newVal;
        }

        if (node.StartChild != null)
        {
            RecursiveNonBindUpdateSetScale(node.StartChild, newVal, oldVal);
        }

        if (node.Next != null)
        {
            RecursiveNonBindUpdateSetScale(node.Next, newVal, oldVal);
        }
    }

    /// <summary>
    /// Same walk as the position version, adding the angle change to each unbound node.
    /// </summary>
    private void RecursiveNonBindUpdateSetAngle(AnimNode node, float newVal, float oldVal)
    {
        if (node.BindJoint == null)
        {
            node.Angle = node.Angle + (newVal - oldVal);
        }

        if (node.StartChild != null)
        {
            RecursiveNonBindUpdateSetAngle(node.StartChild, newVal, oldVal);
        }

        if (node.Next != null)
        {
            RecursiveNonBindUpdateSetAngle(node.Next, newVal, oldVal);
        }
    }

    /// <summary>
    /// Same walk, adding the depth change to each unbound node.
    /// </summary>
    private void RecursiveNonBindUpdateSetDepth(AnimNode node, float newVal, float oldVal)
    {
        if (node.BindJoint == null)
        {
            node.Depth = node.Depth + (newVal - oldVal);
        }

        if (node.StartChild != null)
        {
            RecursiveNonBindUpdateSetDepth(node.StartChild, newVal, oldVal);
        }

        if (node.Next != null)
        {
            RecursiveNonBindUpdateSetDepth(node.Next, newVal, oldVal);
        }
    }

    /// <summary>
    /// Same walk, adding the per-channel tint change to each unbound node, so a node tinted
    /// differently from the scene keeps that difference.
    /// </summary>
    private void RecursiveNonBindUpdateSetTint(AnimNode node, Vector3 newVal, Vector3 oldVal)
    {
        if (node.BindJoint == null)
        {
            node.Tint = node.Tint + (newVal - oldVal);
        }

        if (node.StartChild != null)
        {
            RecursiveNonBindUpdateSetTint(node.StartChild, newVal, oldVal);
        }

        if (node.Next != null)
        {
            RecursiveNonBindUpdateSetTint(node.Next, newVal, oldVal);
        }
    }

    /// <summary>
    /// Same walk, adding the alpha change to each unbound node.
    /// </summary>
    private void RecursiveNonBindUpdateSetAlpha(AnimNode node, float newVal, float oldVal)
    {
        if (node.BindJoint == null)
        {
            node.Alpha = node.Alpha + (newVal - oldVal);
        }

        if (node.StartChild != null)
        {
            RecursiveNonBindUpdateSetAlpha(node.StartChild, newVal, oldVal);
        }

        if (node.Next != null)
        {
            RecursiveNonBindUpdateSetAlpha(node.Next, newVal, oldVal);
        }
    }

    public override Vector2 Pos
    {
        get { return pos; }
        set
        {
            // The old value is kept before the assignment because the trees receive only the
            // difference between new and old.
            Vector2 oldVal = pos;
            pos = value;

            ////This call is vital for proper security of the core joints
            if (QuadMesh.QuadStart != null)
            {
                RecursiveNonBindUpdateSetPos(QuadMesh.QuadStart, pos, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (CollNodes.CollStart != null)
            {
                RecursiveNonBindUpdateSetPos(CollNodes.CollStart, pos, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (TextNodes.TextStart != null)
            {
                RecursiveNonBindUpdateSetPos(TextNodes.TextStart, pos, oldVal);
            }
        }
    }

    public override float Angle
    {
        get { return angle; }
        set
        {
            float oldVal = angle;
            angle = value;

            ////This call is vital for proper security of the core joints
            if (QuadMesh.QuadStart != null)
            {
                RecursiveNonBindUpdateSetAngle(QuadMesh.QuadStart, angle, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (CollNodes.CollStart != null)
            {
                RecursiveNonBindUpdateSetAngle(CollNodes.CollStart, angle, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (TextNodes.TextStart != null)
            {
                RecursiveNonBindUpdateSetAngle(TextNodes.TextStart, angle, oldVal);
            }
        }
    }

    public override Vector2 Scale
    {
        get { return scale; }
        set
        {
            // The old scale is kept so the walk can divide it out before it multiplies in the new
            // one.
            Vector2 oldVal = scale;
            scale = value;

            ////This call is vital for proper security of the core joints
            if (QuadMesh.QuadStart != null)
            {
                RecursiveNonBindUpdateSetScale(QuadMesh.QuadStart, scale, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (CollNodes.CollStart != null)
            {
                RecursiveNonBindUpdateSetScale(CollNodes.CollStart, scale, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (TextNodes.TextStart != null)
            {
                RecursiveNonBindUpdateSetScale(TextNodes.TextStart, scale, oldVal);
            }
        }
    }

    public override float Depth
    {
        get { return depth; }
        set
        {
            float oldVal = depth;
            depth = value;

            ////This call is vital for proper security of the core joints
            if (QuadMesh.QuadStart != null)
            {
                RecursiveNonBindUpdateSetDepth(QuadMesh.QuadStart, depth, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (CollNodes.CollStart != null)
            {
                RecursiveNonBindUpdateSetDepth(CollNodes.CollStart, depth, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (TextNodes.TextStart != null)
            {
                RecursiveNonBindUpdateSetDepth(TextNodes.TextStart, depth, oldVal);
            }
        }
    }
    
    public override Vector3 Tint
    {
        get { return tint; }
        set
        {
            Vector3 oldVal = tint;
            tint = value;

            ////Root is just a pretty picture of drawnode, allow change of tint
            if (Skel.JointStart != null && LowGame.isEditor)
            {
                Skel.JointStart.Tint -= oldVal;
                Skel.JointStart.Tint += tint;
            }

            ////This call is vital for proper security of the core joints
            if (QuadMesh.QuadStart != null)
            {
                RecursiveNonBindUpdateSetTint(QuadMesh.QuadStart, tint, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (CollNodes.CollStart != null)
            {
                RecursiveNonBindUpdateSetTint(CollNodes.CollStart, tint, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (TextNodes.TextStart != null)
            {
                RecursiveNonBindUpdateSetTint(TextNodes.TextStart, tint, oldVal);
            }
        }
    }

    public float Red
    {
        get { return tint.X; }
        // Goes through the Tint setter rather than the field, so the change also reaches the node
        // trees.
        set { Tint = new Vector3(value, tint.Y, tint.Z); }
    }
    public float Green
    {
        get { return tint.Y; }
        set { Tint = new Vector3(tint.X, value, tint.Z); }
    }
    public float Blue
    {
        get { return tint.Z; }
        set { Tint = new Vector3(tint.X, tint.Y, value); }
    }

    public override float Alpha
    {
        get { return alpha; }
        set
        {
            float oldVal = alpha;
            alpha = value;

            ////Root is just a pretty picture of drawnode, allow change of alpha
            if (Skel.JointStart != null && LowGame.isEditor)
            {
                Skel.JointStart.Alpha -= oldVal;
                Skel.JointStart.Alpha += alpha;
            }

            ////This call is vital for proper security of the core joints
            if (QuadMesh.QuadStart != null)
            {
                RecursiveNonBindUpdateSetAlpha(QuadMesh.QuadStart, alpha, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (CollNodes.CollStart != null)
            {
                RecursiveNonBindUpdateSetAlpha(CollNodes.CollStart, alpha, oldVal);
            }

            ////This call is vital for proper security of the core joints
            if (TextNodes.TextStart != null)
            {
                RecursiveNonBindUpdateSetAlpha(TextNodes.TextStart, alpha, oldVal);
            }
        }
    }

    /// <summary>
    /// Blend is only on Mesh, not on the hierarchy
    /// </summary>
    public virtual Xna.Graphics.Blend BlendMode
    {
        // Set-only; it changes the mesh tree and leaves the collision, text and skeleton groups
        // alone.
        set
        {
            if (QuadMesh.QuadStart != null)
            {
                Mesh.RecursiveSetBlendMode(QuadMesh.QuadStart, value);
            }
        }
    }

    public Skeleton Skel
    {
        get { return skeleton; }
        set { skeleton = value; }
    }

    public Mesh QuadMesh
    {
        get { return mesh; }
        set { mesh = value; }
    }

    public CollGroup CollNodes
    {
        get { return collGroup; }
        set { collGroup = value; }
    }

    public TextGroup TextNodes
    {
        get { return textGroup; }
        set { textGroup = value; }
    }

    public ObjScene(LowGame newEditor, String nodeName)
        : base(newEditor, nodeName)
    {
        // White tint and full alpha are the starting values, so the first setter call measures its
        // delta from these.
        tint = Vector3.One;
        alpha = 1f; //opaque

        // These versions are written by Save and handed to every group's Save call.
        oldfileVersion = 0.30f;
        fileVersion = 0.31f;

        // The scene's editor is always the static game object, whatever newEditor holds.
        editor = publicGame;

        skeleton = new Skeleton("Skeleton");
        mesh = new Mesh("Mesh");
        collGroup = new CollGroup("Collision");
        textGroup = new TextGroup("Text");

        // Each group is attached under the scene here, and the groups are created in the order
        // Save writes them.
        Child = skeleton;
        Child = mesh;
        Child = collGroup;
        Child = textGroup;

        editorInUse = false;
    }

    /// <summary>
    /// Name and fonts and strings are diff. than the copy constructor
    /// </summary>
    public void InitWithObjEditor()
    {
        // From here on, Update, EditorDraw and Load take their editor paths for this scene.
        editorInUse = true;

        // Chains the four group boxes as siblings under the scene box, so the tree view lists
        // skeleton, mesh, collision and text in that order.
        nodeBox.Child = skeleton.nodeBox;
        skeleton.nodeBox.Next = mesh.nodeBox;
        mesh.nodeBox.Next = collGroup.nodeBox;
        collGroup.nodeBox.Next = textGroup.nodeBox;

        // Coordinates are centred on the viewport with Y up. Example: on an 800 by 600 viewport
        // the box sits at (25 - 400, -100 + 300) = (-375, 200).
        nodeBox.Pos = new Xna::Vector2(nodeBoxOffsetX - 0.5f * editor.graphics.GraphicsDevice.Viewport.Width,
                                -borderTop + 0.5f * editor.graphics.GraphicsDevice.Viewport.Height);
    }

    /// <summary>
    /// Rebuilds this scene from source in the same order as Save: skin names, then skeleton, mesh,
    /// verlet, collision and text. newThreadIndex goes only to the skeleton copy.
    /// </summary>
    public void Copy(ObjScene source, ContentManager contentMan, int newThreadIndex)
    {
        foreach (TextureFileName tex in source.textureFileList)
        {
            // Only the file names are appended, after any skins this scene already has.
            AddNewSkin(tex.fileName);
        }

        Skel.CopySkel(source.Skel, newThreadIndex);
        QuadMesh.Copy(source.QuadMesh, editor.graphics, contentMan, editor.fileMan, editor.worldMatrix, editor.viewMatrix, editor.projectionMatrix);
        Skel.CopyVerlet(source.Skel);
        CollNodes.Copy(source.CollNodes);
        TextNodes.Copy(source.TextNodes);
    }

    public void OverrideHitFlags(int newHitFlags)
    {
        CollNodes.OverrideHitFlags(newHitFlags);
    }

    public void AddHitFlags(int newHitFlags)
    {
        CollNodes.AddHitFlags(newHitFlags);
    }

    /// <summary>
    /// Searches only the skeleton, starting at its root joint; mesh, collision and text nodes are
    /// not searched.
    /// </summary>
    public override void FindJoint(int id, ref AnimNode joint)
    {
        AnimNode.RecursiveFindNodeById(Skel.JointStart, id, ref joint);
    }

    public void AddNewSkin(String newPath)
    {
        // The new name is appended, so its list position becomes the texture slot that SetSkin and
        // DeleteSkin address.
        TextureFileName newTexName = new TextureFileName(newPath);
        textureFileList.Add(newTexName);
    }

    /// <summary>
    /// Walks the skin list counting positions until checkIndex is reached; an index past the end
    /// changes nothing. The matching entry gets the new name, and the mesh tree gets the new path
    /// for that slot.
    /// </summary>
    public void SetSkin(String oldPath, String newPath, int checkIndex, ContentManager contentMan)
    {
        int count = 0;
        foreach (TextureFileName tex in textureFileList)
        {
            if (checkIndex == count)
            {
                tex.fileName = newPath;
                if (QuadMesh.QuadStart != null)
                {
                    Mesh.RecursiveSetTexturePath(QuadMesh.QuadStart, editor, newPath, count, true, false, contentMan);
                }
                break;
            }
            count++;
        }
    }

    /// <summary>
    /// Finds the entry at checkIndex and sends an empty path for that slot to the mesh tree before
    /// removing the entry. Removing from the list mid-foreach is followed at once by break, so the
    /// enumerator is never advanced after the change. Entries after it move down one position.
    /// </summary>
    public void DeleteSkin(String delPath, int checkIndex, ContentManager contentMan)
    {
        int count = 0;
        foreach (TextureFileName tex in textureFileList)
        {
            if (checkIndex == count)
            {
                if (QuadMesh.QuadStart != null)
                {
                    Mesh.RecursiveSetTexturePath(QuadMesh.QuadStart, editor, "", count, true, false, contentMan);
                }
                textureFileList.Remove(tex);
                break;
            }
            count++;
        }
    }

    private void DrawBorderTop(GraphicsDeviceManager graphics)
    {
        // colorSquare is a shared static, so size, colour, alpha and position are all set again
        // before each draw.
        LowGame.colorSquare.HalfSize = new Vector2(0.5f * graphics.GraphicsDevice.Viewport.Width, 0.5f * borderTop);
        LowGame.colorSquare.color = borderColor;
        LowGame.colorSquare.alpha = 1f;

        // Centre of the strip. Example: with a 600-high viewport and a 100 border, the centre Y is
        // 300 - 50 = 250, so the strip spans 200 to 300 along the top edge.
        LowGame.colorSquare.Pos = new Vector2(0f, 0.5f * graphics.GraphicsDevice.Viewport.Height - 0.5f * borderTop);
        LowGame.colorSquare.Draw(graphics, Xna::Vector2.Zero, 1f);
    }

    private void DrawBorderLeft(GraphicsDeviceManager graphics)
    {
        LowGame.colorSquare.HalfSize = new Vector2(0.5f * borderLeft, 0.5f * graphics.GraphicsDevice.Viewport.Height);
        LowGame.colorSquare.color = borderColor;
        LowGame.colorSquare.alpha = 1f;

        // Example: with an 800-wide viewport and a 120 border, the centre X is 60 - 400 = -340, so
        // the strip spans -400 to -280 along the left edge.
        LowGame.colorSquare.Pos = new Vector2(0.5f * borderLeft - 0.5f * graphics.GraphicsDevice.Viewport.Width, 0f);
        LowGame.colorSquare.Draw(graphics, Xna::Vector2.Zero, 1f);
    }

    public void UpdateSkelObjEditor(FrameTime frameTime)
    {
        if (editorInUse)
        {
            // While the animation tool is active the skeleton is not stepped at all.
            if (editor.AnimToolActive())
            {
                return;
            }
            
            float step = frameTime.GetStep();
            if (editor != null)
            {
                if (!editor.AllowVerletUpdate())
                {
                    // With verlet updates disabled, the tree still updates with a zero step, so
                    // joints are refreshed without the simulation advancing.
                    step = 0f;
                }
            }
            Skel.UpdateTreeEditor(0f, step, LowGame.editorThreadIndex);
        }
    }

    public void UpdateSkelLevelEditor(FrameTime frameTime, int jointStaticIndex)
    {
        float step = frameTime.GetStep();
        Skel.UpdateTreeEditor(0f, step, LowGame.editorThreadIndex);
    }

    public void DrawPosCallback(AnimNode node)
    {
        Vector2 xy = node.Pos;
    }

    public void Update(GameMouse gameMouse, GraphicsDeviceManager graphics, FrameTime frameTime)
    {
        if (editorInUse)
        {
            // Only in the editor: node update first, then the tree view reacts to the mouse and
            // scrolls by the frame step.
            AnimNode.RecursiveUpdate(this, gameMouse, graphics, frameTime);
            TBox.UpdateTTree(gameMouse, nodeBox);
            TBox.ScrollTBox(nodeBox, gameMouse, frameTime.GetStep());
        }
    }

    public void GameDraw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        ////Want alpha on true all the time, mesh should ignore it if setting not true
        mesh.Draw(graphics, camInfo);
        textGroup.Draw(graphics, camInfo);
    }

    private void DebugDrawScreenBox(DebugDraw ddraw)
    {
        // Fixed 640 by 480 rectangle centred on the world origin, independent of the viewport
        // size.
        float height = 480;
        float width = 640;
        ddraw.DrawRect(Xna.Vector2.Zero, width, height, 0f, screenBoxColor);
    }

    public void EditorDraw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo, bool allowDrawGrid)
    {
        // The mesh draws inside an effect pass that is switched on and then off again; the text
        // draws afterwards, outside that pass.
        Quad.ResetGraphics();
        Quad.SetEffectPassOn(graphics);
        mesh.Draw(graphics, camInfo);
        Quad.SetEffectPassOff(graphics);

        textGroup.Draw(graphics, camInfo);

        if (allowDrawGrid)
        {
            ddraw.DrawGrid(graphics, Xna.Vector2.Zero);
            DebugDrawScreenBox(ddraw);
            // Queued debug lines are drawn and then cleared, so the grid's lines are not drawn
            // again in the later flushes.
            ddraw.DrawLineList(graphics, editor.viewMatrix, editor.projectionMatrix, camInfo.Pos, camInfo.Zoom);
            ddraw.ResetDraw();
        }

        if (editorInUse)
        {
            if (editor.AllowJointLines())
            {
                skeleton.DebugDraw(ddraw, AnimNode.colorWireframe, false, true);
                textGroup.DebugDraw(ddraw);
            }

            if (editor.AllowQuadLines())
            {
                mesh.DebugDraw(ddraw);
            }

            if (editor.AllowCollLines())
            {
                collGroup.DebugDraw(ddraw);
            }

            // Skeleton, text, quad and collision outlines that the editor allows are flushed
            // together in one call.
            ddraw.DrawLineList(graphics, editor.viewMatrix, editor.projectionMatrix, camInfo.Pos, camInfo.Zoom);
            ddraw.ResetDraw();

            //Draw ui in regular coords
            DrawBorderLeft(graphics);

            Vector2 scrollMax = Vector2.Zero;
            Vector2 scrollMin = Vector2.Zero;

            // The scroll outline is drawn only while the mouse is within the tree's scroll range;
            // GetScrollRange fills the two vectors used for its position and size.
            if (TBox.InScrollRange(nodeBox, editor.gameMouse))
            {
                TBox.GetScrollRange(nodeBox, editor.gameMouse, ref scrollMax, ref scrollMin);
                ddraw.DrawScreenRect(scrollMax, scrollMin.X, scrollMin.Y, 0f, TBox.scrollBoxOutlineColor);
            }

            ddraw.DrawLineList(graphics, editor.viewMatrix, editor.projectionMatrix, camInfo.Pos, camInfo.Zoom);
            ddraw.ResetDraw();

            //Draw ui in regular coords
            float startX = nodeBox.Pos.X;
            float startY = nodeBox.Pos.Y;
            // startY is passed by reference so the tree drawing can advance it row by row.
            TBox.DrawTTree(graphics, editor.gameMouse, nodeBox, startX, ref startY);

            // The top border is drawn last in this method.
            DrawBorderTop(graphics);
        }
    }

    public void DebugDrawLevEditor(DebugDraw ddraw, bool drawSkel, bool drawColl)
    {
        ////Skeleton is only used to manipulate groups 
        if (drawColl)
        {
            collGroup.DebugDrawLevEditor(ddraw);
        }
    }

    private void CalcBoundingBox(Vector2 max, Vector2 min)
    {
        max.X = 100f;
        max.Y = 100f;

        min.X = -100f;
        min.Y = -100f;
    }

    public bool MouseInWorkScene(GameMouse gameMouse, GraphicsDeviceManager graphics)
    {
        // True only when the mouse is below the top strip and right of the left strip. Example: on
        // an 800 by 600 viewport this means Y below 200 and X above -280.
        if (gameMouse.pos.Y < 0.5f * graphics.GraphicsDevice.Viewport.Height - borderTop)
        {
            if (gameMouse.pos.X > borderLeft - 0.5f * graphics.GraphicsDevice.Viewport.Width)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Get rid of nodes - without delete
    /// </summary>
    public void ClearOldSelected()
    {
        // Holding Left Shift keeps the earlier selection, so new picks add to it.
        if (!Keyboard.GetState().IsKeyDown(Keys.LeftShift))
        {
            AnimNode.RecursiveClearOldSelected(this);
        }
    }

    public void JointSoonDeleted(Joint delJoint)
    {
        // Runs while the joint still exists: every node bound to it in the whole scene is unbound
        // first, then the skeleton checks verlet links that use it.
        AnimNode.RecursiveUnbind(this, delJoint);
        Skel.CheckVerletUnbind(delJoint);
        if (delJoint.StartChild != null)
        {
            // Only the first child is passed, and it is cast to Joint.
            Skel.CheckVerletParentDelete((Joint)delJoint.StartChild);
        }
    }

    public void JointDeleted(Joint delJoint)
    {
        // delJoint is not used; each of the three groups runs its DeleteUnbind pass.
        QuadMesh.DeleteUnbind();
        collGroup.DeleteUnbind();
        textGroup.DeleteUnbind();
    }

    public override void Save(FileStream fs)
    {
        // The iteration line and the skin list are written in or out of the editor, as
        // LoadHeader always reads both.
        AnimNode.AddTextLine(fs, fileVersion.ToString());

        // The editor's save iteration is stored after the version and read back by LoadHeader into
        // iterVal.
        AnimNode.AddTextLine(fs, editor.EasySaverIteration.ToString());

        editor.camInfo.Save(fs);

        // The count comes before the names so LoadSkins knows how many strings to read.
        AnimNode.AddTextLine(fs, textureFileList.Count.ToString());

        foreach (TextureFileName tex in textureFileList)
        {
            AnimNode.AddTextLine(fs, tex.fileName);
        }

        // Group order is fixed and must match Load and Copy: skeleton, mesh, verlet, collision,
        // text.
        skeleton.Save(fs, fileVersion);
        mesh.Save(fs, fileVersion);
        skeleton.SaveVerlet(fs, fileVersion);
        collGroup.Save(fs, fileVersion);
        textGroup.Save(fs, fileVersion);
    }

    /// <summary>
    /// Coords will have wrong aspect ratio if you use different buffer size for editing and for drawing;
    /// always keep buffer the same for editing and game? or fix the aspect ratio in the shaders somehow?
    /// </summary>
    public static void LoadHeader(ByteArray sr, ref float loadFileVersion, ref int iterVal, ref CamInfo camInfo, ObjScene scene, bool keepSkins)
    {
        // Reads in the order Save wrote: version, iteration, camera, then the skin list.
        loadFileVersion = AnimNode.ReadFloat(sr);

        iterVal = AnimNode.ReadInt(sr);
        
        /// Setup camInfo
        bool allowEase = scene != null && scene.editorInUse;
        camInfo.Load(sr, allowEase);

        LoadSkins(sr, scene, keepSkins);
    }

    /// <summary>
    /// Reads the whole file into the shared skeleton buffer and parses only the header and the
    /// skeleton. keepSkins is false, so the skin names are read past and scene may be null.
    /// </summary>
    public static void LoadSkeleton(String fnamePath, ref Skeleton loadSkel, ObjScene scene, ContentManager contentMan)
    {
        using FileStream fs = new FileStream(fnamePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        BinaryReader sr = new BinaryReader(fs);

        // The file is read into the shared skeleton buffer. The skins are read but not kept.
        ByteCounter.ReadByteArray(publicGame.GetSkelByteArray(), sr, fnamePath);
        float loadFileVersion = 0f;
        int iterVal = 0;
        CamInfo camInfo = new CamInfo();

        LoadHeader(publicGame.GetSkelByteArray(), ref loadFileVersion, ref iterVal, ref camInfo, scene, false);

        // No tool callback is passed, so the loaded joints are not sent to a tool box.
        loadSkel.Load(publicGame.GetSkelByteArray(), loadFileVersion, null, contentMan);
        
        sr.Close();
    }

    /// <summary>
    /// Still need the editor reference to load the boxes
    /// </summary>
    private static void LoadSkins(ByteArray sr, ObjScene scene, bool keepValues)
    {
        // When keeping, the existing list is replaced, and the editor's skin tool list is cleared
        // as well if the editor is in use.
        if (keepValues)
        {
            scene.textureFileList = new List<TextureFileName>();
            if (scene.editorInUse)
            {
                scene.editor.SkinToolClearList();
            }
        }

        // Each name is read even when it is not kept, so the buffer moves past the skin list to
        // the group data.
        int size = AnimNode.ReadInt(sr);
        for (int i = 0; i < size; i++)
        {
            string readValue = AnimNode.ReadString(sr);
            if (keepValues)
            {
                if (scene.editorInUse)
                {
                    // In the editor, each name goes through the editor's skin tool instead of
                    // AddNewSkin.
                    scene.editor.SkinToolAddNewSkin(readValue);
                }
                else
                {
                    scene.AddNewSkin(readValue);
                }
            }
        }
    }

    public override void Load(ByteArray sr, ContentManager contentMan)
    {
        ////Load version and cam and other info
        float loadFileVersion = 0f;
        TBox.ONCallback jointCallback = null;
        TBox.ONCallback quadCallback = null;
        TBox.ONCallback collCallback = null;
        TBox.ONCallback textCallback = null;

        if (editorInUse)
        {
            // The editor's iteration is passed in and written back after the header is read.
            int iteration = editor.EasySaverIteration;
            LoadHeader(sr, ref loadFileVersion, ref iteration, ref editor.camInfo, this, true);
            editor.EasySaverIteration = iteration;

            // Callbacks are fetched only in the editor; outside it they stay null for every group
            // Load.
            jointCallback = editor.GetToolCallback(LowGame.TOOL_BOX.JOINT);
            quadCallback = editor.GetToolCallback(LowGame.TOOL_BOX.QUAD);
            collCallback = editor.GetToolCallback(LowGame.TOOL_BOX.COLL);
            textCallback = editor.GetToolCallback(LowGame.TOOL_BOX.TEXT);
        }
        else
        {
            int ignoredIteration = 0;
            // Outside the editor the iteration is read and dropped, but the camera still loads
            // into the editor's camInfo.
            LoadHeader(sr, ref loadFileVersion, ref ignoredIteration, ref editor.camInfo, this, true);
        }


        ////Load Skel
        skeleton.Load(sr, loadFileVersion, jointCallback, contentMan);

        ////Load Mesh 
        mesh.Load(sr, loadFileVersion, quadCallback, contentMan);

        ////Load Verlet 
        skeleton.LoadVerlet(sr, loadFileVersion, contentMan);

        ////Load Coll

        collGroup.Load(sr, loadFileVersion, collCallback, contentMan);

        ////Load Text

        textGroup.Load(sr, loadFileVersion, textCallback, contentMan);

        if (editorInUse)
        {
            // Once everything is loaded, the root joint becomes the selected node in the editor.
            editor.NewNodeSelected(skeleton.JointStart);
        }
    }
}
