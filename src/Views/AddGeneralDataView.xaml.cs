using System.Windows;
using System.Windows.Controls;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using Microsoft.Office.Interop.Excel;

namespace Torrora.Platform.Views;

public partial class AddGeneralDataView
{
	/// <summary>
	/// Only loads the XAML, which holds a single empty Grid.
	/// </summary>
	public AddGeneralDataView()
	{
		InitializeComponent();
	}
}
