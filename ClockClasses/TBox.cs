/*
 * TBox is a clickable text label drawn with a bitmap font. It links into a tree through sibling
 * links (next/prev) and child/parent links. A click only records the wanted state in turnOnWait;
 * the next Update applies it through ON, which also fires onCallback. Static recursive walks lay
 * out, update and draw a tree row by row. They descend into a node's children only while that
 * node's expander box is on, and they skip rows outside updateHeight of the view's vertical
 * centre. While a box is on and has a FileBox, that FileBox takes its drawing and input.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class TBox
{
    /// <summary>
    /// The ON setter invokes this after each real state change, passing the new state and the box;
    /// its bool result is ignored here.
    /// </summary>
    public delegate bool ONCallback(bool onValue, TBox box);
    public ONCallback onCallback;

    protected FileBox inputBox;
    protected TBox inputParent;

    /// <summary>
    /// A separate "++"/"---" box that Child creates the first time a child is assigned; the tree
    /// walks only visit children while it is on.
    /// </summary>
    private TBox expander;
    /// <summary>
    /// Set only on expander boxes, pointing back at the box they open; a non-null value is what
    /// makes ToggleExpander relabel this box.
    /// </summary>
    protected TBox expandee;
    protected TBox next;
    protected TBox prev;
    protected TBox child;
    protected TBox parent;

    protected BitmapFont font;
    protected Vector2 halfSize;
    /// <summary>
    /// Centre of the background and hit rectangle, derived from pos by the Pos setter.
    /// </summary>
    private Vector2 boxPos;
    private BEffect backSquare;
    /// <summary>
    /// Half of the measured text width, not the full width.
    /// </summary>
    protected float pixelWidth;

    public FileBox InputBox
    {
        get { return inputBox; }
        // The FileBox gets this box as its inputParent; a null value throws here.
        set { inputBox = value; inputBox.inputParent = this; }
    }

    public TBox Expander { get { return expander; } }
    /// <summary>
    /// A null value is ignored, so this cannot clear the link. The new sibling inherits this box's
    /// parent; the old next is overwritten without being relinked.
    /// </summary>
    public TBox Next
    {
        get { return next; }
        set
        {
            if ( value != null )
            {
                next = value;
                next.parent = parent;
                next.prev = this;
            }
        }
    }

    // NOTE: infinite loops when probing all of the Next
    //  boxes if one of the Nexts has this Next's box
    //  earlier in the box chain.
    private TBox RecursiveFindNextEnd( TBox box )
    {
        // Follows next until it is null; terminates only if the chain has no cycle.
        if ( box.next == null )
            return box;
        else
            return RecursiveFindNextEnd( box.next );
    }
    /// <summary>
    /// Appends newBox at the end of this sibling chain; the Next setter gives it the shared parent
    /// and its prev link.
    /// </summary>
    public void SetLastNext( TBox newBox )
    {
        TBox lastBox = RecursiveFindNextEnd( this );
        lastBox.Next = newBox;
    }

    public TBox Prev { get { return prev; } }
    /// <summary>
    /// A null value is ignored. The expander is built at the current Pos with the closed label, and
    /// its turnOnWait copies autoExpand, so an auto-expanding box opens on the expander's next
    /// Update.
    /// </summary>
    public TBox Child
    {
        get { return child; }
        set
        {
            if ( value != null )
            {
                child = value;
                child.parent = this;
                if ( expander == null )
                {
                    expander = new TBox( expanderClosed,
                        Pos, TextColor, font, backSquare );
                    expander.expandee = this;
                    expander.turnOnWait = autoExpand;
                        
                }
            }
        }
    }

    public TBox Parent { get { return parent; } set { parent = value; } }

    /// <summary>
    /// Unlinks this box from its sibling chain and its parent but keeps its own children. Example:
    /// with parent P holding children A, B, C, deleting A sets P.child to B and B.prev to null.
    /// </summary>
    public void Delete()
    {
        if ( parent != null && parent.child == this )
            parent.child = next;
        else if ( prev != null )
            prev.next = next;

        if ( next != null )
            next.prev = prev;

        // Once the last child is gone the expander is dropped, so a later Child assignment builds
        // a fresh closed one.
        if ( parent != null && parent.expander != null &&
            parent.child == null )
            parent.expander = null;
        parent = null;
        prev = null;
        next = null;
    }

    /// <summary>
    /// Links newChild directly before this box; parent must be non-null because it is read on the
    /// first line.
    /// </summary>
    public void Insert( TBox newChild )
    {
        // If this box is the first child, newChild becomes the parent's first child.
        if ( parent.child == this )
        {
            parent.child = newChild;
            prev = newChild;
            newChild.next = this;
            newChild.parent = parent;
        }
        else
        {
            if ( prev != null )
                prev.next = newChild;
            newChild.prev = prev;
            newChild.next = this;
            prev = newChild;
            newChild.parent = parent;
        }
    }

    /// <summary>
    /// Links newChild directly after this box; newChild copies the parent, which may be null for a
    /// top-level chain.
    /// </summary>
    public void InsertAfter( TBox newChild )
    {
        if ( next != null )
            next.prev = newChild;
        newChild.next = next;
        next = newChild;
        newChild.prev = this;
        newChild.parent = parent;
    }


    public BitmapFont Font { get { return font; } }

    protected bool active = true;
    public bool takeMouse = true;
    protected bool autoExpand = false;
    public bool onExpands = false;
    protected bool objHidden = false;
    protected bool objNoDepth = false;
    /// <summary>
    /// Requested ON state, applied by the next Update; clicks and AutoExpand write it instead of
    /// ON.
    /// </summary>
    public bool turnOnWait = false;
    /// <summary>
    /// ON as it was at the start of the last active Update; OnThisFrame compares against it.
    /// </summary>
    private bool oldOn = false;
    protected bool turnedOn = false;
    private bool mouseOver = false;
    private Vector3 backColor;
    protected String text;
    protected float scrollAmount = 0;
    protected Vector2 pos;
    private Vector3 textColor;

    // for expanding/collapsing trees
    private static String expanderClosed = "++";
    private static String expanderOpen  = "---";

    // used for position managed drawing.  It is the height
    // above which should be drawn.
    private static float updateHeight = 600;

    // keys
    public static Keys listFindKey = Keys.Space;
    public static Keys expanderToggleKey = Keys.Tab;

    public static Vector3 buttonColor =
        new Vector3( 0.5f, 0.5f, 0.5f );
    public static Vector3 inactiveColor =
        new Vector3( 0.25f, 0.25f, 0.25f );
    public static Vector3 objHiddenColor =
        new Vector3( 0.25f, 0.25f, 0.35f );
    public static Vector3 objNoDepthColor =
        new Vector3( 0.35f, 0.35f, 0.1f );
    public static Vector3 pathColor =
        new Vector3( 1, 1, 0 );
    protected static Vector3 onColor =
        new Vector3( 1, 1, 1 );
    protected static Vector3 trueColor =
        new Vector3( 0, 1, 0 );
    protected static Vector3 mouseOverColor =
        new Vector3( 0.5f, 0.5f, 0.5f );

    private static float TTreeHeightBuffer = 5;
    /// <summary>
    /// Negative, so a child row is indented by LineHeight - 10; a 16-pixel font indents children 6
    /// pixels.
    /// </summary>
    private static float TTreeWidthBuffer = -10;

    protected static float TTreeExpanderXSub = 2;
    
    protected static float heightBuffer = 1;
    protected static float widthBuffer = 3;

    // how much should offset when a TTree is scrolled
    private static float scrollWheelMod = -0.13f;

    // how fast the box will scroll from key presses
    private static float scrollKeySpeed = 0.4f;
    public static float scrollHomeSpeed = 1.0f;

    public static Keys scrollDownKey = Keys.OemOpenBrackets;
    public static Keys scrollUpKey = Keys.OemCloseBrackets;
    public static Vector3 scrollBoxOutlineColor =
        new Vector3( 0, 0.3f, 0 );

    /// <summary>
    /// The size is recomputed only when a font exists. Example: text 40 wide with LineHeight 16
    /// gives pixelWidth 20 and halfSize (23, 9). Reassigning Pos then recentres boxPos for the new
    /// width.
    /// </summary>
    public virtual String Text
    {
        get { return text; }
        set
        {
            text = value;
            if ( font != null )
            {
                pixelWidth = 0.5f * font.MeasureString( text );
                halfSize = new Vector2( pixelWidth + widthBuffer,
                    0.5f * font.LineHeight + heightBuffer );
            }
            Pos = pos;
        }
    }

    public bool OldON { get { return oldOn; } }
    /// <summary>
    /// True only during the Update in which a pending turn-on was applied, because oldOn is
    /// captured before that happens.
    /// </summary>
    public bool OnThisFrame() { return !oldOn && ON; }

    public bool AutoExpand
    {
        get { return autoExpand; }
        // The value is passed on to the expander's pending state, so the expander opens or closes
        // on its next Update.
        set
        {
            autoExpand = value;
            if ( expander != null )
                expander.turnOnWait = autoExpand;
        }
    }
    /// <summary>
    /// Both turnedOn and turnOnWait are set so the next Update does not revert the change. With
    /// onExpands and an expander, the expander follows this state (firing its own callback) and is
    /// relabelled; otherwise ToggleExpander relabels this box if it is itself an expander.
    /// </summary>
    private void ONInternal( bool value )
    {
        turnedOn = value;
        turnOnWait = value;
        if ( expander != null && onExpands )
        {
            expander.ON = value;
            if (turnedOn)
                expander.Text = expanderOpen;
            else
                expander.Text = expanderClosed;
        }
        else
            ToggleExpander();
    }
    public virtual bool ON 
    { 
        get { return turnedOn; }
        set
        {
            // Assigning the current value does nothing, so the callback fires only on a real
            // change.
            if ( turnedOn != value )
            {
                ONInternal( value );
                if (onCallback != null)
                    onCallback(turnedOn, this);
            }
        }
    }
    /// <summary>
    /// Same state change as ON but without invoking onCallback.
    /// </summary>
    public bool ONnoCallback
    {
        get { return turnedOn; }
        set
        {
            if (turnedOn != value)
            {
                ONInternal(value);
            }
        }
    }

    /// <summary>
    /// Sets the flag on this node, its whole child subtree and every later sibling in its chain,
    /// together with their expanders.
    /// </summary>
    private static void RecursiveSetActive( TBox node, bool value )
    {
        if ( node.child != null )
            RecursiveSetActive( node.child, value );
        if ( node.next != null )
            RecursiveSetActive( node.next, value );

        node.active = value;
        if ( node.expander != null )
            node.expander.active = value;
    }

    public bool Active
    {
        get { return active; }
        set
        {
            // The walk starts only if this node's value differs, but once it starts it overwrites
            // every reachable node regardless of its current value.
            if ( value != active )
            {
                RecursiveSetActive( this, value );
            }
        }
    }

    public bool ObjHidden
    {
        get { return objHidden; }
        set
        {
            objHidden = value;
        }
    }

    public bool ObjNoDepth
    {
        get { return objNoDepth; }
        set
        {
            objNoDepth = value;
        }
    }

    public Vector3 BackColor
    {
        get { return backColor; }
        set { backColor = value; }
    }

    public TBox( String newText, Vector2 newPos, Vector3 newColor,
        BitmapFont newFont, BEffect newSquare )
    {
        // The font must be assigned before Text so the size can be measured; Text runs the Pos
        // setter with the default pos, and the next line sets the real one.
        font = newFont;

        turnOnWait = false;
        turnedOn = false;
        mouseOver = false;

        Text = newText;
        Pos = newPos;
        TextColor = newColor;

        backSquare = newSquare;

        BackColor = new Vector3( 0.05f, 0.05f, 0.05f );
    }

    public Vector2 Pos
    {
        get { return pos; }
        set 
        { 
            pos = value;
            boxPos = pos;
            if ( font != null )
            {
                // pos is the left edge of the text and boxPos.X its centre. Example: pos (10,
                // 100), pixelWidth 20 and LineHeight 16 give boxPos (30, 93).
                boxPos.X += pixelWidth;
                boxPos.Y += -0.5f * font.LineHeight + 1;
            }

        }
    }
    public float BoxWidth { get { return pixelWidth; } }

    public Vector3 TextColor
    {
        get { return textColor; }
        set { textColor = value; }
    }

    /// <summary>
    /// World space has its origin at the viewport centre with Y up. Example: an 800x600 viewport
    /// maps pos (10, 100) to screen (410, 200).
    /// </summary>
    public Vector2 PosToScreen( GraphicsDeviceManager graphics )
    {
        return new Vector2( 0.5f * graphics.GraphicsDevice.Viewport.Width + pos.X,
            0.5f * graphics.GraphicsDevice.Viewport.Height - pos.Y);
    }

    public static Vector2 PosToScreen( GraphicsDeviceManager graphics,
        Vector2 drawPos )
    {
        return new Vector2( 0.5f * graphics.GraphicsDevice.Viewport.Width + drawPos.X,
            0.5f * graphics.GraphicsDevice.Viewport.Height - drawPos.Y);
    }

    public static Vector2 PosToScreen( GraphicsDeviceManager graphics,
        Vector2 drawPos, Vector2 camPos, float camZoom )
    {
        // The camera offset is applied before the zoom, so the offset is scaled too.
        drawPos += camPos;
        drawPos *= camZoom;
        return new Vector2( 0.5f * graphics.GraphicsDevice.Viewport.Width + drawPos.X,
            0.5f * graphics.GraphicsDevice.Viewport.Height - drawPos.Y);
    }

    /// <summary>
    /// Tests only horizontal overlap between the mouse rectangle and this box; ScrollTBox uses it
    /// as its scroll strip.
    /// </summary>
    public bool MouseHitX( GameMouse gameMouse )
    {

        if ( gameMouse.pos.X + gameMouse.halfSize.X >= -halfSize.X + boxPos.X &&
             gameMouse.pos.X - gameMouse.halfSize.X <= halfSize.X + boxPos.X )
            return true;
        else
            return false;
    }

    /// <summary>
    /// Axis-aligned rectangle overlap with touching edges counted as a hit.
    /// </summary>
    public bool MouseHit( GameMouse gameMouse )
    {
        if ( gameMouse.pos.X + gameMouse.halfSize.X >= -halfSize.X + boxPos.X &&
             gameMouse.pos.X - gameMouse.halfSize.X <= halfSize.X + boxPos.X &&
             gameMouse.pos.Y + gameMouse.halfSize.Y >= -halfSize.Y + boxPos.Y &&
             gameMouse.pos.Y - gameMouse.halfSize.Y <= halfSize.Y + boxPos.Y )
            return true;
        else
            return false;
    }

    /// <summary>
    /// Has an effect only on expander boxes, whose label shows the open or closed state.
    /// </summary>
    private void ToggleExpander()
    {
        if ( expandee != null )
        {
            if ( turnedOn == true )
                Text = expanderOpen;
            else
                Text = expanderClosed;
        }
    }
    // returns whether a button was moved too
    public virtual bool Update( GameMouse gameMouse )
    {
        // Active boxes run three steps in order. First the FileBox is fed input while on. Next any
        // pending state is applied through ON, which fires the callback and restarts the FileBox
        // for both on and off. Last a mouse release over the box queues the opposite state, so a
        // click takes effect on the following Update.
        bool anyOtherOn = false;
        if (Active)
        {
            oldOn = ON;
            if (inputBox != null && ON)
            {
                anyOtherOn |= inputBox.Update(gameMouse);
            }
            if (turnedOn != turnOnWait)
            {
                ON = turnOnWait;
                if (inputBox != null)
                    inputBox.Start();

                ToggleExpander();
                anyOtherOn = true;
            }

            if (takeMouse)
            {

                mouseOver = MouseHit(gameMouse);
                if (gameMouse.LeftReleased() && mouseOver)
                {
                    turnOnWait = !turnedOn;
                    anyOtherOn = true;
                }
            }
        }

        return anyOtherOn;
    }

    public virtual bool PostUpdate(GameMouse gameMouse)
    {
        return false;
    }

    /// <summary>
    /// Draws the halfSize rectangle, highlighted while the mouse is over the box, then the
    /// text-sized rectangle in backColor over it. The hover highlight therefore shows only as a
    /// border widthBuffer by heightBuffer wide.
    /// </summary>
    protected void DrawBackBox( GraphicsDeviceManager graphics )
    {
        backSquare.Pos = Vector2.Zero;
        backSquare.HalfSize = halfSize;
        if ( mouseOver )
            backSquare.color = mouseOverColor;
        else
            backSquare.color = backColor;
        backSquare.Draw( graphics, boxPos, 1.0f );

        backSquare.HalfSize = new Vector2( pixelWidth, 0.5f * font.LineHeight );
        backSquare.color = backColor;
        backSquare.Draw( graphics, boxPos, 1.0f );
    }

    public virtual void Draw( GraphicsDeviceManager graphics, GameMouse gameMouse )
    {
        Color getColor;

        // While on, a box with a FileBox moves it to this position and draws it instead of its own
        // label.
        if ( inputBox != null && ON )
        {
            inputBox.Pos = Pos;
            inputBox.Draw( graphics, gameMouse );
        }
        else
        {

            DrawBackBox( graphics );

            // The colour is chosen by priority: inactive, then hidden, then no-depth, then on,
            // then the normal text colour.
            if ( Active == false )
                getColor = new Color( inactiveColor );
            else if ( ObjHidden )
                getColor = new Color( objHiddenColor );
            else if ( ObjNoDepth )
                getColor = new Color( objNoDepthColor );
            else if ( turnedOn == true )
                getColor = new Color( onColor );
            else
                getColor = new Color( textColor );

            Vector2 coord = PosToScreen( graphics );
            font.DrawString(text, coord, getColor, 0.0f, 1, Vector2.Zero);

            // Hidden or no-depth boxes that are on redraw their first character in onColor over
            // the dimmed label.
            if ( (ObjHidden || ObjNoDepth) && Active && turnedOn == true )
            {
                getColor = new Color( onColor );
                font.DrawString( text.Substring( 0, 1 ), coord, getColor, 0.0f,
                    1, Vector2.Zero );
            }
        }

        BEffect.ResetGraphics( graphics );
    }

    /// <summary>
    /// Rows at or below -updateHeight end the walk, skipping their children and all later siblings,
    /// since layout places those even lower. Rows at or above updateHeight are not updated
    /// themselves but still lead to the rows below. Expanders are updated before their node, so
    /// opening one shows its children in the same pass.
    /// </summary>
    public static bool UpdateTTree( GameMouse gameMouse, TBox node )
    {
        bool updatedSomething = false;
        if ( node != null && node.Pos.Y > -updateHeight )
        {
            TBox expander = node.Expander;
            if (expander != null)
                expander.Update(gameMouse);

            if (node.Pos.Y < updateHeight)
            {
                updatedSomething |= node.Update(gameMouse);
            }
            if (expander != null && expander.ON &&
                    node.Child != null)
            {
                updatedSomething |= UpdateTTree(gameMouse, node.Child);
            }

            if (node.Next != null)
                updatedSomething |= UpdateTTree(gameMouse, node.Next);
        }

        return updatedSomething;
    }

    public static bool PostUpdateTTree( GameMouse gameMouse, TBox node )
    {
        bool updatedSomething = false;
        // Matches UpdateTTree but calls PostUpdate, and an inactive node also cuts off its
        // children and all later siblings.
        if ( node != null && node.Active && node.Pos.Y > -updateHeight )
        {
            TBox expander = node.Expander;
            if (expander != null)
                expander.PostUpdate(gameMouse);

            if (node.Pos.Y < updateHeight)
            {
                updatedSomething |= node.PostUpdate(gameMouse);
            }
            if (expander != null && expander.ON &&
                    node.Child != null)
            {
                updatedSomething |= PostUpdateTTree(gameMouse, node.Child);
            }

            if (node.Next != null)
                updatedSomething |= PostUpdateTTree(gameMouse, node.Next);
        }

        return updatedSomething;
    }

    /// <summary>
    /// Lays out the tree without drawing. drawPosY is shared by reference, and each visited row
    /// lowers it by LineHeight + 5. Example: LineHeight 16 starting at Y 200 puts the next row at
    /// 179. The expander sits LineHeight + 2 left of its node.
    /// </summary>
    public static void UpdateTTreePosY( GraphicsDeviceManager graphics, GameMouse gameMouse,
        TBox node, float drawPosX, ref float drawPosY )
    {
        TBox expander = node.Expander;
        if ( expander != null )
        {
            expander.Pos = new Vector2( drawPosX -
                    ( node.font.LineHeight + TTreeExpanderXSub ),
                    drawPosY );
        }

        node.Pos = new Vector2( drawPosX, drawPosY );

        updateHeight = 0.5f * graphics.GraphicsDevice.Viewport.Height;
        drawPosY -= ( node.font.LineHeight + TTreeHeightBuffer );
        if ( expander != null && expander.ON &&
                node.Child != null )
        {
            float childIndent = node.font.LineHeight + TTreeWidthBuffer;
                // Open children are indented; the indent is taken off again afterwards so later
                // siblings line up with this node.
                drawPosX += childIndent;

            UpdateTTreePosY( graphics, gameMouse,
                node.Child, drawPosX, ref drawPosY );

            drawPosX -= childIndent;
        }

        if ( node.Next != null )
            UpdateTTreePosY( graphics, gameMouse,
                node.Next, drawPosX, ref drawPosY );
    }

    /// <summary>
    /// Uses the same layout as UpdateTTreePosY but draws as it goes. Expanders are drawn even when
    /// their row is off screen. The first row at or below -updateHeight stops the walk without
    /// lowering drawPosY further.
    /// </summary>
    public static void DrawTTree( GraphicsDeviceManager graphics, GameMouse gameMouse,
        TBox node, float drawPosX, ref float drawPosY )
    {
        TBox expander = node.Expander;
        if ( expander != null )
        {
            expander.Pos = 
                new Vector2( drawPosX - ( node.font.LineHeight + TTreeExpanderXSub ),
                    drawPosY) ;
            expander.Draw( graphics, gameMouse );
        }

        node.Pos = new Vector2( drawPosX, drawPosY );

        updateHeight = 0.5f * graphics.GraphicsDevice.Viewport.Height;
        if ( node.Pos.Y > -updateHeight )
        {

            if ( node.Pos.Y < updateHeight )
            {
                node.Draw( graphics, gameMouse );
            }
            drawPosY -= ( node.font.LineHeight + TTreeHeightBuffer );
            if ( expander != null && expander.ON &&
                    node.Child != null )
            {
                float childIndent = node.font.LineHeight + TTreeWidthBuffer;
                    drawPosX += childIndent;

                DrawTTree( graphics, gameMouse, node.Child, drawPosX, ref drawPosY );

                drawPosX -= childIndent;
            }

            if ( node.Next != null )
                DrawTTree( graphics, gameMouse, node.Next, drawPosX, ref drawPosY );
        }
    }

    public static void GetScrollRange( TBox node, GameMouse gameMouse,
        ref Vector2 getPos, ref Vector2 getHalfSize )
    {
        // The range is a vertical strip as wide as the box, centred on the view's middle and
        // spanning updateHeight above and below.
        getPos = new Vector2( node.boxPos.X, 0 );
        getHalfSize = new Vector2( node.halfSize.X, updateHeight );
    }
    public static bool InScrollRange(TBox node, GameMouse gameMouse )
    {
        if ( node.Active )
            if ( node.MouseHitX( gameMouse ) )
                return true;
        return false;
    }
    /// <summary>
    /// Undoes the accumulated scroll offset on this box's Y and clears it.
    /// </summary>
    public void ResetScroll()
    {
        if ( scrollAmount != 0)
        {
            Pos = new Vector2( pos.X, pos.Y - scrollAmount );
            scrollAmount = 0;
        }
    }
    public static bool ScrollTBox(TBox node, GameMouse gameMouse, float frameTime )
    {
        if ( InScrollRange(node, gameMouse ) )
        {
            // The wheel value is scaled and truncated toward zero. Example: 120 gives -15.6, which
            // becomes -15; a value of 7 gives -0.91, which becomes 0 and falls through to the
            // keys.
            int scrollStep = (int)( scrollWheelMod * gameMouse.ScrollWheel() );
            if ( scrollStep == 0 )
            {
                KeyboardState keyState = Keyboard.GetState();
                if ( keyState.IsKeyDown( scrollUpKey ) )
                    scrollStep = (int)( scrollKeySpeed * frameTime );
                else if ( Keyboard.GetState().IsKeyDown( scrollDownKey ) )
                    scrollStep = (int)( -scrollKeySpeed * frameTime );
            }
            if ( scrollStep != 0 )
            {
                // Only this node moves. The step is also summed into scrollAmount so ResetScroll
                // can undo it.
                node.scrollAmount += scrollStep;
                node.Pos = new Vector2( node.Pos.X, node.Pos.Y + scrollStep );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches depth-first in the order node, children, then later siblings, and stops at the
    /// first box that is on. It also searches collapsed children because no expander state is
    /// checked. onNode must be null on entry for anything to be found.
    /// </summary>
    public static void RecursiveFindFirstON( TBox node, ref TBox onNode )
    {
        if ( node.ON && onNode == null )
            onNode = node;

        if ( node.child != null && onNode == null )
            RecursiveFindFirstON( node.child, ref onNode );
        if ( node.next != null && onNode == null )
            RecursiveFindFirstON( node.next, ref onNode );
    }
}
