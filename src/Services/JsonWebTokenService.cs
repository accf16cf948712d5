using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torrora.Platform.Services
{
    internal static class JsonWebTokenService
    {
        /// <summary>
        /// Returns the payload, the second dot-separated part, as JSON text; the signature is not
        /// checked. A token with no dot throws IndexOutOfRangeException.
        /// </summary>
        public static string Decode(string token)
        {
            var tokenParts = token.Split('.');
            return DecodeBase64(tokenParts[1]);
        }

        public static string GetKeyValueFromPayload(string payload, string keyName)
        {
            var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(payload);

            // Returns an empty string when the key is absent; nested objects come back as their
            // JSON text.
            return !values.TryGetValue(keyName, out object value) ? string.Empty : value.ToString();
        }

        private static string DecodeBase64(string base64String)
        {
            // JWT parts are base64url: '-' and '_' stand for '+' and '/', and the '=' padding is
            // left out. Pads the length up to a multiple of four with '='; for example a length
            // of 10 becomes 12.
            base64String = base64String.Replace('-', '+').Replace('_', '/');
            base64String = base64String.PadRight(base64String.Length + (4 - base64String.Length % 4) % 4, '=');

            var blob = Convert.FromBase64String(base64String);

            return Encoding.UTF8.GetString(blob);
        }
    }
}
