/*
 * Defines the base game object that levels build from. It holds position, angle, scale, tint,
 * alpha and depth, and copies each change onto an optional draw node. It also drives animation
 * clips through that node's skeleton, registers collision with the level, and links itself into a
 * tree of parent, first child and previous/next siblings. Objects come either from LayerLoadObj
 * while a level file is read, or from the SpawnObj overloads, which run SpawnObjInternal, add the
 * object to the level list and then call PostLoadWrap. Each frame GameUpdateWrap decides by camera
 * distance whether the object updates, and static recursive walkers draw, debug draw and
 * post-update the tree. Spawning only creates objects while the static postLoading flag is set,
 * and PostLoadWrap raises that flag around PostLoad.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;

namespace ClockClasses
{
    /// <summary>
    /// Layers are themselves GameObj nodes reached through the layer field. Parent, startChild,
    /// next and prev form a first-child/next-sibling tree that every recursive walker below
    /// traverses child first, then sibling.
    /// </summary>
    public class GameObj : LowObj
    {
        public static Assembly GetGameClassAssembly()
        {
            // LoadFrom resolves a bare file name against the process's current directory.
            // SpawnObjInternal calls this on every spawn to turn the class name string into a
            // Type.
            return Assembly.LoadFrom("ClockClasses.dll");
        }

        /// <summary>
        /// Set by layer classes. SetAlwaysUpdateLayers and SetUpdatedAndCalcLayers keep climbing
        /// parents only while the parent has this flag.
        /// </summary>
        public bool IsGameLayer => isGameLayer; protected bool isGameLayer = false;

        /// <summary>
        /// Which thread an object gets updated on. Objects must be updated on their assigned thread, because Verlet Nodes interact on a game level and writing might conflict between game threads.
        /// The overall object is only updated after all the game updating is done.
        /// </summary>
        public int UpdateThreadIndex { get { return updateThreadIndex; } set { updateThreadIndex = value; } }
        /// <summary>
        /// Thread index used for loading work: draw node loading, skeleton refresh and the snap
        /// update in PostLoadWrap. SpawnObjInternal overwrites it with the index the spawn was
        /// given.
        /// </summary>
        public int loadingThreadIndex = LowGame.loadingThreadIndex;
        /// <summary>
        /// Starts at LowGame.maxThreads until Update stores the real thread index. LoadAnimations
        /// copies the reference skeleton with this value, so an object that has not yet updated
        /// uses the maxThreads slot.
        /// </summary>
        protected int updateThreadIndex = LowGame.maxThreads;
        /// <summary>
        /// Distance for object to start updating. This doesn't affect drawing.
        /// </summary>
        public float updateDistSquared;
        /// <summary>
        /// When true, CheckToUpdate counts the object as in range whatever its distance from the
        /// camera.
        /// </summary>
        protected bool alwaysUpdate;

        /// <summary>
        /// Taken from defaultUpdateDist when each instance is constructed, so changing the static
        /// later only reaches objects created afterwards. updateDistSquared is not derived here and
        /// stays 0 until U_D is assigned.
        /// </summary>
        protected float updateDist = defaultUpdateDist;

        public static float defaultUpdateDist = 1000.0f; // Default easier for people to change code instead of editor. Takes effect on first level loaded, then editor after that.

        public static float defaultDrawExtentsRadius = 50.0f;

        /// <summary>
        /// SpawnObjInternal returns null unless this is true. PostLoadWrap raises it and only
        /// lowers it again if it was false on entry, so spawns made from inside a PostLoad keep it
        /// set.
        /// </summary>
        public static bool postLoading = false;

        /// <summary>
        /// Editor-exposed update distance. This setter is the only place that refreshes
        /// updateDistSquared, so writing updateDist directly leaves the squared value stale; for
        /// 1000 the squared value is 1,000,000.
        /// </summary>
        [LevEditFloat]
        public float U_D
        {
            get { return updateDist; }
            set
            {
                updateDist = value;
                updateDistSquared = updateDist * updateDist;
            }
        }

        /// <summary>
        /// Editor-exposed form of alwaysUpdate. Copy and Load move it by reflection because it
        /// carries LevEditBool.
        /// </summary>
        [LevEditBool]
        public bool A_U
        {
            get { return alwaysUpdate; }
            set { alwaysUpdate = value; }
        }

        /// <summary>
        /// Sets always-update on this object and then on every enclosing game layer. The walk stops
        /// at the first layer that is null or not a game layer, so the whole chain of game layers
        /// above the object is flagged too.
        /// </summary>
        public void SetAlwaysUpdateLayers(bool value)
        {
            A_U = value;

            // The walk starts at the layer field but climbs through Parent. The cast to GameLayer
            // is made only after the parent's isGameLayer flag has been checked.
            GameLayer checkLayer = layer;
            while (checkLayer != null && checkLayer.IsGameLayer)
            {
                checkLayer.A_U = value;

                if (checkLayer.Parent != null && checkLayer.Parent.isGameLayer)
                    checkLayer = (GameLayer)checkLayer.Parent;
                else
                    checkLayer = null;
            }
        }

        /// <summary>
        /// Climbs the same chain of game layers as SetAlwaysUpdateLayers, setting each one's
        /// Updated flag and recomputing its draw extents. Reset calls it with true.
        /// </summary>
        public void SetUpdatedAndCalcLayers(bool value)
        {
            GameLayer checkLayer = layer;
            while (checkLayer != null && checkLayer.IsGameLayer)
            {
                checkLayer.Updated = value;
                checkLayer.CalcDrawExtents();

                if (checkLayer.Parent != null && checkLayer.Parent.isGameLayer)
                    checkLayer = (GameLayer)checkLayer.Parent;
                else
                    checkLayer = null;
            }
        }

        /// <summary>
        /// True if the object is just a reference from a Bigfile (less memory)
        /// </summary>
        protected bool placeHolder = false;
        /// <summary>
        /// A placeholder skips gameplay, draw node and animation loading in LayerLoadObj. It never
        /// runs Update through GameUpdate, never post-updates, and PostLoadWrap turns its drawing
        /// off.
        /// </summary>
        public bool PlaceHolder { get { return placeHolder; } set { placeHolder = value; } }

        protected Level level;

        public virtual GameObj Owner
        {
            get { return null; }

            set { }
        }

        public virtual GameObj Maker
        {
            get { return null; }

            set { }
        }

        /// <summary>
        /// Null once RemoveFromUpdateList has run. Members that reach level.midGame without a check
        /// need it set.
        /// </summary>
        public virtual Level LevelAccess { get { return level; } set { level = value; } }

        /// <summary>
        /// Bit flags for what difficulty levels an object will load for.
        /// </summary>
        public int DifficultyFlags { get { return difficultyFlags; } set { difficultyFlags = value; } }
        /// <summary>
        /// Bit mask matched against the current difficulty in CheckDeleteDuringLevelLoad. The
        /// default is every difficulty.
        /// </summary>
        protected int difficultyFlags = MidGame.ALL_DIFFICULTIES;

        protected ObjScene drawNode;

        public DebugDraw debugDraw
        {
            // Unlike MidGameAccess, this and CamAccess dereference level with no check, so they
            // need the object to have a level.
            get { return level.midGame.debugDraw; }
        }
        public CamInfo CamAccess
        {
            get { return level.midGame.camInfo; }
        }

        public MidGame MidGameAccess
        {
            // Returns null instead of throwing when the object has no level.
            get
            {
                if (level != null)
                    return level.midGame;
                else
                    return null;
            }
        }

        public GameFileMan FileManAccess
        {
            get { return level.midGame.FileManAccess; }
        }

        public string DrawNodeName { get { return drawNodeName; } set { drawNodeName = value; } }
        /// <summary>
        /// Default draw node name. LoadGameplay replaces it with the gameplay data's RefPoseName
        /// only when the name has been set empty.
        /// </summary>
        protected string drawNodeName = "DefaultAnimObj";
        public ObjScene DrawNode { get { return drawNode; } set { drawNode = value; } }

        protected Skeleton refPose;
        /// <summary>
        /// Game skeletons are distinct from draw node skeletons, because their animations are per game object, and not draw* but only used for gameplay stuff.
        /// </summary>
        public Skeleton RefPose { get { return refPose; } set { refPose = value; } }

        public string GameplayName { get { return gameplayName; } set { gameplayName = value; } }
        protected string gameplayName = string.Empty;

        protected GameplayData gameplayData;
        public GameplayData GameplayDataProp { get { return gameplayData; } set { gameplayData = value; } }

        /// <summary>
        /// One clip per entry of gameplayData.animNames, in the same order. The index passed to
        /// PlayAnim and PlayLayeredAnim is a position in that list.
        /// </summary>
        protected AnimClip[] animClips;
        public AnimClip[] AnimClips { get { return animClips; } }

        protected bool drawOn = true;
        public bool DrawOn { get { return drawOn; } set { drawOn = value; } }

        /// <summary>
        /// These three objects are only created by LoadAnimations, and only when the gameplay data
        /// lists animations. Objects without such data keep them null, so the animation calls that
        /// dereference them without a check need that load to have happened.
        /// </summary>
        protected GameAnimData currentClipData;
        protected GameAnimData layeredClipData;
        protected AnimBlend currentAnimBlend;

        protected GameCollNode gameCollNode;
        protected bool collOn = false;
        protected bool inCollList = false;
        /// <summary>
        /// Editor-exposed collision switch. Setting it to its current value does nothing, so
        /// repeated writes from Copy or Load are harmless.
        /// </summary>
        [LevEditBool]
        public bool CollOn
        {
            get { return collOn; }
            set
            {
                if (value)
                {
                    if (!collOn)
                    {
                        collOn = true;
                        // A node is built and registered only when none exists. Turning collision
                        // off drops the node, so the next enable builds a fresh one.
                        if (gameCollNode== null) {
                            gameCollNode = new GameCollNode(this);
                            AddToCollList();
                        }
                    }
                }
                else
                {
                    if (collOn)
                    {
                        collOn = false;
                        // Removal comes before the node is dropped because RemoveFromCollList
                        // passes gameCollNode to the level's list.
                        RemoveFromCollList();
                        gameCollNode = null;
                    }
                }
            }
        }

        /// <summary>
        /// Idempotent function to be able to add that you should check possible collisions.
        /// </summary>
        public void AddToCollList()
        {
            // inCollList makes repeated calls harmless. With no level nothing is added and the
            // flag stays false, so a call made after the level is set will still register.
            if (!inCollList && level != null)
            {
                level.GameCollListAccess.AddNode(gameCollNode);
                inCollList = true;
            }


        }


        /// <summary>
        /// Idempotent function to remove that you should check possible collisions.
        /// </summary>
        public bool RemoveFromCollList()
        {
            // Returns true only when it actually removed the node. RecursiveCollRemove in Delete
            // relies on that to know whether a pass did anything.
            if (inCollList && level != null)
            {
                level.GameCollListAccess.RemoveNode(gameCollNode);
                inCollList = false;
                return true;
            }
            else
            {
                return false;
            }

        }

        protected CollExtents collExtents;
        public CollExtents CollExtents { get { return collExtents; } set { collExtents = value; } }

        public CollExtents DrawExtents
        {
            get
            {
                // Null when there is no draw node. Callers must handle that.
                if (drawNode != null)
                    return drawNode.QuadMesh.Extents;
                else
                    return null;
            }
        }


        /// <summary>
        /// Added to updateDist in CheckToUpdate, so a large mesh starts updating before its centre
        /// is within the update distance. Without a draw node the 50 default is used.
        /// </summary>
        public virtual float DrawExtentsRadius
        {
            get
            {
                if (drawNode != null)
                    return drawNode.QuadMesh.VertExtentRadius;
                else
                    return defaultDrawExtentsRadius;
            }
        }

        public virtual float DrawExtentsRadiusSquared
        {
            get
            {
                // Kept consistent with DrawExtentsRadius: for the 50 default it returns 2500.
                if (drawNode != null)
                    return drawNode.QuadMesh.VertExtentRadiusSquared;
                else
                    return defaultDrawExtentsRadius * defaultDrawExtentsRadius;
            }
        }

        /// <summary>
        /// Copies a template's placement and editor-exposed values onto this object. The SpawnObj
        /// overloads that take a template call it after the object is added to the list.
        /// </summary>
        public virtual void Copy(GameObj obj)
        {
            // These go to backing fields, not through the properties, so the draw node is not
            // updated here. The template's layer also replaces any layer set earlier by the spawn.
            layer = obj.Layer;
            pos = obj.pos;
            angle = obj.angle;
            scale = obj.scale;
            tint = obj.tint;
            alpha = obj.alpha;
            depth = obj.depth;
            hitFlagsOverride = obj.hitFlagsOverride;
            difficultyFlags = obj.difficultyFlags;

            // Reflection copying only runs when both objects are exactly the same runtime type,
            // because properties are looked up on this type and read from obj. Values are written
            // through each setter, so setter side effects run: U_D refreshes updateDistSquared,
            // and CollOn builds and registers a collision node.
            if (obj.GetType() == this.GetType())
            {
                

                PropertyInfo[] myPropInfo = this.GetType().GetProperties();

                // Editor specific properties need copying seperate.
                foreach (PropertyInfo Prop in myPropInfo)
                {
                    foreach (Attribute attr in Prop.GetCustomAttributes(typeof(LevEditFloat), false))
                    {
                        float v = (float)Prop.GetValue(obj, null);
                        Prop.SetValue(this, v, null);
                    }

                    foreach (Attribute attr in Prop.GetCustomAttributes(typeof(LevEditInt), false))
                    {
                        int v = (int)Prop.GetValue(obj, null);
                        Prop.SetValue(this, v, null);
                    }

                    foreach (Attribute attr in Prop.GetCustomAttributes(typeof(LevEditString), false))
                    {
                        string v = (string)Prop.GetValue(obj, null);
                        Prop.SetValue(this, v, null);
                    }

                    foreach (Attribute attr in Prop.GetCustomAttributes(typeof(LevEditBool), false))
                    {
                        bool v = (bool)Prop.GetValue(obj, null);
                        Prop.SetValue(this, v, null);
                    }

                    foreach (Attribute attr in Prop.GetCustomAttributes(typeof(LevEditGameObjLink), false))
                    {
                        // Object links are stored as int ids, so they are copied as ints.
                        // ConnectObj and ConnectVolume can turn such an id into an object.
                        int v = (int)Prop.GetValue(obj, null);
                        Prop.SetValue(this, v, null);
                    }
                }
            }
        }

        /// <summary>
        /// Set by PreDrawLayerWork once the layer offset is applied. Nothing in this class clears
        /// it, so the offset is added at most once per object.
        /// </summary>
        bool updatedFromLayer;

        protected GameLayer layer;
        public GameLayer Layer { get { return layer; } set { layer = value; } }

        protected Vector2 pos;
        public override Vector2 Pos
        {
            get { return pos; }
            set
            {
                // The stored position is always updated. The draw node follows only if one exists,
                // so objects without one keep just the field.
                pos = value;

                if (DrawNode != null)
                    DrawNode.Pos = value;
            }
        }



        public virtual Vector2 ExtentsPos
        {
            get
            {
                // Without a draw node this adds the AnimNode.DepthMod offset for the camera
                // position and DepthFull, the same offset CheckToUpdatePos and the vertex-extents
                // debug circle use. That path needs a level. Setting this property just sets Pos.
                if (drawNode != null)
                    return drawNode.DrawPos;
                else
                    return Pos + AnimNode.DepthMod(level.midGame.camInfo.Pos, DepthFull);
            }
            set { Pos = value; }
        }

        protected float angle;
        public virtual float Angle
        {
            get { return angle; }
            set
            {
              
                angle = value;

                if (DrawNode != null)
                    DrawNode.Angle = value;
            }
        }

        void SetByFacing()
        {
           // The draw node gets the stored scale with each axis multiplied by its facing sign:
           // scale (2, 3) with facingDirX -1 gives (-2, 3). The scale field itself is left
           // unsigned. This needs a draw node.
           DrawNode.Scale = new Vector2(facingDirX * scale.X, facingDirY * scale.Y);
        }

        /// <summary>
        /// Converts an angle for a mirrored object. Facing left reflects it about pi, facing down
        /// reflects it about 2 pi, and both flipped rotates it by pi. For 0.5 radians: left gives
        /// pi - 0.5 ≈ 2.64, down gives 2 pi - 0.5 ≈ 5.78, both give pi + 0.5 ≈ 3.64, and right/up
        /// returns 0.5 unchanged.
        /// </summary>
        public static float FacingAngConversion(float convertAng, float facingDirX, float facingDirY)
        {
            // Default Facing Right
            float retVal = 0;

            // Facing Left Up Down
            if (facingDirX < 0 && facingDirY < 0)
            {
                retVal = MathHelper.Pi + convertAng;
            }
            // Facing Left
            else if (facingDirX < 0)
            {
                retVal = MathHelper.Pi - convertAng;
            }
            // Facing Down
            else if (facingDirY < 0)
            {
                retVal = MathHelper.TwoPi - convertAng;
            }
            else
            {
                retVal = convertAng;
            }

            return retVal;
        }

        protected int facingDirX = 1;
        public virtual int FacingDirX
        {
            get { return facingDirX; }
            set
            {
               // Any value of 0 or below becomes -1 and anything positive becomes 1, so facing is
               // always a pure sign: setting 5 stores 1, and setting 0 stores -1.
               if (value <= 0)
                    facingDirX = -1;
                else
                    facingDirX = 1;

                SetByFacing();
            }
        }

        protected int facingDirY = 1;
        public virtual int FacingDirY
        {
            get { return facingDirY; }
            set
            {
                if (value <= 0)
                    facingDirY = -1;
                else
                    facingDirY = 1;

                SetByFacing();
            }
        }


        protected Vector2 scale = new Vector2(1, 1);
        public virtual Vector2 Scale
        {
            get { return scale; }
            set
            {
               
                scale = value;

                // The draw node's scale goes through SetByFacing, so a new scale keeps the current
                // facing signs.
                if (DrawNode != null)
                    SetByFacing();
            }
        }

        public virtual float UniformScale
        {
            get
            {
                // Absolute value, so a mirrored X scale still reports a positive size. Setting it
                // gives both axes the same value.
                return Math.Abs(Scale.X);
            }

            set
            {
                Scale = new Vector2(value, value);
            }
        }

        /// <summary>
        /// Half sizes are the scale itself. DebugDrawAxes uses HalfSizeX and HalfSizeY as axis
        /// lengths.
        /// </summary>
        public virtual Vector2 HalfSize { get { return new Vector2(Scale.X, Scale.Y); } }
        public virtual float HalfSizeX { get { return Scale.X; } }
        public virtual float HalfSizeY { get { return Scale.Y; } }

        private float depth;

        /// <summary>
        /// Sums this depth with the depth of each layer up the layer chain. With depth 1, a layer
        /// at 2 and that layer's layer at 0.5, the result is 3.5.
        /// </summary>
        protected float CalcDepthFull()
        {
            float retDepth = depth;

            GameObj o = layer;
            while (o != null)
            {
                retDepth += o.depth;
                o = o.layer;
            }

            return retDepth;
        }

        /// <summary>
        /// Cached result of CalcDepthFull, recomputed only in PostLoadWrap. Later Depth changes do
        /// not refresh it.
        /// </summary>
        protected float depthFull;
        public float DepthFull { get { return depthFull; } }

        public float Depth
        {
            get { return depth; }
            set
            {
                // Only the object's own depth reaches the draw node. Layer depths are added
                // separately by PreDrawLayerWork.
                depth = value;

                if (DrawNode != null)
                    DrawNode.Depth = value;
            }
        }

        Vector3 tint = Vector3.One;
        public virtual Vector3 Tint
        {
            get { return tint; }
            set
            {
                tint = value;

                if (DrawNode != null)
                    DrawNode.Tint = value;
            }
        }

        public float Red
        {
            get { return tint.X; }
            set
            {
                // tint is a field, so its components can be assigned in place. Only that one
                // channel is pushed to the draw node.
                tint.X = value;

                if (DrawNode != null)
                    DrawNode.Red = value;
            }
        }

        public float Green
        {
            get { return tint.Y; }
            set
            {
                tint.Y = value;

                if (DrawNode != null)
                    DrawNode.Green = value;
            }
        }

        public float Blue
        {
            get { return tint.Z; }
            set
            {
                tint.Z = value;

                if (DrawNode != null)
                    DrawNode.Blue = value;
            }
        }

        protected float alpha = 1.0f;
        public override float Alpha
        {
            get { return alpha; }
            set
            {
                // Opacity is stored and forwarded like the other draw values. Copy and the
                // full-save Load path restore it.
                alpha = value;

                if (DrawNode != null)
                    DrawNode.Alpha = value;
            }
        }

        protected int hitFlagsOverride = 0;
        public int HitFlagsOverride
        {
            get { return hitFlagsOverride; }
            set
            {
                // 0 means no override. A non-zero value is pushed to the draw node right away,
                // while setting it back to 0 leaves the draw node's flags untouched.
                hitFlagsOverride = value;

                if (hitFlagsOverride != 0 && drawNode != null)
                    drawNode.OverrideHitFlags(hitFlagsOverride);
            }
        }

        protected bool attachOverride = false;
        /// <summary>
        /// When hit test attaching to fixed velocity, this will not check box stuff in CollResolve. Not sure what used for, I think it makes it so caller doesn't check HasTouched.
        /// Extents maybe for fast attachments? Seemed pretty wasteful to have extents and test collision every frame. Not true, group pushing back maybe necessary anyway.
        /// </summary>
        public bool AttachOverride
        {
            get { return attachOverride; }
        }

        protected GameObj startChild;
        /// <summary>
        /// The child and sibling links are read-only from outside. Only the Child setter, Insert,
        /// SetNextDirect and RemoveFromUpdateList change them.
        /// </summary>
        public GameObj StartChild { get { return startChild; } }

        protected GameObj next;
        public GameObj Next { get { return next; } }

        protected GameObj prev;
        public GameObj Prev { get { return prev; } }

        /// <summary>
        /// Walks to the last sibling and links value after it, so recursion depth grows with the
        /// number of siblings. The ref parameters are never reassigned, so they act as plain
        /// references.
        /// </summary>
        static void RecurseSetSibling(ref GameObj obj, ref GameObj value)
        {
            if (obj.next == null)
            {
                obj.next = value;
                value.prev = obj;
            }
            else
                RecurseSetSibling(ref obj.next, ref value);

        }

        /// <summary>
        /// Set-only: appends value as the last child and sets its Parent through the virtual
        /// property. A null value is ignored.
        /// </summary>
        public GameObj Child
        {
            set
            {
                if (value != null)
                {
                    value.Parent = this;

                    if (startChild == null)
                        startChild = value;
                    else
                        RecurseSetSibling(ref startChild, ref value);
                }
            }
        }


        /// <summary>
        /// Insert a newChild before this object
        /// </summary>
        public void Insert(GameObj newChild)
        {
            // Links newChild just before this object under the same parent. If this is the first
            // child, newChild becomes the parent's startChild; otherwise the previous sibling is
            // repointed to newChild. A parent is required.
            ASSERT(parent != null, assertInsertParentNotNull);

            if (parent.startChild == this)
            {
                parent.startChild = newChild;
                prev = newChild;
                newChild.next = this;
                newChild.parent = parent;
            }
            else
            {
                if (prev != null)
                    prev.next = newChild;

                newChild.prev = prev;
                newChild.next = this;
                prev = newChild;
                newChild.parent = parent;
            }


        }

        /// <summary>
        /// Set by Delete and Die. The walkers and searches skip deleted objects.
        /// </summary>
        protected bool deleted = false;
        public bool Deleted { get { return deleted; } }

        protected bool updateDead = false;
        public bool UpdateDead { get { return updateDead; } set { updateDead = value; } }

        /// <summary>
        /// Whether the last CheckToUpdate found the object in range. Drawing, debug drawing and
        /// post-update skip the object and its whole subtree while it is false.
        /// </summary>
        protected bool updated = false;
        public bool Updated { get { return updated; } set { updated = value; } }

        /// <summary>
        /// For counting objects.
        /// </summary>
        protected bool updatedThisFrame = false;
        /// <summary>
        /// GameUpdateReset clears this and CheckToUpdate sets it, so between the two it marks
        /// objects that passed the range test this frame.
        /// </summary>
        public bool UpdatedThisFrame { get { return updatedThisFrame; } set { updatedThisFrame = value; } }

        public virtual void Delete()
        {
            ASSERT(deleted == false, assertObjNotDeleted);

            deleted = true;

            // RecursiveCollRemove stops after the first node it unregisters, and it also skips
            // that node's children and later siblings, so one pass may miss nodes. The loop
            // repeats until a full pass removes nothing, at which point every descendant is out of
            // the collision list.
            bool removedAny = true;
            while (removedAny && StartChild != null)
            {
                removedAny = false;
                RecursiveCollRemove(StartChild, ref removedAny);
            }



            // Collision removal must come before RemoveFromUpdateList, because that call clears
            // level and RemoveFromCollList needs level to reach the list.
            RemoveFromCollList();
            RemoveFromUpdateList();

            // Dropping the draw node and clips means any later call that forwards to the skeleton
            // will need a new load.
            DrawNode = null;
            animClips = null;
        }



        /// <summary>
        /// Unlike Delete, this only sets flags. The object stays linked and registered for
        /// collision, but walkers skip it because it is marked deleted.
        /// </summary>
        public virtual void Die()
        {
            UpdateDead = true;
            updated = false;
            deleted = true;
        }

        private void RecursiveCollRemove(GameObj gameObj, ref bool removedAny)
        {
            // A successful removal returns without visiting this node's children or later
            // siblings. Delete's outer loop covers them on later passes.
            if (gameObj.RemoveFromCollList())
            {
                removedAny = true;
                return;
            }


            if (gameObj.StartChild != null)
            {
                RecursiveCollRemove(gameObj.StartChild, ref removedAny);
            }
            if (gameObj.Next != null)
            {
                RecursiveCollRemove(gameObj.Next, ref removedAny);
            }
        }




        /// <summary>
        /// Detaches the object from its layer, level and sibling chain. Its own children stay
        /// attached through startChild.
        /// </summary>
        public void RemoveFromUpdateList()
        {
            layer = null;
            level = null;

            // The first deads are unhooked from a layer, which they thought would be the bottom level anyway, but just set the next after this guy to the first child.
            // Not sure if the children should even be different if they are set like that.
            if (parent != null && parent.startChild == this)
            {
                parent.startChild = next;
            }

            // Neighbours are joined around this node before its links are cleared, so the sibling
            // chain stays intact and this node can be inserted again elsewhere.
            if (prev != null)
                prev.next = next;

            if (next != null)
                next.prev = prev;

            prev = null;
            next = null;

            parent = null;
        }

        /// <summary>
        /// Brings a deleted or dead object back: flags are cleared, it counts as updated, its
        /// enclosing game layers are marked updated with fresh extents, and any layered animation
        /// is stopped.
        /// </summary>
        public virtual void Reset()
        {
            deleted = false;
            updateDead = false;
            updated = true;
            SetUpdatedAndCalcLayers(true);

            StopLayeredAnim();
        }


        /// <summary>
        /// Call this to set any parent chain. Not sure why it was here and not in derived classes.
        /// </summary>
        public virtual GameObj Parent
        {
            // Virtual so derived classes can react when the Child setter assigns a parent. Insert
            // and SetNextDirect write the field directly instead.
            get { return parent; }
            set { parent = value; }
        }
        protected GameObj parent;

        public void SetNextDirect(GameObj newNext)
        {
            // Links newNext directly after this object. It does not update the old next's prev or
            // set newNext.next; SpawnNewLayerDuringGame uses it only when the neighbour has no
            // next.
            newNext.parent = parent;
            newNext.prev = this;

            next = newNext;
        }

        public static GameObj RecursiveFindNextEnd(GameObj obj)
        {
            // Returns the last sibling reached through next, or obj itself when it has no next.
            if (obj.next == null)
                return obj;
            else
                return RecursiveFindNextEnd(obj.next);
        }

        public static GameObj FindNextLayerEnd(GameObj obj)
        {
            // Advances only while the following sibling is a GameLayer, so it stops before the
            // first non-layer. It returns obj itself when obj's next is not a layer.
            while (obj.Next != null && obj.Next is GameLayer)
                obj = obj.Next;

            return obj;
        }
        public static void RecursiveFindFirstType(Type findType, GameObj checkObj, ref GameObj findObj)
        {
            // Matches on the exact runtime type, so subclasses of findType are not found. Deleted
            // and dead objects are passed over. A match stops descent below and after that node in
            // its branch, but other branches still run, so findObj ends as the last match visited.
            if (checkObj != null && checkObj.GetType() == findType && !checkObj.Deleted && !checkObj.UpdateDead)
                findObj = checkObj;
            else
            {
                if (checkObj.startChild != null)
                    RecursiveFindFirstType(findType, checkObj.startChild, ref findObj);

                if (checkObj.next != null)
                    RecursiveFindFirstType(findType, checkObj.next, ref findObj);
            }
        }

        public static void RecursiveFindById(int findId, GameObj checkObj, ref GameObj findObj)
        {
            // Same traversal as RecursiveFindFirstType, keyed on id. If two live objects share an
            // id, the one visited last wins.
            if (checkObj != null && !checkObj.Deleted && !checkObj.UpdateDead && checkObj.id == findId)
                findObj = checkObj;
            else
            {
                if (checkObj.startChild != null)
                    RecursiveFindById(findId, checkObj.startChild, ref findObj);

                if (checkObj.next != null)
                    RecursiveFindById(findId, checkObj.next, ref findObj);
            }
        }

        public Volume ConnectVolume(int vLink)
        {
            // A negative link means none. The id is resolved through the level, and a found object
            // that is not a Volume also gives null.
            if (vLink > -1)
            {
                GameObj retObj = null;

                level.FindGameObj(vLink, ref retObj);

                if (retObj != null && retObj is Volume)
                    return (Volume)retObj;
            }

            return null;
        }

        public GameObj ConnectObj(int gLink)
        {
            // As ConnectVolume but with no type filter. A negative link gives null without
            // searching.
            if (gLink > -1)
            {
                GameObj retObj = null;

                level.FindGameObj(gLink, ref retObj);

                return retObj;
            }

            return null;
        }

        public void ASSERT(bool condition, string message)
        {
        }

        /// <summary>
        /// Empty by default. Overrides receive the object and hit involved when ground or climbing
        /// contact starts, stops or moves, and when the level completes.
        /// </summary>
        public virtual void NewGroundForObj(GameObj obj, CollHit collHit)
        { }

        public virtual void NewClimbingForObj(GameObj obj, CollHit collHit)
        { }

        public virtual void HeroClimbingMovement(GameObj obj, CollHit collHit)
        { }

        public virtual void StoppedGroundForObj(GameObj obj)
        { }

        public virtual void StoppedClimbingForObj(GameObj obj)
        { }

        public virtual void LevelCompleted()
        { }

        /// <summary>
        /// objName is a local parameter, so the concatenation has no effect outside this call. The
        /// level is stored after Pos is set; the Pos setter does not use level.
        /// </summary>
        public virtual void Initialize(Level newLevel, Vector2 startPos, string objName)
        {
            objName = objName + id;
            Pos = startPos;

            level = newLevel;
            // A fresh extents object is created on every Initialize. GatherCollExtents and HitTest
            // use it without a null check.
            collExtents = new CollExtents();
        }

        /// <summary>
        /// Editor support functions.
        /// </summary>
        public virtual void LiveUpdateOn(MidGame useMidGame, ObjScene editorDrawNode) { }
        public virtual void LiveUpdateOff() { }
        public virtual void EditorLiveUpdate(FrameTime frameTime) { }

        /// <summary>
        /// LevelDrawObj Owner is editDraw + layerPos already. Meant to be overridden.
        /// <param name="drawOn">Specifies whether or not to actually draw, could just be updating Editdraw.</param>
        /// <param name="depthOn">Specifies whether or not to use depth.</param>
        /// </summary>
        public virtual void EditorDraw(LowObj editObj, ObjScene editorDrawNode, Vector2 layerPos, float layerDepth, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo, ref Vector2 editDrawPos, bool drawOn, bool depthOn)
        {
            // Offsets the editor node by the layer position and, when depth is on, the layer
            // depth; optionally draws it; then subtracts the same amounts. The node ends where it
            // started, and editDrawPos receives the position that includes the layer offset.
            if (editorDrawNode != null)
            {
                editorDrawNode.Pos += layerPos;
                if (depthOn)
                    editorDrawNode.Depth += layerDepth;

                if (drawOn)
                    editorDrawNode.EditorDraw(graphics, ddraw, camInfo, false);

                editDrawPos = editorDrawNode.Pos;

                if (depthOn)
                    editorDrawNode.Depth -= layerDepth;

                editorDrawNode.Pos -= layerPos;
            }
        }

        public virtual void EditorDrawLiveUpdate(ObjScene editorDrawNode, Vector2 layerPos, float layerDepth, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo, ref Vector2 editDrawPos, bool drawOn, bool depthOn)
        {
            if (editorDrawNode != null)
            {
                // Unlike EditorDraw, this first copies the object's current position and scale
                // onto the editor node, so live changes show before the same temporary layer
                // offset is applied.
                editorDrawNode.Pos = Pos;
                editorDrawNode.Scale = Scale;

                editorDrawNode.Pos += layerPos;
                if (depthOn)
                    editorDrawNode.Depth += layerDepth;

                if (drawOn)
                    editorDrawNode.EditorDraw(graphics, ddraw, camInfo, false);

                editDrawPos = editorDrawNode.Pos;
                if (depthOn)
                    editorDrawNode.Depth -= layerDepth;

                editorDrawNode.Pos -= layerPos;
            }

        }


        /// <summary>
        /// Begin AnimNode-Skeleton forwarders.
        /// </summary>

        public Joint GetJoint(int jointId)
        {
            // These forwarders reach drawNode.Skel directly and need a loaded draw node.
            return drawNode.Skel.GetJoint(jointId);
        }

        public void ReprocessJoint(Joint joint, float timeStep, float lengthCap, int newThreadIndex)
        {
            drawNode.Skel.ReprocessJoint(joint, timeStep, lengthCap, newThreadIndex);
        }

        public void ReprocessJoint(Joint joint, int newThreadIndex)
        {
            drawNode.Skel.ReprocessJoint(joint, newThreadIndex);
        }

        public void RefreshSkel(int useThreadIndex)
        {
            drawNode.Skel.RefreshSkel(useThreadIndex);
        }

        public virtual bool IsDead()
        {
            // Base objects are never dead, take no damage and report zero velocity. The damage and
            // velocity methods return false and Vector2.Zero.
            return false;
        }

        public virtual bool DamageHit(DamageInfo damage)
        {
            return false;
        }

        public virtual bool CanTakeDamage()
        {
            return false;
        }

        public virtual Vector2 GetVelocity()
        {
            return Vector2.Zero;
        }

        /// <summary>
        /// End AnimNode-Skeleton forwarders.
        /// </summary>

        public bool AnimDone()
        {
            // Needs currentClipData, which exists only after LoadAnimations found animation names.
            return !currentClipData.playing;
        }

        public bool AnimDoneLayered()
        {
            return !layeredClipData.playing;
        }

        public void PlayLayeredAnim(int index, float blendTime, float playSpeed)
        {
            // Starts the clip at that position in animClips on the layered channel. The index must
            // lie inside the array.
            layeredClipData.StartPlayLayered(this, animClips[index], playSpeed);
        }

        public void PlayAnim(int index, float blendTime, float playSpeed)
        {
            // Does nothing when no clips were loaded.
            if (animClips != null)
            {
                if (currentClipData != null)
                {
                    // A positive blend time sets the blend up from the current frame number, so
                    // the old pose fades into the new clip. A zero or negative time ends any
                    // running blend at once, so the new clip shows immediately.
                    if (blendTime > 0)
                    {
                        currentAnimBlend.Setup(blendTime, currentClipData.frameNum);
                    }
                    else if (currentAnimBlend != null && !currentAnimBlend.finished)
                    {
                        currentAnimBlend.SetFinished();
                    }
                }

                currentClipData.StartPlay(this, animClips[index], playSpeed);
            }
        }

        /// <summary>
        /// This is mostly to have an animation that keeps playing if it is already going.
        /// </summary>
        public bool ResumeAnim(int testIndex)
        {
            // Compares the current clip's list index with testIndex. On a match the clip simply
            // resumes from its current frame and true is returned; otherwise nothing changes and
            // false tells the caller to start the clip itself.
            if (currentClipData.animClip.ListIndex == testIndex)
            {
                currentClipData.playing = true;
                return true;
            }
            else
                return false;
        }

        public void ResumeAnim()
        {
            currentClipData.playing = true;
        }

        public void StopAnim()
        {
            currentClipData.playing = false;
        }

        public void StopLayeredAnim()
        {
            // The layered data may be null for objects without animations. When a reference pose
            // exists, the draw skeleton's layered channels are disconnected from it, which needs a
            // draw node.
            if (layeredClipData != null)
            {
                layeredClipData.playing = false;
            }

            if (RefPose != null)
                DrawNode.Skel.DisconnectLayeredToRefChannels(RefPose);
        }

        public int CurrentAnimIndex()
        {
            // Returns -1 when no clip has been started.
            if (currentClipData.animClip != null)
                return currentClipData.animClip.ListIndex;
            else
                return -1;
        }

        public void RandomizeAnimFrame()
        {
            // Picks a frame number from level.Rand up to the clip's FrameEnd. The +1 keeps the
            // result at least 1 for any non-negative draw.
            currentClipData.frameNum = level.Rand.Next(currentClipData.animClip.FrameEnd - 1) + 1;
        }

        public int GetFrameMax()
        {
            return currentClipData.animClip.FrameEnd;
        }

        public bool JustPastFrame(float checkFrame)
        {
            // True only on the step where the frame crosses checkFrame moving forward: old 9.6 and
            // new 10.2 with check 10 gives true, and the next step, with old 10.2, gives false. An
            // event keyed on it therefore fires once per crossing.
            if (currentClipData.frameNum >= checkFrame && currentClipData.oldFrameNum < checkFrame)
                return true;

            return false;
        }

        public bool JustPastLayeredFrame(float checkFrame)
        {
            if (layeredClipData.frameNum >= checkFrame && layeredClipData.oldFrameNum < checkFrame)
                return true;

            return false;
        }

        public bool JustPastFrameReverse(float checkFrame)
        {
            // Mirror of JustPastFrame for clips playing backwards: old 10.4 and new 9.8 with check
            // 10 gives true.
            if (currentClipData.frameNum <= checkFrame && currentClipData.oldFrameNum > checkFrame)
                return true;

            return false;
        }

        public void SetAnimFrame(float newFrame)
        {
            currentClipData.frameNum = newFrame;
        }

        public void SetAnimLayeredFrame(float newFrame)
        {
            layeredClipData.frameNum = newFrame;
        }

        public void SetAnimSpeed(float newSpeed)
        {
            currentClipData.playSpeed = newSpeed;
        }

        public float GetAnimFrame()
        {
            return currentClipData.frameNum;
        }

        public void ForceAnimRefresh(int newThreadIndex)
        {
            // Rebuilds the skeleton pose at the current frames with a zero time step, without
            // advancing any clip or the blend. The layered frame is used only while the layered
            // clip plays.
            float frameNum = 0;
            float layeredFrameNum = 0;

            if (layeredClipData != null && layeredClipData.playing)
            {

                layeredFrameNum = layeredClipData.frameNum;
            }

            if (currentClipData != null)
            {
                frameNum = currentClipData.frameNum;
            }

            drawNode.Skel.UpdateTree(frameNum, layeredFrameNum, 0, currentAnimBlend, newThreadIndex);
        }

        /// <summary>
        /// Advances the layered clip, then the main clip, poses the skeleton with both frame
        /// numbers and the current blend, and only then advances the blend. The skeleton update
        /// therefore sees the blend weight from before this step.
        /// </summary>
        public void UpdateAnims(float timeStep)
        {
            float frameNum = 0;
            float layeredFrameNum = 0;

            if (layeredClipData != null && layeredClipData.playing)
            {
                layeredClipData.Update(timeStep);
                // If the layered clip ended during this update, its channels are disconnected at
                // once. Its last frame number is still passed to the skeleton for this step.
                if (!layeredClipData.playing)
                    StopLayeredAnim();

                layeredFrameNum = layeredClipData.frameNum;
            }

            if (currentClipData != null)
            {
                currentClipData.Update(timeStep);

                frameNum = currentClipData.frameNum;
            }

            // Uses the thread index stored by the last Update call.
            drawNode.Skel.UpdateTree(frameNum, layeredFrameNum, timeStep, currentAnimBlend, updateThreadIndex);

            if (currentClipData != null && currentAnimBlend != null)
            {
                if (!currentAnimBlend.finished)
                {
                    // The blend reports it is still running by returning true. It is marked
                    // finished on the first step where it returns false.
                    if (!currentAnimBlend.Update(timeStep))
                    {
                        currentAnimBlend.SetFinished();
                    }
                }
            }
        }

        public float GetFrameLerp(float startFrame, float endFrame)
        {
            // Runs from 1 at startFrame to 0 at endFrame. For start 10 and end 20, frame 15 gives
            // 0.5. Lerp does not clamp, so frame 25 gives -0.5.
            return MathHelper.Lerp(1.0f, 0.0f, (currentClipData.frameNum - startFrame) / (endFrame - startFrame));
        }

        public virtual void ExitedUpdateRange()
        {
            // Leaving update range takes a colliding object out of the level's collision list, and
            // EnteredUpdateRange puts it back. Only objects with collision on are touched.
            if (collOn)
                RemoveFromCollList();
        }

        public virtual void EnteredUpdateRange()
        {
            if (collOn)
                AddToCollList();
        }

        public bool ObjInVolume(Volume testVol, GameObj gameObj)
        {
            return ObjInVolume(testVol, gameObj.Pos);
        }

        public bool ObjInVolume(Volume testVol, Vector2 gameObjPos)
        {
            if (testVol != null)
            {
                Vector2 tryPos = gameObjPos;

                // The point is rotated into the volume's unrotated frame by turning its offset
                // from the volume position by -angle, so the axis-aligned bounds test below works
                // for rotated volumes.
                if (testVol.angle != 0)
                {
                    Vector2 dif = tryPos - testVol.pos;

                    tryPos = MathHelp.RotateVector(dif, -testVol.angle);

                    tryPos += testVol.pos;
                }

                // Strict comparisons, so a point exactly on an edge is outside. Top is the larger
                // Y, so Y must lie between Bottom and Top.
                if (tryPos.X > testVol.Left && tryPos.X < testVol.Right && tryPos.Y < testVol.Top && tryPos.Y > testVol.Bottom)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if a player(less TagJustAdded), is in the volume.
        /// </summary>
        public bool PlayerInVolume(Volume testVol, bool liveOnly, bool combatOnly)
        {
            return false;
        }

        public bool AllPlayersInVolume(Volume testVol, bool combatOnly)
        {
            return false;
        }

        /// <summary>
        /// Adds the AnimNode.DepthMod offset for the camera position and depth to checkPos and
        /// measures that point's distance from the origin. With updateDist 1000 and radius 50 the
        /// limit is 1050, so a sum of (600, 800), length 1000, updates.
        /// </summary>
        public static bool CheckToUpdatePos(Vector2 camPos, Vector2 checkPos, float checkDepth, float totalUpdateDist)
        {
            Vector2 depthMod = AnimNode.DepthMod(camPos, checkDepth);


            Vector2 updatePos = checkPos + depthMod;

            Vector2 middle = Vector2.Zero;

            float dist = Vector2.Distance(updatePos, middle);

            if (dist < totalUpdateDist)
                return true;
            else
                return false;

        }

        public virtual bool CheckToUpdate()
        {
            // The always-update flag, the debug override or being within range all count as in
            // range. Range is updateDist plus the draw radius, measured on the full depth.
            if (A_U || level.midGame.debugAlwaysUpdate || CheckToUpdatePos(level.midGame.camInfo.Pos, Pos, DepthFull, updateDist + DrawExtentsRadius))
            {
                UpdatedThisFrame = true;

                // Entered and Exited fire only when the state changes, so collision registration
                // follows the object in and out of range without repeated calls.
                if (!updated)
                {
                    Updated = true;
                    EnteredUpdateRange();
                }
            }
            else
            {
                if (updated)
                {
                    Updated = false;
                    ExitedUpdateRange();
                }
            }

            return updated;
        }

        public void GameUpdateReset()
        {
            updatedThisFrame = false;
        }

        public bool GameUpdateWrap(FrameTime frameTime, int newThreadIndex)
        {
            if (LevelAccess != null)
            {
                // checkUpdateObjects counts every object tested this frame, and updatedObjects
                // only those that passed.
                LevelAccess.checkUpdateObjects++;

                bool wasUpdated = updated;
                if (CheckToUpdate())
                {
                    LevelAccess.updatedObjects++;
                    GameUpdate(frameTime, newThreadIndex);
                }

                // Returns true if the object was updated before or after the check, so the frame
                // on which it leaves range still reports true.
                return wasUpdated || updated;
            }
            else
                return false;
        }

        public void GameUpdate(FrameTime frameTime, int newThreadIndex)
        {
            // Placeholders pass the range check but never run Update.
            if (!PlaceHolder)
                Update(frameTime, newThreadIndex);
        }

        public override void Update(FrameTime frameTime, int newThreadIndex)
        {
            // The thread index is recorded before anything else, because UpdateAnims and collision
            // hit tests index per-thread data with it.
            UpdateThreadIndex = newThreadIndex;

            if (drawNode != null)
            {
                drawNode.Update(null, null, frameTime);
                UpdateAnims(frameTime.GetStep());
            }
        }

        public void UpdateHeroMod(FrameTime frameTime, int newThreadIndex)
        {
            UpdateThreadIndex = newThreadIndex;

            if (drawNode != null)
            {
                drawNode.Update(null, null, frameTime);
                // Same as Update except the animation advances by GetStepHeroMod; UpdateNoMod uses
                // GetStepNoMod. The draw node still receives the full frameTime.
                UpdateAnims(frameTime.GetStepHeroMod());
            }
        }

        public void UpdateNoMod(FrameTime frameTime, int newThreadIndex)
        {
            UpdateThreadIndex = newThreadIndex;

            if (drawNode != null)
            {
                drawNode.Update(null, null, frameTime);
                UpdateAnims(frameTime.GetStepNoMod());
            }
        }

        public virtual void TriggerOn(int number)
        {
        }

        public virtual void TriggerOff(int number)
        {
        }

        public virtual void DebugDrawLevEditor(ObjScene editorDrawNode, DebugDraw ddraw)
        {
            
        }

        public virtual void DebugDraw(DebugDraw ddraw)
        {
            if (drawNode != null)
            {
                drawNode.DebugDrawGame(ddraw);

                // Which overlays appear is chosen by the flags on midGame, so this needs a level.
                if (level.midGame.debugDrawSkel)
                {
                    drawNode.Skel.DebugDrawGame(ddraw, Vector3.UnitX);
                }

                if (level.midGame.debugDrawColl && CollOn)
                {
                    // CollNode.collNodeColor is a static shared by all nodes, so it is set just
                    // before this object's collision nodes are drawn: jump-through overrides use
                    // jumpThroughNodeColor, and everything else uses the default.
                    if ((hitFlagsOverride & (int)CollNode.HitFlagsEnum.JUMP_THROUGH) != 0)
                        CollNode.collNodeColor = jumpThroughNodeColor;
                    else
                        CollNode.collNodeColor = CollNode.defaultCollNodeColor;

                    drawNode.CollNodes.DebugDrawGame(ddraw);
                }

                if (level.midGame.debugDrawCollExtents && collOn)
                {
                    Vector2 retMin = Vector2.Zero;
                    Vector2 retMax = Vector2.Zero;
                    // Draws the gathered collision extents as a rectangle from GetInfo's min and
                    // max values.
                    collExtents.GetInfo(ref retMin, ref retMax);
                    ddraw.DrawRect(retMin, retMax.X, retMax.Y, 0.0f, Vector3.UnitY);
                }

                if (level.midGame.debugDrawVertExtents)
                {
                    Vector2 extentsPos = Pos + AnimNode.DepthMod(level.midGame.camInfo.Pos, DepthFull);
                    ddraw.DrawCircleInternal(extentsPos, DrawExtentsRadius, Vector3.UnitZ, 2);
                }
            }
        }

        protected void PreDrawLayerWork()
        {
            // Adds the layer's position and depth to this object once, turning layer-relative
            // values into combined ones. The guard flag stops a second call from adding them
            // again.
            if (layer != null && !updatedFromLayer)
            {
                Pos += layer.Pos;
                Depth += layer.Depth;

                updatedFromLayer = true;
            }
        }

        public override void Draw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
        {
            // Draws only through the draw node; objects without one draw nothing here. RecurseDraw
            // checks DrawOn before calling.
            if (drawNode != null)
            {
                drawNode.GameDraw(graphics, ddraw, camInfo);
            }

        }

        protected void PostDrawLayerWork()
        {
        }

        public override void PostDraw()
        {
        }

        public void DebugDrawAxes(DebugDraw ddraw)
        {
            // Draws the X axis along the object's angle with length HalfSizeX, and the Y axis a
            // quarter turn further with length HalfSizeY, both from Pos.
            Vector2 tipEnd = HalfSizeX * MathHelp.AngToVector(Angle) + Pos;
            ddraw.DrawLine(Pos, tipEnd, Vector3.UnitX);
            tipEnd = HalfSizeY * MathHelp.AngToVector(MathHelper.PiOver2 + Angle) + Pos;
            ddraw.DrawLine(Pos, tipEnd, Vector3.UnitY);
        }

        public delegate void RecurseCallback(GameObj gameObj);

        /// <summary>
        /// Pre-order walk: a node's callback runs before its children, then its later siblings.
        /// Deleted nodes get no callback, but their children and siblings are still visited.
        /// </summary>
        public static void RecursiveCall(GameObj gameObj, RecurseCallback callback)
        {
            if (gameObj != null)
            {
                if (!gameObj.Deleted)
                {
                    callback(gameObj);
                }

                if (gameObj.StartChild != null)
                {
                    RecursiveCall(gameObj.StartChild, callback);
                }

                if (gameObj.Next != null)
                {
                    RecursiveCall(gameObj.Next, callback);
                }
            }
        }

        /// <summary>
        /// Post-order walk: children and later siblings are handled before the node itself, so the
        /// last object in a list gets its callback first. Deleted nodes are skipped the same way as
        /// in RecursiveCall.
        /// </summary>
        public static void RecursiveCallReverseOrder(GameObj gameObj, RecurseCallback callback)
        {
            if (gameObj != null)
            {
                if (gameObj.StartChild != null)
                {
                    RecursiveCallReverseOrder(gameObj.StartChild, callback);
                }

                if (gameObj.Next != null)
                {
                    RecursiveCallReverseOrder(gameObj.Next, callback);
                }

                if (!gameObj.Deleted)
                {
                    callback(gameObj);
                }
            }
        }

        public static void RecurseDebugDraw(GameObj gameObj, DebugDraw ddraw)
        {

            // A deleted or out-of-range object hides its whole subtree from debug drawing, but its
            // later siblings are still visited.
            if (!gameObj.Deleted && gameObj.Updated)
            {
                gameObj.DebugDraw(ddraw);
                gameObj.PostDraw();

                if (gameObj.StartChild != null)
                {
                    RecurseDebugDraw(gameObj.StartChild, ddraw);
                }


            }

            if (gameObj.Next != null)
            {
                RecurseDebugDraw(gameObj.Next, ddraw);
            }



        }

        public static void RecurseDraw(GameObj gameObj, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
        {


            if (!gameObj.Deleted && gameObj.Updated)
            {
                // DrawOn only controls this object's own draw. Its children are drawn either way
                // as long as it is live and updated.
                if (gameObj.DrawOn)
                    gameObj.Draw(graphics, ddraw, camInfo);

                if (gameObj.StartChild != null)
                {
                    RecurseDraw(gameObj.StartChild, graphics, ddraw, camInfo);
                }
            }

            if (gameObj.Next != null)
            {
                RecurseDraw(gameObj.Next, graphics, ddraw, camInfo);
            }


        }

        public static void RecursivePostUpdate(GameObj gameObj, FrameTime frameTime)
        {
            if (!gameObj.Deleted && gameObj.Updated)
            {
                // Children are post-updated before their parent, and placeholders skip their own
                // PostUpdate while still passing it on to their children.
                if (gameObj.StartChild != null)
                {
                    RecursivePostUpdate(gameObj.StartChild, frameTime);
                }

                if (!gameObj.PlaceHolder)
                    gameObj.PostUpdate(frameTime);
            }

            if (gameObj.Next != null)
                RecursivePostUpdate(gameObj.Next, frameTime);
        }

        protected void ForceBendFixup(int bigBendloopNum, int recoverLoopNum, float timeStep)
        {
            drawNode.Skel.ForceBendFixup(bigBendloopNum, recoverLoopNum, timeStep);
        }

        public void LevelDestroyWrap()
        {
            LevelDestroy();
        }

        public virtual void LevelDestroy()
        {

        }

        /// <summary>
        /// Call this on objects as they are created during a level
        /// </summary>
        public void PostLoadWrap()
        {
            // The previous flag is saved so a nested call does not lower postLoading while an
            // outer PostLoadWrap is still running.
            bool prePostLoading = postLoading;

            postLoading = true;

            // With collision on, the layer offset is applied before the skeleton snap and extents
            // gather below, so those see the combined position. Otherwise it is applied after
            // them.
            if (collOn)
                PreDrawLayerWork();


            UpdateDead = false;
            CheckHitFlagOverride();

            if (DrawNode != null)
            {
                // The skeleton is refreshed, snapped to its bind joints and posed at frame 0, then
                // drawn once so the quad mesh extents can be gathered from the posed result. This
                // uses the loading thread index.
                drawNode.Skel.RefreshSkel(loadingThreadIndex);
                drawNode.Skel.SnapVerletToBindJoints();
                drawNode.Skel.UpdateTree(0, 0, 16.0f, null, loadingThreadIndex);

                // Skip everything and just draw to update skeleton
                drawNode.Draw(level.midGame.graphics, level.midGame.camInfo);
                drawNode.QuadMesh.GatherExtents(MidGameAccess.graphics);
            }

            if (PlaceHolder)
                DrawOn = false;


            // Computed after the layer offset may have been applied, and cached for the range test
            // and extents position.
            depthFull = CalcDepthFull();

            if (!collOn)
                PreDrawLayerWork();

            PostLoad();


            // PostLoad runs while spawning is allowed. The flag is lowered afterwards only if this
            // call raised it.
            if (!prePostLoading)
                postLoading = false;
        }

        void CheckHitFlagOverride()
        {
            // Reapplies a non-zero hit flag override to the freshly loaded draw node, but only for
            // colliding objects.
            if (CollOn && hitFlagsOverride != 0 && DrawNode != null)
                drawNode.OverrideHitFlags(hitFlagsOverride);
        }

        /// <summary>
        /// How a spawned object is placed in the level's object list. DONT_ADD leaves it unlisted.
        /// </summary>
        public enum AddStyle
        {
            DONT_ADD,
            LIST_END,
            BEFORE_OBJ,
            AFTER_OBJ,
            IN_SPECIFIC_LAYER,
        }

        public static GameLayer SpawnNewLayerDuringGame(GameObj layerNeighbor, AddStyle addStyle)
        {
            GameLayer retObj;

            // BEFORE_OBJ inserts the new layer just before the neighbour. Every other style places
            // it right after: it is inserted before the neighbour's next, or linked directly when
            // the neighbour is last.
            retObj = GameLayer.SpawnLayer(layerNeighbor.LevelAccess);

            if (addStyle == AddStyle.BEFORE_OBJ)
            {
                layerNeighbor.Insert(retObj);
            }
            else
            {
                if (layerNeighbor.Next != null)
                {
                    GameObj after = layerNeighbor.Next;

                    after.Insert(retObj);
                }
                else
                    layerNeighbor.SetNextDirect(retObj);
            }

            return retObj;
        }

        private static void FindEffectsPlaceholder()
        {
        }

        static void SpawnAddObj(GameObj listParent, GameObj newObj, Level newLevel, GameLayer newLayer, AddStyle updateListAddStyle)
        {

            // LIST_END appends through the level list with the given layer. The before/after
            // styles anchor on listParent. IN_SPECIFIC_LAYER anchors on the layer itself with the
            // before flag false. DONT_ADD skips all branches.
            if (updateListAddStyle == AddStyle.LIST_END)
            {
                newLevel.GameObjList.AddObj(newObj, newLevel, newLayer);
            }
            else if (updateListAddStyle == AddStyle.BEFORE_OBJ || updateListAddStyle == AddStyle.AFTER_OBJ)
            {
                newLevel.GameObjList.AddObjSpecific(listParent, newObj, newLevel, newLayer, updateListAddStyle == AddStyle.BEFORE_OBJ);
            }
            else if (updateListAddStyle == AddStyle.IN_SPECIFIC_LAYER)
            {
                newLevel.GameObjList.AddObjSpecific(newLayer, newObj, newLevel, newLayer, false);
            }
        }


        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent,
                                    Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Level newLevel, GameLayer newLayer,
                                    AddStyle updateListAddStyle)
        {
            // Every overload follows the same order: build the object, add it to the list, then
            // PostLoadWrap. PostLoad therefore runs with the object already listed. This one uses
            // the default blend, no name overrides and the loading thread.
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, string.Empty, string.Empty, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, Quad.defaultNonSetBlend, newLevel, newLevel.midGame, newLayer, LowGame.loadingThreadIndex);
            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent, GameObj template,
                            Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Level newLevel, GameLayer newLayer,
                            AddStyle updateListAddStyle)
        {
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, string.Empty, string.Empty, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, Quad.defaultNonSetBlend, newLevel, newLevel.midGame, newLayer, LowGame.loadingThreadIndex);
            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);
            // The template's values are copied after the object is built and listed, so they
            // replace the start transform and layer passed in.
            spawnObj.Copy(template);

            // Cleared after Copy so a template that is a placeholder still yields a fully loaded,
            // updating object.
            spawnObj.placeHolder = false;

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent, GameObj template,
                                       Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Level newLevel, GameLayer newLayer,
                                       AddStyle updateListAddStyle, int newThreadIndex)
        {
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, string.Empty, string.Empty, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, Quad.defaultNonSetBlend, newLevel, newLevel.midGame, newLayer, newThreadIndex);
            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);
            spawnObj.Copy(template);

            spawnObj.placeHolder = false;

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent, string newDrawNodeName, string newGameplayName,
                                        Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Level newLevel, GameLayer newLayer,
                                        AddStyle updateListAddStyle)
        {
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, newDrawNodeName, newGameplayName, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, Quad.defaultNonSetBlend, newLevel, newLevel.midGame, newLayer, LowGame.loadingThreadIndex);

            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent,
                                        Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Level newLevel, GameLayer newLayer,
                                        AddStyle updateListAddStyle, int newThreadIndex)
        {
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, string.Empty, string.Empty, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, Quad.defaultNonSetBlend, newLevel, newLevel.midGame, newLayer, newThreadIndex);
            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent, string newDrawNodeName, string newGameplayName,
                                Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Level newLevel, GameLayer newLayer,
                                AddStyle updateListAddStyle, int newThreadIndex)
        {
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, newDrawNodeName, newGameplayName, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, Quad.defaultNonSetBlend, newLevel, newLevel.midGame, newLayer, newThreadIndex);

            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent, string newDrawNodeName, string newGameplayName,
                                        Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Blend blendMode, Level newLevel, GameLayer newLayer,
                                        AddStyle updateListAddStyle)
        {
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, newDrawNodeName, newGameplayName, startPos, startAngle, startScale, startFacingDirX, startFacingDirY, blendMode, newLevel, newLevel.midGame, newLayer, LowGame.loadingThreadIndex);

            SpawnAddObj(listParent, spawnObj, newLevel, newLayer, updateListAddStyle);

            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        /// <summary>
        /// Called at the beginning of an DrawNode level if the accompanying level editor.
        /// </summary>
        public static GameObj SpawnObj(string spawnClass, GameObj owner, GameObj listParent, string newDrawNodeName, string newGameplayName,
                                Vector2 startPos, float startAngle, Vector2 startScale, Blend blendMode, MidGame midGame)
        {
            // The editor spawn takes the level being loaded, whose content manager it loads with.
            GameObj spawnObj = SpawnObjInternal(spawnClass, owner, newDrawNodeName, newGameplayName, startPos, startAngle, startScale, 1, 1, blendMode, midGame.levelLoaded, midGame, null, LowGame.loadingThreadIndex);

            // This editor overload neither adds the object to a level list nor gives it a layer,
            // and its facing is fixed at 1, 1.
            spawnObj.PostLoadWrap();

            return spawnObj;
        }

        public static GameObj SpawnObjInternal(string spawnClass, GameObj owner, string newDrawNodeName, string newGameplayName,
                                        Vector2 startPos, float startAngle, Vector2 startScale, int startFacingDirX, int startFacingDirY, Blend setBlend, Level newLevel, MidGame midGame, GameLayer newLayer, int newThreadIndex)
        {
            // Returns null when called outside post-loading, so spawning from normal update code
            // needs postLoading to be set.
            if (postLoading)
            {

                // The class name must be a full type name present in the game class assembly.
                // Passing true makes GetType throw when it is not found.
                Type typeObj = GetGameClassAssembly().GetType(spawnClass, true);

                GameObj retObj = SpawnTypeObj(newLevel, typeObj, Vector2.Zero);

                if (!string.IsNullOrEmpty(newDrawNodeName))
                    retObj.DrawNodeName = newDrawNodeName;

                if (!string.IsNullOrEmpty(newGameplayName))
                    retObj.GameplayName = newGameplayName;

                // Gameplay loads before the draw node because LoadGameplay may fill in
                // drawNodeName. The draw node loads before the transform setters so they can
                // forward to it. Animations load after it because LoadAnimations reads its
                // skeleton.
                retObj.LoadGameplay(midGame, newLevel.ContentMan);
                retObj.LoadDrawObj(midGame, setBlend, newLevel.ContentMan, newThreadIndex);
                retObj.Owner = owner;
                retObj.Pos = startPos;
                retObj.Angle = startAngle;
                retObj.Scale = startScale;
                retObj.LoadAnimations(midGame, newLevel.ContentMan);

                retObj.Layer = newLayer;

                // Facing is set after scale because SetByFacing multiplies the stored scale and
                // needs the draw node.
                retObj.FacingDirX = startFacingDirX;
                retObj.FacingDirY = startFacingDirY;

                retObj.loadingThreadIndex = newThreadIndex;

                return retObj;


            }
            else
                return null;
        }

        public static GameObj SpawnTypeObj(Level newLevel, Type makeType, Vector2 startPos)
        {

            // The type needs a public parameterless constructor for Activator.CreateInstance. It
            // is initialised at startPos with its short type name.
            GameObj returnObj = (GameObj)Activator.CreateInstance(makeType);

            returnObj.Initialize(newLevel, startPos, makeType.Name);

            return returnObj;
        }

        public void PlaySound(string cueName)
        {
            // Sounds play only after the level finishes post-loading and while sound is switched
            // on, so cues requested during loading are dropped.
            if (level.PostLoadFinished && level.midGame.debugSoundOn)
            {
                level.midGame.FileManAccess.soundBank.PlayCue(cueName);
            }
        }

        public Cue PlaySoundFull(string cueName)
        {
            if (level.PostLoadFinished && level.midGame.debugSoundOn)
            {
                // Returns the cue so the caller can control it, or null when sound was not
                // allowed. A cue is played only when the bank returns one.
                Cue cue = level.midGame.FileManAccess.soundBank.GetCue(cueName);

                if (cue != null)
                    cue.Play();

                return cue;
            }

            return null;
        }

        /// <summary>
        /// Derived version can override for random stuff
        /// </summary>
        public virtual bool CheckDeleteDuringLevelLoad()
        {
            // Deletes the object when none of its difficulty bits match the current difficulty:
            // flags 0b011 against difficulty 0b100 give 0, so it is deleted.
            if ((DifficultyFlags & MidGameAccess.Difficulty) == 0)
                return true;
            else
                return false;
        }

        public void LoadDrawObj(MidGame midGame, Blend setBlend, ContentManager contentMan, int newThreadIndex)
        {
            GameFileMan fileMan = midGame.FileManAccess;

            // Three sources in order: the big file when it holds draw nodes, the content pipeline
            // when a content manager is given, and otherwise the file manager with no content
            // manager.
            if (fileMan.bigFileDrawNodes != null)
                drawNode = fileMan.LoadDrawNode(midGame, drawNodeName, contentMan, newThreadIndex);
            else if (contentMan != null)
            {

                // Loads through ObjScene.CurrentContentMan and copies the result into this
                // object's own scene, creating one if needed. contentMan is passed on only to the
                // copy.
                ObjScene dNode = ObjScene.CurrentContentMan.Load<ObjScene>(FileMan.GetDrawNodeFolderName() + drawNodeName);

                if (drawNode == null)
                {
                    drawNode = new ObjScene(midGame, "drawNode");
                }

                drawNode.Copy(dNode, contentMan, newThreadIndex);
            }
            else
            {
                drawNode = fileMan.LoadDrawNode(midGame, drawNodeName, null, newThreadIndex);
            }

            // The draw node is told its owner so it can reach back to this object.
            drawNode.OwnerObj = this;

            // Quad.defaultNonSetBlend marks that no blend was requested, leaving the draw node's
            // own blend mode in place.
            if (setBlend != Quad.defaultNonSetBlend)
                drawNode.BlendMode = setBlend;
        }

        public static GameObj LayerLoadObj(string typeStr, Assembly gameClassAss, Level newLevel, MidGame midGame, ByteArray sr, float version, GameLayer newLayer, ContentManager contentMan)
        {
            int checkObjId = 0;
            // Two ints are read into the same variable and not used, so they only advance the
            // reader. A blend mode int follows, then the header.
            AnimNode.ReadBytes(sr, ref checkObjId);
            AnimNode.ReadBytes(sr, ref checkObjId);

            Blend setBlend = (Blend)ReadInt(sr);

            int newId = 0;
            string newDrawNodeName = string.Empty;
            string newGameplayName = string.Empty;
            bool hasGameplay = false;
            bool isPlaceHolder = false;
            LoadHeader(sr, version, ref newId, ref newDrawNodeName, ref newGameplayName, ref hasGameplay, ref isPlaceHolder);

            // Raises the global id counter past a loaded id: with objIdNum 5 and newId 9 it
            // becomes 10.
            if (objIdNum < newId)
                objIdNum = newId + 1;

            Type typeObj = gameClassAss.GetType(typeStr, true);

            GameObj returnObj = SpawnTypeObj(newLevel, typeObj, Vector2.Zero);

            returnObj.id = newId;
            returnObj.DrawNodeName = newDrawNodeName;

            if (hasGameplay)
                returnObj.GameplayName = newGameplayName;

            // A placeholder loads no gameplay, draw node or animations, but still reads its saved
            // values through Load so the reader stays in step.
            returnObj.placeHolder = isPlaceHolder;

            if (!returnObj.PlaceHolder)
            {
                returnObj.LoadGameplay(midGame, contentMan);
                returnObj.LoadDrawObj(midGame, setBlend, contentMan, LowGame.loadingThreadIndex);
            }

            returnObj.Load(sr, version, contentMan);

            if (!returnObj.PlaceHolder)
            {
                returnObj.LoadAnimations(midGame, contentMan);
            }
            // Clumsy with positions, needs to be done after load because the layers store the positions they started with.
            returnObj.Layer = newLayer;

            return returnObj;
        }

        public static int debugLoadObjectCount = 0;

        private static string assertInsertParentNotNull = "Insert, parent is null.";
        private static string assertObjNotDeleted = "Delete, but object already deleted.";

        public static Vector3 colorWireframe = new Vector3(.4f, .4f, .4f);
        public static Vector3 bindNodeColor = new Vector3(.3f, .3f, .3f);
        public static Vector3 jumpThroughNodeColor = new Vector3(0.0f, 1.0f, 0.2f);

        public static float debugRad = 5.0f;

        /// <summary>
        /// Reads, in order, the id, the draw node name, a flag telling whether a gameplay name
        /// follows, that name if present, and the placeholder flag. Each call counts toward
        /// debugLoadObjectCount.
        /// </summary>
        public static void LoadHeader(ByteArray sr, float version, ref int newId, ref string newDrawNodeName, ref string newGameplayName, ref bool hasGameplay, ref bool isPlaceHolder)
        {
            debugLoadObjectCount++;
            newId = ReadInt(sr);

            newDrawNodeName = AnimNode.ReadString(sr);

            hasGameplay = AnimNode.ReadBool(sr);
            if (hasGameplay)
                newGameplayName = AnimNode.ReadString(sr);

            isPlaceHolder = AnimNode.ReadBool(sr);

        }

        public void LoadGameplay(MidGame midGame, ContentManager contentMan)
        {
            // Does nothing without a gameplay name. Sources are chosen in the same order as
            // LoadDrawObj: big file, content pipeline, then the file manager alone.
            if (!string.IsNullOrEmpty(gameplayName))
            {
                GameFileMan fileMan = midGame.FileManAccess;

                if (fileMan.bigFileGameplayData != null)
                    gameplayData = fileMan.LoadGameplayData(gameplayName, contentMan);
                else if (contentMan != null)
                    gameplayData = contentMan.Load<GameplayData>(FileMan.GetGameplayFolderName() + gameplayName);
                else
                    gameplayData = fileMan.LoadGameplayData(gameplayName, null);

                // An empty draw node name falls back to the gameplay data's reference pose name.
                // This only matters before LoadDrawObj runs.
                if (string.IsNullOrEmpty(drawNodeName))
                    drawNodeName = gameplayData.RefPoseName;
            }
        }

        static void LoadAnimation(int index, MidGame midGame, GameObj gameObj, string animName, ref AnimClip animClip, ContentManager contentMan)
        {
            GameFileMan fileMan = midGame.FileManAccess;

            if (fileMan.bigFileAnims != null)
                animClip = fileMan.LoadAnimation(animName, index, gameObj, contentMan);
            else if (contentMan != null)
            {
                // The target skeleton and list index are placed in AnimClip statics immediately
                // before Load. The clip is then connected to ObjScene.publicRefPose, which
                // LoadAnimations sets before calling this.
                AnimClip.publicSkel = gameObj.DrawNode.Skel;
                AnimClip.publicListIndex = index;
                animClip = AnimClip.CurrentContentMan.Load<AnimClip>(FileMan.GetAnimFolderName() + animName);
                AnimClip.publicSkel.ConnectToRefChannels(ObjScene.publicRefPose, animClip.ChannelList);
                AnimClip.publicSkel.CopyZeroSkel();
            }
            else
                animClip = fileMan.LoadAnimation(animName, index, gameObj, null);
        }

        public void TradeDrawValuesAnim(Skeleton skel)
        {
            Joint jointCopy = skel.jointStartCopy;
            Joint start = skel.JointStart;

            // Moves the root joint's scale onto the object: scale (2, 2) with a joint copy scale
            // of (1.5, 1.5) becomes (2.5, 2.5). The root joint is then neutralised to scale one
            // and zero tint, alpha and depth.
            Scale = this.scale - Vector2.One + jointCopy.Scale;
            start.Scale = Vector2.One;

            start.Tint = Vector3.Zero;
            start.Alpha = 0;
            start.Depth = 0;
        }

        public void TradeDrawValues(Skeleton skel)
        {
            Joint jointCopy = skel.jointStartCopy;
            Joint start = skel.JointStart;

            // Unlike TradeDrawValuesAnim, this replaces the object's scale, tint, alpha and depth
            // with the joint copy's values outright, then neutralises the root joint the same way.
            Scale = jointCopy.Scale;
            Tint = jointCopy.Tint;
            Alpha = jointCopy.Alpha;
            Depth = jointCopy.Depth;

            start.Scale = Vector2.One;
            start.Tint = Vector3.Zero;
            start.Alpha = 0;
            start.Depth = 0;
        }

        public void LoadAnimations(MidGame midGame, ContentManager contentMan)
        {
            // With animation names, this builds clip state, blend and a reference pose copied from
            // the draw skeleton, moves root draw values onto the object, publishes the reference
            // pose for the clip loads, then loads each clip by index.
            if (gameplayData != null && gameplayData.animNames.Length > 0)
            {
                currentClipData = new GameAnimData();
                layeredClipData = new GameAnimData();
                currentAnimBlend = new AnimBlend();

                refPose = new Skeleton("refPose");


                refPose.CopySkel(DrawNode.Skel, updateThreadIndex);
                refPose.MakeJointStartCopy();



                TradeDrawValuesAnim(refPose);

                // Kinda bad.
                ObjScene.publicRefPose = refPose;

                animClips = new AnimClip[gameplayData.animNames.Length];

                for (int i = 0; i < gameplayData.animNames.Length; i++)
                {
                    LoadAnimation(i, midGame, this, gameplayData.animNames[i], ref animClips[i], contentMan);
                }
            }
            else
            {
                // Without animations, only the root draw values of the draw skeleton are moved
                // onto the object, and only when the skeleton has a start joint. This needs a draw
                // node.
                if (drawNode.Skel.JointStart != null)
                {
                    drawNode.Skel.MakeJointStartCopy();

                    if (drawNode.Skel.VerletNodes != null)
                        TradeDrawValuesAnim(drawNode.Skel);
                    else
                        TradeDrawValuesAnim(drawNode.Skel);
                }
            }
        }

        public override void Load(ByteArray sr, float version, ContentManager contentMan)
        {
            // A full save stores every value in a fixed order: angle, position, scale, colour,
            // alpha, depth, hit flags, then difficulty flags.
            if (version == Level.fullSaveVersion)
            {
                Angle = ReadFloat(sr);


                float posX = ReadFloat(sr);
                float posY = ReadFloat(sr);

                Pos = new Vector2(posX, posY);

                posX = ReadFloat(sr);
                posY = ReadFloat(sr);

                Scale = new Vector2(posX, posY);

                Red = ReadFloat(sr);
                Green = ReadFloat(sr);
                Blue = ReadFloat(sr);

                Alpha = ReadFloat(sr);
                Depth = ReadFloat(sr);

                HitFlagsOverride = ReadInt(sr);

                DifficultyFlags = ReadInt(sr);

            }
            else
            {
                // Otherwise a bit mask tells which values were stored, and missing ones take
                // loadDefaults. Bit 0 is angle, then scale X, scale Y, red, green, blue, alpha,
                // depth, hit flags and difficulty flags. Position is always stored. A mask of 9
                // reads angle and red and defaults the rest.
                int dataChange = ReadInt(sr);
                if ((dataChange & 1) == 1)
                    Angle = ReadFloat(sr);
                else
                    Angle = loadDefaults[(int)LOAD_DEFAULT.ANGLE];
                dataChange >>= 1;


                float posX = ReadFloat(sr);
                float posY = ReadFloat(sr);

                Pos = new Vector2(posX, posY);

                if ((dataChange & 1) == 1)
                    posX = ReadFloat(sr);
                else
                    posX = loadDefaults[(int)LOAD_DEFAULT.SCALE_X];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    posY = ReadFloat(sr);
                else
                    posY = loadDefaults[(int)LOAD_DEFAULT.SCALE_Y];
                dataChange >>= 1;

                Scale = new Vector2(posX, posY);

                if ((dataChange & 1) == 1)
                    Red = ReadFloat(sr);
                else
                    Red = loadDefaults[(int)LOAD_DEFAULT.RED];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    Green = ReadFloat(sr);
                else
                    Green = loadDefaults[(int)LOAD_DEFAULT.GREEN];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    Blue = ReadFloat(sr);
                else
                    Blue = loadDefaults[(int)LOAD_DEFAULT.BLUE];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    Alpha = ReadFloat(sr);
                else
                    Alpha = loadDefaults[(int)LOAD_DEFAULT.ALPHA];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    Depth = ReadFloat(sr);
                else
                    Depth = loadDefaults[(int)LOAD_DEFAULT.DEPTH];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    HitFlagsOverride = ReadInt(sr);
                else
                    HitFlagsOverride = loadDefaults[(int)LOAD_DEFAULT.HIT_FLAGS];
                dataChange >>= 1;

                if ((dataChange & 1) == 1)
                    DifficultyFlags = ReadInt(sr);
                else
                    DifficultyFlags = loadDefaults[(int)LOAD_DEFAULT.DIFF_FLAGS];
            }

            // varCount counts name and value entries together, so two float properties are stored
            // as 4. Each name is matched to a property on this type, and its LevEdit attribute
            // decides how the value is read.
            int varCount = ReadInt(sr);
            while (varCount > 0)
            {
                string propName = AnimNode.ReadString(sr);

                PropertyInfo Prop = this.GetType().GetProperty(propName);
                varCount--;

                if (Prop != null)
                {
                    object[] attrArray = Prop.GetCustomAttributes(typeof(LevEditFloat), false);

                    if (attrArray.Length > 0)
                    {
                        float newFloat = LowObj.ReadFloat(sr);
                        varCount--;

                        Prop.SetValue(this, newFloat, null);
                    }
                    else
                    {
                        attrArray = Prop.GetCustomAttributes(typeof(LevEditInt), false);

                        if (attrArray.Length > 0)
                        {
                            int intValue = LowObj.ReadInt(sr);
                            varCount--;

                            Prop.SetValue(this, intValue, null);
                        }
                        else
                        {
                            attrArray = Prop.GetCustomAttributes(typeof(LevEditString), false);

                            if (attrArray.Length > 0)
                            {
                                string newString = AnimNode.ReadString(sr);
                                varCount--;

                                Prop.SetValue(this, newString, null);
                            }
                            else
                            {
                                attrArray = Prop.GetCustomAttributes(typeof(LevEditBool), false);

                                if (attrArray.Length > 0)
                                {
                                    bool boolValue = LowObj.ReadBool(sr);
                                    varCount--;

                                    Prop.SetValue(this, boolValue, null);
                                }
                                else
                                {
                                    attrArray = Prop.GetCustomAttributes(typeof(LevEditGameObjLink), false);
                                    if (attrArray.Length > 0)
                                    {
                                        int linkId = LowObj.ReadInt(sr);
                                        varCount--;

                                        Prop.SetValue(this, linkId, null);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When the type has no property of that name, the next entry is read as a
                    // string and counted, so the reader stays in step.
                    AnimNode.ReadString(sr);
                    varCount--;
                }
            }
        }

        /// <summary>
        /// Turn on ConsiderForViewHero at levels as they are loaded to make sure they are considered.
        /// DEBUG ACHIEVEMENTS ORDER is kept in MidGame.
        /// </summary>
        virtual public void ConsiderForViewHero(Vector2 checkPos)
        {
            // Only reports the position to the level when the global camera flags include the hero
            // bit.
            if ((MidGame.cameraFlags & (int)MidGame.CAM_FLAGS.HERO) != 0)
            {
                level.ConsiderForViewHero(checkPos);
            }
        }

        /// <summary>
        /// Turn on ConsiderForViewNormal at levels as they are loaded to make sure they are considered.
        /// DEBUG ACHIEVEMENTS ORDER is kept in MidGame.
        /// </summary>
        public void ConsiderForViewNormal(Vector2 checkPos)
        {
            if ((MidGame.cameraFlags & (int)MidGame.CAM_FLAGS.NORMAL) != 0)
            {
                level.ConsiderForView(checkPos);
            }
        }

        public void ConsiderForViewFlags(Vector2 checkPos, MidGame.CAM_FLAGS camFlags)
        {
            // Generic form of the two methods above: any caller-chosen camera flag gates the
            // normal ConsiderForView call.
            if ((MidGame.cameraFlags & (int)camFlags) != 0)
            {
                level.ConsiderForView(checkPos);
            }
        }

        private static void RecursiveGatherCollExtents(CollNode cNode, CollExtents extents, int threadIndex)
        {


            // Every collision node in the tree, children first and then siblings, adds itself to
            // the shared extents.
            cNode.GatherExtents(extents, threadIndex);

            if (cNode.StartChild != null)
            {
                RecursiveGatherCollExtents((CollNode)cNode.StartChild, extents, threadIndex);
            }

            if (cNode.Next != null)
            {
                RecursiveGatherCollExtents((CollNode)cNode.Next, extents, threadIndex);
            }
        }

        public void GatherCollExtents(int newThreadIndex)
        {
            // Skips deleted, dead and node-less objects. The extents are reset before gathering,
            // so they describe only the current collision nodes.
            if (!deleted && !UpdateDead && drawNode != null && drawNode.CollNodes.CollStart != null)
            {
                collExtents.Reset();
                RecursiveGatherCollExtents(drawNode.CollNodes.CollStart, collExtents, newThreadIndex);
            }
        }

        public static void RecursiveGameObjHitTest(CollNode cNode, CollNode callerNode, CollInfo collInfo, CollHit collHit)
        {
            // Each caller collision node whose flags match the caller flags is tested against
            // cNode with the caller node's own shape. Children and siblings are visited whether or
            // not this node matched.
            if ((collInfo.callerFlags & callerNode.HitFlags) != 0)
            {
                bool overallResult = false;

                if (callerNode.CollStyle == CollNode.Style.LINE)
                {
                    cNode.LineColl(callerNode.DrawPos, callerNode.EndPos, collInfo.fullInfo, collHit);
                }
                else if (callerNode.CollStyle == CollNode.Style.RECTANGLE)
                {
                    overallResult = cNode.RectColl(callerNode.DrawPos, callerNode.HalfSize, callerNode.Angle, collInfo.fullInfo, collHit, collInfo.caller.UpdateThreadIndex);
                }
                else if (callerNode.CollStyle == CollNode.Style.CIRCLE)
                {
                    overallResult = cNode.CircleColl(callerNode.DrawPos, callerNode.Radius, collInfo.fullInfo, collHit);
                }

                if (overallResult)
                {
                    collHit.callerCollNode = callerNode;
                }

            }

            if (callerNode.StartChild != null)
            {
                RecursiveGameObjHitTest(cNode, (CollNode)callerNode.StartChild, collInfo, collHit);
            }

            if (callerNode.Next != null)
            {
                RecursiveGameObjHitTest(cNode, (CollNode)callerNode.Next, collInfo, collHit);
            }
        }

        private static void RecursiveHitTest(CollNode cNode, CollInfo collInfo, CollNode.Style style, CollHit collHit)
        {


            // Only nodes whose hit flags overlap the query flags are tested, but the walk
            // continues into every child and sibling. GAMEOBJ queries test this node against the
            // caller's whole collision tree.
            if ((collInfo.flags & cNode.HitFlags) != 0)
            {
                if (style == CollNode.Style.LINE)
                {
                    cNode.LineColl(collInfo.pos1, collInfo.pos2, collInfo.fullInfo, collHit);
                }
                else if (style == CollNode.Style.RECTANGLE)
                {
                    cNode.RectColl(collInfo.pos1, collInfo.halfSize, collInfo.angle, collInfo.fullInfo, collHit, collInfo.caller.UpdateThreadIndex);
                }
                else if (style == CollNode.Style.CIRCLE)
                {
                    cNode.CircleColl(collInfo.pos1, collInfo.radius, collInfo.fullInfo, collHit);
                }
                else if (style == CollNode.Style.GAMEOBJ)
                {
                    RecursiveGameObjHitTest(cNode, collInfo.caller.drawNode.CollNodes.CollStart, collInfo, collHit);
                }
            }

            if (cNode.StartChild != null)
            {
                RecursiveHitTest((CollNode)cNode.StartChild, collInfo, style, collHit);
            }

            if (cNode.Next != null)
            {
                RecursiveHitTest((CollNode)cNode.Next, collInfo, style, collHit);
            }
        }

        /// <summary>
        /// Broad phase against this object's gathered extents, then the narrow phase over its
        /// collision nodes. Deleted, out-of-range, non-colliding and node-less objects are skipped.
        /// </summary>
        public void HitTest(CollInfo collInfo, CollNode.Style style, CollHit collHit)
        {
            if (!Deleted && Updated && CollOn && drawNode != null && drawNode.CollNodes.CollStart != null)
            {
                bool extentsHit = false;

                Vector2 extentsMin = Vector2.Zero;
                Vector2 extentsMax = Vector2.Zero;
                collExtents.GetInfo(ref extentsMin, ref extentsMax);



                // None of the gameObjs involved should need a high updateThreadIndex
                if (collInfo.caller != null)
                {
                    // Scratch hit data is taken per thread, indexed by the caller's update thread.
                    // Without a caller no broad test runs, so extentsHit stays false and nothing
                    // is hit.
                    CollHit extentsCollHit = CollSharedInfo.collShared[collInfo.caller.updateThreadIndex].extentsCollHit;

                    extentsCollHit.Reset();

                    if (style == CollNode.Style.LINE)
                    {
                        extentsHit = CollHelp.LineRectHit(collInfo.pos1, collInfo.pos2, extentsMin, extentsMax, 0, false, extentsCollHit, collInfo.caller.UpdateThreadIndex);
                    }
                    else if (style == CollNode.Style.RECTANGLE)
                    {
                        extentsHit = CollHelp.RectRectHit(collInfo.pos1, collInfo.halfSize, collInfo.angle, extentsMin, extentsMax, 0, false, extentsCollHit, collInfo.caller.UpdateThreadIndex);
                    }
                    else if (style == CollNode.Style.CIRCLE)
                    {
                        extentsHit = CollHelp.RectCircleHit(extentsMin, extentsMax, 0, collInfo.pos1, collInfo.radius, false, extentsCollHit, collInfo.caller.UpdateThreadIndex);
                    }
                    else if (style == CollNode.Style.GAMEOBJ)
                    {
                        Vector2 callerMin = Vector2.Zero;
                        Vector2 callerMax = Vector2.Zero;

                        if (collInfo != null && collInfo.caller != null && collInfo.caller.collExtents != null)
                        {
                            collInfo.caller.collExtents.GetInfo(ref callerMin, ref callerMax);

                            extentsHit = CollHelp.RectRectHit(callerMin, callerMax, extentsMin, extentsMax, false, extentsCollHit);
                        }
                    }
                }

                if (extentsHit)
                {
                    bool wasHit = collHit.hit;
                    float oldT = collHit.t;

                    RecursiveHitTest(drawNode.CollNodes.CollStart, collInfo, style, collHit);

                    // This object claims the hit only if the narrow test produced a new or nearer
                    // one. If another object left t at 0.6 and this one brings it to 0.3, gameObj
                    // becomes this; if t stays 0.6, the earlier owner is kept.
                    if (!wasHit || oldT > collHit.t)
                    {
                        if (collHit.hit)
                        {
                            collHit.gameObj = this;
                        }
                    }
                }
            }
        }

        public void CamShakeAndVibration(Random rand, float newSpeed, float newDist, float newShakeTime, float leftMotor, float rightMotor, float vibrateTime)
        {
            // Forwards to the game for camera shake and controller vibration, so it needs a level.
            MidGameAccess.CamShakeAndControllerVibration(rand, newSpeed, newDist, newShakeTime, leftMotor, rightMotor, vibrateTime);
        }
    }


}
