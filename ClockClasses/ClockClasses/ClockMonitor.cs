/*
 * Runs the on-screen menu layer for a level of clocks: it spawns the menus and warning panels,
 * picks which clock has focus, and shows or hides the controller menu according to pad activity.
 * PostLoad must run before Update or Draw because it creates every menu those methods use. Update
 * drives a four-state cycle that opens the main menu on any pad input and closes it after a period
 * without input. While the menu is open, Update also handles the options menu, left/right clock
 * switching, trial purchase, and exit. The focused clock is tracked by focusClockIndex and
 * currentClock. The RecurseCallback methods walk the level's objects and assign CurrentClock, and
 * that setter moves focus and resets the main menu's action type through NewActionType.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;


namespace ClockClasses
{
    //*************************************************************
    // CLASS ClockMonitor
    //*************************************************************
    [LevEditClass]
    public class ClockMonitor : Volume
    {
        /// <summary>
        /// When false, STARTING passes straight to ACTIVE on the next Update, and Draw skips the
        /// base draw, the debug text and the main menu.
        /// </summary>
        public static bool showMenuControls = true;

        /// <summary>
        /// The states run in the order INACTIVE, STARTING, ACTIVE, ENDING, then back to INACTIVE.
        /// ENDING lasts exactly one Update.
        /// </summary>
        enum STATES
        {
            INACTIVE,
            STARTING,
            ENDING,
            ACTIVE
        }

        /// <summary>
        /// Camera offset applied only when switching wraps past either end of the focus order. It
        /// is subtracted when wrapping forward to index 0 and added when wrapping back to the last
        /// index.
        /// </summary>
        protected static Vector2 farSwitchClockVector = new Vector2(2000f,0f);

        // current state
        float currentStateTime;
        STATES currentState = STATES.INACTIVE;
        /// <summary>
        /// Every assignment, even of the same state, zeroes currentStateTime and reruns that
        /// state's side effects on the main menu. The field initializer sets INACTIVE without going
        /// through this setter.
        /// </summary>
        STATES CurrentState
        {
            get { return currentState; }
            set
            {
                currentStateTime = 0f;
                currentState = value;
                switch(currentState)
                {
                    case STATES.INACTIVE:
                        // Clearing the latch lets the first stick push after the menu reopens
                        // switch clocks at once.
                        clockSwitchActive = false;
                        mainMenu.TurnOff();
                        break;
                    case STATES.STARTING:
                        mainMenu.TurnOn();
                        break;
                    case STATES.ENDING:
                        mainMenu.TurnOff();
                        break;
                    case STATES.ACTIVE:
                        mainMenu.TurnOn();
                        // currentStateTime was zeroed just above, so the deadline becomes exactly
                        // menuInactiveTimeMax, which is 3000.
                        menuInactiveTime = currentStateTime + menuInactiveTimeMax;
                        break;
                }
            }
        }

        /// <summary>
        /// Both values are in the units that frameTime.GetStep() adds to currentStateTime. ACTIVE
        /// ends 3000 after the last input, and STARTING lasts 500.
        /// </summary>
        float menuInactiveTimeMax = 3000f;
        float menuStartingTime = 500f;

        /// <summary>
        /// Matched against ClockObj.FocusIndex and kept in the range 0 to focusIndexLoadedStatic -
        /// 1 by the wrap logic in Update. Update searches for a clock only while the index is above
        /// -1.
        /// </summary>
        public int focusClockIndex;
        ClockObj currentClock;
        /// <summary>
        /// The setter calls EndFocus on the old clock and StartFocus on the new one, then applies
        /// the new clock's startActionType. Reassigning the same clock still calls both. Assigning
        /// null only ends the old focus.
        /// </summary>
        public ClockObj CurrentClock
        {
            get { return currentClock; }
            set 
            {
                if (currentClock != null)
                    currentClock.EndFocus();
                currentClock = value;
                if (currentClock != null)
                {
                    currentClock.StartFocus();
                    NewActionType(currentClock.startActionType);
                }
            }
        }

        float menuInactiveTime;
        bool clockSwitchActive;

        public MainMenu mainMenu;
        public ClockNameMenu nameMenu;

        public OptionsMenu optionsMenu;

        public BadPurchaseMenu badPurchaseMenu;
        /// <summary>
        /// Display time for both the bad-purchase and the not-signed-in messages.
        /// </summary>
        public static float badPurchaseActiveTime = 4000f;

        public NotSignedInMenu notSignedInMenu;

        AutoOffMenu autoOffMenu;
        /// <summary>
        /// Passed to the auto-off menu whenever the action type changes to SET_ALARM.
        /// </summary>
        public static float autoOffActiveTime = 3500f;

        GameObj noSoundWarning;
        /// <summary>
        /// Drawn top to bottom from joint noSoundWarningJointId of the warning object, with each
        /// line lowered by noSoundWarningAddY * MidGame.TrebYScale.
        /// </summary>
        string[] noSoundWarningStr = { "ATTENTION: Sound is off.",
                                       "Alarm will not beep.",
                                       "Change sound in Options." };
        static float noSoundWarningAddY = 25f;
        static int noSoundWarningJointId = 328;
        /// <summary>
        /// Draw clears this after every frame, so it must be set again before each Draw for the
        /// warning to stay visible.
        /// </summary>
        public bool NoSoundWarningOn;

        GameObj purchaseNag;
        string[] purchaseNagStr = { "FULL VERSION ONLY", 
                                    "Please purchase",
                                    "to unlock." };
        /// <summary>
        /// A single line drawn at purchaseNagXJointId, separate from the three-line block at
        /// purchaseNagJointId.
        /// </summary>
        string[] purchaseNagXStr = { "    Press         to unlock!" };
        static float purchaseNagAddY = 25f;
        static int purchaseNagJointId = 328;
        static int purchaseNagXJointId = 447;

        //-------------------------------------------------
        // PostLoad
        //-------------------------------------------------
        public override void PostLoad()
        {
            // These menus and panels are spawned with DONT_ADD. This class calls their Update and
            // Draw itself.
            base.PostLoad();
            updateDist = 1000000f;
            A_U = true;
            SetAlwaysUpdateLayers(true);

            // spawn gui items
            nameMenu = (ClockNameMenu)GameObj.SpawnObj(
                "ClockNameMenu", this, this, "menus\\clocknamemenu", "menus\\clocknamemenu",
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            // mainMenu is not switched off here; the CurrentState setter alone decides its on/off
            // state from then on.
            nameMenu.TurnOff();
            mainMenu = (MainMenu)GameObj.SpawnObj(
                "MainMenu", this, this, "menus\\controllermenu", "menus\\controllermenu",
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            optionsMenu = (OptionsMenu)GameObj.SpawnObj(
                "OptionsMenu", this, this, "menus\\optionsmenu", "menus\\optionsmenu",
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            // Gives the options menu a back reference to this monitor.
            optionsMenu.monitor = this;
            optionsMenu.TurnOff();
            badPurchaseMenu = (BadPurchaseMenu)GameObj.SpawnObj(
                "BadPurchaseMenu", this, this,
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            badPurchaseMenu.TurnOff();
            notSignedInMenu = (NotSignedInMenu)GameObj.SpawnObj(
                "NotSignedInMenu", this, this,
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            notSignedInMenu.TurnOff();
            autoOffMenu = (AutoOffMenu)GameObj.SpawnObj(
                "AutoOffMenu", this, this,
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            autoOffMenu.TurnOff();
            // These two are plain GameObj panels. Draw positions them at the camera and writes
            // text at their joints.
            noSoundWarning = GameObj.SpawnObj("ClockClasses.GameObj", this, this,
                "menus\\screensaverwarning", "",
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);
            purchaseNag = GameObj.SpawnObj("ClockClasses.GameObj", this, this,
                "menus\\purchaseMenu", "",
                Pos, Angle, Scale, FacingDirX, FacingDirY, level, layer,
                GameObj.AddStyle.DONT_ADD);

            // Chooses a starting index first. The walk that follows sets CurrentClock to the clock
            // with that index and zooms and centres the camera on it.
            FindStartIndexNotLocked();
            GameObj.RecursiveCall(level.GameObjList.ObjStart, RecurseCallbackFindStartClock);
        }

        //-------------------------------------------------
        // FindStartIndexNotLocked
        //-------------------------------------------------
        private void FindStartIndexNotLocked()
        {
            // find a focus clock that isn't locked
            int i=0;
            // Rand.Next(n) returns a value from 0 to n - 1.
            focusClockIndex = level.Rand.Next(ClockObj.focusIndexLoadedStatic);
            bool found = false;
            // Tries at most focusIndexLoadedStatic indices, wrapping past the end, and skips
            // full-version-only clocks in trial mode. With 4 clocks, a start of 2 and clocks 2 and
            // 3 locked, it tries 2, 3, 0 and stops at 0. If every clock is locked, four steps
            // bring the index back to 2.
            while (!found && i < ClockObj.focusIndexLoadedStatic)
            {
                // Each try assigns CurrentClock, so every rejected candidate also receives
                // StartFocus and then EndFocus.
                GameObj.RecursiveCall(level.GameObjList.ObjStart, RecurseCallbackFindClock);
                if (Guide.IsTrialMode && currentClock.FullVersionOnly)
                {
                    found = false;
                    focusClockIndex++;
                    if (focusClockIndex >= ClockObj.focusIndexLoadedStatic)
                        focusClockIndex = 0;
                }
                else found = true;
                i++;
            }
        }

        //--------------------------------------------------------------
        // ShrinkLowestResolution
        //--------------------------------------------------------------
        public bool ShrinkLowestResolution()
        {
            MidGame mg = MidGameAccess;            
            // True when the viewport height is at or below MidGame.LowestResHeight.
            if (mg.graphics.GraphicsDevice.Viewport.Height <= MidGame.LowestResHeight)
                return true;
            return false;
        }

        //---------------------------------------------------
        // NewActionType
        //---------------------------------------------------
        public void NewActionType(ClockObj.CLOCK_ACTION_TYPES newActionType)
        {
            // The auto-off menu changes only when the type actually changes, so repeating
            // SET_ALARM does not restart its timer. Any other new type hides the menu.
            ClockObj.CLOCK_ACTION_TYPES oldActionType = mainMenu.ClockActionType;
            mainMenu.ClockActionType = newActionType;
            if (oldActionType != newActionType)
            {
                if (newActionType == ClockObj.CLOCK_ACTION_TYPES.SET_ALARM)
                {
                    autoOffMenu.TurnOn(autoOffActiveTime);
                }
                else
                {
                    autoOffMenu.TurnOff();
                }
            }
        }

        //---------------------------------------------------
        // Update
        //---------------------------------------------------
        public override void Update(FrameTime frameTime, int newThreadIndex)
        {
            // The sub-menus update every frame in every state, before the state logic runs.
            nameMenu.Update(frameTime, newThreadIndex);
            mainMenu.Update(frameTime, newThreadIndex);
            optionsMenu.Update(frameTime, newThreadIndex);
            autoOffMenu.Update(frameTime, newThreadIndex);
            badPurchaseMenu.Update(frameTime, newThreadIndex);
            notSignedInMenu.Update(frameTime,newThreadIndex);

            base.Update(frameTime, newThreadIndex);

            // With no focused clock but a valid index, the search is retried each frame. Otherwise
            // the current clock is kept in view.
            if (currentClock != null)
                ConsiderForViewNormal(currentClock.Pos);
            else if (focusClockIndex > -1)
                GameObj.RecursiveCall(level.GameObjList.ObjStart, RecurseCallbackFindClock);
            
            MidGame mg = MidGameAccess;
            // Sampled once per frame. It is used both to wake the menu from INACTIVE and to extend
            // the ACTIVE deadline.
            bool anyPressed = mg.CheckPadAnyActivity();
            currentStateTime += frameTime.GetStep();
            switch(currentState)
            {
                case STATES.INACTIVE:
                    if (anyPressed)
                        CurrentState = STATES.STARTING;
                    // Hides the auto-off menu on every INACTIVE frame, including the one that
                    // switches to STARTING.
                    autoOffMenu.TurnOff();
                    break;
                case STATES.STARTING:
                    // Moves to ACTIVE once the elapsed time exceeds menuStartingTime, or on the
                    // first Update if menu controls are hidden.
                    if (currentStateTime > menuStartingTime ||
                        !showMenuControls)
                        CurrentState = STATES.ACTIVE;
                    break;
                case STATES.ACTIVE:
                    // Any pad activity pushes the timeout to menuInactiveTimeMax past the current
                    // time.
                    if (anyPressed)
                        menuInactiveTime = currentStateTime + menuInactiveTimeMax;
                    // Options, clock switching, purchase and exit work only in these action types.
                    // Other types, such as SET_ALARM, go straight to the timeout check.
                    if (mainMenu.ClockActionType == ClockObj.CLOCK_ACTION_TYPES.NORMAL ||
                        mainMenu.ClockActionType == ClockObj.CLOCK_ACTION_TYPES.DIGITAL ||
                        mainMenu.ClockActionType == ClockObj.CLOCK_ACTION_TYPES.OPTIONS)
                    {
                        if (optionsMenu.IsActive())
                        {
                            // Y or B closes the options menu and restores the focused clock's
                            // startActionType on the main menu.
                            if (mg.CheckPadYPressed() || mg.CheckPadBPressed())
                            {
                                optionsMenu.TurnOff();
                                NewActionType(currentClock.startActionType);
                            }
                        }
                        else
                        {
                            // Y opens the options menu only when it is closed, so the Y press that
                            // closed it cannot reopen it in the same frame.
                            if (mg.CheckPadYPressed())
                            {
                                optionsMenu.TurnOn();
                            }
                        }
                        // while the options menu is active, keep the
                        //  menu from timing out
                        if (optionsMenu.IsActive())
                        {
                            // While the options menu is open, the deadline is pushed forward every
                            // frame, so ACTIVE never times out. Stick, purchase and Back input are
                            // ignored in this case.
                            menuInactiveTime = currentStateTime + menuInactiveTimeMax;
                        }
                        else
                        {
                            // Left moves to the next index and right to the previous one. The
                            // clockSwitchActive latch makes a held stick switch only once, until
                            // the stick returns to neutral.
                            if (mg.CheckPadLeftStickPushLeft())
                            {
                                if (!clockSwitchActive)
                                {
                                    PlaySound("menu_switch_clock");
                                    clockSwitchActive = true;
                                    focusClockIndex++;
                                    if (focusClockIndex >= ClockObj.focusIndexLoadedStatic)
                                        focusClockIndex = 0;
                                    GameObj.RecursiveCall(level.GameObjList.ObjStart, RecurseCallbackFindClock);
                                    // Wrapping to 0 jumps the camera past the clock. For a clock
                                    // at (100, 0), the camera Pos becomes (-2100, 0).
                                    if (focusClockIndex == 0)
                                        CamAccess.Pos = -currentClock.Pos - farSwitchClockVector;
                                }
                            }
                            else if (mg.CheckPadLeftStickPushRight())
                            {
                                if (!clockSwitchActive)
                                {
                                    PlaySound("menu_switch_clock");
                                    clockSwitchActive = true;
                                    focusClockIndex--;
                                    if (focusClockIndex < 0)
                                        focusClockIndex = ClockObj.focusIndexLoadedStatic - 1;
                                    GameObj.RecursiveCall(level.GameObjList.ObjStart, RecurseCallbackFindClock);
                                    // This mirrors the forward wrap. For a clock at (100, 0), the
                                    // camera Pos becomes (1900, 0).
                                    if (focusClockIndex == ClockObj.focusIndexLoadedStatic - 1)
                                        CamAccess.Pos = -currentClock.Pos + farSwitchClockVector;
                                }
                            }
                            else
                            {
                                clockSwitchActive = false;
                            }
                            // In trial mode, X may start a purchase. CANT_PURCHASE and
                            // NOT_SIGNED_IN each show a message for badPurchaseActiveTime. Any
                            // other result does nothing here.
                            if (Guide.IsTrialMode)
                            {
                                MidGame.PURCHASE_RESULTS purchaseResult;
                                purchaseResult = mg.CheckPadXButtonPurchase();
                                switch (purchaseResult)
                                {
                                    case MidGame.PURCHASE_RESULTS.IGNORE:
                                        break;
                                    case MidGame.PURCHASE_RESULTS.CANT_PURCHASE:
                                        badPurchaseMenu.TurnOn(badPurchaseActiveTime);
                                        break;
                                    case MidGame.PURCHASE_RESULTS.NOT_SIGNED_IN:
                                        notSignedInMenu.TurnOn(badPurchaseActiveTime);
                                        break;
                                }
                            }
                            // Back exits and returns at once, which skips the timeout check and
                            // the update of the two warning panels.
                            if (mg.CheckPadBackButton())
                            {
                                mg.ExitGame(0);
                                return;
                            }
                        }
                    }
                    // This check runs for every action type, including those that skipped the menu
                    // block.
                    if (currentStateTime > menuInactiveTime)
                        CurrentState = STATES.ENDING;
                    break;
                case STATES.ENDING:
                    // Moving on immediately turns the main menu off again and clears the switch
                    // latch.
                    CurrentState = STATES.INACTIVE;
                    break;
            }

            // Both panels are updated every frame, even when Draw does not show them.
            noSoundWarning.Update(frameTime, newThreadIndex);
            purchaseNag.Update(frameTime, newThreadIndex);
        }
        //-------------------------------------------------
        // DrawPurchaseNagStrs
        //-------------------------------------------------
        private void DrawPurchaseNagStrs(int jointId, string[] strs, GraphicsDeviceManager graphics,
            DebugDraw ddraw, CamInfo camInfo)
        {
            // Anchors the text at the joint's DrawPos and converts it to screen space with the
            // font resolution multipliers. Each string then moves down by purchaseNagAddY *
            // MidGame.TrebYScale, in white at this object's alpha. SetEffectPassOff and
            // PostDrawStringReset bracket the text drawing.
            Joint joint = purchaseNag.GetJoint(jointId);
            BitmapFont font = LowGame.fonts[(int)MidGame.Treb14Index];
            Vector2 drawPos = joint.DrawPos;
            Vector2 screenPos = TBox.PosToScreen(graphics, drawPos, camInfo.Pos,
                LowGame.fontResMult * LowGame.resHeightMult);
            Vector4 color4 = new Vector4(Vector3.One, alpha);
            Color color = new Color(color4);

            Quad.SetEffectPassOff(graphics);
            for (int i = 0; i < strs.Length; i++)
            {
                font.DrawStringShadowed(strs[i], screenPos, color, 0f, 1f);
                screenPos.Y += purchaseNagAddY * MidGame.TrebYScale;
            }
            Quad.PostDrawStringReset(graphics);
        }
        //-------------------------------------------------
        // DrawNoSoundWarning
        //-------------------------------------------------
        private void DrawNoSoundWarning(GraphicsDeviceManager graphics,
            DebugDraw ddraw, CamInfo camInfo)
        {
            // Setting Pos to the negated camera position places the panel at the view. The panel
            // is refreshed and drawn before its joint is read for the text anchor.
            noSoundWarning.Pos = -camInfo.Pos;
            noSoundWarning.ForceAnimRefresh(updateThreadIndex);
            noSoundWarning.Draw(graphics, ddraw, camInfo);
            Joint joint = noSoundWarning.GetJoint(noSoundWarningJointId);
            BitmapFont font = LowGame.fonts[(int)MidGame.Treb12Index];
            Vector2 drawPos = joint.DrawPos;
            Vector2 screenPos = TBox.PosToScreen(graphics, drawPos, camInfo.Pos,
                LowGame.fontResMult * LowGame.resHeightMult);
            Vector4 color4 = new Vector4(Vector3.One, alpha);
            Color color = new Color(color4);

            Quad.SetEffectPassOff(graphics);
            for (int i = 0; i < noSoundWarningStr.Length; i++)
            {
                font.DrawStringShadowed(noSoundWarningStr[i], screenPos, color, 0f, 1f, Vector2.Zero);
                screenPos.Y += noSoundWarningAddY * MidGame.TrebYScale;
            }
            Quad.PostDrawStringReset(graphics);
        }
        //-------------------------------------------------
        // Draw
        //-------------------------------------------------
        public override void Draw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
        {
            // Draw order: base, debug text and main menu only when controls are shown; then the
            // purchase nag, the name and options menus, the sound warning, and last the auto-off,
            // bad-purchase and not-signed-in messages.
            if (showMenuControls)
            {
                base.Draw(graphics, ddraw, camInfo);
                if (MidGame.debugModeOn)
                {
                    if (currentState != STATES.INACTIVE)
                    {
                        Quad.SetEffectPassOff(graphics);
                        Color col = new Color(Vector3.UnitY);
                        Vector2 screenPos = Vector2.Zero;
                        screenPos.X = 300f;
                        screenPos.Y = 200f;
                        LowGame.fonts[(int)MidGame.Treb14Index].DrawString("press left/right", screenPos, col, 0.0f, 2f);
                        Quad.PostDrawStringReset(graphics);
                    }
                    Quad.SetEffectPassOff(graphics);
                    Color txt_col = new Color(Vector3.UnitY);
                    Vector2 txt_screenPos = Vector2.Zero;
                    txt_screenPos.X = 400f;
                    txt_screenPos.Y = 100f;
                    LowGame.fonts[(int)MidGame.Treb14Index].DrawString(currentState.ToString() + " t: " + currentStateTime.ToString(),
                        txt_screenPos, txt_col, 0.0f, 2f);
                    Quad.PostDrawStringReset(graphics);
                }
                mainMenu.Draw(graphics, ddraw, camInfo);

            }
            // The nag appears whenever the focused clock is full-version-only in trial mode,
            // whatever the menu state.
            if (currentClock != null && currentClock.FullVersionOnly && Guide.IsTrialMode)
            {
                purchaseNag.Pos = -camInfo.Pos;
                purchaseNag.ForceAnimRefresh(updateThreadIndex);
                purchaseNag.Draw(graphics, ddraw, camInfo);
                DrawPurchaseNagStrs(purchaseNagJointId, purchaseNagStr, graphics, ddraw, camInfo);
                DrawPurchaseNagStrs(purchaseNagXJointId, purchaseNagXStr, graphics, ddraw, camInfo);
            }
            nameMenu.Draw(currentClock, graphics, ddraw, camInfo);
            optionsMenu.Draw(currentClock, graphics, ddraw, camInfo);
            if (NoSoundWarningOn)
            {
                // The warning is drawn only while the main menu is fully active, but the flag is
                // cleared either way.
                if (mainMenu.IsFullyActive())
                    DrawNoSoundWarning(graphics, ddraw, camInfo);
                NoSoundWarningOn = false;
            }

            autoOffMenu.Draw(graphics, ddraw, camInfo);
            badPurchaseMenu.Draw(graphics, ddraw, camInfo);
            notSignedInMenu.Draw(graphics, ddraw, camInfo);            
        }

        //---------------------------------------------------
        // DebugDraw
        //---------------------------------------------------
        public override void DebugDraw(DebugDraw ddraw)
        {
            base.DebugDraw(ddraw);
            mainMenu.DebugDraw(ddraw);
            nameMenu.DebugDraw(ddraw);
            optionsMenu.DebugDraw(ddraw);
        }

        //-------------------------------------------------
        // RecurseCallbackFindClock
        //-------------------------------------------------
        public void RecurseCallbackFindClock(GameObj gameObj)
        {
            // Every matching ClockObj is assigned to CurrentClock. If several match, the last one
            // visited wins, and each assignment runs the focus callbacks.
            if (gameObj != null && gameObj is ClockObj)
            {
                ClockObj clockObj = (ClockObj)gameObj;
                if (clockObj.IsProperIndex && clockObj.FocusIndex == focusClockIndex)
                    CurrentClock = clockObj;
            }
        }
        //-------------------------------------------------
        // RecurseCallbackFindStartClock
        //-------------------------------------------------
        public void RecurseCallbackFindStartClock(GameObj gameObj)
        {
            // Matches like RecurseCallbackFindClock, but also sets the camera to the game-start
            // zoom and centres it on the matched clock.
            if (gameObj != null && gameObj is ClockObj)
            {
                ClockObj clockObj = (ClockObj)gameObj;
                if (clockObj.IsProperIndex && clockObj.FocusIndex == focusClockIndex)
                {
                    focusClockIndex = clockObj.FocusIndex;
                    CurrentClock = clockObj;
                    CamInfo cam = CamAccess;
                    cam.Zoom = CamInfo.gameStartZoom;
                    cam.Pos = -currentClock.Pos;
                }
            }
        }
    }
}
