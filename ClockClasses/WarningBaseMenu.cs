/*
 * Shows timed warning text. Subclasses set warningStr, and Draw lists those lines under a joint
 * while the state is not INACTIVE. TurnOn activates the menu with an optional timeout that Update
 * enforces by calling TurnOff, and every state change restarts the timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class WarningBaseMenu : MenuBase
{
    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);

        drawNodeName = "menus\\midwarning";
    }

    public override void PostLoad()
    {
        base.PostLoad();

        // set state after joints have been initialized so joints are awake and can be enabled
        CurrentState = STATES.INACTIVE;
    }

    /// <summary>
    /// The first line is placed at the screen position of joint warningJointId, each later line
    /// sits warningAddY times TrebYScale lower, and the text alpha follows the menu alpha.
    /// </summary>
    private void DrawWarning(Microsoft.Xna.Framework.GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        Joint joint = GetJoint(warningJointId);

        BitmapFont bFont = LowGame.fonts[(int)MidGame.Treb14Index];
        string text;

        Vector2 drawPos = ((AnimNode)joint).DrawPos;
        Vector2 screenPos = TBox.PosToScreen(graphics, drawPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);

        Vector4 tint = new Vector4(WarningBaseMenu.textTint, this.alpha);
        Color color = new Color(tint);

        // Effect passes are turned off before the string draw and reset after it, so the two calls
        // must stay paired around the text.
        Quad.SetEffectPassOff(graphics);

        for (int i = 0; i < warningStr.Length; i++)
        {
            text = warningStr[i];
            bFont.DrawStringShadowed(text, screenPos, color, 0.0f, 1.0f, Vector2.Zero);
            screenPos.Y += this.warningAddY * MidGame.TrebYScale;
        }
        Quad.PostDrawStringReset(graphics);
    }

    public override void Draw(Microsoft.Xna.Framework.GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        // this is rediculously epensive temporary code
        // fonts don't scale in drawnodes
        this.Pos = -camInfo.Pos;
        // Scale is the inverse of zoom, so at zoom 2 the menu draws at 0.5 scale.
        float scale = WarningBaseMenu.menuScale * 1 / camInfo.Zoom;
        this.Scale = new Vector2(scale, scale);

        // The animation is refreshed on every draw, even while the menu is inactive.
        ForceAnimRefresh(updateThreadIndex);

        if (currentState != STATES.INACTIVE)
        {
            base.Draw(graphics, ddraw, camInfo);
            DrawWarning(graphics, ddraw, camInfo);
        }
    }

    public override void Update(FrameTime frameTime, int newThreadIndex)
    {
        base.Update(frameTime, newThreadIndex);

        // Time counts from the last state change because the CurrentState setter resets it to 0.
        currentStateTime = currentStateTime + frameTime.GetStep();

        // An activeTime of 0 means no timeout; with TurnOn(3), the menu turns off once the summed
        // steps exceed 3.
        if (IsActive() && activeTime > 0.0f && currentStateTime > activeTime)
        {
            TurnOff();
        }
    }

    public bool IsActive()
    {
        return (CurrentState == STATES.ACTIVE);
    }

    public void TurnOn(float newActiveTime)
    {
        CurrentState = STATES.ACTIVE;
        activeTime = newActiveTime;
    }

    public override void TurnOff()
    {
        CurrentState = STATES.INACTIVE;
    }

    protected float currentStateTime;
    protected string[] warningStr;
    protected float activeTime = 0.0f;
    protected float warningAddY = 25.0f;

    /// <summary>
    /// Joint whose draw position anchors the first text line.
    /// </summary>
    protected int warningJointId = 328;

    protected enum STATES
    {
        INIT,       // 0
        INACTIVE,   // 1
        ACTIVE,     // 2
    }
    protected STATES currentState = STATES.INACTIVE;
    protected STATES CurrentState
    {
        get
        {
            return currentState;
        }
        set
        {
            // Every assignment restarts the state timer, even when the new state equals the old
            // one.
            currentStateTime = 0;
            currentState = value;

            switch (currentState)
            {
                case STATES.INIT:
                    break;
                case STATES.INACTIVE:
                    break;
                case STATES.ACTIVE:
                    break;
            }
        }
    }

    private static Vector3 textTint = Vector3.One;
    protected static float blendTime = 400;

    private static float menuScale = 1;

    public ClockMonitor monitor;
}
