/*
 * Builds an Excel workbook ribbon from two tabs: the built-in Office tab, and a custom tab with a
 * column of large workflow buttons and an info group. Each workflow button asks the add-in to load
 * one task pane, chosen by a TaskPaneType value. The workflow buttons and all info items start
 * hidden, so only Login shows at first. Convert File runs on a background task. It reports
 * progress on the Excel status bar, asks the user to confirm, opens a save dialog on its own STA
 * thread and then writes the returned zip bytes. Logout is handed straight to the add-in.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Torrora.Platform.Ribbon;

public partial class MainRibbon : RibbonBase
{
	internal RibbonTab tab1;
	internal RibbonGroup group1;
	internal RibbonGroup LoginGroup;
	private RibbonTab DorneLorTab;
	internal RibbonGroup InfoGroup;
	internal RibbonLabel VersionNumber;
	internal RibbonButton Login;
	internal RibbonButton AddGeneralData;
	internal RibbonButton AddTag;
	internal RibbonButton Linkbase;
	internal RibbonButton Extensions;
	internal RibbonButton FactProperties;
	internal RibbonButton ConvertFile;
	internal RibbonButton EmailAddress;
	internal RibbonButton LogoutButton;

	/// <summary>
	/// Dispose releases this container. InitializeComponent never assigns it, so it stays null
	/// here.
	/// </summary>
	private IContainer components = null;

	/// <summary>
	/// The base class needs the ribbon factory before InitializeComponent runs, because every
	/// control is made through Factory.
	/// </summary>
	public MainRibbon() : base(Globals.Factory.GetRibbonFactory())
	{
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		tab1 = Factory.CreateRibbonTab();
		group1 = Factory.CreateRibbonGroup();
		LoginGroup = Factory.CreateRibbonGroup();
		Login = Factory.CreateRibbonButton();
		AddGeneralData = Factory.CreateRibbonButton();
		AddTag = Factory.CreateRibbonButton();
		Linkbase = Factory.CreateRibbonButton();
		Extensions = Factory.CreateRibbonButton();
		FactProperties = Factory.CreateRibbonButton();
		ConvertFile = Factory.CreateRibbonButton();
		DorneLorTab = Factory.CreateRibbonTab();
		InfoGroup = Factory.CreateRibbonGroup();
		EmailAddress = Factory.CreateRibbonButton();
		LogoutButton = Factory.CreateRibbonButton();
		VersionNumber = Factory.CreateRibbonLabel();
		tab1.SuspendLayout();
		LoginGroup.SuspendLayout();
		DorneLorTab.SuspendLayout();
		InfoGroup.SuspendLayout();
		SuspendLayout();

		tab1.ControlId.ControlIdType = RibbonControlIdType.Office;
		tab1.Groups.Add(group1);
		tab1.Label = "TabAddIns";
		tab1.Name = "tab1";

		group1.Label = "group1";
		group1.Name = "group1";

		LoginGroup.Items.Add(Login);
		LoginGroup.Items.Add(AddGeneralData);
		LoginGroup.Items.Add(AddTag);
		LoginGroup.Items.Add(Linkbase);
		LoginGroup.Items.Add(Extensions);
		LoginGroup.Items.Add(FactProperties);
		LoginGroup.Items.Add(ConvertFile);
		LoginGroup.Name = "LoginGroup";

		Login.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		Login.Image = Properties.Resources.login_ribbon;
		Login.Label = "LOG IN";
		Login.Name = "Login";
		Login.ShowImage = true;
		Login.Click += Login_Click;

		AddGeneralData.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		AddGeneralData.Image = Properties.Resources._64x64_General_Data;
		AddGeneralData.Label = "General Data";
		AddGeneralData.Name = "AddGeneralData";
		AddGeneralData.OfficeImageId = "PropertySheet";
		AddGeneralData.ShowImage = true;
		AddGeneralData.Click += AddGeneralData_Click;

		AddTag.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		AddTag.Image = Properties.Resources._64x64_Add_Tags;
		AddTag.Label = "Add Tags";
		AddTag.Name = "AddTag";
		AddTag.OfficeImageId = "AdpDiagramAddTable";
		AddTag.ShowImage = true;
		AddTag.Click += AddTag_Click;

		Linkbase.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		Linkbase.Image = Properties.Resources._64x64_Map_Elements;
		Linkbase.Label = "Map Elements";
		Linkbase.Name = "Linkbase";
		Linkbase.OfficeImageId = "DataFormAddRecord";
		Linkbase.ShowImage = true;
		Linkbase.Click += Linkbase_Click;

		Extensions.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		Extensions.Image = Properties.Resources._64x64_Create_Extensions;
		Extensions.Label = "Create Extensions";
		Extensions.Name = "Extensions";
		Extensions.OfficeImageId = "SmartArtAddShapeAfter";
		Extensions.ShowImage = true;
		Extensions.Click += Extensions_Click;

		FactProperties.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		FactProperties.Image = Properties.Resources._64x64_Fact_Proporties;
		FactProperties.Label = "Fact Properties";
		FactProperties.Name = "FactProperties";
		FactProperties.ShowImage = true;
		FactProperties.Click += FactProperties_Click;

		ConvertFile.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
		ConvertFile.Image = Properties.Resources._64x64_Convert_File;
		ConvertFile.Label = "Convert File";
		ConvertFile.Name = "ConvertFile";
		ConvertFile.ShowImage = true;
		ConvertFile.Click += ConvertFile_Click;

		DorneLorTab.Groups.Add(LoginGroup);
		DorneLorTab.Groups.Add(InfoGroup);
		DorneLorTab.Label = "DorneLor";
		DorneLorTab.Name = "DorneLorTab";

		InfoGroup.Items.Add(EmailAddress);
		InfoGroup.Items.Add(LogoutButton);
		InfoGroup.Items.Add(VersionNumber);
		InfoGroup.Name = "InfoGroup";

		EmailAddress.Image = Properties.Resources.person;
		EmailAddress.Label = "example@user.com";
		EmailAddress.Name = "EmailAddress";
		EmailAddress.ShowImage = true;
		EmailAddress.Visible = false;

		LogoutButton.Image = Properties.Resources.box_arrow_right;
		LogoutButton.Label = "Logout";
		LogoutButton.Name = "LogoutButton";
		LogoutButton.ShowImage = true;
		LogoutButton.Visible = false;
		LogoutButton.Click += LogoutButton_Click;

		VersionNumber.Label = "Version: ";
		VersionNumber.Name = "VersionNumber";
		VersionNumber.Visible = false;

		Name = "MainRibbon";
		RibbonType = "Microsoft.Excel.Workbook";
		Tabs.Add(tab1);
		Tabs.Add(DorneLorTab);
		Load += MainRibbon_Load;

		tab1.ResumeLayout(false);
		tab1.PerformLayout();
		LoginGroup.ResumeLayout(false);
		LoginGroup.PerformLayout();
		DorneLorTab.ResumeLayout(false);
		DorneLorTab.PerformLayout();
		InfoGroup.ResumeLayout(false);
		InfoGroup.PerformLayout();
		ResumeLayout(false);
	}

	/// <summary>
	/// Hides the six workflow buttons, so LoginGroup shows only Login when the ribbon loads.
	/// </summary>
	private void MainRibbon_Load(object sender, RibbonUIEventArgs e)
	{
		AddGeneralData.Visible = false;
		AddTag.Visible = false;
		Linkbase.Visible = false;
		Extensions.Visible = false;
		FactProperties.Visible = false;
		ConvertFile.Visible = false;
	}

	/// <summary>
	/// Each click handler maps one button to one TaskPaneType and leaves loading the pane to
	/// ThisAddIn.
	/// </summary>
	private void Login_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.LoadTaskPane(TaskPaneType.Login);
	}

	private void AddGeneralData_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.LoadTaskPane(TaskPaneType.GeneralData);
	}

	private void AddTag_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.LoadTaskPane(TaskPaneType.Tags);
	}

	private void Linkbase_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.LoadTaskPane(TaskPaneType.Linkbase);
	}

	private void Extensions_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.LoadTaskPane(TaskPaneType.Extensions);
	}

	private void FactProperties_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.LoadTaskPane(TaskPaneType.FactProperties);
	}

	private void ConvertFile_Click(object sender, RibbonControlEventArgs e)
	{
		// The ribbon click returns at once and the conversion runs on a thread-pool thread. The
		// returned Task is never awaited.
		Task.Run(async () =>
		{
			Globals.ThisAddIn.Application.StatusBar = "Conversion in progress. Please wait.";

			var conversionResponse = await ApiService.ConvertFile();

			Globals.ThisAddIn.Application.StatusBar = "Conversion done.";
			// Input is switched back on even when no response comes back.
			Globals.ThisAddIn.Application.Interactive = true;

			// A null response ends here with no message, after the status bar already says the
			// conversion is done.
			if (conversionResponse == null)
			{
				return;
			}

			// Both WPF and WinForms are imported, so the WPF MessageBox is named in full. Only Yes
			// goes on to the save step.
			if (System.Windows.MessageBox.Show($"{conversionResponse.MessageBoxText} \nDo you want to continue?",
				    "Convert File", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}

			var filePath = string.Empty;

			// SaveFileDialog needs an STA thread, and pool threads are not STA, so a dedicated
			// thread runs it. The closure hands the chosen path back through filePath.
			var thread = new Thread(() =>
			{
				var saveFileDialog = new SaveFileDialog()
				{
					Title = "Save as",
					DefaultExt = "zip",
					Filter = "ZIP files (*.zip)|*.zip",
					FileName = Path.GetFileNameWithoutExtension(Globals.ThisAddIn.Application.ActiveWorkbook.Name),
				};
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					filePath = saveFileDialog.FileName;
				}
			});
			// The apartment state has to be set before Start. Join keeps this task waiting until
			// the dialog closes.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();

			// A cancelled dialog leaves filePath empty, so nothing is written.
			if (string.IsNullOrWhiteSpace(filePath) || conversionResponse.ZipFileToDownload == null) return;

			// Overwrites any file already at that path. A failed write is told to the user, since
			// nothing observes this task.
			try
			{
				File.WriteAllBytes(filePath, conversionResponse.ZipFileToDownload);
			}
			catch (System.Exception exception)
			{
				// The exception text goes to the log file, and the user sees only a general
				// message.
				DataStoreService.LogErrorToFile(exception.Message);
				System.Windows.MessageBox.Show("The converted file could not be saved.", "Convert File");
			}
		});
	}
	
	private void LogoutButton_Click(object sender, RibbonControlEventArgs e)
	{
		Globals.ThisAddIn.Logout();
	}
}
