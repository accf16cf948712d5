namespace Torrora.Platform.Models.DataModels
{
    internal class Taxonomy
    {
        public string Name { get; set; }
    }
}
