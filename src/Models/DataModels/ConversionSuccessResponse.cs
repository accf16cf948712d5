namespace Torrora.Platform.Models.DataModels
{
    internal class ConversionSuccessResponse
    {
        public string MessageBoxText { get; set; }
        public byte[] ZipFileToDownload { get; set; }
    }
}
