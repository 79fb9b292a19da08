/*
 * Shows a quit confirmation built from TBox pieces: a "Really Quit?" box with Accept and Cancel
 * boxes stacked beneath it. Start clears both choices and turns the dialog on. Each Update passes
 * the mouse to all three boxes and turns the dialog off once Cancel is on. Accept only sets
 * Accepted, which the caller reads. Child positions are assigned in Draw, so updates in a frame
 * use the positions from the previous draw.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public class QuitBox : TBox
{
	private static float subY = -30;
	
	private TBox acceptBox;
	private TBox cancelBox;
	
	public bool Accepted
	{
		get{
			if (acceptBox.ON == true) {
				return true;
			}
			return false;
		}
	}
	
	public bool Cancelled
	{
		get{
			if (cancelBox.ON == true) {
				return true;
			}
			return false;
		}
	}
	
	public QuitBox(Vector2 newPos, Vector3 newColor, BitmapFont newFont, BitmapFont subFont, BEffect newSquare) : 
		   base("Really Quit?", newPos, newColor, newFont, newSquare)
	{
		acceptBox = new TBox("Accept", new Vector2(), TBox.buttonColor, subFont, newSquare);
		cancelBox = new TBox("Cancel", new Vector2(), TBox.buttonColor, subFont, newSquare);
		
		Child = acceptBox;
		cancelBox.Parent = this;
	}
	
	public void Start ()
	{
		acceptBox.ON = false;
		cancelBox.ON = false;
		ON = true;
	}
	
	public void End ()
	{
		ON = false;
	}
	
	public override bool Update(GameMouse gameMouse)
	{
		base.Update(gameMouse);
		acceptBox.Update(gameMouse);
		cancelBox.Update(gameMouse);
		
		if (cancelBox.ON == true) {
			End();
		}

		// Always false; callers read the outcome through Accepted and Cancelled.
		return false;
	}
	
	public override void Draw(GraphicsDeviceManager graphics, GameMouse gameMouse)
	{
		base.Draw(graphics, gameMouse);
		
		acceptBox.Pos = new Vector2(Pos.X, Pos.Y + subY);
		acceptBox.Draw(graphics, gameMouse);
		
		cancelBox.Pos = new Vector2(acceptBox.Pos.X, acceptBox.Pos.Y + subY);
		cancelBox.Draw(graphics, gameMouse);
	}
}
