/*
 * Extends the base game with the shared services that levels and menus call into: pad and keyboard
 * input checks, music and sound-effect control, save and load to a storage device, on-screen
 * control icons, camera priority flags and the loading state. Input checks read two parallel
 * arrays, pads for the current frame and oldPads for the previous one, so "Pressed" methods fire
 * only on the frame a button goes down, while the others report a held state. Music runs through
 * one current cue in musicCue, which each Start method stops and replaces, and pause and volume
 * code acts on it only while it is non-null. PickStorageDevice must obtain a connected
 * StorageDevice before SaveGameData or LoadGameData do anything. DrawControlIcon records requests
 * that DrawAllControlIcons draws and then clears, so requests must be repeated every frame.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

/// <summary>
/// Several methods call FrameTimeAccess.Pause or Unpause, and this class's FrameTimeAccess returns
/// null, so they need a derived type that overrides it with a real FrameTime.
/// </summary>
public class MidGame : LowGame
{

	/// <summary>
	/// Read by SetBySoundToggle, which sets the sound-effects category to full volume or silence
	/// without changing soundEffectsVolume.
	/// </summary>
	static public bool optionsSounds = true;

	/// <summary>
	/// Assigning through the LoadState property resets currentLoadStateTime and logs the change;
	/// GameUpdate checks LEVEL_LOADING and LEVEL_POST_LOADING, and StartNextActionLevelWrapup moves
	/// to LEVEL_LOADED.
	/// </summary>
	public enum LOAD_STATE {GAME_STARTED, AUDIO_LOADING, LOADING_GAME_DATA,
		FRONT_MENU_LOAD_PREP,
		TEST_LEVEL_LOAD_PREP,
		PRE_LEVEL_LOADING,
		LEVEL_LOADING, LEVEL_POST_LOADING,
		LEVEL_LOADED, FINE,	};

	static public int LowestResHeight = 480;

	// Normally all false
	static public bool debugModeOn = false;
	/// <summary>
	/// When debugLoadAudio is false, FinalizeCommandLineSettings also clears this flag and both
	/// sound flags, and PrepareGameAudio, ResetGameAudio and the audio-engine update in GameUpdate
	/// are skipped.
	/// </summary>
	public bool debugUpdateAudio = true;
	public bool debugLoadAudio = true;

	public bool debugDrawSkel;
	public bool debugDrawColl;
	public bool debugDrawCollExtents;
	public bool debugDrawVertExtents;
	public bool debugDrawLayerExtents;
	public bool debugAlwaysUpdate;
	public bool drawDebugLines;

	// Normally all false
	static public bool soundTestModeOn = false;
	static public bool screenShotModeOn = false;
	static public bool videoCaptureModeOn = false;
	static public bool cheatCoopControls = false;

	static public bool debugMakeMenus = false;
	static public bool debugUpdateMenus = false;
	static public bool useContentManager = true;

	/// <summary>
	/// The eleven real levels take values 0 to 10, so MAX_REAL_LEVELS is 11 and counts them;
	/// FRONT_MENU is 12, IN_GAME_MENU 13 and MAX 14.
	/// </summary>
	public enum LEVEL_INDICES
	{
		AIRCRAFT_CARRIER,
		MOUNTAIN_VILLAGE,
		HIGH_TREES,
		STRIP_MINE,
		STORMY_MOUNTAIN,
		PUMICE_VILLAGE,
		BIODIESEL_PLANT,
		CLEFT_MOUNTAIN,
		WARPED_SHIP,
		PEAK_BRIDGES,
		SAND_DUNES,
		MAX_REAL_LEVELS,
		/// <summary>
		/// TEST_LEVEL shares the value 11 with MAX_REAL_LEVELS, so a switch cannot list both as
		/// separate cases and ToString on 11 may return either name.
		/// </summary>
		TEST_LEVEL	= MAX_REAL_LEVELS,
		FRONT_MENU,
		IN_GAME_MENU,
		MAX
	};

	protected LEVEL_INDICES currentLevelIndex	= LEVEL_INDICES.MOUNTAIN_VILLAGE;

	/// <summary>
	/// Relative to the process working directory; both InitFileReadMidGameName and InitFileAddFonts
	/// open this file.
	/// </summary>
	static private string editorInitFileName = "..\\..\\..\\..\\editorInitialization.txt";
	/// <summary>
	/// Compared without regard to case in InitFileAddFonts; each matching line must be followed by
	/// a font name line.
	/// </summary>
	static private string fontMarkerStr = "font";

	static public FontNames Treb12Index = FontNames.TREB_12;
	static public FontNames Treb14Index = FontNames.TREB_14;

	static public float TrebYScale = 1.0f;
	static public float TrebYScale960 = 2.0f;
	
	public bool showTutorials = true;

	/// <summary>
	/// MAX is 1, which matches the length of 1 the constructor gives tutorialsDone and
	/// loadedTutorialsDone.
	/// </summary>
	public enum TUTORIALS {NONE, MAX};

	protected bool demoMode;
	protected bool dbpMode;
	protected bool limitedDemoMode;

	/// <summary>
	/// Single-bit values 1, 2, 4 and 8 so they can be combined; ALL_CAM_FLAGS ORs all four into 15.
	/// </summary>
	public enum CAM_FLAGS
	{
		NONE = 0,
		SPECIAL_FOCUS = (1 << 0),
		HERO = (1 << 1),
		NORMAL = (1 << 2),
		LOW = (1 << 3)
	}

    /// <summary>
    /// Counts selector requests actually issued by PickStorageDevice, not calls to it.
    /// </summary>
    int storagePickCount = 0;
	bool storageDeviceSkipped = false;
	/// <summary>
	/// Cleared at the start of each PickStorageDevice call and set to a non-null state string only
	/// when a selector request is issued, so a non-null value means that call asked for a device.
	/// </summary>
	object storageDeviceStateObj = null;
	/// <summary>
	/// Assigned by the GetDevice callback when the selector closes; save and load skip their work
	/// unless it is non-null and connected.
	/// </summary>
	StorageDevice storageDevice;

	protected int difficulty = 1;
	static public int ALL_DIFFICULTIES = 3;

	/// <summary>
	/// Builds input state, tutorial flags and save defaults in this order, then sets up the static
	/// collision data last.
	/// </summary>
	public MidGame()
        : base()
    {
		// The field is static, so constructing a MidGame resets it for every user, including the
		// check in StartActionLevel.
		debugUseThreading = false;
		isEditor     = false;
		// XNA requires the GraphicsDeviceManager to be created in the Game constructor so it can
		// register itself before the device is built.
		graphics     = new GraphicsDeviceManager( this );
	
		// Gamer services must be running for the Guide and Gamer.SignedInGamers calls used by
		// PickStorageDevice and ShowMarketplace.
		Components.Add(new GamerServicesComponent(this));

		// Keys bind by position in the KeyboardControls argument list, so reordering them changes
		// which action each key drives; Escape fills two slots here.
		keyboardControls = new KeyboardControls(Keys.Enter, // menu confirm
												Keys.Escape, // Back pressed
												Keys.X, // Action jump button X
												Keys.Y, // Action jump button Y
												Keys.Q, // shoot/activate button X
												Keys.E, // shoot/activate button X
												Keys.Escape, // escape menu, back completely out
												Keys.P, // pause game
												Keys.Space, // character start button
												Keys.LeftControl, // character select button
												Keys.K, // move left
                                                Keys.L, // move light
                                                Keys.W, // move up
                                                Keys.S, // move down
                                                Keys.A, // view left
                                                Keys.D  // view right
                                                );

		// All three arrays hold PLAYER_MAX (4) entries, and the loop fills every slot, so the
		// check methods index pads and oldPads without null tests.
		pads   = new Controls[PLAYER_MAX];
		oldPads   = new Controls[PLAYER_MAX];
		exteriorPads   = new Controls[PLAYER_MAX];
		for (int i = 0; i < PLAYER_MAX; ++i)
		{
			pads[i] = new Controls();
			oldPads[i] = new Controls();
			exteriorPads[i] = new Controls();
		}
		
		// loadedTutorialsDone keeps values read from the save file apart from progress made in
		// this run; SaveGameDataInternal ORs the two when writing.
		tutorialsDone = new bool[1];
		loadedTutorialsDone = new bool[1];

		for(int i=0;i<tutorialsDone.Length;++i)
		{
			tutorialsDone[i] = false;
			loadedTutorialsDone[i] = false;
		}


		// Marks the save as fresh until LoadGameDataInternal reads a stored value.
		ResetGameData();
		ResetActivePlayers();

		// Set up static members.
		CollSharedInfo.InitStatics();
	}

	/// <summary>
	/// Call after command-line flags are set and before PrepareGameAudio, because PrepareGameAudio
	/// pushes musicVolume and soundEffectsVolume into the audio categories; zeroing them afterwards
	/// would not reach the categories until the next ResetGameAudio or volume change.
	/// </summary>
	public void FinalizeCommandLineSettings()
	{
		if (!debugLoadAudio)
		{
			debugMusicOn = false;
	  		debugSoundOn = false;
			debugUpdateAudio = false;
		}

		if (screenShotModeOn)
		{
	  		musicVolume = 0;
			soundEffectsVolume = 0;
		}
	}

	public static int objLoadCount = 0;
	public static int objLoadMax = 0;

	static public bool bossFight = false;
	static public bool moviePlaying = false;
	// This is set to true when a movie node is hit on their level and
	// set to false again when the movie is completed. It is used to
	// stop level time and stop the UI from updating its time.
	static public bool nonHeroMoviePlaying = false;

	/// <summary>
	/// 1 | 2 | 4 | 8 gives 15; cameraFlags is static, so one setting holds for the whole program.
	/// </summary>
	static public int ALL_CAM_FLAGS = (int) (CAM_FLAGS.SPECIAL_FOCUS | CAM_FLAGS.HERO | CAM_FLAGS.NORMAL | CAM_FLAGS.LOW);
	static public int cameraFlags	= ALL_CAM_FLAGS;

	/// <summary>
	/// 1 | 2 | 4 gives 7, clearing only the LOW bit.
	/// </summary>
	public static void SetCamNoLowPriority() 		
	{ 
		cameraFlags = (int)(CAM_FLAGS.SPECIAL_FOCUS | CAM_FLAGS.HERO | CAM_FLAGS.NORMAL);
	}

	public static void SetCamAllPriority() 
	{ 
		cameraFlags = ALL_CAM_FLAGS;
	}

	/// <summary>
	/// Leaves only bit 1 set, so HERO, NORMAL and LOW are all off.
	/// </summary>
	public static void SetCamSpecialFocusPriority()
	{
		cameraFlags = (int)(CAM_FLAGS.SPECIAL_FOCUS);
	}

	/// <summary>
	/// Returns the raw int, so callers test individual CAM_FLAGS bits with a bitwise AND.
	/// </summary>
	public static int GetCamFlags()
	{
		return cameraFlags;
	}

	public bool DemoMode
	{
	 	get { return demoMode; }
		set { demoMode = value; }
	}
	public bool DBPMode
	{
	 	get { return dbpMode; }
		set { dbpMode = value; }
	}
	public bool LimitedDemoMode
	{
	 	get { return limitedDemoMode; }
		set { limitedDemoMode = value; }
	}

	protected FrameTime menuFrameTime;	

	public LEVEL_INDICES CurrentLevelIndex
	{
	 	get { return currentLevelIndex; }
		set { currentLevelIndex = value; }
	}

	/// <summary>
	/// Casts on every access: a null fileMan yields null, which GameUpdate checks, while a fileMan
	/// of another type would throw.
	/// </summary>
	public GameFileMan FileManAccess
	{
		get { return (GameFileMan) fileMan; }
	}

	public FrameTime MenuFrameTimeAccess
	{
		get { return menuFrameTime; }
	}

	/// <summary>
	/// The base returns null; see the note on the class.
	/// </summary>
	public virtual FrameTime FrameTimeAccess
	{
		get { return null; }
	}

	public int Difficulty
	{
	 	get { return difficulty; }
		set { difficulty = value; }
	}

	public int StoragePickCount
	{
	 	get { return storagePickCount; }
	}
	public bool StorageDeviceSkipped
	{
	 	get { return storageDeviceSkipped; }
		set { storageDeviceSkipped = value; }
	}
	public object StorageDeviceStateObj
	{
	 	get { return storageDeviceStateObj; }
	}
	public StorageDevice StorageDeviceAccess
	{
	 	get { return storageDevice; }
	}

	public float SFXVolume
	{
	 	get { return soundEffectsVolume; }
	}
	public float MusicVolume
	{
	 	get { return musicVolume; }
	}

	/// <summary>
	/// Index of the joint on each icon object whose draw position places that icon's label in
	/// DrawButtonText.
	/// </summary>
	static private int controlIconTextJointId = 3;
	/// <summary>
	/// Static and shared; DrawAllControlIcons positions and draws it behind the icons whenever at
	/// least one icon is requested, so it must be set by then.
	/// </summary>
	static public GameObj controlIconBackground = null;
	/// <summary>
	/// Indexed by CONTROL_ICONS and walked with its own Length against the two arrays below, which
	/// have CONTROL_ICONS.MAX (8) slots, so it must not be longer than that.
	/// </summary>
	protected GameObj[] controlIconObjs;
	/// <summary>
	/// Per-frame draw requests, set by DrawControlIcon and cleared by DrawAllControlIcons once
	/// drawn.
	/// </summary>
	protected bool[] controlIconDrawSet = new bool[(int)CONTROL_ICONS.MAX];
	protected int[] controlIconStrIndex = new int[(int)CONTROL_ICONS.MAX];
	/// <summary>
	/// Given in screen-ratio units that IgnoreCamPos multiplies by the viewport size;
	/// iconDrawPosXAdd is the spacing between icons in the same units.
	/// </summary>
	static public Vector2 iconDrawPos = new Vector2(0.0f, -0.42f);
	static public float iconDrawPosXAdd = 0.2f;
	public enum CONTROL_ICONS {LEFT_STICK, BACK, A, X, Y, B, START, RIGHT_STICK, MAX};
	// Parallel to above array
	static public string[] controlIconsDrawNodes = {"leftstick", "backwhitebutton", "forwardbutton", "xbutton", "ybutton", "backbutton", "startbutton", "leftstick"};
	/// <summary>
	/// Both this enum and controlIconStrings have 15 entries and are matched by position, so
	/// ACCEPT_BIG (13) shows "ACCEPT"; a new value needs a string inserted at the same place.
	/// </summary>
	public enum CONTROL_ICON_STRS {CONTINUE, BACK_UP, SKIP_ALL, MOVE_VIEW, CHANGE_ZOOM, 
		SELECT, SELECT_CHANGE, CHANGE_FILE, MOVE_PICTURES, CHANGE, EXIT, NEXT, FIGHT_NOW, ACCEPT_BIG, PURCHASE }
	// Parallel to above CONTROL_ICON_STRS enum
	static public string[] controlIconStrings = {"Continue", "Back up", "Skip All", "Move View", "Zoom", 
	                                             "Select", "Change", "Change File", "ShuFFle Pics", "Change", "Exit", "Next", "Fight Now", "ACCEPT", "UNLOCK GAME" };

	// At this time we only support 1 player, but keeping this in case
	// we ever do support more.
	public int playerControllerIndex;	// index into Gamepad.GetState()
	/// <summary>
	/// Set to true by FindPlayerControllerIndex when no pad is connected, and while true
	/// PlayerDisconnected never reports a lost pad.
	/// </summary>
	public bool useKeyboardControls;

	public KeyboardControls keyboardControls;
// DEBUG
	public bool debugSoundOn		= true;
	/// <summary>
	/// When false, PlayMusic returns null, so musicCue stays null and every pause, unpause and
	/// debug-volume path that checks musicCue skips its audio work.
	/// </summary>
	public bool debugMusicOn		= true;
// DEBUG
	protected float soundEffectsVolume		= 1.0f;
	/// <summary>
	/// Both stay in 0 to 1 because every change goes through MathHelper.Clamp in steps of
	/// volChangeIncrement.
	/// </summary>
	protected float musicVolume			= 1.0f;

	// CONTROLLERS
	// pads should be reset at beginning, then in each game loop
	// the pads are read into the checks stored in checkActionPad,
	// checkMenuPad etc. methods
	public Controls[] oldPads;
	public Controls[] pads;
	public Controls[] exteriorPads;

	/// <summary>
	/// Gates the three vibration methods; StopAllVibration ignores it so vibration can always be
	/// stopped.
	/// </summary>
	public bool allowControllerVibration = true;

	/// <summary>
	/// Fetched by PrepareGameAudio, which must run before any method that pauses, resumes or sets
	/// volume on these categories.
	/// </summary>
	AudioCategory musicCategory;
	AudioCategory soundEffectsCategory;
	AudioCategory defaultCategory;
	/// <summary>
	/// The one music cue that pause, resume and volume code act on; StopMusicCue and the Start
	/// methods keep at most one playing.
	/// </summary>
	Cue musicCue = null;

	/// <summary>
	/// On the storage-device path this name is joined to the container path; SaveGameDataPC and
	/// LoadGameDataPC use it relative to the working directory.
	/// </summary>
	static private string gameSavePath = "gameSave.clk";
	static private string storageDeviceContainerName = "MyGameStorage";

	/// <summary>
	/// LoadGameDataInternal accepts a file only when the stored float equals one of these exactly;
	/// any other value leaves all loaded fields as they were.
	/// </summary>
	static public float originalGameSaveVersion = 0.1f;
	static public float gameSaveVersion = 0.1f;
	protected bool saveFileFresh = true;
	/// <summary>
	/// Set after a load attempt even when no save file exists, so it marks that loading was tried
	/// rather than that data was read.
	/// </summary>
	protected bool saveFileHasLoaded = false;

	public bool[] tutorialsDone;
	public bool[] loadedTutorialsDone;

	protected int gamesStarted = 0;

	// Editor level loader
	public Level levelLoaded;
	// for loadContent in Level Class
	protected ContentManager levelContentMan;

    static public int PLAYER_MAX_USED = 4;
    /// <summary>
    /// Sizes the pad arrays and bounds the all-pad loops such as CheckSkip(bool);
    /// FindPlayerControllerIndex uses its own literal 4.
    /// </summary>
    static public int PLAYER_MAX = 4;

		public Level actionLevel;

	public Level frontMenuLevel;
	public Level inGameMenuLevel;

	/// <summary>
	/// Compared by reference in ActionLevelRunning and asked by GameUpdate whether the action level
	/// may update beneath it.
	/// </summary>
	public Level activeMenu;

	// Only when a builder played the level is gameConsole accessible,
	// to use the builder menu
	public GameConsole gameConsole;

	protected bool realGameActive = false;

	protected bool heroLevelActive = false;

	/// <summary>
	/// Reset only by the LoadState setter; writing the public loadState field directly skips both
	/// the reset and the log line.
	/// </summary>
	protected float currentLoadStateTime = 0;
	public LOAD_STATE loadState = LOAD_STATE.GAME_STARTED;
	public virtual LOAD_STATE LoadState
	{
	 	get  { return loadState; }
	 	set
		{
			loadState = value;
			currentLoadStateTime = 0.0f;
			Console.WriteLine("new load state: " + loadState.ToString());
		}
	}
	
	public bool SaveFileFresh
	{
	 	get { return saveFileFresh; }
	}
	public bool SaveFileHasLoaded
	{
	 	get { return saveFileHasLoaded; }
	}
	public int GamesStarted
	{
	 	get { return gamesStarted; }
	}

	public bool RealGameActive
	{
	 	get { return realGameActive; }
	 	set { realGameActive = value; }
	}
	public bool HeroLevelActive
	{
	 	get { return heroLevelActive; }
	 	set { heroLevelActive = value; }
	}

    /// <summary>
    /// Saved and loaded under the label "totalGameplayTime" by SaveGameDataInternal and
    /// LoadGameDataInternal.
    /// </summary>
    public GamePlayTime totalGameplayTime = new GamePlayTime();

	protected BEffect clockLoadingLogo;
	protected static Vector2 clockLoadingLogoHalfSize = new Vector2(320, 174);
	public static float loadStateBufferTime = 100.0f;	// ms
	public static float loadFadeInTime = 1000.0f;	// ms

	/// <summary>
	/// True only when a level exists and the in-game menu is the active one; if activeMenu and
	/// inGameMenuLevel are both null, the reference comparison still matches and the result is
	/// true.
	/// </summary>
	public bool ActionLevelRunning()
	{
		if (actionLevel != null && activeMenu == inGameMenuLevel)
		{
			return true;
		}
		return false;
	}

	protected void StartNextActionLevelInternal()
	{
	}

	/// <summary>
	/// Requires levelLoaded to be non-null; post-loads that level and then sets LEVEL_LOADED
	/// through the property, which also restarts the load-state timer.
	/// </summary>
	public void StartNextActionLevelWrapup()
	{
		levelLoaded.GamePostLoad();
		LoadState = LOAD_STATE.LEVEL_LOADED;
	}

	protected void PostMenuLoad()
	{
		GameObj.postLoading = true;
		GameObj.postLoading = false;
	}

	/// <summary>
	/// Null-safe counterpart of DestroyLevel that skips the forced garbage collection.
	/// </summary>
	public void TryActionLevelDestroy()
	{
		if (actionLevel != null)
		{
			actionLevel.Destroy();
			actionLevel = null;
		}
	}

	public void BeatGameReturnToTitleMenu()
	{
	}

	public virtual void ReturnToTitleMenu(int newThreadIndex)
	{
	}

	public virtual void ExitGame(int newThreadIndex)
	{
	}

	/// <summary>
	/// Sets the static exit flag before destroying the level, then asks XNA to end the run loop
	/// through Game.Exit.
	/// </summary>
	public virtual void FullExit()
	{
	    LowGame.programExiting = true;
		// make sure to destroy level if in editor
		if (actionLevel != null)
			actionLevel.Destroy();

		this.Exit();
	}

	/// <summary>
	/// With the content manager, fileMan is built once and its large files are loaded through the
	/// game's ContentManager, so later calls do nothing; without it, an existing fileMan is reset
	/// between levels, or else one is created over the uncompiled content folder relative to the
	/// working directory.
	/// </summary>
	public void InitFileMan()
	{
		// DEMO SPECIFIC
		if (useContentManager)
		{
			if (fileMan == null)
			{
				fileMan = new GameFileMan(this, "Content",  useContentManager);
				GameFileMan gameFileMan = (GameFileMan) fileMan;
				gameFileMan.LoadBigFiles(base.Content);
			}
		}
		else
		{
			if (fileMan != null)
			{
				fileMan.InterLevelReset();
			}
			else
			{
				// Non-Compiled b/c it is faster, but uses different FileMan
				fileMan = new GameFileMan(this, "..\\..\\..\\Content",  useContentManager);
			}
		}
	}

	/// <summary>
	/// Creates fileMan only when none exists, pointing at the named game's Debug build output
	/// Content folder and without the content manager.
	/// </summary>
	public void InitFileManForLevelStartedThroughEditor()
	{
		// DEMO SPECIFIC
		if (fileMan == null)
		{
			fileMan = new GameFileMan(this, "..\\..\\..\\..\\" + mainGameName + "\\bin\\x86\\Debug\\Content",  false);
		}
	}

	/// <summary>
	/// Like InitFileManForLevelStartedThroughEditor, but points at the named game's Content folder
	/// instead of its build output.
	/// </summary>
	public void InitEditorFileMan()
	{
		// DEMO SPECIFIC
		if (fileMan == null)
		{
			fileMan = new GameFileMan(this, "..\\..\\..\\..\\" + mainGameName + "\\Content",  false);
		}
	}

	/// <summary>
	/// Requires actionLevel to be non-null, unlike TryActionLevelDestroy; the reference is dropped
	/// before GC.Collect so the level's objects can be reclaimed in that collection.
	/// </summary>
	public virtual void DestroyLevel()
	{
			actionLevel.Destroy(); // destroys/unloads all of the GameObjs and other stuff from memory
			actionLevel = null;
			GC.Collect();
	}

	public void ResetLevelStatus()
	{
	}

	public bool AtPlayerLimit()
	{
		return false;
	}

	// CONTROLLER METHODS
    public bool CheckSkip(bool checkActive)
    {
        // Returns at the first of the PLAYER_MAX pads whose Start button went down this frame.
        for (int i = 0; i < PLAYER_MAX; ++i)
        {
            if (CheckSkip(i, checkActive))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reports held input, not new presses: any of ten buttons held, a trigger above
    /// Controls.triggerFudge, or either stick or the DPad above Controls.minStickMove on any pad.
    /// </summary>
    public bool CheckPadAnyActivity()
    {
        for (int i = 0; i < pads.Length; ++i)
        {
            if (pads[i].ButtonA == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonB == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonY == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonX == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonBack == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonStart == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonLeftShoulder == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonRightShoulder == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonLeftStick == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].ButtonRightStick == ButtonState.Pressed)
            {
                return true;
            }
            if (pads[i].LeftTrigger > Controls.triggerFudge)
            {
                return true;
            }
            if (pads[i].RightTrigger > Controls.triggerFudge)
            {
                return true;
            }
            if (pads[i].LeftStick.Mag > Controls.minStickMove)
            {
                return true;
            }
            if (pads[i].RightStick.Mag > Controls.minStickMove)
            {
                return true;
            }
			if (pads[i].DPad.Mag > Controls.minStickMove)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// These four directional checks report held input, so they stay true on every frame the left
    /// stick or DPad is pushed past Controls.minStickMove; negative X is left, and in
    /// CheckPadLeftStickPushDown negative Y is down.
    /// </summary>
    public bool CheckPadLeftStickPushLeft()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].LeftStick.Dir.X < -Controls.minStickMove ||
				pads[i].DPad.Dir.X < -Controls.minStickMove)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckPadLeftStickPushRight()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].LeftStick.Dir.X > Controls.minStickMove ||
				pads[i].DPad.Dir.X > Controls.minStickMove)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckPadLeftStickPushDown()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].LeftStick.Dir.Y < -Controls.minStickMove ||
				pads[i].DPad.Dir.Y < -Controls.minStickMove)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckPadLeftStickPushUp()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].LeftStick.Dir.Y > Controls.minStickMove ||
				pads[i].DPad.Dir.Y > Controls.minStickMove)
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Averages the scaled stick vectors of only those pads above the threshold; for one pad at
	/// direction (1,0) with magnitude 1 and another at (0,1) with magnitude 0.5, the sum (1,0.5)
	/// divided by count 2 gives (0.5,0.25). With no pad above the threshold the result is zero.
	/// </summary>
	public Vector2 GetPadLeftStick()
	{
		int count = 0;
		Vector2 mergedStick = Vector2.Zero;

        for (int i = 0; i < pads.Length; i++)
        {
			if (pads[i].LeftStick.Mag > Controls.minStickMove)
			{
				count++;
				mergedStick += pads[i].LeftStick.Dir * pads[i].LeftStick.Mag;
			}
        }
		
		if (count > 0)
		{
			mergedStick = mergedStick / (float) count;
		}

		return mergedStick;
	}

	/// <summary>
	/// Same averaging as GetPadLeftStick, applied to each pad's DPad.
	/// </summary>
	public Vector2 GetPadDPad()
	{
		int count = 0;
		Vector2 mergedDPad = Vector2.Zero;

        for (int i = 0; i < pads.Length; i++)
        {
			if (pads[i].DPad.Mag > Controls.minStickMove)
			{
				count++;
				mergedDPad += pads[i].DPad.Dir * pads[i].DPad.Mag;
			}
        }
		
		if (count > 0)
		{
			mergedDPad = mergedDPad / (float) count;
		}

		return mergedDPad;
	}

	/// <summary>
	/// This method and the other Button methods without "Pressed" report held state; the Pressed
	/// methods use ButtonPressed with oldPads and fire only on the frame of the press.
	/// </summary>
	public bool CheckPadBackButton()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].ButtonBack == ButtonState.Pressed)
            {
                return true;
            }
        }
        return false;
    }

	public bool CheckPadAButton()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].ButtonA == ButtonState.Pressed)
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Fires when either shoulder button on any pad goes down this frame.
	/// </summary>
	public bool CheckPadBumperPressed()
	{
        for (int i = 0; i < pads.Length; i++)
        {
            if (ButtonPressed(pads[i].ButtonLeftShoulder, oldPads[i].ButtonLeftShoulder) ||
				ButtonPressed(pads[i].ButtonRightShoulder, oldPads[i].ButtonRightShoulder))
            {
                return true;
            }
        }
        return false;
    }

	public bool CheckPadAButtonPressed()
	{
        for (int i = 0; i < pads.Length; i++)
        {
            if (ButtonPressed(pads[i].ButtonA, oldPads[i].ButtonA))
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckPadBButton()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].ButtonB == ButtonState.Pressed)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckPadBPressed()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (ButtonPressed(pads[i].ButtonB, oldPads[i].ButtonB))
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckPadXButton()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].ButtonX == ButtonState.Pressed)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks held X, so it calls ShowMarketplace with the first pad index holding X on every frame
    /// the button stays down; without X it returns IGNORE.
    /// </summary>
    public MidGame.PURCHASE_RESULTS CheckPadXButtonPurchase()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (pads[i].ButtonX == ButtonState.Pressed)
            {
                return ShowMarketplace(i);
            }
        }
        return MidGame.PURCHASE_RESULTS.IGNORE;
    }

    public bool CheckPadYPressed()
    {
        for (int i = 0; i < pads.Length; i++)
        {
            if (ButtonPressed(pads[i].ButtonY, oldPads[i].ButtonY))
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Every per-pad check of this form returns false whenever checkActive is true; only
	/// checkActive false lets a new press through.
	/// </summary>
	public bool CheckSkip(int padIndex, bool checkActive)
	{
		if ((!checkActive) && (ButtonPressed(pads[padIndex].ButtonStart, oldPads[padIndex].ButtonStart)))
		{
			return true;
		}

		return false;
	}

	public bool CheckProgressForward(bool checkActive)
	{
		for (int i = 0; i < PLAYER_MAX; ++i)
		{
			if (CheckProgressForward(i, checkActive))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A negative padIndex, such as the -1 that playerControllerIndex holds when no pad is found,
	/// falls back to checking every pad; otherwise Start or A newly pressed on that pad counts.
	/// </summary>
	public bool CheckProgressForward(int padIndex, bool checkActive)
	{
		if (padIndex < 0)
		{
			return CheckProgressForward(checkActive);
		}

		if (!checkActive)
		{
			if ((ButtonPressed(pads[padIndex].ButtonStart, oldPads[padIndex].ButtonStart)) ||
				((ButtonPressed(pads[padIndex].ButtonA, oldPads[padIndex].ButtonA))))
			{
				return true;
			}
		}

		return false;
	}

	public bool CheckTrueBackUp(bool checkActive)
	{
		for (int i = 0; i < PLAYER_MAX; ++i)
		{
			if (CheckTrueBackUp(i, checkActive))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// padIndex must be 0 to PLAYER_MAX - 1, since there is no negative fallback here; a new Escape
	/// press counts for any pad index, so the all-pad overload returns on its first pass.
	/// </summary>
	public bool CheckTrueBackUp(int padIndex, bool checkActive)
	{
		// We don't need to & negate activePlayers since we're already
		// relying on button presses to exclusively determine player activity.
		if (!checkActive)
		{
			if ((ButtonPressed(pads[padIndex].ButtonBack, oldPads[padIndex].ButtonBack)) 
							|| (NewKeyPressed(Keys.Escape)))
			{
				return true;
			}
		}

		return false;
	}

	public bool CheckBackUp(bool checkActive)
	{
		for (int i = 0; i < PLAYER_MAX; ++i)
		{
			if (CheckBackUp(i, checkActive))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same as CheckTrueBackUp except that the pad button is B rather than Back.
	/// </summary>
	public bool CheckBackUp(int padIndex, bool checkActive)
	{
		// We don't need to & negate activePlayers since we're already
		// relying on button presses to exclusively determine player activity.
		if (!checkActive)
		{
				if ((ButtonPressed(pads[padIndex].ButtonB, oldPads[padIndex].ButtonB)) 
								|| (NewKeyPressed(Keys.Escape)))
				{
					return true;
				}
		}

		return false;
	}

	public bool CheckXButton(bool checkActive)
	{
		for (int i = 0; i < PLAYER_MAX; ++i)
		{
			if (CheckXButton(i, checkActive))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Negative padIndex checks every pad, as in CheckProgressForward.
	/// </summary>
	public bool CheckXButton(int padIndex, bool checkActive)
	{
		// We don't need to & negate activePlayers since we're already
		// relying on button presses to exclusively determine player activity.
		if (padIndex < 0)
		{
			return CheckXButton(checkActive);
		}

		if (!checkActive)
		{
			if ((ButtonPressed(pads[padIndex].ButtonX, oldPads[padIndex].ButtonX)))
			{
				return true;
			}
		}

		return false;
	}

	public bool CheckYButton(bool checkActive)
	{
		for (int i = 0; i < PLAYER_MAX; ++i)
		{
			if (CheckYButton(i, checkActive))
			{
				return true;
			}
		}

		return false;
	}

	public bool CheckYButton(int padIndex, bool checkActive)
	{
		// We don't need to & negate activePlayers since we're already
		// relying on button presses to exclusively determine player activity.
		if (padIndex < 0)
		{
			return CheckYButton(checkActive);
		}

		if (!checkActive)
		{
			if ((ButtonPressed(pads[padIndex].ButtonY, oldPads[padIndex].ButtonY)))
			{
				return true;
			}
		}

		return false;
	}

	public void ResetActivePlayers()
	{
	}

	/// <summary>
	/// Resets the camera to all priorities, hands out threads only in threading mode, resumes frame
	/// time through FrameTimeAccess and resets the zoom.
	/// </summary>
	public void StartActionLevel()
	{
		SetCamAllPriority();

		if (debugUseThreading)
		{
			actionLevel.AssignThreads();
		}
    	this.FrameTimeAccess.Unpause();


		camInfo.InitSinglePlayerZoom();
	}

	public void DemoLevelEndingEarly(int newThreadIndex)
	{
	}

	/// <summary>
	/// Saves only while an action level exists; SaveGameData itself does nothing unless a storage
	/// device is connected.
	/// </summary>
	public void EndGameCompletedLevel()
	{
		if (actionLevel != null)
		{
			SaveGameData();
		}
	}

	/// <summary>
	/// Stops the sound but keeps the reference, so musicCue stays non-null and the pause and volume
	/// code still act on it; StopMusicCue also clears it.
	/// </summary>
	public void StopMusic()
	{
		if (musicCue != null)
		{
			musicCue.Stop(AudioStopOptions.Immediate);
		}
	}

	protected void StopMusicCue()
	{
		if (musicCue != null)
		{
			musicCue.Stop(AudioStopOptions.Immediate);
			musicCue = null;
		}
	}

	/// <summary>
	/// Each Start method stops and releases the previous cue first, so only one music cue plays; if
	/// music is off, musicCue ends up null.
	/// </summary>
	public void StartFrontMenuMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track1");
	}

	public void StartLevelMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track2");
	}

	public void StartSlowLevelMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track3_mod");
	}

	public void StartTrack(string trackName)
	{
		StopMusicCue();
		musicCue = PlayMusic(trackName);
	}

	public void StartGameOverMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track3");
	}

	public void StartGameEndingMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track4");
	}

	public void StartBossMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track7");
    }

	public void StartMissionCompleteMusic()
	{
		StopMusicCue();
		musicCue = PlayMusic("Track1");
	}

	/// <summary>
	/// Takes the three categories from the audio engine by name and applies the current music and
	/// sound-effect volumes; the default category's volume is left as it is.
	/// </summary>
	public void PrepareGameAudio()
	{
		if (debugLoadAudio)
		{
			musicCategory = FileManAccess.audioEngine.GetCategory("Music");
			soundEffectsCategory = FileManAccess.audioEngine.GetCategory("SoundEffects");
			defaultCategory = FileManAccess.audioEngine.GetCategory("Default");
			musicCategory.SetVolume(musicVolume);
			soundEffectsCategory.SetVolume(soundEffectsVolume);
		}
	}

	/// <summary>
	/// Resumes every category and reapplies the stored volumes, which also undoes a 0 or 1 set by
	/// SetBySoundToggle.
	/// </summary>
	public void ResetGameAudio()
	{
		if (debugLoadAudio)
		{
			musicCategory.Resume();
			defaultCategory.Resume();
			soundEffectsCategory.Resume();
			soundEffectsCategory.SetVolume(soundEffectsVolume);
			musicCategory.SetVolume(musicVolume);
		}
	}
	
	/// <summary>
	/// A stick above Controls.minStickMove gives its direction scaled by magnitude; otherwise the
	/// unscaled DPad direction is returned, which is zero when the DPad is idle.
	/// </summary>
	static public Vector2 GetPadMoveInput(Controls controls)
	{
		Vector2 padInput = controls.LeftStick.Mag * controls.LeftStick.Dir;
		// LEFT STICK overrides
		if (controls.LeftStick.Mag <= Controls.minStickMove)
		{
			padInput = controls.DPad.Dir;
		}

		return padInput;
	}

	public bool CanPause()
	{
		return true;
	}

	/// <summary>
	/// Music keeps playing through this pause: with a cue present it resumes all categories and
	/// then pauses only the sound-effect category, whereas GamePause pauses the music cue too.
	/// </summary>
	public void InGameActionPause()
	{
		FrameTimeAccess.Pause();

		if (musicCue != null)
		{
			ResetGameAudio();
			soundEffectsCategory.Pause();
		}
	}

	/// <summary>
	/// Resumes only sound effects, since InGameActionPause left music running.
	/// </summary>
	public void InGameActionUnpause()
	{
		FrameTimeAccess.Unpause();
		if (musicCue != null)
		{
			soundEffectsCategory.Resume();
		}
	}

	/// <summary>
	/// Takes the FrameTime to pause as a parameter instead of using FrameTimeAccess, and also stops
	/// all pad vibration; a stopped cue is not paused.
	/// </summary>
	public void GamePause(FrameTime frameTime)
	{
		frameTime.Pause();

		StopAllVibration();
		if (musicCue != null)
		{
			if (!musicCue.IsStopped)
			{
				musicCue.Pause();
			}
			soundEffectsCategory.Pause();
		}
	}

	/// <summary>
	/// A cue that stopped during the pause is not resumed; sound effects resume whenever a cue
	/// reference exists.
	/// </summary>
	public void GameUnpause(FrameTime frameTime)
	{
		frameTime.Unpause();

		if (musicCue != null)
		{
			if (!musicCue.IsStopped)
			{
				musicCue.Resume();
			}
			soundEffectsCategory.Resume();
		}
	}

	/// <summary>
	/// Returns a newly fetched and started cue from the sound bank, or null when debugMusicOn is
	/// false; callers store the result in musicCue.
	/// </summary>
	public Cue PlayMusic(string cueName)
	{
		Cue cueMusicCue = null;
		// Trigger the start, looping
		if (debugMusicOn)
		{
			cueMusicCue = FileManAccess.soundBank.GetCue(cueName);
			cueMusicCue.Play();
		}

		return cueMusicCue;
	}

	/// <summary>
	/// Overrides the category volume without touching soundEffectsVolume, so a later ResetGameAudio
	/// or ChangeSFXVolume replaces this setting.
	/// </summary>
	public void SetBySoundToggle()
	{
		if (optionsSounds)
		{
			soundEffectsCategory.SetVolume(1.0f);
		}
		else
		{
			soundEffectsCategory.SetVolume(0.0f);
		}
	}

	static private float volChangeIncrement = 0.1f;
	/// <summary>
	/// Expects musicCue, musicCategory and gameConsole to be set. The clamp caps steps at the ends,
	/// so 0.95 + 0.1 gives 1.0, and the display casts the product before dividing by 10, so a
	/// volume of 0.7 gives 70 / 10 = 7.
	/// </summary>
	public void ChangeMusicVolume(bool add)
	{
		if (add)
		{
			musicVolume = MathHelper.Clamp(musicVolume + volChangeIncrement,
						  0.0f, 1.0f);
		}
		else
		{
			musicVolume = MathHelper.Clamp(musicVolume - volChangeIncrement,
						  0.0f, 1.0f);
		}

		if (!musicCue.IsStopped)
		{
			musicCue.Resume();
		}
		musicCategory.SetVolume(musicVolume);

		int showVolumeTens = (int) (musicVolume * 100.0f) / 10;
    	gameConsole.ShowString = "Music Volume " + showVolumeTens;
	}

	/// <summary>
	/// Resumes all categories and then pauses only the sound-effect category, so music and the
	/// default category end up running.
	/// </summary>
	public void PauseSFXAndDefault()
	{
		this.ResetGameAudio();
		soundEffectsCategory.Pause();
	}

	/// <summary>
	/// Resumes the sound-effect category before setting its volume, so adjusting while paused makes
	/// effects audible again; the display uses the same tens arithmetic as ChangeMusicVolume.
	/// </summary>
	public void ChangeSFXVolume(bool add)
	{
		if (add)
		{
			soundEffectsVolume = 
				MathHelper.Clamp(soundEffectsVolume + volChangeIncrement,
			   0.0f, 1.0f);
		}
		else
		{
			soundEffectsVolume = 
				MathHelper.Clamp(soundEffectsVolume - volChangeIncrement,
			   0.0f, 1.0f);
		}
		soundEffectsCategory.Resume();

		soundEffectsCategory.SetVolume(soundEffectsVolume);

		int showVolumeTens = (int) (soundEffectsVolume * 100.0f) / 10;
    	gameConsole.ShowString = "SFX Volume " + showVolumeTens;
	}

	/// <summary>
	/// Volume keys work only while a music cue exists: comma raises and period lowers, with either
	/// Shift key switching from music to sound effects.
	/// </summary>
	protected void DebugUpdate(FrameTime frameTime)
	{
		NewKeyPressed(Keys.U);

        if (musicCue != null)
        {
            if (NewKeyPressed(Keys.OemComma))
            {
                KeyboardState keyState = Keyboard.GetState();
                if ((keyState.IsKeyDown(Keys.LeftShift)) ||
                    (Keyboard.GetState().IsKeyDown(Keys.RightShift)))
                {
                    ChangeSFXVolume(true);
                }
                else
                {
                    ChangeMusicVolume(true);
                }
            }
            if (NewKeyPressed(Keys.OemPeriod))
            {
                KeyboardState keyState = Keyboard.GetState();
                if ((keyState.IsKeyDown(Keys.LeftShift)) ||
                    (Keyboard.GetState().IsKeyDown(Keys.RightShift)))
                {
                    ChangeSFXVolume(false);
                }
                else
                {
                    ChangeMusicVolume(false);
                }
            }
        }
    }

	/// <summary>
	/// Maps screen ratios to world coordinates: with a 640x480 viewport, zoom 2, camera at (10,20)
	/// and ratio (0,-0.42), X is 0*640/2 - 10 = -10 and Y is -0.42*480/2 - 20 = -120.8.
	/// </summary>
	public static Vector2 IgnoreCamPos(Vector2 ratioPos, GraphicsDeviceManager graphics, CamInfo camInfo)
	{
		Vector2 worldPos = new Vector2(ratioPos.X * graphics.GraphicsDevice.Viewport.Width / camInfo.Zoom - camInfo.Pos.X, 
									   ratioPos.Y * graphics.GraphicsDevice.Viewport.Height / camInfo.Zoom - camInfo.Pos.Y);
		return worldPos;
	}

	// HACK for Editor, fix with a refactoring
	public static string InitFileReadMidGameName()
	{
		// The first line of the init file is skipped and the second is returned as the game name;
		// a missing file throws from the FileStream constructor.
		string readInitFileName = editorInitFileName;
		Console.WriteLine("Opening editor init file, InitFileReadMidGameName: " + readInitFileName);

		FileStream fs  = new FileStream(readInitFileName, FileMode.Open,
			FileAccess.Read, FileShare.Read);
		StreamReader sr = new StreamReader(fs);

		// Dump level
		sr.ReadLine();

		// Read in GameName
		string tempMainGameName = sr.ReadLine();

		fs.Close();
		return tempMainGameName;
	}

	// HACK for Editor, fix with a refactoring
	public static void InitFileAddFonts(
		LowGame editor)
	{
      	// Replaces the static font ContentManager before reading the file, so any earlier one is
      	// no longer referenced.
      	LowGame.fontContentMan = new ContentManager(editor.Services);

		string readInitFileName = editorInitFileName;
		Console.WriteLine("Opening editor init file, InitFileReadFontContentFolderPath: " + readInitFileName);

		FileStream fs  = new FileStream(readInitFileName, FileMode.Open,
			FileAccess.Read, FileShare.Read);
		StreamReader sr = new StreamReader(fs);
		// Dump Level, GameName, and backup path
		sr.ReadLine();
		sr.ReadLine();
		sr.ReadLine();

		// Read in rootDirectory
		LowGame.fontContentMan.RootDirectory = sr.ReadLine();
		sr.ReadLine();

		string lineRead;
		bool continueRead = false;
		// Reads marker and name pairs until a line is not the marker or the stream ends; for lines
		// "font", "A", "FONT", "B", "end", fonts A and B are added and reading stops at "end".
		do
		{
			continueRead = false;
			if (!sr.EndOfStream)
			{
				lineRead = sr.ReadLine();

				if (string.Compare(lineRead, fontMarkerStr, true) == 0)
				{
					continueRead = true;

					string fontRead = sr.ReadLine();
					editor.AddFont(fontRead);
				}
			}
		}
		while (continueRead);

		fs.Close();
	}

	/// <summary>
	/// Values index LowGame.fonts, as DrawButtonText does with TREB_14 (3).
	/// </summary>
	public enum FontNames
	{
		ARIAL_10,
		ARIAL_8,
		TREB_12,
		TREB_14,
		CRYSTAL_BIG,
		CRYSTAL_SMALL,
		HOMESPUN,
		TREB_24,
	};

	/// <summary>
	/// IGNORE is returned both when the marketplace was shown and when nothing applied.
	/// </summary>
	public enum PURCHASE_RESULTS { IGNORE, CANT_PURCHASE, NOT_SIGNED_IN };

	static public bool debugUseThreading;

	/// <summary>
	/// Draw requests last one frame, since DrawAllControlIcons clears each flag after drawing; a
	/// second call for the same icon in a frame replaces its message.
	/// </summary>
	public void DrawControlIcon(CONTROL_ICONS iconIndex, CONTROL_ICON_STRS messageIndex)
	{
		controlIconDrawSet[(int) iconIndex] = true;
		controlIconStrIndex[(int) iconIndex] = (int) messageIndex;
	}

	/// <summary>
	/// The camera shakes on every call; pad vibration also needs vibration allowed and at least one
	/// positive motor value, and then it is applied to every pad.
	/// </summary>
	public void CamShakeAndControllerVibration(Random rand, float newSpeed, float newDist, float newShakeTime,
		float leftMotor, float rightMotor, float vibrateTime)
	{
		camInfo.ShakeStartSimple(rand, newSpeed, newDist, newShakeTime);
		if (allowControllerVibration)
		{
			if ((leftMotor > 0) || (rightMotor > 0))
			{
		        for (int i = 0; i < pads.Length; i++)
		        {
					pads[i].SetVibration(leftMotor, rightMotor, vibrateTime);
		        }
			}
		}
	}

	public void ControllerVibrationAll(float leftMotor, float rightMotor, float vibrateTime)
	{
		if (allowControllerVibration)
		{
			if ((leftMotor > 0) || (rightMotor > 0))
			{
		        for (int i = 0; i < pads.Length; i++)
		        {
					pads[i].SetVibration(leftMotor, rightMotor, vibrateTime);
		        }
			}
		}
	}

	/// <summary>
	/// pIndex indexes the pads array directly, so it must be 0 to PLAYER_MAX - 1.
	/// </summary>
	public void ControllerVibration(
		// Should be 0 for single player
		int pIndex,
		float leftMotor, float rightMotor, float vibrateTime)
	{
		if (allowControllerVibration)
		{
			if ((leftMotor > 0) || (rightMotor > 0))
			{
		        pads[pIndex].SetVibration(leftMotor, rightMotor, vibrateTime);
			}
		}
	}

	public void StopAllVibration()
	{
        for (int i = 0; i < pads.Length; i++)
        {
			pads[i].StopVibration();
        }
	}

	/// <summary>
	/// Draws the label at the text joint's screen position with the origin at half the string
	/// height, which centres it vertically on the joint; effect passes are turned off before
	/// drawing and reset after.
	/// </summary>
	private static void DrawButtonText(GameObj button, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo, FrameTime frameTime, string drawStr)
	{
		Quad.SetEffectPassOff(graphics);

		BitmapFont useFont = LowGame.fonts[(int) FontNames.TREB_14];

		Joint textJoint = button.GetJoint(controlIconTextJointId);

		Vector2 textDrawPos = TBox.PosToScreen(	graphics,
							((AnimNode) textJoint).DrawPos, camInfo.Pos, camInfo.Zoom);
	
		Color fontColor = new Color(Vector3.One);

   		useFont.DrawString(	drawStr,
							textDrawPos,
							fontColor, 0, 1, new Vector2(0.0f, 0.5f * useFont.MeasureStringSizes(drawStr).Y));

		Quad.PostDrawStringReset(	graphics);

	}

	/// <summary>
	/// Icons are laid out left to right in CONTROL_ICONS order, not request order, and centred on
	/// iconDrawPos. For 3 icons halfWay is 1, so they sit at X offsets -0.2, 0 and 0.2; for 2, the
	/// start of -0.2 moves right by 0.1, giving -0.1 and 0.1.
	/// </summary>
	protected void DrawAllControlIcons(FrameTime frameTime, int newThreadIndex)
	{
		if (controlIconObjs != null)
		{
			int drawCount = 0;
			for (int i = 0; i < controlIconObjs.Length; i++)
			{
				if (controlIconDrawSet[i])
				{
					drawCount++;
				}
			}

			if (drawCount > 0)
			{
				controlIconBackground.Pos = MidGame.IgnoreCamPos(iconDrawPos, graphics, camInfo);
				// Scaling by 1 / zoom keeps the background the same size on screen at every zoom
				// level.
				controlIconBackground.Scale = new Vector2(1.0f / camInfo.Zoom, 1.0f / camInfo.Zoom);
				controlIconBackground.Update(frameTime, newThreadIndex);
				controlIconBackground.Draw(graphics, debugDraw, camInfo);

				int halfWay = drawCount / 2;
				Vector2 currDrawPos = iconDrawPos + new Vector2(-iconDrawPosXAdd * halfWay, 0);

				// if the draw count is even then we need to start with a litte less on the left side
				if ((drawCount & 1) == 0)
				{
					currDrawPos = currDrawPos + new Vector2(0.5f * iconDrawPosXAdd, 0);
				}

				// Do the actual drawing
				for (int i = 0; i < controlIconObjs.Length; i++)
				{
					if (controlIconDrawSet[i])
					{
						controlIconObjs[i].Pos = MidGame.IgnoreCamPos(currDrawPos, graphics, camInfo);
						controlIconObjs[i].Scale = new Vector2(1.0f / camInfo.Zoom, 1.0f / camInfo.Zoom);
						controlIconObjs[i].Update(frameTime, newThreadIndex);
						controlIconObjs[i].Draw(graphics, debugDraw, camInfo);

						DrawButtonText(controlIconObjs[i], graphics, debugDraw, camInfo, frameTime, controlIconStrings[controlIconStrIndex[i]]);

						currDrawPos = currDrawPos + new Vector2(iconDrawPosXAdd, 0);
						controlIconDrawSet[i] = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Zoom is reset every frame before the level runs; the action level updates only when no menu
	/// is active or the menu allows it, and during level loading the camera is fixed at the origin
	/// with the single-player zoom.
	/// </summary>
	protected void GameUpdate(FrameTime frameTime)
	{
		camInfo.InitSinglePlayerZoom();

		if ((actionLevel != null) &&
			((activeMenu == null) || 
			(activeMenu.ActionLevelCanUpdate())))
		{
			actionLevel.GameUpdate(frameTime, false);
		}
		else
		{
			// if editing don't use the screen offset
			if ((loadState == LOAD_STATE.LEVEL_LOADING) ||
				(loadState == LOAD_STATE.LEVEL_POST_LOADING))
			{
				camInfo.Pos = Vector2.Zero;
				camInfo.Zoom = CamInfo.singlePlayerZoom;
			}
		}

		if (activeMenu != null && debugUpdateMenus)
		{
			activeMenu.GameUpdate(menuFrameTime, true);
		}

		// XACT expects AudioEngine.Update to be called every frame so cues advance.
		if (debugUpdateAudio && debugLoadAudio)
		{
			if (FileManAccess != null)
			{
    			FileManAccess.audioEngine.Update();
			}
		}
	}


	/// <summary>
	/// Invoked through AsyncCallback when the storage selector closes; the device is null if the
	/// user chose none.
	/// </summary>
	private void GetDevice(IAsyncResult result)
	{
		storageDevice = Guide.EndShowStorageDeviceSelector(result);
	}

	/// <summary>
	/// Does nothing while the Guide is showing, while skipping is on, or while the current device
	/// is still connected.
	/// </summary>
	public void PickStorageDevice()
	{
		storageDeviceStateObj = null;
		// Console wants us to pause the game while this dialog is
		// being displayed, do that in our main loop.
		if (!Guide.IsVisible)
		{
			// If we are NOT currently skipping the storageDeviceSelector because we
			// know we already have a fresh StorageDevice...
			if (!storageDeviceSkipped)
			{
				// We need to refresh our storageDevice...
				if ((storageDevice == null) || (!storageDevice.IsConnected))
				{
					// Track how many times we have tried to pick storage device
					storagePickCount++;

					// Dropping the old device first makes save and load skip their work until
					// GetDevice stores the new choice.
					storageDevice = null;
					storageDeviceStateObj = "GetDevice for Players";
					// We pass in an AsyncCallback method that will be invoked
					// when the user is done with the dialog, and that method
					// can get the device the user selected (StorageDevice).
					try
					{
						Guide.BeginShowStorageDeviceSelector(
							new AsyncCallback(GetDevice), storageDeviceStateObj);
					}
					catch (Exception e)
					{
						// A failed request is logged and swallowed, leaving storageDevice null and
						// storageDeviceStateObj non-null.
						Console.WriteLine(e.Message);
					}
				}
			}
		}
	}

	public void ResetGameData()
	{
    	saveFileFresh = true;
	}

	/// <summary>
	/// Field order must match LoadGameDataInternal: version, then a label line before each value
	/// group, with the label lines skipped on load.
	/// </summary>
	private void SaveGameDataInternal(FileStream fs)
	{
		gameConsole.ShowString = "Saving " + MidGame.gameSavePath;

		AnimNode.AddTextLine(fs, gameSaveVersion.ToString());

		AnimNode.AddTextLine(fs, "Games Started");
		AnimNode.AddTextLine(fs, gamesStarted.ToString());

		AnimNode.AddTextLine(fs, "Save File Fresh");
		AnimNode.AddTextLine(fs, saveFileFresh.ToString());

        totalGameplayTime.Save(fs, "totalGameplayTime");

		AnimNode.AddTextLine(fs, "Tutorials Done");
		for(int i=0;i<tutorialsDone.Length;++i)
		{
			// ORing keeps a tutorial done once any save recorded it: false in this run and true in
			// the loaded file writes True.
			bool combinedTutorialDone = tutorialsDone[i] | loadedTutorialsDone[i];

			AnimNode.AddTextLine(fs, combinedTutorialDone.ToString());
		}
	}

	public void SaveGameData()
	{
		SaveGameDataXBox();
	}

	/// <summary>
	/// The old file is deleted before the new one is written, and disposing the container commits
	/// the write; with no connected device nothing is saved.
	/// </summary>
	private void SaveGameDataXBox()
	{
		if ((storageDevice != null) && (storageDevice.IsConnected))
		{
            Console.WriteLine("saving gamedata " + gameSavePath);
			StorageContainer storageContainer = storageDevice.OpenContainer(MidGame.storageDeviceContainerName);

			// Get the path of the save game
            string fileName = Path.Combine(storageContainer.Path, MidGame.gameSavePath);

            // Delete the file so that we overwrite it
			if (File.Exists(fileName))
            {
				File.Delete(fileName);
            }

            using (FileStream fs = File.Create(fileName))
            {
				SaveGameDataInternal(fs);
                fs.Close();
            }

			// Dispose the container, to commit changes
			storageContainer.Dispose();
		}
	}

	/// <summary>
	/// Path.GetFullPath resolves the save name against the current directory, and the file is
	/// written only if that directory exists.
	/// </summary>
	private void SaveGameDataPC()
	{
        Console.WriteLine("saving gamedata " + gameSavePath);

		// Delete the file so that we overwrite it
		if (File.Exists(gameSavePath))
        {
			File.Delete(gameSavePath);
        }

		// If the directory exists save the file, otherwise forget it.
		string fullPath = Path.GetFullPath(gameSavePath);
		string dirPath = Path.GetDirectoryName(fullPath);
		DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
		if (dirInfo.Exists)
		{

        	using (FileStream fs = File.Create(gameSavePath))
        	{
				SaveGameDataInternal(fs);
            	fs.Close();
        	}
		}
		else
		{
			Console.WriteLine("Save game data failed, directory does not exist.");
		}
	}

	public void LoadGameData()
	{
		LoadGameDataXBox();
	}

	/// <summary>
	/// The container is disposed even if reading throws; saveFileHasLoaded is set only with a
	/// connected device, and an exception skips setting it.
	/// </summary>
	private void LoadGameDataXBox()
	{
		if ((storageDevice != null) && (storageDevice.IsConnected))
		{
			StorageContainer storageContainer = storageDevice.OpenContainer(MidGame.storageDeviceContainerName);
			try
			{
				// Get the path of the save game
				string fileName = Path.Combine(storageContainer.Path, MidGame.gameSavePath);

				if (File.Exists(fileName))
				{
					// Open the file for loading
					FileStream fileStream = new FileStream(fileName, FileMode.Open,
						FileAccess.Read, FileShare.Read);
					try
					{
						gameConsole.ShowString = "Loading" + MidGame.gameSavePath;
						LoadGameDataInternal(fileStream);
					}
					finally
					{
						fileStream.Close();
					}
				}
			}
			finally
			{
				// Dispose the container, to commit changes
				storageContainer.Dispose();
			}

			saveFileHasLoaded = true;
		}
	}

	/// <summary>
	/// Sets saveFileHasLoaded whether or not a save file exists.
	/// </summary>
	private void LoadGameDataPC()
	{
		if (File.Exists(gameSavePath))
		{
			// Open the file for loading
            Console.WriteLine("load game data " + gameSavePath);

			FileStream fileStream = new FileStream(gameSavePath, FileMode.Open,
				FileAccess.Read, FileShare.Read);
			try
			{
				gameConsole.ShowString = "Loading" + MidGame.gameSavePath;
				LoadGameDataInternal(fileStream);
			}
			finally
			{
				fileStream.Close();
			}
		}

		saveFileHasLoaded = true;
	}

	/// <summary>
	/// On a version mismatch nothing else is read, so gamesStarted, saveFileFresh, the gameplay
	/// time and the loaded tutorial flags keep their current values.
	/// </summary>
	private void LoadGameDataInternal(FileStream fsr)
	{
		BinaryReader input = new BinaryReader(fsr);

		float readVersion = AnimNode.ReadFloat(input);
		if ((readVersion == originalGameSaveVersion) || (readVersion == gameSaveVersion))
		{
			AnimNode.ReadString(input);
			gamesStarted = AnimNode.ReadIntInternational(input);

			AnimNode.ReadString(input);
			saveFileFresh = AnimNode.ReadBoolInternational(input);

            totalGameplayTime.Load(input);

			// The number of tutorial flags read comes from tutorialsDone.Length, so a file written
			// with a different count would be misaligned.
			AnimNode.ReadString(input);
			for(int i=0;i<tutorialsDone.Length;++i)
			{
				loadedTutorialsDone[i] = AnimNode.ReadBoolInternational(input);
			}

		}
		else
		{
			Console.WriteLine("Skipping Load because of conflicting game data versions. old:" +
			                        readVersion + ", expected: " + gameSaveVersion);
		}
	}

	/// <summary>
	/// Takes the first connected controller among indices 0 to 3, and the foundControllerIndex
	/// guard keeps the lowest one. With none connected, the index stays -1 and the keyboard takes
	/// over pads[0].
	/// </summary>
	public void FindPlayerControllerIndex()
	{
		bool foundControllerIndex = false;
		playerControllerIndex = -1;

		// The literal 4 covers PlayerIndex One to Four.
		for (int i = 0; i < 4; i++)
		{
			if  ((GamePad.GetCapabilities((PlayerIndex) i).IsConnected) && (!foundControllerIndex))
			{
				foundControllerIndex = true;
				playerControllerIndex = i;
			}
		}

		if (playerControllerIndex != -1)
		{
        	// Only pads[0] is bound to the physical pad, and useKeyboardControls keeps whatever
        	// value it already had.
        	pads[0].PlayerIndexActual = playerControllerIndex;
		}
		else
		{
			// No pad: the keyboard drives pads[0].
			useKeyboardControls = true;
		}
	}

	/// <summary>
	/// Looks for a signed-in gamer on testPlayerIndex. In trial mode with the Guide hidden, the
	/// marketplace opens if purchases are allowed and IGNORE is returned, or CANT_PURCHASE if they
	/// are not. A signed-in gamer outside trial mode also gets IGNORE, and no matching gamer gives
	/// NOT_SIGNED_IN.
	/// </summary>
	public PURCHASE_RESULTS ShowMarketplace(int testPlayerIndex)
	{
		SignedInGamerCollection signedInGamers = Gamer.SignedInGamers;

		bool username = false;

		foreach ( SignedInGamer unlockTestGamer in signedInGamers )
		{
			if (((int) unlockTestGamer.PlayerIndex) == testPlayerIndex)
			{
				username = true;
		    	if (Guide.IsTrialMode && !Guide.IsVisible)
		    	{
					if (unlockTestGamer.Privileges.AllowPurchaseContent)
           			{
             			Guide.ShowMarketplace((PlayerIndex) testPlayerIndex);
						return PURCHASE_RESULTS.IGNORE;
           			}
	
           			else
           			{
						return PURCHASE_RESULTS.CANT_PURCHASE;
           			}
		    	}
			}
		}

		if (!username)
		{
			return PURCHASE_RESULTS.NOT_SIGNED_IN;
		}
		return PURCHASE_RESULTS.IGNORE;
	}

	/// <summary>
	/// In pad mode this returns true once the chosen pad is gone and sets the index to -1; it does
	/// not switch to the keyboard, so FindPlayerControllerIndex has to run again to choose a pad or
	/// fall back to keys.
	/// </summary>
	public bool PlayerDisconnected()
	{
		if (!useKeyboardControls)
		{
			if  (!(GamePad.GetState((PlayerIndex) playerControllerIndex).IsConnected))
			{
				playerControllerIndex = -1;
				return true;
			}
		}
		return false;
	}
}
