/*
 * Draws one textured, rotated rectangle as two triangles through a BasicEffect. InitGraphics loads
 * or creates the texture, builds the effect from the given matrices, creates the six-vertex array
 * shared by every instance and this instance's own vertex buffer, and then fills the buffer once.
 * Each Draw sets device states, rebuilds the corners from position, angle, half size and the
 * camera offset and zoom, uploads them and draws. InitGraphics must run before SetVerts or Draw,
 * because both write into quadVertices and vertexBuffer. Because quadVertices is static, every
 * instance overwrites the same array just before copying it into its own buffer.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class BEffect
{
    protected Blend blendMode = Blend.SourceAlpha;

    protected Vector2 pos = new Vector2(0, 0);
    /// <summary>
    /// Multiplies the camera offset in SetVerts, so a depth of 0.5 shifts the quad by half as much
    /// as a depth of 1 when the camera moves.
    /// </summary>
    protected float depth = 1;
    /// <summary>
    /// Half extents before rotation and zoom; the default gives a quad 20 units wide and 200 tall.
    /// </summary>
    protected Vector2 halfSize = new Vector2(10, 100);
    /// <summary>
    /// Sign of the texture's horizontal axis in SetVerts: 1 maps u from 0 on the left corners to 1
    /// on the right, and -1 swaps them to mirror the image. yDir does the same vertically.
    /// </summary>
    protected int xDir = 1;
    protected int yDir = 1;

    /// <summary>
    /// Built once by the first InitGraphics call and shared by all instances; only its contents
    /// change afterwards.
    /// </summary>
    protected static VertexPositionColorTexture[] quadVertices;
    public static VertexDeclaration basicEffectVertexDeclaration;
    protected VertexBuffer vertexBuffer;

    public BasicEffect basicEffect;

    protected Texture2D texture;
    public float alpha = 1;
    public Vector3 color = Vector3.One; 
    public float angle = 0;

    static public bool beginEffectOn = false;
    public static EffectPass effectPass;

    public Texture2D Texture
    {
        get { return texture; }
        // A texture set before InitializeEffect is kept, because LoadTexture loads only while
        // texture is null, so the path passed there is then ignored.
        set 
        { 
            texture = value;
            if (basicEffect != null)
            {
                basicEffect.Texture = texture;
            }
        }
    }

    public int Horiz
    {
        get { return this.xDir; }
        set { this.xDir = value; }
    }

    public int Vertical
    {
        get { return this.yDir; }
        set { this.yDir = value; }
    }

    /// <summary>
    /// Clearing texture first is what makes LoadTexture load again; basicEffect must already exist,
    /// since it is used here without a check.
    /// </summary>
    public void ReloadTexture(GraphicsDeviceManager graphics,  ContentManager Content, string newFilePath)
    {
        texture = null;
        LoadTexture(graphics, Content, newFilePath);
        basicEffect.Texture = texture;
    }

    /// <summary>
    /// Does nothing when a texture is already held. Without a ContentManager it makes a 256 by 256
    /// colour texture instead and ignores the path.
    /// </summary>
    public void LoadTexture(GraphicsDeviceManager graphics, ContentManager contentMan, string newFilePath)
    {
        if (texture == null)
        {
            if (contentMan != null)
            {
                texture = contentMan.Load<Texture2D>(newFilePath);
            }
            else
            {
                texture = new Texture2D(graphics.GraphicsDevice, 256, 256, false, SurfaceFormat.Color);
            }
        }        
    }

    /// <summary>
    /// Alpha and DiffuseColor set here are only initial values, because Draw copies alpha and color
    /// into the effect on every call.
    /// </summary>
    public void InitializeEffect(GraphicsDeviceManager graphics, ContentManager Content, string newFilePath, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
    {
        LoadTexture(graphics, Content, newFilePath);

        // Setup intial vertex declaration (do once to produce static vertex format for 3D texture)
        if (basicEffectVertexDeclaration == null)
        {
            basicEffectVertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
        }

        basicEffect = new BasicEffect(graphics.GraphicsDevice);
        basicEffect.Alpha = this.alpha;
        basicEffect.DiffuseColor = new Vector3(1, 1, 1);
        basicEffect.Texture = texture;
        basicEffect.TextureEnabled = true;
        basicEffect.World = worldMatrix;
        basicEffect.View = viewMatrix;
        basicEffect.Projection = projectionMatrix;
    }

    /// <summary>
    /// Order matters: the effect and texture first, then the shared vertices, then the buffer, and
    /// last SetVerts(Vector2.Zero, 1), which uploads the quad at pos with no camera offset or zoom.
    /// </summary>
    public void InitGraphics(GraphicsDeviceManager graphics, ContentManager Content, string newFilePath, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
    {
        InitializeEffect(graphics, Content, newFilePath, worldMatrix, viewMatrix, projectionMatrix);

        // Setup quad vertexes for rendering using primitive type of trianglelist (2 triangle faces)
        if (BEffect.quadVertices == null)
        {
            BEffect.quadVertices = new VertexPositionColorTexture[6];
            for (int vertexIndex = 0; vertexIndex < BEffect.quadVertices.Length; vertexIndex++)
            {
                // Placeholder entries: SetVerts overwrites position and texture coordinate, and
                // the colour stays white.
                BEffect.quadVertices[vertexIndex] = new VertexPositionColorTexture(Vector3.One, Color.White, Vector2.Zero);
            }
        }

        // Set the vertex data in the video card memory
        if (vertexBuffer == null)
        {
            // Initialize static vertex buffer
            vertexBuffer = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, BEffect.quadVertices.Length, BufferUsage.None);
        }
        // Set orientation data to fire off set of vertexes onto the 3D GPU space
        SetVerts(Vector2.Zero, 1);
    }

    /// <summary>
    /// Rotates about the Z axis with precomputed cos and sin. For an angle of PI/2, cos is 0 and
    /// sin is 1, so (1, 0, z) becomes (0, 1, z).
    /// </summary>
    protected Vector3 Rotate(Vector3 vec, float cos, float sin)
    {
        Vector3 temp = new Vector3();
        temp.X = cos * vec.X - sin * vec.Y;
        temp.Y = sin * vec.X + cos * vec.Y;
        temp.Z = vec.Z;
        return temp;
    }

    /// <summary>
    /// Scales X and Y about the origin and leaves Z as it is.
    /// </summary>
    protected Vector3 Scale(Vector3 vec, Vector2 ofsPos, float scale)
    {
        Vector3 temp = new Vector3();
        temp.X = scale * (vec.X);
        temp.Y = scale * (vec.Y);
        temp.Z = vec.Z;
        return temp;
    }

    /// <summary>
    /// Builds the corners around the origin, rotates them, moves them by pos plus the depth-scaled
    /// offset, then zooms about the world origin, so zoom moves the quad as well as resizing it.
    /// Example: halfSize (10, 100), angle 0, pos (50, 0), no offset, zoom 2 turns v1 (-10, 100)
    /// into (40, 100) and then (80, 200).
    /// </summary>
    public virtual void SetVerts(Vector2 ofsPos, float zoom)
    {
        ofsPos = ofsPos * this.depth;
        Vector3 v1 = new Vector3(-halfSize.X, halfSize.Y, 0);
        Vector3 v2 = new Vector3(-halfSize.X, -halfSize.Y, 0);
        Vector3 v3 = new Vector3(halfSize.X, halfSize.Y, 0);
        Vector3 v4 = new Vector3(halfSize.X, -halfSize.Y, 0);

        // Use rotation of cosine and sine once per vector so it does not continue to recalculate
        float cos = (float)Math.Cos(angle);
        float sin = (float)Math.Sin(angle);
        v1 = Rotate(v1, cos, sin);
        v2 = Rotate(v2, cos, sin);
        v3 = Rotate(v3, cos, sin);
        v4 = Rotate(v4, cos, sin);

        v1.X += this.pos.X + ofsPos.X;
        v1.Y += this.pos.Y + ofsPos.Y;
        v2.X += this.pos.X + ofsPos.X; 
        v2.Y += this.pos.Y + ofsPos.Y;
        v3.X += this.pos.X + ofsPos.X;
        v3.Y += this.pos.Y + ofsPos.Y;
        v4.X += this.pos.X + ofsPos.X;
        v4.Y += this.pos.Y + ofsPos.Y;

        v1 = Scale(v1, ofsPos, zoom);
        v2 = Scale(v2, ofsPos, zoom);
        v3 = Scale(v3, ofsPos, zoom);
        v4 = Scale(v4, ofsPos, zoom);

        // Horizontal centered texture coords from 0 - 1 -> -0.5 to 0.5 -> multiply depending on left/right side etc..
        Vector2 tex1 = new Vector2(-0.5f * xDir + 0.5f, -0.5f * yDir + 0.5f);
        Vector2 tex2 = new Vector2(0.5f * xDir + 0.5f, -0.5f * yDir + 0.5f);
        Vector2 tex3 = new Vector2(-0.5f * xDir + 0.5f, 0.5f * yDir + 0.5f);
        Vector2 tex4 = new Vector2(0.5f * xDir + 0.5f, 0.5f * yDir + 0.5f);

        // The two triangles v1, v2, v3 and v2, v4, v3 share the diagonal from v2 to v3. Their
        // winding does not matter because ResetGraphics turns culling off.
        quadVertices[0].Position = v1;
        quadVertices[0].TextureCoordinate = tex1;
        quadVertices[1].Position = v2;
        quadVertices[1].TextureCoordinate = tex3;
        quadVertices[2].Position = v3;
        quadVertices[2].TextureCoordinate = tex2;

        quadVertices[3].Position = v2;
        quadVertices[3].TextureCoordinate = tex3; 
        quadVertices[4].Position = v4; 
        quadVertices[4].TextureCoordinate = tex4; 
        quadVertices[5].Position = v3; 
        quadVertices[5].TextureCoordinate = tex2;

        // Copies the shared array into this instance's buffer, so the array has to be filled
        // immediately before this call.
        vertexBuffer.SetData<VertexPositionColorTexture>(quadVertices);
    }

    public Vector2 HalfSize
    {
        get { return this.halfSize; }
        set { this.halfSize = value; }
    }

    /// <summary>
    /// Needs a loaded texture; afterwards one texel covers one world unit before zoom.
    /// </summary>
    public void SetSizeToTextureSize()
    {
        halfSize = new Vector2(0.5f * texture.Width, 0.5f * texture.Height);
    }

    public Vector2 Pos
    {
        get { return this.pos; }
        set { this.pos = value; }
    }

    public float Depth
    {
        get { return this.depth; }
        set { this.depth = value; }
    }

    /// <summary>
    /// CullNone keeps the quad visible from either side and when mirrored. The blend state comes
    /// from Quad.GetBlendState with Quad.staticBlendMode.
    /// </summary>
    public static void ResetGraphics(GraphicsDeviceManager graphics)
    {
        graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        graphics.GraphicsDevice.BlendState = Quad.GetBlendState(Quad.staticBlendMode);

    }

    public void Draw(GraphicsDeviceManager graphics, Vector2 camPos, float camZoom)
    {
        ResetGraphics(graphics);

        // Unbinds any vertex buffer before SetVerts calls SetData on this instance's buffer, and
        // the buffer is bound again just before drawing.
        graphics.GraphicsDevice.SetVertexBuffer(null);

        // move rectangle position relative to the camera
        SetVerts(camPos, camZoom);

        // apply 3D image

        graphics.GraphicsDevice.SetVertexBuffer(vertexBuffer);


        // Copied on every draw, so changes to alpha or color show up without calling
        // InitializeEffect again.
        basicEffect.Alpha = this.alpha;
        basicEffect.DiffuseColor = this.color;

        foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
        {
            pass.Apply();
            // Two triangles, starting at vertex 0, use all six vertices in the buffer.
            graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
        }
    }
}
