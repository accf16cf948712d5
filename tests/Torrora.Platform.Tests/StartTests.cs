/*
 * Checks what the ribbon and the Cell context menu show in each sign-in state. With no saved
 * session only Login appears. With a valid saved session the pane buttons, email, version and an
 * "Add tag" popup appear, until Logout reverses all of it and deletes the settings file. Shown
 * reads the current state fresh, so it is called again after logout.
 */
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Torrora.Platform.Ribbon;
using Xunit;

namespace Torrora.Platform.Tests
{
    public class StartTests
    {
        private static RibbonShown Shown(ThisAddIn addIn)
        {
            var ribbon = Globals.Ribbons.MainRibbon;
            var cellMenu = addIn.Application.CommandBars["Cell"].Controls.Cast<CommandBarControl>();
            // SingleOrDefault gives null when the Add tag popup is absent, which is what the
            // signed-out checks expect, and it would throw if two popups had that caption.
            var tagMenu = cellMenu.OfType<CommandBarPopup>().SingleOrDefault(c => c.Caption == "Add tag");
            return new RibbonShown(ribbon, tagMenu);
        }

        private record RibbonShown(MainRibbon Ribbon, CommandBarPopup TagMenu)
        {
            /// <summary>
            /// Visibility of the six pane buttons, in a fixed order, so Assert.All can check them
            /// together.
            /// </summary>
            public bool[] PaneButtons => new[] { Ribbon.AddGeneralData, Ribbon.AddTag, Ribbon.Linkbase, Ribbon.Extensions, Ribbon.FactProperties, Ribbon.ConvertFile }.Select(b => b.Visible).ToArray();
        }

        [Fact]
        public void WithoutSavedSessionOnlyLogInIsShown()
        {
            var shown = Shown(AddInHost.Start());

            Assert.True(shown.Ribbon.Login.Visible);
            Assert.All(shown.PaneButtons, Assert.False);
            Assert.False(shown.Ribbon.EmailAddress.Visible || shown.Ribbon.LogoutButton.Visible || shown.Ribbon.VersionNumber.Visible);
            Assert.Null(shown.TagMenu);
        }

        [Fact]
        public void SavedValidSessionShowsRibbonAndTagItemsUntilLogout()
        {
            var addIn = AddInHost.Start(AddInHost.ValidSession());
            var shown = Shown(addIn);

            Assert.False(shown.Ribbon.Login.Visible);
            Assert.All(shown.PaneButtons, Assert.True);
            Assert.True(shown.Ribbon.EmailAddress.Visible && shown.Ribbon.LogoutButton.Visible && shown.Ribbon.VersionNumber.Visible);
            Assert.Equal("anna@example.com", shown.Ribbon.EmailAddress.Label);
            Assert.Equal("Version: 1.0.0.0", shown.Ribbon.VersionNumber.Label);
            // The popup holds tag items, one of them captioned Assets.
            Assert.Contains("Assets", shown.TagMenu.Controls.Cast<CommandBarControl>().Select(c => c.Caption));

            shown.Ribbon.LogoutButton.PerformClick();
            shown = Shown(addIn);

            Assert.True(shown.Ribbon.Login.Visible);
            Assert.All(shown.PaneButtons, Assert.False);
            Assert.False(shown.Ribbon.EmailAddress.Visible || shown.Ribbon.LogoutButton.Visible || shown.Ribbon.VersionNumber.Visible);
            Assert.Null(shown.TagMenu);
            Assert.False(File.Exists(AddInHost.SettingsFile));
        }
    }
}
