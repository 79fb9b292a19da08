/*
 * A textured quad that can follow one joint or be stretched between two. Each of its four corners
 * has an offset record naming the joint that corner follows, so with two joints every corner
 * attaches to whichever joint was nearer when bound. Bind turns the quad's position, tint, alpha
 * and depth into values relative to the joint, Unbind adds them back, and SetVerts turns the
 * corners into six colored vertices on each call. Pos and Angle report world values, and their
 * setters are ignored while joints are bound. Save and Load add the second joint's id after the
 * base data, and Rebind looks up each corner's joint in the scene by its loaded id.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

public class QuadTwoJoint : Quad
{
    /// <summary>
    /// Second joint; it is used together with bindJoint, and Bind(Joint, Joint) decides which joint
    /// goes in which slot.
    /// </summary>
    protected Joint bindJointTwo = null;
    public override Joint BindJointTwo
    {
        get { return bindJointTwo; }
        set { bindJointTwo = value; }
    }
    /// <summary>
    /// Returns -1 when there is no second joint.
    /// </summary>
    public override int BindJointTwoId
    {
        get
        {
            if (bindJointTwo != null) return bindJointTwo.id;
            else return -1;
        }
    }
    /// <summary>
    /// Id of the second joint as read by Load, held apart from the joint reference, which Rebind
    /// sets.
    /// </summary>
    protected int loadedBindJointTwoId = -1;
    public override int LoadedBindJointTwoId
    {
        get { return loadedBindJointTwoId; }
        set { loadedBindJointTwoId = value; }
    }

    /// <summary>
    /// Builds the corner template from the texture size. Example: a 64 by 32 texture gives half
    /// sizes 32 and 16 and corners at (-32,16), (-32,-16), (32,16) and (32,-16). A null texture
    /// leaves the previous corners.
    /// </summary>
    public override Microsoft.Xna.Framework.Graphics.Texture2D SetTexture
    {
        set
        {
            base.SetTexture = value;
            texture = value;
            if (texture != null)
            {
                halfSize.X = (float)(0.5 * texture.Width);
                halfSize.Y = (float)(0.5 * texture.Height);

                vertPos[0] = new Microsoft.Xna.Framework.Vector2(-halfSize.X, halfSize.Y);
                vertPos[1] = new Microsoft.Xna.Framework.Vector2(-halfSize.X, -halfSize.Y);
                vertPos[2] = new Microsoft.Xna.Framework.Vector2(halfSize.X, halfSize.Y);
                vertPos[3] = new Microsoft.Xna.Framework.Vector2(halfSize.X, -halfSize.Y);
            }
        }
    }

    /// <summary>
    /// World position cached by the Pos getter and SetVerts; DrawPos returns it without
    /// recomputing.
    /// </summary>
    protected Vector2 drawPos;
    public override Vector2 DrawPos
    {
        get { return drawPos; }
    }
    /// <summary>
    /// With two joints, the local position is rotated by the direction from the first joint to the
    /// second and placed relative to the first joint. With one joint, it is rotated by that joint's
    /// angle. The getter also updates drawPos.
    /// </summary>
    public override Vector2 Pos
    {
        get
        {
            if (bindJoint != null && bindJointTwo != null)
            {
                float bindTwoAngle = BindTwoAngle();
                Vector2 deltaPos = MathHelp.RotateVector(pos, bindTwoAngle);
                drawPos = deltaPos + bindJoint.drawInfo.pos;
                return drawPos;
            }
            else if (bindJoint != null)
            {
                Vector2 deltaPos = MathHelp.RotateVector(pos, bindJoint.drawInfo.angle);
                drawPos = deltaPos + bindJoint.drawInfo.pos;
                return drawPos;
            }
            else
            {
                drawPos = base.Pos;
                return base.Pos;
            }
        }
        set
        {
            // Ignored while either joint is bound, since the position then comes from the joints.
            if (bindJoint == null && bindJointTwo == null)
            {
                base.Pos = value;
            }
        }
    }
    /// <summary>
    /// Direction of the line from the first joint to the second, in radians. Example: joint one at
    /// (0,0) and joint two at (0,10) gives atan2(10,0), a quarter turn.
    /// </summary>
    protected float BindTwoAngle()
    {
        if (bindJoint != null && bindJointTwo != null)
        {
            Vector2 jointDelta = bindJointTwo.drawInfo.pos - bindJoint.drawInfo.pos;
            return (float)Math.Atan2(jointDelta.Y, jointDelta.X);
        }
        else return 0f;
    }
    public override float Angle
    {
        // Adds the quad's own angle to the two-joint direction or to the single joint's angle.
        get
        {
            if (bindJoint != null && bindJointTwo != null)
            {
                float bindTwoAngle = BindTwoAngle();
                return angle + bindTwoAngle;
            }
            else if (bindJoint != null)
            {
                return angle + bindJoint.drawInfo.angle;
            }
            else
            {
                return angle;
            }
        }
        set
        {
            if (bindJoint != null)
            {
                return;
            }
            angle = value;
        }
    }

    public QuadTwoJoint(Scene newDrawNode, Vector2 startPos, string nodeName, GraphicsDeviceManager graphics, string newFileName, string loadFilePathName,
        ContentManager contentMan, FileMan fileMan, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
        : base(newDrawNode, startPos, nodeName, graphics, newFileName, loadFilePathName, contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix)
    {
	    nodeType = AnimNode.NodeType.TWO_JOINT;
    }

    /// <summary>
    /// Compares squared distances, so closeDist must be squared too. Only a strictly smaller
    /// distance replaces the current joint, so a tie keeps the earlier one.
    /// </summary>
    protected void CloseJointVertTest(Vector2 vert, Joint checkJoint, ref float closeDist, ref Joint closeJoint)
    {
        float dist = Vector2.DistanceSquared(checkJoint.drawInfo.pos, vert);
        if (dist < closeDist)
        {
            closeDist = dist;
            closeJoint = checkJoint;
        }
    }
    
    /// <summary>
    /// Every corner follows the one joint. Each corner's offset position becomes the quad's
    /// position minus the joint's, and the quad's own position is zeroed because the offsets now
    /// carry it.
    /// </summary>
    public override void Bind(Joint newJoint)
    {
        BindJoint = newJoint;
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            vertOffset[i].joint = bindJoint;
            Joint joint = vertOffset[i].joint;

            vertOffset[i].pos = pos - joint.drawInfo.pos;
            vertOffset[i].angle -= joint.drawInfo.angle;
            // SetVerts multiplies by the joint's scale plus this stored value, so at bind time the
            // sum gives back the old offset scale. Example: offset scale 1 and joint scale 2 store
            // -1, and 2 + -1 = 1.
            vertOffset[i].scale -= joint.drawInfo.scale;
            vertOffset[i].tint -= joint.drawInfo.tint;
            vertOffset[i].alpha -= joint.drawInfo.alpha;
            vertOffset[i].depth -= joint.drawInfo.depth;
        }
        pos = Vector2.Zero;
        tint -= bindJoint.drawInfo.tint;
        alpha -= bindJoint.drawInfo.alpha;
        depth -= bindJoint.drawInfo.depth;
    }
    /// <summary>
    /// Sets the first joint and finds each corner's joint in the scene by its loaded id, keeping
    /// the loaded offsets. Tint, alpha and depth are made relative to the joint, as in Bind.
    /// </summary>
    public override void Rebind(Joint newJoint, Scene parentScene)
    {
        BindJoint = newJoint;
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            AnimNode joint = null;
            parentScene.FindJoint(vertOffset[i].loadedJointId, ref joint);
            vertOffset[i].joint = (Joint)joint;
        }
        tint -= bindJoint.drawInfo.tint;
        alpha -= bindJoint.drawInfo.alpha;
        depth -= bindJoint.drawInfo.depth;
    }
    public override void Bind(Joint newJoint, Joint newJointTwo)
    {
        if (newJoint != null && newJointTwo != null)
        {
            // When the first joint is the second's StartChild, the two are swapped, so bindJoint
            // ends up as the joint whose StartChild is the other.
            if (newJointTwo.StartChild == newJoint)
            {
                Joint swapJoint;
                swapJoint = newJoint;
                newJoint = newJointTwo;
                newJointTwo = swapJoint;
            }

            BindJoint = newJoint;
            BindJointTwo = newJointTwo;

            for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
            {
                // Each corner goes to the nearer joint, judged by its last drawn position, which
                // SetVerts only records in the editor. If neither joint is within the starting
                // squared distance, the corner keeps the joint it had.
                float closeDist = 9999999f;
                CloseJointVertTest(drawnVertPos[i], bindJoint, ref closeDist, ref vertOffset[i].joint);
                CloseJointVertTest(drawnVertPos[i], bindJointTwo, ref closeDist, ref vertOffset[i].joint);
                Joint joint = vertOffset[i].joint;

                vertOffset[i].pos = pos - joint.drawInfo.pos;
                vertOffset[i].angle -= joint.drawInfo.angle;
                vertOffset[i].scale -= joint.drawInfo.scale;
                vertOffset[i].tint -= joint.drawInfo.tint;
                vertOffset[i].alpha -= joint.drawInfo.alpha;
                vertOffset[i].depth -= joint.drawInfo.depth;
            }
            pos = Vector2.Zero;
            tint -= bindJoint.drawInfo.tint;
            alpha -= bindJoint.drawInfo.alpha;
            depth -= bindJoint.drawInfo.depth;
        }
        else if (newJoint != null)
        {
            Bind(newJoint);
        }
    }
    public override void Rebind(Joint newJoint, Joint newJointTwo, Scene parentScene)
    {
        // Like the single-joint Rebind but sets both joints; each corner still takes whatever
        // joint its loaded id finds.
        BindJoint = newJoint;
        BindJointTwo = newJointTwo;
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            AnimNode joint = null;
            parentScene.FindJoint(vertOffset[i].loadedJointId, ref joint);
            vertOffset[i].joint = (Joint)joint;
        }
        tint -= bindJoint.drawInfo.tint;
        alpha -= bindJoint.drawInfo.alpha;
        depth -= bindJoint.drawInfo.depth;
    }
    /// <summary>
    /// For a copied node: points every corner at the copy of the old joint and makes tint, alpha
    /// and depth relative to the old joint's values.
    /// </summary>
    public override void DuplicateBind(AnimNode source, Joint oldJoint)
    {
        bindJoint = oldJoint.copyJustMade;
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            vertOffset[i].joint = bindJoint;
        }
        tint -= oldJoint.drawInfo.tint;
        alpha -= oldJoint.drawInfo.alpha;
        depth -= oldJoint.drawInfo.depth;
    }
    public override void DuplicateBind(AnimNode source, Joint oldJoint, Joint oldJointTwo)
    {
        bindJoint = oldJoint.copyJustMade;
        if (oldJointTwo != null) bindJointTwo = oldJointTwo.copyJustMade;

        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            // Corners are matched by which of the source's joints they followed; a corner that
            // followed neither keeps its joint.
            if (vertOffset[i].joint == source.BindJoint)
            {
                vertOffset[i].joint = bindJoint;
            }
            else if (vertOffset[i].joint == source.BindJointTwo)
            {
                vertOffset[i].joint = bindJointTwo;
            }
        }
        tint -= oldJoint.drawInfo.tint;
        alpha -= oldJoint.drawInfo.alpha;
        depth -= oldJoint.drawInfo.depth;
    }
    /// <summary>
    /// Only the first corner bound to the first joint sets the position, from its offset plus that
    /// joint's position. Every corner is then cleared and its scale reset to one, and tint, alpha
    /// and depth get the joint's values added back. Nothing happens when no joint is bound.
    /// </summary>
    public override void Unbind()
    {
        if (bindJoint != null)
        {
            bool posChanged = false;
            for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
            {
                if (posChanged == false && vertOffset[i].joint == bindJoint &&
                    bindJoint != null)
                {
                    pos = vertOffset[i].pos + vertOffset[i].joint.drawInfo.pos;
                    posChanged = true;
                }
                vertOffset[i].Set((Joint)null);
                vertOffset[i].scale = Vector2.One;
            }
            tint += bindJoint.drawInfo.tint;
            alpha += bindJoint.drawInfo.alpha;
            depth += bindJoint.drawInfo.depth;
            BindJoint = null;
            BindJointTwo = null;
        }
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        // Draws the outline and, for each bound joint, a connection to it.
        if (DrawOn == true)
        {
            ddraw.DrawRect(DebugDrawPos, Math.Abs(DebugHalfSizeX), Math.Abs(DebugHalfSizeY),
                Angle, AnimNode.colorWireframe);
            if (Selected) DebugDrawSelected(ddraw);
            if (BindJoint != null) DebugDrawConnect(ddraw, BindJoint, bindNodeColor);
            if (BindJointTwo != null) DebugDrawConnect(ddraw, BindJointTwo, bindNodeColor);
        }
    }
	public override void DebugDrawSelected(DebugDraw ddraw)
	{
        if (DrawOn == true)
        {
            ddraw.DrawRect(DebugDrawPos, Math.Abs(DebugHalfSizeX) + selectedRad,
                Math.Abs(DebugHalfSizeY) + selectedRad, Angle, AnimNode.colorSelected);
            DebugDrawAxes(ddraw);
        }
	}
    /// <summary>
    /// Each corner is scaled and rotated by the quad's own values. If the corner follows a joint,
    /// it is then moved by its offset, scaled by the joint scale plus the offset scale, rotated and
    /// moved to the joint. Corners on the second joint rotate with the first joint's angle.
    /// </summary>
    public override void SetVerts(Vector2 ofsPos, float zoom)
    {
        // Refreshes the cached world position that DrawPos returns.
        drawPos = Pos;

        ofsPos = DepthMod(ofsPos, Depth);

        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            Joint joint;
            joint = vertOffset[i].joint;

            // Flips the rotation direction when exactly one scale axis of the first joint is
            // negative: (-1,1) gives -1, while (-1,-1) gives 1. Skipped when that joint's
            // VerletChain is set.
            float joint_inv_scale_x = 1f;
            if (bindJoint != null && bindJoint.VerletChain == null)
            {
                if (bindJoint.drawInfo.scale.X < 0f) joint_inv_scale_x *= -1f;
                if (bindJoint.drawInfo.scale.Y < 0f) joint_inv_scale_x *= -1f;
            }

            setVertsUse[i] = new Vector3(scale.X * vertPos[i].X, scale.Y *
                vertPos[i].Y, 0f);
            setVertsUse[i] = RotateVerts(setVertsUse[i], (float)Math.Cos(angle),
                (float)Math.Sin(angle));

            if (joint != null)
            {
                Vector3 trans = new Vector3(
                    vertOffset[i].pos.X + pos.X,
                    vertOffset[i].pos.Y + pos.Y,
                    0f);
                Vector3.Add(ref setVertsUse[i], ref trans, out setVertsUse[i]);                
                
                setVertsUse[i] = new Vector3(
                    (joint.drawInfo.scale.X + vertOffset[i].scale.X) * 
                    setVertsUse[i].X,
                    (joint.drawInfo.scale.Y + vertOffset[i].scale.Y) * 
                    setVertsUse[i].Y,
                    0f);

                float jJointAngle = 0f;
                if (joint == bindJointTwo)
                {
                    jJointAngle = bindJoint.drawInfo.angle;
                }
                else
                {
                    jJointAngle = joint.drawInfo.angle;
                }
                float jAngle = jJointAngle + vertOffset[i].angle;

                setVertsUse[i] = RotateVerts(setVertsUse[i],
                    (float)Math.Cos(joint_inv_scale_x * jAngle),
                    (float)Math.Sin(joint_inv_scale_x * jAngle));

                setVertsUse[i] = setVertsUse[i] + new Vector3(joint.drawInfo.pos.X,
                    joint.drawInfo.pos.Y, 0f);
            }
            else
            {
                Vector3 trans = new Vector3(pos.X, pos.Y, 0f);
                Vector3.Add(ref setVertsUse[i], ref trans, out setVertsUse[i]);
            }
            // Only the editor records drawn corners, and Bind with two joints uses them to pick
            // each corner's joint.
            if (LowGame.isEditor == true) drawnVertPos[i] = new Vector2(
                setVertsUse[i].X, setVertsUse[i].Y);
        }
        // The offset is added after the DepthMod adjustment, X is multiplied by
        // LowGame.HD_res_ratio, and then ScaleVerts gets ofsPos and zoom.
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            setVertsUse[i].X += ofsPos.X;
            setVertsUse[i].Y += ofsPos.Y;
            setVertsUse[i].X *= LowGame.HD_res_ratio;
            setVertsUse[i] = ScaleVerts(setVertsUse[i], ofsPos, zoom);
        }
        
        Vector3 quadTint = Tint;
        float quadAlpha = Alpha;

        // Clamping keeps each channel within one byte after scaling by 255, and the cast
        // truncates, so 0.5 gives 127.
        quadTint.X = MathHelper.Clamp(quadTint.X, 0f, 1f);
        quadTint.Y = MathHelper.Clamp(quadTint.Y, 0f, 1f);
        quadTint.Z = MathHelper.Clamp(quadTint.Z, 0f, 1f);
        quadAlpha = MathHelper.Clamp(quadAlpha, 0f, 1f);

        uint tint_r = (uint)(quadTint.X * 255);
        uint tint_g = (uint)(quadTint.Y * 255);
        uint tint_b = (uint)(quadTint.Z * 255);
        uint tint_a = (uint)(quadAlpha * 255);

        uint tint_a_zero = tint_a << 24;
        uint tint_b_zero = tint_b << 16;
        uint tint_g_zero = tint_g << 8;

        // Packed as ABGR bytes (XNA 4.0): tint (1, 0.5, 0) at alpha 1 becomes 0xFF 00 7F FF.
        uint tint_packed = tint_a_zero | tint_b_zero | tint_g_zero | tint_r;

        // Six vertices form two triangles, corners 0,1,2 and 1,3,2, all with one color, which
        // leaves vertexIndex six places further on.
        quadVertices[vertexIndex].Position = setVertsUse[0];
        quadVertices[vertexIndex].TextureCoordinate = new Vector2(uvMin.X, uvMin.Y);
        quadVertices[vertexIndex++].Color.PackedValue = tint_packed;

        quadVertices[vertexIndex].Position = setVertsUse[1];
        quadVertices[vertexIndex].TextureCoordinate = new Vector2(uvMin.X, uvMax.Y);
        quadVertices[vertexIndex++].Color.PackedValue = tint_packed;

        quadVertices[vertexIndex].Position = setVertsUse[2];
        quadVertices[vertexIndex].TextureCoordinate = new Vector2(uvMax.X, uvMin.Y);
        quadVertices[vertexIndex++].Color.PackedValue = tint_packed;

        quadVertices[vertexIndex].Position = setVertsUse[1];
        quadVertices[vertexIndex].TextureCoordinate = new Vector2(uvMin.X, uvMax.Y);
        quadVertices[vertexIndex++].Color.PackedValue = tint_packed;

        quadVertices[vertexIndex].Position = setVertsUse[3];
        quadVertices[vertexIndex].TextureCoordinate = new Vector2(uvMax.X, uvMax.Y);
        quadVertices[vertexIndex++].Color.PackedValue = tint_packed;

        quadVertices[vertexIndex].Position = setVertsUse[2];
        quadVertices[vertexIndex].TextureCoordinate = new Vector2(uvMax.X, uvMin.Y);
        quadVertices[vertexIndex++].Color.PackedValue = tint_packed;
    }
    
    public override void Save(FileStream fs, float version)
    {
        // The second joint's id follows the base data, and Load must read in the same order.
        base.Save(fs, version);

        Joint.SaveId(fs, bindJointTwo, version);
    }
    public override void Load(ByteArray sr, float version, ContentManager contentMan)
    {
        base.Load(sr, version, contentMan);
        // Read back at the position where Save wrote it.
        loadedBindJointTwoId = AnimNode.ReadInt(sr);
    }
}
