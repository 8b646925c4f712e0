// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Content): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Marks a member for content reading (a non-public member is then read too).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ContentSerializerAttribute : Attribute
    {
        /// <summary>The member may be absent from the data.</summary>
        public bool Optional { get; set; }

        /// <summary>The member's object is shared: written once, referenced by id elsewhere.</summary>
        public bool SharedResource { get; set; }
    }

    /// <summary>
    /// Marks a member that content reading skips.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ContentSerializerIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// Thrown when an asset cannot be loaded.
    /// </summary>
    public class ContentLoadException : Exception
    {
        /// <summary>Makes the exception with a message.</summary>
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }
}
