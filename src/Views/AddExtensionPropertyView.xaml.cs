/*
 * Gives an edit form for one Extension, which is also its DataContext, so bound fields change that
 * same object. The Add buttons append blank rows to its lists. Save writes it through
 * DataStoreService and closes the shared ExtensionWindow that ShowExtensionWindow opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torrora.Platform.Models;
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Services;
using Window = System.Windows.Window;

namespace Torrora.Platform.Views;

public partial class AddExtensionPropertyView
{
	/// <summary>
	/// Kept for the click handlers. It is the same object the bindings edit.
	/// </summary>
	private readonly Extension _extension;

	/// <summary>
	/// A form bound to the extension it edits; a new Extension has an empty Id.
	/// </summary>
	internal AddExtensionPropertyView(Extension extension)
	{
		InitializeComponent();

		_extension = extension;
		DataContext = extension;
	}

	private void AddLabel_OnClick(object sender, RoutedEventArgs e)
	{
		// Items.Refresh re-reads the list so the grid shows the new blank row.
		_extension.LabelsList.Add(new DefinitionLabel());
		LabelsGrid.Items.Refresh();
	}

	private void AddNarrowerElement_OnClick(object sender, RoutedEventArgs e)
	{
		_extension.NarrowerElementsList.Add(new Element());
		NarrowerElementsGrid.Items.Refresh();
	}

	private void Save_OnClick(object sender, RoutedEventArgs e)
	{
		// An empty Id is passed as null, so a new Extension() is saved as new and a loaded one
		// under its own Id.
		DataStoreService.SaveExtensionsToFile(_extension, _extension.Id == Guid.Empty ? null : _extension.Id);
		// Closing ExtensionWindow is what lets ShowDialog return in AddExtensionView.
		Globals.ThisAddIn.ExtensionWindow.Close();
	}
}
