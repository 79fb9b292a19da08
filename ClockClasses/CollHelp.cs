using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using EHelp;

/// <summary>
/// Facilitates Collision Detection through several functions
/// </summary>
public static class CollHelp
{
    #region Data

    public static float megaNumber = 100000.0f;

    #endregion

    #region Gather Extents Functions

    /// <summary>
    /// Gather extents info using a point
    /// </summary>
    public static void GatherPointExtents(Vector2 point, CollExtents extents)
    {
        // Each axis only ever widens. extents must start with min above and max below any point
        // for the first point to register.
        extents.max.X = (point.X > extents.max.X) ? point.X : extents.max.X;
        extents.min.X = (point.X < extents.min.X) ? point.X : extents.min.X;
        extents.max.Y = (point.Y > extents.max.Y) ? point.Y : extents.max.Y;
        extents.min.Y = (point.Y < extents.min.Y) ? point.Y : extents.min.Y;
    }

    /// <summary>
    /// Gather extents info using a line
    /// </summary>
    public static void GatherLineExtents(Vector2 startPos, Vector2 endPos, CollExtents extents)
    {
        // Only the two endpoints are needed, since a straight segment never leaves their box.
        GatherPointExtents(startPos, extents);
        GatherPointExtents(endPos, extents);
    }
    
    /// <summary>
    /// Gather extents info using a rectangle
    /// </summary>
    public static void GatherRectExtents(Vector2 pos, Vector2 halfSize, float angle, CollExtents extents, int threadIndex)
    {
        // Gather extents from the four corner points
        GetRectPoints(pos, halfSize, angle, ref CollExtents.extentsVecs[threadIndex].vecPts);

        // Corners are written into the per-thread scratch array, so threadIndex must be unique per
        // concurrent caller.
        for (int i = 0; i < 4; ++i)
        {
            GatherPointExtents(CollExtents.extentsVecs[threadIndex].vecPts[i], extents);
        }
    }

    /// <summary>
    /// Gather extents info using a circle
    /// </summary>
    public static void GatherCircleExtents(Vector2 pos, float rad, CollExtents extents)
    {
        // The circle's bounding box is pos plus and minus rad on both axes. A negative rad would
        // swap the corners but still widen the same box.
        Vector2 pt1 = new Vector2(pos.X + rad, pos.Y + rad);
        Vector2 pt2 = new Vector2(pos.X - rad, pos.Y - rad);

        GatherPointExtents(pt1, extents);
        GatherPointExtents(pt2, extents);
    }

    #endregion

    #region Line Collision Functions


    /// <summary>
    /// Internal function for LineLine collision
    /// 
    /// Checks for a hit between line segment (pt1, pt2) and line segment (pt3, pt4)
    /// </summary>
    private static bool LineLineHitInternal(ref Vector2 point, ref float t, Vector2 pt1, Vector2 pt2, Vector2 pt3, Vector2 pt4)
    {
        float dX = pt2.X - pt1.X;
        float dY = pt2.Y - pt1.Y;

        // Calculate Denominator value
        float denom = (pt4.Y - pt3.Y) * dX - (pt4.X - pt3.X) * dY;

        // Coincidental (0/0) or Parallel (n/0) [Can't strike]
        if (denom == 0.0f) { return false; }

        // Solve Equations
        float ua = ((pt4.X - pt3.X) * (pt1.Y - pt3.Y) - (pt4.Y - pt3.Y) * (pt1.X - pt3.X)) / denom;
        float ub = (dX * (pt1.Y - pt3.Y) - dY * (pt1.X - pt3.X)) / denom;

        // Check if line segment (pt1, pt2) hits line segment (pt3, pt4)
        if (ua >= 0.0f && ua <= 1.0f && ub >= 0.0f && ub <= 1.0f)
        {
            // t and point are written only on a hit, so callers keep whatever they passed in when
            // there is no hit.
            t = ua;

            point.X = pt1.X + t * dX;
            point.Y = pt1.Y + t * dY;

            // if the lines hit then return true
            return true;
        }

        return false;
    }


    /// <summary>
    /// Gets the normal for a line
    /// </summary>
    private static Vector2 LineNormal(Vector2 pt1, Vector2 pt2, Vector2 pt3, Vector2 pt4)
    {
        // The normal is the unit perpendicular of the struck edge (pt3, pt4). The movement
        // direction (pt1, pt2) only picks which way it faces.
        Vector2 rPerp = pt3 - pt4;
        Vector2 dirRay = pt2 - pt1;

        rPerp.Normalize();
        float oldX = rPerp.X;
        rPerp.X = rPerp.Y;
        rPerp.Y = -oldX;

        float dot;
        Vector2.Dot(ref rPerp, ref dirRay, out dot);
        // The normal is flipped so it faces against the movement, which makes its dot with the ray
        // never positive.
        rPerp = (dot > 0.0f) ? Vector2.Negate(rPerp) : rPerp;

        return rPerp;
    }


    /// <summary>
    /// Checks if a LineSegment (pt1 and pt2) and a LineSegment (pt3 and pt4) are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    public static bool LineLineHit(Vector2 pt1, Vector2 pt2, Vector2 pt3, Vector2 pt4, bool fullInfo, CollHit collHit)
    {
        // It starts above 1, so an untouched t is never taken for a hit fraction.
        float t = 2.0f;
        bool hitObj = false;
        Vector2 hitPoint = Vector2.Zero;

        // Only a hit no later than the one already stored in collHit.t replaces it, so repeated
        // calls keep the earliest hit.
        if (LineLineHitInternal(ref hitPoint, ref t, pt1, pt2, pt3, pt4) && t <= collHit.t)
        {
            hitObj = true;
            collHit.hit = true;
            collHit.t = t;
            collHit.pos = hitPoint;
            collHit.normal = LineNormal(pt1, pt2, pt3, pt4);
        }

        return hitObj;
    }

    /// <summary>
    /// Uses Angle and HalfSize to get the 4 Point Corners
    /// </summary>
    private static void GetRectPoints(Vector2 otherPos, Vector2 otherHalfSize, float otherAngle, ref Vector2[] pts)
    {
        // The half-diagonal angles add up to a quarter turn, so stepping by 2*tanAngle1 and then
        // 2*tanAngle2 walks the corners in order around the rectangle. For halfSize (1,1) and
        // angle 0 the corners come out as pos+(1,1), (1,-1), (-1,-1), (-1,1).
        float tanAngle1 = (float)Math.Atan2(otherHalfSize.Y, otherHalfSize.X);
        float tanAngle2 = (float)Math.Atan2(otherHalfSize.X, otherHalfSize.Y);

        // The rectangle's angle is subtracted here, so the whole corner walk is rotated by it.
        float newAngle = tanAngle2 - otherAngle;
        // Every corner lies one half-diagonal from the centre, e.g. halfSize (3,4) gives len 5.
        float len = otherHalfSize.Length();

        pts[0] = new Vector2(otherPos.X + len * (float)Math.Sin(newAngle), otherPos.Y + len * (float)Math.Cos(newAngle));
        newAngle += 2.0f * tanAngle1;
        pts[1] = new Vector2(otherPos.X + len * (float)Math.Sin(newAngle), otherPos.Y + len * (float)Math.Cos(newAngle));
        newAngle += 2.0f * tanAngle2;

        pts[2] = new Vector2(otherPos.X + len * (float)Math.Sin(newAngle), otherPos.Y + len * (float)Math.Cos(newAngle));
        newAngle += 2.0f * tanAngle1;
        pts[3] = new Vector2(otherPos.X + len * (float)Math.Sin(newAngle), otherPos.Y + len * (float)Math.Cos(newAngle));
    }

    /// <summary>
    /// Checks if a LineSegment (pt1 and pt2) and a Rectangle defined by another position and half size are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    public static bool LineRectHit(Vector2 startPos, Vector2 endPos,
        Vector2 otherPos, Vector2 otherHalfSize, float otherAngle, CollRectFrameInfo otherRectFrameInfo, bool fullInfo, CollHit collHit)
    {
        // Make sure point data is updated if needed
        if (!otherRectFrameInfo.ValidInfo())
        {
            otherRectFrameInfo.Reset();
            GetRectPoints(otherPos, otherHalfSize, otherAngle, ref otherRectFrameInfo.pts);
        }

        // Use points in collision line
        return LineRectHitInternal(startPos, endPos, otherPos, otherHalfSize, otherAngle, ref otherRectFrameInfo.pts, fullInfo, collHit);
    }

    /// <summary>
    /// Checks if a LineSegment (pt1 and pt2) and a Rectangle defined by another position and half size are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    public static bool LineRectHit(Vector2 startPos, Vector2 endPos,
        Vector2 otherPos, Vector2 otherHalfSize, float otherAngle, bool fullInfo, CollHit collHit, int threadIndex)
    {
        // Get points
        GetRectPoints(otherPos, otherHalfSize, otherAngle, ref CollExtents.extentsVecs[threadIndex].vecOtherPts);

        // Use points in collision line
        return LineRectHitInternal(startPos, endPos, otherPos, otherHalfSize, otherAngle, ref CollExtents.extentsVecs[threadIndex].vecOtherPts, fullInfo, collHit);
    }

    /// <summary>
    /// Checks if a Line and a Rectangle defined by another position, half size, and array of lines are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    private static bool LineRectHitInternal(Vector2 startPos, Vector2 endPos, Vector2 otherPos, Vector2 otherHalfSize, 
        float otherAngle, ref Vector2[] otherVecPts, bool fullInfo, CollHit collHit)
    {
        bool hitObj = false;

        // The lines cannot just cross without there being an actual penetration
        // Use other method for that
        Vector2 hitPoint = Vector2.Zero;
        int hitSide = -1;

        // Loop through points to get all 4 sides
        for (int i = 0; i < 4; ++i)
        {
            // Corner 3 wraps back to corner 0 to close the fourth edge.
            int iNext = (i == 3) ? 0 : i + 1;

            // t is reset for each edge, and an edge only wins if it is no later than the stored
            // hit. The last edge kept is the nearest one along the movement.
            float t = 1.0f;

            // Check if line is triggered against the rectangle's face
            if (LineLineHitInternal(ref hitPoint, ref t, startPos, endPos, otherVecPts[i], otherVecPts[iNext]) && t <= collHit.t)
            {
                hitObj = true;

                collHit.t = t;
                collHit.pos = hitPoint;
                hitSide = i;
            }
        }

        // Fill in info if the line is hit
        if (hitObj)
        {
            collHit.hit = true;
            // The start point is tested as well, so a segment that begins inside and leaves
            // through a face still reports startInside.
            collHit.startInside |= PointRectHitInternal(startPos, otherVecPts);

            // hitSide is set whenever hitObj is true, so it is a valid index 0..3 here.
            int iNext = (hitSide == 3) ? 0 : hitSide + 1;
            collHit.normal = LineNormal(startPos, endPos, otherVecPts[hitSide], otherVecPts[iNext]);
        }
        // If line is not hit, then it can still be completely within the rectangle with no faces triggered
        else
        {
            // If no face is crossed, the whole segment is either inside or fully outside. Testing
            // the start point alone decides which.
            hitObj = PointRectHitInternal(startPos, otherVecPts);

            // Line start is inside
            collHit.startInside |= hitObj;
            collHit.allInside |= hitObj;

            if (hitObj)
            {
                // When both ends are inside, the hit is at the very start. An earlier stored hit
                // (t already 0) is left alone.
                if (collHit.t > 0.0f)
                {
                    // Hit is (0.0f, startPos)
                    collHit.t = 0.0f;
                    collHit.pos = startPos;
                }
            }

            // Add up hits
            collHit.hit |= hitObj;
        }

        return hitObj;
    }

    /// <summary>
    /// Checks if a LineSegment (pt1 and pt2) and a Circle defined by another position and radius are intersecting.
    /// If they are, it fills in CollHit with all proper impact data. (Only needs to be inside FullInfoDist)
    /// </summary>
    public static bool LineCircleHit(Vector2 pt1, Vector2 pt2, Vector2 circPoint, float circRad, bool fullInfo, CollHit collHit)
    {
        return LineCircleHitInternal(pt1, pt2, circPoint, circRad, fullInfo, collHit);
    }

    /// <summary>
    /// Checks if a Line and a Circle are intersecting. (Only needs to be inside FullInfoDist)
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    private static bool LineCircleHitInternal(Vector2 pt1, Vector2 pt2, Vector2 circPoint, float circRad, bool fullInfo, CollHit collHit)
    {
        // Get Terms
        Vector2 d = pt2 - pt1;
        Vector2 distVec = circPoint - pt1;

        float distVecLenSquare = distVec.LengthSquared();

        float numer;
        Vector2.Dot(ref distVec, ref d, out numer);
        // numer > 0 means the circle centre lies ahead of pt1 along the movement. tEntry is the
        // sign used to step from the closest point back to the entry side.
        float tEntry = (numer > 0.0f) ? -1.0f : 1.0f;
        float denom;
        Vector2.Dot(ref d, ref d, out denom);
        // This is the projection of the centre onto the infinite line as a fraction of d. A
        // zero-length segment makes denom zero.
        float t = numer / denom;

        // The unclamped closest point is kept for the chord calculation. The clamped one below is
        // used only for the overlap test.
        Vector2 closestPoint = pt1 + t * d;

        // Offset and Clamp
        if (t < 0.0f) { t = 0.0f; }
        if (t > 1.0f) { t = 1.0f; }

        Vector2 adjClosestPoint = pt1 + t * d;

        Vector2 adjDistVec = circPoint - adjClosestPoint;
        float distToClosestSquare;
        Vector2.Dot(ref adjDistVec, ref adjDistVec, out distToClosestSquare);

        float radSquared = circRad * circRad;

        // Same as PointHitCircle(circPoint, pt1, pt2)
        bool hitObj = (distToClosestSquare <= radSquared);

        // Line Intersects
        if (hitObj)
        {
            // Only worry about the rest of this if full info is needed (CLOSE)
            if (fullInfo)
            {
                // Get info on where exactly touch point is
                Vector2 intDist = closestPoint - circPoint;
                float intDistDist = intDist.Length();
                // acos then sin gives the half-chord length sqrt(r² - dist²). For example r 5 and
                // distance 3 give subSize 4.
                float angle = (float)Math.Acos(intDistDist / circRad);
                float subSize = (float)(circRad * Math.Sin(angle));

                Vector2 segmentVec = d;
                d.Normalize();
                // If pt1 already starts inside the circle, the sign flips so the contact point is
                // taken on the far side, where the segment exits.
                tEntry = (numer>0.0f) ? ((Vector2.DistanceSquared(pt1, circPoint) < radSquared) ? -tEntry : tEntry) : tEntry;
                Vector2 tMove1 = d * tEntry * subSize + closestPoint;
                Vector2 tDiff1 = tMove1 - pt1;

                // The contact point's distance from pt1 is taken as a fraction of the segment
                // length. It is always non-negative, whichever side of pt1 the point lies on.
                float tLength = tDiff1.Length() / segmentVec.Length();

                // Only need to get info if intersectMove is smaller
                if (tLength <= collHit.t)
                {
                    if (distVecLenSquare < radSquared)
                    {
                        collHit.startInside = true;
                    }

                    collHit.hit = true;
                    collHit.t = tLength;
                    collHit.pos = tMove1;

                    // The normal points from the circle centre out through the contact point.
                    Vector2 normal = collHit.pos - circPoint;
                    normal.Normalize();

                    collHit.normal = normal;
                }
                else
                {
                    hitObj = false;
                }

            }
            // Don't need full info
            else
            {
                // Without full info only the overlap is recorded, and t, pos and normal are left
                // as they were.
                collHit.hit = true;
            }
        }

        return hitObj;
    }

    #endregion

    #region Rect Collision Functions

    /// <summary>
    /// Checks if every point is inside another rect defined by 4 points and a pos (in order)
    /// </summary>
    private static bool RectInsideRect(Vector2[] pts, Vector2[] otherPts)
    {
        // Every corner must pass. A single corner outside means the rectangle is not fully
        // contained.
        for (int i = 0; i < 4; ++i)
        {
            if (!PointRectHitInternal(pts[i], otherPts))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize and another Rectangle defined by another Position and HalfSize are intersecting.
    /// If they are, it fills in CollHit with all proper impact data. (BothClose)
    /// </summary>
    public static bool RectRectHit(Vector2 pos, Vector2 halfSize, float angle, CollRectFrameInfo rectFrameInfo,
        Vector2 otherPos, Vector2 otherHalfSize, float otherAngle, CollRectFrameInfo otherRectFrameInfo, bool fullInfo, CollHit collHit)
    {
        // Standard collision only works if the angles are both zero
        if (angle == 0.0f && otherAngle == 0.0f)
        {
            return RectRectHit(pos, halfSize, otherPos, otherHalfSize, fullInfo, collHit);
        }
        else // Rotated
        {
            // Get Points if missing
            if (!rectFrameInfo.ValidInfo())
            {
                rectFrameInfo.Reset();
                GetRectPoints(pos, halfSize, angle, ref rectFrameInfo.pts);
            }

            if (!otherRectFrameInfo.ValidInfo())
            {
                otherRectFrameInfo.Reset();
                GetRectPoints(otherPos, otherHalfSize, otherAngle, ref otherRectFrameInfo.pts);
            }

            // Use points in calculations
            return RectRectHitInternal(pos, halfSize, angle, rectFrameInfo.pts, otherPos, otherHalfSize, otherAngle, otherRectFrameInfo.pts, fullInfo, collHit);
        }
    }

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize and another Rectangle defined by another Position and HalfSize are intersecting.
    /// If they are, it fills in CollHit with all proper impact data. (BothClose)
    /// </summary>
    public static bool RectRectHit(Vector2 pos, Vector2 halfSize, float angle, Vector2 otherPos, Vector2 otherHalfSize, float otherAngle, 
        CollRectFrameInfo otherRectFrameInfo, bool fullInfo, CollHit collHit, int threadIndex)
    {
        // Standard collision only works if the angles are both zero
        if (angle == 0.0f && otherAngle == 0.0f)
        {
            return RectRectHit(pos, halfSize, otherPos, otherHalfSize, fullInfo, collHit);
        }
        else // Rotated
        {
            // Get Points if regular one is missing
            GetRectPoints(pos, halfSize, angle, ref CollExtents.extentsVecs[threadIndex].vecPts);

            // Update rect points if missing
            if (!otherRectFrameInfo.ValidInfo())
            {
                otherRectFrameInfo.Reset();
                GetRectPoints(otherPos, otherHalfSize, otherAngle, ref otherRectFrameInfo.pts);
            }

            // Use points in calculations
            return RectRectHitInternal(pos, halfSize, angle, CollExtents.extentsVecs[threadIndex].vecPts, otherPos, otherHalfSize, otherAngle, otherRectFrameInfo.pts, fullInfo, collHit);
        }
    }

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize and another Rectangle defined by another Position and HalfSize are intersecting.
    /// If they are, it fills in CollHit with all proper impact data. (BothMid)
    /// </summary>
    public static bool RectRectHit(Vector2 pos, Vector2 halfSize, float angle, Vector2 otherPos, Vector2 otherHalfSize, float otherAngle,
        bool fullInfo, CollHit collHit, int threadIndex)
    {
        // Standard collision only works if the angles are both zero
        if (angle == 0.0f && otherAngle == 0.0f)
        {
            return RectRectHit(pos, halfSize, otherPos, otherHalfSize, fullInfo, collHit);
        }
        else // Rotated
        {
            // Get points for both objects
            GetRectPoints(pos, halfSize, angle, ref CollExtents.extentsVecs[threadIndex].vecPts);
            GetRectPoints(otherPos, otherHalfSize, otherAngle, ref CollExtents.extentsVecs[threadIndex].vecOtherPts);

            // Use points in calculations
            return RectRectHitInternal(pos, halfSize, angle, CollExtents.extentsVecs[threadIndex].vecPts, otherPos, otherHalfSize, otherAngle, CollExtents.extentsVecs[threadIndex].vecOtherPts, fullInfo, collHit);
        }
    }

    /// <summary>
    /// Internal rectangle rotated vs rectangle rotated collision function.
    /// If they are, it fills in CollHit with all proper impact data.
    /// </summary>
    private static bool RectRectHitInternal(Vector2 pos, Vector2 halfSize, float angle, Vector2[] vecPtsIn, Vector2 otherPos, Vector2 otherHalfSize, float otherAngle, Vector2[] vecOtherPtsIn, bool fullInfo, CollHit collHit)
    {
        // Go through every line on both objects to find intersection
        int i, iNext, j, jNext;
        float t;
        Vector2 hitPoint = Vector2.Zero;
        for (i = 0; i < 4; ++i)
        {
            iNext = (i == 3) ? 0 : i + 1;

            for (j = 0; j < 4; ++j)
            {
                jNext = (j == 3) ? 0 : j + 1;

                // Standard check for intersection
                t = 1.0f;
                // The first crossing no later than the stored collHit.t is returned at once.
                if (LineLineHitInternal(ref hitPoint, ref t, vecPtsIn[i], vecPtsIn[iNext], vecOtherPtsIn[j], vecOtherPtsIn[jNext]) && t <= collHit.t)
                {
                    collHit.t = t;
                    collHit.pos = hitPoint;
                    collHit.hit = true;
                    return true;
                }
            }
        }

        // No collision so far
        bool hitObj = false;

        // No face collision, but one object can be "inside" another
        if (!hitObj)
        {
            // No crossing was taken, so only a rectangle wholly inside the other counts here.
            // Both directions are checked.
            hitObj |= RectInsideRect(vecPtsIn, vecOtherPtsIn);

            if (hitObj)
            {
                collHit.hit = true;
                return hitObj;
            }

            hitObj |= RectInsideRect(vecOtherPtsIn, vecPtsIn);

            if (hitObj)
            {
                collHit.hit = true;
                return hitObj;
            }
        }

        return hitObj;
    }

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize and another Rectangle defined by another Position and HalfSize are intersecting.
    /// If they are, it fills in CollHit with all proper impact data. (BothFar & Angle = Zero)
    /// </summary>
    public static bool RectRectHit(Vector2 pos, Vector2 halfSize, Vector2 otherPos, Vector2 otherHalfSize, bool fullInfo, CollHit collHit)
    {
        // These are min and max corners of axis-aligned boxes. Touching edges count as
        // overlapping, since the test uses strict comparisons.
        Vector2 otherP1 = new Vector2(-otherHalfSize.X + otherPos.X, -otherHalfSize.Y + otherPos.Y);
        Vector2 p1 = new Vector2(-halfSize.X + pos.X, -halfSize.Y + pos.Y);

        Vector2 otherP2 = new Vector2(otherHalfSize.X + otherPos.X, otherHalfSize.Y + otherPos.Y);
        Vector2 p2 = new Vector2(halfSize.X + pos.X, halfSize.Y + pos.Y);

        // Simple check if both rects are separate
        if (otherP2.X < p1.X || otherP1.X > p2.X || otherP2.Y < p1.Y || otherP1.Y > p2.Y)
        {
            return false;
        }

        // Simple solution currently
        collHit.hit = true;
        return true;
    }

    #endregion

    #region Rect and Circle Collision Functions

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize, angle, and another Circle defined by another point and radius. (Only needs to be inside FullInfoDist)
    /// If they are, it fills in CollHit with all proper impact data.
    /// </summary>
    public static bool RectCircleHit(Vector2 pos, Vector2 halfSize, float angle, Vector2 otherPos, float otherRad, bool fullInfo, CollHit collHit, int threadIndex)
    {
        GetRectPoints(pos, halfSize, angle, ref CollExtents.extentsVecs[threadIndex].vecPts);
        return RectCircleHitInternal(pos, halfSize, angle, CollExtents.extentsVecs[threadIndex].vecPts, otherPos, otherRad, fullInfo, collHit);
    }

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize, angle, and another Circle defined by another point and radius. (Only needs to be inside FullInfoDist)
    /// If they are, it fills in CollHit with all proper impact data.
    /// </summary>
    public static bool RectCircleHit(Vector2 pos, Vector2 halfSize, float angle, CollRectFrameInfo rectFrameInfo, Vector2 otherPos, float otherRad, bool fullInfo, CollHit collHit)
    {
        // Get Points if missing
        if (!rectFrameInfo.ValidInfo())
        {
            rectFrameInfo.Reset();
            GetRectPoints(pos, halfSize, angle, ref rectFrameInfo.pts);
        }

        return RectCircleHitInternal(pos, halfSize, angle, rectFrameInfo.pts, otherPos, otherRad, fullInfo, collHit);
    }

    /// <summary>
    /// Checks if a Rectangle defined by a position and halfSize, angle, and another Circle defined by another point and radius. (Only needs to be inside FullInfoDist)
    /// If they are, it fills in CollHit with all proper impact data.
    /// </summary>
    public static bool RectCircleHitInternal(Vector2 pos, Vector2 halfSize, float angle, Vector2[] vecPtsIn, Vector2 otherPos, float otherRad, bool fullInfo, CollHit collHit)
    {
        bool hitObj = false;

        // Loop though all 4 points on the rect
        for (int i = 0; i < 4; ++i)
        {
            // Get Next Point
            int iNext = (i == 3) ? 0 : i + 1;

            // Check Intersection (For the edges)
            if (LineCircleHitInternal(vecPtsIn[i], vecPtsIn[iNext], otherPos, otherRad, fullInfo, collHit))
            {
                collHit.hit = true;
                hitObj = true;
                break;
            }
        }

        // Without full info, an edge hit above already decides the result, so the containment test
        // is skipped.
        if (fullInfo || !hitObj)
        {
            // At this point, the only collision possible is that an entire rect is inside an entire circle, 
            // since line intersection has taken care of every other possibility

            // Use RectPoint intersection at this point to see if the circle is within the rectangle
            bool isInside = PointRectHitInternal(otherPos, vecPtsIn);

            // However, if we need more info, it can occur that theres a bounding hit, and if all points on the bounding are within
            // a rect, they are all inside.
            if (fullInfo)
            {
                if (isInside)
                {
                    if (halfSize.LengthSquared() < otherRad * otherRad)
                    {
                        collHit.allInside = true;
                    }

                    // Everything else is false
                    collHit.allOutside = !collHit.allInside;
                }
                else
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        // Any rectangle corner inside the circle also counts as a hit.
                        isInside |= PointHitCircle(vecPtsIn[i], otherPos, otherRad);
                    }

                    collHit.allOutside = isInside;
                    // Everything else is false
                    collHit.allInside = !collHit.allOutside;
                }
            }

            // Fill in info of first main collision check
            collHit.hit |= isInside;
            hitObj |= isInside;
        }

        return hitObj;
    }

    #endregion

    #region Circle Collision Functions

    /// <summary>
    /// Checks if a Circle defined by a position and radius and another Circle defined by another Position and radius are intersecting.
    /// If they are, it fills in CollHit with all proper impact data. FullInfo determines if needs to get all.
    /// </summary>
    public static bool CircleCircleHit(Vector2 pos, float rad, Vector2 otherPos, float otherRad, bool fullInfo, CollHit collHit)
    {
        Vector2 diffVec = pos - otherPos;
        float dist = diffVec.Length();
        float sumRadius = rad + otherRad;

        // Circles are colliding
        if (dist < sumRadius)
        {            
            if (fullInfo)
            {
                // Circle is completely within another [I know these logics aren't 100% accurate in moving fast, but it has to slip sometime]
                if (dist + rad < otherRad)
                {
                    collHit.allInside = true;

                    // Everything else is false
                    collHit.allOutside = !collHit.allInside;
                }
                else if (dist + otherRad < rad)
                {
                    collHit.allOutside = true;

                    // Everything else is false
                    collHit.allInside = !collHit.allOutside;
                }
            }

            // Standard data
            collHit.hit = true;
            return true;
        }

        return false;
    }

    #endregion

    #region Point Collision Functions

    /// <summary>
    /// Checks if a Point and a Rectangle defined by another position and half size are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    private static bool PointRectHit(Vector2 point, Vector2 pos, Vector2 halfSize,
        CollHit collHit)
    {
        // Simple check
        if (point.X >= (-halfSize.X + pos.X) && point.X <= (halfSize.X + pos.X) &&
            point.Y >= (-halfSize.Y + pos.Y) && point.Y <= (halfSize.Y + pos.Y))
        {
            // Boundary points count as inside here, unlike the rotated test.
            collHit.hit = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a Point and a Rectangle defined by another position, half size, and angle are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    public static bool PointRectHit(Vector2 point, Vector2 pos, Vector2 halfSize,
        float rectAngle, CollHit collHit, int threadIndex)
    {
        // Get Points
        GetRectPoints(pos, halfSize, rectAngle, ref CollExtents.extentsVecs[threadIndex].vecPts);

        if (PointRectHitInternal(point, CollExtents.extentsVecs[threadIndex].vecPts))
        {
            collHit.hit = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a Point and a Rectangle defined by another position, half size, angle, and array of lines are intersecting.
    /// If they are, it fills in CollHit with all proper impact data
    /// </summary>
    public static bool PointRectHit(Vector2 point, Vector2 pos, CollRectFrameInfo rectFrameInfo, Vector2 halfSize,
        float rectAngle, CollHit collHit)
    {
        // Update rect information if missing
        if (!rectFrameInfo.ValidInfo())
        {
            rectFrameInfo.Reset();
            GetRectPoints(pos, halfSize, rectAngle, ref rectFrameInfo.pts);
        }

        if (PointRectHitInternal(point, rectFrameInfo.pts))
        {
            collHit.hit = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a Point and another Circle defined by another point and radius are intersecting.
    /// </summary>
    public static bool PointHitCircle(Vector2 testPoint, Vector2 circPoint, float rad)
    {
        float dist = (testPoint - circPoint).LengthSquared();

        // Squared distances are compared to avoid a square root. A point exactly on the rim counts
        // as inside.
        return (dist <= rad * rad);
    }

    /// <summary>
    /// Determines if the given point lies within the specified angled rectangle array.
    /// </summary>
    private static bool PointRectHitInternal(Vector2 testPoint, Vector2[] pts)
    {
        // Always true until false
        bool possiblyInside = true;

        // Figure out which side the point is on. If its on the same all around, then its inside.
        for (int i = 0; i < 4; ++i)
        {
            // End of points
            int iNext = (i == 3) ? 0 : i + 1;

            Vector2 edge; 
            // For a rectangle, the projection of testPoint - pts[i] onto each edge must be
            // positive. Opposite edges together bound the point on both sides of each axis.
            Vector2.Subtract(ref pts[iNext], ref pts[i], out edge);

            Vector2 point;
            Vector2.Subtract(ref testPoint, ref pts[i], out point);

            // If the dot of edge and point is not positive, point on wrong side
            float dot;
            Vector2.Dot(ref edge, ref point, out dot);
            // Points exactly on an edge line fail this test, so the boundary counts as outside.
            if (dot <= 0.0f)
            {
                possiblyInside = false;
            }
        }

        // If point isn't on any wrong sides, its inside, otherwise, its not
        return possiblyInside;
    }

    #endregion
}
