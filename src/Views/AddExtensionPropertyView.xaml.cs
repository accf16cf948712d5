using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;

namespace Torrora.Platform.Views;

public partial class AddExtensionPropertyView
{
	/// <summary>
	/// Only loads the XAML, whose two grids start empty.
	/// </summary>
	public AddExtensionPropertyView()
	{
		InitializeComponent();
	}
}
