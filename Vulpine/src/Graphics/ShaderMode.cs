namespace Vulpine.Graphics
{
    //Vertex shader modes.
    public enum ShaderMode
    {
        /// <summary>
        /// Points is the default (0) mode.
        /// </summary>
        Points,
        Lines,
        Solid,
        Wireframe
    }
}
