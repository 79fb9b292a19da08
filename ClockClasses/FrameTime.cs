/*
 * Produces each frame's time step: Update reads elapsed game time, caps it at stepCap, adds it to
 * totalSeconds and eases slow motion back toward real time, and the GetStep methods scale the raw
 * milliseconds by speedMod and debugSpeedMod. Pause saves speedMod and sets it to zero, and
 * Unpause restores the saved value; the slow-motion starters refuse to act while paused. In step
 * mode time moves only on frames counted by ProgressStepCount, and other frames report zero
 * milliseconds.
 */
using Microsoft.Xna.Framework;

public class FrameTime {
    /// <summary>
    /// Holds speedMod from the moment Pause runs; the paused guard keeps a second Pause from
    /// overwriting it with zero.
    /// </summary>
    private float oldSpeedMod = 1f;
    public float speedMod = 1f;
    public float debugSpeedMod = 1f;
    protected bool paused;
    public float avgMs = 30.0f;

    public static float realTime = 1f;

    private static float slowMoReturnTime = 0.0008f;
    private static float slowMoStart = 0.1f;
    private static float superSlowMoStart = 0.01f;
    private static float heroSpeedMod = 0.25f;

    public float milliseconds;
    public float totalSeconds;
    public float stepCap = 40.0f;

    protected int stepsRemaining;
    protected bool stepMode;

    public static float fakeMs = 16f;

    public bool Paused {
        get { return paused; }
    }

    public bool StepMode {
        get { return stepMode; }
    }

    public bool slowMoActive;
    public bool superSlowMoActive;
    public bool slowMoDebugActive;

    public void Pause() {
        if ( !paused ) {
            oldSpeedMod = speedMod;
            paused = true;
            speedMod = 0f;
        }
    }

    public void Unpause() {
        if ( paused ) {
            speedMod = oldSpeedMod;
            paused = false;
        }
    }

    public void EnterStepMode() {
        if ( !stepMode ) {
            // The count is reset so entering step mode freezes time until ProgressStepCount grants
            // frames.
            stepsRemaining = 0;
            stepMode = true;
        }
    }

    public void ExitStepMode() {
        if ( stepMode ) {
            stepMode = false;
        }
    }

    public void ProgressStepCount( int newCount ) {
        stepsRemaining = newCount;
    }

    public float GetStepNoMod() {
        return milliseconds;
    }

    public float GetStep() {
        return speedMod * debugSpeedMod * milliseconds;
    }

    /// <summary>
    /// Retrieves the timestep for an individual object. Mainly exists in case some objects should be
    /// unaffected by slow motion, such as the Hero.
    /// </summary>
    public float GetStep( LowObj testObj ) {
        return speedMod * debugSpeedMod * milliseconds;
    }

    /// <summary>
    /// Gets the time step relative to hero time. In slow motion, the Hero moves slightly faster than the
    /// rest of the world.
    /// </summary>
    public float GetStepHeroMod() {
        if ( !paused && slowMoActive && !slowMoDebugActive ) {
            // Super slow motion gives the hero no speed bonus over the world.
            if ( superSlowMoActive ) {
                return speedMod * debugSpeedMod * milliseconds;
            }
            // Moves the hero a quarter of the way from world speed back to full speed: at speedMod
            // 0.1 this is 0.25 × 0.9 + 0.1 = 0.325. debugSpeedMod is left out here, since this
            // branch runs only when debug slow motion is off.
            float modToUse = heroSpeedMod * ( 1.0f - speedMod ) + speedMod;
            return modToUse * milliseconds;
        }
        return speedMod * debugSpeedMod * milliseconds;
    }

    public void ReachRealTime() {
        if ( !paused && !slowMoDebugActive && slowMoActive ) {
            // Recovery speed grows with frame time: at speedMod 0.1 and 16 ms frames it rises
            // 0.0128 per frame, passing 1 after 71 frames, about 1.1 seconds, and is then clamped
            // with both slow-motion flags cleared.
            speedMod += milliseconds * slowMoReturnTime;
            if ( speedMod > realTime ) {
                speedMod = realTime;
                slowMoActive = false;
                superSlowMoActive = false;
            }
        }
    }

    public bool StartSuperSlowMo() {
        if ( !paused && !slowMoDebugActive ) {
            slowMoActive = true;
            superSlowMoActive = true;
            speedMod = superSlowMoStart;
            return true;
        }
        return false;
    }

    public bool StartSlowMo() {
        if ( !paused && !slowMoDebugActive ) {
            slowMoActive = true;
            superSlowMoActive = false;
            speedMod = slowMoStart;
            return true;
        }
        return false;
    }

    public bool StartDebugSlowMo() {
        if ( !paused ) {
            slowMoDebugActive = true;
            // Debug slow motion scales every step through debugSpeedMod and blocks both starting
            // and easing normal slow motion; of the methods here, only Reset clears it.
            debugSpeedMod = slowMoStart;
            return true;
        }
        return false;
    }

    public void Reset() {
        paused = false;
        slowMoActive = false;
        superSlowMoActive = false;
        slowMoDebugActive = false;
        debugSpeedMod = 1f;
        // Reset leaves step mode, stepsRemaining and oldSpeedMod as they are.
        speedMod = 1f; // realTime
    }

    public void Update( GameTime gameTime ) {
        if ( !stepMode || stepsRemaining > 0 ) {
            // Uses the whole elapsed time in milliseconds, fractions included, capped at 40 ms, so
            // long frames do not produce large steps.
            milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if ( milliseconds > stepCap ) {
                milliseconds = stepCap;
            }
            totalSeconds += 0.001f * milliseconds;
            ReachRealTime();
            if ( stepMode ) {
                // Each counted frame uses one step, so ProgressStepCount(3) lets exactly three
                // Updates advance time.
                stepsRemaining -= 1;
            }
        }
        else {
            // With no steps left every GetStep variant returns 0 and totalSeconds stops growing.
            milliseconds = 0f;
        }
    }
}
