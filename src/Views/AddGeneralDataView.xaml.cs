using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using Torrora.Platform.ViewModels;
using Microsoft.Office.Interop.Excel;

namespace Torrora.Platform.Views;

public partial class AddGeneralDataView
{
	/// <summary>
	/// Lists the tagging template's taxonomies as check boxes.
	/// </summary>
	public AddGeneralDataView()
	{
		InitializeComponent();

		Loaded += async (sender, e) => TaxonomyList.ItemsSource = (await ApiService.GetTaxonomies())
			.Select(taxonomy => new CheckBoxViewModel { Content = taxonomy.Name.Trim() })
			.ToList();
	}

	/// <summary>
	/// Adds or replaces a "General data" sheet for each checked taxonomy.
	/// </summary>
	private async void AddButton_OnClick(object sender, RoutedEventArgs e)
	{
		var taxonomies = ((IEnumerable<CheckBoxViewModel>)TaxonomyList.ItemsSource ?? new List<CheckBoxViewModel>())
			.Where(x => x.IsChecked)
			.Select(x => x.Content)
			.ToList();

		if (await ApiService.AddTaggingTemplateAndReturnError(taxonomies))
		{
			MessageBox.Show("Not all general data could be added. Please try again.", "General Data", MessageBoxButton.OK);
		}
	}
}
