namespace Torrora.Platform.Models.DataModels
{
    internal class Tag
    {
        public string Name { get; set; }
    }
}
