/*
 * Represents a collision shape in the animation node tree: a rectangle, circle or line whose
 * angle, scale and depth can be combined with a bound joint's draw info. LineColl, RectColl and
 * CircleColl branch on the style to the matching CollHelp routine, and on a hit they store this
 * node in the shared CollHit. GatherExtents feeds the same shape into a CollExtents box. Rectangle
 * nodes get a CollRectFrameInfo in GameCopy and Load, which is passed to the rectangle routines.
 * Save writes text lines beginning with the node type; Load reads binary values starting from the
 * id, in the same order.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Low
{
    public class CollNode : AnimNode
    {
        /// <summary>
        /// Gives each constructed node the next id. GameCopy later overwrites id with the source's
        /// id.
        /// </summary>
        public static int nodeIdNum = 0;
        public static float debugRad = 10.0f;

        public static Vector3 defaultCollNodeColor = new Vector3(1f, 1f, 0);
        public static Vector3 collNodeColor = CollNode.defaultCollNodeColor;
        // flags that say who this particular node is hitting for....
        public enum HitFlagsEnum  {
            HERO = 1<<0,
            HERO_DEATHBRUSH = 1 << 1,
            HERO_MORE2 = 1 << 2,
            ENEMY = 1<<3,
            ENEMY_GETHIT = 1<<4,
            ENEMY_SPECIAL = 1<<5,
            ENV = 1<<6,
            JUMP_THROUGH = 1<<7,
            ENV_AMBIENT = 1<<8,
            BLOCK_BULLET = 1<<9,
            ENV_CLIMB = 1<<10,
            ENV_NO_CLIMB = 1 << 11,
            VOLUME = 1 << 12,
            BULLET_OBJECT = 1 << 13,
            ENV_SPECIAL = 1 << 14,
            BLOCK_ENEMY = 1 << 15,
        };
        /// <summary>
        /// Adding distinct single bits equals OR-ing them. ALL_HERO is 1 + 4 = 5, and ALL_ENV is 64
        /// + 128 + 256 = 448.
        /// </summary>
        public static int ALL_HERO = (int)HitFlagsEnum.HERO + (int)HitFlagsEnum.HERO_MORE2;
        public static int ALL_ENV = (int)HitFlagsEnum.ENV + (int)HitFlagsEnum.JUMP_THROUGH
          + (int)HitFlagsEnum.ENV_AMBIENT;
        public static int CAM_TEST_FLAGS = (int)HitFlagsEnum.ENV;
        public static int ALL_ENEMY = (int)HitFlagsEnum.ENEMY + (int)HitFlagsEnum.ENEMY_SPECIAL;
        public static int ALL_BULLET = (int)HitFlagsEnum.BULLET_OBJECT;
        /// <summary>
        /// Sets the low 28 bits, which covers every flag up to bit 15.
        /// </summary>
        public static int ALL_HIT_FLAGS = 0x0FFFFFFF;

        /// <summary>
        /// Works out to 64 + 128 + 16 = 208.
        /// </summary>
        public static int HERO_JET_ENGINE_TEST_FLAGS = (int)HitFlagsEnum.ENV + (int)HitFlagsEnum.JUMP_THROUGH 
           + (int)HitFlagsEnum.ENEMY_GETHIT;
 
        /// <summary>
        /// Save writes these numeric values and Load casts them back, so renumbering changes what
        /// saved files mean. GAMEOBJ has no branch in GatherExtents or the collision checks, so
        /// those calls add nothing and return false for it.
        /// </summary>
        public enum Style { RECTANGLE = 0, CIRCLE = 1, LINE = 2, GAMEOBJ = 3 };
        #region Mem_Vars
        protected int hitFlags;

        public NodeType nodeType;
        protected Style style;
        protected CollRectFrameInfo rectFrameInfo;

        protected float depth;
        #endregion
        #region Properties
        public int HitFlags
        {
            get { return hitFlags; }
            set
            {
                hitFlags = value;
            }
        }
        public Style CollStyle
        {
            get { return style; }
            set { style = value; }
        }
        public CollRectFrameInfo RectFrameInfo
        {
            get { return rectFrameInfo; }
        }


        #endregion
        #region Copy
        /// <summary>
        /// Copies the raw local fields directly, bypassing the properties. Binding, id and
        /// rectFrameInfo are left as they were.
        /// </summary>
        public override void Copy(AnimNode node)
        {
            CollNode source = (CollNode)node;
            pos = source.pos;
            angle = source.angle;
            scale = source.scale;
            depth = source.depth;
            hitFlags = source.hitFlags;
            style = source.style;
        }
        public void ChunkCopy(AnimNode node)
        {
            CollNode source = (CollNode)node;
            pos = source.pos;
            angle = source.angle;
            scale = source.scale;
            depth = source.depth;
            hitFlags = source.hitFlags;
            style = source.style;
        }
        public void GameCopy(AnimNode node)
        {
            CollNode source = (CollNode)node;
            // Pos and Scale go through their setters, which ignore the value while this node is
            // bound. Depth is read through the source's property, so it includes the source's
            // joint depth.
            Pos = source.pos;
            angle = source.angle;
            Scale = source.scale;
            depth = source.Depth;
            hitFlags = source.hitFlags;
            style = source.style;
            if (style == Style.RECTANGLE)
            {
                // A fresh per-node frame cache is created here, so it is not shared with the
                // source.
                rectFrameInfo = new CollRectFrameInfo();
            }
            id = source.id;
            // Only the loaded ids are copied; the joints themselves are not bound by this method.
            LoadedBindJointId = source.LoadedBindJointId;
            LoadedBindJointTwoId = source.LoadedBindJointTwoId;
        }
        #endregion
        #region Init
        public CollNode(Vector2 startPos, string nodeName)
            : base(nodeName)
        {
            Pos = startPos;
            Scale = new Vector2(1f, 1f);
            // Takes the next value of the static counter and then advances it, so nodes get
            // increasing ids in construction order.
            id = CollNode.nodeIdNum;
            CollNode.nodeIdNum++;
        }
        #endregion
        
        #region coll_stuff
        public void AddChild(CollNode newChild)
        {
        }
        public void GatherExtents(CollExtents extents, int threadIndex)
        {
            // threadIndex is only forwarded on the rectangle path.
            if (style == Style.RECTANGLE)
            {
                CollHelp.GatherRectExtents(Pos, HalfSize, Angle, extents, threadIndex);
                return;
            }
            else if (style == Style.CIRCLE)
            {
                CollHelp.GatherCircleExtents(Pos, Radius, extents);
                return;
            }
            else if(style == Style.LINE)
            {
                CollHelp.GatherLineExtents(Pos, EndPos, extents);
            }
        }
        #endregion


        #region Be_Node
        public override void Save(FileStream fs, float version)
        {
            AddTextLine(fs, ((int)nodeType).ToString());  //save out node time first so we know how to instantiate it
            
            AddTextLine(fs, id.ToString());
            
            AddTextLine(fs, nodeBox.Text);
            AddTextLine(fs, DrawOn.ToString());
            // Written as false when the node box has no expander.
            bool expanderOn = false;
            if (nodeBox.Expander != null) { expanderOn = nodeBox.Expander.ON; }

            AddTextLine(fs, expanderOn.ToString());

            AddTextLine(fs, angle.ToString());
            AddTextLine(fs, pos.X.ToString());
            AddTextLine(fs, pos.Y.ToString());
            AddTextLine(fs, scale.X.ToString());
            AddTextLine(fs, scale.Y.ToString());
            AddTextLine(fs, HitFlags.ToString());
            AddTextLine(fs, ((int)CollStyle).ToString());
            if (BindJoint != null)
            {
                AddTextLine(fs, BindJoint.id.ToString());
            }
            else
            {
                // -1 stands for no bound joint.
                AddTextLine(fs, (-1).ToString());
            }
        }
        public override void Load(ByteArray sr, float version, ContentManager contentMan)
        {
            id = ReadInt(sr);
            // When text boxes are disabled the name is still consumed, which keeps the following
            // reads aligned with the stream.
            if (LowGame.allowTBoxes)
            {
                nodeBox.Text = ReadString(sr);
            }
            else
            {
                int throwAwayNamelen = 0;
                ReadBytes(sr, ref throwAwayNamelen);
            }
            DrawOn = ReadBool(sr);
            // The expander value is always read to keep the stream position, even when it is not
            // applied.
            bool expanderOn = ReadBool(sr);

            if (LowGame.allowTBoxes && nodeBox.Expander != null)
            {
                nodeBox.Expander.ON = expanderOn;
            }
            angle = ReadFloat(sr);
            Pos = ReadVector2(sr);
            Scale = ReadVector2(sr);
            HitFlags = ReadInt(sr);
            CollStyle = (CollNode.Style)ReadInt(sr);
            // Only rectangles get a frame cache; other styles keep whatever rectFrameInfo they
            // already had.
            if (CollStyle == Style.RECTANGLE)
            {
                rectFrameInfo = new CollRectFrameInfo();
            }
            
            // Only the id is stored; Load does not set BindJoint.
            loadedBindJointId = ReadInt(sr);
        }


        #endregion
        #region COLL_CHECKS
        public bool LineColl(Vector2 startPos, Vector2 endPos, bool fullInfo, CollHit collHit)
        {
            bool retVal = false;
            
            if (collHit.hit && collHit.t == 0)
                return false;
            if (style == Style.RECTANGLE)
            {
                retVal = CollHelp.LineRectHit(startPos, endPos, Pos, HalfSize, Angle, rectFrameInfo, fullInfo, collHit);
                 
            }
            else if (style == Style.CIRCLE)
            {
                retVal = CollHelp.LineCircleHit(startPos, endPos, Pos, Radius, fullInfo, collHit);             
            }
            else if (style == Style.LINE)
            {
                retVal = CollHelp.LineLineHit(startPos, endPos, Pos, EndPos, fullInfo, collHit);
            }
            // collNode is written only on a hit, so after a miss the CollHit keeps whatever it
            // held before.
            if (retVal)
            {
                collHit.collNode = this;
            }
            return retVal;
        }
        /// <summary>
        /// The query shape is a rectangle. This node's rectFrameInfo is passed only on the
        /// rectangle-vs-rectangle path, and threadIndex is forwarded on every path.
        /// </summary>
        public bool RectColl(
            Vector2 rectPos, Vector2 rectHalfsize, float rectAngle,
            bool fullInfo, CollHit collHit, int threadIndex)
        {
            bool retVal = false;
            
            if (style == Style.RECTANGLE)
            {
                retVal = CollHelp.RectRectHit(
                    rectPos, rectHalfsize, rectAngle,
                    Pos, HalfSize, Angle, rectFrameInfo, fullInfo, collHit, threadIndex);
            }
            else if (style == Style.CIRCLE)
            {
                retVal = CollHelp.RectCircleHit(rectPos, rectHalfsize,
                    rectAngle, Pos, Radius, fullInfo, collHit, threadIndex);
                
            }
            else if (style == Style.LINE)
            {
                // For a line node, this node's segment goes first and the query rectangle second.
                retVal = CollHelp.LineRectHit(Pos, EndPos, rectPos, 
                    rectHalfsize, rectAngle, fullInfo, collHit, threadIndex);
            }
            if (retVal)
            {
                collHit.collNode = this;
            }
            return retVal;
        }

        /// <summary>
        /// Same dispatch as RectColl, but the query is a circle. For a line node, this node's
        /// segment is passed before the circle.
        /// </summary>
        public bool CircleColl(Vector2 startPos, float circRad,
            bool fullInfo, CollHit collHit)
        {
            bool retVal = false;
            if (style == Style.RECTANGLE)
            {
                retVal =
                    CollHelp.RectCircleHit(Pos, HalfSize, Angle, rectFrameInfo,
                      startPos, circRad, fullInfo, collHit);
            }
            else if (style == Style.CIRCLE)
            {
                retVal = CollHelp.CircleCircleHit(startPos, circRad,
                    Pos, Radius, fullInfo, collHit);
            }
            else if (style == Style.LINE)
            {
                retVal = CollHelp.LineCircleHit(Pos, EndPos, startPos, circRad, fullInfo, collHit);
            }
            if (retVal)
            {
                collHit.collNode = this;
            }
            return retVal;
        }
        #endregion

        #region angle_stuff
        /// <summary>
        /// Changes the raw local position, which is an offset in joint space while the node is
        /// bound.
        /// </summary>
        public void AddToPos(Vector2 addVec)
        {
            pos += addVec;
        }
        /// <summary>
        /// Turns a world position into a joint-local one: subtract the joint position, divide by
        /// the joint scale, then undo the joint rotation. For example, a joint at (10,0) with scale
        /// (2,2) and angle 0 turns newPos (14,0) into pos (2,0).
        /// </summary>
        public void IgnoreBindSetPos(Vector2 newPos)
        {
            if (bindJoint != null)
            {
                Vector2 newVec = (newPos - bindJoint.drawInfo.pos) / bindJoint.drawInfo.scale;
                pos = MathHelp.RotateVector(newVec, -bindJoint.drawInfo.angle);
            }
            else
            {
                pos = newPos;
            }
        }
        public void AddToAngle(float addAngle)
        {
            angle += addAngle;
           
        }
        public void IgnoreBindSetAngle(float newAngle)
        {
            angle = newAngle;
        }
        public override float Angle
        {
            // The world angle is the local angle plus the joint angle.
            get {
                if (bindJoint != null)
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
                // While bound, assignments are ignored; use IgnoreBindSetAngle to change the local
                // angle.
                if(bindJoint == null)
                {
                    angle = value;
                }
            }
        }
        public void AddToScale(Vector2 addVec)
        {
            scale += addVec;
        }
        public override Vector2 Scale
        {           
            get
            {  
                if(bindJoint != null)
                {
                    // A per-component product. For example, local (1,2) times joint (3,-1) gives
                    // (3,-2).
                    return scale*bindJoint.drawInfo.scale;
                    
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

        
        /// <summary>
        /// Base half size before scaling; HalfSize, Radius, HalfSizeX and HalfSizeY all multiply it
        /// by Scale.
        /// </summary>
        protected Vector2 halfSize = new Vector2(50, 50);
        public override Vector2 HalfSize
        {
            get
            {
                // Components can be negative when Scale is negative, which is why drawing code
                // wraps them in Math.Abs.
                return new Vector2(this.Scale.X*halfSize.X, this.Scale.Y*halfSize.Y);
            }
        }


        #endregion
        #region sub_combo_angle_scale

        public float Radius
        {
            get
            {
                // Uses only the X scale. For example, Scale (2,3) gives a radius of 100.
                return Math.Abs(this.Scale.X * halfSize.X);
            }
        }
        public Vector2 EndPos
        {
            get
            {
                // The end point is DrawPos plus HalfSize rotated by Angle. For example, an unbound
                // node with angle 0 and scale 1 at (0,0) ends at (50,50). In CollOneJoint and
                // CollTwoJoint, DrawPos is the value cached by the last Pos read; arguments are
                // evaluated left to right, so callers that pass Pos before EndPos refresh it
                // first.
                Vector2 endOffset = MathHelp.RotateVector(HalfSize, Angle);
                return DrawPos + endOffset;
            }
        }
        public override float HalfSizeX
        {
            get
            {
                return this.Scale.X * halfSize.X;
            }
        }
        public override float HalfSizeY
        {
            get
            {
               return this.Scale.Y * halfSize.Y;
            }
        }

        public override float Depth
        {
            get 
            {
                // Adds the joint's depth while bound.
                if (bindJoint != null)
                {
                    return depth + bindJoint.drawInfo.depth;
                }
                else
                {
                    return depth;
                }
            }
            set 
            {

                    // Unlike the Angle and Scale setters, this writes the raw depth even while
                    // bound.
                    depth = value;

            }
        }
        #endregion

    }
}
