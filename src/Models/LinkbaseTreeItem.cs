using System.Collections.Generic;
using Torrora.Platform.Models.DataModels;

namespace Torrora.Platform.Models
{
    internal class LinkbaseTreeItem
    {
        public string Title { get; set; }
        public bool CanBeAdded { get; set; }
        public ElementDetail ElementDetail { get; set; }
        public List<LinkbaseTreeItem> Children { get; set; } = new List<LinkbaseTreeItem>();
    }
}
