namespace Torrora.Platform.Models
{
    internal class Dimension
    {
        public string Name { get; set; }
        public string Member { get; set; }
    }
}
