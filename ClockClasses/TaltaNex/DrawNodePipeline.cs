using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Xna = Microsoft.Xna.Framework;

using TaltaNex;

namespace TaltaNex
{
    public class DrawNodePipelineData
    {
        ////Name of the XML file to load into the classes below
        public String fileName;
    }

    public class GameplayDataPipelineData
    {
        ////Name of the XML file to load into the classes below
        public String fileName;
    }

    public class AnimPipelineData
    {
        ////Name of the XML file to load into the classes below
        public String fileName;
    }

    public class LevelPipelineData
    {
        ////Name of the XML file to load into the classes below
        public String fileName;
    }

    public class DrawNodeBigFilePipelineData
    {
        public string fileName;
    }

    public class AnimBigFilePipelineData
    {
        public string fileName;
    }

    public class GameplayDataBigFilePipelineData
    {
        public string fileName;
    }

    public class TextureBigFilePipelineData
    {
        public string fileName;
    }
}
////
////Class declarations for Content Manager
////

namespace TaltaNex
{
    ////Runtime for drawnode is XNA 
    public class DrawNodeTypeReader : ContentTypeReader<ObjScene>
    {
        protected override ObjScene Read(ContentReader input, ObjScene existingInstance)
        {
            // Always a fresh scene with an empty name; existingInstance is ignored. The static
            // publicGame must already be set or this line throws.
            ObjScene result = new ObjScene(ObjScene.publicGame, "");

            //////Load the DrawNode XNB from the editor load function below so we are sure to use the same loader
            ////Have to read the bytes first
            ByteCounter.ReadByteArray(ObjScene.publicGame.GetDrawNodeByteArray(), input, "DrawNodeTypeReader");

            // Reads into the shared byte buffer the previous line filled, so the scene is built by
            // the same loader the editor uses rather than parsing the reader directly.
            result.Load(ObjScene.publicGame.GetDrawNodeByteArray(), ObjScene.CurrentContentMan);

            return result;
        }
    }

    public class GameplayDataTypeReader : ContentTypeReader<GameplayData>
    {
        protected override GameplayData Read(ContentReader input, GameplayData existingInstance)
        {
            GameplayData result = new GameplayData();

            ////Have to read the bytes first
            ByteCounter.ReadByteArray(ObjScene.publicGame.GetGameplayByteArray(), input, "GameplayDataTypeReader");

            // Loads from the gameplay buffer filled just above; the two calls must stay paired and
            // in this order.
            result.Load(ObjScene.publicGame.GetGameplayByteArray(), GameplayData.CurrentContentMan);

            return result;
        }
    }

    /// <summary>
    /// Must use and set publicSkel before calling
    /// </summary>
    public class AnimTypeReader : ContentTypeReader<AnimClip>
    {
        protected override AnimClip Read(ContentReader input, AnimClip existingInstance)
        {
            //already using the publicSkelton in the game 
            ////Make publicSkel and load RefPose 
            AnimClip result = new AnimClip(AnimClip.publicListIndex);

            ////build skeleton from ref pose connecting channels index
            result.BuildTree(ObjScene.publicRefPose, result.ChannelList);
            // The clip's channels must be tied to the reference pose before any frames are read,
            // so publicRefPose and publicSkel must both be set first.
            AnimClip.publicSkel.ConnectToRefChannels(ObjScene.publicRefPose, result.ChannelList);

            AnimClip.publicSkel.CopyZeroSkel();

            ////Have to read the bytes first
            ByteCounter.ReadByteArray(ObjScene.publicGame.GetAnimByteArray(), input, "AnimTypeReader");

            // The header is read before the body, so Load starts from where LoadHeader stopped in
            // the shared anim buffer.
            result.LoadHeader(ObjScene.publicGame.GetAnimByteArray());
            result.Load(ObjScene.publicGame.GetAnimByteArray(), AnimClip.publicSkel, AnimClip.CurrentContentMan);


            ////Anim frames from file can have different coords, need to normalize them
            result.NormalizeFrameBounds();

            return result;
        }
    }


    public class BigFileTypeReader : ContentTypeReader<BigFile>
    {
        protected override BigFile Read(ContentReader input, BigFile existingInstance)
        {
            // The folder comes from a static field, so it must be set before the content manager
            // reads a big file.
            return BigFile.LoadBigFile(input, FileMan.folderNameStatic);
        }
    }
}
