/*
 * Signs the user in, either with e-mail and password through ApiService or through a modal
 * Microsoft sign-in window. On success it reveals the ribbon and right-click items and hides the
 * task pane. PasswordBox changes are copied into the view model by hand, and the forgot-password
 * and sign-up links open in the default browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Services;
using Torrora.Platform.ViewModels;

namespace Torrora.Platform.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            this.InitializeComponent();

            // The Uri constructor throws if a configured URL is not a valid absolute URI.
            ForgotPasswordLink.NavigateUri = new Uri(ApplicationSettingsService.ForgotPasswordUrl);
            SignUpLink.NavigateUri = new Uri(ApplicationSettingsService.SignUpUrl);
        }

        private async void LoginButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (LoginViewModel)this.DataContext;

            // Sends a fixed AppId with each request. A false result shows the error and leaves the
            // panel open.
            var isAuthenticatedAndValid = await ApiService.AuthenticateSetAndValidateUser(new LoginRequest
            {
                Email = viewModel.Email,
                Password = viewModel.Password,
                AppId = "PartnerApp"
            });

            if (!isAuthenticatedAndValid)
            {
                MessageBox.Show("The e-mail address or password is wrong.", "Log in", MessageBoxButton.OK);
                return;
            }

            Globals.ThisAddIn.ShowRibbonAndRightClickItems();
            Globals.ThisAddIn.HideTaskPane();
        }

        /// <summary>
        /// The Microsoft sign-in page runs in its own window; LoginWithMicrosoftView closes it.
        /// </summary>
        private void LoginWithMicrosoftButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Stored on the add-in so the sign-in view can reach its window. ShowDialog blocks
            // this handler until that window closes.
            Globals.ThisAddIn.LoginWithMicrosoftWindow = new Window
            {
                Title = "Log in with Microsoft",
                Content = new LoginWithMicrosoftView(),
                Width = 500,
                Height = 650,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };

            Globals.ThisAddIn.LoginWithMicrosoftWindow.ShowDialog();
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Skips updates before a DataContext exists. The dynamic call works for any
            // DataContext that has a Password property and fails at run time otherwise.
            if (this.DataContext is null) return;
            ((dynamic)this.DataContext).Password = ((PasswordBox)sender)?.Password;
        }

        private void ForgotPasswordLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenInBrowser(e);
        }

        private void SignUpLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenInBrowser(e);
        }

        private static void OpenInBrowser(RequestNavigateEventArgs e)
        {
            // UseShellExecute makes the URL open in the default browser, and setting Handled stops
            // the Hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
