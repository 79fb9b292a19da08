/*
 * Edits a text value from the keyboard, one call per frame. Update compares the keys down now with
 * those from the previous call and acts only on newly pressed keys, changing the caller's string
 * in place through ref. The edit type decides what is accepted: strings take letters, digits,
 * space and some punctuation; FLOAT and ANGLE also take one decimal point; and every non-string
 * type takes digits and a leading minus. Enter sets StringReady and Escape sets Exit, and the
 * caller polls both flags. Start clears them before the next edit.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

public class BoxInput
{
    /// <summary>
    /// Only STRING, FLOAT and ANGLE get their own handling; INT, BOOL and GAMEOBJ_LINK follow the
    /// plain number rules of digits and a leading minus.
    /// </summary>
    public enum EDIT_TYPE
    {
        STRING, FLOAT, INT, ANGLE, BOOL, GAMEOBJ_LINK
    }
    private EDIT_TYPE editType;

    /// <summary>
    /// Keys down at the previous Update or at construction; a key counts only on the first call
    /// that sees it down.
    /// </summary>
    private Keys[] oldPressedKeys;

    private bool exit;

    /// <summary>
    /// Set by Escape through End and cleared by Start.
    /// </summary>
    public bool Exit   // Are we out of screen
    {
        get { return exit; }
    }

    /// <summary>
    /// Set by Enter when the text may be submitted; it stays true until the caller clears it or
    /// calls Start.
    /// </summary>
    private bool strReady;

    public bool StringReady
    {
        get { return strReady; }
        set { strReady = value; }
    }

    public BoxInput(EDIT_TYPE newEditType)
    {
        // Fire off first set of old keys so that it will not use them anymore
        KeyboardState keyState = Keyboard.GetState();
        oldPressedKeys = keyState.GetPressedKeys();
        // The edit type is fixed for the life of the object.
        editType = newEditType;
    }
    /// <summary>
    /// Resets only the two flags; it leaves the text and the key snapshot alone.
    /// </summary>
    public void Start()
    {
        strReady = false;
        exit = false;
    }
    public void End()
    {
        exit = true;
    }

    /// <summary>
    /// The return value is true whenever any key is down, even one held from before or one no
    /// branch accepts.
    /// </summary>
    public bool Update(GameMouse gameMouse, ref string inputText)
    {
        bool handled = false;
        // Controller input not supported for on screen keyboard
        KeyboardState keyState = Keyboard.GetState();
        Keys[] pressedKeys = keyState.GetPressedKeys();
        if (pressedKeys.Length > 0)
        {
            // Shift is read once per call and applies to every new key in this batch.
            bool isPressShift = Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift);
            for (int i = 0; i < pressedKeys.Length; i++)
            {
                bool newKey = true;
                // Several keys pressed in the same frame are each handled, in the order
                // GetPressedKeys returns them.
                for (int j = 0; j < oldPressedKeys.Length; j++)
                {
                    if (pressedKeys[i] == oldPressedKeys[j])
                        newKey = false;
                }
                if (newKey)
                {
                    bool keyHandled = false;
                    if (pressedKeys[i] == Keys.Enter)
                    {
                        keyHandled = true;
                        if (editType == EDIT_TYPE.STRING)
                        {
                            strReady = true;
                        }
                        else
                        {
                            // A number is never submitted as "" or a lone "-", but "0" and "." are
                            // accepted.
                            if ((inputText.Length > 0) && (inputText != "-"))
                            {
                                strReady = true;
                            }
                        }
                    }
                    else if (pressedKeys[i] == Keys.Escape)
                    {
                        // Escape leaves the text as it is and does not set StringReady.
                        End();
                    }
                    else if (pressedKeys[i] == Keys.Delete)
                    {
                        if (editType == EDIT_TYPE.STRING)
                        {
                            // Delete clears the whole field. Numbers fall back to "0", which a
                            // following minus can still replace.
                            inputText = "";
                        }
                        else
                        {
                            inputText = "0";
                        }
                        keyHandled = true;
                    }
                    else if ((pressedKeys[i] == Keys.Up) ||
                        (pressedKeys[i] == Keys.Down) ||
                        (pressedKeys[i] == Keys.PageUp) ||
                        (pressedKeys[i] == Keys.PageDown) ||
                        (pressedKeys[i] == Keys.Left) ||
                        (pressedKeys[i] == Keys.Right) ||
                        (pressedKeys[i] == Keys.Tab))
                    {
                    }
                    // If we hit backspace then lose one character from input string (if > 0)
                    else if (pressedKeys[i] == Keys.Back)
                    {
                        // Arrow, page and Tab keys land in the empty branch above, so editing only
                        // ever happens at the end of the text, as here where backspace drops the
                        // last character.
                        keyHandled = true;
                        int endStringPos = inputText.Length;
                        if (endStringPos > 0)
                        {
                            inputText = inputText.Remove(endStringPos - 1, 1);
                        }
                    }
                    else if ((pressedKeys[i] == Keys.OemMinus) && (!isPressShift))
                    {
                        keyHandled = true;
                        // A string field takes a hyphen anywhere. In a number a minus sign can only
                        // start the value, replacing an empty field or "0"; elsewhere it is
                        // swallowed. With shift held it falls through to the underscore case.
                        if (editType == EDIT_TYPE.STRING)
                        {
                            inputText = inputText + "-";
                        }
                        else if ((inputText.Length == 0) || (inputText == "0"))
                        {
                            inputText = "-";
                        }
                    }
                    // If we hit number row then add to input string
                    // Shift+8 in a string field is left to the asterisk case below.
                    else if ((pressedKeys[i] >= Keys.D0) && (pressedKeys[i] <= Keys.D9) &&
                        !(isPressShift && (pressedKeys[i] == Keys.D8) && (editType == EDIT_TYPE.STRING)))
                    {
                        keyHandled = true;
                        // Keys.D0 to Keys.D9 are consecutive enum values, so Keys.D7 gives 7.
                        // Shift does not change a digit, except shift plus 8 in a string field.
                        int digit = (int)pressedKeys[i] - (int)Keys.D0;
                        inputText = inputText + digit.ToString();
                    }
                    // Othe numberic type characters allowed for certain editing
                    else if ((editType == EDIT_TYPE.FLOAT) || (editType == EDIT_TYPE.ANGLE) || (editType == EDIT_TYPE.STRING))
                    {
                        // At most one point is accepted, string fields included: in "1.5" a second
                        // period is ignored. INT and the other plain types never get one.
                        if (pressedKeys[i] == Keys.OemPeriod)
                        {
                            keyHandled = true;
                            int pointIndex = inputText.IndexOf(".");
                            if (pointIndex < 0)
                            {
                                inputText = inputText + ".";
                            }
                        }
                        else if ((editType == EDIT_TYPE.STRING) && (pressedKeys[i] != Keys.CapsLock))
                        {
                            // Bug fix for problems detecting shift keyboard characters such as _, * 
                            if (isPressShift && (pressedKeys[i] == Keys.OemMinus))
                            {
                                // Shift plus minus reaches this point only because the minus
                                // branch above requires shift to be up; in number fields the same
                                // key types nothing.
                                keyHandled = true;
                                inputText = inputText + "_";
                            }
                            else if (isPressShift && (pressedKeys[i] == Keys.D8))
                            {
                                keyHandled = true;
                                inputText = inputText + "*";
                            }
                            // Check editable keys
                            else if ((pressedKeys[i] != Keys.OemComma) &&
                                (pressedKeys[i] != Keys.OemSemicolon) &&
                                (pressedKeys[i] != Keys.OemQuotes) &&
                                (pressedKeys[i] != Keys.OemMinus) &&
                                (pressedKeys[i] != Keys.OemPlus) &&
                                (pressedKeys[i] != Keys.LeftWindows) &&
                                (pressedKeys[i] != Keys.RightWindows) &&
                                (pressedKeys[i] != Keys.LeftAlt) &&
                                (pressedKeys[i] != Keys.LeftControl) &&
                                (pressedKeys[i] != Keys.RightAlt) &&
                                (pressedKeys[i] != Keys.RightControl) &&
                                (pressedKeys[i] != Keys.LeftShift) &&
                                (pressedKeys[i] != Keys.RightShift) &&
                                (pressedKeys[i] != Keys.Home) &&
                                (pressedKeys[i] != Keys.End) &&
                                (pressedKeys[i] != Keys.PageUp) &&
                                (pressedKeys[i] != Keys.PageDown))
                            {
                                // Function keys and keypad digits type nothing. Keypad digits are
                                // not taken as numbers either, since the digit branch covers only
                                // D0 to D9.
                                if ((pressedKeys[i] >= Keys.F1) && (pressedKeys[i] <= Keys.F12))
                                {
                                }
                                else
                                {
                                    if ((pressedKeys[i] >= Keys.NumPad0) && (pressedKeys[i] <= Keys.NumPad9))
                                    {
                                    }
                                    else
                                    {
                                        if ((pressedKeys[i] != Keys.OemCloseBrackets) &&
                                            (pressedKeys[i] != Keys.NumLock) &&
                                            (pressedKeys[i] != Keys.Insert) &&
                                            (pressedKeys[i] != Keys.Multiply) &&
                                            (pressedKeys[i] != Keys.OemClear) &&
                                            (pressedKeys[i] != Keys.OemOpenBrackets) &&
                                            (pressedKeys[i] != Keys.OemBackslash) &&
                                            (pressedKeys[i] != Keys.Scroll) &&
                                            (pressedKeys[i] != Keys.PrintScreen) &&
                                            (pressedKeys[i] != Keys.Divide))
                                        {
                                            if (pressedKeys[i] == Keys.Space)
                                            {
                                                keyHandled = true;
                                                inputText = inputText + " ";
                                            }
                                            else if (pressedKeys[i] != Keys.OemQuestion)
                                            {
                                                // OemPipe types a backslash.
                                                if (pressedKeys[i] == Keys.OemPipe)
                                                {
                                                    keyHandled = true;
                                                    inputText = inputText + "\\";
                                                }
                                                else
                                                {
                                                    keyHandled = true;
                                                    // Letter keys are typed using their enum names,
                                                    // which are single capitals, and are lower-cased
                                                    // unless shift is held. Keys with longer names,
                                                    // such as OemTilde or Add, type nothing.
                                                    string addChar = pressedKeys[i].ToString();
                                                    if (!isPressShift)
                                                        addChar = addChar.ToLower();
                                                    if (addChar.Length == 1)
                                                        inputText = inputText + addChar;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Set for any non-empty key list, whatever the branches above did.
            handled = true;
        }
        // Replaced on every call, including calls with no key down, so a key released and pressed
        // again counts as new, while a press and release that both fall between two calls is never
        // seen.
        oldPressedKeys = pressedKeys;
        return handled;
    }
}
