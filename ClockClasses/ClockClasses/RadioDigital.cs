/*
 * A smaller digital clock that uses its own model and the small digit font, hides the seconds and
 * the PM and ALM labels, and starts in green after loading. Changing the text colour also tints a
 * number-backing joint and forces the animation to refresh.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EHelp;
using ClockClasses;

namespace ClockClasses
{
    [LevEditClass]
    public class RadioDigital : DigitalClock
    {
        static int numberBackJointId = 304;

        public override void Initialize( Level newLevel, Vector2 startPos, string objName )
        {
            base.Initialize( newLevel, startPos, objName );

            drawNodeName = "clocks\\radiodigital";
            fontEnumNumbers = MidGame.FontNames.CRYSTAL_SMALL;
            showSecondsAllowed = false;
            showSeconds = false;
            showPMName = false;
            showAlmName = false;
        }


        public override void PostLoad()
        {
            base.PostLoad();

            ToggleTextColor();
        }

        public override void SetTextColor( Vector3 frontColor, Vector3 backColor )
        {

            base.SetTextColor( frontColor, backColor );

            Joint backJoint = GetJoint( numberBackJointId );
            // A green front colour (0,1,0) gives a tint of (-1,0,-1).
            backJoint.Tint = -( Vector3.One - frontColor );

            ForceAnimRefresh( updateThreadIndex );
        }



    }
}
