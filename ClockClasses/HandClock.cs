/*
 * Positions the analog hour, minute and second hands and their shadow joints from currTime after
 * each ClockObj update. It also plays a tick when the second changes, if the clock is not INACTIVE
 * and handles seconds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Low;

[LevEditClass]
public class HandClock : ClockObj
{
    protected int hourHandJointId = 7;
    protected int minuteHandJointId = 8;
    protected int secondHandJointId = 9;

    protected int hourShadowJointId = 29;
    protected int minuteShadowJointId = 30;
    protected int secondShadowJointId = 31;

    protected float clockTiltAngle = 0.0f;

    protected void SetHand(float timeAngle, int jointId)
    {
        Joint hand = GetJoint(jointId);
        // Turns a fraction of a full turn into a negative angle offset by clockTiltAngle; for
        // example, 0.25 gives -π/2 plus the tilt.
        hand.Angle =  -timeAngle * MathHelper.TwoPi + clockTiltAngle;
    }

    public override void PostUpdate(FrameTime frameTime)
    {
        base.PostUpdate(frameTime);

        if (currTime.Second != lastTime.Second && currentState != STATES.INACTIVE && HandlesSeconds)
            PlaySound("clockticksingle");

        float s = (float)currTime.Second / 60.0f;

        SetHand(s, secondHandJointId);
        SetHand(s, secondShadowJointId);

        // Adds the second fraction so the minute hand moves between whole minutes: at 10:15:30,
        // (15 + 0.5) / 60 ≈ 0.258.
        float m = ((float)currTime.Minute + s) / 60.0f;

        SetHand(m, minuteHandJointId);
        SetHand(m, minuteShadowJointId);

        float ht = (float)currTime.Hour;
        if (currTime.Hour > 12)
            ht = ht - 12.0f;

        ht = (ht + m) / 12.0f;

        SetHand(ht, hourHandJointId);
        SetHand(ht, hourShadowJointId);

    }

	
	
}
