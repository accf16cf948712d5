/*
 * Lists stored extensions and opens an editor window for one of them, loaded by Id on double-click
 * or new from Add. After each editor closes, the list is read again so saved changes show up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using Window = System.Windows.Window;

namespace Torrora.Platform.Views;

public partial class AddExtensionView
{
	public AddExtensionView()
	{
		InitializeComponent();

		ExtensionList.ItemsSource = DataStoreService.LoadAllExtensionsFromFile();
	}

	private void ExtensionListContentControl_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		// Clicks on anything but a ContentControl holding an Extension are ignored.
		if ((sender as ContentControl)?.Content is not Extension extension) return;

		// The editor gets the object loaded for that Id, not the list item itself.
		ShowExtensionWindow(DataStoreService.LoadExtensionsFromFile(extension.Id));
	}

	private void AddExtension_OnClick(object sender, RoutedEventArgs e)
	{
		// Its Id is empty, so Save treats it as a new extension.
		ShowExtensionWindow(new Extension());
	}

	/// <summary>
	/// Each call replaces whatever window ExtensionWindow held. ShowDialog blocks here until the
	/// new window closes; the list is then read again.
	/// </summary>
	private void ShowExtensionWindow(Extension extension)
	{
		Globals.ThisAddIn.ExtensionWindow = new Window
		{
			Content = new AddExtensionPropertyView(extension),
			SizeToContent = SizeToContent.WidthAndHeight,
			WindowStyle = WindowStyle.ToolWindow,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			Topmost = true,
		};

		// The editor's Save closes this window through ExtensionWindow, which ends this call.
		Globals.ThisAddIn.ExtensionWindow.ShowDialog();

		ExtensionList.ItemsSource = DataStoreService.LoadAllExtensionsFromFile();
	}
}
