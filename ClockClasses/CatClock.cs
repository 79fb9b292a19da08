/*
 * Drives a second set of hands on the "clocks\\catseyes" scene, joints 431 to 437. After
 * HandClock.PostUpdate has placed the base hands, it recomputes the same second, minute and hour
 * fractions from currTime and applies them through SetHand. Low-resolution shrinking is turned off
 * for this clock.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Low;

[LevEditClass]
public class CatClock : HandClock
{
    protected int hourHandJointIdLeft = 431;
    protected int minuteHandJointIdLeft = 432;
    protected int secondHandJointIdLeft = 433;

    protected int hourShadowJointIdLeft = 435;
    protected int minuteShadowJointIdLeft = 436;
    protected int secondShadowJointIdLeft = 437;


    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\catseyes";
        allowLowResShrink = false;
    }

    public override void PostUpdate(FrameTime frameTime)
    {
        base.PostUpdate(frameTime);

        float s = (float)currTime.Second / 60.0f;

        SetHand(s, secondHandJointIdLeft);
        SetHand(s, secondShadowJointIdLeft);

        float m = ((float)currTime.Minute + s) / 60.0f;

        SetHand(m, minuteHandJointIdLeft);
        SetHand(m, minuteShadowJointIdLeft);

        float ht = (float)currTime.Hour;
        // Hours 13 to 23 fold to 1 to 11, while hour 0 stays 0; at 15:30:00, ht becomes (3 + 0.5)
        // / 12 ≈ 0.29.
        if (currTime.Hour > 12)
            ht = ht - 12.0f;

        ht = (ht + m) / 12.0f;

        SetHand(ht, hourHandJointIdLeft);
        SetHand(ht, hourShadowJointIdLeft);

    }
}
