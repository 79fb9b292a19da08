/*
 * The options overlay. It lists toggles for sound, screen saver, 24-hour time, digital seconds and
 * menu-control hints; the left stick moves a highlight and the A button flips the highlighted
 * value. While active, it rebuilds the listed options every frame from the current clock's
 * startActionType, reached through the monitor, and tells the monitor the OPTIONS action type each
 * frame. TurnOn loads each toggle's value from its live setting, and ToggleSelection writes new
 * values back. Draw keeps showing the menu through the off blend, adds text and credits once a
 * blend has finished, and shows a burn-in warning while the screen-saver option is highlighted and
 * off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

public class OptionsMenu : MenuBase
{
    /// <summary>
    /// INIT jumps to the off pose with zero blend and touches no text. This is what lets PostLoad
    /// set it before textMenuObjs exists.
    /// </summary>
    protected enum STATES { INIT, INACTIVE, ACTIVE, };
    protected STATES currentState = STATES.INACTIVE;
    /// <summary>
    /// Each assignment restarts currentStateTime and replays the animation, and INACTIVE also
    /// clears every option. Unlike MainMenu, neither TurnOn nor TurnOff guards the call, so a
    /// repeated call restarts the blend.
    /// </summary>
    protected STATES CurrentState
    {
        get { return currentState; }
        set
        {
            currentStateTime = 0.0f;
            currentState = value;
            switch (currentState)
            {
                case STATES.ACTIVE:
                    PlayAnim((int)ANIMS.ON, blendTime, playSpeed);
                    break;
                case STATES.INACTIVE:
                    PlayAnim((int)ANIMS.OFF, blendTime, playSpeed);
                    TurnOffAllText();
                    break;
                case STATES.INIT:
                    PlayAnim((int)ANIMS.OFF, 0.0f, playSpeed);
                    break;
            }
        }
    }
    protected float currentStateTime;

    private TextMenuObj[] textMenuObjs;
    private static Vector3 textTint = Vector3.One;

    private static float blendTime = 400.0f;
    private static float playSpeed = 1.0f;
    private static float menuScale = 0.6f;
    /// <summary>
    /// Spawned with DONT_ADD, like warning, so Update drives both objects itself every frame.
    /// </summary>
    private GameObj selector;
    /// <summary>
    /// An index into textMenuObjs and TextMenuObj.optionsJointIds. Stick moves wrap it within 0 to
    /// OPTIONS.MAX - 1.
    /// </summary>
    private int selectionIndex;
    /// <summary>
    /// A latch for stick input. It is set on a move and cleared only when the stick is neither up
    /// nor down, so holding the stick moves the highlight by a single step.
    /// </summary>
    private bool switchSelection;

    private GameObj warning;
    /// <summary>
    /// The vertical gap between warning lines, before it is scaled by MidGame.TrebYScale.
    /// </summary>
    private static float warningAddY = 25.0f;
    private static int warningJointId = 328;
    private static int creditJointId = 398;
    private string[] warningStr = { "WARNING: Long term use", "could lead to screen", "burn-in on some TVs.", "Use with caution." };
    private static string creditsRalrador = "Photos: www.photo-credits.example";
    private static Vector3 creditsTint = new Vector3(1, 1, 0.5f);

    public ClockMonitor monitor = null;

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
    }

    /// <summary>
    /// CurrentState = INIT runs before the text array is built. This works only because the INIT
    /// branch does not call TurnOffAllText.
    /// </summary>
    public override void PostLoad()
    {
        base.PostLoad();
        CurrentState = STATES.INIT;
        textMenuObjs = new TextMenuObj[(int)TextMenuObj.OPTIONS.MAX];
        for (int i = 0; i < textMenuObjs.Length; i++)
        {
            textMenuObjs[i] = new TextMenuObj();
            textMenuObjs[i].TurnOff();
            textMenuObjs[i].myOption = (TextMenuObj.OPTIONS)i;
        }
        selector = SpawnObj("ClockClasses.GameObj", this, this, "menus\\selector", "", this.Pos, this.Angle, this.Scale, this.FacingDirX,
            this.FacingDirY, this.level, this.layer, GameObj.AddStyle.DONT_ADD);
        warning = SpawnObj("ClockClasses.GameObj", this, this, "menus\\screensaverwarning", "", this.Pos, this.Angle, this.Scale, this.FacingDirX,
            this.FacingDirY, this.level, this.layer, GameObj.AddStyle.DONT_ADD);
    }


    /// <summary>
    /// Places the selector at the joint listed for the highlighted option, so selectionIndex must
    /// be a valid index into TextMenuObj.optionsJointIds.
    /// </summary>
    private void DrawSelector(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        int jointId = TextMenuObj.optionsJointIds[selectionIndex];
        selector.Pos = GetJoint(jointId).DrawPos;
        float menuMult = (menuScale * (1.0f / camInfo.Zoom));
        this.Scale = new Vector2(menuMult, menuMult);
        selector.ForceAnimRefresh(this.updateThreadIndex);
        selector.Draw(graphics, ddraw, camInfo);
    }

    /// <summary>
    /// Draws the shadowed credit line at the screen position of this menu's joint creditJointId.
    /// The line is tinted with creditsTint and this object's alpha.
    /// </summary>
    public void DrawCredits(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        BitmapFont font = LowGame.fonts[(int)(MidGame.Treb14Index)];
        Vector2 fontPos = GetJoint(creditJointId).DrawPos;
        fontPos = TBox.PosToScreen(graphics, fontPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);
        Vector4 fontTint3D = new Vector4(creditsTint, alpha);
        Color fontTint = new Color(fontTint3D);
        font.DrawStringShadowed(creditsRalrador, fontPos, fontTint, 0.0f, 1.0f);
    }

    /// <summary>
    /// Draws the warning panel at the negated camera position. It then stacks warningStr from the
    /// panel's joint warningJointId, with Y growing by warningAddY * TrebYScale per line; with four
    /// lines and a scale of 1, the offsets are 0, 25, 50 and 75.
    /// </summary>
    private void DrawWarning(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        warning.Pos = -camInfo.Pos;

        warning.ForceAnimRefresh(updateThreadIndex);
        warning.Draw(graphics, ddraw, camInfo);

        Joint warningJoint = warning.GetJoint(warningJointId);
        BitmapFont font = LowGame.fonts[(int)(MidGame.Treb12Index)];
        Vector2 fontPos = warningJoint.DrawPos;
        fontPos = TBox.PosToScreen(graphics, fontPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);
        Vector4 fontTint3D = new Vector4(textTint, alpha);
        Color fontTint = new Color(fontTint3D);
        Quad.SetEffectPassOff(graphics);
        for (int i = 0; i < warningStr.Length; i++)
        {
            font.DrawStringShadowed(warningStr[i], fontPos, fontTint, 0.0f, 1.0f, Vector2.Zero);
            fontPos.Y += warningAddY*MidGame.TrebYScale;
        }
        Quad.PostDrawStringReset(graphics);

    }

    /// <summary>
    /// Draws nothing only when the state is INACTIVE and the off blend is over, so the off
    /// animation stays visible for blendTime after TurnOff. Text and credits wait until
    /// currentStateTime passes blendTime. The warning depends only on the highlighted option and
    /// its value, not on the blend.
    /// </summary>
    public void Draw(ClockObj clockObj, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        this.Pos = -camInfo.Pos;
        float menuMult = (menuScale * (1.0f / camInfo.Zoom));
        this.Scale = new Vector2(menuMult, menuMult);
        this.ForceAnimRefresh(this.updateThreadIndex);
        if (!(currentState == STATES.INACTIVE && currentStateTime > blendTime))
        {
            base.Draw(graphics, ddraw, camInfo);
            if (currentStateTime > blendTime)
            {
                Quad.SetEffectPassOff(graphics);
                for (int i = 0; i < textMenuObjs.Length; i++)
                {
                    textMenuObjs[i].DrawOptions(this, graphics, ddraw, camInfo, i == selectionIndex);
                }
                DrawCredits(graphics, ddraw, camInfo);
                Quad.PostDrawStringReset(graphics);
            }
            // After TurnOn and after each toggle, GetInfo mirrors Guide.IsScreenSaverEnabled. The
            // warning therefore appears while the screen saver is off and its line is highlighted.
            if (selectionIndex == (int)TextMenuObj.OPTIONS.SCREEN_SAVER && !textMenuObjs[selectionIndex].GetInfo())
            {
                DrawWarning(graphics, ddraw, camInfo);
            }
        }
    }

    /// <summary>
    /// Walks backward from selectionIndex, wrapping from 0 to OPTIONS.MAX - 1, until it lands on an
    /// active option or has stepped MAX_TESTS (5) times. For example, starting at 2 with options 2
    /// and 1 inactive and option 0 active, it stops at 0 after two steps. If it meets no active
    /// option within 5 steps, the index stays where the walk ended.
    /// </summary>
    private void TestSelectionUp()
    {
        bool allowed = false;
        int tests = 0;
        const int MAX_TESTS = 5;
        while (!allowed && tests < MAX_TESTS)
        {
            if (selectionIndex >= 0 && selectionIndex < textMenuObjs.Length &&
                textMenuObjs[selectionIndex].IsActive())
            {
                allowed = true;
            }
            if (!allowed)
            {
                selectionIndex--;
                if (selectionIndex < 0) selectionIndex = (int)(TextMenuObj.OPTIONS.MAX - 1);
                tests++;
            }
        }
    }

    /// <summary>
    /// The mirror of TestSelectionUp, stepping forward and wrapping from OPTIONS.MAX - 1 to 0.
    /// </summary>
    private void TestSelectionDown()
    {
        bool allowed = false;
        int tests = 0;
        const int MAX_TESTS = 5;
        while (!allowed && tests < MAX_TESTS)
        {
            if (selectionIndex >= 0 && selectionIndex < textMenuObjs.Length &&
                textMenuObjs[selectionIndex].IsActive())
            {
                allowed = true;
            }
            if (!allowed)
            {
                selectionIndex++;
                if (selectionIndex >= (int)TextMenuObj.OPTIONS.MAX) selectionIndex = 0;
                tests++;
            }
        }
    }

    /// <summary>
    /// Does nothing, not even play the sound, unless the monitor, its main menu and its current
    /// clock all exist. Otherwise it flips the highlighted option's stored value and pushes the new
    /// value to the matching setting. For DIGITAL_SECONDS, the clock is changed only when
    /// ShowSecondsAllowed is true.
    /// </summary>
    private void ToggleSelection()
    {
        if (monitor != null && monitor.mainMenu != null && monitor.CurrentClock != null)
        {
            PlaySound("menu_pick");
            textMenuObjs[selectionIndex].ToggleMyInfo();
            bool newInfo = textMenuObjs[selectionIndex].GetInfo();
            switch (selectionIndex)
            {
                case (int)TextMenuObj.OPTIONS.SOUND_TOGGLE:
                    MidGame.optionsSounds = newInfo;
                    MidGameAccess.SetBySoundToggle();
                    break;
                case (int)TextMenuObj.OPTIONS.SCREEN_SAVER:
                    Guide.IsScreenSaverEnabled = newInfo;
                    break;
                case (int)TextMenuObj.OPTIONS.TWENTY_FOUR_CLOCK:
                    monitor.CurrentClock.TwentyFourHourClock = newInfo;
                    break;
                case (int)TextMenuObj.OPTIONS.DIGITAL_SECONDS:
                    if (monitor.CurrentClock.ShowSecondsAllowed)
                    {
                        monitor.CurrentClock.ShowSeconds = newInfo;
                    }
                    break;
                case (int)TextMenuObj.OPTIONS.SHOW_MENU_CONTROLS:
                    ClockMonitor.showMenuControls = newInfo;
                    break;
            }
        }
    }

    /// <summary>
    /// currentStateTime advances in every state, which is how Draw knows when the off blend has
    /// ended. While the menu is ACTIVE, the option list is rebuilt, one stick move is taken per
    /// push, and A toggles the highlighted option. Input is read from the first active frame,
    /// before the on blend finishes.
    /// </summary>
    public override void Update(FrameTime frameTime, int newThreadIndex)
    {
        base.Update(frameTime, newThreadIndex);
        currentStateTime += frameTime.GetStep();
        if (IsActive())
        {
            // Clearing and relighting every frame makes the listed options follow the current
            // clock's type as soon as it changes.
            TurnOffAllText();
            TurnOnProperText();
            MidGame midGame = MidGameAccess;
            if (midGame.CheckPadLeftStickPushUp())
            {
                if (!switchSelection)
                {
                    PlaySound("menu_updown");
                    switchSelection = true;
                    // Steps first, then lets TestSelectionUp skip inactive entries. For example,
                    // from 0 the step wraps to OPTIONS.MAX - 1 before the search starts.
                    selectionIndex--;
                    if (selectionIndex < 0) selectionIndex = (int)(TextMenuObj.OPTIONS.MAX - 1);
                    TestSelectionUp();
                }
            }
            else if (midGame.CheckPadLeftStickPushDown())
            {
                if (!switchSelection)
                {
                    PlaySound("menu_updown");
                    switchSelection = true;
                    // The same as the up case in the other direction: from OPTIONS.MAX - 1 the
                    // step wraps to 0 before TestSelectionDown searches.
                    selectionIndex++;
                    if (selectionIndex >= (int)TextMenuObj.OPTIONS.MAX) selectionIndex = 0;
                    TestSelectionDown();
                }
            }
            else
            {
                // Releasing the stick re-arms the latch for the next move.
                switchSelection = false;
            }
            if (midGame.CheckPadAButtonPressed())
            {
                ToggleSelection();
            }
        }
        selector.Update(frameTime, newThreadIndex);
        warning.Update(frameTime, newThreadIndex);
    }

    /// <summary>
    /// Checks only the state, not how far the blend has run.
    /// </summary>
    public bool IsActive()
    {
        return (CurrentState == STATES.ACTIVE);
    }

    /// <summary>
    /// The highlight starts at index 0. The 24-hour and seconds values are loaded only when the
    /// monitor, its main menu and its clock exist, and seconds only when the clock allows them;
    /// otherwise those entries keep their previous values.
    /// </summary>
    public override void TurnOn()
    {
        selectionIndex = 0;
        CurrentState = STATES.ACTIVE;
        textMenuObjs[(int)(TextMenuObj.OPTIONS.SOUND_TOGGLE)].SetInfo(MidGame.optionsSounds);
        textMenuObjs[(int)(TextMenuObj.OPTIONS.SCREEN_SAVER)].SetInfo(Guide.IsScreenSaverEnabled);
        if (monitor != null && monitor.mainMenu != null && monitor.CurrentClock != null)
        {
            textMenuObjs[(int)(TextMenuObj.OPTIONS.TWENTY_FOUR_CLOCK)].SetInfo(monitor.CurrentClock.TwentyFourHourClock);

            if (monitor.CurrentClock.ShowSecondsAllowed)
            {
                textMenuObjs[(int)(TextMenuObj.OPTIONS.DIGITAL_SECONDS)].SetInfo(monitor.CurrentClock.ShowSeconds);
            }
        }
        textMenuObjs[(int)(TextMenuObj.OPTIONS.SHOW_MENU_CONTROLS)].SetInfo(ClockMonitor.showMenuControls);
    }

    public override void TurnOff()
    {
        CurrentState = STATES.INACTIVE;
    }

    public void TurnOffAllText()
    {
        for (int i = 0; i < textMenuObjs.Length; i++)
        {
            textMenuObjs[i].TurnOff();
        }
    }

    /// <summary>
    /// Picks the listed options from the current clock's startActionType. NORMAL lists sound,
    /// screen saver and menu controls, and DIGITAL adds 24-hour time and, when allowed, seconds.
    /// Any other type, or a missing monitor, main menu or clock, lists nothing, because Update has
    /// already turned every option off.
    /// </summary>
    private void TurnOnProperText()
    {
        if (monitor != null && monitor.mainMenu != null && monitor.CurrentClock != null)
        {
            // This is called on every active frame from Update, so the monitor is told the OPTIONS
            // type for as long as this menu is up.
            monitor.NewActionType(ClockObj.CLOCK_ACTION_TYPES.OPTIONS);
            ClockObj.CLOCK_ACTION_TYPES clockActionType = monitor.CurrentClock.startActionType;

            switch (clockActionType)
            {
                case ClockObj.CLOCK_ACTION_TYPES.NORMAL:
                    textMenuObjs[(int)TextMenuObj.OPTIONS.SOUND_TOGGLE].TurnOn();
                    textMenuObjs[(int)TextMenuObj.OPTIONS.SCREEN_SAVER].TurnOn();
                    textMenuObjs[(int)TextMenuObj.OPTIONS.SHOW_MENU_CONTROLS].TurnOn();
                    break;
                case ClockObj.CLOCK_ACTION_TYPES.DIGITAL:
                    textMenuObjs[(int)TextMenuObj.OPTIONS.SOUND_TOGGLE].TurnOn();
                    textMenuObjs[(int)TextMenuObj.OPTIONS.SCREEN_SAVER].TurnOn();
                    textMenuObjs[(int)TextMenuObj.OPTIONS.TWENTY_FOUR_CLOCK].TurnOn();
                    if (monitor.CurrentClock.ShowSecondsAllowed)
                    {
                        textMenuObjs[(int)TextMenuObj.OPTIONS.DIGITAL_SECONDS].TurnOn();
                    }
                    textMenuObjs[(int)TextMenuObj.OPTIONS.SHOW_MENU_CONTROLS].TurnOn();
                    break;
            }
        }
    }

    enum ANIMS { OFF, ON }
}
