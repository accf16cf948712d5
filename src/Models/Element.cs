namespace Torrora.Platform.Models
{
    internal class Element
    {
        public string Name { get; set; }
    }
}
