/*
 * Caches four kinds of loaded asset (draw nodes, reference poses, gameplay data and animation
 * clips) in fixed-size arrays, each indexed through a HashGroup that maps a partial path name to a
 * slot. Each Load method first looks the name up and reuses a hit. On a miss it reserves the next
 * slot, reads the bytes from the matching packed BigFile if one is loaded and otherwise from disk
 * into a shared byte buffer, parses them, records the name and advances currentIndex.
 * InterLevelReset rebuilds all tables and arrays. Destroy drops them and disposes the audio
 * objects that LoadAudio created.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

/// <summary>
/// GameFileMan contains wrapper functions around content.Load.
/// 
/// The main logic is that if the asset already exists it returns a reference
/// to that asset, otherwise it calls content.load and stores the content
/// in an array with a new reference.
/// 
/// This manager expects the LoadContent() in a higher level class to call
/// some sort of initial load function to populate the asset arrays.
/// 
/// This class does a lot of convenient shortcut naming.
/// </summary>
public class GameFileMan : FileMan
{
    /// <summary>
    /// These three are created together by LoadAudio and released together by DisposeAudio.
    /// </summary>
    public AudioEngine audioEngine;
    public WaveBank waveBank;
    public SoundBank soundBank;

    /// <summary>
    /// When one of these is non-null, loads of that asset kind read from the packed file instead of
    /// individual files on disk.
    /// </summary>
    public BigFile bigFileDrawNodes = null;
    public BigFile bigFileAnims = null;
    public BigFile bigFileGameplayData = null;

    // drawnodes are the skeletalized 3d renderable objects in the game
    ObjScene[] drawNodes;
    HashGroup drawNodeHash;
    /// <summary>
    /// Slot capacities. Once a load raises currentIndex to the capacity, the assert after it fires.
    /// After that, further misses return null.
    /// </summary>
    public int drawNodeMax = 600;

    // the referential skeletons, pre per-anim/drawnode
    public Skeleton[] refPoses;
    public HashGroup refPoseHash;
    /// <summary>
    /// Example with 2: the first new pose sets currentIndex to 1, the second sets it to 2 and trips
    /// the assert, and a third new name returns null.
    /// </summary>
    public int refPoseMax = 2;

    // gameplay is the gameplay profiles
    public GameplayData[] gameplayDatas;
    public HashGroup gameplayHash;
    public int gameplayMax = 500;

    // clips of animation, framerate, etc. for running drawnodes
    public AnimClip[] animClips;
    public HashGroup animHash;
    public int animMax = 850;
    
    /// <summary>
    /// The base constructor runs first. InterLevelReset then allocates the tables, but only if game
    /// is set.
    /// </summary>
    public GameFileMan(LowGame newGame, string startPath, bool usesContentMan)
        : base(newGame, startPath, usesContentMan)
    {
        // If game is null here, the tables and arrays stay null until a later InterLevelReset runs
        // with a game.
        InterLevelReset();
    }

    /// <summary>
    /// Clears every table and array reference, then calls base.Destroy, then disposes audio last.
    /// </summary>
    public override void Destroy()
    {
        drawNodeHash = null;
        drawNodes = null;

        refPoseHash = null;
        refPoses = null;

        gameplayHash = null;
        gameplayDatas = null;

        animHash = null;
        animClips = null;

        bigFileDrawNodes = null;
        bigFileAnims = null;
        bigFileGameplayData = null;

        base.Destroy();

        // audio is weird with its garbage collection, and the destructor doesn't seem to free
        // the memory with the GC. So dispose is manually called on our engine resources.
        DisposeAudio(); 
    }

    public override void InterLevelReset()
    {
        if (game != null)
        {
            drawNodeHash = new HashGroup(drawNodeMax);
            // The draw node array is sized from the table's maxEntries, while the other three
            // arrays below are sized from their max fields.
            drawNodes = new ObjScene[drawNodeHash.maxEntries];

            refPoseHash = new HashGroup(refPoseMax);
            refPoses = new Skeleton[refPoseHash.maxEntries];

            gameplayHash = new HashGroup(gameplayMax);
            gameplayDatas = new GameplayData[gameplayMax];

            animHash = new HashGroup(animMax);
            animClips = new AnimClip[animMax];

            // The base reset runs after this class's tables have been rebuilt.
            base.InterLevelReset();
        }

    }

        // Managed resources will reclaim memory at the right time, but audio apparently
        // need to be manually reclaimed, otherwise we get HUGE memory leaks
    void DisposeAudio()
    {
        // Disposes the sound bank, then the wave bank, then the engine they were built from. Each
        // field is nulled, so a second call does nothing and LoadAudio can create the objects
        // again.
        if (soundBank != null)
        {
            soundBank.Dispose();
            soundBank = null;
        }
        if (waveBank != null)
        {
            waveBank.Dispose();
            waveBank = null;
        }
        if (audioEngine != null)
        {
            audioEngine.Dispose();
            audioEngine = null;
        }    
    }

    public void LoadAudio(string xgsFileName, string xwbFileName, string xsbFileName)
    {
        // Loads only while no engine exists, so later calls with other file names have no effect
        // until DisposeAudio runs.
        if (audioEngine == null)
        {
            Console.WriteLine("Audio loading. GCMem: " + GC.GetTotalMemory(false).ToString() + "\n");
            audioEngine = new AudioEngine(filePathStartAudio + xgsFileName);
            waveBank = new WaveBank(audioEngine, filePathStartAudio + xwbFileName);
            soundBank = new SoundBank(audioEngine, filePathStartAudio + xsbFileName);
            Console.WriteLine("Audio finished loading. GCMem: " + GC.GetTotalMemory(false).ToString() + "\n");              
        }
    }

    public void LoadBigFiles(ContentManager contentMan)
    {
        // The static folder name is switched just before each BigFile load, so each assignment has
        // to stay paired with the load that follows it.
        FileMan.folderNameStatic = DrawNodeFolder;
        bigFileDrawNodes = contentMan.Load<BigFile>(BigFile.drawNodeFileName);

        FileMan.folderNameStatic = AnimFolder;
        bigFileAnims = contentMan.Load<BigFile>(BigFile.animFileName);

        FileMan.folderNameStatic = GameplayFolder;
        bigFileGameplayData = contentMan.Load<BigFile>(BigFile.gameplayFileName);
    }

    /// <summary>
    /// Callers always get a new ObjScene copied from the cached master, never the master itself, so
    /// changing a returned scene leaves the cache unchanged.
    /// </summary>
    public ObjScene LoadDrawNode(MidGame midGame, string partialPathName, ContentManager contentMan, int newThreadIndex)
    {
        string fullPathName = GetFullNodeFileName(partialPathName);

        int listIndex = 0;
        string loadMessage = "Load DrawNode: " + partialPathName + ". ";

        listIndex = drawNodeHash.table.FindIndex(partialPathName);
        if (listIndex > -1)
        {
            ObjScene returnScene = new ObjScene(midGame, "drawNode");
            returnScene.Copy(drawNodes[listIndex], contentMan, newThreadIndex);
            return returnScene;
        }

        if (drawNodeHash.currentIndex < drawNodeMax)
        {
            // The name is registered and the slot reserved before any data is read.
            drawNodeHash.table.AddIndex(partialPathName, drawNodeHash.currentIndex);
            int myIndex = drawNodeHash.currentIndex;

            // Packed path: LoadWrap looks up the name in the draw node BigFile, and the scene is
            // parsed from that file's byteArray with the content manager.
            if (bigFileDrawNodes != null)
            {
                if (BigFile.LoadWrap(bigFileDrawNodes, partialPathName))
                {
                    drawNodes[myIndex] = new ObjScene(midGame, "drawNode");
                    drawNodes[myIndex].Load(bigFileDrawNodes.byteArray, contentMan);
                }
            }
            else
            {
                ASSERT(File.Exists(fullPathName), "drawnode: " + fullPathName + " does not exist.");

                drawNodes[myIndex] = new ObjScene(midGame, "drawNode");
                // Backslashes are turned into the platform separator before the file is opened.
                FileStream fileStream = new FileStream(fullPathName.Replace('\\', Path.DirectorySeparatorChar), FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryReader binReader = new BinaryReader(fileStream);
                // The bytes go into the game's shared draw node buffer and are parsed from there
                // with no content manager. The finally block closes the reader even if parsing
                // throws.
                try
                {
                    ByteCounter.ReadByteArray(midGame.GetDrawNodeByteArray(), binReader, fullPathName);
                    drawNodes[myIndex].Load(midGame.GetDrawNodeByteArray(), null);
                }
                finally
                {
                    binReader.Close();
                }
            }

            drawNodeHash.namesList[myIndex] = partialPathName;
            drawNodeHash.currentIndex++;

            ASSERT(drawNodeHash.currentIndex < drawNodeMax, "Allocate more drawNode space in FileMan.");
            if (printLoads)
            {
                loadMessage = loadMessage + newIndexStr + myIndex + gcMemStr + GC.GetTotalMemory(false).ToString();
                Console.WriteLine(loadMessage);
            }

            // Even a fresh load returns a copy, just like a cache hit.
            ObjScene returnScene = new ObjScene(midGame, "drawNode");
            returnScene.Copy(drawNodes[myIndex], contentMan, newThreadIndex);
            return returnScene;
        }

        // Reached only when currentIndex has already reached drawNodeMax.
        Console.WriteLine("Unable to load drawNode " + partialPathName + noMoreSpaceStr);
        return null;
    }

    /// <summary>
    /// Clears the slot and the table entry but leaves currentIndex as it is, so the freed slot is
    /// not handed out again until InterLevelReset.
    /// </summary>
    public void RemoveRefPose(string partialPathName)
    {
        int listIndex = refPoseHash.table.FindIndex(partialPathName);
        if (listIndex > -1)
        {
            refPoses[listIndex] = null;
            refPoseHash.table.RemoveIndex(partialPathName, listIndex);
        }
    }

    /// <summary>
    /// Unlike draw nodes, a hit returns the cached Skeleton itself, so every caller shares one
    /// instance. Reference poses are read only from disk, never from a BigFile.
    /// </summary>
    public Skeleton LoadRefPose(string partialPathName)
    {      
        string fullPathName = GetFullNodeFileName(partialPathName);

        int listIndex = 0;
        string loadMessage = "Load Reference Pose: " + partialPathName + ". ";

        listIndex = refPoseHash.table.FindIndex(partialPathName);
        if (listIndex > -1)
        {
            return refPoses[listIndex];
        }

        if (refPoseHash.currentIndex < refPoseMax)
        {
            ASSERT(File.Exists(fullPathName), "refPose: " + fullPathName + " does not exist.");

            refPoseHash.table.AddIndex(partialPathName, refPoseHash.currentIndex);
            int myIndex = refPoseHash.currentIndex;

            FileStream fileStream = new FileStream(fullPathName,  FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader binReader = new BinaryReader(fileStream);
            try
            {
                // The file bytes are read into the game's shared skeleton buffer, which the header
                // parse and the Skeleton load both read.
                ByteCounter.ReadByteArray(ObjScene.publicGame.GetSkelByteArray(), binReader, fullPathName);

                float header = 0.0f;
                int skelCount = 0;
                CamInfo camInfo = new CamInfo();
                // LoadHeader fills header, skelCount and camInfo. Of these, only header is passed
                // on to Skeleton.Load.
                ObjScene.LoadHeader(ObjScene.publicGame.GetSkelByteArray(), ref header, ref skelCount, ref camInfo, null, false);
                
                refPoses[myIndex] = new Skeleton("refPose");
                refPoses[myIndex].Load(ObjScene.publicGame.GetSkelByteArray(), header, null, null);
                // Runs after the joints are loaded.
                refPoses[myIndex].MakeJointStartCopy();
            }
            finally
            {
                binReader.Close();
            }

            refPoseHash.namesList[myIndex] = partialPathName;
            refPoseHash.currentIndex++;

            ASSERT(refPoseHash.currentIndex < refPoseMax, "Allocate more refPose space in FileMan.");
            if (printLoads)
            {
                loadMessage = loadMessage + newIndexStr + myIndex + gcMemStr + GC.GetTotalMemory(false).ToString();
                Console.WriteLine(loadMessage);
            }

            return refPoses[myIndex];
        }

        Console.WriteLine("Unable to load texture " + partialPathName + noMoreSpaceStr);
        return null;
    }

    /// <summary>
    /// A hit returns the shared cached instance. A miss reads from the gameplay BigFile when it is
    /// loaded and otherwise from disk.
    /// </summary>
    public GameplayData LoadGameplayData(string partialPathName, ContentManager contentMan)
    {
       string fullPathName = GetFullGameplayFileName(partialPathName);

        int listIndex = 0;
        string loadMessage = "Load Gameplay: " + partialPathName + ". ";

        listIndex = gameplayHash.table.FindIndex(partialPathName);
        if (listIndex > -1)
        {
            return gameplayDatas[listIndex];
        }

        if (gameplayHash.currentIndex < gameplayMax)
        {
            gameplayHash.table.AddIndex(partialPathName, gameplayHash.currentIndex);
            int myIndex = gameplayHash.currentIndex;

            if (bigFileGameplayData != null)
            {
                if (BigFile.LoadWrap(bigFileGameplayData, partialPathName))
                {
                    gameplayDatas[myIndex] = new GameplayData();
                    gameplayDatas[myIndex].Load(bigFileGameplayData.byteArray, contentMan);
                }
            }
            else
            {
                ASSERT(File.Exists(fullPathName), "gameplay: " + fullPathName + " does not exist.");

                FileStream fileStream = new FileStream(fullPathName.Replace('\\', Path.DirectorySeparatorChar), FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryReader binReader = new BinaryReader(fileStream);
                try
                {
                    // The bytes go through the game's shared gameplay buffer and are parsed with
                    // no content manager.
                    ByteCounter.ReadByteArray(ObjScene.publicGame.GetGameplayByteArray(), binReader, fullPathName);

                    gameplayDatas[myIndex] = new GameplayData();
                    gameplayDatas[myIndex].Load(ObjScene.publicGame.GetGameplayByteArray(), null);
                }
                finally
                {
                    binReader.Close();
                }
            }

            gameplayHash.namesList[myIndex] = partialPathName;
            gameplayHash.currentIndex++;

            ASSERT(gameplayHash.currentIndex < gameplayMax, "Allocate more gameplayData space in FileMan.");
            if (printLoads)
            {
                loadMessage = loadMessage + newIndexStr + myIndex + gcMemStr + GC.GetTotalMemory(false).ToString();
                Console.WriteLine(loadMessage);
            }

            return gameplayDatas[myIndex];

        }

        Console.WriteLine("Unable to load gameplay " + partialPathName + noMoreSpaceStr);
        return null;
    }

    /// <summary>
    /// Same as RemoveRefPose: the slot is nulled and the name removed, and currentIndex is not
    /// lowered.
    /// </summary>
    public void RemoveAnimation(string partialPathName)
    {
        int listIndex = animHash.table.FindIndex(partialPathName);
        if (listIndex > -1)
        {
            animClips[listIndex] = null;
            animHash.table.RemoveIndex(partialPathName, listIndex);
        }
    }

    /// <summary>
    /// The clip is shared, but on every call the caller's draw node skeleton is connected to the
    /// clip's channels through the object's RefPose and then given CopyZeroSkel. This means each
    /// object that requests an already cached clip is still wired to it.
    /// </summary>
    public AnimClip LoadAnimation(string partialPathName, int animIndex, GameObj gameObj, ContentManager contentMan)
    {
        string fullPathName = GetFullAnimFileName(partialPathName);

        int listIndex = 0;
        string loadMessage = "Load Animation: " + partialPathName + ", index " + animIndex.ToString() + ". ";

        listIndex = animHash.table.FindIndex(partialPathName);
        if (listIndex > -1)
        {
            // connect channels
            gameObj.DrawNode.Skel.ConnectToRefChannels(gameObj.RefPose, animClips[listIndex].ChannelList);
            gameObj.DrawNode.Skel.CopyZeroSkel();
            return animClips[listIndex];
        }

        if (animHash.currentIndex < animMax)
        {
            animHash.table.AddIndex(partialPathName, animHash.currentIndex);
            int myIndex = animHash.currentIndex;

            // animIndex is used only when a clip is first created, so a later hit returns the clip
            // with its original index.
            animClips[myIndex] = new AnimClip(animIndex);
            // The channel tree is built and the skeleton connected before the data loads, because
            // Load is given that same skeleton.
            animClips[myIndex].BuildTree(gameObj.RefPose, animClips[myIndex].ChannelList);
            gameObj.DrawNode.Skel.ConnectToRefChannels(gameObj.RefPose, animClips[myIndex].ChannelList);
            gameObj.DrawNode.Skel.CopyZeroSkel();

            if (bigFileAnims != null)
            {
                if (BigFile.LoadWrap(bigFileAnims, partialPathName))
                {
                    // The header is read before the clip body, from the same byte array.
                    animClips[myIndex].LoadHeader(bigFileAnims.byteArray);
                    animClips[myIndex].Load(bigFileAnims.byteArray, gameObj.DrawNode.Skel, null);
                }
            }
            else
            {
                ASSERT(File.Exists(fullPathName), "anim: " + fullPathName + " does not exist.");

                FileStream fileStream = new FileStream(fullPathName.Replace('\\', Path.DirectorySeparatorChar), FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryReader binReader = new BinaryReader(fileStream);
                try
                {
                    // The bytes go through the game's shared animation buffer.
                    ByteCounter.ReadByteArray(ObjScene.publicGame.GetAnimByteArray(), binReader, fullPathName);

                    animClips[myIndex].LoadHeader(ObjScene.publicGame.GetAnimByteArray());
                    animClips[myIndex].Load(ObjScene.publicGame.GetAnimByteArray(), gameObj.DrawNode.Skel, null);
                }
                finally
                {
                    binReader.Close();
                }
            }

            // Runs on both the packed path and the disk path, before the name is recorded.
            animClips[myIndex].NormalizeFrameBounds();

            animHash.namesList[myIndex] = partialPathName;
            animHash.currentIndex++;

            ASSERT(animHash.currentIndex < animMax, "Allocate more animation space in FileMan.");
            if (printLoads)
            {
                loadMessage = loadMessage + newIndexStr + myIndex + gcMemStr + GC.GetTotalMemory(false).ToString();
                Console.WriteLine(loadMessage);
            }

            return animClips[myIndex];

        }

        Console.WriteLine("Unable to load animation " + partialPathName + noMoreSpaceStr);
        return null;

    }
}
