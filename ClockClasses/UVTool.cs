/*
 * Edits a texture-coordinate rectangle, held as uvMin, uvMax and uvAngle, and draws it over a
 * preview of the texture. UpdateInput handles at most one key action per call (Escape closes the
 * tool, Home resets to the full texture, Enter or the middle button sets AcceptUVs for the caller,
 * arrows mirror or rotate) and otherwise falls through to MoveUV, where left drag moves uvMin and
 * right drag moves uvMax. ApplyChange copies the current values into a selected node, which must
 * be a Quad. LoadTexture must run before Draw can show the preview, since Draw skips it while
 * uvTexture is null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

public class UVTool {
    private static float uvTextureSize = 425f;
    /// <summary>
    /// At zoom 1 a 100-pixel mouse move changes a coordinate by 0.1.
    /// </summary>
    private static float uvMouseScale = 0.001f; // UV amount per pixel

	private static float boxFrameLength = 8f;
	private static float boxFrameWidth = 2f;
    
    private TBox box;
    public TBox Box {
        get { return box; }
    }
    public bool ON {
        get { return box.ON; }
        set { box.ON = value; }
    }
    private BEffect uvTexture;
    public Vector2 uvMin = Vector2.Zero;
    public Vector2 uvMax = Vector2.One;
    public float uvAngle;

    public LowGame editor;

    public UVTool( LowGame newEditor, Vector2 boxPos, Vector3 newColor, BitmapFont newFont, BEffect newSquare ) {
        editor = newEditor;
        box = new TBox( "UV", boxPos, TBox.buttonColor, newFont, newSquare );
    }

    public void Reset() {
        box.ON = false;
    }

    public void LoadTexture( string newTextureName, ContentManager contentMan ) {
        uvTexture = new BEffect();
        uvTexture.InitGraphics( editor.graphics, contentMan, newTextureName, editor.worldMatrix, editor.viewMatrix, editor.projectionMatrix );
        uvTexture.Pos = Vector2.Zero;
        // Half of uvTextureSize on each axis, so the preview spans 425 pixels across, matching
        // the UV-to-pixel scale used in Draw.
        uvTexture.HalfSize = new Vector2( uvTextureSize * 0.5f, uvTextureSize * 0.5f );
    }

    public bool ApplyChange( AnimNode node, GameMouse gameMouse ) {
        bool retBool = false;
        if ( node != null && node.Selected ) {
            // The cast throws InvalidCastException if the selected node is not a Quad.
            Quad quadNode = (Quad)node;
            quadNode.uvMin = uvMin;
            quadNode.uvMax = uvMax;
            quadNode.uvAngle = uvAngle;
            retBool = true;
        }
        return retBool;
    }

    public bool UpdateInput( GameMouse gameMouse, bool mouseInWorkScene, ref bool AcceptUVs ) {
        // Each branch returns at once, so one call performs a single action and Escape takes
        // precedence over every later key.
        if ( editor.NewKeyPressed( Keys.Escape ) ) {
            box.ON = false;
            return true;
        }

        if ( editor.NewKeyPressed( Keys.Home ) ) {
            uvMax = Vector2.One;
            uvMin = Vector2.Zero;
            uvAngle = 0f;
            return true;
        }

        if ( editor.NewKeyPressed( Keys.Enter ) || gameMouse.MiddlePressed() ) {
            // AcceptUVs is only ever set to true here, so the caller must clear it after acting on
            // it.
            AcceptUVs = true;
            return true;
        }

        // Mirror

        if( editor.NewKeyPressed( Keys.Left ) ) {
            // Swapping the X values mirrors the mapping horizontally about its center: min X 0.2
            // and max X 0.8 become 0.8 and 0.2.
            float temp = uvMax.X;
            uvMax.X = uvMin.X;
            uvMin.X = temp;
            return true;
        }

        if ( editor.NewKeyPressed( Keys.Up ) ) {
            float temp = uvMax.Y;
            uvMax.Y = uvMin.Y;
            uvMin.Y = temp;
            return true;
        }



        // UV Rotate    
        if ( editor.NewKeyPressed( Keys.Right ) || editor.NewKeyPressed( Keys.Down ) ) {
            float angleStep = MathHelper.PiOver2;
            // If Right and Down are both newly pressed, Down wins and the turn is negative.
            if ( editor.NewKeyPressed( Keys.Down ) ) {
                angleStep = -angleStep;
            }
            // Halves may be negative after a mirror; the center is kept, and the absolute halves,
            // turned back by the old angle, are rotated by the new one, so a mirror is lost by
            // rotating. Example: min (0,0), max (1,1), angle +90 degrees gives min (1,0), max
            // (0,1) around center (0.5,0.5).
            Vector2 halfSizes = ( ( uvMax - uvMin ) * 0.5f );
            Vector2 oldHalfCenter = ( uvMin + halfSizes );
            halfSizes = MathHelp.RotateVector( halfSizes, -uvAngle );
            uvAngle += angleStep;
            Vector2 halfSizesAbs = new Vector2( Math.Abs( halfSizes.X ), Math.Abs( halfSizes.Y ) );
            uvMin = ( MathHelp.RotateVector( halfSizesAbs, uvAngle + MathHelper.Pi ) + oldHalfCenter );
            uvMax = ( MathHelp.RotateVector( halfSizesAbs, uvAngle) + oldHalfCenter );

            return true;
        }

        return MoveUV( gameMouse, mouseInWorkScene );
    }

    private void LimitUV( ref Vector2 uvVec ) {
        // Clamps each component to 0 to 1, so (1.2, -0.1) becomes (1, 0); only MoveUV uses it, so
        // mirror and rotate results are not clamped.
        if ( uvVec.X < 0.0f ) {
            uvVec.X = 0.0f;
        }
        if ( uvVec.Y < 0.0f ) {
            uvVec.Y = 0.0f;
        }
        if ( uvVec.X > 1.0f ) {
            uvVec.X = 1.0f;
        }
        if ( uvVec.Y > 1.0f ) {
            uvVec.Y = 1.0f;
        }
    }

    public bool MoveUV( GameMouse gameMouse, bool mouseInWorkScene ) {
        bool retBool = false;
        if ( mouseInWorkScene ) {

            bool movedL = gameMouse.LeftHeldAbs();
            bool movedR = gameMouse.RightHeldAbs();
            // Dividing by zoom shrinks the change per screen pixel as zoom rises: at zoom 2 a
            // 100-pixel move gives 0.05.
            Vector2 dragVec = uvMouseScale * ( gameMouse.pos - gameMouse.oldPos ) / editor.camInfo.Zoom;
            dragVec.Y = -dragVec.Y; // Opengl inverts UV coordinates
            // The zero test keeps a held but still mouse from reporting a change; holding both
            // buttons moves both corners and so slides the whole rectangle.
            if ( movedL && dragVec != Vector2.Zero ) {
                retBool = true;
                uvMin += dragVec;
                LimitUV( ref uvMin );
            }
            if ( movedR && dragVec != Vector2.Zero ) {
                retBool = true;
                uvMax += dragVec;
                LimitUV( ref uvMax );
            }
        }
        return retBool;
    }

    public bool RotateUV( GameMouse gameMouse ) {
        bool retBool = false;
        bool movedL = gameMouse.LeftHeld();
        Vector2 dragVec = ( gameMouse.pos - gameMouse.oldPos ) / editor.camInfo.Zoom;
        if ( movedL ) {
            retBool = true;
        }
        return retBool;
    }

    public void Draw( GraphicsDeviceManager graphics, GameMouse gameMouse, DebugDraw ddraw ) {
        box.Draw( graphics, gameMouse );
        if ( box.ON && uvTexture != null ) {
            // The gray square takes the texture's size and position and is drawn first, so the
            // texture lands over it.
            LowGame.colorSquare.color = new Vector3( 0.5f, 0.5f, 0.5f );
            LowGame.colorSquare.HalfSize = uvTexture.HalfSize;
            LowGame.colorSquare.Pos = uvTexture.Pos;
            LowGame.colorSquare.Draw( graphics, Vector2.Zero, 1f );
            uvTexture.Draw( graphics, Vector2.Zero, 1f );

            Vector2 newMin = uvMin;
            // Y is negated before mapping to the preview: for the full range, min (0,0) and max
            // (1,1) give halfSizes (0.5,-0.5), and the center becomes (0.5,-0.5) × 425 −
            // (212.5,-212.5) = (0,0), the preview's center.
            newMin.Y = -newMin.Y;
            Vector2 newMax = uvMax;
            newMax.Y = -newMax.Y;
            Vector2 halfSizes = 0.5f * ( newMax - newMin );
            Vector2 halfTexture = new Vector2( uvTextureSize * 0.5f, -uvTextureSize * 0.5f );
            Vector2 uvCenterFix = ( (halfSizes + newMin) * uvTextureSize - halfTexture );
            ddraw.DrawScreenRect( uvCenterFix, halfSizes.X * uvTextureSize, halfSizes.Y * uvTextureSize, 0f, Vector3.One );

            // Corner markers are short bars 8 long and 2 wide: at newMin they extend toward +X and
            // −Y, at newMax toward −X and +Y, so for the full range both point into the rectangle.
            ddraw.DrawScreenRect( ( newMin ) * uvTextureSize - halfTexture + Vector2.UnitX * (0.5f * boxFrameLength), boxFrameLength, boxFrameWidth, 0f, Vector3.UnitX );
            ddraw.DrawScreenRect( ( newMin ) * uvTextureSize - halfTexture - Vector2.UnitY * ( 0.5f * boxFrameLength ), boxFrameWidth, boxFrameLength, 0f, Vector3.UnitX );

            ddraw.DrawScreenRect( ( newMax ) * uvTextureSize - halfTexture - Vector2.UnitX * ( 0.5f * boxFrameLength ), boxFrameLength, boxFrameWidth, 0f, Vector3.UnitX );
            ddraw.DrawScreenRect( ( newMax ) * uvTextureSize - halfTexture + Vector2.UnitY * ( 0.5f * boxFrameLength ), boxFrameWidth, boxFrameLength, 0f, Vector3.UnitX );
            // Outlines the whole preview: half size 212.5 around the origin, where LoadTexture
            // placed the texture.
            ddraw.DrawScreenRect( Vector2.Zero, uvTextureSize * 0.5f, uvTextureSize * 0.5f, 0f, Vector3.One );
        }
    }

    public void Update( GraphicsDeviceManager graphics, GameMouse gameMouse ) {
        // Only the box is updated here; editing happens in UpdateInput, which the caller must
        // invoke separately.
        box.Update( gameMouse );
    }
}
