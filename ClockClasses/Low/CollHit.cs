/*
 * Holds the record for one collision query, per-thread scratch point buffers, and two caches that
 * are tied to the game clock. A CollHit carries the hit flag, the node and object that were hit,
 * the hit point, normal and t, and Reset restores its defaults so one instance can be reused.
 * CollExtents holds an axis-aligned min/max box. Its Reset reinitialises that box only once per
 * value of LowGame.currentTimeMs, so further Reset calls in the same tick leave the box as it is.
 * InitStatics must run before extentsVecs is indexed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Low
{
    public class CollHit
    {
        /// <summary>
        /// Reset writes this into t, matching the field's own initial value of 1.
        /// </summary>
        static float defaultT = 1;
        #region Mem_Vars
        public bool hit;
        public LowObj gameObj;
        public CollNode collNode;
        public CollNode callerCollNode;
        public Vector2 pos = Vector2.Zero;
        public Vector2 normal = Vector2.Zero;
        /// <summary>
        /// LineColl returns false without testing when a hit is already recorded here with t equal
        /// to 0.
        /// </summary>
        public float t = 1.0f;
        public bool startInside;
        public bool allInside;
        public bool allOutside;
        #endregion
        /// <summary>
        /// Every field except callerCollNode goes back to its starting value.
        /// </summary>
        public void Reset()
        {
            hit = false;
            gameObj = null;
            collNode = null;
            pos = Vector2.Zero;
            normal = Vector2.Zero;
            t = defaultT;
            startInside = false;
            allInside = false;
            allOutside = false;

        }
    }
    public class CollExtentsVecs
    {
        #region Mem_Vars
        public Vector2[] vecPts;
        public Vector2[] vecOtherPts;

        public int threadIndex;
        public int checkThreadIndex;
        /// <summary>
        /// The setter writes both threadIndex and checkThreadIndex, so the two agree after
        /// construction or after any assignment through the property.
        /// </summary>
        public int ThreadIndex
        {
            get
            {
                return threadIndex;
            }
            set
            {
                threadIndex = value;
                checkThreadIndex = value;
            }
        }
        #endregion
        #region Init
        public CollExtentsVecs(int newThreadIndex)
        {
            // Both buffers hold four points.
            vecPts = new Vector2[4];
            vecOtherPts = new Vector2[4];
            ThreadIndex = newThreadIndex;
        }
        #endregion
    }
    public class CollExtents
    {
        /// <summary>
        /// One slot per thread index plus one more. For example, a maxThreads of 4 gives slots 0
        /// through 4.
        /// </summary>
        static int collStaticsMax = LowGame.maxThreads + 1;
        static bool staticsInitted = false;
        public static CollExtentsVecs[] extentsVecs = null;
        
        public static void InitStatics()
        {
            // The staticsInitted guard makes any later call do nothing.
            if (!staticsInitted)
            {
                staticsInitted = true;
                extentsVecs = new CollExtentsVecs[collStaticsMax];
                for (int i = 0; i < extentsVecs.Length; i++)
                {
                    extentsVecs[i] = new CollExtentsVecs(i);
                }
            }
        }

        #region Mem_Vars
        public Vector2 max;
        public Vector2 min;

        int lastMsUpdate = -1;
        #endregion
        /// <summary>
        /// True only during the millisecond tick in which Reset last reinitialised the box.
        /// </summary>
        public bool ValidInfo()
        {
            return LowGame.currentTimeMs == lastMsUpdate;
        }

        #region Get_Info
        public float GetRadius()
        {
            // Half the length of the box diagonal. For example, min (0,0) and max (6,8) give a
            // diagonal of 10 and a radius of 5.
            Vector2 diff = max - min;
            return 0.5f * diff.Length();
        }
        public void GetInfo(ref Vector2 center, ref Vector2 halfSize)
        {
            // Center is the midpoint and halfSize is max minus center. For example, min (0,0) and
            // max (6,8) give center (3,4) and halfSize (3,4).
            center = new Vector2((max.X + min.X) * 0.5f, (max.Y + min.Y) * 0.5f);
            halfSize = new Vector2(max.X - center.X, max.Y - center.Y);
        }
        public void Reset()
        {
            if (!ValidInfo())
            {
                // Starts from an inverted box, min at +megaNumber and max at -megaNumber, so any
                // real point lies below min and above max.
                min = new Vector2(CollHelp.megaNumber, CollHelp.megaNumber);
                max = -min;
                lastMsUpdate = LowGame.currentTimeMs;
            }
        }
        #endregion

        #region Debug_Funcs
        public void DebugDraw(DebugDraw ddraw)
        {
            Vector2 center = Vector2.Zero;
            Vector2 halfSize = Vector2.Zero;

            GetInfo(ref center, ref halfSize);
            // Drawn axis-aligned, with angle 0 and colour Vector3.UnitY.
            ddraw.DrawRect(center, halfSize.X, halfSize.Y, 0, Vector3.UnitY);
        }
        #endregion

        #region Init
        public CollExtents()
        {
        }
        #endregion

    }
    public class CollRectFrameInfo
    {
        public Vector2[] pts;

        int lastMsUpdate = -1;

        #region Init
        public CollRectFrameInfo()
        {
            pts = new Vector2[4];
        }
        public bool ValidInfo()
        {
            return LowGame.currentTimeMs == lastMsUpdate;
        }
        /// <summary>
        /// Only stamps the current tick, so ValidInfo turns true for this tick; pts is not cleared.
        /// </summary>
        public void Reset()
        {
            lastMsUpdate = LowGame.currentTimeMs;
        }
        #endregion
    }
}
