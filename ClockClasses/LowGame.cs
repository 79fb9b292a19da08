/*
 * Base game class holding state that game and editor code share: fixed-size byte buffers, a static
 * bitmap font table, camera and view matrices, keyboard snapshots and a millisecond clock. The
 * constructor sizes the font table and allocates one buffer per BYTE_ARRAYS slot from
 * byteArrayMaxes, then sets up JointSpaceInfo and CollExtents statics. Most virtual members return
 * a default (false, null, 1 or nothing) for subclasses to override. AddFont needs fontContentMan
 * and the graphics device ready, and NewKeyPressed needs the caller to fill pressedKeys and
 * oldPressedKeys each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class LowGame : Game
{

    public static float HD_res_ratio = 1.0f;
    public static float default_res_ratio = 0.75f;

    public GraphicsDeviceManager graphics;
    public static float resHeightMult = 1.0f;
    public static float resMinHeight = 480;
    public static float fontResMult = 0.43f;

    public Matrix worldMatrix;
    public Matrix viewMatrix;
    public Matrix projectionMatrix;

    public FileMan fileMan;

    static int meg = 1024 * 1024;

    /// <summary>
    /// Entries line up with BYTE_ARRAYS by index, so LEVEL gets 2 * 1048576 = 2097152 bytes and
    /// each other slot gets 1048576; the constructor reads one entry per slot, so this array must
    /// have at least BYTE_ARRAYS.MAX entries.
    /// </summary>
    static int[] byteArrayMaxes =
    {
        meg, meg, meg, 2 * meg, meg
    };

    public static int maxThreads = 4;

    public static int loadingThreadIndex = 3;
    public static int loadingProcessorIndex = 5;

    public static int editorThreadIndex = 0;

    public static string contentBaseFolder = "Content";

    public static string mainGameName = "Game";

    public static ContentManager specialContentMan = null;

    public static ContentManager fontContentMan = null;

    public ByteArray[] byteArrays;

    public DebugDraw debugDraw;

    protected bool graphicsContentLoaded;

    public static bool useBasicEffect = true;

    /// <summary>
    /// Volatile, so a write made on one thread is seen by reads on other threads without a lock.
    /// </summary>
    public static volatile bool programExiting = false;
    public static bool isEditor = true;

    public bool isFullscreen;

    public Keys[] oldPressedKeys;
    public Keys[] pressedKeys;

    public GameMouse gameMouse;

    public static BEffect colorSquare;

    /// <summary>
    /// Each value is an index into byteArrays and byteArrayMaxes, so adding a slot before MAX needs
    /// a matching size entry.
    /// </summary>
    public enum BYTE_ARRAYS
    {
        DRAWNODE = 0, // 1
        GAMEPLAY, // 1
        ANIM, // 1
        LEVEL, // 2
        SKELETON, // 1
        MAX // 5
    }

    public static int fontMax = 24;
    public static int currentFontMax = 0;
    /// <summary>
    /// Static and replaced by the constructor, so creating a second LowGame drops every font added
    /// before it.
    /// </summary>
    public static BitmapFont[] fonts;

    public bool currentFileSet;

    public static float viewZ = 100;

    public CamInfo camInfo = new CamInfo( );

    public bool allowFullscreenChange = true;

    public static bool allowTBoxes = true;

    public static int currentTimeMs = 0;

    public TBox currentFileName;

    public enum TOOL_BOX
    {
        JOINT = 0,
        QUAD,
        COLL,
        GAME,
        SKIN,
        TEXT,
        CURVE,
        MAX
    }

    public enum DifficultyFlags
    {
        NORMAL = 1,
        HARD = 2
    }

    public bool startedFromLevEditor = false;

    public ByteArray GetDrawNodeByteArray( ) { return byteArrays[ ( int ) BYTE_ARRAYS.DRAWNODE ]; }
    public ByteArray GetGameplayByteArray( ) { return byteArrays[ ( int ) BYTE_ARRAYS.GAMEPLAY ]; }
    public ByteArray GetAnimByteArray( ) { return byteArrays[ ( int ) BYTE_ARRAYS.ANIM ]; }
    public ByteArray GetLevelByteArray( ) { return byteArrays[ ( int ) BYTE_ARRAYS.LEVEL ]; }
    public ByteArray GetSkelByteArray( ) { return byteArrays[ ( int ) BYTE_ARRAYS.SKELETON ]; }

    public LowGame( )
    {
        // currentFontMax is also reset here, so the count matches the new empty table.
        fonts = new BitmapFont[fontMax];
        currentFontMax = 0;

        byteArrays = new ByteArray[(int)BYTE_ARRAYS.MAX];

        for ( int index = 0; index < byteArrays.Length; index++ )
        {
            byteArrays[index] = new ByteArray( byteArrayMaxes[index] );
        }

        JointSpaceInfo.InitStatics();

        CollExtents.InitStatics();
    }

    public static string errorFilePathName = "..\\..\\..\\..\\game_errors.doc";


    public virtual void LevEditorInit( object[] newArgs )
    {

    }

    public static void SetUpContentFolderPath( ContentManager contentMan, bool startedFromLevEditor )
    {
        if ( startedFromLevEditor )
        {
            contentMan.RootDirectory = "..\\..\\..\\..\\" + mainGameName + "\\bin\\x86\\Debug\\Content";
        }
        else
        {
            contentMan.RootDirectory = "Content";
        }
    }

    public static void SaveToErrorFile( string newError )
    {
    }

    protected override void Update( GameTime gameTime )
    {
        base.Update( gameTime );

        // The whole game time in milliseconds, so it keeps counting past each second; going through
        // long, it wraps after about 24 days instead of sticking at the int limit.
        currentTimeMs = (int)(long)gameTime.TotalGameTime.TotalMilliseconds;
    }

    /// <summary>
    /// Fonts take slots in the order they are added, so a font's index is the number of fonts added
    /// before it; once all fontMax (24) slots are used, a new font is only logged and not loaded.
    /// </summary>
    public void AddFont( string fontName )
    {
        if ( currentFontMax < fonts.Length )
        {
            BitmapFont.InitSpriteBatch( this.GraphicsDevice );
            SpriteFont newFont = fontContentMan.Load<SpriteFont>( fontName );
            fonts[currentFontMax] = new BitmapFont( newFont );
            ++currentFontMax;
        }
        else
        {
            Console.WriteLine( "ERROR: CANNOT ADD FONT: " + fontName );
        }
    }

    /// <summary>
    /// True only on the frame the state changes: Pressed now and Released before gives true, while
    /// Pressed on both frames gives false.
    /// </summary>
    public static bool ButtonPressed( ButtonState bState, ButtonState oldBState )
    {
        return ( bState == ButtonState.Pressed && ( bState != oldBState ) );
    }

    public static bool ButtonReleased( ButtonState bState, ButtonState oldBState )
    {
        return ( bState == ButtonState.Released && ( bState != oldBState ) );
    }

    /// <summary>
    /// True only when keyCheck is down this frame and was not down last frame. An empty pressedKeys
    /// gives false, and a null array throws on Length.
    /// </summary>
    public bool NewKeyPressed( Keys keyCheck )
    {
        bool result = false;
        bool heldLastFrame = false;

        if ( pressedKeys.Length > 0 )
        {
            for ( int i = 0; i < pressedKeys.Length && !heldLastFrame; ++i )
            {
                if ( pressedKeys[i] == keyCheck )
                {
                    result = true;
                    // Because pressedKeys[i] equals keyCheck here, this loop checks whether
                    // keyCheck was also down last frame; finding it ends both loops.
                    for ( int j = 0; j < oldPressedKeys.Length && !heldLastFrame; ++j )
                    {
                        if ( pressedKeys[i] == oldPressedKeys[j] )
                        {
                            heldLastFrame = true;
                            result = false;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Game space has its origin at the viewport centre and Y pointing up. Example: with an 800x600
    /// viewport, camera at (0,0) and pos (10,20), the result is (410,280). The camera X is added
    /// and the camera Y is subtracted.
    /// </summary>
    public void ConvertGameFontToScreen( ref Vector2 pos )
    {
        pos.X = .5f * graphics.GraphicsDevice.Viewport.Width + pos.X + camInfo.Pos.X;
        pos.Y = .5f * graphics.GraphicsDevice.Viewport.Height - pos.Y - camInfo.Pos.Y;
    }

    /// <summary>
    /// Same mapping without the camera, so HUD text stays fixed on screen.
    /// </summary>
    public void ConvertHudFontToScreen( ref Vector2 pos )
    {
        pos.X = .5f * graphics.GraphicsDevice.Viewport.Width + pos.X;
        pos.Y = .5f * graphics.GraphicsDevice.Viewport.Height - pos.Y;
    }

    public virtual void SaveSceneOnly( string fnamePath )
    {
    }

    public virtual bool AnimToolActive( )
    {
        return false;
    }

    public virtual bool AllowVerletUpdate( )
    {
        return false;
    }

    public virtual bool AllowJointLines( )
    {
        return false;
    }

    public virtual bool AllowQuadLines( )
    {
        return false;
    }

    public virtual bool AllowCollLines( )
    {
        return false;
    }

    /// <summary>
    /// The default getter always gives 1, and the setter ignores the value.
    /// </summary>
    public virtual int EasySaverIteration
    {
        get { return 1; }
        set { }
    }

    public virtual void SkinToolClearList( )
    {
    }

    public virtual void SkinToolAddNewSkin( string newSkinPath )
    {
    }

    public virtual void NewNodeSelected( AnimNode newNode )
    {
    }

    /// <summary>
    /// The default gives no callback for any tool box.
    /// </summary>
    public virtual TBox.ONCallback GetToolCallback( TOOL_BOX toolIndex )
    {
        return null;
    }

}
