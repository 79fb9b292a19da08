/*
 * Serves as a base object whose virtual load, update, draw and save hooks do nothing, and whose
 * Pos, Alpha and DrawFinished return fixed defaults until overridden. Every constructed object
 * takes a sequential id from a static counter. Static helpers write UTF-8 text to a FileStream and
 * read floats, ints and bools back from a ByteArray through AnimNode's token reader and its shared
 * readChars buffer.
 */
using System.Text;
using System.IO;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public class LowObj
{
    public static int objIdNum = 0;
    public int id;

    public virtual bool DrawFinished
    {
        get { return true; }
        // Assignments are ignored, so the getter stays true.
        set { ;}
    }
    public enum LOAD_DEFAULT
    {
        ANGLE = 0,
        SCALE_X = 1,
        SCALE_Y = 2,
        RED = 3,
        GREEN = 4,
        BLUE = 5,
        ALPHA = 6,
        DEPTH = 7,
        HIT_FLAGS = 8,
        DIFF_FLAGS = 9,
    };
    /// <summary>
    /// Indexed by LOAD_DEFAULT, so the ten entries follow its order; for example
    /// loadDefaults[(int)LOAD_DEFAULT.SCALE_X] is 1 and DIFF_FLAGS gives 3.
    /// </summary>
    public static int[] loadDefaults = new int[]  {
                        0,     //Angle
                        1,     //ScaleX
                        1,     //ScaleY
                        1,        //Red
                        1,        //Green
                        1,        //Blue
                        1,        //Alpha
                        0,        //Depth
                        0,        //Hit flags
                        3     //Diff flags
                    };


    public virtual void Copy( LowObj obj )
    {
    }
    public virtual Vector2 Pos
    {
        get
        {
            return Vector2.Zero;
        }
        set
        {
        }
    }
 
    public virtual float Alpha
    {
        get
        {
            return 1.0f;
        }
        set
        {
        }
    }
    public LowObj()
    {
        id = objIdNum;
        objIdNum++;
    }

    public virtual void PostLoad( )
    {
    }

    /// <summary>
    /// Steps the shared counter back by one, so if objects got ids 0, 1 and 2, the next one
    /// constructed gets 2 again.
    /// </summary>
    public void RecoverId()
    {
         objIdNum--;
    }
    static public void ASSERT_LOW(bool condition, string message)
    {
    }
    public virtual void Update(FrameTime frameTime, int newThreadIndex)
    {
    }
    public virtual void Update(GameMouse gameMouse, GraphicsDeviceManager graphics, FrameTime frameTime) 
    { }
    public virtual void PostUpdate( FrameTime frameTime )
    {
    }
    public virtual void Draw( GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo )
    {
    }
    public virtual void PostDraw()
    {
    }
    public static void AddText(FileStream fs, string value)  
    {
        // GetBytes does not emit the byte order mark, so only the text's own bytes are written.
        byte[] info = new UTF8Encoding(true).GetBytes(value);
        fs.Write(info, 0, info.Length);
    }

    public static void AddTextLine(FileStream fs, string value)
    {
        // Always ends with a bare \n, not the platform newline.
        string val = value + "\n";
        byte[] info = new UTF8Encoding(true).GetBytes(val);
        fs.Write(info, 0, info.Length);
    }
    public static void WriteBool(FileStream fs, bool pval)
    {
        if (pval)
        {
            AddTextLine(fs, AnimNode.trueStringShort );
        }
        else
        {
            AddTextLine(fs, AnimNode.falseStringShort );
        }
    }

    public static float ReadFloat( ByteArray sr )
    {
        // ReadBytes reads one token into AnimNode.readChars and updates offset, which BuildFloat
        // then uses with that buffer.
        int offset = 0;
        AnimNode.ReadBytes( sr, ref offset );
        return AnimNode.BuildFloat( AnimNode.readChars, offset );
    }
    public static int ReadInt( ByteArray sr )
    {
        int offset = 0;
        AnimNode.ReadBytes( sr, ref offset );
        return AnimNode.BuildInt( AnimNode.readChars, offset );
    }
    public static bool ReadBool( ByteArray sr )
    {
        int offset = 0;
        char[] pVal = AnimNode.ReadBytes(sr, ref offset);
        // Only the first character is checked, and anything other than falseChar reads as true.
        if (pVal[0] == AnimNode.falseChar)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public virtual void Save(FileStream fs, float version)
    {
    }


    public virtual void Load(ByteArray sr, float version, ContentManager contentMan)
    {
    }





}
