/*
 * Runs the clock game: Main builds ClockMain from the command-line arguments and runs it until
 * exit. Initialize reads the arguments, switches to fullscreen, hooks a handler that picks a 4:3
 * back buffer, and builds the shared effects, console and mouse. Loading is a state machine:
 * assigning LoadState runs the work for audio, front-menu or test-level loading, and LoadingUpdate
 * and LoadingDraw advance the state by elapsed time. Each Update copies last frame's pads, reads
 * new input, handles Alt+Enter, debug keys and the quit box, then runs GameUpdate and PostUpdate.
 * Draw renders the action level, debug overlays and the loading logo last.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Diagnostics;

using Low;
using ClockClasses;


namespace ClockApp
{
	static class ProgramClockMain
	{
		/// <summary>
		/// The string array passes into the object[] constructor by array covariance, so the
		/// (string) casts in Initialize hold for entries coming from here.
		/// </summary>
		static void Main(string[] args)
		{
			// The using block disposes the game once Run returns.
			using (ClockMain game = new ClockMain(args))
			{
				game.Run();
			}
		}
	}
	////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Game1 is the main class for the game.
	/// </summary>
	////////////////////////////////////////////////////////////////////////////////////////
	public class ClockMain : MidGame
	{	
		/// <summary>
		/// Static so LevEditorInit can supply it as well as the constructor; Initialize reads it,
		/// and when it stays null every default below is kept.
		/// </summary>
		public static object[] args = null;

		/// <summary>
		/// Level names handed to LoadLevel for the two menu levels.
		/// </summary>
		public static string frontMenuLevelName = "front";
		public static string inGameMenuLevelName = "ingame";

		/// <summary>
		/// Per-step zoom rate: with a step value s, zooming in adds 0.003 * s each update and
		/// zooming out subtracts 0.001 * s.
		/// </summary>
		private static float camDebugZoomMult = 0.001f;

		/// <summary>
		/// Filled from args[1] in Initialize and copied to RealGameActive at the end of Initialize,
		/// which decides between the menu path and the test-level path.
		/// </summary>
		bool realGamePlug = false;  // from settings xml

		/// <summary>
		/// Level loaded by StartTestLevel; replaced by args[0] only when that entry is non-empty.
		/// </summary>
		public string currentLevelStr = "test";

		/// <summary>
		/// Gameplay clock, paused by QuitONCallback; menus, the camera post-update and control
		/// icons run on menuFrameTime instead.
		/// </summary>
		public FrameTime frameTime;
 
		/// <summary>
		/// Created only when LowGame.allowTBoxes is true during Initialize, and Update checks the
		/// same flag before touching quitBox.
		/// </summary>
		public QuitBox quitBox;
		public TBox pauseBox;

		public Vector3 gridColor = new Vector3(0.2f, 0.2f, 0.2f);
		public Vector3 screenBoxColor = new Vector3(0.4f, 0.2f, 0.2f);

		/// <summary>
		/// When false, Update only calls base.Update, so no input, debug keys, quit box or
		/// PostUpdate run.
		/// </summary>
		private bool debugDoUpdate = true;
		/// <summary>
		/// When false, Draw stops after base.Draw, which also skips the loading logo in
		/// LoadingDraw.
		/// </summary>
		private bool debugDoDraw = true;
		/// <summary>
		/// Toggled by OemPlus in DebugControls; the same new press of that key also toggles the 2x
		/// debug speed.
		/// </summary>
		private bool drawGrid = false;

		/// <summary>
		/// Cleared each Update before the fullscreen and debug checks and set true while the quit
		/// box is open, so steps later in the same frame can see that the box took the input.
		/// </summary>
		public bool inputUsed = false;

		/// <summary>
		/// The two zoom modes exclude each other: turning one on clears the other.
		/// </summary>
		private bool debugZoomedIn = false;
		private bool debugZoomedOut = false;

		/// <summary>
		/// Ratios here are height / width, so 1024x768 gives 0.75; the keep values come from the
		/// last mode that passed the size and 4:3 test, the highest values from the last mode in
		/// the list.
		/// </summary>
		private float keepDisplayRatio = 1.0f;
		private float highestDisplayRatio = 1.0f;

		private float keepDisplayWidth = 1.0f;
		private float keepDisplayHeight = 1.0f;

		private float highestDisplayWidth = 1.0f;
		private float highestDisplayHeight = 1.0f;

		// MonoGame raises ClientSizeChanged from inside ApplyChanges, so the handler must not run
		// again for the changes that it, or ToggleFullScreen, applies.
		private bool graphicsChanging = false;

		/// <summary>
		/// Caps for the chosen back buffer: a mode must be no wider than 1280 and no taller than
		/// 960.
		/// </summary>
		private const float maxResWidth = 1280;
		private const float maxResHeight = 960;

		/// <summary>
		/// Only the setter is overridden: it lets the base store the value, then runs the matching
		/// load step synchronously, so assigning LoadState inside those steps re-enters this
		/// setter; other states are only stored.
		/// </summary>
		public override MidGame.LOAD_STATE LoadState
		{
			set
			{
				base.LoadState = value;
				switch (this.loadState)
				{
					case MidGame.LOAD_STATE.AUDIO_LOADING:
						this.InitFileManAndLoadAudio();
						break;
					case MidGame.LOAD_STATE.FRONT_MENU_LOAD_PREP:
						this.FrontMenuLoadAndPrep();
						break;
					case MidGame.LOAD_STATE.TEST_LEVEL_LOAD_PREP:
						this.TestLevelLoadAndPrep();
						break;
				}
			}
		}

		/////////////////////////////////////////////////////////
		/// Access functions
		/////////////////////////////////////////////////////////

		public override FrameTime FrameTimeAccess
		{
			get
			{
				// Null until Initialize creates the clock.
				return this.frameTime;
			}
		}



		/////////////////////////////////////////////////////////
		/// Constructors
		/////////////////////////////////////////////////////////

		public ClockMain()
		{
			// With TBoxes off, Initialize builds neither quitBox nor pauseBox.
			LowGame.allowTBoxes = false;
		}

		public ClockMain(object[] newArgs)
		{
			args = newArgs;

			LowGame.allowTBoxes = false;
		}

		/// <summary>
		/// Must run before Initialize, since the flag it sets picks content paths in LoadContent
		/// and the file-manager setup in InitFileManFull.
		/// </summary>
		public override void LevEditorInit(object[] newArgs)
		{
			args = newArgs;
			this.startedFromLevEditor = true;
		}

		// BIG module-level stuff, but needs to be also be accessed by GameData
		public void InitFileManFull()
		{
			// Started from the editor, the file manager is set up for that case; otherwise the
			// normal setup runs.
			if (this.startedFromLevEditor)
			{
				base.InitFileManForLevelStartedThroughEditor();
			}
			else
			{
				base.InitFileMan();
			}
		}

		/// <summary>
		/// The camera sits at z = viewZ looking at the origin, and the orthographic volume is sized
		/// in viewport pixels, so a 1024x768 viewport spans x from -512 to 512 and y from -384 to
		/// 384; the far plane at viewZ + 1 keeps the z = 0 plane inside it.
		/// </summary>
		private void InitializeTransform()
		{
			worldMatrix = Matrix.CreateRotationX(0);
			viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, LowGame.viewZ), Vector3.Zero, Vector3.Up);
			projectionMatrix = Matrix.CreateOrthographic(
				graphics.GraphicsDevice.Viewport.Width,
				graphics.GraphicsDevice.Viewport.Height,
				1,	// zNear
				LowGame.viewZ + 1
				);
		}


		/////////////////////////////////////////////////////////
		/// Overrides
		/////////////////////////////////////////////////////////

		protected override void LoadContent()
		{
			// Both managers get the same content root; levelContentMan is separate so LoadLevel
			// can unload level data without touching Content.
			LowGame.SetUpContentFolderPath(this.Content, this.startedFromLevEditor);

			levelContentMan = new Microsoft.Xna.Framework.Content.ContentManager(this.Services);
			LowGame.SetUpContentFolderPath(levelContentMan, this.startedFromLevEditor);

			// Recomputed on each call, even though the guarded block below runs only once.
			this.InitializeTransform();

			// Guard so the debug drawer and fonts are created once even if LoadContent runs again.
			if (!this.graphicsContentLoaded)
			{
				this.graphicsContentLoaded = true;

				///// Use my stuff for debug lines/dots/etc.
				this.debugDraw = new DebugDraw();
				debugDraw.InitEffect(graphics, viewMatrix, projectionMatrix);
				debugDraw.InitPoints(graphics);
				debugDraw.InitLineList(graphics);

				// Unlike the other managers, the font manager gets a fixed "Content" root and not
				// the editor-aware path.
				LowGame.fontContentMan = new Microsoft.Xna.Framework.Content.ContentManager(this.Services);
				LowGame.fontContentMan.RootDirectory = ("Content");

				// be careful with this, it crashes if it can't find
				// a font, -- does one of the font files live in wrong place?

				// hardcoded font indexes, NOTE list must match FontNames
				base.AddFont(@"fonts\Arial");
				base.AddFont(@"fonts\Arial8");
				base.AddFont(@"fonts\Trebuchet12");
				base.AddFont(@"fonts\Trebuchet14");
				base.AddFont(@"fonts\crystalbig");
				base.AddFont(@"fonts\crystalsmall");
				base.AddFont(@"fonts\homespun");
				base.AddFont(@"fonts\Trebuchet24");
			}
		}

		protected override void UnloadContent()
		{
		}

		protected override void Initialize()
		{
			// Base initialization comes first; the argument parsing and graphics setup below
			// follow it.
			base.Initialize();

			if (args != null)
			{
				if (args.Length > 0)
				{
					if (!string.IsNullOrEmpty((string)args[0]))
					{
						this.currentLevelStr = (string)args[0];
					}
					// An empty index 0 keeps the default level, but indices 1 to 5 are
					// always read, so any non-empty args must hold at least six entries or this
					// throws IndexOutOfRangeException. Convert.ToBoolean on a string accepts only
					// "True" or "False" (any case), and anything else throws FormatException.
					this.realGamePlug = Convert.ToBoolean(args[1]);
					MidGame.debugModeOn = Convert.ToBoolean(args[2]);
					MidGame.debugMakeMenus = Convert.ToBoolean(args[3]);

					this.debugLoadAudio = Convert.ToBoolean(args[4]);

					MidGame.useContentManager = Convert.ToBoolean(args[5]);
				}
			}

			// Runs after every flag from the arguments has been assigned.
			this.FinalizeCommandLineSettings();

			// Make full screen graphics
			if (!graphics.IsFullScreen)
			{
				// The PreparingDeviceSettings handler is attached after this toggle, so only
				// device changes applied from here on go through it.
				graphics.ToggleFullScreen();
			}

			// keeping fullscreen capabilities, this will find the highest res to run
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

			// The first reset after the handler is attached; its ApplyChanges calls are where the
			// chosen back buffer takes effect.
			this.ResetGraphics();
			// XNA ran LoadContent again for the device of the new size; MonoGame resets it in place.
			this.InitializeTransform();
			// Captured after the reset so positions below use the final viewport size.
			Viewport viewport = graphics.GraphicsDevice.Viewport;

			this.frameTime = new FrameTime();
			this.menuFrameTime = new FrameTime();

			Window.AllowUserResizing = true;
			Window.ClientSizeChanged += new EventHandler<EventArgs>(this.WindowClientSizeChanged);

			// Screen coordinates are centred on the origin, so the console sits 20 units above the
			// bottom edge: a 768-high viewport gives y = -384 + 20 = -364.
			float halfScreenHeight = 0.5f * viewport.Height;
			float halfScreenWidth = 0.5f * viewport.Width;
			LowGame.colorSquare = new BEffect();
			LowGame.colorSquare.InitGraphics(graphics, this.Content, @"textures\effects\basic\colorSquare", worldMatrix, viewMatrix, projectionMatrix);

			this.gameConsole = new GameConsole(
				new Vector2(ObjScene.borderLeft - halfScreenWidth, -halfScreenHeight + 20f),
				TBox.buttonColor,
				fonts[(int)MidGame.FontNames.ARIAL_10],
				LowGame.colorSquare
				);

			this.gameMouse = new GameMouse(LowGame.colorSquare);

			LowGame.specialContentMan = Content;

			this.clockLoadingLogo = new BEffect();
			this.clockLoadingLogo.InitGraphics(graphics, this.Content, @"textures\menus\clock_loading", worldMatrix, viewMatrix, projectionMatrix);
			this.clockLoadingLogo.HalfSize = MidGame.clockLoadingLogoHalfSize;

			LowGame.useBasicEffect = true;

			this.PrintHelp();

			// With a variable time step Update and Draw alternate once each, and with vertical
			// sync on in ResetGraphics the frame rate follows the display; frameTime reads the
			// elapsed time from gameTime each Update.
			base.IsFixedTimeStep = false;

			if (LowGame.allowTBoxes)
			{
				this.quitBox = new QuitBox(new Vector2(-100, 100), TBox.buttonColor,
					fonts[(int)MidGame.FontNames.TREB_14], fonts[(int)MidGame.FontNames.TREB_12], LowGame.colorSquare);
				// Both boxes share one callback: switching on pauses the gameplay clock and
				// switching off resumes it.
				quitBox.onCallback = this.QuitONCallback;

				this.pauseBox = new TBox("Paused", new Vector2(-100, 100), TBox.buttonColor, fonts[(int)MidGame.FontNames.TREB_14], LowGame.colorSquare);
				pauseBox.onCallback = this.QuitONCallback;
			}

			// do one for empty value
			pressedKeys = Keyboard.GetState().GetPressedKeys();
			// Both arrays read the same current state, so keys already held at startup don't count
			// as new presses on the first frame.
			oldPressedKeys = Keyboard.GetState().GetPressedKeys();

			// Static references let these classes reach this game instance.
			ObjScene.publicGame = this;
			GameplayData.publicGame = this;
			AnimClip.publicGame = this;

			// just lump in test Mode control with 'making RealGame' control
			base.RealGameActive = this.realGamePlug;
		}

		/// <summary>
		/// Run by the LoadState setter on AUDIO_LOADING; audio loads only when args[4] turned
		/// debugLoadAudio on.
		/// </summary>
		private void InitFileManAndLoadAudio()
		{
			this.InitFileManFull();
			if (debugLoadAudio)
			{
				FileManAccess.LoadAudio("clockAudio.xgs", "Wave Bank.xwb", "Sound Bank.xsb");
			}
		}

		// Any things requiring Graphics have been loaded
		private void FadeInLogo(FrameTime frameTime)
		{
			// Clears to black so the logo is the only thing shown; alpha is elapsed time over the
			// fade time, clamped at 1, so with a fade time of 2 and 0.5 elapsed the logo draws at
			// 0.25.
			this.graphics.GraphicsDevice.Clear(Color.Black);

			this.clockLoadingLogo.alpha = this.currentLoadStateTime / MidGame.loadFadeInTime;
			if (clockLoadingLogo.alpha > 1f)
			{
				this.clockLoadingLogo.alpha = 1f;
			}

			this.clockLoadingLogo.Draw(this.graphics, this.camInfo.Pos, this.camInfo.Zoom);
		}

		// Special Loads
		private void FrontMenuLoadAndPrep()
		{
			// LoadLevel leaves its result in levelLoaded, so each menu level is post-loaded and
			// saved into its own field before the next load replaces it.
			if (MidGame.debugMakeMenus)
			{
				this.LoadLevel(frontMenuLevelName, MidGame.LEVEL_INDICES.FRONT_MENU);
				levelLoaded.GamePostLoad();
				this.frontMenuLevel = levelLoaded;

				this.LoadLevel(inGameMenuLevelName, MidGame.LEVEL_INDICES.IN_GAME_MENU);
				levelLoaded.GamePostLoad();
				this.inGameMenuLevel = levelLoaded;

				this.PostMenuLoad();
				this.activeMenu = frontMenuLevel;
			}

			base.PrepareGameAudio();
			base.ResetActivePlayers();

			FirstLoadFinished();
			// Hands off to LoadingUpdate, which polls for a storage device in this state before
			// loading saved data.
			this.LoadState = MidGame.LOAD_STATE.LOADING_GAME_DATA;
		}

		private void TestLevelLoadAndPrep()
		{
			// The test path loads only the in-game menu and makes it the active menu.
			if (MidGame.debugMakeMenus)
			{
				this.LoadLevel(inGameMenuLevelName, MidGame.LEVEL_INDICES.IN_GAME_MENU);
				levelLoaded.GamePostLoad();
				this.inGameMenuLevel = levelLoaded;

				this.PostMenuLoad();
				this.activeMenu = inGameMenuLevel;
			}

			base.PrepareGameAudio();
			this.StartTestLevel();

			FirstLoadFinished();

			// The test path loads game data right away and never enters
			// LOADING_GAME_DATA.
			base.LoadGameData();
		}

		/// <summary>
		/// Shared final step of both load paths, run after their levels are loaded.
		/// </summary>
		private void FirstLoadFinished()
		{
			FindPlayerControllerIndex();
		}

		////////////////////////////////////////////////////////////////////
		/// Other internal Functions
		////////////////////////////////////////////////////////////////////
		
		private void ResetGraphics()
		{
			// Vertical sync is applied first, then the rasterizer, blend and depth states are set
			// on the resulting device; callers run this after each size or mode change to put
			// these states back.
			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.ApplyChanges();

			graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;	// drawing via strips in DebugDraw

			graphics.GraphicsDevice.BlendState = Quad.GetBlendState(Quad.staticBlendMode);

			// With no depth test, later draws cover earlier ones, so draw order decides what is on
			// top.
			graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;

			graphics.ApplyChanges();
		}

		/// <summary>
		/// Bounds are exclusive: 4:3 gives 1.333 and passes, 5:4 gives 1.25 and 16:10 gives 1.6 and
		/// both fail; DisplayMode.AspectRatio is width / height.
		/// </summary>
		private bool IsNearFourByThree(float checkVal)
		{
			if (checkVal > 1.3f && checkVal < 1.4f)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each qualifying mode overwrites the back buffer settings, so the last one wins. Example:
		/// modes 640x480, 1024x768, 1280x960, 1920x1080 keep 1280x960 (ratio 0.75) and record
		/// 1920x1080 as highest (ratio 0.5625).
		/// </summary>
		private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			foreach (DisplayMode dm in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes) // sorted from lowest to highest
			{	
				if (dm.Width <= maxResWidth && dm.Height <= maxResHeight && IsNearFourByThree(dm.AspectRatio))
				{
					e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = dm.Format;
					e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = dm.Height;
					e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = dm.Width;

					/// * problem is graphics in windowed mode aren't ready yet
					keepDisplayRatio = (((float)dm.Height / (float)dm.Width));
					keepDisplayWidth = (float)dm.Width;
					keepDisplayHeight = (float)dm.Height;
				}

				highestDisplayRatio = (((float)dm.Height / (float)dm.Width));
				highestDisplayWidth = (float)dm.Width;
				highestDisplayHeight = (float)dm.Height;
			}

			// keepDisplayRatio starts at 1 and any height / width ratio is positive, so this
			// branch runs on every call; if no mode qualified, the keep values remain 1.
			if (keepDisplayRatio > 0)
			{
				if (highestDisplayWidth <= maxResWidth && highestDisplayHeight <= maxResHeight)
				{
					// In the example above 1920 exceeds the cap, so the else branch gives
					// HD_res_ratio = 0.5625 / 0.75 = 0.75.
					LowGame.HD_res_ratio = keepDisplayRatio / highestDisplayRatio;
				}
				else
				{
					LowGame.HD_res_ratio = highestDisplayRatio / keepDisplayRatio;
				}

				// Height of the kept mode over the minimum height, used as a resolution scale.
				LowGame.resHeightMult = keepDisplayHeight / LowGame.resMinHeight;

				if (keepDisplayHeight > LowGame.resMinHeight)
				{
					// Above the minimum height both Trebuchet slots use the 14-point font and the
					// 960-line Y scale.
					MidGame.Treb12Index = MidGame.FontNames.TREB_14;
					MidGame.Treb14Index = MidGame.FontNames.TREB_14;
					MidGame.TrebYScale = MidGame.TrebYScale960;
				}
			}
		}

		private void WindowClientSizeChanged(object sender, System.EventArgs e)
		{
			if (this.graphicsChanging)
			{
				return;
			}
			this.graphicsChanging = true;
			this.ResetGraphics();

			// Quad state is reset after the device changes, just as ToggleFullScreen does.
			Quad.ResetGraphics();
			Quad.PostDrawStringReset(graphics);
			this.graphicsChanging = false;
		}

		private void ToggleFullScreen()
		{
			// The guard is held across the toggle and reset, so any ClientSizeChanged raised
			// meanwhile returns early and the reset runs once, here.
			this.graphicsChanging = true;
			graphics.ToggleFullScreen();
			this.ResetGraphics();

			Quad.ResetGraphics();
			Quad.PostDrawStringReset(graphics);
			this.graphicsChanging = false;
		}

		/// <summary>
		/// Use for internal functions.
		/// </summary>
		bool QuitONCallback(bool onValue, TBox box)
		{
			// Always reports the input as handled; only the gameplay clock is paused, so anything
			// on menuFrameTime keeps running.
			if (onValue)
			{
				base.GamePause(this.frameTime);
			}
			else if (!onValue)
			{
				base.GameUnpause(this.frameTime);
			}

			return true;
		}

		/// <summary>
		/// Writes the control summary to the console once, from Initialize.
		/// </summary>
		private void PrintHelp()
		{
			Console.Write("===============Game controls==============\n");
			Console.Write("=======Other controls=======\n");
			Console.Write("Alt-Tab toggles fullscreen.\n");
			Console.Write("Music volume use , or . keys.\n");
			Console.Write("SFX volume hold right-shift and use , or . keys.\n");
			Console.Write("Start pauses.\n");
			Console.Write("Escape (or back button) exits\n");
			Console.Write("=======Notes=======\n");
		}

		/// <summary>
		/// Shared by the test load path, the R reload in DebugControls and ReturnToTitleMenu in
		/// test mode; the index and focus index are set before loading, and the loaded level
		/// becomes actionLevel before StartActionLevel runs.
		/// </summary>
		private void StartTestLevel()
		{
			this.currentLevelIndex = MidGame.LEVEL_INDICES.TEST_LEVEL;
			ClockObj.focusIndexLoadedStatic = 0;
			this.LoadLevel(this.currentLevelStr, this.currentLevelIndex);
			levelLoaded.GamePostLoad();
			this.actionLevel = levelLoaded;
			base.StartActionLevel();
		}


		///////////////////////////////////////////////////////
		/// Virtual overrides
		///////////////////////////////////////////////////////

		public override void ReturnToTitleMenu(int newThreadIndex)
		{
			// Global camera, boss and movie flags are cleared before either branch so a new start
			// begins without them.
			Level.specialCamOnly = false;
			MidGame.bossFight = false;
			MidGame.moviePlaying = false;
			MidGame.nonHeroMoviePlaying = false;

			this.camInfo.UnlockGameZoom();
			MidGame.SetCamAllPriority();
			base.ResetGameAudio();

			// Both load paths that set activeMenu load inGameMenuLevel first, so its menus exist
			// to reset here.
			if (this.activeMenu != null)
			{
				this.inGameMenuLevel.ResetLevelMenus();
			}

			if (this.frameTime.Paused)
			{
				this.frameTime.Unpause();
			}

			// The real game returns to the front menu and saves; the test path reloads the level
			// instead.
			if (realGameActive)
			{   
				if (MidGame.debugMakeMenus)
				{
					this.activeMenu = this.frontMenuLevel;
				}
				base.ResetActivePlayers();
				base.ResetLevelStatus();
				base.SaveGameData();
			}
			else
			{
				// The test path destroys the current actionLevel and reloads, as the R reload in
				// DebugControls does.
				base.TryActionLevelDestroy();
				StartTestLevel();
			}
		}

		public override void ExitGame(int newThreadIndex)
		{
			// In the real game, exiting means going back to the title menu; only test mode quits
			// the program.
			if (realGameActive)
			{
				this.ReturnToTitleMenu(newThreadIndex);
			}
			else
			{
				FullExit();
			}
		}

		public void LoadLevel(string fname, MidGame.LEVEL_INDICES newIndex)
		{
			// The result is left in levelLoaded, which each caller reads before the next load
			// replaces it.
			Console.WriteLine("load level " + fname);

			Level.publicMidGame = this;
			Level.publicLevelName = "Level";

			if (MidGame.useContentManager)
			{
				// Unloading first means only one level lives in levelContentMan at a time. It holds
				// only Level objects; each Level loads its assets through its own ContentMan, which
				// this leaves alone.
				this.levelContentMan.Unload();
				levelLoaded = this.levelContentMan.Load<Level>(FileMan.GetLevelFolderName() + fname);
			}
			else
			{
				levelLoaded = new Level();
				string fullName = this.fileMan.GetFullLevelFileName(fname);
				// Backslashes in stored names are turned into the platform separator; the using
				// declaration disposes the stream even if GameLoad throws before br.Close runs.
				using var fs = new FileStream(fullName.Replace('\\', Path.DirectorySeparatorChar), FileMode.Open, FileAccess.Read, FileShare.Read);
				BinaryReader br = new BinaryReader(fs);
				// The shared level byte array from the base is reused for each load.
				ByteCounter.ReadByteArray(base.GetLevelByteArray(), br, fullName);
				levelLoaded.GameLoad(base.GetLevelByteArray());
				br.Close();
			}
		}

		public override bool AllowJointLines()
		{
			return true;
		}
		public override bool AllowQuadLines()
		{
			return true;
		}
		public override bool AllowCollLines()
		{
			return true;
		}

		/// <summary>
		/// Runs each Update only when debug mode is on, using new-press checks so each toggle fires
		/// once per press.
		/// </summary>
		public void DebugControls(FrameTime frameTime)
		{
			float speedMod;

			// Slow mode//////////////////////////////////////////
			if (base.NewKeyPressed(Keys.OemMinus))
			{
				speedMod = 0.1f;

				// Exact float comparison works because only these constants are ever assigned
				// here: pressing minus at 0.1 returns to 1, while pressing plus at 0.1 switches
				// straight to 2.
				if (frameTime.debugSpeedMod == speedMod)
				{
					frameTime.debugSpeedMod = 1f;
				}
				else
				{
					frameTime.debugSpeedMod = speedMod;
				}
			}
			// Faster mode////////////////////////////////////////
			if (base.NewKeyPressed(Keys.OemPlus))
			{
				speedMod = 2f;

				if (frameTime.debugSpeedMod == speedMod)
				{
					frameTime.debugSpeedMod = 1f;
				}
				else
				{
					frameTime.debugSpeedMod = speedMod;
				}
			}

			// Step mode///////////////////////////////////
			if (ButtonPressed(this.pads[0].ButtonB, this.oldPads[0].ButtonB) 
				&& this.pads[0].ButtonLeftShoulder == ButtonState.Pressed && this.pads[0].ButtonRightShoulder != ButtonState.Pressed
				)
			{
				if (frameTime.StepMode)
				{
					frameTime.ExitStepMode();
				}
				else
				{
					frameTime.EnterStepMode();
				}
			}

			// do extra step
			if (frameTime.StepMode && this.pads[0].ButtonA == ButtonState.Pressed)
			{
				frameTime.ProgressStepCount(1);
			}

			// Debug draw modes/////////////////////
			if (base.NewKeyPressed(Keys.D9))
			{
				debugAlwaysUpdate = !debugAlwaysUpdate;
			}

			if (!inputUsed && base.NewKeyPressed(Keys.OemPlus))
			{
				this.drawGrid = !this.drawGrid;
			}
			if (base.NewKeyPressed(Keys.T))
			{
				debugDrawLayerExtents = !debugDrawLayerExtents;
			}

			if (base.NewKeyPressed(Keys.Y))
			{
				debugDrawVertExtents = !debugDrawVertExtents;
			}

			if (base.NewKeyPressed(Keys.E))
			{
				debugDrawCollExtents = !debugDrawCollExtents;
			}

			if (base.NewKeyPressed(Keys.C))
			{
				debugDrawColl = !debugDrawColl;
			}

			if (base.NewKeyPressed(Keys.J))
			{
				debugDrawSkel = !debugDrawSkel;
			}

			if (base.NewKeyPressed(Keys.D))
			{
				drawDebugLines = !drawDebugLines;
			}

			Controls cpad = this.pads[0];
			if (base.NewKeyPressed(Keys.Z))
			{
				this.debugZoomedIn = !this.debugZoomedIn;
				if (debugZoomedIn)
				{
					this.debugZoomedOut = false;
				}
			}

			if (base.NewKeyPressed(Keys.X))
			{
				this.debugZoomedOut = !this.debugZoomedOut;
				if (debugZoomedOut)
				{
					this.debugZoomedIn = false;
				}
			}

			// Zoom-in climbs three times faster than zoom-out and each is clamped to the debug
			// limits.
			if (this.debugZoomedIn)
			{
				float deltaZoom = ClockMain.camDebugZoomMult * 3.0f * frameTime.GetStep();

				this.camInfo.Zoom += deltaZoom;

				if (this.camInfo.Zoom > CamInfo.gameZoomMaxDebug)
				{
					this.camInfo.Zoom = CamInfo.gameZoomMaxDebug;
				}
			}
			else if (this.debugZoomedOut)
			{
				float deltaZoom = ClockMain.camDebugZoomMult * 1.0f * frameTime.GetStep();

				this.camInfo.Zoom -= deltaZoom;

				if (this.camInfo.Zoom < CamInfo.gameZoomMinDebug)
				{
					this.camInfo.Zoom = CamInfo.gameZoomMinDebug;
				}
			}

			// && binds tighter than ||, so this fires on R alone, or on holding Y while Back is
			// newly pressed.
			if (base.NewKeyPressed(Keys.R) || cpad.ButtonY == ButtonState.Pressed && ButtonPressed(this.pads[0].ButtonBack, this.oldPads[0].ButtonBack))
			{
				if (actionLevel != null)
				{
					// The level is destroyed before StartTestLevel reloads currentLevelStr,
					// whatever the game mode.
					actionLevel.Destroy();
				}
				this.StartTestLevel();
			}

			if (!MidGame.debugMakeMenus)
			{
				// Without menus, both shoulders plus a new Back press exit; with menus, left
				// shoulder plus a new X press toggles menu updating.
				if (cpad.ButtonLeftShoulder == ButtonState.Pressed && cpad.ButtonRightShoulder == ButtonState.Pressed &&
					ButtonPressed(cpad.ButtonBack, oldPads[0].ButtonBack))
				{
					this.ExitGame(0);
				}
			}
			else
			{
				if (cpad.ButtonLeftShoulder == ButtonState.Pressed && cpad.ButtonRightShoulder != ButtonState.Pressed &&
					ButtonPressed(cpad.ButtonX, oldPads[0].ButtonX))
				{
					MidGame.debugUpdateMenus = !MidGame.debugUpdateMenus;
				}
			}
		}

		private void LoadingUpdate()
		{
			// Time accumulates in every state, including those with no case below.
			this.currentLoadStateTime += frameTime.GetStep();

			switch (this.loadState)
			{
				case MidGame.LOAD_STATE.GAME_STARTED:
					// Both this and LoadingDraw make the same move to AUDIO_LOADING, so whichever
					// sees the elapsed time first triggers the load. After that the state is no
					// longer GAME_STARTED and the other check does nothing.
					if (this.currentLoadStateTime > MidGame.loadStateBufferTime + MidGame.loadFadeInTime)
					{
						this.LoadState = MidGame.LOAD_STATE.AUDIO_LOADING;
					}
					break;

				case MidGame.LOAD_STATE.AUDIO_LOADING:
					if (this.currentLoadStateTime > MidGame.loadStateBufferTime)
					{
						// RealGameActive was set at the end of Initialize, so the path is already
						// fixed when this runs.
						if (realGameActive)
						{
							this.LoadState = MidGame.LOAD_STATE.FRONT_MENU_LOAD_PREP;
						}
						else
						{
							this.LoadState = MidGame.LOAD_STATE.TEST_LEVEL_LOAD_PREP;
						}
					}
					break;

				case MidGame.LOAD_STATE.LOADING_GAME_DATA:
					// Polled every update until a storage device exists; only then is game data
					// loaded and the state moved to FINE.
					base.PickStorageDevice();
					if (base.StorageDeviceAccess != null)
					{
						base.LoadGameData();
						this.LoadState = MidGame.LOAD_STATE.FINE;
					}
					break;
			}
		}

		////////////////////////////////////////////////////////////////////////
		/// Main Update
		////////////////////////////////////////////////////////////////////////

		// Update values saved from frame to frame
		protected override void Update(GameTime gameTime)
		{
			// Current keys are read here and copied into oldPressedKeys only in PostUpdate, so
			// when PostUpdate is skipped the old keys stay from an earlier frame.
			pressedKeys = Keyboard.GetState().GetPressedKeys();
			this.frameTime.Update(gameTime);

			this.LoadingUpdate();

			// update the "old" value to match last frames calculated value
			for (int i = 0; i < 3; i++)
			{
				this.oldPads[i].Set(this.pads[i]);
			}

			if (useKeyboardControls)
			{
				int controlIndex = 1; // arrow keys used for game
				// Keyboard mode fills only pads[0], from the arrow-key layout, and doesn't call
				// Update on the pads.
				pads[0].Set(this.keyboardControls, controlIndex, graphics);
			}
			else
			{
				for (int i = 0; i < 3; i++)
				{
					GamePadState state = GamePad.GetState((PlayerIndex)i);
					pads[i].Set(state);
					pads[i].Update(frameTime);
				}
			}

			// Update All Systems

			if (debugDoUpdate)
			{
				camInfo.PrepView();
				base.Update(gameTime);
				this.menuFrameTime.Update(gameTime);

				this.gameMouse.Update(graphics);

				this.inputUsed = false;

				//update fullscreen/windowed///////////////////////////
				if (!this.inputUsed &&
					(Keyboard.GetState().IsKeyDown(Keys.LeftAlt) || Keyboard.GetState().IsKeyDown(Keys.RightAlt))
					&& (Keyboard.GetState().IsKeyDown(Keys.Enter)))
				{
					if (this.allowFullscreenChange)
					{
						this.isFullscreen = !this.isFullscreen;

						this.ToggleFullScreen();

						this.allowFullscreenChange = false;
					}
				}
				else
				{
					this.allowFullscreenChange = true;
				}


				if (MidGame.debugModeOn)
				{
					this.DebugControls(frameTime);
				}

				if (!programExiting)
				{
					if (LowGame.allowTBoxes)
					{
						// An open quit box takes the input; accepting it exits and returns before
						// GameUpdate and PostUpdate run.
						if (this.quitBox.ON)
						{
							this.quitBox.Update(this.gameMouse);

							if (quitBox.Accepted)
							{
								this.Exit();
								return;
							}
							else
							{
								inputUsed = true;
							}
						}
					}

					// GameUpdate must precede PostUpdate, which finishes the frame for levels,
					// keys and camera.
					this.GameUpdate(frameTime);			// will use keys & pad
					this.PostUpdate(frameTime);
				}
			}
			else
			{
				base.Update(gameTime);
			}
		}

		private void PostUpdate(FrameTime frameTime)
		{
			this.gameMouse.PostUpdate(graphics);

			if (this.actionLevel != null)
			{
				// The action level is post-updated only when no menu is active or the menu allows
				// it; the menu itself always runs on menuFrameTime.
				if (this.activeMenu == null || activeMenu.ActionLevelCanUpdate())
				{
					actionLevel.GamePostUpdate(frameTime, false);
					actionLevel.GameUpdateReset();
				}
			}

			if (this.activeMenu != null)
			{
				this.activeMenu.GamePostUpdate(this.menuFrameTime, true);
				this.activeMenu.GameUpdateReset();
			}

			oldPressedKeys = pressedKeys;
			camInfo.PostUpdate(menuFrameTime);
		}

		private void DrawGrid(DebugDraw ddraw)
		{
			// Axis lines through the origin, each spanning twice the viewport size.
			float visHeight, visWidth;

			Viewport viewPort = this.graphics.GraphicsDevice.Viewport;
			visHeight = viewPort.Height;
			visWidth = this.graphics.GraphicsDevice.Viewport.Width;
			//show horizontal to vertical grid
			ddraw.DrawLine(new Vector2(-visWidth, 0), new Vector2(visWidth, 0), this.gridColor);
			ddraw.DrawLine(new Vector2(0, -visHeight), new Vector2(0, visHeight), this.gridColor);
		}

		private void DrawScreenBox(DebugDraw ddraw)
		{
			// Fixed 640x480 outline placed at the negated camera position.
			float boxHeight = 480.0f;
			float boxWidth = 640;

			ddraw.DrawRect(-this.camInfo.Pos, boxWidth, boxHeight, 0f, this.screenBoxColor);
		}

		private void DebugDrawBools(Vector2 fpos, bool[] barray, string preStr)
		{
			Quad.SetEffectPassOff(graphics);
			Color c = new Color(Vector3.UnitX);
			
			// Label at x = 50 and values from x = 150, 15 apart: true, false, true prints "1",
			// "0", "1" at 150, 165 and 180.
			fpos.X = 50f;
			fonts[(int)MidGame.FontNames.ARIAL_10].DrawString(preStr, fpos, c);

			fpos.X = 150f;
			for (int i = 0; i < barray.Length; i++)
			{
				int ival = 0;
				if (barray[i])
				{
					ival = 1;
				}
				fonts[(int)MidGame.FontNames.ARIAL_10].DrawString(ival.ToString(), fpos, c);
				fpos.X += 15f;
			}
			Quad.PostDrawStringReset(graphics);
		}

		private void DebugDrawInts(Vector2 fpos, int[] values, string preStr)
		{
			Quad.SetEffectPassOff(graphics);

			Color c = new Color(Vector3.UnitX);
			
			// Same layout as DebugDrawBools, but each integer is printed as its decimal text.
			fpos.X = 50f;
			fonts[(int)MidGame.FontNames.ARIAL_10].DrawString(preStr, fpos, c);

			fpos.X = 150f;
			for (int i = 0; i < values.Length; i++)
			{
				fonts[(int)MidGame.FontNames.ARIAL_10].DrawString(values[i].ToString(), fpos, c);
				fpos.X += 15f;
			}

			Quad.PostDrawStringReset(graphics);
		}

		private void DebugDraw()
		{
			if (drawDebugLines)
			{
				Quad.SetEffectPassOff(graphics);
				Vector2 fpos = new Vector2(100f, 150f);
				Color drawColor = new Color(Vector3.UnitX);
				// Text starts from a position converted to screen space and moves down 30 or 25
				// units per line.
				fpos = TBox.PosToScreen(graphics, fpos);

				fpos.Y += 30f;
				fonts[(int)MidGame.FontNames.ARIAL_10].DrawString("GC TotalMemory:" + GC.GetTotalMemory(false).ToString(), fpos, drawColor);
				fpos.Y += 30f;
				fonts[(int)MidGame.FontNames.ARIAL_10].DrawString("cam zoom:" + camInfo.Zoom.ToString(), fpos, drawColor);

				fpos.Y += 25f;
				fpos.Y += 25f;
				Quad.SetEffectPassOff(graphics);
				drawColor = new Color(Vector3.UnitY);
				fonts[(int)MidGame.FontNames.ARIAL_10].DrawString(totalGameplayTime.GetDebugString(), fpos, drawColor);
				fpos.Y += 25f;

				Quad.PostDrawStringReset(graphics);
			}
		}

		private void LoadingDraw()
		{
			switch (this.loadState)
			{
				// Only the first loading state draws anything here.
				case MidGame.LOAD_STATE.GAME_STARTED:
					this.FadeInLogo(frameTime);

					if (this.currentLoadStateTime > MidGame.loadStateBufferTime + MidGame.loadFadeInTime)
					{
						this.LoadState = MidGame.LOAD_STATE.AUDIO_LOADING;
					}
					break;
			}
		}

		private void TestDrawStrs(string testStr, float fY)
		{
			Quad.SetEffectPassOff(graphics);
			Color drawColor = new Color(Vector3.UnitX);
			Vector2 fpos = Vector2.Zero;
			fpos.X = 500;
			fpos.Y = fY;

			fonts[(int)MidGame.FontNames.TREB_24].DrawString(
				testStr,
				fpos,
				drawColor);

			Quad.PostDrawStringReset(graphics);
		}

		// Main Draw
		protected override void Draw(GameTime gameTime)
		{
			// The base draws first, so everything below is drawn over it.
			base.Draw(gameTime);

			if (debugDoDraw)
			{
				this.DrawGrid(this.debugDraw);
				this.DrawScreenBox(this.debugDraw);

				if (actionLevel != null)
				{
					if (this.activeMenu == null || activeMenu.ActionLevelCanDraw())
					{
						// The screen is cleared only when the action level is allowed to draw,
						// just before drawing it.
						graphics.GraphicsDevice.Clear(Color.Black);
						actionLevel.GameDraw(graphics, this.debugDraw, this.camInfo);
					}
				}

				this.DrawAllControlIcons(menuFrameTime, LowGame.maxThreads);

				this.DebugDraw();

				if (MidGame.debugModeOn)
				{
					TestDrawStrs("time: " + DateTime.Now.ToString(), 300f);
					TestDrawStrs("highH:" + highestDisplayHeight.ToString() + "highW:" + highestDisplayWidth.ToString(), 350f);
					TestDrawStrs("keepH:" + keepDisplayHeight.ToString() + "keepW:" + keepDisplayWidth.ToString(), 400f);
				}

				if (drawGrid)
				{
					this.debugDraw.DrawGrid(graphics, -this.camInfo.Pos);
					this.DrawScreenBox(this.debugDraw);
				}

				if (drawDebugLines)
				{   // also called from Level because it needs to be before the opaque stuff (Hud)
					this.debugDraw.DrawLineList(graphics, viewMatrix, projectionMatrix, this.camInfo.Pos, this.camInfo.Zoom);
				}

				// Debug drawing state is reset once, after every debug draw this frame.
				this.debugDraw.ResetDraw();

				// Runs last, and FadeInLogo clears to black, so during GAME_STARTED the logo is
				// all that shows.
				this.LoadingDraw();
			}
		}
	}
}
