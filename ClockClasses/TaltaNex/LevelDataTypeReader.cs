/*
 * A content-pipeline reader that turns a level asset into a Level. It copies the asset's bytes
 * into the game's shared level buffer and has a new Level parse them with GameLoad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

namespace TaltaNex
{
    public class LevelDataTypeReader : Microsoft.Xna.Framework.Content.ContentTypeReader<Level>
    {
        /// <summary>
        /// existingInstance is ignored, so each read builds a fresh Level. The byte buffer is
        /// shared through the game object, so the read and GameLoad have to run back to back.
        /// </summary>
        protected override Level Read(Microsoft.Xna.Framework.Content.ContentReader input, Level existingInstance)
        {

            Level curLevel = new Level();
            {
                ByteCounter.ReadByteArray(ObjScene.publicGame.GetLevelByteArray(), input, "LevelDataTypeReader");
                curLevel.GameLoad(ObjScene.publicGame.GetLevelByteArray());
            }

            return curLevel;
        }
    }
}
