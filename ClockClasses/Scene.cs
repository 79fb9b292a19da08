/*
 * Scene is an animation node holding an editor reference, a file version and an ordered list of
 * texture file names. Its draw, save, load and joint-search members are empty virtual methods, so
 * derived scenes supply that behaviour.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Collections.Generic;

public class TextureFileName
{
    public string fileName;

	public TextureFileName(string newPath)
    {
        fileName = newPath;
    }
}

public class Scene : AnimNode
{
	public static float oldfileVersion;

    public LowGame editor = null;
    public float fileVersion = 0.1f;

    protected List<TextureFileName> textureFileList = null;

	public Scene(LowGame newGame, string nodeName) : base(nodeName)
	{
        editor = newGame;
        textureFileList = new List<TextureFileName>();
    }

    public override void Draw(GraphicsDeviceManager graphics, CamInfo camInfo)
    {
    }

  	public virtual void Save(FileStream fs)
    {
	}


	public virtual void Load(ByteArray sr, ContentManager contentMan)
    {
	}

    /// <summary>
    /// Walks the list to the given position and returns that name. An index that is negative or
    /// past the end returns an empty string.
    /// </summary>
    public string GetSkinPath(int getIndex)
    {
        int i = 0;
        foreach (TextureFileName tName in textureFileList)
        {
            if (getIndex == i)
            {
                return tName.fileName;
            }

            i++;
        }

        return string.Empty;
    }

    // This is here because it could return a bindjoint or bindjointtwo,etc
    // Only Scene stuff should know how to search those, so this is here
    public virtual void FindJoint(int id, ref AnimNode joint)
    {
    }
}
