namespace Torrora.Platform.Models.DataModels
{
    internal class LoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string AppId { get; set; }
    }
}
