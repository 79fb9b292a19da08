using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

/// <summary>
/// These are the four keys standing in for the gamepad's directional pad.
/// </summary>
public class KeyboardDPad
{
    public Keys keyUp;
    public Keys keyDown;
    public Keys keyLeft;
    public Keys keyRight;

    public KeyboardDPad(Keys newKeyUp,
                        Keys newKeyDown,
                        Keys newKeyLeft,
                        Keys newKeyRight)
    {
        keyUp = newKeyUp;
        keyDown = newKeyDown;
        keyLeft = newKeyLeft;
        keyRight = newKeyRight;
    }
}

/// <summary>
/// Each field holds the keyboard key mapped to the gamepad button of the same name.
/// </summary>
public class KeyboardControls
{
    public Keys keyA;
    public Keys keyB;
    public Keys keyX;
    public Keys keyY;
    public Keys keyLeftShoulder;
    public Keys keyRightShoulder;
    public Keys keyBack;
    public Keys keyStart;
    public Keys keyLeftTrigger;
    public Keys keyRightTrigger;
    public Keys keyLeftStick;
    public Keys keyRightStick;
    public KeyboardDPad dpad;

    public KeyboardControls(Keys newKeyA, //A (Right Button) 
                            Keys newKeyB, //B (Bottom Button)
                            Keys newKeyX, //X (Left Button)
                            Keys newKeyY, //Y (Top Button)
                            Keys newKeyLeftShoulder, //Left Shoulder (L Button)
                            Keys newKeyRightShoulder, //Right Shoulder (Z Button)
                            Keys newKeyBack, //Back Button
                            Keys newKeyStart, //Start Button
                            Keys newKeyLeftTrigger, //Left Trigger (ZL Button)
                            Keys newKeyRightTrigger, //Right Trigger (ZR Button)
                            Keys newKeyLeftStick, //Left Stick as a button
                            Keys newKeyRightStick, //Right Stick as a button
                            Keys newKeyUpDpad, //Up Key on the directional Pad
                            Keys newKeyDownDpad, //Down Key on the directional Pad
                            Keys newKeyLeftDpad, //Left Key on the directional Pad
                            Keys newKeyRightDpad) //Right Key on the directionalPad
    {
        keyA = newKeyA;
        keyB = newKeyB;
        keyX = newKeyX;
        keyY = newKeyY;
        keyLeftShoulder = newKeyLeftShoulder;
        keyRightShoulder = newKeyRightShoulder;
        keyBack = newKeyBack;
        keyStart = newKeyStart;
        keyLeftTrigger = newKeyLeftTrigger;
        keyRightTrigger = newKeyRightTrigger;
        keyLeftStick = newKeyLeftStick;
        keyRightStick = newKeyRightStick;
        // The d-pad keys are stored in their own KeyboardDPad object, made here from the last four
        // arguments.
        dpad = new KeyboardDPad(newKeyUpDpad,
                                newKeyDownDpad,
                                newKeyLeftDpad,
                                newKeyRightDpad);
    }
}
