using System.Windows;
using System.Windows.Controls;
using Microsoft.Office.Interop.Excel;
using Torrora.Platform.Utils;

namespace Torrora.Platform.Views
{
    /// <summary>
    /// Interaction logic for FactPropertyView.xaml
    /// </summary>
    public partial class FactPropertyView : UserControl
    {
        public FactPropertyView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets the selected cell's fact properties in its comment JSON, keeping its elements and
        /// dimensions. A field left empty is null, so the JSON leaves it out.
        /// </summary>
        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            var cell = (Range)Globals.ThisAddIn.Application.Selection;
            var comment = CellComment.Read(cell);

            comment.Currency = string.IsNullOrWhiteSpace(CurrencyTextBox.Text) ? null : CurrencyTextBox.Text.Trim();
            comment.Scale = int.TryParse(ScaleTextBox.Text, out int scale) ? scale : (int?)null;
            comment.Language = string.IsNullOrWhiteSpace(LanguageTextBox.Text) ? null : LanguageTextBox.Text.Trim();
            comment.IsInverted = IsInvertedCheckBox.IsChecked == true ? true : (bool?)null;

            CellComment.Write(cell, comment);
        }
    }
}
