using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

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
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so it is pushed here. Any DataContext
            // works if it has a settable Password property.
            if (this.DataContext is null) return;
            ((dynamic)this.DataContext).Password = ((PasswordBox)sender)?.Password;
        }

        private void ForgotPasswordLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }

        private void SignUpLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
