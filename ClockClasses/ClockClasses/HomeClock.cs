/*
 * A level-editor hand clock that differs from its base class only in the draw node it loads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EHelp;
using ClockClasses;


namespace ClockClasses
{
    [LevEditClass]
    public class HomeClock : HandClock
    {
        public override void Initialize( Level newLevel, Vector2 startPos, string objName )
        {
            base.Initialize( newLevel, startPos, objName );

            // Assigned after base initialization so it replaces any draw node name the base sets.
            drawNodeName = "clocks\\homeclock";
        }

    }
}
