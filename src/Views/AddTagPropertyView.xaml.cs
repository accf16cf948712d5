/*
 * A dialog for adding a tag to the cells it was opened for. While a header or label text box has
 * focus, each cell selection on the active worksheet is written into that box. When a box loses
 * focus, RangeSelection.Pick turns its text into a Range and saves that range's interior colours
 * and patterns. Confirming writes a formula into the starting cells that builds the tag text from
 * both ranges' addresses. It then puts back the saved colours and closes the tag window.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Torrora.Platform.Services;
using Torrora.Platform.Utils;
using Microsoft.Office.Interop.Excel;

namespace Torrora.Platform.Views
{
    /// <summary>
    /// Interaction logic for AddTagPropertyView.xaml
    /// </summary>
    public partial class AddTagPropertyView
    {
        /// <summary>
        /// Cells the dialog was opened for. The constructor highlights them, and AddTag_OnClick
        /// later writes the formula into them.
        /// </summary>
        private readonly Range _startupRange;
        private Range _labelRange;
        private Range _headerRange;
        private readonly string _tagToAddName;        
        /// <summary>
        /// Read back as [column, row] with zero-based indexes, matching the restore loops in
        /// AddTag_OnClick.
        /// </summary>
        private object[,] _originalLabelRangeInteriorColorsList;
        private object[,] _originalLabelRangePatternList;
        private object[,] _originalHeaderRangeInteriorColorsList;
        private object[,] _originalHeaderRangePatternList;
        private readonly Worksheet _activeWorksheet;
        private System.Windows.Controls.TextBox _activeTextBox;
        
        public AddTagPropertyView(Range startupRange, string tagToAddName)
        {
            // Set first so the worksheet is there for the focus handlers that attach to its
            // SelectionChange event.
            _activeWorksheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

            InitializeComponent();

            // Moves focus into the header box, whose GotFocus handler starts copying sheet
            // selections into it.
            HeaderRange.Focus();

            _startupRange = startupRange;
            _tagToAddName = tagToAddName;

            // Excel takes OLE colour values, so the System.Drawing colours are converted with
            // ColorTranslator.ToOle.
            _startupRange.Borders.Color = ColorTranslator.ToOle(Color.FromArgb(55, 86, 35));
            _startupRange.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(226, 239, 218));
        }



        private void AddTag_OnClick(object sender, RoutedEventArgs e)
        {            
            if (LabelRange.Text == "" )
            {
                MessageBox.Show("Please select a label range");
                return;
            }

            if (HeaderRange.Text == "")
            {
                MessageBox.Show("Please select a value range");
                return;
            }

            // Example: tag "t", header "B1:D1" and label "A2:A4" give
            // ="/t(headers="&@CELL("address",B1)&":"&@CELL("address",D1)&",labels="&SUBSTITUTE(...,"$","")&")".
            // In the sheet this shows /t(headers=$B$1:$D$1,labels=A2:A4), because the dollar signs
            // are stripped only from the labels part.
            var sb = new System.Text.StringBuilder();
            sb.Append("=\"/");
            sb.Append(_tagToAddName);
            sb.Append("(headers=\"&@CELL(\"address\",");
            // A range text "B1:D1" gives its first and last cell; a single cell "B2" is both, so it
            // gives the same formula as "B2:B2".
            sb.Append(HeaderRange.Text.Split(':')[0]);
            sb.Append(")&\":\"&@CELL(\"address\",");
            sb.Append(HeaderRange.Text.Split(':').Last());
            sb.Append(")&\",labels=\"&SUBSTITUTE(@CELL(\"address\",");
            sb.Append(LabelRange.Text.Split(':')[0]);
            sb.Append(")&\":\"&@CELL(\"address\",");
            sb.Append(LabelRange.Text.Split(':').Last());
            sb.Append("),\"$\",\"\")&\")\"");

            try
            {
                  // Removes the green border and fill set in the constructor before the red bold
                  // font is applied.
                  _startupRange.ClearFormats();
                  _startupRange.Font.Color = ColorTranslator.ToOle(Color.Red);
                  _startupRange.Font.Bold = true;
                  // Every cell of the starting range gets the same formula.
                  _startupRange.Cells.Formula = sb.ToString();

                  // Cells takes one-based (row, column) indexes, while the saved arrays use
                  // zero-based [column, row], hence the swapped and shifted indexes.
                  for(int i = 0; i < _labelRange.Cells.Columns.Count; i++)
                  {
                      for (int j = 0; j < _labelRange.Cells.Rows.Count; j++)
                      {
                          _labelRange.Cells[j + 1, i + 1].Interior.Color = _originalLabelRangeInteriorColorsList[i, j];
                          _labelRange.Cells[j + 1, i + 1].Interior.Pattern = _originalLabelRangePatternList[i, j];
                      }
                  }

                  for (int i = 0; i < _headerRange.Cells.Columns.Count; i++)
                  {
                      for (int j = 0; j < _headerRange.Cells.Rows.Count; j++)
                      {
                          _headerRange.Cells[j + 1, i + 1].Interior.Color = _originalHeaderRangeInteriorColorsList[i, j];
                          _headerRange.Cells[j + 1, i + 1].Interior.Pattern = _originalHeaderRangePatternList[i, j];
                      }
                  }
                  
                  Globals.ThisAddIn.TagWindow.Close();
            }
            catch (Exception ex)
            {
                // Any exception skips the remaining steps, logs the message with a class and
                // method prefix, and still closes the window.
                DataStoreService.LogErrorToFile("AddTagPropertyView::AddTag_OnClick::" + ex.Message);
                Globals.ThisAddIn.TagWindow.Close();
            }            
        }

        private void HeaderRange_GotFocus(object sender, RoutedEventArgs e)
        {
            WatchSelection(HeaderRange);
        }

        private void HeaderRange_LostFocus(object sender, RoutedEventArgs e)
        {
            // Detaching here stops later selections from overwriting this box. Pick then resolves
            // the text and saves the range's current colours and patterns.
            _activeWorksheet.SelectionChange -= Worksheet_SelectionChange;
            _headerRange = RangeSelection.Pick(_activeWorksheet, HeaderRange.Text, out _originalHeaderRangeInteriorColorsList, out _originalHeaderRangePatternList);
        }

        private void LabelRange_GotFocus(object sender, RoutedEventArgs e)
        {
            WatchSelection(LabelRange);
        }

        private void LabelRange_LostFocus(object sender, RoutedEventArgs e)
        {
            _activeWorksheet.SelectionChange -= Worksheet_SelectionChange;
            _labelRange = RangeSelection.Pick(_activeWorksheet, LabelRange.Text, out _originalLabelRangeInteriorColorsList, out _originalLabelRangePatternList);
        }

        /// <summary>
        /// While the text box has focus, each range selected in the sheet is written into it.
        /// </summary>
        private void WatchSelection(System.Windows.Controls.TextBox textBox)
        {
            // Remembers which box the next selection change writes into.
            _activeTextBox = textBox;
            _activeWorksheet.SelectionChange += Worksheet_SelectionChange;
        }

        private void Worksheet_SelectionChange(Range target)
        {
            // Removing the dollar signs turns "$B$1:$D$1" into "B1:D1", the form AddTag_OnClick
            // splits on ":".
            _activeTextBox.Text = target.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1].Replace("$", "");
        }
    }
}
