using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

// Camera class used by the graphics to define what part of the world should be in view.
public class CamInfo
{
	 // Shake parameters
		 public static float shakeSizeMult = 1; 
		 public static float shakeSpeedMult = 1; 
	
	// Zoom parameters
		 static int maxConsiderPoints = 20;
		 public static float zoomMin = 0.001f;
		 public static float gameZoomMin = 0.001f;
		 public static float gameZoomMinDebug = 0.4f; 
		 public static float gameZoomMaxDebug = 0.95f; 
		 public static float singlePlayerZoom = 0.53f; 
		 public static float coopZoom = 0.6f; 
		 public static float gameZoomBase = 0.54f; 
		 public static float gameStartZoom = 0.51f;
		 public static float defaultZoomViewMult = 0.016f; 
		 public static float zoomInViewLerp = 0.06f; // Percent to lerp zoom in per update on zoom in 
		 public static float zoomOutViewLerp = 0.015f; // Percent to lerp zoom in per update on zoom out 

		 static float followTowardsSlowLerp = 0.06f; // Percent to lerp follow position per update slow (towards)
		 static float followTowardsLerp = 0.09f; // Percent to lerp follow position per update (towards)
		 static float followAwayLerp = 0.02f; // Percent to lerp follow position per update (away)
		 /// <summary>
		 /// The threshold is negative because change is the new distance minus the old one. A drop
		 /// of more than 10 units in a frame means the target is closing fast.
		 /// </summary>
		 static float bigChangeFollow = -10f; // change in position distance for between slow and normal lerp

		
	 // Following parameters
		 public static float yOffsetStandard = 250; 
		 static float yOffsetDistStart = 500; // Dist below player to top of circle 
		 static float yOffsetDistEnd = 800; // Dist below player to bottom of circle 
		 /// <summary>
		 /// With the defaults this is 800 - 500 = 300.
		 /// </summary>
		 static float yOffsetDistDiff = yOffsetDistEnd - yOffsetDistStart; // Difference between bottom and top of circle 

	float maxViewDist;
	/// <summary>
	/// Stores negated world positions, because pos uses the same sign convention, with the camera
	/// at -pos.
	/// </summary>
	Vector2 consideredViewPosAvg;
	int consideredPosNum;

	Vector2 viewPos;
	public Vector2 ViewPos
    {
        get { return viewPos; }
        set { viewPos = value; }
    }
    /// <summary>
    /// The three arrays have a fixed size of maxConsiderPoints. Points past that limit are dropped
    /// in ConsiderForView.
    /// </summary>
    bool[] consideredSpecial = new bool[maxConsiderPoints];
	Vector2[] consideredViewPos = new Vector2[maxConsiderPoints];
	Vector2[] scratchViewPos = new Vector2[maxConsiderPoints];

	public Vector2 shakePos = Vector2.Zero; 	
	public Vector2 shakeVel = Vector2.Zero;
	float shakePosDist; 
	public float shakeSpeed; 
	public float shakeDist; 
	public float shakeDistChange; 
	public float shakeTime;
	public bool isShaking;

	/// <summary>
	/// This is the position without shake. The Pos getter adds shakePos on top, but its setter
	/// writes only the unshaken part.
	/// </summary>
	Vector2 pos; // True Position
	public Vector2 Pos
    {
        get { return pos + shakePos; }
        set { pos = value; }
    }
    Vector2 oldPos;// Old Position
	float zoom;
    public float Zoom
    {
        get { return zoom; }
        set { zoom = value; }
    }

    public float zoomMult = 0.004f * 1f; // Level zoom multiplier

    public float levelZoomMin = singlePlayerZoom; // Level zoom min

	float zoomViewMult = defaultZoomViewMult; // Variable multiplier for zoom based on hero position

	float gameZoom = gameZoomBase; // Manual Zoom
	float zoomBase = gameZoomBase; // Temporary zoom base overriden by transition
	float yOffset = yOffsetStandard; // Temporary yOffset overriden by transition
	bool yOffsetOverride;
	bool gameZoomLocked;
	bool viewLocked; // View Locked to a set location

	public CamInfo()
	{
		Reset();
	}

    public void InitSinglePlayerZoom()
    {
        levelZoomMin = singlePlayerZoom;
    }

    public void InitCoopZoom()
    {
        levelZoomMin = coopZoom;
    }

	public void ForceZoomMin(float forceZoom)
	{
		levelZoomMin = forceZoom;
	}

	public void SetZoomViewMultiplier(float newZoomViewMult)
	{
		zoomViewMult = newZoomViewMult;
	}

	public void ResetZoomViewMultiplier()
	{
		zoomViewMult = defaultZoomViewMult;
	}

	/// <summary>
	/// Uses Pos, so screen positions include the current shake offset.
	/// </summary>
	public Vector2 ScreenPos(Vector2 levelPos)
	{
		return (levelPos / zoom - Pos);
	}

	public void LockGameZoom(float newZoom)
    {
        gameZoomLocked = true;
        gameZoom = newZoom;
    }

    public void UnlockGameZoom()
    {
        gameZoomLocked = false;
    }

    public void ShakeStartSimple(Random rand, float newSpeed, float newDist, float newShakeTime)
    {
        // Picks a random point in the square from -1 to 1 and then normalizes it. This gives a
        // direction that is not evenly spread over the angles, and a zero vector would normalize
        // to NaN.
        Vector2 direction = 2 * new Vector2((float)rand.NextDouble(), (float)rand.NextDouble()) - Vector2.One;
        direction.Normalize();
        
        ShakeStart(direction, newSpeed, newDist, newShakeTime);
    }

    public void ShakeStart(Vector2 newDir, float newSpeed, float newDist, float newShakeTime)
	{
		// A new shake only replaces the current one when it is stronger, so a weak hit cannot cut
		// a big shake short. A newShakeTime of 0 makes shakeDistChange infinite.
		if (newDist > shakeDist)
		{
			shakeTime = newShakeTime;
			shakeDist = newDist;
			// The allowed radius shrinks linearly to 0 over the shake. For example, dist 20 over
			// time 0.5 gives a change of -40 per unit of time.
			shakeDistChange = -newDist / newShakeTime;
			shakeSpeed = newSpeed;
			shakeVel = newSpeed * newDir;
			isShaking = true;
			shakePosDist = 0;
		}
	}

	void ShakeUpdate(FrameTime frameTime)
	{
		if (isShaking)
		{
			float stepTime = frameTime.GetStepHeroMod();
			shakeTime -= stepTime;

			if (shakeTime >0)
			{
				shakePos += shakeVel * stepTime;
				shakeDist += shakeDistChange * stepTime;

				shakePosDist = shakePos.Length();

				// Bounce the shake back if it is too far away
				if (shakePosDist > shakeDist)
				{
					Vector2 shakeDir = shakePos;
					shakeDir.Normalize();
					shakePos = shakeDist * shakeDir;
					shakeVel = -shakeSpeed * shakeDir;
				}
			}
			else
			{
				shakeDist = 0;
				shakePos = Vector2.Zero;
				isShaking = false;
				return;
			}
		}
	}

	public void Reset()
	{
        pos = Vector2.Zero;
        oldPos = pos;
		shakeDist = 0;
		shakePos = Vector2.Zero;
		isShaking = false;
		zoom = 1.0f;
		zoomViewMult = defaultZoomViewMult;
	}


	
    public void Save(FileStream fs)
    {
		// The true position is written, without shake, in the current culture's number format.
		// Load must read the values back in the same order: X, Y, then zoom.
		AnimNode.AddTextLine(fs, pos.X.ToString());
		AnimNode.AddTextLine(fs, pos.Y.ToString());
		AnimNode.AddTextLine(fs, Zoom.ToString());
    }


    /// <summary>
    /// The three values are always read, even when they are discarded, so the stream stays aligned
    /// for whatever is read after them.
    /// </summary>
    public void Load(ByteArray sr, bool keepValues)
    {
        // Set last position and zoom
        float newX = AnimNode.ReadFloat(sr);
        float newY = AnimNode.ReadFloat(sr);
        if (keepValues) { Pos = new Vector2(newX, newY); }

        float newZoom = AnimNode.ReadFloat(sr);
        if (keepValues) { Zoom = newZoom; }
    }


	/// <summary>
	/// Call at the start of each frame, before ConsiderForView. It clears the points and the lock
	/// from the last frame.
	/// </summary>
	public void PrepView()
	{
		consideredPosNum = 0;
		maxViewDist = 0;
		viewLocked = false;
	}

	public void LockView(Vector2 newPos)
	{
		// Negated to match pos's sign convention. oldPos is set too, so the first follow step
		// after the lock does not see a false jump.
		pos = -newPos;
		oldPos = pos;
		viewLocked = true;
		ASSERT((!Single.IsNaN(pos.X) || !Single.IsNaN(pos.Y)), "LockView pos is NaN");
	}

	public void ConsiderForView(Vector2 checkPos, bool special)
	{
		if (!viewLocked)
		{
			if (consideredPosNum == 0)
			{
				consideredSpecial[consideredPosNum] = special;
				consideredViewPos[consideredPosNum] = -checkPos;
				consideredViewPosAvg = -checkPos;
                ASSERT((!Single.IsNaN(consideredViewPosAvg.X) || !Single.IsNaN(consideredViewPosAvg.Y)), "consideredViewPosAvg is NaN");
					
				consideredPosNum++;
			}
			else
			{
				ASSERT((consideredPosNum < consideredViewPos.Length), "Too many consider points");
				// Extra points past the array size are silently ignored. The first point skips
				// this check because index 0 always fits.
				if (consideredPosNum < consideredViewPos.Length)
				{
					consideredSpecial[consideredPosNum] = special;
					consideredViewPos[consideredPosNum] = -checkPos;
					consideredViewPosAvg += -checkPos;
                    ASSERT((!Single.IsNaN(consideredViewPosAvg.X) || !Single.IsNaN(consideredViewPosAvg.Y)), "consideredViewPosAvg is NaN");
					
					consideredPosNum++;
					// Update View Pos

					viewPos = consideredViewPosAvg / consideredPosNum;

					float checkDist = Vector2.Distance(-checkPos, viewPos);
					if (checkDist > maxViewDist)
					{
						maxViewDist = checkDist;
					}
				}
			}
		}
	}
	
	public void SetZoomBase(float newZoomBase)
	{
		zoomBase = newZoomBase;
	}

	
	public void SetYOffset(float newYOffset)
	{
		yOffset = newYOffset;
		yOffsetOverride = true;
	}

	public float DistToCenterSquared(Vector2 checkPos)
	{
		return	Vector2.DistanceSquared(-pos, checkPos);
	}

	public void PostUpdate(FrameTime frameTime)
	{
		FinalizeView(frameTime);
		ShakeUpdate(frameTime);
	}

	public void ASSERT(bool condition, string message)
	{
	}

	/// <summary>
	/// Recentres on the midpoint of the bounding box of all points. Callers must make sure
	/// consideredPosNum &gt; 0 first, since entry 0 is read unconditionally.
	/// </summary>
	void MaxViewFind()
	{
		float leftView;
		float rightView;
		float topView;
		float botView;

		// Assumes there was at least one position added
		leftView = consideredViewPos[0].X;
		rightView = consideredViewPos[0].X;
		topView = consideredViewPos[0].Y;
		botView = consideredViewPos[0].Y;

		for (int i = 1; i < consideredPosNum; i++)
		{
			if (leftView > consideredViewPos[i].X)
			{
				leftView = consideredViewPos[i].X;
			}
			if (rightView < consideredViewPos[i].X)
			{
				rightView = consideredViewPos[i].X;
			}

			if (topView > consideredViewPos[i].Y)
			{
				topView = consideredViewPos[i].Y;
			}
			if (botView < consideredViewPos[i].Y)
			{
				botView = consideredViewPos[i].Y;
			}
		}

		consideredViewPosAvg.X = 0.5f*(rightView + leftView);
		consideredViewPosAvg.Y = 0.5f*(botView + topView);

		// Override Y for things that need to stay on the screen
		if (!yOffsetOverride)
		{
			float topViewY = 0;
			float botViewY = 0;

			bool yOffsetHeroFound = false;
			for (int i = 0; i < consideredPosNum; i++)
			{
				if (consideredSpecial[i])
				{
					if (yOffsetHeroFound)
					{
						if (topViewY > consideredViewPos[i].Y)
						{
							topViewY = consideredViewPos[i].Y;
						}
						if (botViewY < consideredViewPos[i].Y)
						{
							botViewY = consideredViewPos[i].Y;
						}
					}
					else
					{
						yOffsetHeroFound = true;
						topViewY = consideredViewPos[i].Y;
						botViewY = consideredViewPos[i].Y;
					}
				}
			}

			// The special-point range found above is not used. Unless a caller overrode it,
			// yOffset is simply set to 0 for this frame.
			yOffset = 0;
		}
	}

	/// <summary>
	/// Runs once per frame from PostUpdate. The zoom and the follow are per-update lerps, so their
	/// speed depends on how often this runs.
	/// </summary>
	void FinalizeView(FrameTime frameTime)
	{
		if (consideredPosNum > 0 || viewLocked)
		{
            ASSERT((!Single.IsNaN(consideredViewPosAvg.X) || !Single.IsNaN(consideredViewPosAvg.Y)), "consideredViewPosAvg is NaN");
					
			if (!viewLocked)
			{
				MaxViewFind();
				viewPos = consideredViewPosAvg;
			}

			if (!frameTime.Paused)
			{
				// Adjust Zoom
				{
					float newZoom;
					if (gameZoomLocked)
					{
						newZoom = gameZoom;
					}
					else
					{
						// Zoom drops with the square root of the spread. With the defaults, a
						// spread of 400 gives 0.54 - 0.016*20 = 0.22, which is then raised to
						// levelZoomMin (0.53 or 0.6).
						newZoom = -zoomViewMult * (float)Math.Sqrt(maxViewDist) + zoomBase;
					}
					if (newZoom < gameZoomMin)
					{
						newZoom = gameZoomMin;
					}

					if (newZoom < levelZoomMin)
					{
						newZoom = levelZoomMin;
					}

					// Uses two different rates, so a falling zoom value moves four times faster
					// (0.06) than a rising one (0.015).
					if (newZoom < zoom)
					{
						zoom = MathHelper.Lerp(zoom, newZoom, zoomInViewLerp);
					}
					else
					{
						zoom = MathHelper.Lerp(zoom, newZoom, zoomOutViewLerp);
					}
				}

				// Adjust Position
				if (!viewLocked)
				{
					Vector2 camTarget = new Vector2(viewPos.X, viewPos.Y - yOffset);
	
					// Compares this frame's distance to the target with last frame's, to decide
					// whether the camera is catching up or falling behind.
					float oldDist = Vector2.Distance(oldPos, camTarget);
					float newDist = Vector2.Distance(pos, camTarget);
	
					oldPos = pos;
	
					float change = newDist - oldDist;
					if (change >= bigChangeFollow && change < 0)
					{
						pos = Vector2.Lerp(pos, camTarget, followTowardsSlowLerp);
					}
					else if (change < bigChangeFollow)
					{
						pos = Vector2.Lerp(pos, camTarget, followTowardsLerp);
					}
					else
					{
						pos = Vector2.Lerp(pos, camTarget, followAwayLerp);
					}
				}
			}
		}

		// Reset Temporary views for next frame
		zoomBase = gameZoomBase;
		yOffset = yOffsetStandard;
		yOffsetOverride = false;
	}
}
