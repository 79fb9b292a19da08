/*
 * Serves as the root of a level's object tree, a chain of layers under this node. Load reads the
 * object and layer id counters and the layer count, then loads each layer through LoadLayer,
 * chains the layers with SetNextDirect and reports progress through MidGame.objLoadMax and
 * objLoadCount. AddObj appends an object at the end of the tree, and AddObjSpecific places one
 * relative to a selected object. The draw methods recurse from ObjStart.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Reflection;

public class GameObjList : GameLayer
{
    public GameObjList(Level newLevel, string objName, Vector2 newPos)
        : base(newLevel, objName, newPos)
    { }

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);

        // make sure all objects are uniquely identified
        LowObj.objIdNum = 0;

        // The root is marked as always updating and starts in the updated state.
        alwaysUpdate = true;
        this.Updated = true;
    }

    /// <summary>
    /// An empty root takes the new object as its start. Otherwise the object is linked after the
    /// end found by RecursiveFindNextEnd and takes that end's Layer, or ObjStart's Layer when no
    /// end is found.
    /// </summary>
    public GameObj AddObj(GameObj newObj, Level newLevel, GameLayer newLayer)
    {
        newObj.LevelAccess = newLevel;

        if (ObjStart == null)
        {
            ObjStart = newObj;
            return newObj;
        }

        GameObj end = null;
        end = RecursiveFindNextEnd(ObjStart);

        if (end != null)
        {
            end.SetNextDirect(newObj);
            newObj.Layer = end.Layer;
        }
        else
        {
            ObjStart.SetNextDirect(newObj);
            newObj.Layer = ObjStart.Layer;
        }

        return newObj;
    }

    public GameObj AddObjSpecific(GameObj selectedObj, GameObj newObj, Level newLevel, GameLayer newLayer, bool addBefore)
    {
        if (selectedObj != null && selectedObj.IsGameLayer)
        {
            // A selected layer is replaced by its first child; when the layer has no children,
            // this call gets null and the last branch makes newObj the first child of newLayer.
            return AddObjSpecific(selectedObj.StartChild, newObj, newLevel, newLayer, addBefore);
        }
        else if (selectedObj != null)
        {
            // addBefore inserts ahead of the selection; otherwise the object goes ahead of the
            // selection's Next, which puts it right after the selection, or it is linked directly
            // when the selection ends the chain.
            if (addBefore)
            {
                selectedObj.Insert(newObj);
            }
            else if (selectedObj.Next != null)
            {
                selectedObj.Next.Insert(newObj);
            }
            else
                selectedObj.SetNextDirect(newObj);

            newObj.Layer = newLayer;
        }
        else
        {
            newLayer.Child = newObj;
            newObj.Layer = newLayer;
        }

        newObj.LevelAccess = newLevel;
        return newObj;
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        if (ObjStart != null)
        {
            GameObj.RecurseDebugDraw(ObjStart, ddraw);

            // The circle's radius is the start object's X scale plus the joint debug radius plus
            // 2.
            ddraw.DrawCircle(ObjStart.Pos, ObjStart.Scale.X + Joint.debugRad + 2, GameObj.colorWireframe);
        }
    }

    public void GameDraw(Microsoft.Xna.Framework.GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        if (ObjStart != null)
        {
            GameObj.RecurseDraw(ObjStart, graphics, ddraw, camInfo);
        }
    }

    /// <summary>
    /// When the root is empty, the setter goes through Child; otherwise it overwrites the
    /// startChild field directly.
    /// </summary>
    public GameObj ObjStart
    {
        get
        {
            return StartChild;
        }
        set
        {
            if (startChild == null)
                this.Child = value;
            else
                startChild = value;
        }
    }

    /// <summary>
    /// The caller has already read the type name; SpawnLayer creates the layer and its Load reads
    /// the rest of the entry.
    /// </summary>
    public static GameLayer LoadLayer(Assembly gameClassAss, Level newLevel, MidGame midGame, ByteArray sr, float version, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        GameLayer newLayer;

        newLayer = GameLayer.SpawnLayer(newLevel);
        newLayer.Load(gameClassAss, midGame, sr, version, contentMan);

        return newLayer;
    }

    public void Load(Assembly gameClassAss, MidGame midGame, ByteArray sr, float version, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        // The stream starts with the object id counter, then the layer id counter, then the layer
        // count, and both counters are restored before any layer loads.
        LowObj.objIdNum = LowObj.ReadInt(sr);
        GameLayer.layerIdNum = LowObj.ReadInt(sr);

        int numLayers = LowObj.ReadInt(sr);
        // objLoadCount is set after each layer following the first, so it reaches numLayers - 1 at
        // the end.
        MidGame.objLoadMax = numLayers;
        string typeName;

        this.ObjStart = null;

        if (numLayers > 0)
        {
            typeName = AnimNode.ReadString(sr);

            ASSERT(typeName == GameLayer.editLayerTypeString, "bad type");

            ObjStart = LoadLayer(gameClassAss, this.level, midGame, sr, version, contentMan);

            GameObj endObj = ObjStart;
            for (int i = 1; i < numLayers; i++)
            {
                typeName = AnimNode.ReadString(sr);
                ASSERT(typeName == GameLayer.editLayerTypeString, "bad type");

                GameObj newObj = LoadLayer(gameClassAss, this.level, midGame, sr, version, contentMan);

                endObj.SetNextDirect(newObj);
                endObj = newObj;
                MidGame.objLoadCount = i;
            }
        }
    }
}
