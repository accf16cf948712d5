namespace Torrora.Platform.Models.DataModels
{
    internal class ConversionErrorResponse
    {
        public string Text { get; set; }
    }
}
