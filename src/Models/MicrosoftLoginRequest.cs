namespace Torrora.Platform.Models
{
    internal class MicrosoftLoginRequest
    {
        public string AppId { get; set; }
        public string RedirectUri { get; set; }
        public string Code { get; set; }
        public string CodeVerifier { get; set; }
    }
}
