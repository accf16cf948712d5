using System.Collections.Generic;

namespace Torrora.Platform.Models.DataModels
{
    /// <summary>
    /// A new tree has no role types rather than null, so an empty tree can be asked Any().
    /// </summary>
    internal class LinkbaseTree
    {
        public IEnumerable<RoleType> RoleTypes { get; set; } = new List<RoleType>();
    }
}
