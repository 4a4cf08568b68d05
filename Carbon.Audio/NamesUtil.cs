using System.Collections.Generic;
using System.Linq;

namespace Carbon.Audio
{
    public static class NamesUtil
    {
        /// <summary>
        /// The path of a project object from its root folder through its parents, e.g.
        /// "\Events\Music\Play_Theme"; the bottom of the stack is the outermost parent.
        /// </summary>
        public static string BuildFullyQualifiedName(Stack<WwiseProjectObject> parents, string root, string name)
        {
            return "\\" + string.Join("\\", new[] { root }.Concat(parents.Reverse().Select(parent => parent.Name)).Append(name));
        }
    }
}
