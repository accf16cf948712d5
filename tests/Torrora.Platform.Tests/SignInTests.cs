/*
 * Tests ApiService.AuthenticateSetAndValidateUser for password sign-in and Microsoft code sign-in.
 * It also covers refreshing an expired saved session at start, and JsonWebTokenService.Decode. A
 * successful sign-in sets the add-in's User from the returned token and writes it to the settings
 * file, while a failed one sets no token and writes no file. The Microsoft test acts as the
 * browser: it requests the authorize address, reads the code from the redirect and exchanges it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrora.Platform.Models;
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Services;
using Xunit;

namespace Torrora.Platform.Tests
{
    public class SignInTests
    {
        public SignInTests()
        {
            AddInHost.StartApi();
        }

        [Fact]
        public async Task PasswordSignInSetsUserFromTokenOnlyWithTheRightPassword()
        {
            var addIn = AddInHost.Start();

            Assert.False(await ApiService.AuthenticateSetAndValidateUser(new LoginRequest { Email = "ben@example.com", Password = "wrong", AppId = "PartnerApp" }));
            Assert.Null(addIn.User.Token);
            Assert.False(File.Exists(AddInHost.SettingsFile));

            Assert.True(await ApiService.AuthenticateSetAndValidateUser(new LoginRequest { Email = "ben@example.com", Password = "Reports-2026", AppId = "PartnerApp" }));
            Assert.Equal("ben@example.com", addIn.User.EmailAddress);
            // User fields such as HasConverter come from the token, and this user lacks converter
            // rights, unlike the Microsoft user below.
            Assert.False(addIn.User.HasConverter);
            Assert.Equal(addIn.User.Token, JsonConvert.DeserializeObject<User>(File.ReadAllText(AddInHost.SettingsFile)).Token);
        }

        [Fact]
        public async Task MicrosoftSignInExchangesTheCodeFromTheSignInPage()
        {
            var addIn = AddInHost.Start();
            const string state = "state-1", challenge = "challenge-of-forty-three-characters-._~0123";

            // The authorize address as LoginWithMicrosoftView puts it together from the settings.
            var url = string.Format(ApplicationSettingsService.MicrosoftLoginUrl, ApplicationSettingsService.Tenant)
                + string.Format(ApplicationSettingsService.MicrosoftLoginClientId, ApplicationSettingsService.ClientId)
                + ApplicationSettingsService.MicrosoftLoginResponseType + ApplicationSettingsService.MicrosoftLoginRedirectUri
                + ApplicationSettingsService.RedirectUri + ApplicationSettingsService.MicrosoftLoginResponseMode
                + ApplicationSettingsService.MicrosoftLoginScope + ApplicationSettingsService.MicrosoftLoginState + state
                + ApplicationSettingsService.MicrosoftLoginCodeChallenge + challenge;
            // Redirects are not followed, so the Location header carrying the code can be read.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var redirect = (await browser.GetAsync(url)).Headers.Location;

            // Compares scheme, host and path only, leaving out the query that carries code and
            // state.
            Assert.Equal(ApplicationSettingsService.RedirectUri, redirect.GetLeftPart(UriPartial.Path));
            // Splits a query such as code=abc&state=state-1 into a name-to-value map, without
            // URL-decoding the values.
            var query = redirect.Query.TrimStart('?').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            Assert.Equal(state, query["state"]);

            var request = new MicrosoftLoginRequest { AppId = "PartnerApp", RedirectUri = ApplicationSettingsService.RedirectUri, Code = query["code"], CodeVerifier = "another" };
            // The verifier has to match the challenge sent on the authorize request, so a
            // different string fails and the same string passes below.
            Assert.False(await ApiService.AuthenticateSetAndValidateUser(request));

            request.CodeVerifier = challenge;
            // A fresh code is requested before the retry instead of reusing the one already
            // presented.
            var redirectAgain = (await browser.GetAsync(url)).Headers.Location;
            request.Code = redirectAgain.Query.Split("code=")[1].Split('&')[0];
            Assert.True(await ApiService.AuthenticateSetAndValidateUser(request));
            Assert.Equal("carla@example.com", addIn.User.EmailAddress);
            Assert.True(addIn.User.HasConverter);
        }

        [Fact]
        public async Task StartWithExpiredTokenAndLiveRefreshTokenEndsSignedIn()
        {
            AddInHost.Start();
            Assert.True(await ApiService.AuthenticateSetAndValidateUser(new LoginRequest { Email = "anna@example.com", Password = "Tagging-2026", AppId = "PartnerApp" }));
            var session = JsonConvert.DeserializeObject<User>(File.ReadAllText(AddInHost.SettingsFile));
            // Moves the access token's expiry five minutes into the past while the refresh token
            // stays valid.
            session.ExpireAt = DateTime.Now.AddMinutes(-5);

            var addIn = AddInHost.Start(session);

            // The refresh finishes after Start returns, so the test polls until the ribbon shows
            // the signed-in state.
            AddInHost.WaitUntil(() => Globals.Ribbons.MainRibbon.LogoutButton.Visible);
            // A refresh also issues a new refresh token.
            Assert.NotEqual(session.RefreshToken.Token, addIn.User.RefreshToken.Token);
            Assert.True(ApiService.IsValidUserState(addIn.User));
        }

        [Fact]
        public void TokenPayloadInBase64UrlDecodes()
        {
            // "???>>>" encodes to "Pz8_Pj4-" in base64url.
            var payload = "{\"email\":\"???>>>\"}";
            var base64Url = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // These two asserts make sure the payload contains both characters that base64url
            // swaps in, so Decode has to map them back.
            Assert.Contains("_", base64Url);
            Assert.Contains("-", base64Url);

            Assert.Equal(payload, JsonWebTokenService.Decode("header." + base64Url + ".signature"));
        }
    }
}
