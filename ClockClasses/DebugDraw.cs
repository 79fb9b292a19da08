/*
 * Queues coloured 2D line segments during a frame and renders them afterwards as XNA line lists.
 * InitEffect, InitPoints and InitLineList must run before anything is drawn. Between them they
 * create the effect, the fixed-size vertex arrays with their vertex buffer, and an index buffer.
 * Every shape helper (angle, point, normal, circle, rectangle, arc, grid) breaks down into
 * DrawLineInternal, which appends two vertices, a colour and a flag word to parallel arrays.
 * DrawLineList then shifts and scales flagged vertices by the camera, uploads the array and issues
 * one draw call per segment. ResetDraw empties the queue for the next frame.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public class DebugDraw
{
	// Effect Draw
	private BasicEffect basicEffect;
	private IndexBuffer lineListBuffer;
	/// <summary>
	/// Parallel to colors and screenSpace: slot i of each describes queued vertex i, and vertices
	/// 2k and 2k+1 form segment k.
	/// </summary>
	private VertexPositionColorTexture[] points;
	private Vector3[] colors;
	/// <summary>
	/// Per-vertex flag word tested against DebugDrawTypes.SCREENTYPE in DrawLineList. Callers here
	/// pass 3 for world shapes and 0 for screen shapes; 0 matches no flag, so those vertices are
	/// drawn unchanged.
	/// </summary>
	private int[] screenSpace;
	VertexBuffer vBuffer;
	/// <summary>
	/// Number of queued vertices, always even because DrawLineInternal adds them in pairs.
	/// </summary>
	private int currentPoints = 0;
	/// <summary>
	/// Capacity shared by all three arrays and both buffers; indices are 16-bit, so vertex numbers
	/// must stay below 32768.
	/// </summary>
	private int maxPoints = 7000;
    public static Vector3 gridColor = new Vector3(0.15f, 0.15f, 0.15f);
    public static Vector3 gridMainColor = new Vector3(0.3f, 0.3f, 0.3f);
    public static Vector3 originColor = new Vector3(0.4f, 0.4f, 0.4f);
    public static float gridMinSize = 50; // Lower this to see bigger grids when zooming out.

	public void InitEffect (GraphicsDeviceManager graphics, Matrix viewMatrix, Matrix projectionMatrix)
	{
		basicEffect = new BasicEffect(graphics.GraphicsDevice);
		// Placeholder only; DrawLineList sets DiffuseColor again before every segment.
		basicEffect.DiffuseColor = new Vector3(1, 0, 0);		
		
		// view/projection set here
		basicEffect.View = viewMatrix;
		basicEffect.Projection = projectionMatrix;
	}
	
	
	// Initial Points Gen
	public void InitPoints (GraphicsDeviceManager graphics)
	{
		points = new VertexPositionColorTexture[maxPoints];
		colors = new Vector3[maxPoints];
		screenSpace = new int[maxPoints];
		
		for (int i=0;i<maxPoints;i++) {
			// Placeholder positions; DrawLineInternal rewrites each slot before it is drawn.
			points[i] = new VertexPositionColorTexture(new Vector3(1.0f*i, 0,0), Color.White, new Vector2());
			colors[i] = new Vector3(1,1,1);
			screenSpace[i] = 0;
		}
		
		// set buffer data on vertex buffer.
		vBuffer = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, points.Length, BufferUsage.None);
		vBuffer.SetData(points);
	}

	public void InitLineList (GraphicsDeviceManager graphics)
	{
		short[] indices = new short[2 * maxPoints];
		// Index i holds the value i, so reading two indices from startIndex selects vertices
		// startIndex and startIndex+1 directly; entries from maxPoints-1 onward stay zero.
		for (int i = 0; i < maxPoints - 1; i++) {
			indices[i] = (short)i;
		}
	
   		// create line index buffer
		lineListBuffer = new IndexBuffer(graphics.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.None);
		lineListBuffer.SetData(indices);
	}
	
	/// <summary>
	/// DrawLineList leaves camera-transformed positions in the arrays. The queue must be reset
	/// before the next frame, or a second draw would apply the shift and zoom again.
	/// </summary>
	public void ResetDraw ()
	{
		currentPoints = 0;
	}


	public void DrawLineList (GraphicsDeviceManager graphics, Matrix viewMatrix, 
	                          Matrix projectionMatrix, Vector2 camPos, float camZoom)
	{	
        // Fewer than two vertices means there is no complete segment.
        if (currentPoints > 1)
        {
            // Screenspace
            for (int i = 0; i < currentPoints; i++)
            {
                // Shift comes before zoom and is applied in place. A flagged X of 10 with camPos.X
                // 5 and camZoom 2 becomes (10 + 5) * 2 = 30.
                if ((screenSpace[i] & (int)DebugDrawTypes.SCREENTYPE.POS) > 0) // Centered
                {
                    points[i].Position.X += camPos.X;
                    points[i].Position.Y += camPos.Y;
                }
                if ((screenSpace[i] & (int)DebugDrawTypes.SCREENTYPE.ZOOM) > 0) // Zoom
                {
                    points[i].Position.X *= camZoom;
                    points[i].Position.Y *= camZoom;
                }
            }

            // XNA rejects SetData on a vertex buffer that is bound to the device, so the buffer is
            // unbound before the upload.
            graphics.GraphicsDevice.SetVertexBuffer(null);
            vBuffer.SetData(points);
            // The division truncates, but currentPoints is always even, so 10 vertices give 5
            // segments.
            int maxDraws = (int)(0.5f * currentPoints);
            int startIndex = 0;
            for (int j = 0; j < maxDraws; j++)
            {
                // Each segment takes the colour of its first vertex, so startIndex steps by 2 to stay
                // on segment starts.
                basicEffect.DiffuseColor = colors[startIndex];
                BEffect.ResetGraphics(graphics);
                graphics.GraphicsDevice.SetVertexBuffer(vBuffer);

                foreach (EffectPass effectPass in basicEffect.CurrentTechnique.Passes)
                {
                    effectPass.Apply();
                    graphics.GraphicsDevice.Indices = lineListBuffer;
                    // Draws one line starting at index startIndex over a window of two vertices, so
                    // each segment needs its own Begin and End with its own colour.
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineList,
                                                          0, 0, 2, startIndex, 1
                                                          );
                }
                startIndex += 2;
            }
        }


	}
	
	public void DrawLineInternal (Vector2 start, Vector2 end, Vector3 drawColor, int screen)
	{
		// At most maxPoints - 2 vertices are ever used. Once the queue reaches that, further lines
		// are dropped without notice.
		if (currentPoints < maxPoints - 2) {
			points[currentPoints].Position.X = start.X;
			points[currentPoints].Position.Y = start.Y;
			// Z is forced to 0, so every queued line lies in the XY plane.
			points[currentPoints].Position.Z = 0;
			colors[currentPoints] = drawColor;
			screenSpace[currentPoints] = screen;
			currentPoints ++;
			
			points[currentPoints].Position.X = end.X;
			points[currentPoints].Position.Y = end.Y;
			points[currentPoints].Position.Z = 0;
			colors[currentPoints] = drawColor;
			screenSpace[currentPoints] = screen;
			currentPoints ++;
		}
	}
	
	public void DrawAngle (Vector2 start, float ang, float scale, Vector3 drawColor)
	{
		// A scale of 1 puts the end at 100 times the vector from MathHelp.AngToVector, measured
		// from start.
		Vector2 end = scale * 100 * MathHelp.AngToVector(ang) + start;
		// Flag 3 marks world-space shapes; each Screen variant passes 0 instead.
		DrawLineInternal(start, end, drawColor, 3);
	}
	
	public void DrawLine (Vector2 start, Vector2 end, Vector3 drawColor)
	{		
		DrawLineInternal(start, end, drawColor, 3);
	}
	
	public void DrawScreenLine(Vector2 start, Vector2 end, Vector3 drawColor)
	{
		DrawLineInternal(start, end, drawColor, 0);
	}
	
	/// <summary>
	/// Draws a diamond whose corners sit radius away from start along each axis, using four
	/// segments (eight vertices).
	/// </summary>
	public void DrawPointInternal (Vector2 start, float radius, Vector3 drawColor, int screen)
	{
		Vector2 up = new Vector2(start.X, start.Y + radius);
		Vector2 right = new Vector2(start.X + radius, start.Y);
		Vector2 down = new Vector2(start.X, start.Y - radius);
		Vector2 left = new Vector2(start.X - radius, start.Y);
		
		DrawLineInternal(up, right, drawColor, screen);
		DrawLineInternal(right, down, drawColor, screen);
		DrawLineInternal(down, left, drawColor, screen);
		DrawLineInternal(left, up, drawColor, screen);
	}
	
	public void DrawPoint (Vector2 start, float radius, Vector3 drawColor)
	{
		DrawPointInternal(start, radius, drawColor, 3);
	}
	
	public void DrawNormal (Vector2 start, Vector2 normal, float len, Vector3 drawColor)
	{
		// normal is not normalised here, so the line is len times its length; the tip is then
		// marked with a radius-3 diamond.
		Vector2 end = normal * len;
		end += start;
		
		DrawLine(start, end, drawColor);
		DrawPoint(end, 3, drawColor);
	}
	
	public void DrawScreenPoint (Vector2 start, float radius, Vector3 drawColor)
	{
		DrawPointInternal(start, radius, drawColor, 0);
	}
	
	public void DrawCircleInternal (Vector2 start, float radius, Vector3 drawColor, int screen)
	{
		// Sixteen segments, or 32 vertices, per circle. X uses sine and Y cosine, so angle 0 gives
		// the point (0, radius) straight above the centre, and later points move toward +X,
		// clockwise when Y points up.
		int steps = 16;
		float stepAmount = (float)(2*Math.PI / steps);
		
		Vector2 savedStart = start + new Vector2(radius*(float)Math.Sin(0),
     			                                 radius*(float)Math.Cos(0)
     			                                 );
		Vector2 prevStart = savedStart;
		
		// Draws 15 segments; the 16th goes back to savedStart below, so the outline closes
		// exactly.
		for (int i=1;i<steps;i++) {
			Vector2 curPoint = start + new Vector2(radius*(float)Math.Sin(stepAmount*i),
		                                          radius*(float)Math.Cos(stepAmount*i));
			
			DrawLineInternal(prevStart, curPoint, drawColor, screen);
			prevStart = curPoint;
		}
		
		DrawLineInternal(prevStart, savedStart, drawColor, screen);
	}
	
	public void DrawCircle (Vector2 start, float radius, Vector3 drawColor)
	{
		DrawCircleInternal(start, radius, drawColor, 3);
	}
	
	public void DrawScreenCircle (Vector2 start, float radius, Vector3 drawColor)
	{
		DrawCircleInternal(start, radius, drawColor, 0);
	}
	
	public void DrawRectInternal (Vector2 start, float xHalfSize, float yHalfSize, float angle, Vector3 drawColor, int screen)
	{
		// Corners are placed by polar offset from start, with angles measured from +Y toward +X.
		// angXY and angYX sum to pi/2 for positive half sizes, so stepping by 2*angXY and then
		// 2*angYX walks the four corners. Example: half sizes 3 and 4 with angle 0 give distance 5
		// and corners (3,4), (3,-4), (-3,-4), (-3,4) relative to start.
		float angXY = (float)Math.Atan2(yHalfSize,xHalfSize);
		float angYX = (float)Math.Atan2(xHalfSize,yHalfSize);
		// Subtracting angle turns the rectangle counter-clockwise by angle radians when Y points
		// up.
		float totAng = angYX - angle;
		
		float totDist = (float)Math.Sqrt(xHalfSize * xHalfSize + yHalfSize * yHalfSize);
		
		Vector2 topStart = new Vector2(start.X + totDist * (float)Math.Sin(totAng),
		                               start.Y + totDist * (float)Math.Cos(totAng));
		totAng += 2 * angXY;

		Vector2 rightStart = new Vector2(start.X + totDist * (float)Math.Sin(totAng),
		                               	 start.Y + totDist * (float)Math.Cos(totAng));
		totAng += 2 * angYX;

		Vector2 downStart = new Vector2(start.X + totDist * (float)Math.Sin(totAng),
		                                start.Y + totDist * (float)Math.Cos(totAng));
		totAng += 2 * angXY;

		Vector2 leftStart = new Vector2(start.X + totDist * (float)Math.Sin(totAng),
		                                start.Y + totDist * (float)Math.Cos(totAng));
		
		DrawLineInternal(topStart, rightStart, drawColor, screen);
		DrawLineInternal(rightStart, downStart, drawColor, screen);
		DrawLineInternal(downStart, leftStart, drawColor, screen);
		DrawLineInternal(leftStart, topStart, drawColor, screen);
	}
	
	public void DrawRect (Vector2 start, float xHalfSize, float yHalfSize, float angle, Vector3 drawColor)
	{
		DrawRectInternal(start, xHalfSize, yHalfSize, angle, drawColor, 3);
	}
	
	public void DrawScreenRect (Vector2 start, float xHalfSize, float yHalfSize, float angle, Vector3 drawColor)
	{
		DrawRectInternal(start, xHalfSize, yHalfSize, angle, drawColor, 0);
	}
	
	private void RecursiveDrawGridHoriz (float gwidth, float startH, float heightAmount, Vector2 ofs)
	{
		// Draws the line at startH, then halves the spacing on both sides until it is no more than
		// gridMinSize. With a 600-pixel viewport, DrawGrid starts at 1200 and recurses through
		// 600, 300, 150 and 75, which gives 31 lines every 75 units from -1125 to 1125. Each extra
		// level doubles the lines and the vertices they use.
		if (heightAmount > gridMinSize) {
			DrawLine(new Vector2(-gwidth, startH) + ofs, new Vector2(gwidth, startH) + ofs, gridColor);
			RecursiveDrawGridHoriz(gwidth, startH + heightAmount / 2, heightAmount / 2, ofs);
			RecursiveDrawGridHoriz(gwidth, startH - heightAmount / 2, heightAmount / 2, ofs);
		}
	}
	
	private void RecursiveDrawGridVert (float gheight, float startW, float widthAmount, Vector2 ofs)
	{
		// Same halving along X. An 800-pixel width starts at 1600 and ends with 100-unit spacing.
		if (widthAmount > gridMinSize) {
			DrawLine(new Vector2(startW, -gheight) + ofs, new Vector2(startW, gheight) + ofs, gridColor);
			RecursiveDrawGridVert(gheight, startW + widthAmount / 2, widthAmount / 2, ofs);
			RecursiveDrawGridVert(gheight, startW - widthAmount / 2, widthAmount / 2, ofs);
		}
	}
	
	public void DrawGrid (GraphicsDeviceManager graphics, Vector2 ofs)
	{		
		// Lines extend to twice the viewport size on each side of ofs.
		float graphHeight = 2 * graphics.GraphicsDevice.Viewport.Height;
		float graphWidth = 2 * graphics.GraphicsDevice.Viewport.Width;
		
		RecursiveDrawGridHoriz(graphWidth, 0, graphHeight, ofs);
		RecursiveDrawGridVert(graphHeight, 0, graphWidth, ofs);
		
		// The axes through the true origin (without ofs) and through ofs are queued after the
		// grid, so they are drawn over any grid line in the same place.
		DrawLine(new Vector2(-graphWidth, 0), new Vector2(graphWidth, 0), originColor);
		DrawLine(new Vector2(0, -graphHeight), new Vector2(0, graphHeight), originColor);
		DrawLine(new Vector2(-graphWidth, 0) + ofs, new Vector2(graphWidth, 0) + ofs, gridMainColor);
		DrawLine(new Vector2(0, -graphHeight) + ofs, new Vector2(0, graphHeight) + ofs, gridMainColor);
	}
	
	public void DrawArc (Vector2 point, double startAng, double endAng, float radius, Vector3 drawColor)
	{
		startAng = MathHelp.ConvertAngle(startAng);
		endAng = MathHelp.ConvertAngle(endAng);
		
		// Forces a forward sweep from startAng to endAng. For example, converted values of 3*pi/2
		// and pi/2 become a pi-radian sweep ending at 5*pi/2.
		if (endAng < startAng)
			endAng += 2 * Math.PI;
		
		double totAng = endAng - startAng;
		
        // Sweeps over pi get 16 segments and all others get 8. Angles that convert to the same
        // value give a zero sweep, and every point then coincides.
        float arcPoints = (totAng > Math.PI) ? 16 : 8; // Quality Setting

        double curAng = startAng;
		double angStep = totAng / arcPoints;

        // Arc points use cosine for X and sine for Y, so angle 0 is +X and the sweep runs
        // counter-clockwise when Y points up, unlike DrawCircleInternal.
        Vector2 prevPoint = new Vector2((float)(radius * Math.Cos(curAng)) + point.X,
                                    (float)(radius * Math.Sin(curAng)) + point.Y);
        curAng += angStep;
		DrawLine(point, prevPoint, drawColor);
		
        Vector2 newPoint;
		// Runs arcPoints times, so the last point lands on startAng + totAng. With the two radius
		// lines, a quarter arc queues 10 segments (20 vertices).
		for (int i=1;i<=arcPoints;i++) {		
            newPoint = new Vector2((float)(radius * Math.Cos(curAng)) + point.X,
                                    (float)(radius * Math.Sin(curAng)) + point.Y);
            DrawLine(prevPoint, newPoint, drawColor);
			prevPoint = newPoint;
			
			curAng += angStep;
		}
		
		DrawLine(point, prevPoint, drawColor);
	}
}
