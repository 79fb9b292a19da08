/*
 * Provides file-loading support: a byte buffer with a read cursor, static helpers that fill such
 * buffers from streams or prefix a file with its byte count, and a FileMan that builds asset paths
 * and caches textures. FileMan joins a start path with fixed folder names and extensions to form
 * full file names. Textures are cached by partial path in a small chained hash table whose entries
 * hold slot numbers into a fixed Texture2D array, which slots are handed out in order by a shared
 * counter. LoadTexture either defers to a ContentManager or goes through this cache, and
 * InterLevelReset or Destroy drops the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;

public class ByteArray
{
    /// <summary>
    /// Backing buffer, sized once by the constructor; readers consume bytes from arrayIndex up to
    /// arrayCount.
    /// </summary>
    public byte[] array;
    public long arrayIndex; // Where in our byte array we are reading, so we can stitch readings together.
    public long arrayCount; // Number of bytes/chars in our array.
    public int arrayGroupEnd; // Where the entity group of data ends. Don't read past this.

    /// <summary>
    /// The constructor overwrites this with newMax, so for instances built here it always equals
    /// the array length.
    /// </summary>
    public long maxBytes = 1048576;

    /// <summary>
    /// arrayIndex keeps its default of 0; an arrayCount of 0 means no data has been loaded yet.
    /// </summary>
    public ByteArray(int newMax)
    {
        array = new byte[newMax];
        maxBytes = newMax;
        arrayCount = 0;
    }
}


// Used to speed up reading by reading in entire file at once.
public class ByteCounter
{
    /// <summary>
    /// Both buffers are 1024 * 1024 = 1048576 bytes, allocated once and shared by every caller;
    /// ReadByteArray needs the remaining stream to fit within this size.
    /// </summary>
    static int byteArrayMax = 1024 * 1024;
    static int levelByteArrayMax = 1024 * 1024;
    /// <summary>
    /// Two independent buffers, so data read into one is not overwritten by reads into the other.
    /// </summary>
    public static ByteArray byteArray = new ByteArray(byteArrayMax);
    public static ByteArray byteArrayLevel = new ByteArray(levelByteArrayMax);
    public static string countBytePrefix = "bytes:";
    public static string fname = "\\ByteCountFileNames.txt";

    // Adds the number of bytes for the remainder of the file being opened at the beginning of the file.
    // CALL BEFORE opening stream.
    public static void CountBytes(string fnamePath)
    {
        Console.WriteLine("br.BaseStream.Length MAKES THIS OBSOLETE!");
        
        FileStream fs = new FileStream(fnamePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        BinaryReader br = new BinaryReader(fs);

        // If the file already starts with the prefix, the old count is read and skipped so
        // byteOffset lands just past the header; otherwise the whole file is treated as payload
        // from offset 0.
        string readCountPrefixStr = AnimNode.ReadString(br);

        long byteOffset = 0;

        if (readCountPrefixStr == countBytePrefix)
        {
            AnimNode.ReadLong(br);
            byteOffset = fs.Position;
        }

        // Seeking to the end gives the file length. For example, a 120-byte file whose header ends
        // at 14 gives numBytes = 106.
        fs.Seek(0, SeekOrigin.End);

        long indexEnd = fs.Position;
        long numBytes = indexEnd - byteOffset;

        fs.Seek(byteOffset, SeekOrigin.Begin);
        byte[] saveArray = new byte[numBytes];

        // The payload is held in memory and the reader closed before File.Create truncates the
        // same path; the payload is then written back after the new header.
        fs.Read(saveArray, 0, saveArray.Length);
        br.Close();

        // New layout is the prefix line, the count line, then the unchanged payload; running this
        // again replaces the header rather than stacking a second one, because the old one is
        // detected and skipped.
        using (FileStream newFs = File.Create(fnamePath))
        {
            AnimNode.AddTextLine(newFs, countBytePrefix);
            AnimNode.AddTextLine(newFs, numBytes.ToString());
            newFs.Write(saveArray, 0, saveArray.Length);

            newFs.Close();
        }
    }

    /// <summary>
    /// Copies everything from the stream's current position to its end into the buffer, resets
    /// arrayIndex to 0 and sets arrayCount and arrayGroupEnd to that length. For example, a
    /// 5000-byte stream at position 20 gives arrayCount 4980. The reader is closed in the finally
    /// block, even on failure, so callers must not use br afterwards.
    /// </summary>
    public static void ReadByteArray(ByteArray byteArray, BinaryReader br, string fnamePath)
    {
        try
        {
            long indexEnd = br.BaseStream.Length;
            byteArray.arrayIndex = 0;
            byteArray.arrayCount = indexEnd - br.BaseStream.Position;
            byteArray.arrayGroupEnd = (int)byteArray.arrayCount;
            br.BaseStream.Read(byteArray.array, 0, (int)byteArray.arrayCount);
        }
        finally
        {
            br.Close();
        }
    }
}


// This class is just to hold temporary file read structures.
public class FileMan
{
    public bool printRepeatLoads;

    public static string TextureExt = "dds";
    public static string DrawNodeExt = "art";
    public static string GameplayExt = "gpl";
    public static string LevelExt = "lev";
    public static string AnimExt = "anm";
    public static string TextureFolder = "textures";
    public static string DrawNodeFolder = "drawNodes";
    public static string GameplayFolder = "gameplayData";
    public static string LevelFolder = "levels";
    public static string AnimFolder = "anims";
    /// <summary>
    /// Unlike the other folders, the audio folder strings carry their own leading separator because
    /// the constructor appends them to the start path without pathSepStr.
    /// </summary>
    public static string AudioFolder = "\\audio\\";
    public static string AudioFolderNoContentMan = "\\audio\\Win";

    public static string pathSepStr = "\\";
    public static string dotStr = ".";

    // Console stack output strings.
    protected static string loadTextureStr = "Load Texture: ";
    protected static string foundIndexStr = "Found index: ";
    public static string gcMemStr = "\nGCMem: ";
    protected static string newIndexStr = "New index: ";
    protected static string stackStr = "\nStack: ";
    protected static string noMoreSpaceStr = ". No more space.";

    public LowGame game;
    /// <summary>
    /// The constructor sets this to false, so the true initializer never takes effect for instances
    /// built through it.
    /// </summary>
    public bool printLoads = true;

    public string filePathStart;
    /// <summary>
    /// These statics feed GetFullFileNameStatic. Every FileMan constructor overwrites
    /// filePathStartStatic, so the last instance built wins. folderNameStatic and extStatic are not
    /// assigned in this class; callers set them, and an unset one concatenates as empty.
    /// </summary>
    public static string filePathStartStatic;
    public static string folderNameStatic;
    public static string extStatic;
    public string filePathStartTexture;
    public string filePathStartNode;
    public string filePathStartGameplay;
    public string filePathStartLevel;
    public string filePathStartAnim;
    public string filePathStartAudio;
    public BigFile bigFileTextures;

    // Hashed texture strings.
    // Microsoft's Content Pipeline allows you to use an asset name instead of a file name.
    // This actually means the name of the target file as the Content Pipeline will copy
    // the file and rename it with the asset name.
    public class HashNode
    {
        /// <summary>
        /// A doubly linked entry mapping a partial texture path to its slot in the textures array.
        /// </summary>
        public string fileStr;
        public int fileIndex;
        public HashNode prev;
        public HashNode next;

        public HashNode(string newStr, int newIndex)
        {
            prev = null;
            next = null;

            fileStr = newStr;
            fileIndex = newIndex;
        }
    }

    /// <summary>
    /// An unsorted doubly linked chain. Add walks to the tail and appends without checking for
    /// duplicates, so a name added twice keeps both entries and lookups return the earlier one.
    /// </summary>
    public class HashAssedList
    {
        public HashNode head = null;

        public void Add(string newStr, int newIndex)
        {
            HashNode newNode = new HashNode(newStr, newIndex);

            HashNode node = head;

            if (node != null)
            {
                while (node.next != null)
                {
                    node = node.next;
                }

                newNode.prev = node;
                node.next = newNode;
            }
            else
            {
                head = newNode;
            }
        }

        /// <summary>
        /// Matches on fileIndex only; the string argument is not compared. Only the first match is
        /// unlinked, and head is moved on when that match is the first node.
        /// </summary>
        public void Remove(string newStr, int newIndex)
        {
            HashNode node = head;

            while (node != null)
            {
                if (node.fileIndex == newIndex)
                {
                    if (node == head)
                    {
                        head = head.next;
                    }
                    if (node.prev != null)
                    {
                        node.prev.next = node.next;
                    }
                    if (node.next != null)
                    {
                        node.next.prev = node.prev;
                    }

                    node = null;
                    return;
                }
                node = node.next;
            }
            //we didn't find it, do nothing.
        }

        /// <summary>
        /// Linear search by exact string equality; returns -1 on a miss, which callers test with
        /// &gt; -1.
        /// </summary>
        public int FindFileIndex(string testStr)
        {
            HashNode node = head;

            while (node != null)
            {
                if (node.fileStr == testStr)
                    break;

                node = node.next;
            }

            if (node != null)
            {
                return node.fileIndex;
            }
            else
            {
                return -1;
            }
        }
    }

    public class HashAssedTable
    {
        public HashAssedList[] lists;
        public int listMax = 10;

        public HashAssedTable(int listNum)
        {
            listMax = listNum;

            lists = new HashAssedList[listMax];
            for (int i = 0; i < listMax; i++)
                lists[i] = new FileMan.HashAssedList();
        }

        /// <summary>
        /// The bucket is the sum of the first two character codes modulo listMax; for example, "ab"
        /// gives (97 + 98) % 10 = 5. Names need at least two characters.
        /// </summary>
        int FindIndexForList(string testStr)
        {
            char[] array = testStr.ToCharArray();

            return (array[0] + array[1]) % listMax;
        }

        public int FindIndex(string testStr)
        {
            int listIndex = FindIndexForList(testStr);
            return lists[listIndex].FindFileIndex(testStr);
        }

        public void AddIndex(string addStr, int addIndex)
        {
            int listIndex = FindIndexForList(addStr);
            lists[listIndex].Add(addStr, addIndex);
        }

        public void RemoveIndex(string removeStr, int removeIndex)
        {
            int listIndex = FindIndexForList(removeStr);
            lists[listIndex].Remove(removeStr, removeIndex);
        }
    }

    public class HashGroup
    {
        /// <summary>
        /// Next free slot. It only ever increases here; removals do not return slots.
        /// </summary>
        public int currentIndex;
        public string[] namesList;
        public int maxEntries = 100;
        /// <summary>
        /// The table always has 10 buckets whatever maxEntries is.
        /// </summary>
        public FileMan.HashAssedTable table = new FileMan.HashAssedTable(10);

        public HashGroup(int newMaxEntries)
        {
            currentIndex = 0; // Always next open space. So we'll start at 0.
            maxEntries = newMaxEntries;

            namesList = new string[maxEntries];
            table = new FileMan.HashAssedTable(10);
        }
    }

    /// <summary>
    /// textureHash and textures share indices: slot i of textures holds the texture whose name was
    /// stored at namesList[i].
    /// </summary>
    private HashGroup textureHash;
    public Texture2D[] textures;
    public int textureMax = 200;


    /// <summary>
    /// Each folder path is the start path, a separator and the folder name; for example, "C:\\g"
    /// gives "C:\\g\\textures". The texture cache is only created when a game is passed, so
    /// LoadTexture's cache path needs a non-null game.
    /// </summary>
    public FileMan(LowGame newGame, string startPath, bool usesContentManager)
    {
        this.game = newGame;
        this.filePathStart = startPath;
        filePathStartStatic = startPath;
        this.filePathStartTexture = startPath + FileMan.pathSepStr + FileMan.TextureFolder;
        this.filePathStartNode = startPath + FileMan.pathSepStr + FileMan.DrawNodeFolder;
        this.filePathStartGameplay = startPath + FileMan.pathSepStr + FileMan.GameplayFolder;
        this.filePathStartLevel = startPath + FileMan.pathSepStr + FileMan.LevelFolder;
        this.filePathStartAnim = startPath + FileMan.pathSepStr + FileMan.AnimFolder;

        if (usesContentManager)
            this.filePathStartAudio = startPath + FileMan.AudioFolder;
        else
            this.filePathStartAudio = startPath + FileMan.AudioFolderNoContentMan;
        
        if (newGame != null)
        {
            this.textureHash = new FileMan.HashGroup(textureMax);
            this.textures = new Texture2D[textureHash.maxEntries];
        }

        this.bigFileTextures = null;

        printLoads = false;
        printRepeatLoads = false;
    }

    /// <summary>
    /// Clears references only; unlike RemoveTexture it calls no Dispose on the textures.
    /// </summary>
    public virtual void Destroy()
    {
        this.textureHash = null;
        this.textures = null;
        this.bigFileTextures = null;
    }

    public virtual void InterLevelReset()
    {
        // A fresh group restarts slot allocation at 0 and forgets every cached name; previous
        // textures are not disposed here.
        this.textureHash = new FileMan.HashGroup(textureMax);
        this.textures = new Texture2D[textureHash.maxEntries];
    }

    // To be used from other business logic. Gets path plus folder name and extension.
    public static string GetFullFileNameStatic(string fileName)
    {
        // Example: start "C:\\g", folder "levels", file "a" and extension "lev" give
        // "C:\\g\\levels\\a.lev".
        return filePathStartStatic + pathSepStr + folderNameStatic + pathSepStr + fileName + dotStr + extStatic;
    }

    public string GetFullAudioFileName(string fileName)
    {
        // No extension is appended, so the caller's fileName must include one if needed.
        return filePathStartAudio + pathSepStr + fileName;
    }

    public string GetFullTextureFileName(string fileName)
    {
        return filePathStartTexture + pathSepStr + fileName + dotStr + FileMan.TextureExt;
    }

    public string GetFullNodeFileName(string fileName)
    {
        return filePathStartNode + pathSepStr + fileName + dotStr + FileMan.DrawNodeExt;
    }

    public string GetFullGameplayFileName(string fileName)
    {
        return filePathStartGameplay + pathSepStr + fileName + dotStr + FileMan.GameplayExt;
    }

    public string GetFullLevelFileName(string fileName)
    {
        return filePathStartLevel + pathSepStr + fileName + dotStr + FileMan.LevelExt;
    }

    public string GetFullAnimFileName(string fileName)
    {
        return filePathStartAnim + pathSepStr + fileName + dotStr + FileMan.AnimExt;
    }

    // to be used from other business logic
    public static string GetTextureFolderName()
    {
        // A relative folder with a trailing separator; LoadTexture prefixes it to the partial path
        // to form a ContentManager asset name.
        return FileMan.TextureFolder + pathSepStr;
    }

    // to be used from other business logic
    public static string GetDrawNodeFolderName()
    {
        return FileMan.DrawNodeFolder + pathSepStr;
    }

    // to be used from other business logic
    public static string GetGameplayFolderName()
    {
        return FileMan.GameplayFolder + pathSepStr;
    }

    // to be used from other business logic
    public static string GetLevelFolderName()
    {
        return FileMan.LevelFolder + pathSepStr;
    }

    // to be used from other business logic
    public static string GetAnimFolderName()
    {
        return FileMan.AnimFolder + pathSepStr;
    }

    /// <summary>
    /// Disposes and clears the slot and removes the name from the table. currentIndex is unchanged
    /// and namesList keeps the old name, so the slot is not handed out again.
    /// </summary>
    public void RemoveTexture(string partialPathName)
    {
        int findIndex = textureHash.table.FindIndex(partialPathName);

        if (findIndex > -1)
        {
            textures[findIndex].Dispose();
            textures[findIndex] = null;
            textureHash.table.RemoveIndex(partialPathName, findIndex);
        }
    }

    public bool TextureHashNearLimit()
    {
        // True once within 10 slots of textureMax; with textureMax 200 this starts at currentIndex
        // 190.
        if (textureHash.currentIndex + 10 >= textureMax)
            return true;
        else
            return false;
    }

    public void ASSERT(bool condition, string message)
    {
    }

    public Texture2D LoadTexture(GraphicsDeviceManager graphics, string newFilePath, string partialPathName, ContentManager contentMan)
    {
        // With a ContentManager and no big file, the cache is bypassed entirely and every call
        // goes to the ContentManager.
        if (contentMan != null && bigFileTextures == null)
        {
            return contentMan.Load<Texture2D>(GetTextureFolderName() + partialPathName);
        }

        int findIndex = textureHash.table.FindIndex(partialPathName);

        // Only printed when printLoads is on.
        string printText = FileMan.loadTextureStr + partialPathName + FileMan.dotStr;

        if (findIndex > -1)
        {
            return textures[findIndex];
        }
        else if (textureHash.currentIndex < textureHash.maxEntries)
        {
            textureHash.table.AddIndex(partialPathName, textureHash.currentIndex);

            int curIndex = textureHash.currentIndex;

            // Every cached texture is created as a 256x256 DXT5 surface without mipmaps. Data is
            // only filled from the big file when one is set and LoadWrap succeeds; otherwise the
            // blank texture is still cached and returned.
            textures[curIndex] = new Texture2D(graphics.GraphicsDevice, 256, 256, false, SurfaceFormat.Dxt5);

            if (bigFileTextures != null)
            {
                if (BigFile.LoadWrap(bigFileTextures, partialPathName))
                {
                    // Copies arrayCount bytes starting at arrayIndex of the big file's buffer.
                    textures[curIndex].SetData<byte>(bigFileTextures.byteArray.array, (int)bigFileTextures.byteArray.arrayIndex,
                        (int)bigFileTextures.byteArray.arrayCount);
                }
                
            }

            textureHash.namesList[curIndex] = partialPathName;
            // Advances to the next free slot; names are never placed anywhere but at currentIndex.
            textureHash.currentIndex++;
            ASSERT((textureHash.currentIndex < textureHash.maxEntries), "Allocate more texture space in FileMan.");

            if (printLoads)
            {
                printText += FileMan.newIndexStr + curIndex.ToString() + FileMan.gcMemStr + System.GC.GetTotalMemory(false).ToString();
                Console.WriteLine(printText);
            }

            return textures[curIndex];
        }
        else
        {
            // The table is full: nothing is registered and the caller gets null.
            Console.WriteLine("Unable to load texture " + partialPathName + FileMan.noMoreSpaceStr);
            return null;
        }
    }
}
