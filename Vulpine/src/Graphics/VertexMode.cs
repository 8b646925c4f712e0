namespace Vulpine.Graphics
{
    public enum VertexMode
    {
        /// <summary>
        /// General is the default (0).
        /// </summary>
        General,
        Basic,
        /// <summary>
        /// Names the callers use: Render.SetMode picks the lit Vertex declaration for General and
        /// VertexPositionColor for Basic.
        /// </summary>
        LightShadow = General,
        Polygons = General,
        Default = General,
        TF = General,
        Lines = Basic
    }
}
