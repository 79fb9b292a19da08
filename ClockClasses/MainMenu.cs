/*
 * The main menu overlay. Its state setter drives an on/off animation and chooses which text and
 * arrow items are lit for the current clock action type. Text is drawn, and arrows come on, only
 * after a full blendTime has passed. The items are plain objects built in PostLoad and indexed by
 * enums, and each setup method clears them all before lighting its own set. The file also holds
 * InternationalClock and BigDigital. InternationalClock spawns SubInternationalClock children
 * outside the level, pins them to its own joints every frame, and forwards update, post-update,
 * draw and focus calls to them. BigDigital is a digital clock with its own draw node.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

public class MainMenu : MenuBase
{
    /// <summary>
    /// INIT is set once, from PostLoad, and snaps to the off pose with zero blend. INACTIVE and
    /// ACTIVE both blend over blendTime.
    /// </summary>
    protected enum STATES { INIT, INACTIVE, ACTIVE, };
    protected STATES currentState = STATES.INACTIVE;
    /// <summary>
    /// This value is kept across activations. The ACTIVE branch of CurrentState reapplies it, so
    /// the menu comes back with the item set last chosen.
    /// </summary>
    protected ClockObj.CLOCK_ACTION_TYPES clockActionType = ClockObj.CLOCK_ACTION_TYPES.NORMAL;
    /// <summary>
    /// Every assignment, even to the current state, restarts currentStateTime and replays the
    /// animation; this is why TurnOn and TurnOff check the state first. In the ACTIVE branch the
    /// action-type setup lights its arrows and the following TurnOffAllArrows clears them again.
    /// The arrows therefore stay dark until Update reapplies the setup once the blend has ended.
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
                    ClockActionType = clockActionType;
                    TurnOffAllArrows();
                    break;
                case STATES.INACTIVE:
                    PlayAnim((int)ANIMS.OFF, blendTime, playSpeed);
                    TurnOffAllText();
                    TurnOffAllArrows();
                    break;
                case STATES.INIT:
                    PlayAnim((int)ANIMS.OFF, 0.0f, playSpeed);
                    TurnOffAllText();
                    TurnOffAllArrows();
                    break;
            }
        }
    }
    /// <summary>
    /// The time since the last state change, in the units of frameTime.GetStep(). It is compared
    /// with blendTime to tell when a blend has finished.
    /// </summary>
    protected float currentStateTime;

    /// <summary>
    /// Setting this rebuilds the lit items for the new type, and every branch except TIMER first
    /// clears all text and arrows. TIMER calls nothing, so whatever was lit stays lit.
    /// </summary>
    public ClockObj.CLOCK_ACTION_TYPES ClockActionType
    {
        get { return clockActionType; }
        set
        {
            clockActionType = value;
            switch (clockActionType)
            {
                case ClockObj.CLOCK_ACTION_TYPES.NORMAL:
                    NormalClockSetup();
                    break;
                case ClockObj.CLOCK_ACTION_TYPES.DIGITAL:
                    DigitalClockSetup();
                    break;
                case ClockObj.CLOCK_ACTION_TYPES.SET_ALARM:
                    DigitalClockSetAlarmTime();
                    break;
                case ClockObj.CLOCK_ACTION_TYPES.OPTIONS:
                    OptionsSetup();
                    break;
                case ClockObj.CLOCK_ACTION_TYPES.TIMER:
                    break;
            }
        }
    }

    private TextMenuObj[] textMenuObjs;
    private ArrowMenuObj[] arrowMenuObjs;
    /// <summary>
    /// The blend length passed to PlayAnim for the on and off animations. It is also the wait
    /// before text is drawn, in the same units as currentStateTime.
    /// </summary>
    private static float blendTime = 400.0f;
    private static float playSpeed = 1.0f;
    private static float menuScale = 0.6f;

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
    }

    /// <summary>
    /// Returns true only once the on animation has had a full blendTime. For example, ACTIVE at 410
    /// against 400 gives true, while exactly 400 still gives false.
    /// </summary>
    public bool IsFullyActive()
    {
        return (currentState == STATES.ACTIVE && currentStateTime > blendTime);
    }

    /// <summary>
    /// Both item arrays must exist before CurrentState is set, because the INIT branch calls
    /// TurnOffAllText and TurnOffAllArrows over them. Each item's myIndex is its array position
    /// cast to the enum.
    /// </summary>
    public override void PostLoad()
    {
        textMenuObjs = new TextMenuObj[(int)TextMenuObj.INDEX.INDEX_MAX];
        for (int i = 0; i < textMenuObjs.Length; i++)
        {
            textMenuObjs[i] = new TextMenuObj();
            textMenuObjs[i].TurnOff();
            textMenuObjs[i].myIndex = (TextMenuObj.INDEX)i;
        }
        arrowMenuObjs = new ArrowMenuObj[(int)ArrowMenuObj.INDEX.INDEX_MAX];
        for (int i = 0; i < arrowMenuObjs.Length; i++)
        {
            arrowMenuObjs[i] = new ArrowMenuObj();
            arrowMenuObjs[i].TurnOff(this);
            arrowMenuObjs[i].myIndex = (ArrowMenuObj.INDEX)i;
        }
        base.PostLoad();
        CurrentState = STATES.INIT;
    }

    /// <summary>
    /// Drops both item arrays. After this, the setup methods and the TurnOffAll methods would
    /// dereference null, so they only work between PostLoad and LevelDestroy.
    /// </summary>
    public override void LevelDestroy()
    {
        base.LevelDestroy();
        if (textMenuObjs != null)
        {
            for (int i = 0; i < textMenuObjs.Length; i++)
            {
                textMenuObjs[i] = null;
            }
            textMenuObjs = null;
        }
        if (arrowMenuObjs != null)
        {
            for (int i = 0; i < arrowMenuObjs.Length; i++)
            {
                arrowMenuObjs[i] = null;
            }
            arrowMenuObjs = null;
        }
    }

    /// <summary>
    /// Lights the exit, switch-clocks and options text, each with its arrow. It also lights the buy
    /// item while Guide.IsTrialMode is true. Clearing everything first stops items from a previous
    /// type from lingering.
    /// </summary>
    public void NormalClockSetup()
    {
        TurnOffAllText();
        textMenuObjs[(int)TextMenuObj.INDEX.EXIT_GAME].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.SWITCH_CLOCKS].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.OPTIONS].TurnOn();
        TurnOffAllArrows();
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.SWITCH_CLOCKS].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.OPTIONS].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.EXIT_GAME].TurnOn(this);
        if (Guide.IsTrialMode)
        {
            textMenuObjs[(int)TextMenuObj.INDEX.BUY_GAME].TurnOn();
            arrowMenuObjs[(int)ArrowMenuObj.INDEX.BUY_GAME].TurnOn(this);
        }
    }

    /// <summary>
    /// Lights the same set as NormalClockSetup, plus the alarm-time and alarm-toggle text and
    /// arrows.
    /// </summary>
    public void DigitalClockSetup()
    {
        TurnOffAllText();
        textMenuObjs[(int)TextMenuObj.INDEX.EXIT_GAME].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.SWITCH_CLOCKS].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.OPTIONS].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.SET_ALARM_TIME].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.TOGGLE_ALARM].TurnOn();
        TurnOffAllArrows();
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.SWITCH_CLOCKS].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.OPTIONS].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.EXIT_GAME].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.SET_ALARM_TIME].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.TOGGLE_ALARM].TurnOn(this);
        if (Guide.IsTrialMode)
        {
            textMenuObjs[(int)TextMenuObj.INDEX.BUY_GAME].TurnOn();
            arrowMenuObjs[(int)ArrowMenuObj.INDEX.BUY_GAME].TurnOn(this);
        }
    }

    /// <summary>
    /// Shows only the hour and minute text. It lights the arrows in the SWITCH_CLOCKS and
    /// SET_MINUTE slots, which are shared with other setups.
    /// </summary>
    public void DigitalClockSetAlarmTime()
    {
        TurnOffAllText();
        textMenuObjs[(int)TextMenuObj.INDEX.SET_HOUR].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.SET_MINUTE].TurnOn();
        TurnOffAllArrows();
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.SWITCH_CLOCKS].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.SET_MINUTE].TurnOn(this);
    }

    /// <summary>
    /// Lights the options text, with arrows in the SWITCH_CLOCKS, TOGGLE_ALARM and OPTIONS slots.
    /// Unlike the clock setups, it never lights the trial-mode buy item.
    /// </summary>
    public void OptionsSetup()
    {
        TurnOffAllText();
        textMenuObjs[(int)TextMenuObj.INDEX.EXIT_OPTIONS].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.UP_DOWN].TurnOn();
        textMenuObjs[(int)TextMenuObj.INDEX.CHANGE_OPTIONS].TurnOn();
        TurnOffAllArrows();
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.SWITCH_CLOCKS].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.TOGGLE_ALARM].TurnOn(this);
        arrowMenuObjs[(int)ArrowMenuObj.INDEX.OPTIONS].TurnOn(this);
    }
    public void TurnOffAllText()
    {
        for (int i = 0; i < textMenuObjs.Length; i++)
        {
            textMenuObjs[i].TurnOff();
        }
    }
    public void TurnOffAllArrows()
    {
        for (int i = 0; i < arrowMenuObjs.Length; i++)
        {
            arrowMenuObjs[i].TurnOff(this);
        }
    }

    /// <summary>
    /// Runs the action-type setup exactly once per activation, on the frame where currentStateTime
    /// crosses blendTime. With blendTime 400, a step from 390 to 410 passes the test, and the next
    /// frame starts at 410 and does not. That reapplication is what lights the arrows the
    /// CurrentState setter cleared.
    /// </summary>
    public override void Update(FrameTime frameTime, int newThreadIndex)
    {
        base.Update(frameTime, newThreadIndex);

        float oldCurrentStateTime = currentStateTime;

        currentStateTime += frameTime.GetStep();

        if (currentState == STATES.ACTIVE && oldCurrentStateTime <= blendTime && currentStateTime > blendTime)
        {
            ClockActionType = clockActionType;
        }
    }

    /// <summary>
    /// Places the menu at the negated camera position and draws the animated body every frame. The
    /// text items are drawn only once the menu is fully active, bracketed by the same Quad calls
    /// used around string drawing elsewhere in these menus.
    /// </summary>
    public override void Draw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        this.Pos = -camInfo.Pos;
        float menuMult = (menuScale * (1.0f / camInfo.Zoom));
        this.ForceAnimRefresh(this.updateThreadIndex);
        base.Draw(graphics, ddraw, camInfo);
        Quad.SetEffectPassOff(graphics);
        if (currentState == STATES.ACTIVE && currentStateTime > blendTime)
        {
            for (int i = 0; i < textMenuObjs.Length; i++)
            {
                textMenuObjs[i].Draw(this, graphics, ddraw, camInfo);
            }
        }
        Quad.PostDrawStringReset(graphics);
    }

    /// <summary>
    /// The guard keeps a repeated call while already active from restarting the blend and the
    /// delayed setup in Update.
    /// </summary>
    public override void TurnOn()
    {
        if (currentState != STATES.ACTIVE)
        {
            CurrentState = STATES.ACTIVE;
        }
    }

    /// <summary>
    /// The same guard as in TurnOn: a second call would reset currentStateTime and replay the off
    /// blend.
    /// </summary>
    public override void TurnOff()
    {
        if (currentState != STATES.INACTIVE)
        {
            CurrentState = STATES.INACTIVE;
        }

    }

    enum ANIMS { OFF, ON }
}

/// <summary>
/// A clock carrying one sub-clock per entry in clockJointIds. Each sub-clock is a
/// SubInternationalClock whose zoneIndex equals its slot, so slot i reads entry i of that class's
/// city and zone-id arrays.
/// </summary>
[LevEditClass]
public class InternationalClock : ClockObj
{
    /// <summary>
    /// One joint per sub-clock. The array's length sets how many sub-clocks PostLoad spawns, and
    /// Draw reads positions from these joints by the same index.
    /// </summary>
    int[] clockJointIds = new int[] { 144, 145, 146, 147 };
    public SubInternationalClock[] clocks;

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\intclock";
    }

    public override void PostLoad()
    {
        base.PostLoad();
        clocks = new SubInternationalClock[clockJointIds.Length];
        for (int i = 0; i < clocks.Length; i++)
        {
            // Spawned with DONT_ADD, so the sub-clocks are not put in the level. This object
            // therefore forwards Update, PostUpdate, Draw, StartFocus and EndFocus to each one
            // itself.
            clocks[i] = (SubInternationalClock)SpawnObj("SubInternationalClock", this, this, this.Pos, this.Angle, this.Scale, this.FacingDirX, this.FacingDirY, this.level, this.layer, GameObj.AddStyle.DONT_ADD);
            clocks[i].zoneIndex = i;
        }
    }

    public override void Draw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        base.Draw(graphics, ddraw, camInfo);
        for (int i = 0; i < clocks.Length; i++)
        {
            // Positions are read from the joints on each draw, so the sub-clocks follow this
            // clock's animated skeleton. They are drawn after the parent.
            clocks[i].Pos = GetJoint(clockJointIds[i]).DrawPos;
            clocks[i].ForceAnimRefresh(this.updateThreadIndex);
            clocks[i].Draw(graphics, ddraw, camInfo);
        }
    }

    public override void Update(FrameTime frameTime, int newThreadIndex)
    {
        base.Update(frameTime, newThreadIndex);
        for (int i = 0; i < clocks.Length; i++)
        {
            clocks[i].Update(frameTime, newThreadIndex);
        }
    }

    public override void PostUpdate(FrameTime frameTime)
    {
        base.PostUpdate(frameTime);
        for (int i = 0; i < clocks.Length; i++)
        {
            clocks[i].PostUpdate(frameTime);
        }
    }

    public override void EndFocus()
    {
        base.EndFocus();
        // The monitor, later in the layer, post-loads first and may focus this clock before its
        // sub-clocks are spawned.
        for (int i = 0; clocks != null && i < clocks.Length; i++)
        {
            clocks[i].EndFocus();
        }
    }

    public override void StartFocus()
    {
        base.StartFocus();
        for (int i = 0; clocks != null && i < clocks.Length; i++)
        {
            clocks[i].StartFocus();
        }
    }
}

/// <summary>
/// A digital clock whose only change is its draw node. Its PostLoad just defers to the base.
/// </summary>
[LevEditClass]
public class BigDigital : DigitalClock
{
    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\digitalClock";
    }

    public override void PostLoad()
    {
        base.PostLoad();
    }
}
