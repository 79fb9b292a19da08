/*
 * Stores a box as Max and Min corners and draws it through DebugDraw for debugging.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Bounding box
/// </summary>
public class BBox
{
    protected static float selectedRad = 2.0f;

    protected Vector2 max;
    protected Vector2 min;

    public Vector2 Max { get { return max;} set { max = value; } }
    public Vector2 Min { get { return min;} set { min = value; } }
    /// <summary>
    /// Midpoint of the two corners, for example max (4,6) and min (-2,2) give (1,4).
    /// </summary>
    public Vector2 Center { get { return new Vector2((max.X + min.X) * .5f, (max.Y + min.Y) * .5f); } }

    public BBox(Vector2 newMax, Vector2 newMin)
    {
        max = newMax;
        min = newMin;
    }
    public void DebugDraw(Vector2 ofsPos, DebugDraw ddraw, Vector3 color)
    {
        // Only the absolute Max components size the rectangle drawn at ofsPos, and Min is not
        // used, so max (-5,3) draws 5 by 3.
        ddraw.DrawRectInternal(ofsPos, Math.Abs(max.X), Math.Abs(max.Y), 0.0f, color, (int)(DebugDrawTypes.SCREENTYPE.POS | DebugDrawTypes.SCREENTYPE.ZOOM));
    }

    public void DebugDrawSelected(Vector2 ofsPos, DebugDraw ddraw, Vector3 color)
    {
        // Grows each size by selectedRad, turning 5 by 3 into 7 by 5.
        ddraw.DrawRectInternal(ofsPos, Math.Abs(max.X) + selectedRad, Math.Abs(max.Y) + selectedRad, 0.0f, color, (int)(DebugDrawTypes.SCREENTYPE.POS | DebugDrawTypes.SCREENTYPE.ZOOM));
    }

    public void DebugDrawIgnoreCamera(Vector2 ofsPos, DebugDraw ddraw, Vector3 color)
    {
        // Same size as DebugDraw, but passes no screen-type flags instead of POS and ZOOM.
        ddraw.DrawRectInternal(ofsPos, Math.Abs(max.X), Math.Abs(max.Y), 0.0f, color, 0);
    }

    public void DebugDrawSelectedIgnoreCamera(Vector2 ofsPos, DebugDraw ddraw, Vector3 color)
    {
        ddraw.DrawRectInternal(ofsPos, Math.Abs(max.X) + selectedRad, Math.Abs(max.Y) + selectedRad, 0.0f, color, 0);
    }
}
