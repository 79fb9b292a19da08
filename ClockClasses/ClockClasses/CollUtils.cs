/*
 * Holds per-thread scratch objects for collision and damage queries, and the line-query parameters
 * they use. InitStatics builds one CollSharedInfo per thread index, LowGame.maxThreads plus one of
 * them, and each owns its own CollInfo, hit records and DamageInfo. Callers can then pick the
 * entry for their thread index instead of allocating. CollInfo is filled by InitLine or cleared by
 * Reset before a query.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EHelp;

namespace ClockClasses
{
    public class CollSharedInfo
    {
        /// <summary>
        /// Setting ThreadIndex also sets checkThreadIndex to the same value.
        /// </summary>
        public int ThreadIndex
        {
            get { return this.threadIndex; }
            set
            {
                this.threadIndex = value;
                this.checkThreadIndex = value;
            }
        }

        public int threadIndex;
        public int checkThreadIndex;
        public CollHit extentsCollHit;
        public CollInfo generalCollInfo;
        public CollHitGame generalCollHit;
        public CollHit dbCollHit;
        public DamageInfo damageInfo;

        static bool staticsInitted = false;

        static int collSharedMax = LowGame.maxThreads + 1;
        public static CollSharedInfo[] collShared = null;

        public CollSharedInfo( int newThreadIndex )
        {
            ThreadIndex = newThreadIndex;

            extentsCollHit = new CollHit();

            generalCollInfo = new CollInfo();
            generalCollHit = new CollHitGame();
            dbCollHit = new CollHit();
            damageInfo = new DamageInfo();
        }

        /// <summary>
        /// Runs its body once, and later calls keep the existing array. Each entry's index matches
        /// its thread index, so collShared[2] belongs to thread 2.
        /// </summary>
        public static void InitStatics()
        {
            if ( !staticsInitted )
            {
                staticsInitted = true;

                collShared = new CollSharedInfo[ collSharedMax ];

                for ( int i = 0; i < collShared.Length; ++i )
                {
                    collShared[i] = new CollSharedInfo( i );
                }
            }
        }
    }

    public class CollHitGame : CollHit
    {
        public GameObj HitObj
        {
            // The setter accepts only a GameObj, and the getter casts the base field back to
            // GameObj.
            get { return (GameObj)gameObj; }
            set { gameObj = value; }
        }

        public CollHitGame()
        {

        }
    }

    public class CollInfo
    {
        public GameObj caller;
        public Vector2 pos1 = Vector2.Zero;
        public Vector2 pos2 = Vector2.Zero;
        public Vector2 halfSize = Vector2.Zero;
        public float angle;
        public float radius;

        public int flags;
        public int callerFlags;

        public bool fullInfo;

        /// <summary>
        /// Sets up a line query from startPos to endPos with radius and angle zeroed; callerFlags
        /// is cleared and halfSize is left unchanged.
        /// </summary>
        public void InitLine( GameObj newCaller, int testFlags, Vector2 startPos, Vector2 endPos, bool newFullInfo )
        {
            caller = newCaller;
            callerFlags = 0;
            flags = testFlags;
            pos1 = startPos;
            pos2 = endPos;
            fullInfo = newFullInfo;

            radius = 0;
            angle = 0;
        }

        public void Reset()
        {
            caller = null;
            pos1 = Vector2.Zero;
            pos2 = Vector2.Zero;
            halfSize = Vector2.Zero;
            angle = 0;
            radius = 0;

            flags = 0;
            callerFlags = 0;
        }
    }
}
