/*
 * A TBox labelled with the given text, position, color, font and effect that also keeps the
 * AnimNode it was made for, with autoExpand switched on.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class AnimNodeBox : TBox
{
	public AnimNode node;
	public AnimNodeBox(AnimNode newNode, string newText, Vector2 newPos, Vector3 newColor, 
			BitmapFont newFont, BEffect newSquare)
		: base(newText, newPos, newColor, newFont, newSquare)
	{
		node = newNode;
		autoExpand = true;
	}
}
