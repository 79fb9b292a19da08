/*
 * Base clock object. Each Update saves the previous time in lastTime, reads DateTime.Now into
 * currTime and advances a state timer. StartFocus and EndFocus move the clock between INACTIVE,
 * STARTING and ACTIVE, and Update promotes STARTING to ACTIVE once the timer passes startingTime.
 * The CurrentState setter also turns the name menu of a ClockMonitor found under this object
 * during PostLoad on for STARTING and off for ACTIVE. Load hands out focus indices from a static
 * counter in load order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Low;


[LevEditClass]
public class ClockObj : GameObj
{
    protected bool isProperIndex = true;
    protected string clockName = "Clock";
    public ClockObj.CLOCK_ACTION_TYPES startActionType;

    protected bool handlesSeconds = true;
    protected int bodyJointId = 4;

    protected float currentStateTime;
    protected ClockObj.STATES currentState;

    protected ClockObj.STATES CurrentState
    {
        get
        {
            return currentState;
        }
        set
        {
            // The timer resets on every assignment, even to the same state, so the STARTING
            // countdown always begins from zero.
            currentStateTime = 0.0f;
            currentState = value;

            switch (currentState)
            {
                case STATES.STARTING: 
                    {
                        if (monitor != null)
                        {
                            monitor.nameMenu.TurnOn();
                        }
                    } 
                    break;
                case STATES.ACTIVE:
                    {
                        if (monitor != null)
                        {
                            monitor.nameMenu.TurnOff();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The base clock reports a 12-hour clock with seconds shown but not allowed; the setters
    /// discard the value, and subclasses may override either side.
    /// </summary>
    public virtual bool TwentyFourHourClock
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    public virtual bool ShowSeconds
    {
        get
        {
            return true;
        }
        set
        {
        }
    }

    public virtual bool ShowSecondsAllowed
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    /// <summary>
    /// Compared with currentStateTime, which adds frameTime.GetStep() each Update; STARTING lasts
    /// until that sum exceeds 4000 in the step's units.
    /// </summary>
    protected static float startingTime = 4000.0f;
    bool startFocusHere;

    [LevEditBool]
    public bool StartFocusHere
    {
        get { return startFocusHere; }
        set { startFocusHere = value; }
    }

    private bool fullVersionOnly;

    [LevEditBool]
    public bool FullVersionOnly
    {
        get { return fullVersionOnly; }
        set { fullVersionOnly = value; }
    }

    public bool IsProperIndex
    {
        get
        {
            return isProperIndex;
        }
    }

    protected int focusIndex = 0;

    public int FocusIndex
    {
        get { return focusIndex; }
        set { focusIndex = value; }
    }

    [LevEditString]
    public string ClockName
    {
        get
        {
            return clockName;
        }
        set
        {
            clockName = value;
        }
    }

    public bool HandlesSeconds
    {
        get
        {
            return handlesSeconds;
        }
    }

    protected System.DateTime lastTime;
    protected System.DateTime currTime;

    /// <summary>
    /// Shared counter across all loaded clocks, so proper-index clocks get focus indices 0, 1, 2 in
    /// load order; ClockMain.StartTestLevel resets it before each load of the level.
    /// </summary>
    public static int focusIndexLoadedStatic = 0;

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\clocktest";
        updateDist = 2000.0f;
    }
    
    protected ClockMonitor monitor;

    public override void PostLoad()
    {
        base.PostLoad();

        GatherCollExtents(loadingThreadIndex);

        GameObj obj = null;
        // Takes the first ClockMonitor found in this object's hierarchy. monitor stays null if
        // there is none, and each use of it here checks for null.
        GameObj.RecursiveFindFirstType(typeof(ClockMonitor), this, ref obj);
        monitor = (ClockMonitor)obj;

        // Shrink happens once at load: with lowResShrinkScale 0.03 a body scale of 1.0 becomes
        // 0.97, and the clock moves down lowResDownY. A clock with no monitor is not shrunk.
        if (allowLowResShrink && monitor != null && monitor.ShrinkLowestResolution())
        {
            Joint bodyJoint = GetJoint(bodyJointId);
            bodyJoint.Scale = bodyJoint.Scale - bodyJoint.Scale * lowResShrinkScale;
            Pos = new Vector2(pos.X, pos.Y - lowResDownY);
        }
    }

    public virtual void UpdateCurrTime()
    {
        currTime = DateTime.Now;
    }

    public override void Update(FrameTime frameTime, int newThreadIndex)
    {
        // Saved before UpdateCurrTime so that PostUpdate in subclasses can compare lastTime with
        // currTime and spot a change within this frame, such as a new second.
        lastTime = currTime;
        
        base.Update(frameTime, newThreadIndex);

        UpdateCurrTime();

        currentStateTime += frameTime.GetStep();

        switch (currentState)
        {
            case STATES.STARTING:
                {
                    // Goes through the property setter so the timer resets and the monitor's name
                    // menu is turned off.
                    if (currentStateTime > startingTime)
                        CurrentState = STATES.ACTIVE;
                } break;
        }
    }

    public override void Load(ByteArray sr, float version, ContentManager contentMan)
    {
        base.Load(sr, version, contentMan);

        // Only proper-index clocks take a slot from the shared counter; other clocks keep whatever
        // focusIndex they already had.
        if (isProperIndex)
        {
            focusIndex = focusIndexLoadedStatic;
            focusIndexLoadedStatic++;
        }
    }

    public virtual void EndFocus()
    {
        CurrentState = STATES.INACTIVE;
    }

    public virtual void StartFocus()
    {
        CurrentState = STATES.STARTING;
    }

    public override void Draw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        base.Draw(graphics, ddraw, camInfo);
    }

    public enum CLOCK_ACTION_TYPES
    {
        NORMAL = 0,
        DIGITAL,
        SET_ALARM,
        TIMER,
        OPTIONS
    }

    /// <summary>
    /// Static, so every clock shares them; PostLoad applies them only once per clock, at load.
    /// </summary>
    public static float lowResShrinkScale = .03f;
    public static float lowResDownY = 50.0f;
    protected bool allowLowResShrink = true;

    protected enum STATES
    {
        INACTIVE = 0,
        STARTING,
        ACTIVE
    }
}
