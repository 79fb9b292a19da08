/*
 * A TBox that acts as a key-bound toggle: while Active, each new press of selectKey flips ON and
 * PostUpdate returns true so the caller knows the state changed, otherwise false. Draw renders the
 * box as the base does and, while ON and exclusiveOn, also draws the box text beside the mouse,
 * offset by 6 on both axes and converted from HUD to screen coordinates. The effect pass is turned
 * off before that string is drawn and reset after it, and this bracketing must stay paired.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

public class ChangeBox : TBox {
    private static float drawMouseTextOfs = 6f;
    protected Keys selectKey;
    protected LowGame editor;

    private static Vector3 mouseTextColor = new Vector3( 1f, 1f, 1f );

    public bool sceneUpdate = true;
    public bool exclusiveOn = true;

    public ChangeBox( LowGame newEditor, string newText, Keys newKey, Vector2 newPos, Vector3 newColor, BitmapFont newFont, BEffect newSquare ) : base( newText, newPos, newColor, newFont, newSquare ) {
        editor = newEditor;
        selectKey = newKey;
        onCallback = null;
    }

    public override bool PostUpdate( GameMouse gameMouse ) {
        bool retBool = false;

        if ( Active ) {
            if ( editor.NewKeyPressed( selectKey ) ) {
                if ( !ON ) {
                    ON = true;
                }
                else {
                    ON = false;
                }
                retBool = true;
            }
        }
        
        return retBool;
    }

    public override void Draw( GraphicsDeviceManager graphics, GameMouse gameMouse ) {
        base.Draw( graphics, gameMouse );
        if ( ON && exclusiveOn ) {
            Vector2 messagePos = new Vector2( gameMouse.pos.X + drawMouseTextOfs, gameMouse.pos.Y + drawMouseTextOfs );
            editor.ConvertHudFontToScreen( ref messagePos );
            Color mouseColor = new Color( mouseTextColor );
            
            Quad.SetEffectPassOff( graphics );
            font.DrawStringShadowed( text, messagePos, mouseColor, 0.0f, 1.0f, Vector2.Zero );
            Quad.PostDrawStringReset( graphics );
        }
    }
}
