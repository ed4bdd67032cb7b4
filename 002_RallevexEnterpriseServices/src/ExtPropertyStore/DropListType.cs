using System;

namespace Rallevex.EnterpriseServices.ExtPropertyStore
{
    /// <summary>
    /// A drop list of extension properties, returned by IExtPropertyService.ResolveDropList. No
    /// code in the repo reads its members.
    /// </summary>
    [Serializable]
    public sealed class DropListType
    {
    }
}
