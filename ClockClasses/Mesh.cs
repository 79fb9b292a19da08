/*
 * Manages a tree of Quads hanging from a Mesh node, linked by StartChild for a first child and
 * Next for the following sibling. Recursive helpers walk that tree child first, then sibling, to
 * rescale, set blend modes, retexture, strip textures and gather vertex extents into one shared
 * CollExtents. Copy rebuilds another mesh's tree through RecursiveCopyBuild, and LoadNode builds
 * quads from a byte buffer; both resolve each quad's texture from the scene's skin path and rebind
 * it to joints found in ParentScene. Save writes the static Quad.nodeIdNum counter, a count and
 * the top-level sibling chain, and Load reads them back in the same order and relinks them as
 * siblings.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;

// A Mesh is created from a node connected to an AnimNode and contains a series of Quads.

#region Mesh (combination container for quads and start node to AnimNode)

public class Mesh : AnimNode
{
    protected CollExtents extents; // Local extents of all quads in this Mesh. That is, these are extents around the quads where pos is 0,0. 
    protected float vertExtentRadius; // The longest length from pos 0,0 to an extremity of all local extents.
    /// <summary>
    /// Kept so distance checks can compare squared lengths; GatherExtents is the only place it is
    /// set apart from the defaults.
    /// </summary>
    protected float vertExtentRadiusSquared; // The above vertExtentRadius squared for faster distance checks.

    /// <summary>
    /// The getter casts, so StartChild must be a Quad. With no start child yet, the setter goes
    /// through the Child property; otherwise it replaces the startChild field directly.
    /// </summary>
    public Quad QuadStart { get { return (Quad)StartChild; } 
        set { if (startChild == null) Child = value; else { startChild = value; } } }

    public CollExtents Extents { get { return extents; } }

    public float VertExtentRadius { get { return vertExtentRadius; } }

    public float VertExtentRadiusSquared { get { return vertExtentRadiusSquared; } }

    // Rescale sQuad and all it's children that use the old texture.
    public static void RecursiveAutoResizeQuad(Quad sQuad, Scene parentScene, string newTextureName, Texture2D newTexture,
        string oldTextureName, Texture2D oldTexture, ref bool changeMade)
    {
        // The scale factor is old size over new size per axis; for example, a 512x256 old texture
        // and a 256x256 new one give (2, 1). changeMade is only ever set to true, so the caller
        // initializes it.
        if (sQuad != null)
        {
            string textureName = parentScene.GetSkinPath(sQuad.TextureIndex);

            if (textureName == oldTextureName)
            {
                Vector2 modScale = new Vector2((float)oldTexture.Width / (float)newTexture.Width, (float)oldTexture.Height / (float)newTexture.Height);
                sQuad.IgnoreBindingMultiplyScale(modScale);
                changeMade = true;
            }

            // Children are visited before siblings, and recursion depth grows with both tree depth
            // and sibling count.
            if (sQuad.StartChild != null)
            {
                RecursiveAutoResizeQuad((Quad)sQuad.StartChild, parentScene, newTextureName, newTexture, oldTextureName, oldTexture, ref changeMade);
            }
            if (sQuad.Next != null)
            {
                RecursiveAutoResizeQuad((Quad)sQuad.Next, parentScene, newTextureName, newTexture, oldTextureName, oldTexture, ref changeMade);
            }
        }
    }

    // Set newBlend for sQuad and all it's children.
    public static void RecursiveSetBlendMode(Quad sQuad, Blend newBlend)
    {
        // No null check here, so sQuad must be non-null.
        sQuad.BlendMode = newBlend;

        if (sQuad.StartChild != null)
        {
            RecursiveSetBlendMode((Quad)sQuad.StartChild, newBlend);
        }
        if (sQuad.Next != null)
        {
            RecursiveSetBlendMode((Quad)sQuad.Next, newBlend);
        }
    }

    public static void RecursiveSetTexturePath(Quad sQuad, LowGame editor, string texturePath, int textureIndex, 
        bool matchIndex, bool onlySelected, ContentManager contentMan)
    {
        // With matchIndex false every quad qualifies; with onlySelected false selection is
        // ignored. An empty path clears the texture; otherwise it loads through the ContentManager
        // when one is given.
        if (sQuad.TextureIndex == textureIndex || !matchIndex)
        {
            if (sQuad.Selected || !onlySelected)
            {
                if (texturePath == string.Empty)
                    sQuad.SetTexture = null;
                else if (contentMan != null)
                    sQuad.LoadTextureContent(editor.graphics, contentMan, editor.fileMan.GetFullTextureFileName(texturePath), texturePath, editor.fileMan);
                else
                    sQuad.LoadTexture(editor.graphics, contentMan, editor.fileMan.GetFullTextureFileName(texturePath), texturePath, editor.fileMan);

                // Every affected quad takes the new index, even when its texture was cleared.
                sQuad.TextureIndex = textureIndex;
            }
        }

        if (sQuad.StartChild != null)
        {
            RecursiveSetTexturePath((Quad)sQuad.StartChild, editor, texturePath, textureIndex, 
                matchIndex, onlySelected, contentMan);
        }
        if (sQuad.Next != null)
        {
            RecursiveSetTexturePath((Quad)sQuad.Next, editor, texturePath, textureIndex,
                matchIndex, onlySelected, contentMan);
        }
    }

    public Mesh(string nodeName)
        : base(nodeName)
    {
        // Resets the shared quad id counter, so AddQuad names in this mesh start again from Quad0
        // unless Load restores a saved value.
        Quad.nodeIdNum = 0;
        extents = new CollExtents();

    }

    // Recursion.
    private void RecursiveGatherExtents(GraphicsDeviceManager graphics, Quad sQuad, CollExtents vertExtents)
    {
        // Each quad widens the same vertExtents object, so the result covers the whole tree.
        sQuad.GatherVertExtents(graphics, vertExtents);

        if (sQuad.StartChild != null)
        {
            RecursiveGatherExtents(graphics, (Quad)sQuad.StartChild, vertExtents);
        }
        if (sQuad.Next != null)
        {
            RecursiveGatherExtents(graphics, (Quad)sQuad.Next, vertExtents);
        }

    }

    public void GatherExtents(GraphicsDeviceManager graphics)
    {
        // Reset first so an empty mesh ends with zero extents and radius; for example, a radius of
        // 3 gives a squared radius of 9.
        extents.Reset();
        vertExtentRadius = 0;
        vertExtentRadiusSquared = 0;

        if (QuadStart != null)
        {
            RecursiveGatherExtents(graphics, QuadStart, extents);
            vertExtentRadius = extents.GetRadius();
            vertExtentRadiusSquared = vertExtentRadius * vertExtentRadius;
        }
    }

    // Removes all textures from the Mesh.
    public void RemoveTextures()
    {
        if (QuadStart != null)
        {
            RecursiveRemoveTextures(QuadStart);
        }
    }


    // Recursion.
    private void RecursiveRemoveTextures(Quad sQuad)
    {
        sQuad.SetTexture = null;

        if (sQuad.StartChild != null)
        {
            RecursiveRemoveTextures((Quad)sQuad.StartChild);
        }
        if (sQuad.Next != null)
        {
            RecursiveRemoveTextures((Quad)sQuad.Next);
        }
    }

    // Recursion.
    private void RecursiveCopyBuild(GraphicsDeviceManager graphics, Quad copyFrom, ref Quad startQuad, Quad addTo, Quad oldQuad,
            bool parentStartChild, ContentManager contentMan, FileMan fileMan, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
    {
        // Creates an empty quad of the same joint kind as the source, then GameCopy copies the
        // source's data into it.
        Quad newQuad = null;

        switch (copyFrom.nodeType)
        {
            case NodeType.ONE_JOINT:
                newQuad = new QuadOneJoint(ParentScene, Vector2.Zero, string.Empty, ParentScene.editor.graphics, string.Empty, string.Empty, contentMan, fileMan,
                                ParentScene.editor.worldMatrix, ParentScene.editor.viewMatrix, ParentScene.editor.projectionMatrix);
                break;
            case NodeType.TWO_JOINT:
                newQuad = new QuadTwoJoint(ParentScene, Vector2.Zero, string.Empty, ParentScene.editor.graphics, string.Empty, string.Empty, contentMan, fileMan,
                                ParentScene.editor.worldMatrix, ParentScene.editor.viewMatrix, ParentScene.editor.projectionMatrix);
                break;
        }

        newQuad.GameCopy(copyFrom);
        // The texture comes from the scene's skin path for the copied texture index, not from the
        // source quad's loaded texture.
        string texturePath = ParentScene.GetSkinPath(newQuad.TextureIndex);

        if (contentMan != null)
            newQuad.LoadTextureContent(ParentScene.editor.graphics, contentMan, ParentScene.editor.fileMan.GetFullTextureFileName(texturePath), texturePath, ParentScene.editor.fileMan);
        else
            newQuad.LoadTexture(ParentScene.editor.graphics, contentMan, ParentScene.editor.fileMan.GetFullTextureFileName(texturePath), texturePath, ParentScene.editor.fileMan);



        // A joint id of -1 means unbound. When both ids are set, both joints are looked up with
        // ParentScene.FindJoint; when only the first is set, it is found with
        // RecursiveFindNodeById. Rebind happens only if the found nodes are Joints.
        if (newQuad.LoadedBindJointTwoId != -1 && newQuad.LoadedBindJointId != -1)
        {
            AnimNode sjBind = null;
            ParentScene.FindJoint(newQuad.LoadedBindJointId, ref sjBind);

            AnimNode sjBindTwo = null;
            ParentScene.FindJoint(newQuad.LoadedBindJointTwoId, ref sjBindTwo);

            if (sjBind != null && sjBind is Joint && sjBindTwo != null && sjBindTwo is Joint)
            {
                newQuad.Rebind((Joint)sjBind, (Joint)sjBindTwo, ParentScene);
            }
        }
        else if (newQuad.LoadedBindJointId != -1)
        {
            AnimNode sjBind = null;
            RecursiveFindNodeById(ParentScene, newQuad.LoadedBindJointId, ref sjBind);

            if (sjBind != null && sjBind is Joint)
            {
                newQuad.Rebind((Joint)sjBind, ParentScene);
            }
        }


        // The first quad created becomes the root. For a source A with child B, B's sibling D and
        // A's sibling C: C' is linked after A' by SetNextDirect; B' arrives with parentStartChild
        // true, so addTo becomes A' and A'.SetChildDirect(B') is called; D' arrives with addTo A'
        // and goes to A'.SetChildDirect as well.
        if (startQuad == null)
        {
            startQuad = newQuad;
        }
        else if (addTo == null && !parentStartChild)
        {
            // A top-level sibling has no parent copy, so it follows the copy before it.
            oldQuad.SetNextDirect(newQuad);
        }
        else
        {
            if (parentStartChild) // Quad child of Start
            {
                if (oldQuad != null)
                {
                    addTo = oldQuad; // The new quad will be added to oldQuad's child. Addto never reaches NULL. 
                    // We continue up the depths adding the first quad to start.
                }
            }

            addTo.SetChildDirect(newQuad); // Will never set start. That is set at the beginning w/ syntax: startQuad = newQuad;
        }

        if (copyFrom.Next != null)
        {
            // The new copy becomes oldQuad for both recursive calls, so a sibling links after it
            // and a child attaches beneath it.
            oldQuad = newQuad;
            RecursiveCopyBuild(graphics, (Quad)copyFrom.Next, ref startQuad, addTo, oldQuad, false,
                contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix);
        }
        if (copyFrom.StartChild != null)
        {
            oldQuad = newQuad;
            RecursiveCopyBuild(graphics, (Quad)copyFrom.StartChild, ref startQuad, addTo, oldQuad, true,
                contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix);
        }
    }

    public void Copy(Mesh source, GraphicsDeviceManager graphics, ContentManager contentMan, FileMan fileMan, Matrix worldMatrix,
       Matrix viewMatrix, Matrix projectionMatrix)
    {
        // An empty source leaves this mesh unchanged.
        if (source.QuadStart != null)
        {
            Quad startQuad = null;
            RecursiveCopyBuild(graphics, source.QuadStart, ref startQuad, null, null, true, 
                contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix);

            // Assigns the field directly rather than through the QuadStart setter.
            startChild = startQuad;
        }
    }

    public Quad AddQuad(Vector2 startPos, GraphicsDeviceManager graphics, string newFileName, string loadFilePathName,
        ContentManager contentMan, FileMan fileMan, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
    {
        // The name uses the shared counter, so names depend on every quad created since the last
        // reset.
        Quad newQuad = new QuadTwoJoint(ParentScene, startPos, "Quad" + Quad.nodeIdNum.ToString(), graphics, newFileName, 
            loadFilePathName, contentMan, fileMan, worldMatrix,
            viewMatrix, projectionMatrix);

        if (QuadStart == null)
        {
            QuadStart = newQuad;
            return newQuad;
        }

        // Appends to the end of the top-level chain; if RecursiveFindNextEnd returns null, the
        // quad goes directly after QuadStart.
        AnimNode nextEnd = null;
        nextEnd = RecursiveFindNextEnd(QuadStart);

        if (nextEnd != null)
        {
            nextEnd.SetNextDirect(newQuad);
        }
        else
        {
            QuadStart.SetNextDirect(newQuad);
        }

        return newQuad;
    }

    // Draw a range of quads.
    public void Draw(Quad drawQuadStart, Quad drawQuadEnd, GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        // Nothing is drawn when the mesh's DrawOn is off or the start quad is null.
        if (drawQuadStart != null && DrawOn)
            RecurseDrawLimit(drawQuadStart, drawQuadEnd, graphics, camInfo);
    }

    public void Draw(Quad drawQuadStart, GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        if (drawQuadStart != null && DrawOn)
            RecurseDraw(drawQuadStart, graphics, camInfo);
    }

    public override void Draw(GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        if (QuadStart != null && DrawOn)
            RecurseDraw(QuadStart, graphics, camInfo);
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        if (QuadStart != null && DrawOn)
        {
            RecurseDebugDraw(QuadStart, ddraw);
            // Marks the mesh with a circle around its first quad, with a radius of that quad's X
            // scale plus debugRad plus 2.
            ddraw.DrawCircle(QuadStart.Pos, QuadStart.Scale.X + Quad.debugRad + 2, colorSelected);
        }
    }

    private void DeleteUnbindCallback(AnimNode node)
    {
        // Unbinds a quad when either of its bound joints is flagged Deleted.
        Quad quad = (Quad)node;

        if (quad != null)
        {
            if ((quad.BindJoint != null && quad.BindJoint.Deleted) || (quad.BindJointTwo != null && quad.BindJointTwo.Deleted))
            {
                quad.Unbind();
            }
        }
    }

    public void DeleteUnbind()
    {
        if (QuadStart != null)
        {
            // Hands the callback to RecursiveCall starting at QuadStart; nothing happens for an
            // empty mesh.
            RecursiveCall(QuadStart, DeleteUnbindCallback);
        }
    }

    private Quad LoadNode(ByteArray sr, float version, TBox.ONCallback setONCallback, ContentManager contentMan, FileMan fileMan)
    {
        // The record starts with an int type tag; Load then reads the rest, and must run before
        // the texture and binding steps because they use the TextureIndex and bind ids it fills
        // in.
        int nodeType = ReadInt(sr);
        Quad newQuad = null;

        switch (nodeType)
        {
            case (int)NodeType.ONE_JOINT:
                newQuad = new QuadOneJoint(ParentScene, Vector2.Zero, string.Empty, ParentScene.editor.graphics, string.Empty, string.Empty,
                                contentMan, fileMan, ParentScene.editor.worldMatrix, ParentScene.editor.viewMatrix, ParentScene.editor.projectionMatrix);
                break;
            case (int)NodeType.TWO_JOINT:
                newQuad = new QuadTwoJoint(ParentScene, Vector2.Zero, string.Empty, ParentScene.editor.graphics, string.Empty, string.Empty,
                                contentMan, fileMan, ParentScene.editor.worldMatrix, ParentScene.editor.viewMatrix, ParentScene.editor.projectionMatrix);
                break;
        }

        // The callback is only attached when allowTBoxes is set.
        if (LowGame.allowTBoxes)
            newQuad.nodeBox.onCallback = setONCallback;

        newQuad.Load(sr, version, contentMan);
        string texturePath = ParentScene.GetSkinPath(newQuad.TextureIndex);

        if (contentMan != null)
            newQuad.LoadTextureContent(ParentScene.editor.graphics, contentMan, ParentScene.editor.fileMan.GetFullTextureFileName(texturePath), texturePath, ParentScene.editor.fileMan);
        else
            newQuad.LoadTexture(ParentScene.editor.graphics, contentMan, ParentScene.editor.fileMan.GetFullTextureFileName(texturePath), texturePath, ParentScene.editor.fileMan);


        if (newQuad.LoadedBindJointTwoId != -1 && newQuad.LoadedBindJointId != -1)
        {
            AnimNode sjBind = null;
            ParentScene.FindJoint(newQuad.LoadedBindJointId, ref sjBind);

            AnimNode sjBindTwo = null;
            ParentScene.FindJoint(newQuad.LoadedBindJointTwoId, ref sjBindTwo);

            if (sjBind != null && sjBind is Joint && sjBindTwo != null && sjBindTwo is Joint)
            {
                newQuad.Rebind((Joint)sjBind, (Joint)sjBindTwo, ParentScene);
            }
        }
        else if (newQuad.LoadedBindJointId != -1)
        {
            AnimNode sjBind = null;
            RecursiveFindNodeById(ParentScene, newQuad.LoadedBindJointId, ref sjBind);

            if (sjBind != null && sjBind is Joint)
            {
                newQuad.Rebind((Joint)sjBind, ParentScene);
            }
        }

        return newQuad;
    }

    // The save functions write the name of the node at the beginning. We don't need to write base.Save().
    // version = program version
    public override void Save(FileStream fs, float version)
    {
        // Layout: the id counter line, a count line, then each quad on the top-level Next chain.
        // The count covers that chain only.
        AddTextLine(fs, Quad.nodeIdNum.ToString());

        AnimNode sq = QuadStart;
        int count = 0;
        while (sq != null)
        {
            count++;
            sq = sq.Next;
        }
        AddTextLine(fs, count.ToString());

        if (QuadStart != null)
        {
            sq = QuadStart;
            while (sq != null)
            {
                sq.Save(fs, version);
                sq = sq.Next;
            }
        }
    }

    // setONCallback = ability to set box drawn/fill color, so can make selective.
    public void Load(ByteArray sr, float version, TBox.ONCallback setONCallback, ContentManager contentMan)
    {
        // Restores the shared counter so later AddQuad names continue from the saved value; the
        // read order must match Save.
        Quad.nodeIdNum = ReadInt(sr);
        int count = ReadInt(sr);

        // Any existing chain is dropped; a count of 0 leaves the mesh empty.
        QuadStart = null;
        if (count > 0)
        {
            QuadStart = LoadNode(sr, version, setONCallback, contentMan, ParentScene.editor.fileMan);
            // The first loaded quad is marked selected.
            QuadStart.Selected = true;

            Quad quad = QuadStart;

            // Starts at 1 because the first quad was loaded above; each later quad is linked as
            // the next sibling of the one before.
            for (int i = 1; i < count; i++)
            {
                Quad curQuad = LoadNode(sr, version, setONCallback, contentMan, ParentScene.editor.fileMan);
                quad.SetNextDirect(curQuad);
                quad = curQuad;
            }
        }
    }
}

#endregion
