using System.Windows.Controls;

namespace Torrora.Platform.Views;

public partial class AddTagView
{
	/// <summary>
	/// Only loads the XAML, which holds a single empty Grid.
	/// </summary>
	public AddTagView()
	{
		InitializeComponent();
	}
}
