using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// A level owns its object tree, collision list, content manager and optional update threads. Its
/// constructor reads publicMidGame and publicLevelName, so both must be set before a Level is
/// created.
/// </summary>
public class Level : LowObj
{
	//The current state for the level.
	public enum STATES
	{		
		OFF,			//The level is turned off and doesn't update or draw.
		EXCLUSIVE_ON,	//The level is on and only this one will be updated. (e.g. action level)
		SHARED_ON,		//The level is on and other levels will also go through the update process.
	};
	
	protected float currentStateTime;			//Current time in current state.
	protected STATES currentState;				//Current STATES enum state. Defined above.

	//Public wrapper for CurrentState. On side effect, resets currentStateTime to 0.
	public virtual STATES CurrentState
	{
		get
		{
			return currentState;
		}
		
		set
		{
			currentState = value;
			currentStateTime = 0.0f;	
		}
	}
	
	//An instance of ContentManager for the level. This is to keep things in a neat structured container
	//for easier memory handling instead of one huge container. It also there in case we need to specifically
	//want to unload things only specific to this level.
	protected ContentManager levContentMan;
	
	//Debug count for total number of updated object and checked update objects per frame.
	public int checkUpdateObjects;
	public int updatedObjects;
	
	//After loading certain things are not possible yet since everything might not be loaded so do
	//those action after a PostLoad().
	protected bool postLoadFinished;

	//A pointer to the list that holds all collision objects for level.
	protected GameCollList gameCollList;

	//The midgame that this level belongs to.
	public MidGame midGame;
	
	//A tree-based list of game objects.
	protected GameObjList gameObjList;
	
	//Access for array of threads for updates.
	private GameObjThreadManager[] updateThreads;

	public static MidGame publicMidGame = null;

	//The name of the level.
	protected string levName;
	public static string publicLevelName = "";
	
	//Internal wrapper for accessing ContentManager.
	public ContentManager ContentMan
	{
		get
		{
			return levContentMan;
		}
		
		set
		{
			levContentMan = value;
		}
	}
	
	//External wrapper to see if postLoadFinished is true.
	public bool PostLoadFinished
	{
		get
		{
			return postLoadFinished;
		}
	}
	
	//3rd party-wrapper so that I can hack optimizations to our collision operations without showing that specific area.
	public GameCollList GameCollListAccess
	{
		get
		{
			return gameCollList;
		}
	}
	
	//The starting position of all objects in this level are now converted with repsect into its own cam space.
	//Therefore, the camera is slightly pre-positioned to this spot for better accuracy.
	protected Vector2 startCamPos = Vector2.Zero;
	protected float startCamZoom = 1;
	
	//Wrapper for startCamPos due to our own private variable design guidelines.
	public Vector2 StartCamPos
	{
		get
		{
			return startCamPos;
		}
	}

	public float StartCamZoom
	{
		get
		{
			return startCamZoom;
		}
		
	}
	

	public float fileVersion = fullSaveVersion;	

	//Actions done when we turn off this level.
	public virtual void TurnOff()
	{
		CurrentState = STATES.OFF;
	}

	//Allow this level only to become the action level.
	public virtual void TurnOnExclusive()
	{
		CurrentState = STATES.EXCLUSIVE_ON;	
	}
	
	//Actions done when we shared a level to be turned on.
	public virtual void TurnOnShared()
	{
		CurrentState = STATES.SHARED_ON;
	}

	//Whether the action level can update while this level is in its current state.
	public virtual bool ActionLevelCanUpdate()
	{
		return currentState == STATES.OFF || currentState == STATES.SHARED_ON;
	}

	//Whether the action level can draw while this level is in its current state.
	public virtual bool ActionLevelCanDraw()
	{
		return currentState == STATES.OFF || currentState == STATES.SHARED_ON;
	}
	
	//Wrapper for GameObjList.
	public GameObjList GameObjList
	{
		get
		{
			return(gameObjList);
		}
		
		set
		{
			gameObjList = value;
		}
	}
	
	//Wrapper for levName.
	public string Name
	{
		get
		{
			return(levName);
		}
		
		set
		{
			levName = value;
		}
	}
	
	//Wrapper for rand.
	public Random Rand
	{
        get
        {
			return(rand);
        }
	}
	
	//Access to rand.
	protected Random rand;	
	
	//Creates a thread and assigns a core to it.
	private void CreateThread(int threadIndex, int processorAffinity)
	{		
		updateThreads[threadIndex] = new GameObjThreadManager();
		updateThreads[threadIndex].CurrentLevel = this;
		updateThreads[threadIndex].FrameTimeAccess = midGame.FrameTimeAccess;
		updateThreads[threadIndex].AllocateUpdateThread(threadIndex, processorAffinity);
	}

	public ManualResetEvent beginUpdates = new ManualResetEvent(false);
	public ManualResetEvent beginFinish = new ManualResetEvent(false);
	public int readyToUpdate = 0;
	public int readyToFinish = 0;

	public Level()
	{
		// Taken from the statics because the constructor has no parameters; a null publicMidGame
		// fails below at midGame.Services when the content manager is on.
		midGame = publicMidGame;
		levName = publicLevelName;

		//Create game object list head.
		gameObjList = new GameObjList(this, "", Vector2.Zero);
		gameObjList.Initialize(this, Vector2.Zero, "GameObjList");

		//Create a temporary ContentManager for this level holding all resources.
		if (MidGame.useContentManager == true)
		{
			ContentMan = new ContentManager(midGame.Services);
			LowGame.SetUpContentFolderPath(ContentMan, midGame.startedFromLevEditor);
		}

        gameCollList = new GameCollList();

		//Random number
		rand = new Random();

		// The static content managers now point at this level's manager, so loads made after this
		// go through it; the next Level created replaces them.
		ObjScene.CurrentContentMan = ContentMan;
		GameplayData.CurrentContentMan = ContentMan;
		AnimClip.CurrentContentMan = ContentMan;
	}
	
	//Allocates a game object list to different slots of update threads.
	public void AllocateForThreads()
	{
		// get levels objlist count
		GameObj layer = GameObjList.ObjStart;
		
		int layerCount = 0;
		while(layer != null)
		{
			layer = layer.Next;
			layerCount += 1;
		}
		
		// Integer division leaves the remainder to the last thread, which keeps its start and
		// never gets an end. Example: 10 objects over 3 threads gives 3 each, so the last thread
		// covers 4. With fewer objects than threads this is 0, layerCount never equals it, and only
		// thread 0 gets a start.
		int amountPerThread = layerCount / updateThreads.Length;

		layer = GameObjList.StartChild;
		int currThread = 0;		
		layerCount = 0;		
		updateThreads[currThread].StartLayer = layer;

		// The last thread is never given an EndLayer here; the loop stops once the other threads
		// are assigned.
		while(layer != null && currThread < updateThreads.Length - 1)
		{
			layer = layer.Next;
			layerCount += 1;
			
			if(layerCount == amountPerThread)
			{
				updateThreads[currThread].EndLayer = layer;
				updateThreads[currThread + 1].StartLayer = layer;
				currThread += 1;
				layerCount = 0;
			}
		} 
	}
	
	//Destroys all the threads in the update list.
	public void DestroyThreads()
	{
		
		// Joint statics are finished before the threads are aborted.
		if(JointSpaceInfo.jointStatics != null)
		{
			for (int i = 0; i < JointSpaceInfo.jointStatics.Length; i++)
			{
				JointSpaceInfo.jointStatics[i].FinishedRecursion(i);
			}
		}
		
		if(updateThreads != null)
		{
			for(int i = 0; i < updateThreads.Length; i++)
			{
				updateThreads[i].AbortThread();
			}	

			// A null array sends GameUpdate and GamePostUpdate back to the single-threaded path.
			updateThreads = null;
		}
	}
	
	//Allocates the proper amount of threads for update operations.
	public void AssignThreads()
	{		
		//Destroy threads.
		DestroyThreads();

		// The thread count is fixed at 3, and every index into updateThreads depends on it. Each
		// affinity is the second argument of its CreateThread call.
		updateThreads = new GameObjThreadManager[3];
		
		//Set affinity.
		CreateThread(0, 1);
		CreateThread(1, 3);
		CreateThread(2, 4);
		

	  	// Must run after the threads exist, because it writes their start and end layers.
	  	AllocateForThreads();
	}
	
	//The level was completed.
	public void LevelCompleted()
	{
		GameObj.RecursiveCall(this.GameObjList, new GameObj.RecurseCallback(RecursiveLevelCompletedCallback));
	}

	//Function to reset the menus once the user has exited a level purchase.
	public void ResetLevelMenus()
	{
		GameObj.RecursiveCall(this.GameObjList, new GameObj.RecurseCallback(RecursiveLevelResetMenuCallback));
	}

	//The level is about to get destroyed, so do any last moment stuff.
	public void Destroy()
	{
		// Both events are set first so a worker blocked on either one can wake up before the
		// threads are aborted.
		beginUpdates.Set();
		beginFinish.Set();
		DestroyThreads();
		midGame.StopAllVibration();
		
		//Delete all game objects.
		GameObj.RecursiveCall(this.GameObjList, new GameObj.RecurseCallback(RecursiveLevelDestroyCallback));
		
		//Use reverse order because destroy could reuse memory, and we want to delete the memory it used right?
		GameObj.RecursiveCallReverseOrder(this.GameObjList, new GameObj.RecurseCallback(RecursiveLevelDeleteCallback));

		//Set other things to null
		gameObjList = null;
		
		//Set the static texture to null.
		Quad.staticTexture = null;
	}
	
	private void RecursiveLevelDestroyCallback(GameObj gameObj)
	{
		gameObj.LevelDestroyWrap();
	}

	private void RecursiveLevelDeleteCallback(GameObj gameObj)
	{
		gameObj.Delete();
	}
	
	private void RecursiveLevelResetMenuCallback(GameObj gameObj)
	{
	}

	private void RecursiveLevelCompletedCallback(GameObj gameObj)
	{
		gameObj.LevelCompleted();
	}
	
	private void RecursivePostLoadCallback(GameObj gameObj)
	{
		gameObj.PostLoadWrap();
	}
	
	//Finds in an object given an id.
	public void FindGameObj(int findId, ref GameObj findObj)
	{
		//Recursively go through game objects to find this obj.
		GameObj.RecursiveFindById(findId, gameObjList.ObjStart, ref findObj);
	}

	//Do all the post load algorithms to all the game objects.
	public virtual void GamePostLoad()
	{
		//Do last minute things after loading, that can't be done during initialization.
		GameObj.RecursiveCallReverseOrder(this.GameObjList, new GameObj.RecurseCallback(RecursivePostLoadCallback));
		       
		//This is to prevent the ordering of the tree.. which is very bad otherwise.
		postLoadFinished = true;
	}
	
	//Test/add function for when making new levels.
	//Remove all objects with certain reference poses, and recursively try again until they are all gone.
	private void RecursiveRemove(GameObj gameObj, string refPoseName, ref bool removed)
	{		
		//Destoy object if the refpose is a match.		
		if(gameObj.GameplayDataProp != null && gameObj.Deleted == false)
		{
			string currName = gameObj.GameplayDataProp.RefPoseName.ToLower();
			// The match is a case-insensitive substring test, since both names are lowered, so
			// "box" also removes "bigbox".
			if(currName.Contains(refPoseName))
			{
				midGame.FileManAccess.RemoveRefPose(gameObj.GameplayDataProp.RefPoseName);
				
				//For all animations inside..
				for(int i = 0; i < gameObj.GameplayDataProp.animNames.Length; i++)								
				{
					midGame.FileManAccess.RemoveAnimation(gameObj.GameplayDataProp.animNames[i]);
				}
				
				gameObj.Delete();
				// The search stops at the first match; RemoveObjGroup restarts the walk until a
				// full pass deletes nothing.
				removed = true;
			}
		}
		
		if(removed == false)
		{
			//Now go through every child.
			if(gameObj.StartChild != null)
			{
				RecursiveRemove(gameObj.StartChild, refPoseName, ref removed);
			}
			
			//And all objects after.
			if(gameObj.Next != null)
			{
				RecursiveRemove(gameObj.Next, refPoseName, ref removed);
			}
		}
	}
	
	public void RemoveObjGroup(string objName)
	{
		//Note: This function must be called before PostLoad()!!!!!!!!!!!!!!!!!!!!!
		
		objName = objName.ToLower();
		//Remove all objects that match this object name search.
		bool removedAny = false;
		// Repeats full passes, one deletion each, so n matching objects cost n+1 tree walks.
		do
		{
			removedAny = false;
			RecursiveRemove(gameObjList.ObjStart, objName, ref removedAny);
		
		}while(removedAny == true);
	}	
	
	public static float fullSaveVersion = 0.140f;
	public static float oldfileVersion = 0.131f;
	public static float compactedSaveVersion = 0.140f;
	
	public void ReturnToStartCam()
	{
		midGame.camInfo.Reset();
		midGame.camInfo.Pos = startCamPos;
		midGame.camInfo.Zoom = startCamZoom;
	}

	private void DebugUpdate(FrameTime frameTime)
	{
	}
	
	/// <summary>
	/// Spins in 1 ms sleeps until every worker has raised readyToUpdate. Clearing readyToFinish
	/// and resetting beginFinish before setting beginUpdates means no worker can pass the second
	/// barrier early.
	/// </summary>
	private void TriggerUpdate()
	{
		//Wait for all threads to be ready to update at the same time.
		while(readyToUpdate < updateThreads.Length)
		{
			Thread.Sleep(1);
		}

		readyToFinish = 0;
		beginFinish.Reset();
		beginUpdates.Set();
	}
	
	/// <summary>
	/// Mirror of TriggerUpdate: waits for every worker to reach the second barrier, then re-arms
	/// the update barrier before releasing the workers.
	/// </summary>
	private void TriggerFinish()
	{
		while (readyToFinish < updateThreads.Length)
		{
			Thread.Sleep(1);
		}

		readyToUpdate = 0;
		beginUpdates.Reset();
		beginFinish.Set();
	}

	//Update all game objects.
	public virtual void GameUpdate(FrameTime frameTime, bool canPauseUpdate)
	{		
		//Reset debug info for this frame.
		checkUpdateObjects = 0;
		updatedObjects = 0;
		
		//Track total gameplay time for the action level.
		if(midGame.actionLevel == this)
		{
			midGame.totalGameplayTime.AddStep(frameTime.GetStep());
		}

		//Threaded update.
		if(MidGame.debugUseThreading && updateThreads != null)
		{
			//Tell the update threads to do update.
			if (frameTime.Paused == false || canPauseUpdate == true)
			{
				TriggerUpdate();
				TriggerFinish();
			}
			
			DebugUpdate(frameTime);
			return;
		}

		//Else update normally.
		if(frameTime.Paused == false || canPauseUpdate == true)
		{
			RecursiveGameUpdate(GameObjList, frameTime);
		}

		DebugUpdate(frameTime);
	}

	//UpdateLevel the game object and all its children and everything after.
	public static void RecursiveGameUpdate(GameObj gameObj, FrameTime frameTime)
	{
		// A deleted or update-dead object skips itself and its children, but its later siblings
		// still update.
		if(gameObj.Deleted == false && gameObj.UpdateDead == false)
		{
			// A false result from GameUpdateWrap skips this object's children.
			bool visitChildren = gameObj.GameUpdateWrap(frameTime,0);
						
			//Now go through every child.
			if(gameObj.StartChild != null && visitChildren == true)
			{
				RecursiveGameUpdate(gameObj.StartChild, frameTime);
			}	
		}
		
		//And all objects after.
		if(gameObj.Next != null)
		{
			RecursiveGameUpdate(gameObj.Next, frameTime);
		}
	}

	public static void RecursivePrintObjTypes(GameObj gameObj, int dotIndex)
	{
		//Recursive for debugging.
		for (int i = 0; i < dotIndex; i++)
		{
			System.Console.Write("-");
		}

		System.Console.WriteLine(gameObj.GetType().ToString()+", id: "+gameObj.id.ToString());

		//Now call for every child.
		if (gameObj.StartChild != null)
		{
			dotIndex += 1;			
			RecursivePrintObjTypes(gameObj.StartChild, dotIndex);
			dotIndex -= 1;
		}

		//And all objects after.
		if (gameObj.Next != null)
		{
			RecursivePrintObjTypes(gameObj.Next, dotIndex);
		}
	}
	
	private static void RecursiveGameUpdateReset(GameObj gameObj)
	{
		gameObj.GameUpdateReset();
			
		//Now go through every child.
		if(gameObj.StartChild != null)
		{
			RecursiveGameUpdateReset(gameObj.StartChild);
		}
		
		//And all objects after.
		if(gameObj.Next != null)
		{
			RecursiveGameUpdateReset(gameObj.Next);
		}
	}
	

	//Reset collision variables in all game objects.
	public void GameUpdateReset()
	{
		if(gameObjList != null)
		{	
			RecursiveGameUpdateReset(gameObjList); 
		}
	}

	//Post update all game objects.
	public virtual void GamePostUpdate(FrameTime frameTime, bool canPauseUpdate)
	{		
		if(gameObjList != null)
		{
			// Post update runs here only in the single-threaded case.
			if(MidGame.debugUseThreading == false || updateThreads == null)
			{
				GameObj.RecursivePostUpdate(GameObjList, frameTime);
			}
		}	
	}



	//Draw all game objects
	public virtual void GameDraw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
	{
		Quad.SetEffectPassOn(graphics);
		gameObjList.GameDraw(graphics, ddraw, camInfo);
		Quad.SetEffectPassOff(graphics);

		//Draw debug info for the action level.
		if(midGame.drawDebugLines == true && midGame.actionLevel == this)
		{
			Vector2 debugPosition = new Vector2(100.0f, 200);
			Color debugTint = new Color(Vector3.UnitX);
			debugPosition = TBox.PosToScreen(graphics, debugPosition);
			LowGame.fonts[(int)MidGame.FontNames.ARIAL_10].DrawString("checkUpdate obj count:"+checkUpdateObjects.ToString(), debugPosition, debugTint);
			debugPosition.Y = debugPosition.Y + 30;
			LowGame.fonts[(int)MidGame.FontNames.ARIAL_10].DrawString("updated obj count:"+updatedObjects.ToString(), debugPosition, debugTint);
			debugPosition.Y = debugPosition.Y + 30;
			LowGame.fonts[(int)MidGame.FontNames.ARIAL_10].DrawString("frame step:"+midGame.FrameTimeAccess.GetStep().ToString(), debugPosition, debugTint);
			debugPosition.Y = debugPosition.Y + 30;
			Quad.PostDrawStringReset(graphics);
		}

	}
	
	
	//Save the level.
	public virtual void Save(System.IO.FileStream fs)
	{

	}
	
	//Load all game objects from a file.
	public void GameLoad(ByteArray sr)
	{
		// The file order is fixed: version, next id, camera, then the object list. nextId is read
		// only to move past its bytes.
		float loadVersion = LowObj.ReadFloat(sr);

		//Read null id for naming in case it's needed.
		int nextId = LowObj.ReadInt(sr);
		
		//Access cam info portion of file.
		midGame.camInfo.Load(sr, false);
		
		// The camera read from the file becomes the start camera that ReturnToStartCam restores.
		startCamPos = midGame.camInfo.Pos;
		startCamZoom = midGame.camInfo.Zoom;

		//Read gameObjList portion.
		gameObjList.Load(GameObj.GetGameClassAssembly(), midGame, sr, loadVersion, levContentMan);
	}

	public void ConsiderForViewHero(Vector2 checkPos)
	{
		midGame.camInfo.ConsiderForView(checkPos, true);
	}

	public void ConsiderForViewRocket(Vector2 checkPos)
	{
		midGame.camInfo.LockView(checkPos);
	}
	
	//This is a special level mode that won't follow because it has a fixed camera.
	public static bool specialCamOnly = false;
	public void ConsiderForView(Vector2 checkPos)
	{
		if(specialCamOnly == false)
		{
			midGame.camInfo.ConsiderForView(checkPos, false);
		}
	}
	
	//A callback function for hit tests.
	private static void HitTestList(GameCollList collList, CollInfo collInfo, CollNode.Style style, CollHit collHit)
	{
		// The caller is skipped. The walk stops after maxHitTests+1 nodes, so at most 20001 hit
		// tests run per query.
		GameCollNode node = collList.head;
		
		int visitedCount = 0;
		
		while(node != null)
		{
			if(node.gameObj != collInfo.caller)
			{
				node.gameObj.HitTest(collInfo, style, collHit);
			}
			
			node = node.next;
			visitedCount += 1;

			if(visitedCount > maxHitTests)
			{
				return;
			}
		}
	}
	
	//Maximum number of hit tests per collision query.
	private static int maxHitTests = 20000;

	//A quick limit to line collisions.
	public static int hackCollNum = 0;
	public static int hackCollMax = 10000;
	
	public bool ObjCollFull(GameObj caller, int testFlags, int callerFlags, CollHit collHit)
	{
		return ObjColl(caller, testFlags, callerFlags, true, collHit);
		
	}
	
	public bool ObjColl(GameObj caller, int testFlags, int callerFlags, CollHit collHit)
	{
		return ObjColl(caller, testFlags, callerFlags, false, collHit);
		
	}
	
	//Test for any collisions.
	private bool ObjColl(GameObj caller, int testFlags, int callerFlags, bool fullInfo, CollHit collHit)
	{
		//Only test when the caller has collision nodes and collision on.
		if(caller.DrawNode.CollNodes.CollStart != null && caller.CollOn == true)
		{
			//Create a collInfo
			CollSharedInfo sharedInfo = CollSharedInfo.collShared[caller.UpdateThreadIndex];
			sharedInfo.generalCollInfo.Reset();
			sharedInfo.generalCollInfo.caller = caller;
			sharedInfo.generalCollInfo.callerFlags = callerFlags;
			sharedInfo.generalCollInfo.flags = testFlags;
			sharedInfo.generalCollInfo.fullInfo = fullInfo;

			// hackCollNum is one static shared by all threads, reset by each query.
			hackCollNum = 0;
			
			HitTestList(gameCollList, sharedInfo.generalCollInfo, CollNode.Style.GAMEOBJ, collHit);
		}
		
		return collHit.hit;
	}
	
	//Get all the collisions of a caller object within a reference list.
	public bool LineCollFull(GameObj caller, int testFlags, Vector2 startPos, Vector2 endPos, CollHit collHit)
	{
		return LineColl(caller, testFlags, startPos, endPos, true, collHit);
	}
	
	//Async collision line.
	public bool LineColl(GameObj caller, int testFlags, Vector2 startPos, Vector2 endPos, CollHit collHit)
	{
		return LineColl(caller, testFlags, startPos, endPos, false, collHit);
	}

	//Fast ray trace for any lines(world, box etc).
	private bool LineColl(GameObj caller, int testFlags, Vector2 startPos, Vector2 endPos, bool fullInfo, CollHit collHit)
	{
		// Unlike ObjColl, this does not check whether the caller has collision nodes or collision
		// turned on.
		CollSharedInfo sharedInfo = CollSharedInfo.collShared[caller.UpdateThreadIndex];
		sharedInfo.generalCollInfo.InitLine(caller, testFlags, startPos, endPos, fullInfo);

		//Initial to zero.
		hackCollNum = 0;
		HitTestList(gameCollList, sharedInfo.generalCollInfo, CollNode.Style.LINE, collHit);
		return collHit.hit;
	}
	
	//Get all the collisions of a caller object within a reference list.
	public bool RectCollFull(GameObj caller, int testFlags, Vector2 rectPos, Vector2 rectHalfsize, float rectAngle, CollHit collHit)
	{
		return RectColl(caller, testFlags, rectPos, rectHalfsize, rectAngle, true, collHit);
	}
	
	//Async collision rect.
	public bool RectColl(GameObj caller, int testFlags, Vector2 rectPos, Vector2 rectHalfsize, float rectAngle, CollHit collHit)
	{
		return RectColl(caller, testFlags, rectPos, rectHalfsize, rectAngle, false, collHit);
	}
	
	//Collision test for a rectangle.
	private bool RectColl(GameObj caller, int testFlags, Vector2 rectPos, Vector2 rectHalfsize, float rectAngle, bool fullInfo, CollHit collHit)
	{
		//Create a collInfo
		CollSharedInfo sharedInfo = CollSharedInfo.collShared[caller.UpdateThreadIndex];
		sharedInfo.generalCollInfo.Reset();
		sharedInfo.generalCollInfo.caller = caller;
		sharedInfo.generalCollInfo.flags = testFlags;
		sharedInfo.generalCollInfo.pos1 = rectPos;
		sharedInfo.generalCollInfo.halfSize = rectHalfsize;
		sharedInfo.generalCollInfo.angle = rectAngle;
		sharedInfo.generalCollInfo.fullInfo = fullInfo;
		
		hackCollNum = 0;

		HitTestList(gameCollList, sharedInfo.generalCollInfo, CollNode.Style.RECTANGLE, collHit);
		return collHit.hit;
	}
	
	//Get all the collisions of a caller object within a reference list.
	public bool CircleCollFull(GameObj caller, int testFlags, Vector2 circPos, float circRad, CollHit collHit)
	{
		return CircleColl(caller, testFlags, circPos, circRad, true, collHit);
	}
	
	//Async collision circle.
	public bool CircleColl(GameObj caller, int testFlags, Vector2 circPos, float circRad, CollHit collHit)
	{
		return CircleColl(caller, testFlags, circPos, circRad, false, collHit);
	}

	//Collision test for a circle.
	private bool CircleColl(GameObj caller, int testFlags, Vector2 circPos, float circRad, bool fullInfo, CollHit collHit)
	{
		//Create a collInfo
		CollSharedInfo sharedInfo = CollSharedInfo.collShared[caller.UpdateThreadIndex];
		sharedInfo.generalCollInfo.Reset();
		sharedInfo.generalCollInfo.caller = caller;
		sharedInfo.generalCollInfo.flags = testFlags;
		sharedInfo.generalCollInfo.pos1 = circPos;
		sharedInfo.generalCollInfo.radius = circRad;
		sharedInfo.generalCollInfo.fullInfo = fullInfo;
		
		hackCollNum = 0;

		HitTestList(gameCollList, sharedInfo.generalCollInfo, CollNode.Style.CIRCLE, collHit);
		return collHit.hit;
	}
}
