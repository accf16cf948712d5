/*
 * Loads the presentation linkbase tree into the view model when the control loads, shows the
 * selected tree item's details, and on double-click maps that item into the selected cell's
 * comment JSON. A double-click first checks that the selected cell lies inside a headers or labels
 * range named in the value of some formula cell on the active sheet. A domain member then becomes
 * a Dimension, named after its nearest ancestor dimension item in the visual tree. Any other item
 * becomes an Element. Existing mappings can be replaced, extended, or left as they are by
 * cancelling, and the comment is read and written through CellComment.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using Microsoft.Office.Interop.Excel;
using Torrora.Platform.Utils;

namespace Torrora.Platform.Views
{
    /// <summary>
    /// Interaction logic for LinkbaseView.xaml
    /// </summary>
    public partial class LinkbaseView : UserControl
    {
        public LinkbaseView()
        {
            this.InitializeComponent();

            // The tree is set only when the DataContext is a LinkbaseViewModel, and only after the
            // service call completes, so it stays unset until then.
            this.Loaded += async (sender, e) =>
            {
                if (this.DataContext is ViewModels.LinkbaseViewModel viewModel)
                {
                    viewModel.LinkbaseTree = await ApiService.GetPresentationLinkbaseTree();
                }
            };
        }

        private void LinkbaseTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue is null when the selection is cleared and a role type when one is
            // selected, so every field below falls back to an empty string.
            var linkbaseTreeItem = e.NewValue as LinkbaseTreeItem;

            // With any other DataContext nothing is updated.
            if (this.DataContext is not ViewModels.LinkbaseViewModel viewModel) return;
            viewModel.Name = linkbaseTreeItem?.ElementDetail?.Name ?? string.Empty;
            viewModel.Documentation = linkbaseTreeItem?.ElementDetail?.Documentation ?? string.Empty;
            viewModel.Balance = linkbaseTreeItem?.ElementDetail?.Balance ?? string.Empty;
            viewModel.DataType = linkbaseTreeItem?.ElementDetail?.DataType ?? string.Empty;
            viewModel.PeriodType = linkbaseTreeItem?.ElementDetail?.PeriodType ?? string.Empty;
            viewModel.SubstitutionGroup = linkbaseTreeItem?.ElementDetail?.SubstitutionGroup ?? string.Empty;
            viewModel.Title = linkbaseTreeItem?.Title ?? string.Empty;
        }

        private void DoubleClickEventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            // Handled is set before any check, so a rejected double-click is marked handled too.
            e.Handled = true;

            if (sender is not TreeViewItem treeViewItem) return;
            // Only the selected TreeViewItem goes on, so other items that receive the same
            // double-click do nothing.
            if (!treeViewItem.IsSelected) return;
            if (treeViewItem.DataContext is not LinkbaseTreeItem linkbaseTreeItem) return;
            // Items that cannot be added are ignored without a message.
            if (!linkbaseTreeItem.CanBeAdded) return;

            var worksheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            try
            {
                // SpecialCells throws a COMException when the sheet has no formula cells, which
                // the outer catch reports as no tagged ranges.
                var formulaCells = worksheet.Cells.SpecialCells(XlCellType.xlCellTypeFormulas, Type.Missing);
                var currentCell = (Range)Globals.ThisAddIn.Application.Selection;
                var isInsideTaggedRange = false;
                // The loop stops at the first formula cell whose ranges touch the selection.
                foreach (Range areaCell in formulaCells)
                {
                    if (isInsideTaggedRange) break;
                    try
                    {
                        // A value that is not a string throws here, and the inner catch skips that
                        // cell.
                        string content = areaCell.Value;
                        // For a value ending in "(headers=B2:E2,labels=A3:A10)", headers is
                        // "B2:E2" (up to the first comma) and labels is "A3:A10" (which must be
                        // followed by a closing parenthesis).
                        string headers = Regex.Match(content, "(?<=headers=)[^,]+").Value;
                        string labels = Regex.Match(content, "(?<=labels=)[^,]+(?=\\))").Value;

                        if (string.IsNullOrWhiteSpace(headers) || string.IsNullOrWhiteSpace(labels))
                        {
                            continue;
                        }

                        // An address Excel cannot parse throws here, and that cell is skipped.
                        var headerRange = Globals.ThisAddIn.Application.Range[headers];
                        var labelRange = Globals.ThisAddIn.Application.Range[labels];

                        // Intersect returns null when there is no overlap, so selecting a cell in
                        // either the headers range or the labels range counts.
                        Range headerIntersection = Globals.ThisAddIn.Application.Intersect(headerRange, currentCell);
                        Range labelIntersection = Globals.ThisAddIn.Application.Intersect(labelRange, currentCell);

                        if (headerIntersection != null || labelIntersection != null)
                        {
                            isInsideTaggedRange = true;
                        }
                    }
                    catch
                    {
                        // The cell is not part of a Tagged range
                    }
                }

                if (!isInsideTaggedRange)
                {
                    MessageBox.Show("The selected cell is not part of a tagged range. Please select a cell inside the tagged range.", "Cell outside tagged range", MessageBoxButton.OK);
                    return;
                }

                var comment = CellComment.Read(currentCell);

                // Only an item with both the domain item type and the xbrli:item substitution
                // group becomes a dimension member; everything else is added as an element.
                if (linkbaseTreeItem.ElementDetail.DataType == "dtr-types:domainItemType" && linkbaseTreeItem.ElementDetail.SubstitutionGroup == "xbrli:item")
                {
                    var dimension = new Dimension() { Member = linkbaseTreeItem.ElementDetail.Name };
                    var isDefinitionParentAdded = false;
                    // Walks up the TreeViewItems until one holds a dimension item and uses its
                    // name as the dimension name. If a parent without a LinkbaseTreeItem is
                    // reached first, the loop breaks and Name stays unset.
                    var currentParent = this.GetVisualParent<TreeViewItem>(treeViewItem);
                    do
                    {
                        if (currentParent?.DataContext is not LinkbaseTreeItem parentLinkbaseTreeItem) break;
                        if (parentLinkbaseTreeItem.ElementDetail != null)
                        {
                            if (parentLinkbaseTreeItem.ElementDetail.DataType == "xbrli:stringItemType" && parentLinkbaseTreeItem.ElementDetail.SubstitutionGroup == "xbrldt:dimensionItem")
                            {
                                dimension.Name = parentLinkbaseTreeItem.ElementDetail.Name;
                                isDefinitionParentAdded = true;
                            }
                        }
                        currentParent = this.GetVisualParent<TreeViewItem>(currentParent);
                    } while (!isDefinitionParentAdded);

                    // With no dimensions yet, the new one is stored without asking.
                    if (comment.Dimensions == null)
                    {
                        comment.Dimensions = new[] { dimension };
                    }
                    else
                    {
                        // An empty but non-null list skips the prompt and just appends.
                        if (comment.Dimensions.Any())
                        {
                            // With two existing dimensions, Yes clears them and leaves one, No
                            // keeps them and gives three, and Cancel returns before anything is
                            // written.
                            var res = MessageBox.Show("This label has already been mapped. Do you want to replace the current dimension(s)? When choosing 'no', an additional dimension will be added.", "Replace dimension", MessageBoxButton.YesNoCancel);
                            if (res == MessageBoxResult.Cancel)
                            {
                                return;
                            }

                            if (res == MessageBoxResult.Yes)
                            {
                                comment.Dimensions = Enumerable.Empty<Dimension>();
                            }
                        }

                        comment.Dimensions = comment.Dimensions.Concat(new[]
                        {
                            dimension
                        });
                    }
                }
                else
                {
                    var element = new Element() { Name = linkbaseTreeItem.ElementDetail.Name };
                    // Elements follow the same rules: null starts a new list, an empty list
                    // appends silently, and a non-empty list prompts to replace, append or cancel.
                    if (comment.Elements == null)
                    {
                        comment.Elements = new[] { element };
                    }
                    else
                    {
                        if (comment.Elements.Any())
                        {
                            var res = MessageBox.Show("This label has already been mapped. Do you want to replace the current element(s)? When choosing 'no', an additional element will be added.", "Replace element", MessageBoxButton.YesNoCancel);
                            if (res == MessageBoxResult.Cancel)
                            {
                                return;
                            }

                            if (res == MessageBoxResult.Yes)
                            {
                                comment.Elements = Enumerable.Empty<Element>();
                            }
                        }

                        comment.Elements = comment.Elements.Concat(new[]
                        {
                            element
                        });

                    }

                }

                // Reached only when the user did not cancel.
                CellComment.Write(currentCell, comment);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Any COMException raised in the try block lands here with this message, not only
                // the one from SpecialCells.
                MessageBox.Show("There are no tagged ranges available.", "Tagged range unavailable", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Starts from the element's parent, so it never returns the element itself, and it returns
        /// null when no ancestor of type T exists. Non-UIElement parents also end the walk.
        /// </summary>
        private T GetVisualParent<T>(UIElement element) where T : UIElement
        {
            var parent = VisualTreeHelper.GetParent(element) as UIElement;

            while (parent != null && parent is not T)
            {
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return parent as T;
        }

        private void ItemFocusEventSetter_OnHandler(object sender, RequestBringIntoViewEventArgs e)
        {
            // Stop the TreeView from scrolling to the selected item 
            e.Handled = true;
        }
    }
}
