/*
 * Groups child objects under one node of the GameObj tree. It keeps a bounding circle (center and
 * radius) and an average depth over its children, and uses them to decide each frame whether the
 * layer is within update range of the camera. Load reads the layer header and then each child by
 * type name: nested layers go through GameObjList.LoadLayer, other objects through LayerLoadObj,
 * and the kept children are chained with SetNextDirect. PostLoad and PostUpdate recompute the
 * extents that CheckToUpdate later tests. The static layerIdNum is shared by all layers as the
 * next id to hand out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Reflection;

public class GameLayer : GameObj
{
    /// <summary>
    /// UNUSED leaves the decision to CheckToUpdate's range test, ON forces the layer to update, and
    /// OFF forces it out of update even when A_U is set.
    /// </summary>
    public enum UPDATE_FORCE_STATE : int
    {
        UNUSED,
        ON,
        OFF
    }

    public GameLayer(Level newLevel, string objName, Vector2 newPos)
    {
        this.level = newLevel;
        // The id comes from the shared counter, which then moves on; Load can later replace the id
        // and push the counter past it.
        id = layerIdNum;
        layerIdNum = layerIdNum + 1;
        objName = objName + id;

        this.Pos = newPos;

        updating = new System.Threading.Mutex();

        // AddObjSpecific checks this flag through IsGameLayer and, when it is set, descends into
        // StartChild instead of inserting beside the layer.
        this.isGameLayer = true;
    }

    public static GameLayer SpawnLayer(Level newLevel)
    {
        return new GameLayer(newLevel, "Layer", Vector2.Zero);
    }

    /// <summary>
    /// Type name marking a layer entry in the level stream; Load compares child type names against
    /// it, and GameObjList.Load asserts every top-level entry matches it.
    /// </summary>
    public static string editLayerTypeString = "EditLayer";
    /// <summary>
    /// Next layer id to assign; the constructor increments it, Load raises it to one past any id it
    /// reads, and GameObjList.Load overwrites it from the stream.
    /// </summary>
    public static int layerIdNum = 0;

    public static Vector3 extentsDrawColorTop = new Vector3(1f, .5f, 1);
    public static Vector3 extentsDrawColorMid = new Vector3(1f, 0, .5f);

    protected UPDATE_FORCE_STATE updateForcedState = UPDATE_FORCE_STATE.UNUSED;
    public UPDATE_FORCE_STATE UpdateForcedState
    {
        get
        {
            return updateForcedState;
        }
        set
        {
            updateForcedState = value;
        }
    }

    public override Vector2 Pos
    {
        get
        {
            return pos;
        }
        set
        {
            pos = value;
        }
    }

    public override void Copy(GameObj obj)
    {
        this.Pos = obj.Pos;
        this.Depth = obj.Depth;
    }

    /// <summary>
    /// Average ExtentsPos of the children, set by CalcDrawExtents and used as the layer's center in
    /// the range test.
    /// </summary>
    protected Vector2 drawExtentsPos = Vector2.Zero;
    public override Vector2 ExtentsPos
    {
        get
        {
            return drawExtentsPos;
        }
        set
        {
            drawExtentsPos = value;
        }
    }

    /// <summary>
    /// Average DepthFull of the children, passed to CheckToUpdatePos as the layer's depth.
    /// </summary>
    protected float extentsDepth;

    protected float drawExtentsRadius;
    public override float DrawExtentsRadius
    {
        get
        {
            return drawExtentsRadius;
        }
    }

    public override float DrawExtentsRadiusSquared
    {
        get
        {
            return drawExtentsRadius * drawExtentsRadius;
        }
    }

    /// <summary>
    /// Makes two passes over the children: the first averages their positions and depths, and the
    /// second grows the radius to cover every child's own circle; with no children, all extents
    /// keep their previous values.
    /// </summary>
    public void CalcDrawExtents()
    {
        GameObj child = StartChild;

        if (child != null)
        {
            drawExtentsPos = child.ExtentsPos;
            extentsDepth = child.DepthFull;

            child = child.Next;
            int count = 1;
            while (child != null)
            {
                drawExtentsPos += child.ExtentsPos;
                extentsDepth += child.DepthFull;
                child = child.Next;
                count++;
            }
            // The mean is taken by multiplying by the reciprocal; count is at least 1 here because
            // the first child was already counted.
            drawExtentsPos = (1.0f / count) * drawExtentsPos;
            extentsDepth = (1.0f / count) * extentsDepth;

            drawExtentsRadius = 0;

            child = StartChild;
            while (child != null)
            {
                Vector2 diff = child.ExtentsPos - drawExtentsPos;
                float dist = diff.Length();

                // Both branches work out to radius = max(radius, dist + child radius). For
                // children at (0,0) and (4,0), each of radius 1, the center is (2,0): the first
                // child gives 2 + 1 = 3, and the second (also 3) leaves it at 3.
                if (dist < drawExtentsRadius)
                {
                    if (dist + child.DrawExtentsRadius > drawExtentsRadius)
                        drawExtentsRadius += child.DrawExtentsRadius - (drawExtentsRadius - dist);
                }
                else
                    drawExtentsRadius = dist + child.DrawExtentsRadius;

                child = child.Next;
            }
        }
    }

    /// <summary>
    /// Returns the updated flag and calls EnteredUpdateRange or ExitedUpdateRange only when that
    /// flag changes. OFF wins over every other reason to update, and the range test widens
    /// updateDist by the layer radius, so the layer stays in range while any part of its circle is
    /// near the camera.
    /// </summary>
    public override bool CheckToUpdate()
    {
        Vector2 extentsPos = ExtentsPos;

        if (UpdateForcedState == UPDATE_FORCE_STATE.OFF)
        {
            if (updated == true)
            {
                this.Updated = false;
                this.ExitedUpdateRange();
            }
            return false;
        }
        else if (this.A_U || updateForcedState == UPDATE_FORCE_STATE.ON ||
            GameObj.CheckToUpdatePos(
            this.level.midGame.camInfo.Pos,
            extentsPos,
            extentsDepth,
            updateDist + this.DrawExtentsRadius))
        {
            // UpdatedThisFrame is set only on this path, never when the layer is out of range or
            // forced off.
            UpdatedThisFrame = true;

            if (updated == false)
            {
                this.Updated = true;
                this.EnteredUpdateRange();
            }
        }
        else
        {
            if (updated == true)
            {
                this.Updated = false;
                this.ExitedUpdateRange();
            }
        }

        return updated;
    }

    public override void PostUpdate(FrameTime frameTime)
    {
        base.PostUpdate(frameTime);
        // Extents are rebuilt after the base update, so children that moved this frame are covered
        // by the next range test.
        this.CalcDrawExtents();
    }

    public override void PostLoad()
    {
        // depthFull and the squared update distance are set before the extents are computed, and
        // PreDrawLayerWork runs before CalcDrawExtents.
        depthFull = CalcDepthFull();

        updateDistSquared = updateDist * updateDist;

        this.PreDrawLayerWork();
        this.CalcDrawExtents();
    }

    public override void DebugDraw(DebugDraw ddraw)
    {
        ddraw.DrawRect(Pos, GameObj.debugRad, GameObj.debugRad, 0.0f, GameObj.colorWireframe);
    }

    public void Load(Assembly gameClassAss, MidGame midGame, ByteArray sr, float version, Microsoft.Xna.Framework.Content.ContentManager contentMan)
    {
        // A loaded id replaces the one given by the constructor, and the counter is raised so that
        // later new layers cannot reuse it.
        id = LowObj.ReadInt(sr);
        if (layerIdNum <= id)
            layerIdNum = id + 1;
        string name = AnimNode.ReadString(sr);

        bool unused = LowObj.ReadBool(sr);

        float x = LowObj.ReadFloat(sr);
        float y = LowObj.ReadFloat(sr);
        this.Pos = new Vector2(x, y);

        this.Depth = LowObj.ReadFloat(sr);

        // obj count
        int numChildren = LowObj.ReadInt(sr);
        string typeName;

        GameObj newObj = null;

        // The first entry is handled apart so that it can become the layer's Child; the loop below
        // links later entries after it.
        if (numChildren > 0)
        { // here because all layers have at least 1 child
            typeName = AnimNode.ReadString(sr);
            if (typeName == editLayerTypeString)
            {
                newObj = GameObjList.LoadLayer(gameClassAss, this.level, midGame, sr, version, contentMan);
                newObj.Layer = this;
            }
            else
                newObj = LayerLoadObj(typeName, gameClassAss, this.level, midGame, sr, version, this, contentMan);

            // check if we want to make sure that that the objects demands to be added to the level are all true.
            if (newObj.CheckDeleteDuringLevelLoad())
            {
                newObj.Delete();
                newObj = null;
            }

            if (newObj != null)
                this.Child = newObj;

            // endObj is the tail of the chain built so far; it is null when the first entry was
            // dropped.
            GameObj endObj = newObj;
            for (int i = 1; i < numChildren; i++)
            {
                typeName = AnimNode.ReadString(sr);
                if (typeName == editLayerTypeString)
                {
                    newObj = GameObjList.LoadLayer(gameClassAss, this.level, midGame, sr, version, contentMan);
                    newObj.Layer = this;
                }
                else
                {
                    newObj = LayerLoadObj(typeName, gameClassAss, this.level, midGame, sr, version, this, contentMan);
                    if (newObj.CheckDeleteDuringLevelLoad())
                    {
                        newObj.Delete();
                        newObj = null;
                    }
                }
                // When every earlier entry was dropped, the first kept one becomes the layer's
                // Child and the new tail.
                if (startChild == null && newObj != null)
                {
                    this.Child = newObj;
                    endObj = newObj;
                }
                else if (endObj != null && newObj != null)
                {
                    endObj.SetNextDirect(newObj);
                    endObj = newObj;
                }
            }
        }
    }

    /// <summary>
    /// Each layer creates its own mutex in the constructor.
    /// </summary>
    public System.Threading.Mutex updating;
}
