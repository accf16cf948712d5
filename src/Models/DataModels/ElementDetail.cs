namespace Torrora.Platform.Models.DataModels
{
    internal class ElementDetail
    {
        public string Name { get; set; }
        public string Documentation { get; set; }
        public string Balance { get; set; }
        public string DataType { get; set; }
        public string PeriodType { get; set; }
        public string SubstitutionGroup { get; set; }
    }
}
