/*
 * Represents a collision node that follows one joint through rotation and translation only.
 * Reading Pos rotates the local offset by the joint angle, adds the joint position and caches the
 * result in drawPos, which DrawPos, the marker and the selection outline then reuse. Bind converts
 * the current world placement into joint-local values, and Unbind writes the bound world values
 * back so the node stays where it is. Drawing and mouse picking treat every style other than
 * circle as a rectangle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Low
{
    public class CollOneJoint : CollNode
    {
        protected Vector2 drawPos;
        public override Vector2 DrawPos
        {
            get
            {
                return drawPos;
            }
        }
        /// <summary>
        /// Reading this has a side effect: it refreshes drawPos. The joint's scale is not applied
        /// here.
        /// </summary>
        public override Vector2 Pos
        {
            get
            {
                if (bindJoint != null)
                {
                    Vector2 rotPos = MathHelp.RotateVector(pos, bindJoint.drawInfo.angle);
                    drawPos = rotPos + bindJoint.drawInfo.pos;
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
                // Ignored while bound.
                if (bindJoint == null)
                {
                    base.Pos = value;
                }
            }
        }
        public CollOneJoint(Vector2 startPos, string nodeName)
            : base(startPos, nodeName)
        {
            nodeType = NodeType.ONE_JOINT;
        }
        /// <summary>
        /// Expects pos and angle to still hold world values, with newJoint not null. For example, a
        /// joint at (10,0) with angle 0 turns pos (15,3) into (5,3). The angle drops by the joint
        /// angle, so Angle still returns the same world angle.
        /// </summary>
        public override void Bind(Joint newJoint)
        {
            BindJoint = newJoint;

            Vector2 newVec = (pos - bindJoint.drawInfo.pos);
            pos = MathHelp.RotateVector(newVec, -bindJoint.drawInfo.angle);
            angle -= bindJoint.drawInfo.angle;

        }
        public override void DuplicateBind(AnimNode source, Joint newJoint)
        {
            // Only sets the field, without converting pos or angle, so the local values already
            // copied from the source are kept.
            bindJoint = newJoint;
        }
        public override void Unbind()
        {
            // Pos and Angle are read while the joint is still bound, so world values are stored
            // before the joint is cleared.
            pos = this.Pos;
            angle = this.Angle;
            BindJoint = null;
        }
        public override void DebugDraw(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
                    ddraw.DrawCircle(Pos, Math.Abs(HalfSizeX), CollNode.collNodeColor);
                }
                else
                {
                    ddraw.DrawRect(Pos, Math.Abs(HalfSizeX),
                        Math.Abs(HalfSizeY), Angle, CollNode.collNodeColor);
                }
                if (Selected)
                {
                    DebugDrawSelected(ddraw);
                }
                // One-unit marker at drawPos, which the Pos read just above has refreshed.
                ddraw.DrawRect(drawPos, 1.0f, 1.0f, 0,
                   CollNode.collNodeColor);
                if (this.BindJoint != null)
                {
                    DebugDrawConnect(ddraw, bindJoint, CollNode.bindNodeColor);
                }
            }
        }
        public override void DebugDrawGame(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
                    ddraw.DrawCircle(Pos, Math.Abs(HalfSizeX), CollNode.collNodeColor);
                }
                else
                {
                    ddraw.DrawRect(Pos, Math.Abs(HalfSizeX),
                        Math.Abs(HalfSizeY), Angle, CollNode.collNodeColor);
                }
            }
        }
        public override void DebugDrawSelected(DebugDraw ddraw)
        {
            if (style == Style.CIRCLE)
            {
                ddraw.DrawCircle(drawPos,
                    Math.Abs(HalfSizeX) + AnimNode.selectedRad,
                    AnimNode.colorSelected);
            }
            else
            {
                ddraw.DrawRect(drawPos,
                    Math.Abs(HalfSizeX) + AnimNode.selectedRad,
                    Math.Abs(HalfSizeY) + AnimNode.selectedRad, Angle,
                    AnimNode.colorSelected);
            }
            DebugDrawAxes(ddraw);
        }
        public override bool MouseTouching(GameMouse gameMouse, CamInfo camInfo)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
                    // Circle picking works from Pos, the mouse converted by camInfo.ScreenPos, and
                    // the cursor half width divided by zoom.
                    Vector2 posDiff = Pos - camInfo.ScreenPos(gameMouse.pos);
                    float length = posDiff.Length();
                    if (length < HalfSizeX + gameMouse.halfSize.X / camInfo.Zoom)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Vector2 absHalfSize = new Vector2(Math.Abs(HalfSizeX), Math.Abs(HalfSizeY));
                    CollHit collHit = new CollHit();
                    // The rectangle is offset by the camera position, scaled by zoom and tested
                    // against the cursor box. It passes the raw local angle and uses thread slot
                    // 0.
                    return CollHelp.RectRectHit((Pos + camInfo.Pos) * camInfo.Zoom,
                      absHalfSize * camInfo.Zoom,
                      angle, gameMouse.pos, gameMouse.halfSize, 0, false, collHit, 0);
                }
            }
            return false;
        }
    }

}
