using System;
using System.Windows;
using System.Windows.Forms.Integration;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Torrora.Platform.Models;
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Services;
using Torrora.Platform.ViewModels;
using Torrora.Platform.Views;
using Window = System.Windows.Window;

namespace Torrora.Platform
{
    public partial class ThisAddIn
    {
        internal User User;
        internal LinkbaseTree LinkbaseTree;
        internal Window ExtensionWindow;
        internal Window TagWindow;
        internal Window LoginWithMicrosoftWindow;

        private Microsoft.Office.Tools.CustomTaskPane _taskPane;
        private CommandBarPopup _tagMenu;

        /// <summary>
        /// A saved session that is still valid shows the ribbon at once; an expired one is
        /// refreshed first when its refresh token is still live.
        /// </summary>
        private async void ThisAddIn_Startup(object sender, EventArgs e)
        {
            ApplicationSettingsService.Load();
            DataStoreService.LoadSettingsFromFile();

            if (ApiService.IsValidUserState(User))
            {
                ShowRibbonAndRightClickItems();
            }
            else if (!string.IsNullOrEmpty(User?.RefreshToken?.Token) && User.RefreshToken.ExpireAt > DateTime.Now
                     && await ApiService.RefreshUserTokenAndValidateUser(User))
            {
                ShowRibbonAndRightClickItems();
            }
        }

        /// <summary>
        /// Shows what a signed-in user works with: the pane buttons, the e-mail, Logout and the
        /// version, and an "Add tag" menu with one item per tag in the cell's right-click menu.
        /// </summary>
        internal async void ShowRibbonAndRightClickItems()
        {
            var ribbon = Globals.Ribbons.MainRibbon;
            SetSignedInControlsVisible(true);
            ribbon.EmailAddress.Label = User.EmailAddress;
            ribbon.VersionNumber.Label = "Version: " + typeof(ThisAddIn).Assembly.GetName().Version + ApplicationSettingsService.VersionAppend;

            RemoveRightClickItems();
            _tagMenu = (CommandBarPopup)Application.CommandBars["Cell"].Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            _tagMenu.Caption = "Add tag";

            foreach (var tag in await ApiService.GetTags())
            {
                var button = (CommandBarButton)_tagMenu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                button.Caption = tag.Name;
                button.Click += (CommandBarButton control, ref bool cancelDefault) => OpenTagWindow((Range)Application.Selection, control.Caption);
            }
        }

        /// <summary>
        /// Opens the tag window for the range. It is shown without blocking, because the user
        /// still selects the value and label ranges in the sheet while it is open.
        /// </summary>
        internal void OpenTagWindow(Range range, string tagName)
        {
            TagWindow = new Window
            {
                Title = tagName,
                Content = new AddTagPropertyView(range, tagName),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                Topmost = true,
            };

            TagWindow.Show();
        }

        /// <summary>
        /// Forgets the session and leaves only LOG IN on the ribbon.
        /// </summary>
        internal void Logout()
        {
            User = new User();
            DataStoreService.DeleteSettingsFile();

            SetSignedInControlsVisible(false);
            RemoveRightClickItems();
            HideTaskPane();
        }

        internal void HideTaskPane()
        {
            if (_taskPane != null)
            {
                _taskPane.Visible = false;
            }
        }

        /// <summary>
        /// Shows the pane of the type, titled like its ribbon button, in place of any open pane.
        /// </summary>
        internal void LoadTaskPane(TaskPaneType type)
        {
            var ribbon = Globals.Ribbons.MainRibbon;
            RibbonButton button;
            UIElement view;

            switch (type)
            {
                case TaskPaneType.Login:
                    button = ribbon.Login;
                    view = new LoginView { DataContext = new LoginViewModel() };
                    break;
                case TaskPaneType.GeneralData:
                    button = ribbon.AddGeneralData;
                    view = new AddGeneralDataView();
                    break;
                case TaskPaneType.Tags:
                    button = ribbon.AddTag;
                    view = new AddTagView();
                    break;
                case TaskPaneType.Linkbase:
                    button = ribbon.Linkbase;
                    view = new LinkbaseView { DataContext = new LinkbaseViewModel() };
                    break;
                case TaskPaneType.Extensions:
                    button = ribbon.Extensions;
                    view = new AddExtensionView();
                    break;
                default:
                    button = ribbon.FactProperties;
                    view = new FactPropertyView();
                    break;
            }

            if (_taskPane != null)
            {
                CustomTaskPanes.Remove(_taskPane);
            }

            var control = new System.Windows.Forms.UserControl();
            control.Controls.Add(new ElementHost { Dock = System.Windows.Forms.DockStyle.Fill, Child = view });
            _taskPane = CustomTaskPanes.Add(control, button.Label);
            _taskPane.Width = 350;
            _taskPane.Visible = true;
        }

        /// <summary>
        /// LOG IN shows only while signed out; the pane buttons, e-mail, Logout and version only
        /// while signed in.
        /// </summary>
        private static void SetSignedInControlsVisible(bool visible)
        {
            var ribbon = Globals.Ribbons.MainRibbon;
            ribbon.Login.Visible = !visible;

            foreach (var control in new RibbonControl[] { ribbon.AddGeneralData, ribbon.AddTag, ribbon.Linkbase, ribbon.Extensions, ribbon.FactProperties, ribbon.ConvertFile, ribbon.EmailAddress, ribbon.LogoutButton, ribbon.VersionNumber })
            {
                control.Visible = visible;
            }
        }

        private void RemoveRightClickItems()
        {
            _tagMenu?.Delete(true);
            _tagMenu = null;
        }
    }
}
