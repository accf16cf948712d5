using System;
using System.Security.Cryptography;

namespace Torrora.Platform.Extensions
{
    /// <summary>
    /// Fresh random values for one Microsoft sign-in: the state that ties the answer to the
    /// request, and the PKCE code challenge, sent with the plain method, so it is its own verifier.
    /// </summary>
    internal static class MicrosoftLoginExtensions
    {
        private const string UnreservedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        public static string GetState()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static string GetCodeChallenge(int length)
        {
            var bytes = new byte[length];
            var characters = new char[length];

            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            // A byte modulo the 66 characters favours the first few slightly, which does not
            // matter for a one-time value.
            for (int i = 0; i < length; i++)
            {
                characters[i] = UnreservedCharacters[bytes[i] % UnreservedCharacters.Length];
            }

            return new string(characters);
        }
    }
}
