/*
 * A hand clock drawn with the daisy node. It clears allowLowResShrink after base.Initialize, so
 * the base default is overridden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

[LevEditClass]
public class DaisyClock : HandClock
{
    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\daisy";
        allowLowResShrink = false;
    }
}
