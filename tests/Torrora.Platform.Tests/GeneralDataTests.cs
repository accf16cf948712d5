/*
 * Tests ApiService reading taxonomy names from the template's sheets and adding a tagging template
 * sheet to the active workbook. A first call inserts "General data " plus the trimmed name as the
 * first sheet. A second call swaps in a new sheet: it keeps the value typed in B2, while B4 and B6
 * get the template's formula and value back. A true return value means failure, and after a
 * failure Excel alerts are on again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Torrora.Platform.Services;
using Xunit;

namespace Torrora.Platform.Tests
{
    public class GeneralDataTests
    {
        private static readonly string TemplateCopy = Path.GetTempPath() + "tagging-template.xlsx";

        [Fact]
        public async Task TaxonomiesComeFromTheTemplateSheets()
        {
            AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");

            var taxonomies = await ApiService.GetTaxonomies();

            // Trim makes the check ignore spaces around the names, and the expected order is the
            // order of the template sheets.
            Assert.Equal(new[] { "ESEF", "DK-GAAP" }, taxonomies.Select(t => t.Name.Trim()));
        }

        [Fact]
        public async Task TemplateSheetIsAddedFirstThenReplacedKeepingTypedValues()
        {
            var addIn = AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");
            var workbook = addIn.Application.ActiveWorkbook;

            // False means no error, and the leading space in the name is dropped, as the sheet
            // name shows.
            Assert.False(await ApiService.AddTaggingTemplateAndReturnError(new List<string> { " ESEF" }));
            Assert.Equal(new[] { "General data ESEF", "Sheet1" }, workbook.Worksheets.Cast<Worksheet>().Select(s => s.Name));

            var sheet = workbook.Worksheets[1];
            sheet.Range["B2"].Value = "Acme A/S";
            sheet.Range["B4"].Formula = "=\"typed over\"";
            sheet.Range["B6"].Value = "changed.xsd";

            Assert.False(await ApiService.AddTaggingTemplateAndReturnError(new List<string> { "ESEF" }));

            var replaced = workbook.Worksheets[1];
            Assert.Equal(2, workbook.Worksheets.Count);
            // A new sheet object takes the old one's place instead of the old one being edited.
            Assert.NotSame(sheet, replaced);
            Assert.Equal("Acme A/S", replaced.Range["B2"].Value);
            Assert.Equal("=B2&\" annual financial report\"", replaced.Range["B4"].Formula);
            Assert.Equal("esef_all.xsd", replaced.Range["B6"].Value);
            Assert.False(File.Exists(TemplateCopy));
        }

        [Fact]
        public async Task AlertsComeBackWhenTheOldSheetCannotBeDeleted()
        {
            var addIn = AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");
            var workbook = addIn.Application.ActiveWorkbook;
            Assert.False(await ApiService.AddTaggingTemplateAndReturnError(new List<string> { "ESEF" }));
            // This leaves the template sheet as the workbook's only sheet, and Excel will not
            // delete a workbook's last sheet, so the replacement cannot remove it.
            workbook.Worksheets[2].Delete();

            Assert.True(await ApiService.AddTaggingTemplateAndReturnError(new List<string> { "ESEF" }));
            Assert.True(addIn.Application.DisplayAlerts);
        }

        [Fact]
        public async Task TemplateThatCannotBeOpenedIsAnError()
        {
            AddInHost.StartSignedIn("anna@example.com", "Tagging-2026");
            // A file that is not a workbook at the template copy path makes opening the template
            // fail.
            File.WriteAllText(TemplateCopy, "not a workbook");

            try
            {
                Assert.True(await ApiService.AddTaggingTemplateAndReturnError(new List<string> { "ESEF" }));
            }
            finally
            {
                // The file is deleted in finally so later tests do not find the broken file.
                File.Delete(TemplateCopy);
            }
        }
    }
}
