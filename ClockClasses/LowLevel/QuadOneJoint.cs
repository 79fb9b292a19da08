/*
 * Draws a textured quad that can follow a single joint. Once the quad is bound, the pos, angle and
 * scale fields hold offsets from the joint, and the Pos getter turns the position offset back into
 * a world position by rotating it by the joint's angle and adding the joint's position, caching
 * the result in drawPos. Bind performs the reverse conversion, and Unbind writes the property
 * values back into the fields before dropping the joint. SetVerts turns that position, the angle
 * and the half size into two triangles appended to the shared quadVertices array, and the debug
 * methods outline the quad at the same position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;


namespace LowLevel
{
    public class QuadOneJoint : Quad
    {
        /// <summary>
        /// Holds the world position computed by the last read of Pos; DrawPos and DebugDrawSelected
        /// use this cached value.
        /// </summary>
        protected Vector2 drawPos;

        public override Vector2 DrawPos
        {
            get
            {
                return this.drawPos;
            }
        }

        public override Vector2 Pos
        {
            get
            {
                if (bindJoint != null)
                {
                    Vector2 offset = MathHelp.RotateVector(pos, bindJoint.drawInfo.angle);
                    drawPos = offset + bindJoint.drawInfo.pos;
                    return drawPos;
                }

                // Reading Pos is what refreshes drawPos, so DrawPos only shows current values after
                // Pos has been read; SetVerts reads it first.
                drawPos = base.Pos;
                return drawPos;
            }

            set
            {
                if (bindJoint != null)
                {
                    // While the quad is bound, its position follows the joint and assignments are
                    // ignored; call Unbind first to move it freely.
                    return;
                }
                base.Pos = value;
            }
        }

        public QuadOneJoint(Scene newDrawNode,
            Vector2 startPos, string nodeName, GraphicsDeviceManager graphics, string newFileName, string loadFilePathName,
            ContentManager contentMan, FileMan fileMan, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
            : base(newDrawNode,
                startPos, nodeName, graphics, newFileName, loadFilePathName, contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix)
        {
            nodeType = NodeType.ONE_JOINT;
        }

        /// <summary>
        /// Converts the current world values into offsets from newJoint, the inverse of the Pos
        /// getter: subtract the joint position, then rotate by the negated joint angle. BindJoint
        /// is set first because the lines below read bindJoint. Angle and scale become plain
        /// differences, so a quad whose scale equals the joint's stores zero.
        /// </summary>
        public override void Bind(Joint newJoint)
        {
            this.BindJoint = newJoint;

            // Subtract where the joint is at so that the offset 
            // will be from where the joint is.
            Vector2 posOffset = this.pos - this.bindJoint.drawInfo.pos;
            // Need to also get the offset for the joint angle.
            this.pos = MathHelp.RotateVector(posOffset, -this.bindJoint.drawInfo.angle);
            this.angle -= this.bindJoint.drawInfo.angle;

            this.scale -= this.bindJoint.drawInfo.scale;
        }

        /// <summary>
        /// Unlike Bind, this converts no field; it only takes the copy recorded in
        /// oldJoint.copyJustMade as the joint.
        /// </summary>
        public override void DuplicateBind(AnimNode source, Joint oldJoint)
        {
            this.bindJoint = oldJoint.copyJustMade;
        }

        public override void Unbind()
        {
            // Temp hack to get correct pos when unbinding geo.
            this.pos = this.Pos;
            this.angle = this.Angle;
            this.scale = this.Scale;
            this.tint = this.Tint;
            this.alpha = this.Alpha;
            this.depth = this.Depth;
            // The joint is cleared last because the property reads above still need it to return
            // their bound values.
            this.BindJoint = null;
        }

        public override void DebugDraw(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                // Draw the wireframe of the sprite.
                ddraw.DrawRect(this.Pos, Math.Abs(this.HalfSizeX), Math.Abs(this.HalfSizeY), this.Angle, AnimNode.colorWireframe);

                // Draw selected stuff.
                if (Selected == true)
                {
                    DebugDrawSelected(ddraw);
                }

                if (this.bindJoint != null)
                {
                    DebugDrawConnect(ddraw, bindJoint, AnimNode.bindNodeColor);
                }
            }
        }

        /// <summary>
        /// Uses the cached drawPos rather than Pos, so the outline sits wherever the last Pos read
        /// or SetVerts placed the quad.
        /// </summary>
        public override void DebugDrawSelected(DebugDraw ddraw)
        {
            if (DrawOn)
            {
                // Draw the wireframe of the sprite.
                ddraw.DrawRect(this.drawPos, Math.Abs(this.HalfSizeX) + AnimNode.selectedRad,
                    Math.Abs(this.HalfSizeY) + AnimNode.selectedRad, this.Angle, AnimNode.colorSelected);

                DebugDrawAxes(ddraw);
            }
        }

        /// <summary>
        /// Leaves setScale untouched when checkSize is a power of two; otherwise it sets setScale
        /// to checkSize divided by the next power of two above it, from 16 up to 4096. The loop
        /// halves the value until it reaches 1, or stops at 0 on an odd value. For example, 64
        /// halves down to 1 and returns, while 48 goes 48, 24, 12, 6, then 3 is odd, so setScale
        /// becomes 48 / 64 = 0.75. Sizes of 4096 and above that are not powers of two fall through
        /// every branch.
        /// </summary>
        public static void FindIntelScale(ref float setScale, int checkSize)
        {
            int validNum = checkSize;
            while (1 < validNum)
            {
                if (1 == (validNum & 1))
                {
                    validNum = 0;
                    break;
                }
                validNum /= 2;
            }

            // This if statement checks if the size was valid.
            if (1 == validNum)
            {
                return;
            }


            if (checkSize < 16)
            {
                setScale = checkSize / 16f;
            }
            else if (checkSize < 32)
            {
                setScale = checkSize / 32f;
            }
            else if (checkSize < 64)
            {
                setScale = checkSize / 64f;
            }
            else if (checkSize < 128)
            {
                setScale = checkSize / 128f;
            }
            else if (checkSize < 256)
            {
                setScale = checkSize / 256f;
            }
            else if (checkSize < 512)
            {
                setScale = checkSize / 512f;
            }
            else if (checkSize < 1024)
            {
                setScale = checkSize / 1024f;
            }
            else if (checkSize < 2048)
            {
                setScale = checkSize / 2048f;
            }
            else if (checkSize < 4096)
            {
                setScale = checkSize / 4096f;
            }
        }

        public override void SetVerts(Vector2 ofsPos, float zoom)
        {
            drawPos = this.Pos;
            float angle = this.Angle;
            Vector2 halfSize = this.HalfSize;
            // The depth scales the offset that is added below, so ofsPos (20, 10) at depth 0.5
            // shifts the quad by (10, 5), and a depth of 0 adds no shift.
            float posDepth = this.Depth;
            // Adding to test verts.
            ofsPos *= posDepth;
            // put some testing verts in.
            Vector3 topLeft = new Vector3(-halfSize.X, halfSize.Y, 0.0f);
            Vector3 bottomLeft = new Vector3(-halfSize.X, -halfSize.Y, 0.0f);
            Vector3 topRight = new Vector3(halfSize.X, halfSize.Y, 0.0f);
            Vector3 bottomRight = new Vector3(halfSize.X, -halfSize.Y, 0.0f);
            // Computed once and shared by all four corners.
            float cosAngle = (float)Math.Cos(angle);
            float sinAngle = (float)Math.Sin(angle);

            topLeft = this.RotateVerts(topLeft, cosAngle, sinAngle);
            bottomLeft = this.RotateVerts(bottomLeft, cosAngle, sinAngle);
            topRight = this.RotateVerts(topRight, cosAngle, sinAngle);
            bottomRight = this.RotateVerts(bottomRight, cosAngle, sinAngle);

            // The corners are rotated around the quad's centre first and only then moved to
            // drawPos plus the scaled offset.
            topLeft.X += (drawPos.X + ofsPos.X);
            topLeft.Y += (drawPos.Y + ofsPos.Y);
            bottomLeft.X += (drawPos.X + ofsPos.X);
            bottomLeft.Y += (drawPos.Y + ofsPos.Y);
            topRight.X += (drawPos.X + ofsPos.X);
            topRight.Y += (drawPos.Y + ofsPos.Y);
            bottomRight.X += (drawPos.X + ofsPos.X);
            bottomRight.Y += (drawPos.Y + ofsPos.Y);
            // ScaleByView here to get everything relative to camera position.
            topLeft = ScaleVerts(topLeft, ofsPos, zoom);
            bottomLeft = ScaleVerts(bottomLeft, ofsPos, zoom);
            topRight = ScaleVerts(topRight, ofsPos, zoom);
            bottomRight = ScaleVerts(bottomRight, ofsPos, zoom);

            Vector2 min = uvMin;
            Vector2 max = uvMax;

            // The corners with positive Y get min.Y, so the min UV row lands on the top edge of
            // the quad.
            Vector2 uvTopLeft = new Vector2(min.X, min.Y);
            Vector2 uvTopRight = new Vector2(max.X, min.Y);
            Vector2 uvBottomLeft = new Vector2(min.X, max.Y);
            Vector2 uvBottomRight = new Vector2(max.X, max.Y);

            // Two triangles into the shared batch, ordered as QuadTwoJoint writes them.
            Color color = new Color(new Vector4(this.Tint, this.Alpha));
            // The triangles are (top-left, bottom-left, top-right) and (bottom-left, bottom-right,
            // top-right); each call advances vertexIndex by six, so quadVertices needs six free
            // slots for each quad.
            quadVertices[vertexIndex++] = new VertexPositionColorTexture(topLeft, color, uvTopLeft);
            quadVertices[vertexIndex++] = new VertexPositionColorTexture(bottomLeft, color, uvBottomLeft);
            quadVertices[vertexIndex++] = new VertexPositionColorTexture(topRight, color, uvTopRight);
            quadVertices[vertexIndex++] = new VertexPositionColorTexture(bottomLeft, color, uvBottomLeft);
            quadVertices[vertexIndex++] = new VertexPositionColorTexture(bottomRight, color, uvBottomRight);
            quadVertices[vertexIndex++] = new VertexPositionColorTexture(topRight, color, uvTopRight);
        }
    }
}
