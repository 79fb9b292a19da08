/*
 * Game object whose TurnOn and TurnOff do nothing unless a subclass overrides them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Low;

public class MenuBase : GameObj
{
    public virtual void TurnOn()
    {
    }

    public virtual void TurnOff()
    {
    }
}
