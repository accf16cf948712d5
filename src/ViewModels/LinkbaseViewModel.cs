using System.ComponentModel;
using Torrora.Platform.Models.DataModels;

namespace Torrora.Platform.ViewModels
{
    /// <summary>
    /// The Map Elements pane's tree and the details of the element selected in it. Every setter
    /// raises PropertyChanged.
    /// </summary>
    internal class LinkbaseViewModel : INotifyPropertyChanged
    {
        private LinkbaseTree _linkbaseTree = new LinkbaseTree();
        private string _title;
        private string _name;
        private string _documentation;
        private string _balance;
        private string _dataType;
        private string _periodType;
        private string _substitutionGroup;

        public LinkbaseTree LinkbaseTree
        {
            get => this._linkbaseTree;
            set => Set(ref this._linkbaseTree, value, nameof(LinkbaseTree));
        }

        public string Title
        {
            get => this._title;
            set => Set(ref this._title, value, nameof(Title));
        }

        public string Name
        {
            get => this._name;
            set => Set(ref this._name, value, nameof(Name));
        }

        public string Documentation
        {
            get => this._documentation;
            set => Set(ref this._documentation, value, nameof(Documentation));
        }

        public string Balance
        {
            get => this._balance;
            set => Set(ref this._balance, value, nameof(Balance));
        }

        public string DataType
        {
            get => this._dataType;
            set => Set(ref this._dataType, value, nameof(DataType));
        }

        public string PeriodType
        {
            get => this._periodType;
            set => Set(ref this._periodType, value, nameof(PeriodType));
        }

        public string SubstitutionGroup
        {
            get => this._substitutionGroup;
            set => Set(ref this._substitutionGroup, value, nameof(SubstitutionGroup));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
