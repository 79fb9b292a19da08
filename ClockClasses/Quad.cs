/*
 * Textured, tinted quads are placed, optionally bound to joints, drawn in batches through one
 * shared effect, and saved to or loaded from text records. Each Quad keeps a local position,
 * angle, scale, depth, tint and alpha; while a bind joint is set, most getters add the joint's
 * draw values and most setters are ignored. Every quad shares static state: one effect and pass,
 * one 300-slot vertex array and buffer, a write index, and the texture and blend mode last applied
 * to the device. Draw flushes the batch through SetEffectPassOff when the texture or blend changes
 * or the array fills, then calls SetVerts to fill vertices; SetEffectPassOn must open each batch.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using System.IO;

public class Quad : AnimNode
{
    /// <summary>
    /// Written as an int on the first line of each saved record.
    /// </summary>
    public AnimNode.NodeType nodeType;

    /// <summary>
    /// Texture and blend mode last applied to the device by any quad; Draw compares each quad
    /// against these to decide when to flush the batch and change device state.
    /// </summary>
    public static Blend staticBlendMode = Blend.Zero;
    public static Texture staticTexture = null;

    protected static Vector3 staticTint = Vector3.One;
    protected static float staticAlpha = -1;

    protected static Vector3[] setVertsUse = new Vector3[(int)VERT_ORDER.MAX];

    protected Scene drawNode = null;
    /// <summary>
    /// Corner positions, one per VERT_ORDER entry, allocated by InitGraphics.
    /// </summary>
    protected Vector2[] vertPos = null;
    /// <summary>
    /// Allocated only when LowGame.isEditor is set; otherwise it stays null.
    /// </summary>
    protected Vector2[] drawnVertPos = null;
    /// <summary>
    /// Per-corner offsets in joint space. DebugDrawPos and DebugDrawAxes use the TOP_LEFT entry,
    /// and Save writes all four only while the quad is bound.
    /// </summary>
    protected JointSpaceInfo[] vertOffset = null;
    protected Vector2 worldPos;
    protected float depth;
    public float uvAngle = 0f;
    protected int textureIndex = 0;

    public static Blend defaultNonSetBlend = Blend.BlendFactor;

    protected Texture2D texture;
    public string fileName = string.Empty;
    
    /// <summary>
    /// Counter shared by all quads: each constructor takes its value as id and then increments it,
    /// so ids run 0, 1, 2 in construction order while nothing else writes this public field.
    /// </summary>
    public static int nodeIdNum = 0;

    public Scene DrawNode
    {
        get { return drawNode; }
        set { drawNode = value; }
    }

    public Vector2 WorldPos
    {
        get { return worldPos; }
    }

    /// <summary>
    /// When bound, the TOP_LEFT vertex offset is scaled by the joint's draw scale and turned by its
    /// angle before it is added to DrawPos. For example, offset (10,0) with joint scale (2,2)
    /// becomes (20,0) and is then turned by the joint angle.
    /// </summary>
    public Vector2 DebugDrawPos
    {
        get
        {
            Vector2 bindOfs = Vector2.Zero;
            if (bindJoint != null)
            {
                Vector2 dScale = bindJoint.drawInfo.scale;
                Vector2 dBindOfs = vertOffset[(int)VERT_ORDER.TOP_LEFT].pos;
                Vector2 scaleOfs = dScale * dBindOfs;
                bindOfs = MathHelp.RotateVector(scaleOfs, bindJoint.drawInfo.angle);
            }

            return DrawPos + bindOfs;
        }
    }
    public static float debugRad = 10f;

    /// <summary>
    /// This multiplies by the joint's scale, while the Scale getter adds it. For example, local
    /// (1,1) with joint scale (2,3) gives (2,3) here but (3,4) from Scale.
    /// </summary>
    public Vector2 DebugDrawScale
    {
        get
        {
            Vector2 checkScale= scale;
            if (bindJoint != null)
            {
                checkScale = scale * bindJoint.drawInfo.scale;
            }

            return checkScale;
        }
    }
    /// <summary>
    /// Half-width in world units for debug drawing and mouse picking: the local X scale, times the
    /// joint's X scale when bound, times the texture half-width. It is negative when a scale is
    /// negative, which is why MouseTouching takes Math.Abs.
    /// </summary>
    public float DebugHalfSizeX
    {
        get
        {
            float hX = scale.X;
            if (bindJoint != null)
            {
                 hX = scale.X * bindJoint.drawInfo.scale.X;
            }

            return hX * halfSize.X;
        }
    }

    public float DebugHalfSizeY
    {
        get
        {
            float hY = scale.Y;
            if (bindJoint != null)
            {
                hY = scale.Y * bindJoint.drawInfo.scale.Y;
            }

            return hY * halfSize.Y;
        }
    }

    /// <summary>
    /// The AddTo methods change the local fields directly. Unlike the Angle, Scale, Depth, Tint and
    /// Alpha setters, they still take effect while a bind joint is set.
    /// </summary>
    public void AddToPos(Vector2 addVec)
    {
        pos += addVec;
    }

    public override Vector2 Pos
    {
        get 
        {
            return pos; 
        }
        set { pos = value; }
    }

    public void AddToAngle(float addAngle)
    {
        angle += addAngle;
    }

    /// <summary>
    /// While bound, the getter returns the local angle plus the joint's draw angle, and the setter
    /// is ignored. For example, local 0.5 with joint 1.0 reads as 1.5, and setting 2.0 leaves the
    /// local value at 0.5.
    /// </summary>
    public override float Angle
    {
        get 
        {
            if (bindJoint != null)
            {
                return angle + bindJoint.drawInfo.angle;
            }

            return angle;
        }
        set 
        {
            if (bindJoint == null)
            {
                angle = value; 
            }
        }
    }

    public void AddToScale(Vector2 addVec)
    {
        scale += addVec;
    }

    /// <summary>
    /// Multiplies the local scale componentwise and skips the bind check that the Scale setter
    /// applies.
    /// </summary>
    public void IgnoreBindingMultiplyScale(Vector2 multScale)
    {
        scale = multScale * scale;
    }

    /// <summary>
    /// A bound read adds the joint scale rather than multiplying by it: local (1,1) with joint
    /// (0.5,0.5) reads as (1.5,1.5). HalfSize, HalfSizeX and HalfSizeY are built from this value.
    /// </summary>
    public override Vector2 Scale
    {
        get 
        {
            if (bindJoint != null)
            {
                return scale + bindJoint.drawInfo.scale;
            }

            return scale; 
        }
        set 
        { 
            if (bindJoint == null)
            {
                scale = value; 
            }
        }
    }

    public void AddToDepth(float addFloat)
    {
        depth += addFloat;
    }

    public override float Depth
    {
        get 
        {
            if (bindJoint != null)
            {
                return depth + bindJoint.drawInfo.depth;
            }

            return depth; 
        }
        set 
        {
            if (bindJoint == null)
            {
                depth = value;
            }
        }
    }

    protected Vector3 tint = Vector3.One;
    /// <summary>
    /// A bound tint is the componentwise sum of the local and joint tints; Red, Green and Blue
    /// below apply the same rule to one channel each.
    /// </summary>
    public override Vector3 Tint
    {
        get
        {
            if (bindJoint != null)
            {
                return tint + bindJoint.drawInfo.tint;
            }

            return tint;
        }
        set
        {
            if (bindJoint == null)
            {
                tint = value;
            }
        }
    }

    public void AddToRed(float addFloat)
    {
        tint.X += addFloat;
    }
    protected float alpha = 1.0f;

    public virtual float Red
    {
        get 
        {
            if (bindJoint != null)
            {
                return tint.X + bindJoint.drawInfo.tint.X;
            }

            return tint.X; 
        }
        set
        {
            if (bindJoint == null)
            {
                tint.X = value;
            }
        }
    }

    public void AddToGreen(float addFloat)
    {
        tint.Y += addFloat;
    }
    public virtual float Green
    {
        get 
        {
            if (bindJoint != null)
            {
                return tint.Y + bindJoint.drawInfo.tint.Y;
            }

            return tint.Y; 
        }
        set 
        {
            if (bindJoint == null)
            {
                tint.Y = value;
            }
        }
    }

    public void AddToBlue(float addFloat)
    {
        tint.Z += addFloat;
    }
    public virtual float Blue
    {
        get 
        {
            if (bindJoint != null)
            {
                return tint.Z + bindJoint.drawInfo.tint.Z;
            }

            return tint.Z; 
        }
        set 
        {
            if (bindJoint == null)
            {
                tint.Z = value;
            }
        }
    }

    public void AddToAlpha(float addFloat)
    {
        alpha += addFloat;
    }
    public override float Alpha
    {
        get 
        {
            if (bindJoint != null)
            {
                return alpha + bindJoint.drawInfo.alpha;
            }

            return alpha; 
        }
        set 
        {
            if (bindJoint == null)
            {
                alpha = value; 
            }
        }
    }

    protected Blend blendMode = Blend.InverseSourceAlpha;
    public Blend BlendMode
    {
        get { return blendMode; }
        set { blendMode = value; }
    }

    /// <summary>
    /// True only when this node's own flag is on and each bind joint that is present is also drawn;
    /// a missing joint counts as drawn. The setter writes only the base flag.
    /// </summary>
    public override bool DrawOn
    {
        get
        {
            if (drawOn == true)
            {
                if (BindJoint == null || BindJoint.DrawOn == true)
                {
                    return BindJointTwo == null || BindJointTwo.DrawOn;
                }
            }

            return false;
        }
        set { base.DrawOn = value; }
    }

    public Vector2 uvMin = Vector2.Zero;
    public Vector2 uvMax = Vector2.One;

    protected int xDir = 1;
    protected int yDir = 1;

    /// <summary>
    /// Half the texture's pixel size. SetTexture replaces it whenever it receives a non-null
    /// texture; until then 100 by 100 is used.
    /// </summary>
    protected Vector2 halfSize = new Vector2(100f, 100f);

    /// <summary>
    /// fileName is assigned before InitGraphics because InitGraphics passes it as the partial path
    /// for loading the texture. The vertex arrays also have to exist before any other member uses
    /// them.
    /// </summary>
    public Quad(Scene newDrawNode, Vector2 startPos, string nodeName, GraphicsDeviceManager graphics, string newFileName, 
                string loadFilePathName, ContentManager contentMan, FileMan fileMan, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix) : base(nodeName)
    {
        fileName = newFileName;

        drawNode = newDrawNode;
        InitGraphics(graphics, loadFilePathName, contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix);

        Pos = startPos;
        Scale = new Vector2(1.0f, 1.0f);

        id = nodeIdNum;
        nodeIdNum++;
    }

    /// <summary>
    /// Position, angle and scale are copied from the raw local fields. Depth, tint and alpha are
    /// read through the source's getters, so a bound source passes on its joint-added values, and
    /// they are written through this node's setters, which do nothing while this node is bound. The
    /// texture is not copied.
    /// </summary>
    public override void Copy(AnimNode node)
    {
        Quad quad = (Quad)node;

        pos = quad.pos;
        angle = quad.angle;
        scale = quad.scale;
        this.Depth = quad.Depth;
        this.Tint = quad.Tint;
        this.Alpha = quad.Alpha;

        fileName = quad.fileName;

        uvMax = quad.uvMax;
        uvMin = quad.uvMin;
        uvAngle = quad.uvAngle;

        blendMode = quad.BlendMode;

        // Both quads need the four vertex offsets that InitGraphics allocates.
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            vertOffset[i].Set(quad.vertOffset[i]);
        }
    }

    /// <summary>
    /// Works like Copy but leaves alpha, fileName and the vertex offsets untouched.
    /// </summary>
    public void ChunkCopy(AnimNode node)
    {
        Quad quad = (Quad)node;

        pos = quad.pos;
        angle = quad.angle;
        scale = quad.scale;
        this.Depth = quad.Depth;
        this.Tint = quad.Tint;

        uvMax = quad.uvMax;
        uvMin = quad.uvMin;
        uvAngle = quad.uvAngle;

        blendMode = quad.BlendMode;
    }

    // This is a save/load version
    public void GameCopy(AnimNode node)
    {
        // Writes the local fields directly, so a binding on this node does not block the copy. It
        // also carries the id, texture, texture index and pending bind joint ids. Depth, tint and
        // alpha still come from the source's getters.
        Quad quad = (Quad)node;

        id = quad.id;
        pos = quad.pos;
        angle = quad.angle;
        scale = quad.scale;
        this.depth = quad.Depth;
        this.tint = quad.Tint;
        this.alpha = quad.Alpha;

        fileName = quad.fileName;

        uvMax = quad.uvMax;
        uvMin = quad.uvMin;
        uvAngle = quad.uvAngle;

        blendMode = quad.BlendMode;

        texture = quad.texture;
        textureIndex = quad.textureIndex;

        this.LoadedBindJointId = quad.LoadedBindJointId;
        this.LoadedBindJointTwoId = quad.LoadedBindJointTwoId;

        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            vertOffset[i].Set(quad.vertOffset[i]);
            vertOffset[i].loadedJointId = quad.vertOffset[i].loadedJointId;
        }     
    }

    /// <summary>
    /// Tests the debug rectangle in screen space. Its centre is (DebugDrawPos + camera pos) * zoom
    /// and its half-size is the absolute half-size * zoom. For example, centre (10,0), camera
    /// (5,0), zoom 2 and half-size (8,4) give a rectangle at (30,0) with half-size (16,8). A hidden
    /// quad never reports a hit.
    /// </summary>
    public override bool MouseTouching(GameMouse gameMouse, CamInfo camInfo)
    {
        if (DrawOn == true)
        {
            Vector2 dHalfSize = new Vector2(Math.Abs(DebugHalfSizeX), Math.Abs(DebugHalfSizeY));

            CollHit collHit = new CollHit();
            return CollHelp.RectRectHit((DebugDrawPos + camInfo.Pos) * camInfo.Zoom, dHalfSize * camInfo.Zoom, gameMouse.pos, gameMouse.halfSize, false, collHit);
        }

        return false;
    }

    public int TextureIndex
    {
        get { return textureIndex; }
        set { textureIndex = value; }
    }

    /// <summary>
    /// Stores the texture and pushes it to the shared effect only once that effect exists. On the
    /// first quad, InitializeEffect loads the texture before the effect is built, so Draw assigns
    /// it later. A non-null texture resets halfSize: 256 by 128 gives (128,64). A null texture
    /// keeps the old halfSize.
    /// </summary>
    public virtual Texture2D SetTexture
    {
        set
        {
            texture = value;
            if (sharedEffect != null)
            {
                AssignEffectTexture(texture);
            }

            if (value != null)
            {
                halfSize.X = 0.5f * texture.Width;
                halfSize.Y = 0.5f * texture.Height;
            }
        }
    }

    /// <summary>
    /// Writes to the effect selected by LowGame.useBasicEffect. The BasicEffect branch reads the
    /// texture field rather than the argument; every caller here passes that field.
    /// </summary>
    private void AssignEffectTexture(Texture2D newTexture)
    {
        if (LowGame.useBasicEffect == true)
        {
            basicEffect.Texture = texture;
        }
        else
        {
            customEffect.Parameters["modelTexture"].SetValue(newTexture);
        }
    }

    public int Horiz
    {
        get { return xDir; }
        set { xDir = value; }
    }

    public int Vertical
    {
        get { return yDir; }
        set { yDir = value; }
    }

    /// <summary>
    /// Content-pipeline route: there is no file or extension check, fileName is left unchanged, and
    /// it returns true even when the path is empty.
    /// </summary>
    public bool LoadTextureContent(GraphicsDeviceManager graphics, ContentManager contentMan, string newFilePath, string partialPathName, FileMan fileMan)
    {
        if (newFilePath != string.Empty)
        {
            SetTexture = fileMan.LoadTexture(graphics, newFilePath, partialPathName, contentMan);
        }

        return true;
    }

    /// <summary>
    /// Disk route: backslashes become the platform separator before the existence check. The
    /// extension test is case-sensitive, so only exactly .png or .dds passes and .PNG fails. On
    /// success fileName becomes the partial path. An empty path, a missing file or a wrong
    /// extension returns false and leaves the texture unchanged.
    /// </summary>
    public bool LoadTexture(GraphicsDeviceManager graphics, ContentManager contentMan, string newFilePath, string partialPathName, FileMan fileMan)
    {
        if (newFilePath != string.Empty)
        {
            if (File.Exists(newFilePath.Replace('\\', Path.DirectorySeparatorChar)) == false)
            {
                Console.WriteLine("file: {0} does not exist.", newFilePath);
                return false;
            }

            string extName = Path.GetExtension(newFilePath);

            if (extName != ".png" &&
                extName != ".dds")
            {
                Console.WriteLine("extension: {0} is not valid. Try *.png or *.dds", extName);
                return false;
            }

            fileName = partialPathName;

            // SetTexture below stores the same value again and also sets halfSize and the effect
            // texture.
            texture = fileMan.LoadTexture(graphics, newFilePath, partialPathName, contentMan);
            SetTexture = texture;
            return true;
        }

        return false;
    }

    /// <summary>
    /// One effect shared by every quad, created by the first InitializeEffect call. customEffect or
    /// basicEffect holds the concrete instance, and effectPass is the pass applied when a batch is
    /// flushed.
    /// </summary>
    public static Effect sharedEffect = null;
    public static Effect customEffect = null;
    public static BasicEffect basicEffect = null;
    public static EffectPass effectPass = null;

    /// <summary>
    /// Loads this quad's texture, using the disk loader when no ContentManager is given, and then
    /// creates the shared effect if it does not exist yet.
    /// </summary>
    public void InitializeEffect(GraphicsDeviceManager graphics, string newFilePath, ContentManager contentMan, FileMan fileMan,
        Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
    {
        if (contentMan == null)
        {
            LoadTexture(graphics, contentMan, newFilePath, fileName, fileMan);
        }
        else
        {
            LoadTextureContent(graphics, contentMan, newFilePath, fileName, fileMan);
        }

        if (basicEffectVertexDeclaration == null)
        {
            basicEffectVertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
        }

        // Only the first call builds the effect, so matrices passed to later calls are not applied
        // here. The custom shader needs LowGame.specialContentMan and useBasicEffect off;
        // otherwise a BasicEffect with texturing and vertex colour enabled is created.
        if (sharedEffect == null)
        {
            if (LowGame.specialContentMan != null
                && LowGame.useBasicEffect == false)
            {
                customEffect = LowGame.specialContentMan.Load<Effect>("shaders\\TexturesAndColors");

                Matrix worldViewProjection = worldMatrix * viewMatrix * projectionMatrix;
                customEffect.Parameters["worldViewProjection"].SetValue(worldViewProjection);
                customEffect.CurrentTechnique = customEffect.Techniques["ColorModTexture"];

                sharedEffect = customEffect;
            }
            else
            {
                basicEffect = new BasicEffect(graphics.GraphicsDevice);
                basicEffect.TextureEnabled = true;
                basicEffect.VertexColorEnabled = true;
                basicEffect.World = worldMatrix;
                basicEffect.View = viewMatrix;
                basicEffect.Projection = projectionMatrix;
                sharedEffect = basicEffect;
            }

            if (effectPass == null)
            {
                // Takes the first non-null pass of the current technique; SetEffectPassOff looks
                // it up again by name when it draws.
                foreach (EffectPass eP in sharedEffect.CurrentTechnique.Passes)
                {
                    if (eP != null)
                    {
                        effectPass = eP;
                        break;
                    }
                }
            }
        }
    }

    protected static VertexPositionColorTexture[] quadVertices = null;
    protected static VertexDeclaration basicEffectVertexDeclaration = null;
    protected static VertexBuffer vertexBuffer = null;
    protected static int vertexIndex = 0;

    protected enum VERT_ORDER {TOP_LEFT=0, BOT_LEFT, TOP_RIGHT, BOT_RIGHT, MAX};
    protected static int vertexGroupNum = (int)VERT_ORDER.MAX + 2; // 2 is for creating triangle stripping in quad
    protected static int quadBatchMax = 50;
    /// <summary>
    /// Vertex slots in one batch: 6 per quad times 50 quads gives 300.
    /// </summary>
    private static int vertexMax = vertexGroupNum * quadBatchMax;

    /// <summary>
    /// Allocates this quad's corner data, then loads the texture and effect. The first call also
    /// creates the shared 300-entry vertex array and a GPU buffer of the same size, which every
    /// later quad reuses.
    /// </summary>
    public virtual void InitGraphics(GraphicsDeviceManager graphics, string filePath, ContentManager contentMan, FileMan fileMan, 
                                        Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
    {
        vertPos = new Vector2[(int)VERT_ORDER.MAX];

        if (LowGame.isEditor == true)
        {
            drawnVertPos = new Vector2[(int)VERT_ORDER.MAX];       
        }

        vertOffset = new JointSpaceInfo[(int)VERT_ORDER.MAX];
        for (int i = 0; i < (int)VERT_ORDER.MAX; i++)
        {
            vertPos[i] = new Vector2(0.0f, 0.0f);
            // Each offset starts unattached, with unit scale.
            vertOffset[i] = new JointSpaceInfo((Joint)null);
            vertOffset[i].scale = new Vector2(1f, 1f);
        }

        InitializeEffect(graphics, filePath, contentMan, fileMan, worldMatrix, viewMatrix, projectionMatrix);

        if (quadVertices == null)
        {
            quadVertices = new VertexPositionColorTexture[vertexMax];

            for (int i = 0; i < quadVertices.Length; i++)
            {
                quadVertices[i] = new VertexPositionColorTexture(Vector3.One, Color.White, Vector2.Zero);
            }
        }
 
        if (vertexBuffer == null)
        {
            vertexBuffer = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, quadVertices.Length, BufferUsage.None);  
        }

        BEffect.ResetGraphics(graphics);        
    }

    /// <summary>
    /// Writes this quad's vertices to the start of the shared array with no camera offset and zoom
    /// 1, then adds the first vertexGroupNum positions to vertExtents. It resets the shared write
    /// index, so calling it in the middle of a draw batch overwrites vertices that have not been
    /// flushed.
    /// </summary>
    public void GatherVertExtents(GraphicsDeviceManager graphics, CollExtents vertExtents)
    {
        vertexIndex = 0;
        SetVerts(Vector2.Zero, 1f);

        for (int i = 0; i < vertexGroupNum; i++)
        {
            Vector2 vertVec = new Vector2(quadVertices[i].Position.X, quadVertices[i].Position.Y);
            CollHelp.GatherPointExtents(vertVec, vertExtents);
        }
    }

    /// <summary>
    /// Rotates X and Y using a precomputed cosine and sine and keeps Z. With cos 0 and sin 1, (1,0)
    /// becomes (0,1).
    /// </summary>
    protected Vector3 RotateVerts(Vector3 vec, float cos, float sin)
    {
        Vector3 newVec = new Vector3();
        newVec.X = cos * vec.X - sin * (vec.Y);
        newVec.Y = sin * vec.X + cos * vec.Y;
        newVec.Z = vec.Z;
        return newVec;
    }

    /// <summary>
    /// Multiplies X and Y by one factor and keeps Z.
    /// </summary>
    protected Vector3 ScaleVerts(Vector3 vec, Vector2 ofsPos, float scale)
    {
        Vector3 newVec = new Vector3();

        newVec.X = scale * (vec.X);
        newVec.Y = scale * (vec.Y);
        newVec.Z = vec.Z;
        return newVec;
    }

    /// <summary>
    /// Does nothing here, so a plain Quad adds no vertices. Draw and GatherVertExtents call it to
    /// fill the shared array from vertexIndex.
    /// </summary>
    public virtual void SetVerts(Vector2 ofsPos, float zoom)
    {
    }

    /// <summary>
    /// Uses the Scale getter, so when bound the joint scale is added before multiplying by
    /// halfSize. For example, local 1, joint 1 and halfSize 64 give 128.
    /// </summary>
    public override Vector2 HalfSize
    {
        get { return new Vector2(Scale.X * halfSize.X, Scale.Y * halfSize.Y); }
    }

    public override float HalfSizeX
    {
        get { return Scale.X * halfSize.X; }
    }

    public override float HalfSizeY
    {
        get { return Scale.Y * halfSize.Y; }
    }

    /// <summary>
    /// Draws two lines from opposite sides of the quad to the joint, forming a wedge. A point at
    /// the smaller debug half-size is turned perpendicular to the direction of the joint (atan2
    /// plus π/2), then mirrored by a half turn to get the second side.
    /// </summary>
    public override void DebugDrawConnect(DebugDraw ddraw, Joint connectNode, Vector3 drawColor)
    {
        float dMin = DebugHalfSizeX;
        if (dMin > DebugHalfSizeY)
            dMin = DebugHalfSizeY;

        Vector2 drawPos = new Vector2(dMin, 0f);

        Vector2 dir = connectNode.drawInfo.pos - DebugDrawPos;
        float checkAng = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI * 0.5f;
        drawPos = MathHelp.RotateVector(drawPos, checkAng);

        ddraw.DrawLine(drawPos + DebugDrawPos, connectNode.drawInfo.pos, drawColor);

        Vector2 negativeDrawPos = MathHelp.RotateVector(drawPos, (float)Math.PI);
        ddraw.DrawLine(negativeDrawPos + DebugDrawPos, connectNode.drawInfo.pos, drawColor);
    }

    /// <summary>
    /// Draws the X axis along Angle with length DebugHalfSizeX, and the Y axis a quarter turn
    /// further with length DebugHalfSizeY. Only the Y axis end point adds the TOP_LEFT vertex
    /// offset.
    /// </summary>
    public override void DebugDrawAxes(DebugDraw ddraw)
    {
        float dAngle = Angle;
        Vector2 aPos = DebugHalfSizeX * MathHelp.AngToVector(dAngle) + DebugDrawPos;
        ddraw.DrawLine(DebugDrawPos, aPos, Vector3.UnitX);

        aPos = DebugHalfSizeY * MathHelp.AngToVector((float)Math.PI * 0.5f + dAngle) + DebugDrawPos + vertOffset[(int)VERT_ORDER.TOP_LEFT].pos;
        ddraw.DrawLine(DebugDrawPos, aPos, Vector3.UnitY);
    }

    /// <summary>
    /// Moves the remembered device state out of step so the next Draw re-applies its texture and
    /// blend mode. A quad with a null texture or a Zero blend already matches these values, so
    /// nothing is re-applied for it.
    /// </summary>
    public static void ResetGraphics()
    {
        staticAlpha = -1;
        staticBlendMode = Blend.Zero;
        staticTexture = null;
        staticTint = -Vector3.One;
    }

    // Turns end to false
    public static void SetEffectPassOff(GraphicsDeviceManager graphics)
    {
        // Draws only inside an open batch that holds vertices. The whole 300-entry array is
        // uploaded, but only vertexIndex / 3 triangles are drawn; two quads at 6 vertices each
        // give 4 triangles. The index is cleared even when nothing is drawn.
        if (BEffect.beginEffectOn == true)
        {
            if (vertexIndex > 0)
            {

                // The buffer is unbound before SetData because XNA 4.0 does not allow setting data
                // on a buffer that is bound to the device.
                graphics.GraphicsDevice.SetVertexBuffer(null);
                vertexBuffer.SetData<VertexPositionColorTexture>(quadVertices);
                graphics.GraphicsDevice.SetVertexBuffer(vertexBuffer);
                // XNA 4.0: BasicEffect picks its technique when applied, so the pass is looked up here.
                sharedEffect.CurrentTechnique.Passes[effectPass.Name].Apply();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, vertexIndex / 3);
            }

            BEffect.beginEffectOn = false;
        }

        vertexIndex = 0;
    }

    // Turns begin to true
    public static void SetEffectPassOn(GraphicsDeviceManager graphics)
    {
        // Starts a new batch at slot 0. SetEffectPassOff draws nothing unless this has run since
        // the previous flush.
        vertexIndex = 0;

        if (BEffect.beginEffectOn == false)
        {
            BEffect.beginEffectOn = true;
        }
    }

    public static void PostDrawStringReset(GraphicsDeviceManager graphics)
    {
        // Restores device state through BEffect and opens a new batch, which drops any vertices
        // not yet flushed.
        BEffect.ResetGraphics(graphics);
        SetEffectPassOn(graphics);
    }

    // XNA 4.0 sets blending as one state object: source SourceAlpha and function Add, as
    // ClockMain.ResetGraphics sets them, with the given destination blend.
    static System.Collections.Generic.Dictionary<Blend, BlendState> blendStates = new System.Collections.Generic.Dictionary<Blend, BlendState>();
    public static BlendState GetBlendState(Blend destinationBlend)
    {
        // Creates at most one BlendState per destination blend and reuses it after that.
        if (!blendStates.ContainsKey(destinationBlend))
        {
            BlendState blendState = new BlendState();
            blendState.ColorSourceBlend = blendState.AlphaSourceBlend = Blend.SourceAlpha;
            blendState.ColorDestinationBlend = blendState.AlphaDestinationBlend = destinationBlend;
            blendStates[destinationBlend] = blendState;
        }
        return blendStates[destinationBlend];
    }

    public static void SetStaticBlendMode(Blend checkBlend, GraphicsDeviceManager graphics)
    {
        // Skips the device call when the requested blend is already current.
        if (staticBlendMode != checkBlend)
        {
            graphics.GraphicsDevice.BlendState = GetBlendState(checkBlend);
            staticBlendMode = checkBlend;
        }
    }
    
    // This version of draw assumes Update has changed pos, angle, scale, and uv
    public override void Draw(GraphicsDeviceManager graphics, CamInfo camInfo)
    {
        if (DrawOn == true)
        {
            // A flush happens only when vertices are already batched and either the texture or
            // blend differs from the last applied state or the array is full. A full index is
            // clamped to 300, so exactly 100 triangles are drawn. The state is then switched, and
            // SetVerts adds this quad to the new or continuing batch.
            bool drawsChanged = false;

            if (staticTexture != texture)
                drawsChanged = true;
            if (staticBlendMode != blendMode)
                drawsChanged = true;

            if (vertexIndex > 0)
            {
                if (drawsChanged == true || vertexIndex >= vertexMax)
                {
                    if (vertexIndex >= vertexMax)
                    {
                        vertexIndex = vertexMax;
                    }

                    SetEffectPassOff(graphics);
                    SetEffectPassOn(graphics);
                }
            }

            if (staticTexture != texture)
            {
                staticTexture = texture;
                // The effect texture is set only here and in SetTexture, so after ResetGraphics it
                // is assigned again here.
                AssignEffectTexture(texture);
            }

            if (staticBlendMode != blendMode)
            {
                graphics.GraphicsDevice.BlendState = GetBlendState(blendMode);
                staticBlendMode = blendMode;
            }

            SetVerts(camInfo.Pos, camInfo.Zoom);
        }
    }

    /// <summary>
    /// Writes one text line per value in a fixed order. Load reads that order starting at id, so
    /// the node-type line written first must be consumed before Load runs. Angle, position and
    /// scale come from the local fields; tint and alpha go through the getters and so include a
    /// bound joint's values. Vertex offsets follow the bind id only while bound.
    /// </summary>
    public override void Save(FileStream fs, float version)
    {
        int nodeTypeValue = (int)nodeType;
        AddTextLine(fs, nodeTypeValue.ToString());

        AddTextLine(fs, id.ToString());
        AddTextLine(fs, nodeBox.Text);
        AddTextLine(fs, drawOn.ToString());

        bool expanded = false;
        if (nodeBox.Expander != null)
        {
            expanded = nodeBox.Expander.ON;
        }
        AddTextLine(fs, expanded.ToString());

        AddTextLine(fs, textureIndex.ToString());
        AddTextLine(fs, angle.ToString());
        AddTextLine(fs, pos.X.ToString());
        AddTextLine(fs, pos.Y.ToString());
        AddTextLine(fs, scale.X.ToString());
        AddTextLine(fs, scale.Y.ToString());
        AddTextLine(fs, Tint.X.ToString());
        AddTextLine(fs, Tint.Y.ToString());
        AddTextLine(fs, Tint.Z.ToString());
        AddTextLine(fs, Alpha.ToString());
        AddTextLine(fs, uvMin.X.ToString());
        AddTextLine(fs, uvMin.Y.ToString());
        AddTextLine(fs, uvMax.X.ToString());
        AddTextLine(fs, uvMax.Y.ToString());
        AddTextLine(fs, uvAngle.ToString());

        int blendModeValue = (int)BlendMode;
        AddTextLine(fs, blendModeValue.ToString());

        Joint.SaveId(fs, bindJoint, version);

        if (bindJoint != null)
        {
            int vertNum = vertOffset.Length;
            AddTextLine(fs, vertNum.ToString());
            for (int i = 0; i < vertNum; i++)
            {
                vertOffset[i].Save(fs, version);
            }
        }
    }

    /// <summary>
    /// Reads fields in Save's order from id onward. Without text boxes the name is skipped as raw
    /// bytes so later reads stay aligned. A bind id of -1 means no vertex offsets follow; otherwise
    /// the count Save wrote comes first.
    /// </summary>
    public override void Load(ByteArray sr, float version, ContentManager contentMan)
    {
        id = ReadInt(sr); 

        if (LowGame.allowTBoxes == true)
        {
            nodeBox.Text = ReadString(sr);
        }
        else
        {
            int notUsed = 0;
            ReadBytes(sr, ref notUsed);
        }

        DrawOn = ReadBool(sr);
        bool expanded = ReadBool(sr); 

        if (LowGame.allowTBoxes == true)
        {
            if (nodeBox.Expander != null)
            {
                nodeBox.Expander.ON = expanded;
            }
        }

        textureIndex = ReadInt(sr);

        angle = ReadFloat(sr);
        Pos = ReadVector2(sr);
        Scale = ReadVector2(sr);

        Red = ReadFloat(sr);
        Green = ReadFloat(sr);
        Blue = ReadFloat(sr);
        Alpha = ReadFloat(sr);

        uvMin = ReadVector2(sr);
        uvMax = ReadVector2(sr);
        uvAngle = ReadFloat(sr);

        BlendMode = (Blend)ReadInt(sr);

        loadedBindJointId = ReadInt(sr);

        if (loadedBindJointId != -1)
        {
            int vertNum = ReadInt(sr);
            for (int i = 0; i < vertNum; i++)
            {
                vertOffset[i].Load(sr, version, contentMan);
            }
        }
    }
}
