using System.Threading;
using EHelp;

namespace Low
{
    /// <summary>
    /// Runs a worker that updates the sibling chain of objects from StartLayer up to, but not
    /// including, EndLayer, in step with the level's frame events.
    /// </summary>
    public class GameObjThreadManager
    {
        private int threadArrayIndex = 0;

        //      (AUTO-SET) - Processor Affinity For Threads
        private int processorIndex = 1;
        private GameObj startLayer;
        private GameObj endLayer;
        private Level currentLevel;
        private FrameTime frameTime;

        private Thread thread = null;

        public GameObj StartLayer { set { startLayer = value; } }
        public GameObj EndLayer { set { endLayer = value; } }
        public Level CurrentLevel { set { currentLevel = value; } }
        public FrameTime FrameTimeAccess { set { frameTime = value; } }
        public Thread ThreadAccess { get { return thread; } }

        public GameObjThreadManager()
        {

        }

        /// <summary>
        /// Only the first call has an effect. Later calls keep the existing thread, index and
        /// processor.
        /// </summary>
        public void AllocateUpdateThread( int newThreadArrayIndex, int newProcessorIndex )
        {
            if ( thread == null )
            {
                processorIndex = newProcessorIndex;
                threadArrayIndex = newThreadArrayIndex;

                thread = new Thread( new ThreadStart( Run ) );
                thread.Start();
            }
        }

        public void AbortThread()
        {
            thread.Abort();
        }

        public void Run()
        {
            int[] affinityMask = new int[1] { processorIndex };
            // SetProcessorAffinity is the Xbox 360 XNA call that pins this thread to one hardware
            // thread.
#if XBOX
            thread.SetProcessorAffinity( affinityMask );
#endif

            while ( !LowGame.programExiting )
            {
                // Each phase first signals that this worker is ready, then blocks until the level
                // releases all workers. The exit flag is checked after every wait so shutdown can
                // release the threads.
                Interlocked.Increment( ref currentLevel.readyToUpdate );

                currentLevel.beginUpdates.WaitOne();

                if ( LowGame.programExiting )
                {
                    return;
                }

                if ( startLayer != null )
                {
                    RecursiveGameUpdate( startLayer );
                }

                Interlocked.Increment( ref currentLevel.readyToFinish );
                currentLevel.beginFinish.WaitOne();

                if ( LowGame.programExiting )
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Walks children depth-first, then the next sibling. Recursion depth grows with the length
        /// of the sibling chain.
        /// </summary>
        public void RecursiveGameUpdate( GameObj gameObj )
        {
            if ( !gameObj.Deleted && !gameObj.UpdateDead )
            {
                if ( gameObj.UpdatedThisFrame )
                {
                    gameObj.UpdatedThisFrame = true;
                }

                if ( !gameObj.UpdatedThisFrame )
                {
                    // Children are updated only when the parent's update returns true.
                    bool doUpdates = gameObj.GameUpdateWrap( frameTime, threadArrayIndex );
                    if ( doUpdates )
                    {
                        gameObj.PostUpdate( frameTime );

                        if ( gameObj.StartChild != null )
                        {
                            RecursiveGameUpdate( gameObj.StartChild );
                        }
                    }
                }
            }

            if ( gameObj.Next != null )
            {
                GameObj next = gameObj.Next;

                if ( next != endLayer )
                {
                    RecursiveGameUpdate( gameObj.Next );
                }
            }
        }


    }
}
