/*
 * Static math helpers for the XNA vector types: per-component Hermite blending, deceleration
 * toward zero, line interpolation, mirroring about a pivot, random vectors, rotation and
 * reflection. The angle helpers share one convention, radians from 0 to 2π: VectorToAng and
 * ConvertAngle produce it, and OrientJointAngle and VectorAngDiff rely on it to handle the wrap at
 * 0.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

public static class MathHelp
{
    /// <summary>
    /// Runs MathHelper.Hermite on each component separately with the same blendAmount: 0 gives
    /// source and 1 gives blendTo.
    /// </summary>
    public static Vector2 Hermite(Vector2 source, Vector2 sourceTan, Vector2 blendTo, Vector2 blendToTan, float blendAmount)
    {
        Vector2 blended = Vector2.Zero;
        blended.X = MathHelper.Hermite(source.X, sourceTan.X, blendTo.X, blendToTan.X, blendAmount);
        blended.Y = MathHelper.Hermite(source.Y, sourceTan.Y, blendTo.Y, blendToTan.Y, blendAmount);

        return blended;
    }

    public static Vector3 Hermite(Vector3 source, Vector3 sourceTan, Vector3 blendTo, Vector3 blendToTan, float blendAmount)
    {
        Vector3 blended = Vector3.Zero;
        blended.X = MathHelper.Hermite(source.X, sourceTan.X, blendTo.X, blendToTan.X, blendAmount);
        blended.Y = MathHelper.Hermite(source.Y, sourceTan.Y, blendTo.Y, blendToTan.Y, blendAmount);
        blended.Z = MathHelper.Hermite(source.Z, sourceTan.Z, blendTo.Z, blendToTan.Z, blendAmount);

        return blended;
    }

    /// <summary>
    /// Takes eTime times decel off the magnitude of speed and stops at zero instead of crossing it.
    /// Example: speed 3, eTime 0.5, decel 10 gives -2, which is clamped to 0. A speed of 0 counts
    /// as forward and stays 0.
    /// </summary>
    public static float Decel(float speed, float eTime, float decel)
    {
        float direction = 1;
        if (speed < 0)
            direction = -1;

        float speedChange = -direction * eTime * decel;
        speed += speedChange;
        // Check to see if already reached forward direction of zero
        if ((direction > 0) && (speed < 0))
            speed = 0;
        // Check to see if already reached reverse direction of zero
        else if ((direction < 0) && (speed > 0))
            speed = 0;

        return speed;
    }

    /// <summary>  
    /// Calculate where a point t percentage between startPos and endPos is.   
    /// </summary>   
    /// <param name="startPos">Start position.</param>   
    /// <param name="endPos">End position.</param>   
    /// <param name="t">Percentage between the start and end pos.</param>   
    /// <returns>New position.</returns>   
    public static Vector2 GetPointOnLine(Vector2 startPos, Vector2 endPos, float t)
    {
        Vector2 lineVec = endPos - startPos;

        // t of 0 gives startPos and 1 gives endPos; values outside 0 to 1 extend past the ends.
        return (t * lineVec) + startPos;
    }

    /// <summary>
    /// Scales the offset from the pivot. Example: (3, 0) with pivot (1, 0) and scale (-1, 1) gives
    /// offset 2, then -2, and ends at (-1, 0).
    /// </summary>
    public static void Mirror(ref Vector2 sourcePos, Vector2 pivot, Vector2 mirrorScale)
    {
        // move to pivot
        sourcePos.X -= pivot.X;
        sourcePos.Y -= pivot.Y;
        // Scale diffs
        sourcePos.X *= mirrorScale.X;
        sourcePos.Y *= mirrorScale.Y;
        // Move back from pivot
        sourcePos.X += pivot.X;
        sourcePos.Y += pivot.Y;
    }

    public static Vector2 RandVector2(Random rand, float range)
    {
        // Each component is uniform from -range/2 up to, but not including, range/2.
        return new Vector2((float)rand.NextDouble() * range - 0.5f * range, (float)rand.NextDouble() * range - 0.5f * range);
    }

    public static Vector2 RandVector2Max(Random rand, float range)
    {
        // Gives a random direction of length range, or the zero vector in the rare case that both
        // draws land on zero.
        Vector2 randVec = new Vector2((float)rand.NextDouble() * 1 - 0.5f, (float)rand.NextDouble() * 1 - 0.5f);
        if (randVec != Vector2.Zero)
        {
            randVec.Normalize();
            randVec = randVec * range;
        }
        return randVec;
    }

    public static Vector2 RandVector2Norm(Random rand)
    {
        Vector2 randVec = new Vector2((float)rand.NextDouble() * 1 - 0.5f, (float)rand.NextDouble() * 1 - 0.5f);
        if (randVec != Vector2.Zero)
        {
            randVec.Normalize();
        }
        return randVec;
    }

    public static Vector2 RotateVector(Vector2 vec, float ang)
    {
        // Rotates through polar form; a zero vector has length 0 and so stays zero.
        float curAngle = (float)Math.Atan2(vec.Y, vec.X);

        ang += curAngle;

        float mag = vec.Length();

        vec.X = mag * (float)Math.Cos(ang);
        vec.Y = mag * (float)Math.Sin(ang);

        return vec;
    }
    public static Vector2 AngToVector(float ang)
    {
        return new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang));
    }

    // Convert angle to 0 to 360 degree range (0 to 2PI)
    public static float VectorToAng(Vector2 dir)
    {
        double ang = Math.Atan2(dir.Y, dir.X);
        // Moves Atan2's negative half into the top of the range: -π/2 becomes 3π/2.
        ang = (ang < 0) ? 2 * Math.PI + ang : ang;
        return (float)ang;
    }

    /// <summary>
    /// Steps jointAng toward newAng by orientSpeed times timeStep, with both angles taken from 0 to
    /// 2π. The first two cases cross the wrap: with joint at 6.0 and new at 0.3 it steps upward
    /// past 2π and then wraps. Within the dead range it does not move. Steps are not clamped, so a
    /// large step can pass newAng and the next call steps back.
    /// </summary>
    public static float OrientJointAngle(float jointAng, float newAng, float orientSpeed, float orientAngleDeadRange, float timeStep)
    {
        float moveAmt = 0;
        if ((newAng < MathHelper.PiOver2) && (jointAng >= (MathHelper.Pi + MathHelper.PiOver2)))
            moveAmt = orientSpeed;
        else if ((jointAng < MathHelper.PiOver2) && (newAng >= (MathHelper.Pi + MathHelper.PiOver2)))
            moveAmt = -orientSpeed;
        else if (jointAng < newAng - orientAngleDeadRange)
            moveAmt = orientSpeed;
        else if (jointAng > newAng + orientAngleDeadRange)
            moveAmt = -orientSpeed;

        jointAng += moveAmt * timeStep;
        if (jointAng < 0)
            jointAng += MathHelper.TwoPi;
        else if (jointAng > MathHelper.TwoPi)
            jointAng -= MathHelper.TwoPi;

        return jointAng;
    }

    public static float VectorAngDiff(Vector2 dir1, Vector2 dir2)
    {
        double ang1 = VectorToAng(dir1);
        ang1 = (ang1 < Math.PI) ? ang1 + 2 * Math.PI : ang1;
        double ang2 = VectorToAng(dir2);
        ang2 = (ang2 < Math.PI) ? ang2 + 2 * Math.PI : ang2;
        double diff = Math.Abs(ang1 - ang2);
        // The lift moves the wrap to PI, so a difference over PI is taken the short way round:
        // 3.04 and 3.24 become 9.32 and 3.24, whose 6.08 gives 0.2.
        diff = (diff > Math.PI) ? 2 * Math.PI - diff : diff;
        return (float)diff;
    }

    // Convert angle to 0 to 360 degree range (0 to 2PI)
    public static double ConvertAngle(double checkAng)
    {
        // C#'s % keeps the sign of the dividend, so -1 gives -1 and then 2π - 1, about 5.28.
        double newAng = checkAng % (2 * Math.PI);
        if (checkAng < 0)
            newAng = 2 * Math.PI + newAng;
        return newAng;
    }

    public static Vector2 ReflectVector(Vector2 incident, Vector2 normal)
    {
        // Reflects the incident vector across the normal's line; this gives a true mirror
        // reflection only when the normal has unit length.
        return incident - 2 * normal * Vector2.Dot(incident, normal);
    }
}
