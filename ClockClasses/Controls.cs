/*
 * Turns one player's input into a single snapshot and times rumble on that player's pad.
 * ControlsDPad keeps a direction and its length, filled from a gamepad d-pad, keyboard keys, a
 * thumbstick vector or another ControlsDPad. Controls holds the buttons, triggers, d-pad and both
 * sticks, filled by one of its Set overloads from a GamePadState, another Controls, or the live
 * keyboard and mouse. Vibration works in two steps: SetVibration starts rumble and sets a timer,
 * and Update must be called each frame so the timer can run out and StopVibration can stop the
 * motors.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

/// <summary>
/// Digital input is normalized, so a diagonal is as long as a straight press.
/// </summary>
public class ControlsDPad
{
    /// <summary>
    /// Always equals dir's length; digital input caps it at 1.
    /// </summary>
    protected float mag;
    public float Mag
    {
        get { return mag; }
    }

    Vector2 oldMousePos;

    protected Vector2 dir;
    public Vector2 Dir
    {
        get { return dir; }
        // Recomputing mag here keeps Mag in step with any direction written through the property.
        set 
        { 
            dir = value;
            if (dir != Vector2.Zero)
            {
                mag = dir.Length();
            }
            else
            {
                mag = 0.0f;
            }
        }
    }

    public ControlsDPad()
	{
        Zero();
	}

    public void Zero()
    {
        dir = Vector2.Zero;
        mag = 0;
        oldMousePos = Vector2.Zero;
    }

    public void Set(ControlsDPad dpad)
    {
        mag = dpad.Mag;
        dir = dpad.Dir;
    }

    /// <summary>
    /// The stick vector is taken as is, so mag is the analog deflection and is not capped here.
    /// </summary>
    public void Set(Vector2 padDir)
    {
        mag = padDir.Length();
        dir = padDir;
    }

    /// <summary>
    /// Left beats Right and Down beats Up when both are held, and Down is -1 on Y. Left plus Up
    /// gives (-1, 1) with mag 2, which becomes mag 1 and direction (-0.707, 0.707).
    /// </summary>
    public void Set(GamePadDPad dpad)
    {
        mag = 0;
        dir = Vector2.Zero;
        if (dpad.Left == ButtonState.Pressed)
        {
            dir.X = -1;
            mag++;
        }
        else if (dpad.Right == ButtonState.Pressed)
        {
            dir.X = 1;
            mag++;
        }
        if (dpad.Down == ButtonState.Pressed)
        {
            dir.Y = -1;
            mag++;
        }
        else if (dpad.Up == ButtonState.Pressed)
        {
            dir.Y = 1;
            mag++;
        }
        if (mag > 1)
        {
            mag = 1;
            dir.Normalize();
        }
    }

    /// <summary>
    /// Same rules as the gamepad overload, but the keys named in kdpad are read from the keyboard
    /// state at the moment of the call.
    /// </summary>
    public void Set(KeyboardDPad kdpad)
    {
        KeyboardState keyState = Keyboard.GetState();
        mag = 0;
        dir = Vector2.Zero;

        if (keyState.IsKeyDown(kdpad.keyLeft))
        {
            dir.X = -1;
            mag++;
        }
        else if (keyState.IsKeyDown(kdpad.keyRight))
        {
            dir.X = 1;
            mag++;
        }
        if (keyState.IsKeyDown(kdpad.keyDown))
        {
            dir.Y = -1;
            mag++;
        }
        else if (keyState.IsKeyDown(kdpad.keyUp))
        {
            dir.Y = 1;
            mag++;
        }
        if (mag > 1)
        {
            mag = 1;
            dir.Normalize();
        }
    }
}

/// <summary>
/// One player's input for the current frame plus that player's rumble state.
/// </summary>
public class Controls
{
    public static float minStickMove = 0.1f;
    public static float minStickMoveRestrained = 0.7f;
    public static float triggerFudge = 0.01f;

    /// <summary>
    /// Remaining rumble time, counted down by Update; zero or less means no timed rumble is
    /// running.
    /// </summary>
    float shakeTimer;
    /// <summary>
    /// The last motor speeds sent to the pad. They let SetVibration skip repeat calls and tell Zero
    /// whether the motors need stopping.
    /// </summary>
    float oldLeftMotor;
    float oldRightMotor;

    /// <summary>
    /// Cast to PlayerIndex to choose which pad vibrates.
    /// </summary>
    protected int playerIndexActual;
    public int PlayerIndexActual
    {
        get { return playerIndexActual; }
        set { playerIndexActual = value; }
    }

    protected bool usesKeyboardControls;
    public bool UsesKeyboardControls { get { return usesKeyboardControls; } }

    protected ButtonState buttonA;
    public ButtonState ButtonA { get { return buttonA; } }

    protected ButtonState buttonB;
    public ButtonState ButtonB { get { return buttonB; } }

    protected ButtonState buttonX;
    public ButtonState ButtonX { get { return buttonX; } }

    protected ButtonState buttonY;
    public ButtonState ButtonY { get { return buttonY; } }

    protected ButtonState buttonLeftShoulder;
    public ButtonState ButtonLeftShoulder { get { return buttonLeftShoulder; } }

    protected ButtonState buttonRightShoulder;
    public ButtonState ButtonRightShoulder { get { return buttonRightShoulder; } }

    protected ButtonState buttonBack;
    public ButtonState ButtonBack { get { return buttonBack; } }

    protected ButtonState buttonStart;
    public ButtonState ButtonStart { get { return buttonStart; } }

    protected ControlsDPad dPad;
    public ControlsDPad DPad { get { return dPad; } }

    protected ButtonState buttonLeftStick;
    public ButtonState ButtonLeftStick { get { return buttonLeftStick; } }

    protected ControlsDPad leftStick;
    public ControlsDPad LeftStick { get { return leftStick; } }

    protected ButtonState buttonRightStick;
    public ButtonState ButtonRightStick { get { return buttonRightStick; } }

    protected ControlsDPad rightStick;
    public ControlsDPad RightStick { get { return rightStick; } }

    protected float leftTrigger;
    public float LeftTrigger
    {
        get { return leftTrigger; }
        set { leftTrigger = value; }
    }

    protected float rightTrigger;
    public float RightTrigger
    {
        get { return rightTrigger; }
        set { rightTrigger = value; }
    }


    public Controls()
    {
        dPad = new ControlsDPad();
        leftStick = new ControlsDPad();
        rightStick = new ControlsDPad();
        Zero();
    }

    /// <summary>
    /// Clears every button to Released and every stick, trigger and timer to zero, and marks the
    /// input as not from the keyboard.
    /// </summary>
    public void Zero()
    {
        usesKeyboardControls = false;
        dPad.Zero();
        leftStick.Zero();
        rightStick.Zero();
        buttonA = ButtonState.Released;
        buttonB = ButtonState.Released;
        buttonX = ButtonState.Released;
        buttonY = ButtonState.Released;
        buttonBack = ButtonState.Released;
        buttonStart = ButtonState.Released;
        buttonLeftStick = ButtonState.Released;
        buttonRightStick = ButtonState.Released;
        buttonLeftShoulder = ButtonState.Released;
        buttonRightShoulder = ButtonState.Released;
        rightTrigger = 0;
        leftTrigger = 0;
        shakeTimer = 0;
        // A rumble still running is stopped on the pad too, not only forgotten.
        if (oldLeftMotor != 0 || oldRightMotor != 0)
        {
            GamePad.SetVibration((PlayerIndex)playerIndexActual, 0, 0);
        }
        oldLeftMotor = 0;
        oldRightMotor = 0;
    }

    /// <summary>
    /// Sticks keep their analog length, while the d-pad is turned into a normalized digital
    /// direction.
    /// </summary>
    public void Set(GamePadState newPad)
    {
        usesKeyboardControls = false;
        buttonA = newPad.Buttons.A;
        buttonB = newPad.Buttons.B;
        buttonX = newPad.Buttons.X;
        buttonY = newPad.Buttons.Y;
        buttonBack = newPad.Buttons.Back;
        buttonStart = newPad.Buttons.Start;
        buttonLeftStick = newPad.Buttons.LeftStick;
        buttonRightStick = newPad.Buttons.RightStick;
        buttonLeftShoulder = newPad.Buttons.LeftShoulder;
        buttonRightShoulder = newPad.Buttons.RightShoulder;
        rightTrigger = newPad.Triggers.Right;
        leftTrigger = newPad.Triggers.Left;

        dPad.Set(newPad.DPad);
        leftStick.Set(newPad.ThumbSticks.Left);
        rightStick.Set(newPad.ThumbSticks.Right);
    }

    /// <summary>
    /// Copies only the input; the source's usesKeyboardControls flag and its vibration state are
    /// not carried over.
    /// </summary>
    public void Set(Controls newPad)
    {
        usesKeyboardControls = false;
        buttonA = newPad.buttonA;
        buttonB = newPad.buttonB;
        buttonX = newPad.buttonX;
        buttonY = newPad.buttonY;
        buttonBack = newPad.buttonBack;
        buttonStart = newPad.buttonStart;
        buttonLeftStick = newPad.buttonLeftStick;
        buttonRightStick = newPad.buttonRightStick;
        buttonLeftShoulder = newPad.buttonLeftShoulder;
        buttonRightShoulder = newPad.buttonRightShoulder;
        rightTrigger = newPad.rightTrigger;
        leftTrigger = newPad.leftTrigger;

        dPad.Set(newPad.dPad);
        leftStick.Set(newPad.leftStick);
        rightStick.Set(newPad.rightStick);
    }

    /// <summary>
    /// Each mapped key becomes Pressed or Released and each trigger becomes 0 or 1. Both sticks are
    /// left as they were, so they keep whatever an earlier Set or Zero gave them.
    /// </summary>
    public void Set(KeyboardControls kcontrols, int facingDirX, GraphicsDeviceManager graphics)
    {
        usesKeyboardControls = true;
        KeyboardState keyState = Keyboard.GetState();
        buttonA = keyState.IsKeyDown(kcontrols.keyA) ? ButtonState.Pressed : ButtonState.Released;
        buttonB = keyState.IsKeyDown(kcontrols.keyB) ? ButtonState.Pressed : ButtonState.Released;
        buttonX = keyState.IsKeyDown(kcontrols.keyX) ? ButtonState.Pressed : ButtonState.Released;
        buttonY = keyState.IsKeyDown(kcontrols.keyY) ? ButtonState.Pressed : ButtonState.Released;
        buttonLeftShoulder = keyState.IsKeyDown(kcontrols.keyLeftShoulder) ? ButtonState.Pressed : ButtonState.Released;
        buttonRightShoulder = keyState.IsKeyDown(kcontrols.keyRightShoulder) ? ButtonState.Pressed : ButtonState.Released;
        buttonBack = keyState.IsKeyDown(kcontrols.keyBack) ? ButtonState.Pressed : ButtonState.Released;
        buttonStart = keyState.IsKeyDown(kcontrols.keyStart) ? ButtonState.Pressed : ButtonState.Released;
        buttonLeftStick = keyState.IsKeyDown(kcontrols.keyLeftStick) ? ButtonState.Pressed : ButtonState.Released;
        buttonRightStick = keyState.IsKeyDown(kcontrols.keyRightStick) ? ButtonState.Pressed : ButtonState.Released;
        rightTrigger = keyState.IsKeyDown(kcontrols.keyRightTrigger) ? 1 : 0;
        leftTrigger = keyState.IsKeyDown(kcontrols.keyLeftTrigger) ? 1 : 0;
        dPad.Set(kcontrols.dpad);

        // A held right mouse button acts like the right trigger key; either one gives 1.
        if (Mouse.GetState().RightButton == ButtonState.Pressed)
        {
            rightTrigger = 1;
        }
    }

    /// <summary>
    /// Sends zero to the motors even if the cache says they are already still.
    /// </summary>
    public void StopVibration()
    {
        shakeTimer = 0;
        oldLeftMotor = 0;
        oldRightMotor = 0;
        GamePad.SetVibration((PlayerIndex)playerIndexActual, 0, 0);
    }

    /// <summary>
    /// The timer restarts on every call, but the pad is told only when the speeds change. Calling
    /// (0.5, 0.5, 2) twice sends once and sets the timer back to 2 each time.
    /// </summary>
    public void SetVibration(float leftMotor, float rightMotor, float newShakeTime)
    {
        shakeTimer = newShakeTime;

        if (leftMotor != oldLeftMotor || rightMotor != oldRightMotor)
        {
            oldLeftMotor = leftMotor;
            oldRightMotor = rightMotor;

            GamePad.SetVibration((PlayerIndex)playerIndexActual, leftMotor, rightMotor);
        }
    }
    
    public void Update(FrameTime frameTime)
    {
        // A timer set to zero or less never counts down, so that rumble lasts until StopVibration
        // or Zero.
        if (shakeTimer > 0)
        {
            // This uses the step without the hero modifier. From 0.1 with steps of 0.016, the
            // seventh update reaches -0.012 and stops the rumble.
            shakeTimer -= frameTime.GetStepNoMod();
            if (shakeTimer <= 0)
            {
                StopVibration();
            }
        }
    }
}
