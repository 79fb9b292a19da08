/*
 * Shows a message box for a limited time: assigning ShowString replaces the text and restarts a
 * 2000 countdown, Update subtracts each step passed to it, and Draw renders the box only while
 * time remains, in whatever units callers use for that step.
 */
using Microsoft.Xna.Framework;

public class GameConsole {
    private static float defaultShowTime = 2000f;
    private float showTime;

    private Vector2 pos;

    private TBox box;

    public string ShowString {
        get { return box.Text; }
        set {
            box.Text = value;
            showTime = defaultShowTime;
        }
    }

    public GameConsole( Vector2 newPos, Vector3 newColor, BitmapFont newFont, BEffect newSquare ) {
        pos = newPos;
        box = new TBox( string.Empty, newPos, newColor, newFont, newSquare );
    }

    public void Draw( GraphicsDeviceManager graphics, DebugDraw ddraw ) {
        if ( showTime > 0.0f ) {
            box.Draw( graphics, null );
        }
    }

    public void Update( float timeStep ) {
        if ( showTime > 0.0f ) {
            showTime -= timeStep;
        }
    }
}
