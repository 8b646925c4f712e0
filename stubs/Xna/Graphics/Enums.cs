// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>How vertices form primitives.</summary>
    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        TriangleFan = 6,
    }

    /// <summary>Blending of a sprite batch.</summary>
    public enum SpriteBlendMode
    {
        None = 0,
        AlphaBlend = 1,
        Additive = 2,
        /// <summary>The name Render.BeginSpriteBatch uses for AlphaBlend.</summary>
        Alpha = AlphaBlend,
    }

    /// <summary>Sorting of a sprite batch.</summary>
    public enum SpriteSortMode
    {
        Deferred = 0,
        Immediate = 1,
        Texture = 2,
        BackToFront = 3,
        FrontToBack = 4,
    }

    /// <summary>Whether a sprite batch restores device state at End.</summary>
    public enum SaveStateMode
    {
        None = 0,
        SaveState = 1,
    }

    /// <summary>Sprite mirroring.</summary>
    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 2,
    }

    /// <summary>Texture sampling filter.</summary>
    public enum TextureFilter
    {
        None = 0,
        Point = 1,
        Linear = 2,
        Anisotropic = 3,
    }

    /// <summary>Texture coordinate addressing.</summary>
    public enum TextureAddressMode
    {
        Wrap = 1,
        Mirror = 2,
        Clamp = 3,
        Border = 4,
        MirrorOnce = 5,
    }

    /// <summary>Triangle fill.</summary>
    public enum FillMode
    {
        Point = 1,
        WireFrame = 2,
        Solid = 3,
    }

    /// <summary>Face culling.</summary>
    public enum CullMode
    {
        None = 1,
        CullClockwiseFace = 2,
        CullCounterClockwiseFace = 3,
    }

    /// <summary>Blend factor.</summary>
    public enum Blend
    {
        Zero = 1,
        One = 2,
        SourceColor = 3,
        InverseSourceColor = 4,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
        DestinationAlpha = 7,
        InverseDestinationAlpha = 8,
        DestinationColor = 9,
        InverseDestinationColor = 10,
    }

    /// <summary>Depth, alpha and stencil comparison.</summary>
    public enum CompareFunction
    {
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8,
    }

    /// <summary>Stencil buffer operation.</summary>
    public enum StencilOperation
    {
        Keep = 1,
        Zero = 2,
        Replace = 3,
        IncrementSaturation = 4,
        DecrementSaturation = 5,
        Invert = 6,
        Increment = 7,
        Decrement = 8,
    }

    /// <summary>Colour channels written.</summary>
    [Flags]
    public enum ColorWriteChannels
    {
        None = 0,
        Red = 1,
        Green = 2,
        Blue = 4,
        Alpha = 8,
        All = 15,
    }

    /// <summary>Buffers cleared by GraphicsDevice.Clear.</summary>
    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
        Stencil = 4,
    }

    /// <summary>Pixel format.</summary>
    public enum SurfaceFormat
    {
        Unknown = -1,
        Color = 1,
    }

    /// <summary>Depth/stencil format.</summary>
    public enum DepthFormat
    {
        Unknown = -1,
        Depth24Stencil8 = 48,
        Depth24 = 51,
        Depth16 = 54,
    }

    /// <summary>Data type of a vertex element.</summary>
    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Vector4 = 3,
        Color = 4,
    }

    /// <summary>Tessellation method of a vertex element.</summary>
    public enum VertexElementMethod
    {
        Default = 0,
    }

    /// <summary>Meaning of a vertex element.</summary>
    public enum VertexElementUsage
    {
        Position = 0,
        BlendWeight = 1,
        BlendIndices = 2,
        Normal = 3,
        PointSize = 4,
        TextureCoordinate = 5,
        Tangent = 6,
        Binormal = 7,
        TessellateFactor = 8,
        Color = 10,
        Fog = 11,
        Depth = 12,
        Sample = 13,
    }
}
