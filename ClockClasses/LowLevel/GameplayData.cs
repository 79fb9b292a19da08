/*
 * Keeps the settings stored with a set of animations: a format version, the name used to pick the
 * reference-pose animation, and an array of animation names. Save writes them as text lines
 * through AnimNode in the order version, reference-pose name, name count, names, and Load reads
 * them back in that same order. Static members hold the game and content manager for all
 * instances.
 */
using System.IO;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace LowLevel
{
    public class GameplayData
    {
        public static LowGame publicGame;

        public static ContentManager CurrentContentMan
        {
            get
            {
                return currentContentMan;
            }
            set
            {
                currentContentMan = value;
            }
        }

        // This name is used to search through all animations loaded to assign an 
        // animation as the reference pose.
        public string RefPoseName
        {
            get
            {
                return refPoseName;
            }
            set
            {
                refPoseName = value;
            }
        }
        protected string refPoseName = string.Empty;

        private static ContentManager currentContentMan;

        public static float oldFileVersion;
        public float fileVersion;

        public string[] animNames;

        public GameplayData()
        {
            // This is a static field, so constructing any instance resets it for every instance.
            oldFileVersion = .1f;

            fileVersion = .1f;
        }

        public void Save(FileStream fs)
        {
            AnimNode.AddTextLine(fs, fileVersion.ToString());

            AnimNode.AddTextLine(fs, this.refPoseName);

            if (this.animNames != null)
            {
                AnimNode.AddTextLine(fs, this.animNames.Length.ToString());

                for (int i = 0; i < this.animNames.Length; ++i)
                {
                    AnimNode.AddTextLine(fs, this.animNames[i]);
                }
            }
            else
            {
                // A count of zero is still written so that Load always finds a count line.
                int temp = 0;
                AnimNode.AddTextLine(fs, temp.ToString());
            }
        }
        public void Load(ByteArray sr, ContentManager contentMan)
        {
            // The stored version is read only to move past it; fileVersion is not updated.
            AnimNode.ReadFloat(sr);

            this.refPoseName = AnimNode.ReadString(sr);

            int nameCount = AnimNode.ReadInt(sr);
            this.animNames = new string[nameCount];

            for (int i = 0; i < nameCount; ++i)
            {
                this.animNames[i] = AnimNode.ReadString(sr);
            }
        }
    }
}
