/*
 * Runs an interactive sign-in in an embedded browser and exchanges the returned code for an
 * authenticated user. The constructor stores a fresh User with a generated state and code
 * challenge on the add-in, builds the authorize URL from settings and navigates to it. The
 * Navigating handler waits for the redirect URI, checks the returned state against the stored one
 * and sends the code with the stored challenge. On every outcome that reaches the redirect, it
 * closes the login window, resetting the User unless validation succeeds.
 */
using Torrora.Platform.Extensions;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Torrora.Platform.Views
{
    /// <summary>
    /// Interaction logic for LoginWithMicrosoftView.xaml
    /// </summary>
    public partial class LoginWithMicrosoftView : UserControl
    {
        public LoginWithMicrosoftView()
        {
            InitializeComponent();

            // Replaces the add-in's shared User; the Navigating handler later reads this same
            // state and challenge, so a new view discards any earlier attempt's values.
            Globals.ThisAddIn.User = new User()
            {
                MicrosoftLoginState = MicrosoftLoginExtensions.GetState(),
                MicrosoftLoginCodeChallenge = MicrosoftLoginExtensions.GetCodeChallenge(43)
            };

            var microsoftLoginUrl = string.Format(ApplicationSettingsService.MicrosoftLoginUrl, ApplicationSettingsService.Tenant);
            var microsoftLoginClientId = string.Format(ApplicationSettingsService.MicrosoftLoginClientId, ApplicationSettingsService.ClientId);

            // Fixed setting text and values are appended in sequence, with the new User's state
            // and code challenge each following their setting text.
            StringBuilder sb = new StringBuilder();
            sb.Append(microsoftLoginUrl);
            sb.Append(microsoftLoginClientId);
            sb.Append(ApplicationSettingsService.MicrosoftLoginResponseType);
            sb.Append(ApplicationSettingsService.MicrosoftLoginRedirectUri);
            sb.Append(ApplicationSettingsService.RedirectUri);
            sb.Append(ApplicationSettingsService.MicrosoftLoginResponseMode);
            sb.Append(ApplicationSettingsService.MicrosoftLoginScope);
            sb.Append(ApplicationSettingsService.MicrosoftLoginState);
            sb.Append(Globals.ThisAddIn.User.MicrosoftLoginState);
            sb.Append(ApplicationSettingsService.MicrosoftLoginCodeChallenge);
            sb.Append(Globals.ThisAddIn.User.MicrosoftLoginCodeChallenge);

            WebBrowserControl.Navigate(sb.ToString());
        }

        private async void WebBrowserControl_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!e.Uri.GetLeftPart(UriPartial.Path).Equals(ApplicationSettingsService.RedirectUri))
            {
                return;
            }

            // parse Uri?Code=code&State=state
            string[] queryParameterStrings = e.Uri.Query.TrimStart('?').Split('&');
            string code = string.Empty;
            bool stateIsValid = queryParameterStrings.Any(x => x.Split('=')[0] == "state" && x.Split('=')[1] == Globals.ThisAddIn.User.MicrosoftLoginState);
            code = queryParameterStrings.FirstOrDefault(x => x.Split('=')[0] == "code")?.Split('=')[1] ?? code;
            // Set before the await below, because the browser reads Cancel when the handler first
            // yields.
            e.Cancel = true;
            if (string.IsNullOrWhiteSpace(code))
            {
                Globals.ThisAddIn.User = new User();
                Globals.ThisAddIn.LoginWithMicrosoftWindow.Close();
                return;
            }
            if (!stateIsValid)
            {
                Globals.ThisAddIn.User = new User();
                Globals.ThisAddIn.LoginWithMicrosoftWindow.Close();
                return;
            }

            // Request Microsoft Access token
            MicrosoftLoginRequest loginRequest = new MicrosoftLoginRequest()
            {
                AppId = "PartnerApp",
                RedirectUri = ApplicationSettingsService.RedirectUri,
                Code = code,
                CodeVerifier = Globals.ThisAddIn.User.MicrosoftLoginCodeChallenge
            };

            var isAuthenticatedAndValid = await ApiService.AuthenticateSetAndValidateUser(loginRequest);

            if (isAuthenticatedAndValid)
            {
                Globals.ThisAddIn.ShowRibbonAndRightClickItems();
            }
            else
            {
                Globals.ThisAddIn.User = new User();
            }

            Globals.ThisAddIn.LoginWithMicrosoftWindow.Close();
        }
    }
}
