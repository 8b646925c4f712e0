// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The graphics device: keeps the state set on it and draws nothing.
    /// </summary>
    public class GraphicsDevice : IDisposable
    {
        private readonly RenderState renderState = new RenderState();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();

        /// <summary>Makes a device with a back buffer as described.</summary>
        internal GraphicsDevice(PresentationParameters parameters)
        {
            Reset(parameters);
        }

        /// <summary>The back buffer settings.</summary>
        public PresentationParameters PresentationParameters { get; private set; }

        /// <summary>The area drawn to; follows the back buffer after each reset.</summary>
        public Viewport Viewport { get; set; }

        /// <summary>The render state.</summary>
        public RenderState RenderState
        {
            get { return renderState; }
        }

        /// <summary>The sampler states, by stage.</summary>
        public SamplerStateCollection SamplerStates
        {
            get { return samplerStates; }
        }

        /// <summary>The current vertex declaration.</summary>
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>Applies new back buffer settings; the viewport becomes the whole back buffer.</summary>
        internal void Reset(PresentationParameters parameters)
        {
            PresentationParameters = parameters;
            Viewport viewport = new Viewport();
            viewport.Width = parameters.BackBufferWidth;
            viewport.Height = parameters.BackBufferHeight;
            viewport.MaxDepth = 1;
            Viewport = viewport;
        }

        /// <summary>Clears the chosen buffers (nothing is drawn here).</summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        /// <summary>Draws vertices from an array (nothing is drawn here).</summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>Draws indexed vertices from arrays (nothing is drawn here).</summary>
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>Draws 16-bit indexed vertices from arrays (nothing is drawn here).</summary>
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>Releases the device.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Back buffer settings.</summary>
    public class PresentationParameters
    {
        /// <summary>Back buffer width in pixels.</summary>
        public int BackBufferWidth { get; set; }

        /// <summary>Back buffer height in pixels.</summary>
        public int BackBufferHeight { get; set; }

        /// <summary>Back buffer format.</summary>
        public SurfaceFormat BackBufferFormat { get; set; }

        /// <summary>Depth/stencil format.</summary>
        public DepthFormat AutoDepthStencilFormat { get; set; }

        /// <summary>Whether the device is full screen.</summary>
        public bool IsFullScreen { get; set; }
    }

    /// <summary>The display adapter.</summary>
    public class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

        /// <summary>The only adapter.</summary>
        public static GraphicsAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        /// <summary>True: the stand-in display is 16:9.</summary>
        public bool IsWideScreen
        {
            get { return true; }
        }
    }

    /// <summary>The area of the back buffer drawn to.</summary>
    public struct Viewport
    {
        /// <summary>Left edge in pixels.</summary>
        public int X;

        /// <summary>Top edge in pixels.</summary>
        public int Y;

        /// <summary>Width in pixels.</summary>
        public int Width;

        /// <summary>Height in pixels.</summary>
        public int Height;

        /// <summary>Nearest depth.</summary>
        public float MinDepth;

        /// <summary>Farthest depth.</summary>
        public float MaxDepth;

        /// <summary>Width / Height.</summary>
        public float AspectRatio
        {
            get { return Height == 0 ? 0 : (float)Width / Height; }
        }

        /// <summary>Projects a world point to screen pixels (x, y) and depth (z).</summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = world * view * projection;
            Vector3 v = Vector3.Transform(source, m);
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (w != 0)
                v = v / w;
            return new Vector3((v.X + 1) * 0.5f * Width + X, (1 - v.Y) * 0.5f * Height + Y, v.Z * (MaxDepth - MinDepth) + MinDepth);
        }
    }

    /// <summary>
    /// Fixed-function render state: keeps what is set.
    /// </summary>
    public class RenderState
    {
        /// <summary>Makes the default state.</summary>
        internal RenderState()
        {
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            DepthBufferFunction = CompareFunction.LessEqual;
            CullMode = CullMode.CullCounterClockwiseFace;
            FillMode = FillMode.Solid;
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            AlphaFunction = CompareFunction.Always;
            StencilFunction = CompareFunction.Always;
            StencilPass = StencilOperation.Keep;
            StencilFail = StencilOperation.Keep;
            StencilDepthBufferFail = StencilOperation.Keep;
            ColorWriteChannels = ColorWriteChannels.All;
            PointSize = 1;
        }

        /// <summary>Depth test on.</summary>
        public bool DepthBufferEnable { get; set; }

        /// <summary>Depth write on.</summary>
        public bool DepthBufferWriteEnable { get; set; }

        /// <summary>Depth comparison.</summary>
        public CompareFunction DepthBufferFunction { get; set; }

        /// <summary>Face culling.</summary>
        public CullMode CullMode { get; set; }

        /// <summary>Triangle fill.</summary>
        public FillMode FillMode { get; set; }

        /// <summary>Point sprite size.</summary>
        public float PointSize { get; set; }

        /// <summary>Alpha blending on.</summary>
        public bool AlphaBlendEnable { get; set; }

        /// <summary>Source blend factor.</summary>
        public Blend SourceBlend { get; set; }

        /// <summary>Destination blend factor.</summary>
        public Blend DestinationBlend { get; set; }

        /// <summary>Alpha test on.</summary>
        public bool AlphaTestEnable { get; set; }

        /// <summary>Alpha test comparison.</summary>
        public CompareFunction AlphaFunction { get; set; }

        /// <summary>Alpha test reference value.</summary>
        public int ReferenceAlpha { get; set; }

        /// <summary>Stencil test on.</summary>
        public bool StencilEnable { get; set; }

        /// <summary>Stencil comparison.</summary>
        public CompareFunction StencilFunction { get; set; }

        /// <summary>Stencil operation when both tests pass.</summary>
        public StencilOperation StencilPass { get; set; }

        /// <summary>Stencil operation when the stencil test fails.</summary>
        public StencilOperation StencilFail { get; set; }

        /// <summary>Stencil operation when the depth test fails.</summary>
        public StencilOperation StencilDepthBufferFail { get; set; }

        /// <summary>Stencil reference value.</summary>
        public int ReferenceStencil { get; set; }

        /// <summary>Colour channels written.</summary>
        public ColorWriteChannels ColorWriteChannels { get; set; }
    }

    /// <summary>Texture sampling settings of one stage.</summary>
    public class SamplerState
    {
        /// <summary>Minification filter.</summary>
        public TextureFilter MinFilter { get; set; }

        /// <summary>Magnification filter.</summary>
        public TextureFilter MagFilter { get; set; }

        /// <summary>Mipmap filter.</summary>
        public TextureFilter MipFilter { get; set; }

        /// <summary>U addressing.</summary>
        public TextureAddressMode AddressU { get; set; }

        /// <summary>V addressing.</summary>
        public TextureAddressMode AddressV { get; set; }
    }

    /// <summary>The sampler states by stage.</summary>
    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];

        /// <summary>The state of a stage.</summary>
        public SamplerState this[int index]
        {
            get
            {
                if (states[index] == null)
                    states[index] = new SamplerState { MinFilter = TextureFilter.Point, MagFilter = TextureFilter.Point, AddressU = TextureAddressMode.Wrap, AddressV = TextureAddressMode.Wrap };
                return states[index];
            }
        }
    }
}
