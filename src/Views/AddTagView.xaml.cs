using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Office.Interop.Excel;
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Services;

namespace Torrora.Platform.Views;

public partial class AddTagView
{
	/// <summary>
	/// Lists the tags; a double-click opens the tag window for the selected range, as the
	/// right-click tag items do.
	/// </summary>
	public AddTagView()
	{
		InitializeComponent();

		Loaded += async (sender, e) => TagList.ItemsSource = await ApiService.GetTags();
	}

	private void TagList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		if (TagList.SelectedItem is not Tag tag) return;

		Globals.ThisAddIn.OpenTagWindow((Range)Globals.ThisAddIn.Application.Selection, tag.Name);
	}
}
