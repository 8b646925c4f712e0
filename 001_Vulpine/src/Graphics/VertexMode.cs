namespace Vulpine.Graphics
{
    public enum VertexMode
    {
        /// <summary>
        /// General is the default (0).
        /// </summary>
        General,
        Basic
    }
}
