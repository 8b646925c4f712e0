/*
 * A List<T> subtype that adds no members beyond its constructor.
 */
using System.Collections.Generic;

namespace Vulpine
{
    public class SharedResourceList<T> : List<T>
    {
        public SharedResourceList() : base()
        {
        }
    }
}
