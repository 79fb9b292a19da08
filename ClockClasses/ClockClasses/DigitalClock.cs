/*
 * Draws a digital clock face whose text sits at joint positions on its model, and lets the player
 * set and arm an alarm with the gamepad. Update runs the controls: it clears alarmTimeBeingSet,
 * sets it again only while the B button check passes, steps the alarm hour and minute from the
 * pad, toggles the alarm with A, and trips and blinks the alarm when the time reaches it. Draw
 * reads that state, tints the wall joint for the blink, and renders either the alarm time being
 * edited or the current time. Every digit string passes through Get12Str or Get60Str and then
 * RemoveOnes before it is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using EHelp;

namespace ClockClasses
{
    [LevEditClass]
    public class DigitalClock : ClockObj
    {
        public override bool TwentyFourHourClock
        {
            set
            {
                twentyFourHourClock = value;
            }
            get
            {
                return twentyFourHourClock;
            }
        }

        /// <summary>
        /// Each colour scheme pairs a lit colour with a quarter-intensity back colour; the back
        /// colour draws unlit indicators such as the alarm and PM dots.
        /// </summary>
        protected static Vector3 textColorRed = Vector3.UnitX;
        protected static Vector3 textColorBackRed = new Vector3(0.25f, 0.0f, 0.0f);
        protected static Vector3 textColorGreen = Vector3.UnitY;
        protected static Vector3 textColorBackGreen = new Vector3(0.0f, 0.25f, 0.0f);
        protected bool twentyFourHourClock;
        protected static string colonStr = ":";
        protected static string periodStr = ".";
        protected static string back88str = "88";

        private static float textScale = 1.0f;
        /// <summary>
        /// Seconds are drawn at 40% of the digit size.
        /// </summary>
        private static float secondScale = .40f;
        /// <summary>
        /// Counts up by frame steps while the alarm is being set; Draw shows the colon only while
        /// this is positive, which makes it blink.
        /// </summary>
        private float colonDrawTime;

        /// <summary>
        /// Alarm adjustment per unit of pad deflection per frame step; minHourMove is the smallest
        /// hour deflection used once the stick passes the dead zone.
        /// </summary>
        protected static float hourSpeed = .008f;
        protected static float minuteSpeed = .010f;
        protected static float minHourMove = .500f;

        public static Vector2 textRimOffset = new Vector2( -2.0f, 0.0f );

        protected Vector3 textColor = textColorRed;
        protected Vector3 textColorBack = textColorBackRed;

        private bool textIsRed = true;

        /// <summary>
        /// colonDrawTime wraps from above 1000 to -1000, so the colon is shown and hidden for about
        /// equal spans. alarmDrawTime wraps from above 500 to -200, so a tripped alarm stays lit
        /// longer than it stays dark.
        /// </summary>
        private float colonDrawTimeToggle = 1000.0f;
        private float alarmDrawTimeToggle = 500.0f;
        private float alarmDrawTimeToggleNeg = 200.0f;
        private float alarmDrawTime = 0;

        /// <summary>
        /// Cleared at the start of every Update and set again only on frames where the B button
        /// check passes, so Draw shows the alarm editor only on those frames.
        /// </summary>
        protected bool alarmTimeBeingSet = false;
        protected bool alarmSettingHour = true;
        /// <summary>
        /// The alarm hour is a float from 0 to under 24, so slow stick input accumulates across
        /// frames; lastAlarmHour is the value at the last click sound.
        /// </summary>
        protected float alarmHour = 12;
        protected float lastAlarmHour = 12;

        protected float alarmMinute = 0;
        protected float lastAlarmMinute = 0;

        protected bool alarmPM = false;       // alarm time
        protected bool alarmIsSet = false;
        protected bool alarmWasTripped = false;

        /// <summary>
        /// Indexes of model joints passed to GetJoint to place each piece of text and to tint the
        /// wall.
        /// </summary>
        protected int hourJointId = 2;
        protected int minuteJointId = 3;
        protected int secondJointId = 4;
        protected int colonJointId = 8;
        protected int colonSecJointId = 9;
        protected int pmJointId = 6;
        protected int alarmSetJointId = 7;
        protected int pmTextJointId = 154;
        protected int wallJointId = 20;
        protected int alarmSetTextJointId = 155;

        /// <summary>
        /// showSeconds affects only DrawNumbers; the alarm editor never draws seconds.
        /// </summary>
        protected bool showSeconds = true;
        protected bool showSecondsAllowed = true;
        protected bool showPMName = true;
        protected bool showAlmName = true;
        //---------To Designate Alarm Time
        protected string almStr = "ALM";

        //------To Designate PM or AM (Time)
        protected string pmStr = "PM";

        /// <summary>
        /// Recomputed from the current hour each time DrawNumbers runs.
        /// </summary>
        protected bool currPM = false;
        protected MidGame.FontNames fontEnumNumbers = MidGame.FontNames.CRYSTAL_BIG;
        protected MidGame.FontNames fontEnumWords = MidGame.FontNames.TREB_24;


        public override bool ShowSeconds
        {
            set
            {
                showSeconds = value;
            }
            get
            {
                return showSeconds;
            }
        }

        public override bool ShowSecondsAllowed
        {
            set
            {
                showSecondsAllowed = value;
            }
            get
            {
                return showSecondsAllowed;
            }
        }




        /// <summary>
        /// Runs the base setup, then selects the digital clock model and its starting action type;
        /// RadioDigital calls this first and overrides values afterward.
        /// </summary>
        public override void Initialize( Level newLevel, Vector2 startPos, string objName )
        {
            base.Initialize( newLevel, startPos, objName );

            drawNodeName = "clocks\\digitalclock";
            startActionType = CLOCK_ACTION_TYPES.DIGITAL;

            allowLowResShrink = false;
        }



        /// <summary>
        /// Virtual so RadioDigital can also retint its number backing whenever the colours change,
        /// including through ToggleTextColor.
        /// </summary>
        public virtual void SetTextColor( Vector3 frontColor, Vector3 backColor )
        {
            textColor = frontColor;
            textColorBack = backColor;
        }


        /// <summary>
        /// Switches between the red and green pairs; textIsRed starts true, so the first call turns
        /// the text green.
        /// </summary>
        protected void ToggleTextColor()
        {
            if( textIsRed )
            {
                SetTextColor( textColorGreen, textColorBackGreen );
            }
            else
            {
                SetTextColor( textColorRed, textColorBackRed );
            }
            textIsRed = !textIsRed;
        }

        /// <summary>
        /// Converts the joint's draw position to screen space through the camera and draws the
        /// string without a rim. Size scales with viewport height against 960 lines, so at a
        /// 720-line viewport a scale of 1 draws at 0.75.
        /// </summary>
        protected void DrawScreenStr( BitmapFont font, string drawStr, Vector2 offset, Vector2 rimOffset, Vector3 useColor, float useScale, int jointId,
            GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
        {
            Joint joint = GetJoint( jointId );
            Vector2 drawPos = TBox.PosToScreen(
                graphics, joint.DrawPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult );

            Color tempColor = new Color( useColor );

            Color rimColor = new Color( (byte)( tempColor.R / 4 ), (byte)( tempColor.G / 4 ), (byte)( tempColor.B / 4 ), tempColor.A );

            font.DrawString( drawStr, drawPos, tempColor, 0, useScale * textScale *
                graphics.GraphicsDevice.Viewport.Height / 960.0f );
        }

        /// <summary>
        /// Same placement and height scaling as the other overload, but draws through
        /// DrawStringRimmed; the digits, colon and dots use this one.
        /// </summary>
        protected void DrawScreenStr( BitmapFont font, string drawStr, Vector3 useColor, float useScale, int jointId,
            GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
        {
            Joint joint = GetJoint( jointId );
            Vector2 drawPos = TBox.PosToScreen(
                graphics, joint.DrawPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult );

            Color tempColor = new Color( useColor );
            font.DrawStringRimmed( drawStr, drawPos, tempColor, 0, useScale * textScale *
                graphics.GraphicsDevice.Viewport.Height / 960.0f );
        }

        /// <summary>
        /// Adds the left stick Y for hours and the D-pad Y for minutes to the float alarm time,
        /// each scaled by its speed and the frame step.
        /// </summary>
        public void UpdateAlarmSettingControls( FrameTime frameTime, int newThreadIndex )
        {
            MidGame midGame = MidGameAccess;

            Vector2 padLeft = midGame.GetPadLeftStick();
            Vector2 padDPad = midGame.GetPadDPad();


            // A tilt past the dead zone but below minHourMove is raised to it, so small tilts
            // still move the hour: 0.2 becomes 0.5, giving 0.5 * 0.008 = 0.004 hours per unit of
            // frame step.
            if( padLeft.Y > Controls.minStickMove && padLeft.Y < minHourMove )
            {
                padLeft.Y = minHourMove;
            }
            else if( padLeft.Y < -Controls.minStickMove && padLeft.Y > -minHourMove )
            {
                padLeft.Y = -minHourMove;
            }

            float alarmStep = padLeft.Y * hourSpeed * frameTime.GetStep();
            alarmHour += alarmStep;
            // A click plays each time the hour has drifted more than one whole unit since the last
            // click, not on every frame.
            if( System.Math.Abs( alarmHour - lastAlarmHour ) > 1.0f )
            {
                lastAlarmHour = alarmHour;
                PlaySound( "menu_pick" );
            }

            //------Do Limit Checks
            if( alarmHour < 0 )
            {
                // Wraps the hour into 0 to under 24, so -0.1 becomes 23.9.
                alarmHour += 24.0f;
            }
            else if( alarmHour >= 24 )
            {
                alarmHour -= 24.0f;
            }

            // Hours 12 and above count as PM; this only drives the PM dot in the alarm editor.
            if( alarmHour >= 12 && alarmHour < 24.0f )
            {
                alarmPM = true;
            }
            else
            {
                alarmPM = false;
            }

            // Minutes use the D-pad rather than the stick and have no minimum deflection.
            alarmStep = padDPad.Y * minuteSpeed * frameTime.GetStep();
            alarmMinute += alarmStep;

            if( System.Math.Abs( alarmMinute - lastAlarmMinute ) > 1.0f )
            {
                lastAlarmMinute = alarmMinute;
                PlaySound( "menu_pick" );
            }

            // Minutes wrap by 60 in either direction, so -0.5 becomes 59.5.
            if( alarmMinute < 0 )
            {
                alarmMinute += 60.0f;
            }
            else if( alarmMinute > 60.0f )
            {
                alarmMinute -= 60.0f;
            }
        }

        /// <summary>
        /// Pad input is handled only while the clock is active or starting and the options menu is
        /// closed, and in trial mode only when FullVersionOnly is false.
        /// </summary>
        public override void Update( FrameTime frameTime, int newThreadIndex )
        {
            base.Update( frameTime, newThreadIndex );

            alarmTimeBeingSet = false;

            if( currentState == STATES.ACTIVE || currentState == STATES.STARTING )
            {
                if( monitor != null && monitor.optionsMenu != null && !monitor.optionsMenu.IsActive() )
                {
                    if( !Guide.IsTrialMode || !FullVersionOnly )
                    {
                        MidGame midGame = MidGameAccess;

                        if( midGame.CheckPadBButton() )
                        {
                            //     Enter Alarm Control
                            colonDrawTime += frameTime.GetStep();
                            // Moves the colon blink forward while editing; passing the 1000 toggle
                            // makes it jump to -1000.
                            if( colonDrawTime > colonDrawTimeToggle )
                            {
                                colonDrawTime = -colonDrawTimeToggle;
                            }

                            alarmTimeBeingSet = true;
                            monitor.NewActionType( CLOCK_ACTION_TYPES.SET_ALARM );
                            UpdateAlarmSettingControls( frameTime, newThreadIndex );
                        }
                        else if( monitor.mainMenu.IsFullyActive() )
                        {
                            // Outside editing, the action type returns to digital once the main
                            // menu is fully active, and only then can the bumper recolour the
                            // text.
                            monitor.NewActionType( CLOCK_ACTION_TYPES.DIGITAL );
                            if( midGame.CheckPadBumperPressed() )
                            {
                                ToggleTextColor();
                            }
                        }


                        if( midGame.CheckPadAButtonPressed() )
                        {
                            // A flips the alarm on or off whether or not the editor is open.
                            alarmIsSet = !alarmIsSet;
                            PlaySound( "menu_pick" );
                        }

                        // While the alarm is armed and MidGame.optionsSounds is false, the
                        // monitor's no-sound warning is turned on.
                        if( alarmIsSet && !MidGame.optionsSounds )
                        {
                            monitor.NoSoundWarningOn = true;
                        }

                        // Trips only on the frame where the seconds wrap, from above 58 to below
                        // 2, within the alarm's hour and minute. The hour is compared on the
                        // 24-hour scale. Example: an alarm of 7.6 hours and 30.2 minutes truncates
                        // to 7 and 30, so it trips as the time turns 7:30.
                        if( alarmIsSet && !alarmWasTripped && currTime.Hour == (int)alarmHour &&
                            currTime.Minute == (int)alarmMinute &&
                            lastTime.Second > 58 && currTime.Second < 2 )
                        {
                            alarmWasTripped = true;
                            //    Start Blinking
                        }

                        if( alarmWasTripped )
                        {
                            // The beep plays only when alarmDrawTime crosses from zero or below to
                            // above zero, which happens once per blink cycle.
                            float oldAlarmDrawTime = alarmDrawTime;
                            alarmDrawTime += frameTime.GetStep();
                            if( oldAlarmDrawTime <= 0 && alarmDrawTime > 0 )
                            {
                                PlaySound( "alarm_beep" );
                            }
                            if( alarmDrawTime > alarmDrawTimeToggle )
                            {
                                alarmDrawTime = -alarmDrawTimeToggleNeg;
                            }

                            // Any pad input silences the alarm, and it can trip again the next
                            // time the clock reaches the alarm time.
                            if( midGame.CheckPadAnyActivity() )
                            {
                                alarmWasTripped = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Replaces each '1' with a space followed by 'I', so the result grows by one character per
        /// '1'. Example: "12" counts one '1', sizes the array to 3, and returns " I2".
        /// </summary>
        protected string RemoveOnes( string currStr )
        {
            char[] chars = currStr.ToCharArray();
            int oneCount = 0;

            for( int i = 0; i < chars.Length; ++i )
            {
                if( chars[i] == '1' )
                {
                    ++oneCount;
                }
            }

            char[] newChars = new char[currStr.Length + oneCount];
            int j = 0;
            for( int i = 0; i < chars.Length; ++i )
            {
                if( chars[i] == '1' )
                {
                    newChars[j] = ' ';
                    ++j;
                    newChars[j] = 'I';
                }
                else
                {
                    newChars[j] = chars[i];
                }

                ++j;
            }

            return new string( newChars );
        }

        /// <summary>
        /// In 12-hour mode, hour 0 shows as 12, hours 13 to 23 lose 12, and single digits get a
        /// leading space instead of a zero, so 13 becomes " 1". In 24-hour mode the number is used
        /// as is, so 7 stays "7".
        /// </summary>
        protected string Get12Str( int hourInt )
        {
            if( !twentyFourHourClock )
            {
                if( hourInt == 0 )
                {
                    hourInt = 12;
                }
                else if( hourInt > 12 )
                {
                    hourInt -= 12;
                }
            }

            string hourStr = hourInt.ToString();

            if( !twentyFourHourClock )
            {
                if( hourStr.Length < 2 )
                {
                    hourStr = " " + hourStr;
                }
            }

            return hourStr;
        }

        /// <summary>
        /// Pads a one-character minute or second with a leading zero, so "5" becomes "05"; longer
        /// strings pass through unchanged.
        /// </summary>
        protected string Get60Str( string minStr )
        {
            if( minStr.Length < 2 )
            {
                minStr = "0" + minStr;
            }

            return minStr;
        }

        /// <summary>
        /// The dot is always drawn: lit in the text colour when the alarm is armed, and in the dim
        /// back colour otherwise.
        /// </summary>
        void DrawAlarmDot( bool isSet, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
        {
            BitmapFont font = LowGame.fonts[(int)fontEnumNumbers];

            if( isSet )
            {
                DrawScreenStr( font, periodStr, textColor, 1.0f,
                    alarmSetJointId, graphics, ddraw, camInfo );
            }
            else
            {
                DrawScreenStr( font, periodStr, textColorBack, 1.0f,
                    alarmSetJointId, graphics, ddraw, camInfo );
            }
        }


        /// <summary>
        /// Works like DrawAlarmDot but at the PM joint, and is lit for PM.
        /// </summary>
        void DrawPMDot( bool isSet, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
        {
            BitmapFont font = LowGame.fonts[(int)fontEnumNumbers];

            if( isSet )
            {
                DrawScreenStr( font, periodStr, textColor, 1.0f,
                    pmJointId, graphics, ddraw, camInfo );
            }
            else
            {
                DrawScreenStr( font, periodStr, textColorBack, 1.0f,
                    pmJointId, graphics, ddraw, camInfo );
            }
        }

        /// <summary>
        /// Draws the current time: hour, colon, minutes, optional seconds at the smaller scale, the
        /// ALM and PM labels when enabled, and both dots. currPM comes from the 24-hour value, so
        /// 12:00 counts as PM.
        /// </summary>
        protected void DrawNumbers( GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
        {
            float hour = currTime.Hour;
            float min = currTime.Minute;

            BitmapFont font = LowGame.fonts[(int)fontEnumNumbers];
            BitmapFont wordFont = LowGame.fonts[(int)fontEnumWords];

            string hourStr = Get12Str( (int)hour );
            hourStr = RemoveOnes( hourStr );
            DrawScreenStr( font, hourStr, textColor, 1.0f,
                hourJointId, graphics, ddraw, camInfo );

            DrawScreenStr( font, colonStr, textColor, 1.0f,
                colonJointId, graphics, ddraw, camInfo );

            string minStr = ( min ).ToString();

            minStr = Get60Str( minStr );
            minStr = RemoveOnes( minStr );

            DrawScreenStr( font, minStr, textColor, 1.0f,
                minuteJointId, graphics, ddraw, camInfo );

            if( showSeconds )
            {
                string secStr = ( currTime.Second ).ToString();

                secStr = Get60Str( secStr );
                secStr = RemoveOnes( secStr );

                DrawScreenStr( font, secStr, textColor, secondScale,
                    secondJointId, graphics, ddraw, camInfo );
            }

            if( showAlmName )
            {
                DrawScreenStr( wordFont, almStr, Vector2.Zero, textRimOffset, textColor, 1.0f,
                    alarmSetTextJointId, graphics, ddraw, camInfo );
            }

            DrawAlarmDot( alarmIsSet, graphics, ddraw, camInfo );

            if( showPMName )
            {
                DrawScreenStr( wordFont, pmStr, Vector2.Zero, textRimOffset, textColor, 1.0f,
                    pmTextJointId, graphics, ddraw, camInfo );
            }

            currPM = ( currTime.Hour >= 12 );

            DrawPMDot( currPM, graphics, ddraw, camInfo );
        }

        public override void Draw( GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
        {
            Joint wallJoint;

            // The wall tint is set before base.Draw so the blink shows in this frame: white while
            // alarmDrawTime is positive, and black otherwise or when no alarm is tripped. During
            // alarm editing the tint is left as it was.
            if( !alarmTimeBeingSet )
            {
                if( alarmWasTripped )
                {
                    wallJoint = GetJoint( wallJointId );
                    if( alarmDrawTime > 0 )
                    {
                        wallJoint.drawInfo.tint = Vector3.One;
                    }
                    else
                    {
                        wallJoint.drawInfo.tint = Vector3.Zero;
                    }
                }
                else
                {
                    wallJoint = GetJoint( wallJointId );
                    wallJoint.drawInfo.tint = Vector3.Zero;
                }
            }

            //------   Get Current Hours And Time

            base.Draw( graphics, ddraw, camInfo );

            // The model is already drawn by base.Draw at this point, so all text lands on top of
            // it.
            Quad.SetEffectPassOff( graphics );

            BitmapFont font = LowGame.fonts[(int)fontEnumNumbers];
            BitmapFont wordFont = LowGame.fonts[(int)fontEnumWords];

            // In the editor the alarm hour and truncated minute are shown with a blinking colon,
            // and the PM dot follows alarmPM.
            if( alarmTimeBeingSet )
            {
                string hourStr = Get12Str( (int)alarmHour );
                hourStr = RemoveOnes( hourStr );
                DrawScreenStr( font, hourStr, textColor, 1.0f,
                    hourJointId, graphics, ddraw, camInfo );

                if( colonDrawTime > 0 )
                {
                    DrawScreenStr( font, colonStr, textColor, 1.0f,
                        colonJointId, graphics, ddraw, camInfo );
                }

                int intMin = (int)alarmMinute;
                string minStr = intMin.ToString();


                minStr = Get60Str( minStr );
                minStr = RemoveOnes( minStr );
                DrawScreenStr( font, minStr, textColor, 1.0f,
                    minuteJointId, graphics, ddraw, camInfo );

                if( showPMName )
                {
                    DrawScreenStr( wordFont, pmStr, Vector2.Zero, textRimOffset, textColor, 1.0f,
                        pmTextJointId, graphics, ddraw, camInfo );
                }

                DrawPMDot( alarmPM, graphics, ddraw, camInfo );

                if( showAlmName )
                {
                    DrawScreenStr( wordFont, almStr, Vector2.Zero, textRimOffset,
                        textColor, 1.0f, alarmSetTextJointId, graphics, ddraw, camInfo );
                }
                DrawAlarmDot( alarmIsSet, graphics, ddraw, camInfo );
            }
            else
            {
                DrawNumbers( graphics, ddraw, camInfo );
            }

            Quad.PostDrawStringReset( graphics );
        }




    }
}
