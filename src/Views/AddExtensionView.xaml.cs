using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torrora.Platform.Models;
using Window = System.Windows.Window;

namespace Torrora.Platform.Views;

public partial class AddExtensionView
{
	public AddExtensionView()
	{
		InitializeComponent();
	}

	private void ExtensionListContentControl_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
	}

	/// <summary>
	/// Each click replaces whatever window ExtensionWindow held. ShowDialog blocks here until the
	/// new window closes.
	/// </summary>
	private void AddExtension_OnClick(object sender, RoutedEventArgs e)
	{
		Globals.ThisAddIn.ExtensionWindow = new Window
		{
			Content = new AddExtensionPropertyView(),
			SizeToContent = SizeToContent.WidthAndHeight,
			WindowStyle = WindowStyle.ToolWindow,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			Topmost = true,
		};

		Globals.ThisAddIn.ExtensionWindow.ShowDialog();
	}
}
