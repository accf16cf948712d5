using System.Windows.Controls;

namespace Torrora.Platform.Views
{
    /// <summary>
    /// Interaction logic for FactPropertyView.xaml
    /// </summary>
    public partial class FactPropertyView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; the view has no behaviour of its own.
        /// </summary>
        public FactPropertyView()
        {
            this.InitializeComponent();
        }
    }
}
