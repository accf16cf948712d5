using Torrora.Platform.Models;

using System.Collections.Generic;

namespace Torrora.Platform.Models.DataModels
{
    internal class RoleType
    {
        public List<DefinitionLabel> DefinitionLabels { get; set; } = new List<DefinitionLabel>();
        public List<LinkbaseTreeItem> Items { get; set; } = new List<LinkbaseTreeItem>();
    }
}
