/*
 * Wraps a SpriteFont to measure text and to draw it plain, with a darker offset shadow, or with an
 * offset rim, all through one static sprite batch shared by every instance. InitSpriteBatch has to
 * run before any draw, because each draw calls Begin and End on that shared batch. The shorter
 * overloads fill in values and pass down to the longer ones: angle 0, scale 1, an origin at half
 * the measured text size so that pos is the centre, and a background colour made from the text
 * colour. MeasureString also keeps the height of the last non-empty text as LineHeight.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class BitmapFont
{
	private SpriteFont font;

    /// <summary>
    /// Stays 1 until MeasureString first sees non-empty text.
    /// </summary>
    private float lineHeight = 1.0f;

    public float LineHeight
    {
        get
        {
            return lineHeight;
        }
    }
    public static Vector2 defaultShadowOffset = new Vector2(2.0f, 2.0f);
    public static Vector2 whiteRimOffset = new Vector2(-1.0f, 0.0f);
    public static Vector2 defaultRimOffset = new Vector2(-4.0f, 0.0f);
    public static Color defaultRimColor = Color.White;

	/// <summary>
	/// Stays null until InitSpriteBatch runs, and is then shared by all fonts.
	/// </summary>
	private static SpriteBatch fontSpriteBatch = null;
	
	public BitmapFont (SpriteFont newFont)
	{
		font = newFont;
	}
	
	/// <summary>
	/// Returns only the width and updates LineHeight as a side effect.
	/// </summary>
	public float MeasureString (string checkText)
	{
		Vector2 textSize = font.MeasureString(checkText);
        // If the checkText is empty, use previous point height size.
        if (checkText != "") lineHeight = textSize.Y;
		return textSize.X;
	}

    public Vector2 MeasureStringSizes(string checkText)
    {
        return font.MeasureString(checkText);
    }

	private SpriteFont Font
	{
		get {
			return font;
		}
	}
	
	// Create Sprite Batching if it doesn't exist.
	public static void InitSpriteBatch (GraphicsDevice graphics)
	{
		// The null check makes repeat calls harmless, and a later call with another device keeps
		// the first batch.
		if (fontSpriteBatch == null) {
			fontSpriteBatch = new SpriteBatch(graphics);
		}
	}
	
	public void DrawString (string text, Vector2 pos, Color color, float angle, float scale)
	{
		// Origin is half the text size, so pos is the text centre.
		DrawString(text, pos, color, angle, scale, 0.5f * font.MeasureString(text));
	}
	
	public void DrawString(string text, Vector2 pos, Color color, float angle, float scale, Vector2 origin)
	{
		// Each call has its own Begin and End, so every plain string is flushed on its own.
		fontSpriteBatch.Begin();
		fontSpriteBatch.DrawString(font, text, pos, color, angle, origin, scale, SpriteEffects.None, 0.5f);
		fontSpriteBatch.End();
	}
	
	public void DrawString (string text, Vector2 pos, Color color)
	{
		DrawString(text, pos, color, 0.0f, 1.0f);
	}
	
	public void DrawStringShadowed (string text, Vector2 pos, Color color, Color backColor,
	                                float angle, float scale, Vector2 origin, Vector2 shadowOffset)
	{
		// Both passes share one Begin and End, so the shadow and text go out in a single batch.
		fontSpriteBatch.Begin();
		// The shadow is drawn first so the main text covers it.
		fontSpriteBatch.DrawString(font, text, pos + shadowOffset, backColor, angle, origin, scale, SpriteEffects.None, 0.5f);
		fontSpriteBatch.DrawString(font, text, pos, color, angle, origin, scale, SpriteEffects.None, 0.5f);
		fontSpriteBatch.End();
	}
	
	public void DrawStringShadowed (string text, Vector2 pos, Color color, float angle, float scale, Vector2 origin)
	{
		Color backCol;
		
		if (color.A != 255) {
			// The shadow is the colour at a quarter brightness; e.g. red 200 gives 50, and alpha
			// carries over when not opaque.
			backCol = new Color((byte)(color.R / 4), (byte)(color.G / 4), (byte)(color.B / 4), color.A);
		} else {
			// Alpha here is 255, the same value color.A holds, so both branches give the same
			// alpha.
			backCol = new Color((byte)(color.R / 4), (byte)(color.G / 4), (byte)(color.B / 4));
		}

		// The shadow sits 2 pixels right and 2 down, since SpriteBatch Y grows downward.
		DrawStringShadowed(text, pos, color, backCol, angle, scale, origin, defaultShadowOffset);
	}
	
	public void DrawStringShadowed (string text, Vector2 pos, Color color, float angle, float scale)
	{
		DrawStringShadowed(text, pos, color, angle, scale, 0.5f * font.MeasureString(text));
	}
	
	public void DrawStringShadowed (string text, Vector2 pos, Color color)
	{
		DrawStringShadowed(text, pos, color, 0, 1.0f);
	}
	
	public void DrawStringRimmed (string text, Vector2 pos, Color color, Color backColor,
	                                float angle, float scale, Vector2 origin, Vector2 rimOffset)
	{
		fontSpriteBatch.Begin();
		
		Color col = defaultRimColor;
		Color backCol;
		
		if (color.A != 255) {
			backCol = new Color(col.R, col.G, col.B, color.A);
		} else {
			backCol = new Color(col.R, col.G, col.B);
		}

		// The rim is drawn with backColor; backCol computed above is not passed to the draw.
		fontSpriteBatch.DrawString(font, text, pos + rimOffset, backColor, angle, origin, scale, SpriteEffects.None, 0.5f);
		// The main text is drawn after the rim so it covers the rim copy.
		fontSpriteBatch.DrawString(font, text, pos, color, angle, origin, scale, SpriteEffects.None, 0.5f);
		fontSpriteBatch.End();
	}

	public void DrawStringRimmed (string text, Vector2 pos, Color color, float angle, float scale, Vector2 origin)
	{
		Color backCol;
		
		if (color.A != 255) {
			backCol = new Color((byte)(color.R / 4), (byte)(color.G / 4), (byte)(color.B / 4), color.A);
		} else {
			backCol = new Color((byte)(color.R / 4), (byte)(color.G / 4), (byte)(color.B / 4));
		}

		// With defaultRimOffset the rim copy sits 4 pixels left of pos, in screen units whatever
		// the scale.
		DrawStringRimmed(text, pos, color, backCol, angle, scale, origin, defaultRimOffset);
	}

	public void DrawStringRimmed (string text, Vector2 pos, Color color,
	                                float angle, float scale)
	{
		DrawStringRimmed(text, pos, color, angle, scale, 0.5f * font.MeasureString(text));
	}
	
	public void DrawStringRimmed (string text, Vector2 pos, Color color)
	{
		DrawStringRimmed(text, pos, color, 0, 1.0f);
	}
}
