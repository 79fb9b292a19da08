using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Threading;

/// <summary>
/// Holds the state for loading a level on its own thread. The setters supply what Run and
/// RecursiveGameUpdate use.
/// </summary>
public class LoadingThreadManager
{
    public LoadingThreadManager()
    {
    }

    public void AbortThread()
    {
        thread.Abort();
    }

    GameObj startLayer;
    public GameObj StartLayer { set { startLayer = value; } }
    GameObj endLayer;
    public GameObj EndLayer { set { endLayer = value; } }
    Level currentLevel;
    public Level CurrentLevel { set { currentLevel = value; } }
    MidGame midGame;
    public MidGame MidGameAccess { set { midGame = value; } }
    FrameTime frameTime;
    public FrameTime FrameTimeAccess { set { frameTime = value; } }

    int processorIndex = LowGame.loadingProcessorIndex;
    int threadArrayIndex = LowGame.loadingThreadIndex;

    Thread thread;
    public Thread ThreadAccess
    {
        get
        {
            return thread;
        }
    }

    public void Run()
    {
        // A single-entry array pins the thread to LowGame.loadingProcessorIndex only.
        int[] runIndexArray = new int[1];
        runIndexArray[0] = processorIndex;
#if XBOX
        thread.SetProcessorAffinity(runIndexArray);
#endif

        midGame.LoadState = MidGame.LOAD_STATE.LEVEL_POST_LOADING;
    }

    /// <summary>
    /// Walks siblings through Next until null or endLayer, which is itself not visited. Children
    /// are visited only when GameUpdateWrap returns true. Deleted or UpdateDead objects are
    /// skipped, but their siblings are still walked. Recursion depth grows with the number of
    /// siblings as well as with nesting.
    /// </summary>
    public void RecursiveGameUpdate(GameObj gameObj)
    {
        if (!gameObj.Deleted && !gameObj.UpdateDead)
        {
            if (gameObj.UpdatedThisFrame)
                gameObj.UpdatedThisFrame = true;

            if (!gameObj.UpdatedThisFrame)
            {
                bool updated = gameObj.GameUpdateWrap(frameTime, threadArrayIndex);
                if (updated)
                {
                    gameObj.PostUpdate(frameTime);

                    if (gameObj.StartChild != null)
                        RecursiveGameUpdate(gameObj.StartChild);
                }
            }
        }
        if (gameObj.Next != null)
        {
            GameObj next = gameObj.Next;
            if (next != endLayer)
                RecursiveGameUpdate(gameObj.Next);
        }
    }
}
