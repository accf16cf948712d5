using System;
using System.Collections.Generic;
using Torrora.Platform.Models.DataModels;

namespace Torrora.Platform.Models
{
    /// <summary>
    /// An extension element the user defines; DataStoreService keeps them in extensions.paf.
    /// </summary>
    internal class Extension
    {
        public Guid Id { get; set; }
        public string NameValue { get; set; }
        public string WiderElementValue { get; set; }
        public string ItemTypeSelectedItem { get; set; }
        public string PeriodTypeSelectedItem { get; set; }
        public string BalanceTypeSelectedItem { get; set; }
        public string SubstitutionGroupSelectedItem { get; set; }
        public string LabelTypeSelectedItem { get; set; }
        public bool IsTypedMemberChecked { get; set; }
        public bool IsDefaultMemberChecked { get; set; }
        public List<DefinitionLabel> LabelsList { get; set; } = new List<DefinitionLabel>();
        public List<Element> NarrowerElementsList { get; set; } = new List<Element>();
    }
}
