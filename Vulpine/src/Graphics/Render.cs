/*
 * A static rendering layer over one XNA GraphicsDevice and a shared effect. Initialize stores the
 * device, loads the vertex declarations and effects, caches the effect parameter handles and sets
 * default render states; every other member assumes that has run. The world matrix, its push/pop
 * stack, the shader flags and the VertexCache scratch array are shared static state, so draws
 * depend on whatever an earlier call left set. Basic* methods draw VertexPositionColor geometry.
 * Draw*, DrawInterface and DrawCharacter draw the engine's Vertex type through the effect, so
 * SetMode and BeginVulpineEffect must be set to match first.
 */
using System;
using System.Collections.Generic;
using Vulpine;
using Vulpine.Graphics;
using Vulpine.Level;
using Vulpine.Character;
using Vulpine.Entity;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Graphics
{
    /// <summary>
    /// This class contains all rendering functions used by the engine.
    /// </summary>
    public static class Render
    {
        /// <summary>
        /// Created by InitiateManager, which is separate from Initialize and must be called on its
        /// own before this field is used.
        /// </summary>
        public static VertexCacheManager VertexCacheManager;

        /// <summary>
        /// Set to Solid by InitiateManager; nothing in this class reads it.
        /// </summary>
        public static ShaderMode ShaderMode;
        public static GraphicsDevice Device = null;
        /// <summary>
        /// Declaration for the engine's Vertex type, used by Draw*, DrawQuad, DrawInterface,
        /// DrawCharacter and DrawShadow; chosen with SetMode(VertexMode.LightShadow).
        /// </summary>
        static VertexDeclaration vertexDeclarationLightShadow;
        /// <summary>
        /// Declaration for VertexPositionColor, used by every Basic* draw; chosen with
        /// SetMode(VertexMode.Basic).
        /// </summary>
        static VertexDeclaration vertexDeclarationBasic;
        public static Effect Effect;
        public static SpriteBatch SpriteBatch;
        /// <summary>
        /// Custom effect wrapped around SpriteBatch drawing in BeginSpriteBatch and EndSpriteBatch;
        /// its ViewportSize parameter is set on each begin.
        /// </summary>
        static Effect spriteEffect;

        /// <summary>
        /// Saved world matrices for PushMatrix and PopMatrix; the current matrix lives in
        /// worldMatrix and is never on the stack itself.
        /// </summary>
        static Stack<Matrix> worldMatrixStack = new Stack<Matrix>();

        /// <summary>
        /// CPU copy of the effect's world parameter, kept in step by SetMatrix so that
        /// MultiplyMatrix and PushMatrix can read it without querying the effect.
        /// </summary>
        static Matrix worldMatrix = Matrix.Identity;
        static Matrix projectionMatrix = Matrix.Identity;
        static Matrix viewMatrix = Matrix.Identity;

        /// <summary>
        /// Together with isTextureEnabled, decides the ShaderIndex value written by UpdateShader.
        /// </summary>
        static bool isAdvancedColorEnabled = false;
        static bool isTextureEnabled = false;

        /// <summary>
        /// Scratch copy used only by SetViewport.
        /// </summary>
        static Viewport viewport;
        /// <summary>
        /// Handles cached from Effect.Parameters in LoadResources; they stay null until then, so
        /// every setter that uses them fails if called before Initialize.
        /// </summary>
        static EffectParameter worldParameter = null;
        static EffectParameter viewParameter = null;
        static EffectParameter projectionParameter = null;
        static EffectParameter baseTexture = null;
        static EffectParameter masterAlpha = null;
        static EffectParameter shaderIndexParameter = null;
        static EffectParameter lightingEnabled = null;
        static EffectParameter lightDirectionParameter = null;
        static EffectParameter lightMin = null;
        static EffectParameter lightMax = null;
        static EffectParameter vertexColorEnabled = null;
        static EffectParameter diffuseColor = null;

        /// <summary>
        /// The two sizes and two counts passed to the manager are fixed here; the caller cannot
        /// change them.
        /// </summary>
        public static void InitiateManager()
        {
            ShaderMode = ShaderMode.Solid;
            VertexCacheManager = new VertexCacheManager(8192, 8192, 3000, 6000);
        }

        public static Matrix WorldMatrix
        {
            get
            {
                return worldMatrix;
            }
        }

        /// <summary>
        /// Reads the live device viewport on each call, so a 1280x720 viewport yields (1280, 720)
        /// and reflects any earlier SetViewport.
        /// </summary>
        public static Vector2 ViewportSize
        {
            get
            {
                Viewport view = Device.Viewport;
                return new Vector2(view.Width, view.Height);
            }
        }

        /// <summary>
        /// Starts from the device's current viewport so its MinDepth and MaxDepth carry over;
        /// Viewport is a struct, so the edited copy must be assigned back to Device.Viewport to
        /// take effect.
        /// </summary>
        public static void SetViewport(Rectangle view)
        {
            viewport = Device.Viewport;
            viewport.X = view.X;
            viewport.Y = view.Y;
            viewport.Width = view.Width;
            viewport.Height = view.Height;

            Device.Viewport = viewport;
        }

        /// <summary>
        /// Saves the current world matrix; each PushMatrix must be paired with one later PopMatrix.
        /// </summary>
        public static void PushMatrix()
        {
            worldMatrixStack.Push(WorldMatrix);
        }

        /// <summary>
        /// Restores the most recently pushed matrix and also re-uploads it to the effect through
        /// SetMatrix. Calling this with an empty stack throws InvalidOperationException from
        /// Stack.Peek.
        /// </summary>
        public static void PopMatrix()
        {
            SetMatrix(worldMatrixStack.Peek());
            worldMatrixStack.Pop();
        }

        /// <summary>
        /// XNA uses row vectors, so the new matrix is applied before the existing world transform,
        /// in local space. For example, with a world translation of (10,0,0), multiplying in a
        /// rotation rotates each vertex first and then moves it by 10 on X.
        /// </summary>
        public static void MultiplyMatrix(Matrix matrix)
        {
            SetMatrix(matrix * WorldMatrix);
        }

        /// <summary>
        /// This is the only path that changes the world matrix. It commits at once, so it also
        /// works between Begin and End of an effect pass.
        /// </summary>
        public static void SetMatrix(Matrix matrix)
        {
            worldMatrix = matrix;
            worldParameter.SetValue(WorldMatrix);
            ApplyChanges();
        }

        /// <summary>
        /// Unlike SetMatrix this does not commit. Set the view before BeginVulpineEffect, or follow
        /// it with ApplyChanges inside a pass.
        /// </summary>
        public static void SetView(Matrix matrix)
        {
            viewMatrix = matrix;
            viewParameter.SetValue(viewMatrix);
        }

        /// <summary>
        /// Like SetView, this needs a later Begin or ApplyChanges before the GPU sees the new
        /// projection.
        /// </summary>
        public static void SetProjection(Matrix matrix)
        {
            projectionMatrix = matrix;
            projectionParameter.SetValue(projectionMatrix);
        }

        public static Matrix GetProjection()
        {
            return projectionMatrix;
        }

        public static Matrix GetView()
        {
            return viewMatrix;
        }

        public static Matrix GetMatrix()
        {
            return worldMatrix;
        }

        /// <summary>
        /// Reads and writes the effect parameter directly, with no CPU copy, and does not commit.
        /// </summary>
        public static Vector3 LightDirection
        {
            get { return lightDirectionParameter.GetValueVector3(); }
            set { lightDirectionParameter.SetValue(value); }
        }

        /// <summary>
        /// Commits immediately, so it can be toggled inside an active pass.
        /// </summary>
        public static bool VertexColorEnabled
        {
            get { return vertexColorEnabled.GetValueBoolean(); }
            set { vertexColorEnabled.SetValue(value); ApplyChanges(); }
        }

        /// <summary>
        /// Does not commit; inside an active pass, call ApplyChanges afterwards.
        /// </summary>
        public static bool LightingEnabled
        {
            get { return lightingEnabled.GetValueBoolean(); }
            set { lightingEnabled.SetValue(value); }
        }

        /// <summary>
        /// The flag is kept on the CPU side and folded into ShaderIndex by UpdateShader rather than
        /// sent to the effect as a boolean.
        /// </summary>
        public static bool TextureEnabled
        {
            get { return isTextureEnabled; }
            set
            {
                isTextureEnabled = value;
                UpdateShader();       
            }
        }

        public static bool AdvancedColorEnabled
        {
            get { return isAdvancedColorEnabled; }
            set
            {
                isAdvancedColorEnabled = value;
                UpdateShader();
            }
        }

        /// <summary>
        /// Stored in the effect as a Vector4 and rebuilt into a Color on read.
        /// </summary>
        public static Color DiffuseColor
        {
            get { return new Color(diffuseColor.GetValueVector4()); }
            set { diffuseColor.SetValue(value.ToVector4()); ApplyChanges(); }
        }

        public static float ViewWidth()
        {
            return Device.Viewport.Width;
        }

        /// <summary>
        /// Does not commit; the Draw* helpers that take a texture call ApplyChanges right after
        /// this.
        /// </summary>
        public static void SetTexture(Texture2D texture)
        {           
            baseTexture.SetValue(texture);
        }

        public static void SetAlpha(float alpha)
        {
            masterAlpha.SetValue(alpha);
        }

        public static void SetLightRange(float min, float max)
        {
            lightMin.SetValue(min);
            lightMax.SetValue(max);
        }

        /// <summary>
        /// Inside an Effect Begin/End pass, parameter changes reach the device only after
        /// CommitChanges. The setters that skip this rely on a later call here or on the next
        /// Begin.
        /// </summary>
        public static void ApplyChanges()
        {
            Effect.CommitChanges();
        }

        /// <summary>
        /// The order matters. Device must be set before LoadResources builds vertex declarations
        /// with it, and ResetSettings writes render states on that same device.
        /// </summary>
        public static void Initialize(GraphicsDevice newDevice)
        {
            Device = newDevice;
            SpriteBatch = new SpriteBatch(newDevice);
            LoadResources();
            ResetSettings();
        }

        /// <summary>
        /// Standard source-alpha blending combined with an alpha test. A pixel passes only when its
        /// alpha is greater than the device's reference alpha, which this method does not set.
        /// LessEqual depth lets the same geometry be drawn again over itself, which DrawCharacter's
        /// third stencil pass depends on.
        /// </summary>
        public static void ResetSettings()
        {           
            Device.RenderState.DepthBufferEnable = true;
            Device.RenderState.SourceBlend = Blend.SourceAlpha;
            Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            Device.RenderState.AlphaFunction = CompareFunction.Greater;
            Device.RenderState.AlphaTestEnable = true;
            Device.RenderState.AlphaBlendEnable = true;
            // No culling, so quads and strips draw whatever their winding order.
            Device.RenderState.CullMode = CullMode.None;
            Device.RenderState.DepthBufferWriteEnable = true;
            Device.RenderState.DepthBufferEnable = true;
            Device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;

            // DrawCharacter's Replace and Equal stencil passes write and test against this
            // reference value of 1.
            Device.RenderState.ReferenceStencil = 1;
            Device.RenderState.StencilFail = StencilOperation.Keep;
            Device.RenderState.StencilDepthBufferFail = StencilOperation.Keep;

            Device.SamplerStates[0].MinFilter = TextureFilter.Linear;
            Device.SamplerStates[0].MagFilter = TextureFilter.Linear;
        }

        /// <summary>
        /// Any other VertexMode value leaves the current declaration unchanged. The mode must match
        /// the vertex type of the next draw: Basic for VertexPositionColor, LightShadow for Vertex.
        /// </summary>
        public static void SetMode(VertexMode mode)
        {
            if(VertexMode.LightShadow == mode)
                Device.VertexDeclaration = vertexDeclarationLightShadow;

            if (VertexMode.Basic == mode)
                Device.VertexDeclaration = vertexDeclarationBasic;

        }
        /// <summary>
        /// Needs Device set and VulpineContent.Content ready. Every parameter handle below comes
        /// from the loaded effect, so they must be cached before any of the default setters run.
        /// </summary>
        public static void LoadResources()
        {
            vertexDeclarationLightShadow = new VertexDeclaration(Device, Vertex.VertexElements);
            vertexDeclarationBasic = new VertexDeclaration(Device, VertexPositionColor.VertexElements);

            Effect = VulpineContent.Content.Load<Effect>(@"Content\VulpineEffect");
            Effect.CurrentTechnique = Effect.Techniques["VulpineEffect"];
            
            spriteEffect = VulpineContent.Content.Load<Effect>(@"Content\SpriteBatch");

            worldParameter = Effect.Parameters["world"];
            viewParameter = Effect.Parameters["view"];
            projectionParameter = Effect.Parameters["projection"];
            masterAlpha = Effect.Parameters["alpha"];
            diffuseColor = Effect.Parameters["diffuseColor"];
            vertexColorEnabled = Effect.Parameters["vertexColorEnabled"];
            lightMin = Effect.Parameters["lightMin"];
            lightMax = Effect.Parameters["lightMax"];
            baseTexture = Effect.Parameters["BaseTexture"];
            lightingEnabled = Effect.Parameters["lightingEnabled"];
            lightDirectionParameter = Effect.Parameters["lightDirection"];
            shaderIndexParameter = Effect.Parameters["ShaderIndex"];

            // Pushes the current world matrix, Identity on first load, into the freshly loaded
            // effect.
            SetMatrix(WorldMatrix);
            SetAlpha(1);
            LightingEnabled = true;
            
            // Each of these two setters calls UpdateShader; after both have run, ShaderIndex ends
            // at 2.
            TextureEnabled = true;
            AdvancedColorEnabled = true;
            VertexColorEnabled = true;

            // The direction is Vector3.Forward passed through Data.Normalize.
            LightDirection = Data.Normalize(Vector3.Forward);
            SetLightRange(0.1f, 1);
        }

        /// <summary>
        /// Maps the two flags to one index. Texture off gives 0 whatever the advanced flag is,
        /// texture on gives 1, and texture plus advanced color gives 2. It does not commit, so
        /// changes inside a pass need ApplyChanges.
        /// </summary>
        static void UpdateShader()
        {
            if (isTextureEnabled)
            {
                if (isAdvancedColorEnabled)
                    shaderIndexParameter.SetValue(2);
                else
                    shaderIndexParameter.SetValue(1);
            }
            else
            {
                shaderIndexParameter.SetValue(0);
            }
        }

        /// <summary>
        /// Only pass 0 of the current technique is used. Each call must be matched by
        /// EndVulpineEffect, which ends the pass before the effect.
        /// </summary>
        public static void BeginVulpineEffect()
        {
            Effect.Begin();
            Effect.CurrentTechnique.Passes[0].Begin();
        }

        public static void EndVulpineEffect()
        {
            Effect.CurrentTechnique.Passes[0].End();
            Effect.End();
        }

        /// <summary>
        /// SaveState makes SpriteBatch restore device states on End. CullMode is set after
        /// batch.Begin so the states Begin applies do not override it. With Deferred sorting,
        /// sprites are drawn inside batch.End, while spriteEffect's pass is still active.
        /// </summary>
        public static void BeginSpriteBatch(SpriteBatch batch, Vector2 viewportSize)
        {     
            spriteEffect.Parameters["ViewportSize"].SetValue(viewportSize);
            batch.Begin(SpriteBlendMode.Alpha, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            Device.RenderState.CullMode = CullMode.None;
            spriteEffect.Begin();
            spriteEffect.CurrentTechnique.Passes[0].Begin();
        }

        /// <summary>
        /// The batch must end before the pass ends, because deferred sprites are submitted to the
        /// device during batch.End.
        /// </summary>
        public static void EndSpriteBatch(SpriteBatch batch)
        {
            batch.End();
            spriteEffect.CurrentTechnique.Passes[0].End();
            spriteEffect.End();
        }


        /// <summary>
        /// Shared scratch buffer. SetQuad and DrawShadow overwrite its first four entries on each
        /// call, and AddGradientColor recolors entries 2 to 31, so its contents are only valid
        /// until the next such call.
        /// </summary>
        public static Vertex[] VertexCache = new Vertex[32];
      
        /// <summary>
        /// Each group of three points from ToTriangleList forms one triangle; for example, 36
        /// points give 12 triangles, all in one color.
        /// </summary>
        public static void BasicDrawCube(Cube cube, Color color)
        {
            Vector3[] poly = cube.ToTriangleList();
            VertexPositionColor[] array = new VertexPositionColor[poly.Length];

            for (int i = 0; i < poly.Length; i++)
                array[i] = new VertexPositionColor(poly[i], color);

            Device.DrawUserPrimitives(PrimitiveType.TriangleList, array, 0, poly.Length / 3);
        }

        public static void BasicDrawQuad(Cube cube, Color color, Color color2)
        {
            BasicDrawQuad(cube.X, cube.Y, cube.Width, cube.Height, color, color2);
        }

        /// <summary>
        /// The strip order is top-left, top-right, bottom-left, bottom-right, which yields two
        /// triangles. colort shades the top edge at y+h, colorb the bottom edge at y, and the
        /// device blends between them.
        /// </summary>
        public static void BasicDrawQuad(float x, float y, float w, float h, Color colort, Color colorb)
        {
            VertexPositionColor[] quad = new VertexPositionColor[4];

            quad[0] = new VertexPositionColor(new Vector3(x, y + h, 0), colort);
            quad[1] = new VertexPositionColor(new Vector3(x + w, y + h, 0), colort);
            quad[2] = new VertexPositionColor(new Vector3(x, y, 0), colorb);
            quad[3] = new VertexPositionColor(new Vector3(x + w, y, 0), colorb);

            Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, quad, 0, 2);
        }


        public static void BasicDrawQuad(float x, float y, float w, float h, Color color)
        {
            VertexPositionColor[] quad = new VertexPositionColor[4];

            quad[0] = new VertexPositionColor(new Vector3(x, y + h, 0), color);
            quad[1] = new VertexPositionColor(new Vector3(x + w, y + h, 0), color);
            quad[2] = new VertexPositionColor(new Vector3(x, y, 0), color);
            quad[3] = new VertexPositionColor(new Vector3(x + w, y, 0), color);

            Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, quad, 0, 2);
        }

        public static void BasicDrawLineQuad(Cube cube, Color color)
        {
            BasicDrawLineQuad(cube.X, cube.Y, cube.Width, cube.Height, color);
        }

        public static void BasicDrawLineQuad(float x, float y, float w, float h, Color color)
        {
            BasicDrawLineQuad(x, y, 0, w, h, 0, color);
        }

        public static void BasicDrawLineQuad(float x, float y, float z, float w, float h, Color color)
        {
            BasicDrawLineQuad(x, y, z, w, h, 0, color);
        }

        public static void BasicDrawLineQuadF(float x, float y, float z, float w, float l, Color color)
        {
            BasicDrawLineQuad(x, y, z, w, 0, l, color);
        }

        /// <summary>
        /// Five points in a line strip give four segments, and the last point repeats the first to
        /// close the outline. h raises the far edge on Y and l pushes it along Z, so the rectangle
        /// can be upright (l = 0) or flat (h = 0).
        /// </summary>
        public static void BasicDrawLineQuad(float x, float y, float z, float w, float h, float l, Color color)
        {
            VertexPositionColor[] quad = new VertexPositionColor[5];

            quad[0] = new VertexPositionColor(new Vector3(x, y, z), color);
            quad[1] = new VertexPositionColor(new Vector3(x, y + h, z + l), color);
            quad[2] = new VertexPositionColor(new Vector3(x + w, y + h, z + l), color);
            quad[3] = new VertexPositionColor(new Vector3(x + w, y, z), color);
            quad[4] = new VertexPositionColor(new Vector3(x, y, z), color);

            Device.DrawUserPrimitives(PrimitiveType.LineStrip, quad, 0, 4);
        }

        /// <summary>
        /// The bottom and top outlines are flat rectangles (h = 0) running Length along Z from Far.
        /// The front and back are upright rectangles at Near and Far.
        /// </summary>
        public static void BasicDrawLineCube(Cube cube, Color color)
        {
            BasicDrawLineQuadF(cube.Left, cube.Bottom, cube.Far, cube.Width, cube.Length, color); //Bottom
            BasicDrawLineQuadF(cube.Left, cube.Top, cube.Far, cube.Width, cube.Length, color); //Top
            BasicDrawLineQuad(cube.Left, cube.Bottom, cube.Near, cube.Width, cube.Height, color); //Front
            BasicDrawLineQuad(cube.Left, cube.Bottom, cube.Far, cube.Width, cube.Height, color); //Back
        }

        /// <summary>
        /// The point size stays set on the device after this returns.
        /// </summary>
        public static void BasicDrawPoint(Vector3 point, float size, Color color)
        {
            Device.RenderState.PointSize = size;
            Device.DrawUserPrimitives(PrimitiveType.PointList, new VertexPositionColor[] { new VertexPositionColor(point, color) }, 0, 1);
        }

        /// <summary>
        /// Point fill mode draws only the four corners of the quad, each size pixels across. Fill
        /// mode is then set back to Solid regardless of its earlier value, and PointSize stays
        /// changed.
        /// </summary>
        public static void BasicDrawPointQuad(float x, float y, float w, float h, Color color, float size)
        {
            Device.RenderState.FillMode = FillMode.Point;
            Device.RenderState.PointSize = size;
            BasicDrawQuad(x, y, w, h, color);
            Device.RenderState.FillMode = FillMode.Solid;
        }

        /// <summary>
        /// A strip of n points holds n - 2 triangles, so fewer than three points gives a count of
        /// zero or less and BasicDraw draws nothing.
        /// </summary>
        public static void BasicDrawTriangleStrip(Vector3[] poly, Color color)
        {
            BasicDraw(poly, PrimitiveType.TriangleStrip, poly.Length - 2, color);
        }

        /// <summary>
        /// A zero count returns without calling the device.
        /// </summary>
        public static void BasicDraw(VertexPositionColor[] vertexData, PrimitiveType type, int count)
        {
            if (count == 0)
                return;

            Device.DrawUserPrimitives(type, vertexData, 0, count);
        }

        /// <summary>
        /// Every point is converted to a colored vertex even when count covers only some of them; a
        /// count of zero or less draws nothing.
        /// </summary>
        public static void BasicDraw(Vector3[] poly, PrimitiveType type, int count, Color color)
        {
            if (count <= 0)
                return;

            VertexPositionColor[] array = new VertexPositionColor[poly.Length];

            for (int i = 0; i < array.Length; i++)
                array[i] = new VertexPositionColor(poly[i], color);

            Device.DrawUserPrimitives(type, array, 0, count);
        }

        public static void BasicDrawLine(Line line, Color color)
        {
            BasicDrawLine(line.P1, line.P2, color);
        }

        /// <summary>
        /// 2D overload; both ends are placed at z = 0.
        /// </summary>
        public static void BasicDrawLine(float x1, float y1, float x2, float y2, Color color)
        {
            BasicDrawLine(x1, y1, 0, x2, y2, 0, color);
        }

        public static void BasicDrawLine(Vector3 a, Vector3 b, Color color)
        {
            BasicDrawLine(a.X, a.Y, a.Z, b.X, b.Y, b.Z, color);
        }

        public static void BasicDrawLine(float x1, float y1, float z1, float x2, float y2, float z2, Color color)
        {
            VertexPositionColor[] quad = new VertexPositionColor[2];

            quad[0] = new VertexPositionColor(new Vector3(x1, y1, z1), color);
            quad[1] = new VertexPositionColor(new Vector3(x2, y2, z2), color);

            Device.DrawUserPrimitives(PrimitiveType.LineList, quad, 0, 1);
        }

        /// <summary>
        /// divisions + 1 points are generated, so the last, at angle 2π, lands back on the first
        /// and closes the loop. Angle 0 maps to center + up * radius, and the loop runs toward
        /// right. For example, divisions = 4 gives up, right, down, left, up.
        /// </summary>
        public static void BasicDrawLineCircle(Vector3 center, float radius, Vector3 right, Vector3 up, int divisions, Color color)
        {
            VertexPositionColor[] array = new VertexPositionColor[divisions + 1];

            float segmentAngle = (float)(Math.PI * 2 / divisions);
            for (int i = 0; i < array.Length; i++)
            {
                float angle = segmentAngle * i;
                float x = (float)Math.Sin(angle);
                float y = (float)Math.Cos(angle);
                Vector3 position = center + (x * right + y * up) * radius;
                array[i].Position = position;
                array[i].Color = color;
            }

            Device.DrawUserPrimitives(PrimitiveType.LineStrip, array, 0, divisions);
        }

        /// <summary>
        /// Same loop with a fixed 64 segments, drawn in the XY plane through center's Z.
        /// </summary>
        public static void BasicDrawLineCircleV(Vector3 center, float radius, Color color)
        {
            int divisions = 64;
            VertexPositionColor[] array = new VertexPositionColor[divisions + 1];

            float segmentAngle = (float)(Math.PI * 2 / divisions);
            for (int i = 0; i < array.Length; i++)
            {
                float angle = segmentAngle * i;
                Vector3 position = center + (radius * new Vector3((float)Math.Sin(angle), (float)Math.Cos(angle), 0));
                array[i] = new VertexPositionColor(position, color);
            }

            Device.DrawUserPrimitives(PrimitiveType.LineStrip, array, 0, divisions);
        }

        /// <summary>
        /// Draws a sphere as an indexed triangle list.
        /// </summary>
        public static void BasicDrawSphere(Vector3 pos, float radius, int slices, int stacks, Color color)
        {          
            // Each stack row has slices + 1 vertices because the seam column is duplicated, and
            // the poles are rings of repeated points. For example, slices = 4 and stacks = 2 give
            // 5 * 3 = 15 vertices.
            VertexPositionColor[] vertices = new VertexPositionColor[(slices + 1) * (stacks + 1)];

            float pi = (float)Math.PI;

            float stackAngle = pi / stacks;  // starting from pi/2 to -pi/2
            float sliceAngle = 2 * pi / slices;        // starting from 0 to 2pi

            int index = 0;
            int size;
            int stackStep, sliceStep;
            float angle, xy, x, y, z, h;
            for (stackStep = 0; stackStep <= stacks; stackStep++)
            {
                // from pi/2 to -pi/2
                h = pi / 2 - stackStep * stackAngle;   
                // Y is the height, radius * sin(h). z here is the ring radius, which is negative
                // except at the poles, where it is 0. So with stacks = 2, row 0 is the top pole at
                // Y = radius and row 1 is the equator.
                xy = radius * (float)Math.Sin(h);
                z = -radius * (float)Math.Cos(h);

                for (sliceStep = 0; sliceStep <= slices; sliceStep++)
                {
                    // from 0 to 2pi
                    angle = sliceStep * sliceAngle;  

                    x = z * (float)Math.Sin(angle);
                    y = z * (float)Math.Cos(angle);
                    // The ring lies in the XZ plane, so Y stays the vertical axis after offsetting
                    // by pos.
                    vertices[index++] = new VertexPositionColor(new Vector3(x, xy, y) + pos, color);
                }
            }

            // generate CCW index list of sphere triangles
            int[] indices = new int[slices * stacks * 6];

            index = 0;
            // Row stride in the vertex array. Each grid cell adds two triangles; with size = 5,
            // cell (0,0) gives indices 0,5,1 and 1,5,6.
            size = slices + 1;
            for (stackStep = 0; stackStep < stacks; stackStep++)
            {
                for (sliceStep = 0; sliceStep < slices; sliceStep++)
                {
                    indices[index++] = stackStep * size + sliceStep;           // (i, j)
                    indices[index++] = (stackStep + 1) * size + (sliceStep);     // (i+1, j)
                    indices[index++] = stackStep * size + (sliceStep + 1);     // (i, j+1)

                    indices[index++] = stackStep * size + (sliceStep + 1);     // (i, j+1)
                    indices[index++] = (stackStep + 1) * size + (sliceStep);     // (i+1, j)
                    indices[index++] = (stackStep + 1) * size + (sliceStep + 1);   // (i+1, j+1)
                }
            }

            Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length / 3);
        }
  
        /// <summary>
        /// Starting at index 2 and stepping by pairs, it sets entries 2 and 3, which are the
        /// right-edge vertices of a SetQuad quad, and all higher pairs. A quad drawn from
        /// VertexCache therefore blends from colorA on its left edge to colorB on its right.
        /// </summary>
        static void AddGradientColor(Vertex[] quad, ColorSet colorB)
        {
            for (int i = 2; i + 1 < quad.Length; i+=2)
            {
                quad[i].Color = colorB;
                quad[i + 1].Color = colorB;
            }
        }

        public static void DrawQuad(Vector2 pos, float w, float h, Texture2D tex, ColorSet colorSet)
        {
            DrawQuad(pos.X, pos.Y, 0, w, h, tex, colorSet);
        }

        public static void DrawQuad(Vector3 pos, float w, float h, Texture2D tex, ColorSet light)
        {
            DrawQuad(pos.X, pos.Y, pos.Z, w, h, tex, light);
        }

        /// <summary>
        /// Builds a ColorSet from Color.Black and the given color.
        /// </summary>
        public static void DrawQuad(float x, float y, float w, float h, Texture2D tex, Color Light)
        {
            DrawQuad(x, y, 0, w, h, tex, new ColorSet(Color.Black, Light));
        }

        /// <summary>
        /// Binds and commits the texture, then draws through the shared VertexCache quad.
        /// </summary>
        public static void DrawQuad(float x, float y, float z, float w, float h, Texture2D tex, ColorSet color)
        {           
            SetTexture(tex);
            ApplyChanges();
            DrawQuad(x, y, z, w, h, color);
        }

        /// <summary>
        /// Fills VertexCache[0..3] as bottom-left, top-left, bottom-right, top-right, facing -Z.
        /// Texture V is 1 at y and 0 at y + h, so the image's top row sits at the quad's top edge.
        /// </summary>
        static void SetQuad(float x, float y, float z, float w, float h, ColorSet color)
        {
            VertexCache[0] = new Vertex(new Vector3(x, y, z), new Vector3(0, 0, -1), new Vector2(0, 1), color);
            VertexCache[1] = new Vertex(new Vector3(x, y + h, z), new Vector3(0, 0, -1), new Vector2(0, 0), color);
            VertexCache[2] = new Vertex(new Vector3(x + w, y, z), new Vector3(0, 0, -1), new Vector2(1, 1), color);
            VertexCache[3] = new Vertex(new Vector3(x + w, y + h, z), new Vector3(0, 0, -1), new Vector2(1, 0), color);
        }

        /// <summary>
        /// Draws with whatever texture is currently bound; it does not call SetTexture.
        /// </summary>
        public static void DrawQuad(float x, float y, float z, float w, float h, ColorSet color)
        {
            SetQuad(x, y, z, w, h, color);
            Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, VertexCache, 0, 2);
        }

        /// <summary>
        /// Writes the set's Light and Shadow into each vertex of a new array of the same length
        /// before drawing.
        /// </summary>
        public static void DrawQuickPoly(Texture2D tex, Vertex[] verts, ColorSet color)
        {
            Vertex[] vert = new Vertex[verts.Length];
            verts.CopyTo(vert, 0);
            for (int i = 0; i < verts.Length; i++)
            {
                vert[i].Light = color.Light;
                vert[i].Shadow = color.Shadow;
            }

            DrawQuickPoly(tex, vert);
        }

        /// <summary>
        /// Draws verts as one strip of verts.Length - 2 triangles; for example, 6 vertices give 4
        /// triangles.
        /// </summary>
        public static void DrawQuickPoly(Texture2D tex, Vertex[] verts)
        {
            SetTexture(tex);
            ApplyChanges();
            Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, verts, 0, verts.Length - 2);
        }

        /// <summary>
        /// Like DrawQuickPoly, but it also offsets each vertex by (x, y) on the new array before
        /// drawing.
        /// </summary>
        public static void DrawPoly(float x, float y, Texture2D tex, Vertex[] verts, ColorSet color)
        {
            Vertex[] vert = new Vertex[verts.Length];
            verts.CopyTo(vert, 0);
            for (int i = 0; i < verts.Length; i++)
            {
                vert[i].X += x;
                vert[i].Y += y;
                vert[i].Light = color.Light;
                vert[i].Shadow = color.Shadow;
            }

            SetTexture(tex);
            ApplyChanges();
            Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vert, 0, verts.Length - 2);
        }

        public static void Draw(Vertex[] poly, TextureImage texture, PrimitiveType type, int count)
        {
            SetTexture(texture.Texture);
            ApplyChanges();
            Draw(poly, type, count);
        }

        /// <summary>
        /// A zero count returns without calling the device.
        /// </summary>
        public static void Draw(Vertex[] poly, PrimitiveType type, int count)
        {
            if (count == 0)
                return;

            Device.DrawUserPrimitives(type, poly, 0, count);
        }

        /// <summary>
        /// Builds the quad with colorA everywhere and then overwrites its right-edge vertices with
        /// colorB, giving a horizontal gradient.
        /// </summary>
        public static void DrawQuadGradient(Vector3 pos, Vector2 size, Texture2D texture, 
            ColorSet colorA, ColorSet colorB)
        {
            SetQuad(pos.X, pos.Y, pos.Z, size.X, size.Y, colorA);
            AddGradientColor(VertexCache, colorB);
            SetTexture(texture);
            ApplyChanges();
            Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, VertexCache, 0, 2);
        }

        /// <summary>
        /// Takes no texture and does not check IsVisible; it draws with the currently bound texture
        /// and item.Color.
        /// </summary>
        public static void DrawInterface(InterfaceItem item)
        {
            DrawQuad(item.Position.X, item.Position.Y, 0, item.Width, item.Height, item.Color);
        }

        /// <summary>
        /// Indices is turned into an array on every call; the triangle count is Indices.Count / 3.
        /// </summary>
        public static void DrawPolygon(LevelPolygon poly)
        {
            Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, poly.Vertices, 0,
              poly.Vertices.Length, poly.Indices.ToArray(), 0, poly.Indices.Count / 3);
        }

        public static void DrawInterface(InterfaceItem item, TextureImage img)
        {
            if (!item.IsVisible) return;

            DrawQuad(item.Position, item.Width, item.Height, img.Texture, item.Color);
        }

        public static void DrawInterface(InterfaceItem item, ColorSet color, TextureImage img)
        {
            DrawInterface(item, item.Size, color, img);
        }

        public static void DrawInterface(InterfaceItem item, Vector2 size, ColorSet color, TextureImage img)
        {
            if (!item.IsVisible) return;

            DrawQuad(item.Position, size.X, size.Y, img.Texture, color);
        }

        /// <summary>
        /// Has no item, so nothing is skipped for visibility.
        /// </summary>
        public static void DrawInterface(Vector2 pos, Vector2 size, ColorSet color, TextureImage img)
        {
            DrawQuad(pos, size.X, size.Y, img.Texture, color);
        }

        public static void DrawInterface(InterfaceItem item, Vector2 pos, TextureImage img)
        {
            if (!item.IsVisible) return;

            DrawQuad(pos, item.Width, item.Height, img.Texture, item.Color);
        }

        /// <summary>
        /// Color1 shades the bar's left edge and Color2 its right edge, through DrawQuadGradient.
        /// </summary>
        public static void DrawInterface(InterfaceBar item, TextureImage img)
        {
            if (!item.IsVisible) return;

            DrawQuadGradient(new Vector3(item.Position,0),
                new Vector2(item.Width, item.Height), img.Texture, 
                item.Color1, item.Color2);
        }

        /// <summary>
        /// Hidden characters and characters with no limb indices are skipped. World matrix is
        /// replaced by the character's drawn matrix and is not restored afterwards.
        /// </summary>
        public static void DrawCharacter(Character.Character ent)
        {
            if (ent.IsHidden) return;
            if (ent.limbIndices == null) return;

            int rootTriCount = ent.RootIndexCount / 3;
            int stencilTriCount = ent.StencilIndexCount / 3;
            SetMatrix(ent.GetMatrixDrawn());
            ApplyChanges();

            // Three stencil passes make the stencilIndices mesh appear only where the
            // rootStencilIndices mesh is drawn. Pass one clears the stencil to 0 under the stencil
            // mesh with color and depth off. Pass two draws the root mesh normally and writes the
            // reference value 1 where it passes. Pass three redraws the stencil mesh only where
            // the stencil equals 1.
            if (rootTriCount > 0)
            {
                Device.RenderState.StencilEnable = true;
                Device.RenderState.StencilFunction = CompareFunction.Always;
                Device.RenderState.ColorWriteChannels = ColorWriteChannels.None;
                Device.RenderState.StencilPass = StencilOperation.Zero;
                Device.RenderState.DepthBufferWriteEnable = false;
                Device.RenderState.DepthBufferEnable = false;
                Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ent.LocalVertList, 0,
                    ent.LocalVertList.Length, ent.stencilIndices, 0, stencilTriCount);
                Device.RenderState.DepthBufferWriteEnable = true;
                Device.RenderState.DepthBufferEnable = true;
                Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
                Device.RenderState.StencilPass = StencilOperation.Replace;
                Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ent.LocalVertList, 0,
                    ent.LocalVertList.Length, ent.rootStencilIndices, 0, rootTriCount);
                Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
                // Equal compares against ReferenceStencil, which ResetSettings sets to 1; changing
                // that value elsewhere changes which pixels this pass keeps.
                Device.RenderState.StencilFunction = CompareFunction.Equal;
                Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ent.LocalVertList, 0,
                    ent.LocalVertList.Length, ent.stencilIndices, 0, stencilTriCount);
                Device.RenderState.StencilEnable = false;
                Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
            }

            // Limbs are drawn last with the stencil test off, so they appear whether or not the
            // root mesh was drawn.
            Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ent.LocalVertList, 0,
               ent.LocalVertList.Length, ent.limbIndices, 0, ent.LimbIndexCount / 3);
        }

        /// <summary>
        /// Scene.GetShadow fills in a plane for the entity. Planes whose normal has a Y of 0.1 or
        /// less, meaning vertical or facing downward, draw no shadow.
        /// </summary>
        public static void DrawShadow(Scene scene, Entity.Entity ent, Vector3 pos, float radius)
        {
            Plane plane = new Plane();
            scene.GetShadow(ent, ref plane);

            if (plane.Normal.Y > 0.1f)
            {
                // CreateShadow flattens geometry onto the plane along the Up direction.
                Matrix matrix = Matrix.CreateShadow(Vector3.Up, plane);

                // A flat square on the XZ plane, centered at the origin and 2 * radius wide,
                // overwriting VertexCache[0..3].
                VertexCache[0] = new Vertex(new Vector3(-radius, 0, 0 + radius), new Vector2(0, 1));
                VertexCache[1] = new Vertex(new Vector3(-radius, 0, 0 - radius), new Vector2(0, 0));
                VertexCache[2] = new Vertex(new Vector3(radius, 0, 0 + radius), new Vector2(1, 1));
                VertexCache[3] = new Vertex(new Vector3(radius, 0, 0 - radius), new Vector2(1, 0)); 

                // Black with alpha 180, so the blending from ResetSettings darkens what is under
                // the shadow without fully covering it.
                for (int i = 0; i < 4; i++)
                    VertexCache[i].Light = new Color(0, 0, 0, 180);

                Device.RenderState.CullMode = CullMode.None;

                // Translation comes first, then the flattening, so the square is moved to pos
                // before being projected onto the plane. The world matrix is left at this
                // transform afterwards.
                SetMatrix(Matrix.CreateTranslation(pos) * matrix);
                ApplyChanges();
                Draw(VertexCache, PrimitiveType.TriangleStrip, 2);
            }
        }
    }
}
