namespace Torrora.Platform.Models
{
    internal class RefreshToken
    {
        public string Token { get; set; }
        public System.DateTime ExpireAt { get; set; }
    }
}
