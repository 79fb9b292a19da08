/*
 * Times one blend toward a target frame: Setup stores the duration and frame, zeroes the timer and
 * clears finished, and each Update adds a step and returns false once the timer has passed the
 * duration. The constructor runs Setup, so finished starts false despite its initializer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class AnimBlend {
    private float timer;
    private float endTime;

    public float blendFrame;
    public bool finished = true;
    public static float defaultBlendTime = 200f;

    public AnimBlend() {
        Setup( defaultBlendTime, 1.0f );
    }

    public void Setup(float blendTime, float newFrame) {
        endTime = blendTime;
        timer = 0f;
        blendFrame = newFrame;
        finished = false;
    }

    public float BlendAmount() {
        // Lerp from 0 to 1 yields the fraction itself, with no clamp; Update adds before testing,
        // so 250 after a 200 blend gives 1.25, while SetFinished pins it at exactly 1.
        return MathHelper.Lerp( 0f, 1f, timer / endTime );
    }

    public bool Update( float step ) {
        timer += step;
        if ( timer > endTime ) {
            return false;
        }
        return true;
    }

    public void SetFinished() {
        timer = endTime;
        finished = true;
    }
}
