using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Platform.Api;
using Microsoft.Office.Tools;
using Newtonsoft.Json;
using Torrora.Platform.Models;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrora.Platform.Tests
{
    /// <summary>
    /// Starts the add-in as Excel would, with the add-in's files in a folder of the test run's own.
    /// </summary>
    internal static class AddInHost
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "torrora-tests-" + Guid.NewGuid().ToString("N"));
        public static string SettingsFile => Path.Combine(DataFolder, "DorneLor", "settings.paf");

        [ModuleInitializer]
        internal static void UseOwnFolders()
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Environment.SetEnvironmentVariable("TMPDIR", DataFolder);
        }

        /// <summary>Excel with one workbook, and the add-in started in it; no session is saved unless one is given.</summary>
        public static ThisAddIn Start(User savedSession = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.Delete(SettingsFile);
            if (savedSession != null) File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(savedSession));

            var excel = new Excel.Application();
            excel.Workbooks.Add();

            return AddInRuntime.Start(excel, (factory, application) => new ThisAddIn(factory, application));
        }

        public static User ValidSession() => new User
        {
            AppId = "PartnerApp",
            Token = "header.payload.signature",
            ExpireAt = DateTime.Now.AddHours(1),
            RefreshToken = new RefreshToken { Token = "refresh", ExpireAt = DateTime.Now.AddDays(1) },
            EmailAddress = "anna@example.com"
        };

        private static readonly Lazy<Task> ApiStarted = new Lazy<Task>(ApiStandIn.StartAsync);

        /// <summary>The API stand-in, started once for the test run.</summary>
        public static void StartApi() => ApiStarted.Value.GetAwaiter().GetResult();

        /// <summary>The add-in started with the API stand-in and signed in as the stand-in's user.</summary>
        public static ThisAddIn StartSignedIn(string email, string password)
        {
            StartApi();
            var addIn = Start();
            Assert.True(Services.ApiService.AuthenticateSetAndValidateUser(new Models.DataModels.LoginRequest { Email = email, Password = password, AppId = "PartnerApp" }).GetAwaiter().GetResult());
            return addIn;
        }

        /// <summary>Waits up to ten seconds for what the add-in does after an awaited call.</summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
