/*
 * A hand clock that uses the pocket draw node and a clockTiltAngle of -0.5. Both are set after
 * base.Initialize, so they override the base defaults.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

[LevEditClass]
public class GnarlyClock : HandClock
{
    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\pocket";
        clockTiltAngle = -0.5f;
    }
}
