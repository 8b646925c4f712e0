// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Storage): only the namespace, which the code imports; no storage type is used.
namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>Holds the namespace in the assembly so that its using directives resolve.</summary>
    internal static class StorageNamespace
    {
    }
}
