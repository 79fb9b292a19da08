/*
 * Wraps XNA mouse polling for the game. Held checks read the live state, while pressed, released
 * and scroll checks compare it with a snapshot taken in the constructor and again in PostUpdate.
 * PostUpdate must therefore run once per frame after the game has read input, or the edge checks
 * keep reporting the same transition. The static flipButtons swaps left and right for the non-Abs
 * left/right queries, and the middle-button queries ignore it. Draw renders a bordered cursor
 * square at pos through a shared BEffect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

public class GameMouse
{
	private Vector3 color = new Vector3(1,1,1);
	
	private BEffect cursor;
	
	public Vector2 oldPos;
	/// <summary>
	/// This class never writes pos; callers set it before Draw.
	/// </summary>
	public Vector2 pos;
	public Vector2 halfSize = new Vector2(4,4);

	private MouseState oldState;
	
	public static bool flipButtons = false;
	
	public GameMouse (BEffect newCursor)
	{
		cursor = newCursor;
		
		oldState = Mouse.GetState();
	}

	public static Vector2 MouseScreenPos (GraphicsDeviceManager graphics)
	{
		MouseState ms = Mouse.GetState();

		// Converts window pixels (origin at top-left, Y down) to coordinates centred on the
		// viewport with Y up. On an 800x600 viewport, pixel (0,0) becomes (-400,300) and pixel
		// (400,300) becomes (0,0).
		return new Vector2(-0.5f * graphics.GraphicsDevice.Viewport.Width + ms.X,
		                   0.5f * graphics.GraphicsDevice.Viewport.Height - ms.Y);
	}
	
	// Should run before game update.
	public void Update (GraphicsDeviceManager graphics)
	{
	}
	
	// Should run after game update.
	public void PostUpdate (GraphicsDeviceManager graphics)
	{
		oldState = Mouse.GetState();
	}
	
	private bool ButtonPressed (ButtonState bState, ButtonState oldState)
	{
		// True only when the button went from released to pressed since the oldState snapshot.
		return bState == ButtonState.Pressed && (bState != oldState);
	}
	
	private bool ButtonReleased (ButtonState bState, ButtonState oldState)
	{
		return bState == ButtonState.Released && (bState != oldState);
	}
	
	/// <summary>
	/// Ignores flipButtons, unlike LeftHeld.
	/// </summary>
	public bool LeftHeldAbs ()
	{
		if (Mouse.GetState().LeftButton == ButtonState.Pressed) {
			return true;
		}
		return false;
	}
	
	public bool RightHeldAbs ()
	{
		if (Mouse.GetState().RightButton == ButtonState.Pressed) {
			return true;
		}
		return false;
	}
	
	public bool LeftHeld ()
	{
		if (!flipButtons) {
			if (Mouse.GetState().LeftButton == ButtonState.Pressed) {
	               return true;
	        }
		} else {
            if (Mouse.GetState().RightButton == ButtonState.Pressed) {
                return true;
            }
		}
        return false;
	}
	
	public bool RightHeld ()
	{
        if (!flipButtons)
        {
            if (Mouse.GetState().RightButton == ButtonState.Pressed) {
                return true;
            }
		} else {
            if (Mouse.GetState().LeftButton == ButtonState.Pressed) {
                return true;
            }		
		}
        return false;
	}
	
	public bool LeftPressed ()
	{
        if (!flipButtons)
        {
            if (ButtonPressed(Mouse.GetState().LeftButton, oldState.LeftButton)) {
                return true;
            }
		} else {
            if (ButtonPressed(Mouse.GetState().RightButton, oldState.RightButton)) {
                return true;
            }
		}
		
		return false;
	}

	public bool LeftReleased ()
	{
        if (!flipButtons)
        {
            if (ButtonReleased(Mouse.GetState().LeftButton, oldState.LeftButton)) {
                return true;
            }
		} else {
            if (ButtonReleased(Mouse.GetState().RightButton, oldState.RightButton)) {
                return true;
            }
		}
		return false;
	}
	
	public bool RightPressed ()
	{
        if (!flipButtons)
        {
            if (ButtonPressed(Mouse.GetState().RightButton, oldState.RightButton)) {
                return true;
            }
		} else {
            if (ButtonPressed(Mouse.GetState().LeftButton, oldState.LeftButton)) {
               return true;
            }		
		}
		
		return false;
	}

	public bool MiddlePressed ()
	{
        if (ButtonPressed(Mouse.GetState().MiddleButton, oldState.MiddleButton)) {
            return true;
        }	
		
		return false;
	}
	
	public bool MiddleHeld ()
	{
		if (Mouse.GetState().MiddleButton == ButtonState.Pressed) {
			return true;
		}
		return false;
	}

	public bool MiddleReleased ()
	{
		if (ButtonReleased(Mouse.GetState().MiddleButton, oldState.MiddleButton)) {
			return true;
		}
		return false;
	}

	public int ScrollWheel ()
	{
		// ScrollWheelValue is cumulative, so this returns the change since the last snapshot.
		return (Mouse.GetState().ScrollWheelValue - oldState.ScrollWheelValue);
	}
	
	public void Draw (GraphicsDeviceManager graphics)
	{
		// Outer Black Square // Shadow
		cursor.HalfSize = new Vector2(halfSize.X + 1, halfSize.Y + 1);
		// The black square is one unit larger on each side and is drawn first, so the fill drawn
		// over it leaves a one-unit outline. The shared cursor effect keeps the fill size and
		// colour after this call.
		cursor.color = new Vector3(0,0,0);
		cursor.Draw(graphics, pos, 1.0f);
		
		cursor.HalfSize = halfSize;
		cursor.color = color;
		cursor.Draw(graphics, pos, 1.0f);
	}
}
