using System.ComponentModel;

namespace Torrora.Platform.ViewModels
{
    /// <summary>
    /// The Login pane's e-mail and password; the view pushes the password in, as a PasswordBox
    /// cannot be bound. Every setter raises PropertyChanged.
    /// </summary>
    internal class LoginViewModel : INotifyPropertyChanged
    {
        private string _email;
        private string _password;

        public string Email
        {
            get => this._email;
            set
            {
                this._email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Password
        {
            get => this._password;
            set
            {
                this._password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
