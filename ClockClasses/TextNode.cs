/*
 * A text label that sits in the anim node tree and measures its own box from a font. When bound to
 * a joint it combines its own position, angle, scale, colour, alpha and depth with that joint's
 * draw values. While bound, most setters are ignored, and the raw values change through the AddTo
 * and IgnoreBind methods. Save writes one text line per field in a fixed order that Load must read
 * back the same way. Load starts after the node type, which the group reads first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EHelp;

public class TextNode : AnimNode
{
    protected float pixelWidth;
    /// <summary>
    /// Stays at this default until a font at fontIndex is present when the text is set.
    /// </summary>
    protected Vector2 halfSize = new Vector2(50, 50);
    public NodeType nodeType;

    protected Vector3 tint = Vector3.One;
    protected float alpha = 1;

    /// <summary>
    /// Shared by all labels: each constructor takes the current value as its id and then advances
    /// it.
    /// </summary>
    public static int nodeIdNum = 0;
    public static float debugRad = 10;
    public static Vector3 defaultTextNodeColor = new Vector3(1, 1, 0);
    public static Vector3 textNodeColor = defaultTextNodeColor;

    protected Blend blendMode = Blend.InverseSourceAlpha;
    protected int fontIndex;
    protected string mainText;
    /// <summary>
    /// Padding added to the measured half size; both start at zero.
    /// </summary>
    protected static float heightBuffer = 0;
    protected static float widthBuffer = 0;
    protected float depth;

    protected static string defaultStr = "Temp String";

    public int FontIndex
    {
        get { return fontIndex; }
        set
        {
            if (fontIndex != value)
            {
                fontIndex = value;
                // Re-setting the same text measures it again with the new font.
                MainText = mainText;
            }
        }
    }
    public string MainText 
    { 
        get { return mainText; }
        set
        {
            mainText = value;
            // With no font loaded at this index, the text changes but the size keeps its last
            // value.
            if (LowGame.fonts[fontIndex] != null)
            {
                pixelWidth =  0.5f *LowGame.fonts[fontIndex].MeasureString(mainText);
                // Example: a measured width of 120 and a line height of 30 give a pixelWidth of 60
                // and a halfSize of (60, 15) with zero buffers.
                halfSize = new Vector2(pixelWidth + widthBuffer, 0.5f * LowGame.fonts[fontIndex].LineHeight + heightBuffer);
            }
        }
    }

    /// <summary>
    /// Copies only raw transform and depth, with no id, text, font or bind ids, unlike GameCopy.
    /// </summary>
    public override void Copy(AnimNode node)
    {
        TextNode textNode = (TextNode)node;
        this.pos = textNode.pos;
        this.angle = textNode.angle;
        this.scale = textNode.scale;
        this.depth = textNode.depth;
    }

    public void GameCopy(AnimNode node)
    {
        TextNode textNode = (TextNode)node;
        this.Pos = textNode.pos;
        this.angle = textNode.angle;
        this.Scale = textNode.scale;
        // Read through the source's Depth getter, so a bound source's joint depth is folded into
        // the copy's own depth.
        this.depth = textNode.Depth;
        this.id = textNode.id;
        this.LoadedBindJointId = textNode.LoadedBindJointId;
        this.LoadedBindJointTwoId = textNode.LoadedBindJointTwoId;
        // The text is measured as it is set, and again by the FontIndex setter if the font
        // differs, so the size always fits the copied text.
        this.MainText = textNode.MainText;
        this.FontIndex = textNode.FontIndex;
    }

    public TextNode(Vector2 startPos, string nodeName)
        : base(nodeName)
    {
        this.Pos = startPos;
        this.Scale = new Vector2(1, 1);
        id = nodeIdNum;
        nodeIdNum++;
        this.MainText = defaultStr;
    }

    public void AddToPos(Vector2 addVec)
    {
        pos += addVec;
    }

    public void IgnoreBindSetPos(Vector2 newPos)
    {
        if (bindJoint != null)
        {
            // Turns a world position into the joint-local offset by undoing the joint's
            // translation, scale and rotation. Example: joint at (100, 0), scale 2, angle 0,
            // newPos (120, 10) gives pos (10, 5).
            Vector2 deltaPos = (newPos - bindJoint.drawInfo.pos) / bindJoint.drawInfo.scale;
            pos = MathHelp.RotateVector(deltaPos, -bindJoint.drawInfo.angle);
        }
        else
        {
            pos = newPos;
        }
    }

    public void AddToAngle(float addAngle)
    {
        angle += addAngle;
    }
   
    public void IgnoreBindSetAngle(float newAngle)
    {
        angle = newAngle;
    }

    public override float Angle
    {
        get
        {
            // Bound angle is relative to the joint; the setter does nothing while bound, so
            // IgnoreBindSetAngle or AddToAngle must be used to change it.
            if (bindJoint != null)
                return angle + bindJoint.drawInfo.angle;
            else
                return angle;
        }
        set
        {
            if (bindJoint == null)
                angle = value;
        }
    }
    
    public void AddToScale(Vector2 addVec)
    {
        scale += addVec;
    }

    public override Vector2 Scale
    {
        get
        {
            // Bound scale multiplies the joint's scale, while tint, alpha and depth below add the
            // joint's values instead.
            if (bindJoint != null)
                return scale * bindJoint.drawInfo.scale;
            else
                return scale;
        }
        set
        {
            if (bindJoint == null)
                scale = value;
        }
    }

    public override Vector2 HalfSize
    {
        // Example: halfSize (60, 15) with a bound scale of 2 gives (120, 30).
        get { return new Vector2(Scale.X * halfSize.X, Scale.Y * halfSize.Y); }
    }
    public float Radius
    {
        get { return Math.Abs(Scale.X * halfSize.X); }
    }
    
    public Vector2 EndPos
    {
        get
        {
            // Half the scaled size rotated by the combined angle and added to DrawPos gives a
            // corner of the box; at angle 0 and halfSize (60, 15) it is DrawPos + (60, 15).
            Vector2 halfExt = MathHelp.RotateVector(HalfSize, Angle);
            return DrawPos + halfExt;
        }
    }

    public override float HalfSizeX{get{ return Scale.X * halfSize.X; }}
    public override float HalfSizeY{ get { return Scale.Y * halfSize.Y; } }

    public override Vector3 Tint
    {
        get
        {
            if (bindJoint != null)
                return tint + bindJoint.drawInfo.tint;
            else
                return tint;
        }
        set
        {
            if (bindJoint == null)
                tint = value;
        }
    }
    public void AddToRed(float addFloat)
    {
        this.tint.X += addFloat;
    }
    public virtual float Red
    {
        get
        {
            if (bindJoint != null)
                return tint.X + bindJoint.drawInfo.tint.X;
            else
                return tint.X;
        }
        set
        {
            if (bindJoint == null)
                tint.X = value;
        }
    }
    public void AddToGreen(float addFloat)
    {
        this.tint.Y += addFloat;
    }
    public virtual float Green
    {
        get
        {
            if (bindJoint != null)
                return tint.Y + bindJoint.drawInfo.tint.Y;
            else
                return tint.Y;
        }
        set
        {
            if (bindJoint == null)
                tint.Y = value;
        }
    }
    public void AddToBlue(float addFloat)
    {
        this.tint.Z += addFloat;
    }
    public virtual float Blue
    {
        get
        {
            if (bindJoint != null)
                return tint.Z + bindJoint.drawInfo.tint.Z;
            else
                return tint.Z;
        }
        set
        {
            if (bindJoint == null)
                tint.Z = value;
        }
    }
    public void AddToAlpha(float addFloat)
    {
        this.alpha += addFloat;
    }
    public override float Alpha
    {
        get
        {
            if (bindJoint != null)
                return alpha + bindJoint.drawInfo.alpha;
            else
                return alpha;
        }
        set
        {
            if(bindJoint == null)
                this.alpha = value;
        }
    }

    public Blend BlendMode
    {
        get { return blendMode; }
        set 
        {
            blendMode = value;
        }
    }

    public override bool DrawOn
    {
        get
        {
            // Visible only when its own flag is on and each joint it is bound to is drawn.
            if (drawOn)
            {
                if (BindJoint == null || BindJoint.DrawOn)
                {
                    if (BindJointTwo == null || BindJointTwo.DrawOn)
                        return true;
                    else
                        return false;
                }
                else return false;
            }
            else return false;
        }
        set { base.DrawOn = value; }
    }
    public override float Depth
    {
        get
        {
            if (bindJoint != null)
                return depth + bindJoint.drawInfo.depth;
            else
                return depth;
        }
        // Unlike the other setters, this one writes the raw depth even while bound.
        set { depth = value; }
    }

    public void AddChild(TextNode newChild)
    {
    }

    public override void Save(System.IO.FileStream fs, float version)
    {
        // The type line comes first so the group's LoadNode can pick the node class before calling
        // Load.
        int theInt = (int)(nodeType);
        AnimNode.AddTextLine(fs, theInt.ToString());
        AnimNode.AddTextLine(fs, id.ToString());
        AnimNode.AddTextLine(fs, nodeBox.Text);
        AnimNode.AddTextLine(fs, DrawOn.ToString());
        bool expandON = false;
        if (nodeBox.Expander != null)
        {
            expandON = nodeBox.Expander.ON;
        }
        AnimNode.AddTextLine(fs, expandON.ToString());
        AnimNode.AddTextLine(fs, angle.ToString());
        AnimNode.AddTextLine(fs, pos.X.ToString());
        AnimNode.AddTextLine(fs, pos.Y.ToString());
        AnimNode.AddTextLine(fs, scale.X.ToString());
        AnimNode.AddTextLine(fs, scale.Y.ToString());
        AnimNode.AddTextLine(fs, Tint.X.ToString());
        AnimNode.AddTextLine(fs, Tint.Y.ToString());
        AnimNode.AddTextLine(fs, Tint.Z.ToString());
        AnimNode.AddTextLine(fs, Alpha.ToString());
        theInt = (int)(BlendMode);
        AnimNode.AddTextLine(fs, theInt.ToString());
        AnimNode.AddTextLine(fs, mainText);
        AnimNode.AddTextLine(fs, FontIndex.ToString());
        // Only the first bind joint's id is written; -1 stands for unbound.
        if (bindJoint != null)
            AnimNode.AddTextLine(fs, bindJoint.id.ToString());
        else
        {
            theInt = -1;
            AnimNode.AddTextLine(fs, theInt.ToString());
        }
    }
    public override void Load(ByteArray sr, float version, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        id = ReadInt(sr);
        if (LowGame.allowTBoxes)
        {
            nodeBox.Text = ReadString(sr);
        }
        else
        {
            // The text line is still consumed when text boxes are off, so the following fields
            // stay aligned.
            int skip = 0;
            ReadBytes(sr, ref skip);
        }
        DrawOn = ReadBool(sr);
        // Read whether or not there is an expander, for the same alignment.
        bool expanded = ReadBool(sr);
        if (LowGame.allowTBoxes && nodeBox.Expander != null)
        {
            nodeBox.Expander.ON = expanded;
        }
        angle = ReadFloat(sr);
        Pos = ReadVector2(sr);
        Scale = ReadVector2(sr);
        Red = ReadFloat(sr);
        Green = ReadFloat(sr);
        Blue = ReadFloat(sr);
        Alpha = ReadFloat(sr);
        BlendMode = (Blend)ReadInt(sr);
        // The text is measured as it is set, and the font setter measures it again if the font
        // differs.
        MainText = ReadString(sr);
        FontIndex = ReadInt(sr);
        // Stored only as an id; the group's LoadNode resolves it to a joint afterwards.
        loadedBindJointId = ReadInt(sr);
    }

    //Draw Area.
    public override void Draw(GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        // Projects the combined world position to screen space with the camera position and zoom.
        Vector2 drawPos = TBox.PosToScreen(graphics, Pos, camInfo.Pos, camInfo.Zoom);
        Vector4 tintAlpha = new Vector4(Red, Green, Blue, Alpha);
        Color useColor = new Color(tintAlpha);
        Quad.SetEffectPassOff(graphics);
        if (LowGame.fonts[fontIndex] != null)
        {
            // The angle is negated for the font's rotation, scale uses only Scale.X times the
            // zoom, and the origin is half the measured size, so the text is centred on drawPos.
            LowGame.fonts[fontIndex].DrawString(mainText, drawPos, 
                useColor, -Angle, Scale.X * camInfo.Zoom, LowGame.fonts[fontIndex].MeasureStringSizes(mainText) * .5f);
        }
        Quad.PostDrawStringReset(graphics);
    }
}
