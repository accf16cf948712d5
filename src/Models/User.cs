namespace Torrora.Platform.Models
{
    /// <summary>
    /// The signed-in session. An empty user holds an empty refresh token rather than null, so its
    /// fields can be read before anyone has signed in.
    /// </summary>
    internal class User
    {
        public string AppId { get; set; }
        public string Token { get; set; }
        public System.DateTime ExpireAt { get; set; }
        public RefreshToken RefreshToken { get; set; } = new RefreshToken();
        public bool HasConverter { get; set; }
        public string EmailAddress { get; set; }
        public string UserId { get; set; }
        public string MicrosoftLoginState { get; set; }
        public string MicrosoftLoginCodeChallenge { get; set; }
    }
}
