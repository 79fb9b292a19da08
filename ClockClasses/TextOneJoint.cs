/*
 * A text node that follows at most one joint. While bound, its stored position, angle, scale,
 * tint, alpha and depth are relative to that joint, and the Pos getter maps the position back into
 * world space. Bind converts world values into relative ones, Unbind bakes world values back in,
 * and MouseTouching tests the on-screen rectangle against the mouse.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class TextOneJoint : TextNode
{
    protected Vector2 drawPos;
    public override Vector2 DrawPos
    {
        get { return drawPos; }
    }
    /// <summary>
    /// World position is the local position rotated by the joint's angle, scaled per axis by the
    /// joint's scale and moved to the joint. Setting it is ignored while bound.
    /// </summary>
    public override Vector2 Pos
    {
        get 
        {
            if (bindJoint != null)
            {
                Vector2 deltaPos = MathHelp.RotateVector(pos, bindJoint.drawInfo.angle);
                drawPos = (deltaPos * bindJoint.drawInfo.scale) +
                    bindJoint.drawInfo.pos;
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
            if (bindJoint != null)
            {
                return;
            }
            base.Pos = value;
        }
    }
    
    public TextOneJoint(Vector2 startPos, string nodeName)
        : base(startPos, nodeName)
    {
	    nodeType = AnimNode.NodeType.ONE_JOINT;
    }
    /// <summary>
    /// Example: joint at (10,0), angle 0, scale (2,2); text at (14,0) stores (2,0), and Pos gives 2
    /// times 2 plus 10, which is 14. Position and scale are divided by the joint's scale, so each
    /// scale component must be nonzero.
    /// </summary>
    public override void Bind(Joint newJoint)
    {
        BindJoint = newJoint;
        Vector2 deltaPos = (pos - bindJoint.drawInfo.pos) / bindJoint.drawInfo.scale;
        pos = MathHelp.RotateVector(deltaPos, -bindJoint.drawInfo.angle);
        angle -= bindJoint.drawInfo.angle;
        scale /= bindJoint.drawInfo.scale;
        tint -= bindJoint.drawInfo.tint;
        alpha -= bindJoint.drawInfo.alpha;
        depth -= bindJoint.drawInfo.depth;
    }
    public override void DuplicateBind(AnimNode source, Joint newJoint)
    {
        // Only repoints the node to the joint; all stored values are kept as they are.
        bindJoint = newJoint;
    }
    public override void Unbind()
    {
        // The getters are read while the joint is still set; Pos, for one, only adds the joint's
        // transform then.
        pos = Pos;
        angle = Angle;
        tint = Tint;
        alpha = Alpha;
        scale = Scale;
        depth = Depth;
        BindJoint = null;
    }
    /// <summary>
    /// Sets the joint and makes tint, alpha and depth relative to it, leaving position, angle and
    /// scale as loaded.
    /// </summary>
    public override void Rebind(Joint newJoint, Scene parentScene)
    {
        BindJoint = newJoint;
        tint -= bindJoint.drawInfo.tint;
        alpha -= bindJoint.drawInfo.alpha;
        depth -= bindJoint.drawInfo.depth;
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        ddraw.DrawRect(Pos, HalfSizeX, HalfSizeY, Angle, Tint);
        if (Selected) DebugDrawSelected(ddraw);
    }
    public override void DebugDrawSelected(DebugDraw ddraw)
	{
        ddraw.DrawRect(Pos, HalfSizeX + selectedRad, HalfSizeY + selectedRad, Angle, colorSelected);
	}
    public override void Draw(Microsoft.Xna.Framework.GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        base.Draw(graphics, camInfo);
    }

    public override bool MouseTouching(GameMouse gameMouse, CamInfo camInfo)
    {
        if (drawOn == true)
        {
            Vector2 drawRectSize = new Vector2(
                Math.Abs(HalfSizeX), Math.Abs(HalfSizeY));
            CollHit hit = new CollHit();
            // The rectangle's centre is shifted by the camera position and scaled by zoom before
            // it is compared with the mouse box; a node that is not drawn never counts as touched.
            return CollHelp.RectRectHit((Pos + camInfo.Pos) * camInfo.Zoom, drawRectSize * camInfo.Zoom, Angle,
                gameMouse.pos, gameMouse.halfSize, 0f, false, hit, 0);
        }
        else
        {
            return false;
        }
    }
}
