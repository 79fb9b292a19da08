/*
 * Represents one joint in an animated hierarchy. Its own fields hold a transform (position, angle,
 * scale, tint, alpha, depth) local to its parent, and drawInfo holds the world transform computed
 * on each update. PosUpdateAnim and PosUpdateRefPose take the parent's world info, combine the
 * reference pose joint, channel data and the local values, and store the result in drawInfo, using
 * shared JointStatics scratch objects chosen by index. A joint can also be driven by a point of a
 * verlet chain. The class draws editor and game debug shapes, tests mouse hits, and saves and
 * loads its local values as a fixed sequence of records.
 */
using System;
using Microsoft.Xna.Framework;

public class Joint : AnimNode
{
    /// <summary>
    /// Base joint whose values start every animation update, before channel data and this joint's
    /// own values are added.
    /// </summary>
    public Joint refPoseJoint;
    
    protected AnimChannelList channelList;
    protected AnimChannelList layeredChannelList;
    protected AnimChannelList prevChannelList;
    
    public AnimChannelNode scratchNode;

    /// <summary>
    /// Static counter that gives each new joint its id; nothing in this class resets it.
    /// </summary>
    public static int nodeIdNum = 0;
    public AnimNode.NodeType nodeType;

    protected Scene drawNode;

    public JointSpaceInfo drawInfo;

    protected VerletNode verletChain;
    /// <summary>
    /// -1 means no verlet point; the Verlet* properties need verletChain to be set.
    /// </summary>
    protected int verletPointIndex = -1;

    /// <summary>
    /// When false, PosUpdateAnim still computes the animated result but leaves drawInfo unchanged.
    /// </summary>
    public bool useAnimData = true;
    protected bool isJointStart;

    public static float debugRad = 2;
    protected static float renderScaleMod = 1;

    public AnimChannelList ChannelList { get { return channelList; } set { channelList = value; } }
    public AnimChannelList LayeredChannelList { get { return layeredChannelList; } set { layeredChannelList = value; } }

    public AnimChannelList PrevChannelList { get { return prevChannelList; } set { prevChannelList = value; } }
    
    public Scene DrawNode { get { return drawNode; } set { drawNode = value; } }

    //Copy
    public override void Copy(AnimNode node)
    {
        // Copies only the local transform and the reference pose joint; channels, verlet link and
        // id stay as they are. The source records this joint in copyJustMade, so a caller can map
        // source joints to their copies.
        Joint copyNode = (Joint)node;
        pos = copyNode.pos;
        angle = copyNode.angle;
        scale = copyNode.scale;
        tint = copyNode.tint;
        alpha = copyNode.alpha;

        depth = copyNode.depth;

        refPoseJoint = copyNode.refPoseJoint;

        copyNode.copyJustMade = this;
        justCopiedTo = true;
    }

    public void ZeroOut()
    {
        // Sets neutral values for accumulation: additive fields become 0 and scale becomes 1, so
        // tint and alpha are 0 rather than their defaults of 1.
        pos = Vector2.Zero;
        angle = 0f;
        scale = Vector2.One;
        tint = Vector3.Zero;
        depth = 0f;
        alpha = 0f;
    }

    public void SubInfo(JointSpaceInfo jInfo){

        // Converts a world transform into one local to jInfo. Example with angle 0: jInfo pos
        // (10,0) and scale (2,2) with Pos (14,6) give diff (4,6) and Pos (2,3). Scale, Tint, Alpha
        // and Depth are divided or reduced in the same way.
        Vector2 diffPos = Pos - jInfo.pos;
        // With a zero scale the difference is only rotated. Otherwise it is divided by scale
        // before the rotation, undoing AddInfo's rotate then scale.
        Pos = MathHelp.RotateVector(diffPos, -1 * jInfo.angle);
        if (jInfo.scale != Vector2.Zero)
        {
            Pos = MathHelp.RotateVector(diffPos / jInfo.scale, -1 * jInfo.angle);
        }

        Angle = Angle - jInfo.angle;
        Scale = Scale / jInfo.scale;
        Tint = Tint - jInfo.tint;
        Alpha = Alpha - jInfo.alpha;
        Depth = Depth - jInfo.depth;
    }

    public void AddInfo(JointSpaceInfo jInfo)
    {
        // Local-to-world step: rotate by the parent angle, multiply by its scale, then offset.
        // With angle 0, scale (2,2) and pos (10,0), Pos (2,3) becomes (14,6), which reverses the
        // SubInfo example.
        Vector2 diffPos = MathHelp.RotateVector(Pos, jInfo.angle);
        diffPos *= jInfo.scale;
        Pos = diffPos + jInfo.pos;

        Angle = Angle + jInfo.angle;
        Scale = Scale * jInfo.scale;
        Tint = Tint + jInfo.tint;
        Alpha = Alpha + jInfo.alpha;
        Depth = Depth + jInfo.depth;
    }

    public void AddInfoNoTransform(JointSpaceInfo jInfo)
    {
        // Plain component sums with scale included: scale (1,1) plus (0.5,0) gives (1.5,1), where
        // AddInfo would multiply.
        Pos = Pos + jInfo.pos;

        Angle = Angle + jInfo.angle;
        Scale = Scale + jInfo.scale;
        Tint = Tint + jInfo.tint;
        Alpha = Alpha + jInfo.alpha;
        Depth = Depth + jInfo.depth;
    }

    public override void SetToWorldSpace()
    {
        // Bakes the current world transform into the local fields; they are only local again after
        // a SubInfo with a parent.
        pos = drawInfo.pos;
        angle = drawInfo.angle;
        scale = drawInfo.scale;
        tint = drawInfo.tint;
        alpha = drawInfo.alpha;
        depth = drawInfo.depth;
    }

    public void SetFromInfo(JointSpaceInfo newInfo)
    {
        if (newInfo != null)
        {
            pos = newInfo.pos;
            angle = newInfo.angle;
            scale = newInfo.scale;
            tint = newInfo.tint;
            depth = newInfo.depth;
            alpha = newInfo.alpha;
        }
    }

    //Tree and Channels

    public override AnimNode Parent
    {
        get
        {
            return parent;
        }

        set
        {
            // Reparenting keeps the joint where it is in world space. First the old Joint parent's
            // effect is removed by copying world values into the local fields, then the new Joint
            // parent's world info is subtracted. Both steps read drawInfo, so it must be current.
            // Under a parent that is not a Joint, the local fields keep the world values.
            if (parent != value)
            {
                if (parent != null && parent is Joint)
                {
                    SetToWorldSpace();
                }
                parent = value;
                if (parent is Joint)
                {
                    Joint parentJoint = (Joint)parent;
                    SubInfo(parentJoint.drawInfo);
                }
            }
        }
    }

    //Link Collision and Animation

    public VerletNode VerletChain { get { return verletChain; } set { verletChain = value; } }
    public int VerletPointIndex { get { return verletPointIndex; } set { verletPointIndex = value; } }

    public Vector2 GetVerletPoint()
    {
        // Reads the chain point at verletPointIndex; verletChain must be set.
        return verletChain.GetPointPos(verletPointIndex);
    }


    public void SetVerletChain(VerletNode vChain, int pointIndex)
    {
        verletChain = vChain;
        verletPointIndex = pointIndex;
    }

    /// <summary>
    /// These limits are stored on the chain and indexed by this joint's point, not kept on the
    /// joint.
    /// </summary>
    public float VerletAngleMin { get { return verletChain.GetAngleLimitMin(verletPointIndex); } set { verletChain.SetAngleLimitMin(verletPointIndex, value); } }

    public float VerletAngleMax { get { return verletChain.GetAngleLimitMax(verletPointIndex); } set { verletChain.SetAngleLimitMax(verletPointIndex, value); } }

    public float VerletAngleSign { get { return verletChain.GetAngleLimitSign(verletPointIndex); } set { verletChain.SetAngleLimitSign(verletPointIndex, value); } }

    //JointInfo

    public bool IsJointStart { get { return isJointStart; } set { isJointStart = value; } }

    //DrawInfo

    public void ExplicitSetDrawPos(Vector2 newPos)
    {
        // Writes the world position directly; the next PosUpdateAnim overwrites it unless
        // useAnimData is false.
        drawInfo.pos = newPos;
    }

    public Vector2 PosFromColl { get { return DrawPos; } 
        set {
            // A joint on a chain with no end anchor moves its chain point. Any other joint has the
            // value written into its local Pos.
            if (verletChain != null && verletChain.EndJointAnchor == null)
            {
                verletChain.SetPointPos(value, verletPointIndex);
            }
            else
            {
                Pos = value;
            }
        } }

    public override Vector2 DrawPos { get { return drawInfo.pos; } set { drawInfo.pos = value; } }
    public override float Angle { get { return angle; } set { angle = value; } }
    public Vector2 DrawScale { get { return drawInfo.scale; } }
    public override Vector2 Scale { get { return scale; } set { scale = value; } }

    //depth

    private float depth = 0f;

    public override float Depth { get { return depth; } set { depth = value; } }

    //Tint

    private Vector3 tint = Vector3.One;

    public override Vector3 Tint { get { return tint; } set { tint = value; } }
    /// <summary>
    /// Red, Green and Blue are the X, Y and Z of tint, which starts at (1,1,1).
    /// </summary>
    public float Red { get { return tint.X; } set { tint.X = value; } }
    public float Green { get { return tint.Y; } set { tint.Y = value; } }
    public float Blue { get { return tint.Z; } set { tint.Z = value; } }

    //alpha

    protected float alpha = 1f;

    public override float Alpha { get { return alpha; } set { alpha = value; } }

    public Joint copyJustMade;
    public bool justCopiedTo = false;

    //Constructor

    public Joint(Scene newDrawNode, Vector2 startPos, string nodeName) : base(nodeName)
    {
        // Ids come from the static counter and increase by one with each new joint.
        drawNode = newDrawNode;
        Pos = startPos;
        id = nodeIdNum;
        nodeIdNum++;

        drawInfo = new JointSpaceInfo((Joint)null);

        nodeType = AnimNode.NodeType.SINGLE;
    }

    public static void RecursiveFindSelectedJointAndChannel(AnimNode node, ref AnimNode retNode, AnimNode poseNode, ref AnimNode retPoseNode, AnimChannelList checkList, ref AnimChannelList retList)
    {
        // Walks the node, pose and channel trees in step through StartChild and Next, children
        // before siblings, and stops at the first selected node. It returns that node with the
        // pose node and channel list at the same place. The three trees must have the same shape,
        // and retNode must be null on entry, because the sibling step runs only while it is still
        // null.
        if (node != null)
        {
            if (node.Selected == true)
            {
                retNode = node;
                retPoseNode = poseNode;
                retList = checkList;
                return;
            }
            else
            {
                if (node.StartChild != null)
                {
                    RecursiveFindSelectedJointAndChannel(node.StartChild, ref retNode, poseNode.StartChild, ref retPoseNode, checkList.StartChild, ref retList);
                }

                if (retNode == null && node.Next != null)
                {
                    RecursiveFindSelectedJointAndChannel(node.Next, ref retNode, poseNode.Next, ref retPoseNode, checkList.Next, ref retList);
                }
            }
        }
    }

    //Drawing and Magic

    public void UpdateInfoFromAnimRefPose(JointSpaceInfo nInfo, float frameNum, int jointStaticIndex)
    {
        // Scratch objects are picked by jointStaticIndex and reused by every call with that index,
        // so their contents hold only until the next such call. Here the base is the reference
        // pose plus channel data at frameNum, with layered frame 0 and no blend, merged into
        // nInfo.
        JointStatics jStatics = JointSpaceInfo.jointStatics[jointStaticIndex];

        jStatics.updateInfoFromAnimRefPose_baseInfo.Set(refPoseJoint);

        jStatics.updateInfoFromAnimRefPose_baseInfo.AddAnimDataNoTransform(this, frameNum, 0, null, jointStaticIndex);


        nInfo.AddInfoNew(this, jStatics.updateInfoFromAnimRefPose_baseInfo);
    }

    public void PosUpdateRefPose(JointSpaceInfo addInfo, float frameNum, int jointStaticIndex)
    {
        // Joints on a verlet chain keep their drawInfo here; only free joints take the reference
        // pose result.
        if (verletChain == null)
        {
            JointStatics jStatics = JointSpaceInfo.jointStatics[jointStaticIndex];

            jStatics.posUpdateRefPose_nInfo.Set(addInfo);

            UpdateInfoFromAnimRefPose(jStatics.posUpdateRefPose_nInfo, frameNum, jointStaticIndex);

                drawInfo.Set(jStatics.posUpdateRefPose_nInfo);
        }
    }

    public void UpdateInfoFromAnim(JointSpaceInfo nInfo, float frameNum, float layeredFrameNum, AnimBlend animBlend, int jointStaticIndex)
    {
        JointStatics jStatics = JointSpaceInfo.jointStatics[jointStaticIndex];

        // Base order: reference pose, then channel data with layering and blend, then this joint's
        // own local values.
        jStatics.updateInfoFromAnim_baseInfo.Set(refPoseJoint);

        jStatics.updateInfoFromAnim_baseInfo.AddAnimDataNoTransform(this, frameNum, layeredFrameNum, animBlend, jointStaticIndex);
        jStatics.updateInfoFromAnim_baseInfo.AddJointNoTransform(this);

        // For a chain joint, the chain updates the joint first. The base position and angle are
        // then replaced by the joint's Pos and Angle as read after that update, while scale and
        // the other values keep the animated result.
        if (VerletChain != null)
        {
            VerletChain.UpdateDrawInfo(this);
            jStatics.updateInfoFromAnim_baseInfo.pos = Pos;
            jStatics.updateInfoFromAnim_baseInfo.angle = Angle;
        }

        nInfo.AddInfoNew(this, jStatics.updateInfoFromAnim_baseInfo);
    }

    public void PosUpdateAnim(JointSpaceInfo addInfo, float frameNum, float layeredFrameNum, AnimBlend animBlend, int jointStaticIndex)
    {
        JointStatics jStatics = JointSpaceInfo.jointStatics[jointStaticIndex];

        jStatics.posUpdateAnim_nInfo.Set(addInfo);

        UpdateInfoFromAnim(jStatics.posUpdateAnim_nInfo, frameNum, layeredFrameNum, animBlend, jointStaticIndex);

        // With useAnimData false the result is dropped and drawInfo keeps what it held, such as a
        // position from ExplicitSetDrawPos.
        if (useAnimData == true)
        {
            drawInfo.Set(jStatics.posUpdateAnim_nInfo);
        }

    }

    //debug draw

    public override void DebugDrawConnect(DebugDraw ddraw, Joint connectNode, Vector3 drawColor)
    {
        // Draws a wedge from this joint toward connectNode. radVect, turned 90 degrees from the
        // direction between the two joints, gives two base points on either side of this joint,
        // and each is joined to the other joint's position.
        Vector2 radVect = new Vector2(DebugRenderScaleX(drawInfo), 0);
        Vector2 diffVect = connectNode.drawInfo.pos - drawInfo.pos;
        float diffAngle = (float)((Math.Atan2(diffVect.Y, diffVect.X) + (Math.PI / 2)));
        radVect = MathHelp.RotateVector(radVect, diffAngle);

        ddraw.DrawLine(radVect + drawInfo.pos, connectNode.drawInfo.pos, drawColor);

        Vector2 flipVect = MathHelp.RotateVector(radVect, (float)Math.PI);
        ddraw.DrawLine(flipVect + drawInfo.pos, connectNode.drawInfo.pos, drawColor);
    }

    public void DebugDraw(DebugDraw ddraw, Vector3 useColor, bool drawSelected, bool drawConnection)
    {
        if (drawOn == true)
        {
            if (drawSelected == true)
            {
                ddraw.DrawCircle(drawInfo.pos, DebugRenderScaleX(drawInfo), drawInfo.tint);
            }
            else
            {
                ddraw.DrawCircle(drawInfo.pos, DebugRenderScaleX(drawInfo), useColor);
            }

            

            if (drawConnection == true && parent is Joint)
            {
                // ParentSelected is recomputed on each draw from the parent, so selection marks a
                // whole subtree when parents are drawn before their children.
                ParentSelected = false;
                Joint parentJoint = (Joint)parent;

                if (parentJoint.Selected == true || parentJoint.ParentSelected == true)
                {
                    ParentSelected = true;
                }

                Vector3 lineColor;
                if (drawSelected == true)
                {
                    lineColor = ParentSelected == true ? colorParentSelected : useColor;
                }
                else
                {
                    lineColor = useColor;
                }

                parentJoint.DebugDrawConnect(ddraw, this, lineColor);
            }

            if (Selected == true && drawSelected!=false)
            {
                DebugDrawSelected(ddraw, drawInfo, colorSelected);
            }
            else if (PossibleSelection == true)
            {
                if (drawSelected == true)
                {
                    DebugDrawSelected(ddraw, drawInfo, colorPossibleSelection);
                }
            }

            if (drawSelected == true)
            {

                // flipModA is -1 when exactly one scale axis is mirrored (a value of 0 counts as
                // mirrored), and the drawn angle is then negated: scale (-1,1) with angle 0.5
                // draws the axes at -0.5. The X axis line uses color Vector3.UnitX and the Y axis
                // line, a quarter turn later, uses Vector3.UnitY.
                float flipModA = drawInfo.scale.X > 0 ? 1f : -1f;
                flipModA *= drawInfo.scale.Y > 0 ? 1f : -1f;
                Vector2 radVect = new Vector2(DebugRenderScaleX(drawInfo) * (float)Math.Cos(flipModA * drawInfo.angle) + drawInfo.pos.X, DebugRenderScaleX(drawInfo) * (float)Math.Sin(flipModA * drawInfo.angle) + drawInfo.pos.Y);
                ddraw.DrawLine(drawInfo.pos, radVect, Vector3.UnitX);

                radVect = new Vector2(DebugRenderScaleY(drawInfo) * (float)Math.Cos((flipModA * drawInfo.angle) + (Math.PI / 2)) + drawInfo.pos.X, DebugRenderScaleY(drawInfo) * (float)Math.Sin((flipModA * drawInfo.angle) + (Math.PI / 2)) + drawInfo.pos.Y);
                ddraw.DrawLine(drawInfo.pos, radVect, Vector3.UnitY);
            }
        }
    }

    public void DebugDrawGame(DebugDraw ddraw, Vector3 useColor, bool drawSelected, bool drawConnection)
    {
        if (drawOn == true)
        {
            // The game view always draws a white circle and ignores the selection styles, but it
            // still updates ParentSelected.
            ddraw.DrawCircle(drawInfo.pos, DebugRenderScaleX(drawInfo), Vector3.One);



            if (drawConnection == true && parent is Joint)
            {
                ParentSelected = false;
                Joint parentJoint = (Joint)parent;

                if (parentJoint.Selected == true || parentJoint.ParentSelected == true)
                {
                    ParentSelected = true;
                }

                parentJoint.DebugDrawConnect(ddraw, this, useColor);
            }

        }
    }

    public void DebugDrawSelected(DebugDraw ddraw, JointSpaceInfo jInfo, Vector3 color)
    {
        float flipMod = drawInfo.scale.X > 0 ? 1f : -1f;
        flipMod *= drawInfo.scale.Y > 0 ? 1f : -1f;
        ddraw.DrawRect(jInfo.pos, DebugRenderScaleX(jInfo) + selectedRad, DebugRenderScaleY(jInfo) + selectedRad, flipMod * jInfo.angle, color);
    }

    public float DebugRenderScaleX(JointSpaceInfo jInfo)
    {
        // The radius grows with absolute scale: scale X -3 gives 1 * 3 + 2 = 5 with the default
        // modifier and debugRad.
        return (renderScaleMod * Math.Abs(jInfo.scale.X)) + debugRad;
    }

    public float DebugRenderScaleY(JointSpaceInfo jInfo)
    {
        return (renderScaleMod * Math.Abs(jInfo.scale.Y)) + debugRad;
    }

    public override bool MouseTouching(GameMouse gameMouse, CamInfo camInfo)
    {
        if (drawOn == true)
        {
            // Only drawn joints can be hit; camInfo.ScreenPos converts the mouse position before
            // the distance from drawInfo.pos is measured.
            Vector2 mouseVect = drawInfo.pos - camInfo.ScreenPos(gameMouse.pos);
            float mouseSize = mouseVect.Length();

            // Hit test uses only debugRad plus half the cursor size divided by zoom, so it
            // ignores joint scale.
            if (mouseSize < debugRad + gameMouse.halfSize.X / camInfo.Zoom)
            {
                return true;
            }
        }

        return false;
    }

    public static void SaveId(System.IO.FileStream fs, Joint saveJoint, float version)
    {
        // Writes -1 for no joint, the same value that CollGroup tests LoadedBindJointId against.
        if (saveJoint == null)
        {
            int nullVal = -1;
            AddTextLine(fs, nullVal.ToString());
        }
        else
        {
            AddTextLine(fs, saveJoint.id.ToString());
        }
    }

    public override void Save(System.IO.FileStream fs, float version)
    {
        // Record order: node type, id, box text, draw flag, expander state, angle, position X and
        // Y, scale X and Y, red, green, blue, alpha. Load must read the same order; depth and
        // refPoseJoint are not written.
        AddTextLine(fs, ((int)nodeType).ToString());
        AddTextLine(fs, id.ToString());
        AddTextLine(fs, nodeBox.Text);
        AddTextLine(fs, DrawOn.ToString());
        bool expanderOn = false;
        if (nodeBox.Expander != null)
        {
            expanderOn = nodeBox.Expander.ON;
        }
        AddTextLine(fs, expanderOn.ToString());

        AddTextLine(fs, Angle.ToString());
        AddTextLine(fs, Pos.X.ToString());
        AddTextLine(fs, Pos.Y.ToString());

        AddTextLine(fs, Scale.X.ToString());
        AddTextLine(fs, Scale.Y.ToString());
        AddTextLine(fs, Red.ToString());
        AddTextLine(fs, Green.ToString());
        AddTextLine(fs, Blue.ToString());
        AddTextLine(fs, Alpha.ToString());

        return;
    }
    public override void Load(ByteArray sr, float version, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        // Load begins at the id, so the node type that Save writes first must already have been
        // read by the caller.
        id = ReadInt(sr);
        useAnimData = true;
        if (LowGame.allowTBoxes == true)
        {
            nodeBox.Text = ReadString(sr);
        }
        else
        {
            int temp = 0;
            ReadBytes(sr, ref temp);
        }
        DrawOn = ReadBool(sr);
        // The expander flag is read even when it cannot be applied, so the reads stay in Save's
        // order.
        bool expanderOn = ReadBool(sr);
        if (LowGame.allowTBoxes == true && nodeBox.Expander != null)
        {
            nodeBox.Expander.ON = expanderOn;
        }


        angle = ReadFloat(sr);
        Pos = ReadVector2(sr);
        Scale = ReadVector2(sr);
        Red = ReadFloat(sr);
        Green = ReadFloat(sr);
        Blue = ReadFloat(sr);
        Alpha = ReadFloat(sr);

        return;
    }

    public void SaveAnim(System.IO.FileStream fs, float version)
    {
        // channelList must be assigned; animation channels are saved apart from the joint record
        // above.
        channelList.Save(fs, version);
    }
    public void LoadAnim(ByteArray sr, float version, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        channelList.Load(sr, version, contentMan);
    }
}
