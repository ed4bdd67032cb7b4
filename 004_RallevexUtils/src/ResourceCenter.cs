/*
 * Holds one shared ResourceManager over this assembly's Rallevex.Utils.Strings resources.
 */
using System.Resources;

namespace Rallevex.Utils
{
    internal static class ResourceCenter
    {
        internal static readonly ResourceManager Rm = new ResourceManager("Rallevex.Utils.Strings", typeof(ResourceCenter).Assembly);
    }
}
