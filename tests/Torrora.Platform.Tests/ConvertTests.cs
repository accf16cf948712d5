/*
 * Runs ApiService.ConvertFile in a signed-in add-in and checks three outcomes the response can
 * carry. The first is a zip holding the uploaded workbook content. The second is validation
 * messages written to a new sheet. The third is a refusal for a user without converter permission.
 * Each test starts its own Excel and signs in through AddInHost, so the signed-in user decides
 * which outcome the API gives.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Torrora.Platform.Services;
using Xunit;

namespace Torrora.Platform.Tests
{
    public class ConvertTests
    {
        [Fact]
        public async Task ValidWorkbookGivesZipHoldingTheUpload()
        {
            var addIn = AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");
            var sheet = (Worksheet)addIn.Application.ActiveSheet;
            // Naming the sheet with the "General data" prefix avoids the missing-sheet message
            // that the next test, which leaves the name as it is, receives.
            sheet.Name = "General data ESEF";
            sheet.Range["A1"].Value = "Acme A/S";

            var response = await ApiService.ConvertFile();

            Assert.Equal("Conversion successful without errors.", response.MessageBoxText);
            using var zip = new ZipArchive(new MemoryStream(response.ZipFileToDownload));
            using var upload = new StreamReader(zip.Entries.Single().Open());
            Assert.Contains("Acme A/S", upload.ReadToEnd());
        }

        [Fact]
        public async Task ValidationMessagesGoToTheXbrlErrorsSheet()
        {
            var addIn = AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");

            var response = await ApiService.ConvertFile();

            Assert.Equal("Validation errors found during conversion. See sheet \"XBRL Errors\"", response.MessageBoxText);
            // The errors sheet is added after the existing sheets, so it is the last one.
            var errors = addIn.Application.ActiveWorkbook.Worksheets.Cast<Worksheet>().Last();
            Assert.Equal("XBRL Errors", errors.Name);
            Assert.Equal(("timestamp", "Validation message"), ((string)errors.Range["A1"].Value, (string)errors.Range["B1"].Value));
            Assert.Equal("The workbook has no \"General data\" sheet.", errors.Range["B2"].Value);
        }

        [Fact]
        public async Task UserWithoutConverterPermissionUploadsNothing()
        {
            var addIn = AddInHost.StartSignedIn("ben@example.com", "Reports-2026");

            var response = await ApiService.ConvertFile();

            Assert.Equal("You do not have the necessary permissions to convert this file.", response.MessageBoxText);
            Assert.Null(response.ZipFileToDownload);
            // Only the original sheet remains, since no errors sheet is added when permission is
            // refused.
            Assert.Equal(1, addIn.Application.ActiveWorkbook.Worksheets.Count);
        }
    }
}
