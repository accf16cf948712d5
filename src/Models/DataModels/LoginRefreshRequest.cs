namespace Torrora.Platform.Models.DataModels
{
    internal class LoginRefreshRequest
    {
        public string RefreshToken { get; set; }
    }
}
