/*
 * Shows or hides one arrow joint on a menu GameObj that is passed in on each call. myIndex picks
 * the joint id from JointIds. TurnOn marks the arrow ACTIVE and sets that joint's alpha to 0.
 * TurnOff marks it INACTIVE and sets the alpha to -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Low;

public class ArrowMenuObj
{
    /// <summary>
    /// Indexed by INDEX, with seven ids for SWITCH_CLOCKS through SET_MINUTE, so myIndex must stay
    /// below INDEX_MAX.
    /// </summary>
    static public int[] JointIds = { 182, 183, 184, 185, 186, 187, 371};
    public INDEX myIndex = INDEX.SWITCH_CLOCKS;

    private STATES currentState;
    private Vector2 pos = Vector2.Zero;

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

    public void TurnOn(GameObj baseObj)
    {
        CurrentState = STATES.ACTIVE;
        Joint arrow = baseObj.GetJoint(JointIds[(int)myIndex]);
        arrow.Alpha = 0.0f;
    }

    public void TurnOff(GameObj baseObj)
    {
        CurrentState = STATES.INACTIVE;
        Joint arrow = baseObj.GetJoint(JointIds[(int)myIndex]);
        arrow.Alpha = -1.0f;
    }

    public enum INDEX
    {
        SWITCH_CLOCKS = 0,
        EXIT_GAME,
        OPTIONS,
        SET_ALARM_TIME,
        TOGGLE_ALARM,
        BUY_GAME,
        SET_MINUTE,
        INDEX_MAX
    }

    public enum STATES
    {
        INACTIVE,
        ACTIVE,
        START,
        END
    }
}
