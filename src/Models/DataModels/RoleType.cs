using Torrora.Platform.Models;

using System.Collections.Generic;
using System.Linq;

namespace Torrora.Platform.Models.DataModels
{
    internal class RoleType
    {
        public List<DefinitionLabel> DefinitionLabels { get; set; } = new List<DefinitionLabel>();
        public List<LinkbaseTreeItem> Items { get; set; } = new List<LinkbaseTreeItem>();

        /// <summary>The English definition label, which the Map Elements tree shows.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string EnglishLabel => DefinitionLabels.FirstOrDefault(x => x.Language == "en")?.Label;
    }
}
