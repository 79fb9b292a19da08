/*
 * Represents a collision node that can follow one or two joints and mirrors when the first joint's
 * scale is negative. With two joints bound, the orientation comes from the direction between them
 * (BindTwoAngle) instead of the first joint's angle. The local offset is rotated, multiplied by
 * the first joint's scale and added to its position, and the result is cached in drawPos for
 * DrawPos, EndPos and the selection outline. Bind converts world placement, angle, scale and depth
 * into joint-local values, and Unbind writes position, angle and scale back. Save and Load add the
 * second joint's id after every base field.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Low
{
    public class CollTwoJoint : CollNode
    {
        protected Joint bindJointTwo;
        public override Joint BindJointTwo
        {
            get { return bindJointTwo; }
            set {bindJointTwo = value;}
        }
        /// <summary>
        /// -1 when there is no second joint, the same marker Save writes.
        /// </summary>
        public override int BindJointTwoId
        {
            get
            {
                if (bindJointTwo != null)
                {
                    return bindJointTwo.id;
                }
                else
                {
                    return -1;
                }
            }

        }

        /// <summary>
        /// Filled by Load and copied by GameCopy; stays -1 until something sets it.
        /// </summary>
        protected int loadedBindJointTwoId = -1;
        public override int LoadedBindJointTwoId
        {
            get { return loadedBindJointTwoId; }
            set { loadedBindJointTwoId = value; }
        }
        protected Vector2 drawPos = new Vector2(0, 0);
        public override Vector2 DrawPos
        {
            get
            {
                return drawPos;
            }
        }
        public override Vector2 Pos
        {
            get
            {
                if (bindJoint != null && bindJointTwo != null)
                {
                    float bindTwoAngle = BindTwoAngle();
                    
                    // Mirror handling. Both axes negative adds pi, only X negative reflects the
                    // angle to pi minus it, and only Y negative negates it. For example, pi/4 with
                    // only X negative becomes 3pi/4.
                    if (bindJoint.drawInfo.scale.X < 0 && bindJoint.drawInfo.scale.Y < 0)
                    {
                        bindTwoAngle += MathHelper.Pi;
                    }
                    else if (bindJoint.drawInfo.scale.X < 0)
                    {
                        bindTwoAngle = -bindTwoAngle + MathHelper.Pi;
                    }
                    else if (bindJoint.drawInfo.scale.Y < 0)
                    {
                        bindTwoAngle = -bindTwoAngle;
                    }
                   

                    // The first joint's scale is applied per component after rotating; the second
                    // joint's scale is not used.
                    Vector2 rotPos = bindJoint.drawInfo.scale * MathHelp.RotateVector(pos, bindTwoAngle);
                    
                    drawPos = rotPos + bindJoint.drawInfo.pos;
                    return drawPos;
                }
                else if (bindJoint != null)
                {
                    float jointAngle = bindJoint.drawInfo.angle;
                    
                    // With one joint, the offset is rotated by that joint's angle and then scaled.
                    Vector2 rotPos = bindJoint.drawInfo.scale * MathHelp.RotateVector(pos, jointAngle);
                    drawPos = rotPos + bindJoint.drawInfo.pos;
                    return drawPos;
                }
                else
                {    
                    drawPos = base.Pos;
                    return drawPos;
                }
            }
            set
            {
                // Ignored while either joint is bound.
                if (bindJoint == null && bindJointTwo == null)
                {
                    base.Pos = value;
                }
            }
        }
        protected float BindTwoAngle()
        {
            if (bindJoint != null && bindJointTwo != null)
            {
                // Direction from the first joint to the second. For example, joints at (0,0) and
                // (0,5) give pi/2. Returns 0 unless both joints are bound.
                Vector2 vec = bindJointTwo.drawInfo.pos - bindJoint.drawInfo.pos;
                return (float)Math.Atan2(vec.Y, vec.X);
            }
            else
            {
                return 0;
            }
        }
        public override float Angle
        {
            get
            {
                if (bindJoint != null && bindJointTwo != null)
                {
                    float bindTwoAngle = BindTwoAngle();
                    float retAngle = angle+bindTwoAngle;
                    // XOR is true when exactly one axis is mirrored. In that case the local
                    // angle's sign flips and pi is added; for example, angle 0.1 with a joint
                    // direction of 0.5 gives pi + 0.4. When both axes are mirrored, the plain sum
                    // is kept.
                    if ((bindJoint.drawInfo.scale.X < 0) ^ (bindJoint.drawInfo.scale.Y < 0))
                    {
                        retAngle = MathHelper.Pi + (-angle + bindTwoAngle);
                    }
                    return retAngle;
                }
                else if (bindJoint != null)
                {

                    float retAngle = angle + bindJoint.drawInfo.angle;
                    if ((bindJoint.drawInfo.scale.X < 0) ^ (bindJoint.drawInfo.scale.Y < 0))
                    {
                        // With one joint, exactly one mirrored axis reflects the summed angle to
                        // pi minus it.
                        retAngle = MathHelper.Pi - retAngle;
                    }
                    return retAngle;
                }
                else
                {
                    return angle;
                }
            }
            set
            {
                // Only the first joint is checked, so the value is still written when only the
                // second joint is set.
                if (bindJoint == null)
                {
                    angle = value;
                }
            }
        }
        public override Vector2 Scale
        {
            get
            {
                // Both bound cases take scale from the first joint only.
                if (bindJoint != null && bindJointTwo != null)
                {
                    return scale*bindJoint.drawInfo.scale;
                }
                else if (bindJoint != null)
                {
                    return scale * bindJoint.drawInfo.scale;
                }
                else
                {
                    return scale;
                }
            }
            set
            {
                if (bindJoint == null)
                {
                    scale = value;
                }
            }
        }     
        public CollTwoJoint(Vector2 startPos, string nodeName)
            : base(startPos, nodeName)
        {
            nodeType = NodeType.TWO_JOINT;
        }
        /// <summary>
        /// Division is per component, so a joint scale with a 0 component gives infinite values.
        /// For example, a joint at (10,0) with scale (2,2) and angle 0 turns pos (14,6) into (2,3)
        /// and scale (1,1) into (0.5,0.5). Depth also becomes relative to the joint.
        /// </summary>
        public override void Bind(Joint newJoint)
        {
            BindJoint = newJoint;

            Vector2 newVec = (pos - bindJoint.drawInfo.pos) / newJoint.drawInfo.scale;
            pos = MathHelp.RotateVector(newVec, -bindJoint.drawInfo.angle);
            angle -= bindJoint.drawInfo.angle;
            scale /= bindJoint.drawInfo.scale;
            depth -= bindJoint.drawInfo.depth;

        }
        public override void Rebind(Joint newJoint, Scene parentScene)
        {
            // Swaps the joint without converting the local values, so the node keeps its offset
            // from the new joint.
            BindJoint = newJoint;   
        }
        public override void Bind(Joint newJoint, Joint newJointTwo)
        {
            BindJoint = newJoint;
            // The second joint must be set before BindTwoAngle is called, otherwise that call
            // returns 0 and the rotation is wrong.
            BindJointTwo = newJointTwo;

            Vector2 newVec = (pos - bindJoint.drawInfo.pos) / newJoint.drawInfo.scale;
            // The offset and angle are made relative to the direction between the joints rather
            // than the first joint's own angle.
            pos = MathHelp.RotateVector(newVec, -BindTwoAngle());
            angle -= BindTwoAngle();
            scale /= bindJoint.drawInfo.scale;
            depth -= bindJoint.drawInfo.depth;
            
        }
        public override void Rebind(Joint newJoint, Joint newJointTwo, Scene parentScene)
        {
            // Swaps both joints and keeps the local values as they are.
            BindJoint = newJoint;
            BindJointTwo = newJointTwo;
        }
        public override void DuplicateBind(AnimNode source, Joint newJoint)
        {
            bindJoint = newJoint;  //setting bindJoint not bindjointtwo doesn't get Pos or angle calculation, cool...
        }
        public override void DuplicateBind(AnimNode source, Joint newJoint, Joint newJointTwo)
        {
            // Only sets the fields, so the local values copied from the source carry over
            // unchanged.
            bindJoint = newJoint;
            bindJointTwo = newJointTwo;
        }
        public override void Unbind()
        {
            // All three values are read while still bound, so world values are captured before
            // both joints are cleared.
            pos = Pos;
            angle = Angle;
            scale = Scale;
            BindJoint = null;
            BindJointTwo = null;
        }
        public override void DebugDraw(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
                    ddraw.DrawCircle(Pos, Radius, CollNode.collNodeColor);
                }
                else if (style == Style.RECTANGLE)
                {
                    ddraw.DrawRect(Pos, Math.Abs(HalfSizeX),
                        Math.Abs(HalfSizeY), Angle, CollNode.collNodeColor);
                }
                else if (style == Style.LINE)
                {
                    // Pos is evaluated before EndPos, which refreshes the drawPos that EndPos
                    // builds on.
                    ddraw.DrawLine(Pos, EndPos, CollNode.collNodeColor);
                }
                if (Selected)
                {
                    DebugDrawSelected(ddraw);
                }
                // One-unit marker at drawPos, which the shape drawing above has just refreshed
                // through Pos.
                ddraw.DrawRect(drawPos, 1.0f, 1.0f, 0,
                   CollNode.collNodeColor);
                if (this.BindJoint != null)
                {
                    DebugDrawConnect(ddraw, bindJoint, CollNode.bindNodeColor);
                }
                // A second connector is drawn when a second joint is bound.
                if (this.BindJointTwo != null)
                {
                    DebugDrawConnect(ddraw, bindJointTwo, CollNode.bindNodeColor);
                }
            }
        }
        public override void DebugDrawGame(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
                    ddraw.DrawCircle(Pos, Radius, CollNode.collNodeColor);
                }
                else if (style == Style.RECTANGLE)
                {
                    ddraw.DrawRect(Pos, Math.Abs(HalfSizeX),
                        Math.Abs(HalfSizeY), Angle, CollNode.collNodeColor);
                }
                else if (style == Style.LINE)
                {
                    ddraw.DrawLine(Pos, EndPos, CollNode.collNodeColor);
                }
            }
        }
        public override void DebugDrawLevEditor(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
                    ddraw.DrawCircle(Pos, Radius, CollNode.collNodeColor);
                }
                else if (style == Style.RECTANGLE)
                {
                    ddraw.DrawRect(Pos, Math.Abs(HalfSizeX),
                        Math.Abs(HalfSizeY), Angle, CollNode.collNodeColor);
                }
                else if (style == Style.LINE)
                {
                    ddraw.DrawLine(Pos, EndPos, CollNode.collNodeColor);
                }
            }
        }
        public override void DebugDrawSelected(DebugDraw ddraw)
        {
            // Circles use Math.Abs(HalfSizeX), which equals Radius. Lines get the rectangle
            // outline here.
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
        /// <summary>
        /// Circle: compares the world distance to the cursor against the radius plus the cursor
        /// half size divided by zoom. Other shapes: does an axis-aligned rect test in screen
        /// space.
        /// </summary>
        public override bool MouseTouching(GameMouse gameMouse, CamInfo camInfo)
        {
            if (DrawOn)
            {
                if (style == Style.CIRCLE)
                {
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
                    // Uses the RectRectHit overload that takes no angles or thread index, with
                    // full info off.
                    return CollHelp.RectRectHit((Pos + camInfo.Pos) * camInfo.Zoom,
                      absHalfSize * camInfo.Zoom,
                      gameMouse.pos, gameMouse.halfSize, false, collHit);
                }
            }
            return false;
        }
        public override void Save(FileStream fs, float version)
        {
            // The base record comes first and the second joint id is appended last, with -1 when
            // unbound; Load reads them in the same order.
            base.Save(fs, version);
            if (bindJointTwo != null)
            {
                AddTextLine(fs, bindJointTwo.id.ToString());
            }
            else
            {
                AddTextLine(fs, (-1).ToString());
            }
        }
        public override void Load(ByteArray sr, float version, ContentManager contentMan)
        {
            base.Load(sr, version, contentMan);
            // Only the id is stored; the second joint is not bound here.
            loadedBindJointTwoId = ReadInt(sr);
        }
    }
}
