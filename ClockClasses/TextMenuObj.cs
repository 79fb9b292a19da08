/*
 * Draws the text for one menu entry at a joint of a GameObj that is passed in at draw time. Draw
 * renders names[myIndex] at joint JointIds[myIndex]. DrawOptions renders optionNames[myOption] at
 * its optionsJointIds joint, followed by its OFF/ON value, in half grey unless it is the
 * selection. Both do nothing while INACTIVE, and TurnOn and TurnOff only switch between ACTIVE and
 * INACTIVE. myInfo holds the option's on/off value, set, toggled and read through SetInfo,
 * ToggleMyInfo and GetInfo.
 */
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Low;

public class TextMenuObj
{
    public INFO myInfo = INFO.OFF;
    public OPTIONS myOption = OPTIONS.SOUND_TOGGLE;
    public INDEX myIndex = INDEX.SWITCH_CLOCKS;

    private STATES currentState;
    private Vector2 pos = Vector2.Zero;
    private float alpha = 1.0f;

    /// <summary>
    /// Indexed by INDEX, with 14 entries for SWITCH_CLOCKS through EXIT_OPTIONS. Some labels share
    /// a joint: UP_DOWN and SET_HOUR both use 7, and OPTIONS and EXIT_OPTIONS both use 10.
    /// </summary>
    static public int[] JointIds = { 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 7, 8, 12, 10 };
    /// <summary>
    /// Indexed by OPTIONS, with five entries, so myOption must stay below MAX.
    /// </summary>
    static public int[] optionsJointIds = { 350, 351, 366, 368, 387 };

    /// <summary>
    /// Must stay in INDEX order, because Draw looks labels up with the same myIndex used for
    /// JointIds.
    /// </summary>
    public string[] names = {"Switch Clocks", "Up/Down", "Left/Right", "Exit to Dashboard", "Options", 
                             "Set Alarm Time",  "Toggle Alarm", "Purchase",  "Wind Forward", "Wind Backward",
                             "Set Hour", "Set Minute", "Toggle Selection", "Exit Options"};

    /// <summary>
    /// Parallel to optionsJointIds and the OPTIONS enum, one label per option.
    /// </summary>
    public string[] optionNames = { "Sound", "Screen Saver Mode (Darkens TV)", "24 Hour Clock" , "Show Seconds", "Show Menu Controls" };
    public string[] infoNames = { "OFF", "ON" };

    public static float infoX = 300.0f;
    static Vector3 textTint = Vector3.One;
    static Vector3 unselectedTextTint = new Vector3(.5f, .5f, .5f);
    static Vector3 selectedTextTint = Vector3.One;
    static float scale = 1.0f;

    public STATES CurrentState
    {
        get
        {
            return currentState;
        }
        set
        {
            currentState = value;
        }
    }

    public bool IsActive()
    {
        return currentState == STATES.ACTIVE;
    }

    public void SetInfo(bool val)
    {
        if (val)
            myInfo = INFO.ON;
        else
            myInfo = INFO.OFF;
    }

    public void ToggleMyInfo()
    {
        if (myInfo == INFO.OFF)
            myInfo = INFO.ON;
        else
            myInfo = INFO.OFF;
    }

    public bool GetInfo()
    {
        if (myInfo == INFO.ON)
            return true;
        else
            return false;
    }

    public void TurnOn()
    {
        CurrentState = STATES.ACTIVE;
    }

    public void TurnOff()
    {
        CurrentState = STATES.INACTIVE;
    }

    public void Draw(GameObj baseObj, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        if (currentState != STATES.INACTIVE)
        {
            BitmapFont font = LowGame.fonts[(int)MidGame.Treb14Index];

            Vector2 jointPos = baseObj.GetJoint(JointIds[(int)myIndex]).DrawPos;
            // The joint's world position is mapped to the screen using the camera position and the
            // product of the font and height resolution multipliers.
            Vector2 screenPos = TBox.PosToScreen(graphics, jointPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);
            Color textColor = new Color(new Vector4(textTint, alpha));
            font.DrawStringShadowed(names[(int)myIndex], screenPos, textColor, 0.0f, scale, Vector2.Zero);
        }
    }

    public void DrawOptions(GameObj baseObj, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo, bool isSelection)
    {
        if (currentState != STATES.INACTIVE)
        {
            BitmapFont font = LowGame.fonts[(int)MidGame.Treb14Index];

            Vector2 jointPos = baseObj.GetJoint(optionsJointIds[(int)myOption]).DrawPos;
            Vector2 screenPos = TBox.PosToScreen(graphics, jointPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);

            Vector4 tint;
            if (isSelection)
                tint = new Vector4(selectedTextTint, alpha);
            else
                tint = new Vector4(unselectedTextTint, alpha);

            Color textColor = new Color(tint);

            font.DrawStringShadowed(optionNames[(int)myOption], screenPos, textColor, 0.0f, scale);
            // The same position is computed again, then X is replaced so that values line up in
            // one column at three quarters of the viewport width, for example 960 on a 1280-wide
            // viewport.
            screenPos = TBox.PosToScreen(graphics, jointPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);
            screenPos.X = 0.75f * graphics.GraphicsDevice.Viewport.Width;
            // INFO.OFF is 0 and ON is 1, so myInfo indexes infoNames directly.
            font.DrawStringShadowed(infoNames[(int)myInfo], screenPos, textColor, 0.0f, scale);

        }
    }

    public enum INDEX
    {
        SWITCH_CLOCKS = 0,
        UP_DOWN,
        LEFT_RIGHT,
        EXIT_GAME,
        OPTIONS,
        SET_ALARM_TIME,
        TOGGLE_ALARM,
        BUY_GAME,
        WIND_FORWARD,
        WIND_BACK,
        SET_HOUR,
        SET_MINUTE,
        CHANGE_OPTIONS,
        EXIT_OPTIONS,
        INDEX_MAX
    }

    public enum OPTIONS
    {
        SOUND_TOGGLE,
        SCREEN_SAVER,
        TWENTY_FOUR_CLOCK,
        DIGITAL_SECONDS,
        SHOW_MENU_CONTROLS,
        MAX
    }

    public enum STATES
    {
        INACTIVE,
        ACTIVE,
        START,
        END
    }

    public enum INFO
    {
        OFF,
        ON
    }
}
