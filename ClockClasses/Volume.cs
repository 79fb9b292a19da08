/*
 * Rectangular level volume whose edges are its position plus and minus the half sizes of the first
 * collision node of the "rectVol" draw node. Collision starts off. PostLoad asserts that the draw
 * and collision nodes exist, and that objects with collision on have zero depth and an update
 * distance of at least 1000, then gathers the collision extents. Debug drawing colors the
 * collision nodes with debugVolColor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Low;

[LevEditClass]
public class Volume : GameObj
{
    public static Vector3 debugVolColor = new Vector3(.1f, 1.0f, .5f);

    public float Left
    {
        get
        {
            return Pos.X - drawNode.CollNodes.CollStart.HalfSizeX;
        }
    }
    public float Right
    {
        get
        {
            return Pos.X + drawNode.CollNodes.CollStart.HalfSizeX;
        }
    }

    public float Top
    {
        get
        {
            // Y grows upward here: at Pos.Y 100 with HalfSizeY 20, Top is 120 and Bottom is 80.
            return Pos.Y + drawNode.CollNodes.CollStart.HalfSizeY;
        }
    }

    public float Bottom
    {
        get
        {
            return Pos.Y - drawNode.CollNodes.CollStart.HalfSizeY;
        }
    }

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        CollOn = false;
        this.drawNodeName = "rectVol";
    }

    public override void PostLoad()
    {
        base.PostLoad();

        ASSERT(drawNode != null && drawNode.CollNodes.CollStart != null, "Missing drawnode or collnode in Volume.");
        ASSERT(depthFull == 0.0f || !collOn, "Collision can't be turned on for objects with depth");
        ASSERT(updateDist >= 1000.0f || !collOn, "Update dist must be greater than 1000 for coll objects");

        GatherCollExtents(loadingThreadIndex);
    }

    public override void DebugDrawLevEditor(ObjScene editorDrawNode, DebugDraw ddraw)
    {
        // collNodeColor is set through the type name, so the color is a shared setting applied
        // before these nodes are drawn.
        CollNode.collNodeColor = debugVolColor;
        editorDrawNode.CollNodes.DebugDrawLevEditor(ddraw);
    }
    public override void DebugDraw(DebugDraw ddraw)
    {
        DebugDrawLevEditor(drawNode, ddraw);
    }
}

/// <summary>
/// Adds nothing to Volume, so it behaves exactly like one but is a separate [LevEditClass] type.
/// </summary>
[LevEditClass]
public class VolumeSimple : Volume
{
}
