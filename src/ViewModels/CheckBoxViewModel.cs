/*
 * Holds a label and a checked flag for data binding, raising PropertyChanged on every set, even
 * when the new value equals the old one.
 */
using System.ComponentModel;

namespace Torrora.Platform.ViewModels
{
    internal class CheckBoxViewModel:INotifyPropertyChanged
    {
        private string _content;
        private bool _isChecked;

        public string Content
        {
            get => this._content;
            set
            {
                this._content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public bool IsChecked
        {
            get => this._isChecked;
            set
            {
                this._isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke skips raising the event when no one has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
