namespace Torrora.Platform.Models.DataModels
{
    internal class DefinitionLabel
    {
        public string Language { get; set; }
        public string Label { get; set; }
    }
}
