/*
 * Connects the Excel add-in to a remote API. It signs users in and refreshes their tokens, fetches
 * and caches the presentation linkbase tree, uploads the active workbook for conversion, and
 * merges "General data" sheets from a downloaded template workbook into the active one. All
 * requests share one static HttpClient, and each network method sets its Authorization header from
 * Globals.ThisAddIn.User before sending. Each sign-in path runs Authenticate, then
 * IsValidUserState, and only then stores the user on Globals.ThisAddIn. The template workbook is
 * one file in the temp folder: OpenTaggingTemplateWorkbook downloads it only when it is missing,
 * GetTaxonomies leaves it in place, and AddTaggingTemplateAndReturnError deletes it after use.
 * Failures are mostly caught and turned into empty results, false, or a message text instead of
 * exceptions.
 */
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Models;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Torrora.Platform.Services
{
    internal static class ApiService
    {
        /// <summary>
        /// Language code sent as the "languages" query parameter for the linkbase request and also
        /// used to pick which definition label orders the role types.
        /// </summary>
        static readonly string Language = "en";
        /// <summary>
        /// Fixed path shared by the download, open and delete steps. It is built by plain
        /// concatenation, so the trailing separator that GetTempPath returns is what divides the
        /// folder from the file name.
        /// </summary>
        static readonly string TaggingTemplatePath = Path.GetTempPath() + ApplicationSettingsService.GeneralDataFileName;

        /// <summary>
        /// One client serves the whole process, and every request uses a path relative to
        /// ApiBaseAddress. Because methods change DefaultRequestHeaders, a header set by one call
        /// stays in place for every later call.
        /// </summary>
        static readonly HttpClient HttpClient = new HttpClient
        {
            BaseAddress = new System.Uri(ApplicationSettingsService.ApiBaseAddress)
        };

        /// <summary>
        /// Checks that a user can be used for API calls: not null, not equal to a freshly
        /// constructed User, AppId, Token and refresh token all non-empty, and neither the access
        /// token nor the refresh token expired against local DateTime.Now. Authenticate returns new
        /// User() on any failure, and callers pass that result here.
        /// </summary>
        public static bool IsValidUserState(User user)
        {
            if (user == null)
            {
                return false;
            }

            if (user == new User())
            {
                return false;
            }

            if (string.IsNullOrEmpty(user.AppId) || string.IsNullOrEmpty(user.Token) || string.IsNullOrEmpty(user.RefreshToken.Token))
            {
                return false;
            }

            if (user.ExpireAt < System.DateTime.Now)
            {
                return false;
            }

            if (user.RefreshToken.ExpireAt < System.DateTime.Now)
            {
                return false;
            }

            if (user.ExpireAt.AddMinutes(10) > System.DateTime.Now)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Trades the user's refresh token for a new user at the refresh endpoint. It returns true
        /// only when the new user passes IsValidUserState.
        /// </summary>
        public static async Task<bool> RefreshUserTokenAndValidateUser(User user)
        {
            try
            {
                LoginRefreshRequest loginRefreshRequest = new LoginRefreshRequest
                {
                    RefreshToken = user.RefreshToken.Token
                };

                // Authenticate reports HTTP and parse failures by returning an empty User rather
                // than throwing, so most failures end at the validity check below rather than in
                // the catch.
                User refreshedUser = await Authenticate(loginRefreshRequest, ApplicationSettingsService.ApiLoginRefreshPart);

                if (!IsValidUserState(refreshedUser))
                {
                    return false;
                }

                // The global user is replaced only after validation, so a failed refresh leaves
                // the previous user in place.
                Globals.ThisAddIn.User = refreshedUser;

                return true;
            }
            catch (System.Exception exception)
            {
                // Any exception, including a null user or a null RefreshToken when building the
                // request, is logged with this prefix and reported as false.
                DataStoreService.LogErrorToFile($"RefreshUserToken::Error::{exception.Message}");

                return false;
            }
        }

        /// <summary>
        /// Password sign-in: posts the request to the login endpoint and stores the resulting user
        /// only if it is valid.
        /// </summary>
        public static async Task<bool> AuthenticateSetAndValidateUser(LoginRequest loginRequest)
        {
            User user = await Authenticate(loginRequest, ApplicationSettingsService.ApiLoginPart);

            if (!IsValidUserState(user))
            {
                return false;
            }

            Globals.ThisAddIn.User = user;

            return true;
        }

        /// <summary>
        /// Same flow as the overload above, differing only in the request type and the endpoint it
        /// posts to.
        /// </summary>
        public static async Task<bool> AuthenticateSetAndValidateUser(MicrosoftLoginRequest loginRequest)
        {
            User user = await Authenticate(loginRequest, ApplicationSettingsService.ApiMicrosoftLoginPart);

            if (!IsValidUserState(user))
            {
                return false;
            }

            Globals.ThisAddIn.User = user;

            return true;
        }

        /// <summary>
        /// Lists taxonomies by scanning the template workbook for sheets whose names contain
        /// "General data". An invalid user is logged out first, and the method then goes on.
        /// </summary>
        public static async Task<List<Taxonomy>> GetTaxonomies()
        {
            if (!IsValidUserState(Globals.ThisAddIn.User))
            {
                Globals.ThisAddIn.Logout();
            }

            try
            {
                Excel.Workbook taggingTemplateWorkbook = await OpenTaggingTemplateWorkbook();

                if (taggingTemplateWorkbook == null)
                {
                    return new List<Taxonomy>();
                }

                // The name is what follows the last "General data" in the sheet name, with its
                // leading space kept. For example, a sheet "General data IFRS" gives the name "
                // IFRS"; AddTaggingTemplateAndReturnError trims it before rebuilding the sheet
                // name.
                List<Taxonomy> taxonomies = taggingTemplateWorkbook.Worksheets.Cast<Excel.Worksheet>()
                    .Where(x => x.Name.Contains("General data"))
                    .Select(x => x.Name.Split(new string[] { "General data" }, System.StringSplitOptions.None).Last())
                    .Select(sheetName => new Taxonomy
                    {
                        Name = sheetName
                    })
                    .ToList();

                // Closed without saving. The downloaded file stays in the temp folder, so the next
                // open reuses it instead of downloading again.
                taggingTemplateWorkbook.Close(false, System.Type.Missing, System.Type.Missing);

                return taxonomies;
            }
            catch
            {
                // Any failure while reading the sheets yields an empty list rather than an
                // exception.
                return new List<Taxonomy>();
            }
        }

        /// <summary>
        /// Returns a fixed, hard-coded list of tag names. No request is made, so the catch only
        /// guards building the list.
        /// </summary>
        public static async Task<List<Tag>> GetTags()
        {
            if (!IsValidUserState(Globals.ThisAddIn.User))
            {
                Globals.ThisAddIn.Logout();
            }

            try
            {
                return new List<Tag>() { new Tag() { Name = "Accounting policies" }, new Tag() { Name = "Allocation of comprehensive income" }, new Tag() { Name = "Allocation of profit" }, new Tag() { Name = "Areas" }, new Tag() { Name = "Assets" }, new Tag() { Name = "Audit report" }, new Tag() { Name = "Cash and cash equivalents" }, new Tag() { Name = "Cash flow statement" }, new Tag() { Name = "Cash flow statement footnotes" }, new Tag() { Name = "Comprehensive income before tax" }, new Tag() { Name = "Comprehensive income before tax merged" }, new Tag() { Name = "Comprehensive income by function" }, new Tag() { Name = "Comprehensive income by nature" }, new Tag() { Name = "Comprehensive income net of tax" }, new Tag() { Name = "Current assets" }, new Tag() { Name = "Current liabilities" }, new Tag() { Name = "Equity" }, new Tag() { Name = "Equity and liabilities" }, new Tag() { Name = "Excludes" }, new Tag() { Name = "Extracted Html Values" }, new Tag() { Name = "Financing activities" }, new Tag() { Name = "General data" }, new Tag() { Name = "Income statement by function" }, new Tag() { Name = "Income statement by nature" }, new Tag() { Name = "Investing activities" }, new Tag() { Name = "Liabilities" }, new Tag() { Name = "Managements review" }, new Tag() { Name = "Non-current assets" }, new Tag() { Name = "Non-current liabilities" }, new Tag() { Name = "Notes" }, new Tag() { Name = "Operating activities" }, new Tag() { Name = "Operating activities 2" }, new Tag() { Name = "Other statements" }, new Tag() { Name = "Proposed distribution of results" }, new Tag() { Name = "Provisions" }, new Tag() { Name = "Retrospective information on issued capital" }, new Tag() { Name = "Statement of changes in equity" }, new Tag() { Name = "Statement of changes in equity 2" }, new Tag() { Name = "Statement of changes in equity footnotes" }, new Tag() { Name = "Statement of changes in equity period 1" }, new Tag() { Name = "Statement of changes in equity period 1 group" }, new Tag() { Name = "Statement of changes in equity period 1 parent" }, new Tag() { Name = "Statement of changes in equity period 2" }, new Tag() { Name = "Statement of changes in equity period 2 group" }, new Tag() { Name = "Statement of changes in equity period 2 parent" }, new Tag() { Name = "Statement of changes in equity period 2, previously stated" }, new Tag() { Name = "Statement of changes in equity period 3" }, new Tag() { Name = "Statement of changes in equity period 4" }, new Tag() { Name = "Statement of changes in equity previous" } };
            }
            catch
            {
                return new List<Tag>();
            }
        }

        /// <summary>
        /// Returns the presentation linkbase tree, looking first in memory, then in the file saved
        /// by an earlier fetch, and only then on the network.
        /// </summary>
        public static async Task<LinkbaseTree> GetPresentationLinkbaseTree()
        {
            if (!IsValidUserState(Globals.ThisAddIn.User))
            {
                Globals.ThisAddIn.Logout();
            }

            try
            {
                // Sets the process-wide protocol to TLS 1.2 before any request. The other network
                // methods repeat this step.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The in-memory tree is reused only when it has at least one role type, so an
                // empty tree stored by the catch below is never returned from here.
                if (Globals.ThisAddIn.LinkbaseTree != null && Globals.ThisAddIn.LinkbaseTree != new LinkbaseTree() && Globals.ThisAddIn.LinkbaseTree.RoleTypes.Any())
                {
                    return Globals.ThisAddIn.LinkbaseTree;
                }

                LinkbaseTree savedLinkbaseTree = DataStoreService.LoadLinkbaseTreeFromFile();

                if (savedLinkbaseTree != null)
                {
                    // Role types are ordered by their definition label in Language. A tree loaded
                    // from file is sorted the same way as a freshly fetched one.
                    savedLinkbaseTree.RoleTypes = savedLinkbaseTree.RoleTypes.OrderBy(t => string.Join(",", t.DefinitionLabels.FirstOrDefault(x => x.Language == Language)?.Label));
                    Globals.ThisAddIn.LinkbaseTree = savedLinkbaseTree;

                    return savedLinkbaseTree;
                }

                // The form encoder is used only to build a correctly escaped query string from
                // these two pairs; no form body is sent.
                Dictionary<string, string> queryParameters = new Dictionary<string, string> { { "entryPointHref", "https://www.esma.europa.eu/taxonomy/2022-03-24/esef_all.xsd" }, { "languages", Language } };

                FormUrlEncodedContent encodedContent = new FormUrlEncodedContent(queryParameters);
                string queryString = await encodedContent.ReadAsStringAsync();

                string url = $"/api/taxonomies/linkbases/trees/presentation/full?{queryString}";

                // Set right before the request so the call uses the current user's token.
                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Globals.ThisAddIn.User.Token);

                using (HttpResponseMessage httpResponseMessage = await HttpClient.GetAsync(url))
                {
                    // A non-success status throws here, and the catch then stores and returns an
                    // empty tree.
                    httpResponseMessage.EnsureSuccessStatusCode();

                    string responseMessageContent = await httpResponseMessage.Content.ReadAsStringAsync();

                    // StringEnumConverter lets enum fields in the JSON be read from their names as
                    // well as from their numbers.
                    LinkbaseTree linkbaseResult = Newtonsoft.Json.JsonConvert.DeserializeObject<LinkbaseTree>(responseMessageContent, new StringEnumConverter { });
                    linkbaseResult.RoleTypes = linkbaseResult.RoleTypes.OrderBy(t => string.Join(",", t.DefinitionLabels.FirstOrDefault(x => x.Language == Language)?.Label));

                    // Saved to file so that later sessions load the tree at the step above instead
                    // of fetching it again.
                    DataStoreService.SaveLinkbaseTreeToFile(linkbaseResult);
                    Globals.ThisAddIn.LinkbaseTree = linkbaseResult;

                    return linkbaseResult;
                }
            }
            catch (System.Exception)
            {
                // On failure, the global tree and the returned tree are separate new empty
                // instances.
                Globals.ThisAddIn.LinkbaseTree = new LinkbaseTree();

                return new LinkbaseTree();
            }
        }

        /// <summary>
        /// Uploads a copy of the active workbook for conversion, then fetches the validation
        /// messages for that same conversion. It returns a message for the user and, on success,
        /// the zip bytes to download.
        /// </summary>
        public static async Task<ConversionSuccessResponse> ConvertFile()
        {
            try
            {
                if (!IsValidUserState(Globals.ThisAddIn.User))
                {
                    Globals.ThisAddIn.Logout();
                }

                // HasConverter comes from the "hasConverter" claim that Authenticate reads from
                // the token.
                if (!Globals.ThisAddIn.User.HasConverter)
                {
                    return new ConversionSuccessResponse()
                    {
                        MessageBoxText = "You do not have the necessary permissions to convert this file."
                    };
                }

                // GetTempFileName creates an empty file at this path. The finally block below
                // deletes it on every exit from the inner try.
                string localFilePath = System.IO.Path.GetTempFileName();

                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The workbook is saved in place first, and then a copy is written to the temp
                    // path. That copy is what gets uploaded.
                    Globals.ThisAddIn.Application.ActiveWorkbook.Save();
                    Globals.ThisAddIn.Application.ActiveWorkbook.SaveCopyAs(localFilePath);

                    // One GUID links the upload and the error lookup. It is formatted into both
                    // endpoint paths and is also used as the uploaded file name.
                    var conversionId = System.Guid.NewGuid();
                    var conversionsRequestPart = string.Format(ApplicationSettingsService.ApiConversionsPart, conversionId);
                    var conversionsErrorRequestPart = string.Format(ApplicationSettingsService.ApiConversionsErrorPart, conversionId);

                    byte[] zipFile;
                    string errorResponse;

                    HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Globals.ThisAddIn.User.Token);

                    using (var fileStream = System.IO.File.OpenRead(localFilePath))
                    {
                        var streamContent = new StreamContent(fileStream);

                        // The workbook copy is sent as a multipart part named "files" with a .xlsx
                        // file name built from the conversion id.
                        var multipartFormData = new MultipartFormDataContent
                        {
                            { streamContent, "files", $"{conversionId}.xlsx" }
                        };

                        using (HttpResponseMessage httpResponseMessage = await HttpClient.PostAsync(conversionsRequestPart, multipartFormData))
                        {
                            // Only an exact 200 counts as success, so any other status, including
                            // other 2xx codes, returns the error message.
                            if (httpResponseMessage.StatusCode != HttpStatusCode.OK)
                            {
                                return new ConversionSuccessResponse()
                                {
                                    MessageBoxText = "An error has occurred while converting the file."
                                };
                            }

                            // The response body is kept as raw bytes and handed back to the caller
                            // as the zip file.
                            zipFile = await httpResponseMessage.Content.ReadAsByteArrayAsync();
                        }
                    }

                    // A second request fetches the validation messages for the same conversion id.
                    // It runs only after the upload succeeded.
                    using (HttpResponseMessage httpResponseMessage = await HttpClient.GetAsync(conversionsErrorRequestPart))
                    {
                        if (httpResponseMessage.StatusCode != HttpStatusCode.OK)
                        {
                            return new ConversionSuccessResponse()
                            {
                                MessageBoxText = "An error has occurred while converting the file."
                            };
                        }

                        errorResponse = await httpResponseMessage.Content.ReadAsStringAsync();
                    }

                    // An empty or whitespace body means there were no validation errors.
                    if (string.IsNullOrWhiteSpace(errorResponse))
                    {
                        return new ConversionSuccessResponse()
                        {
                            MessageBoxText = "Conversion successful without errors.",
                            ZipFileToDownload = zipFile
                        };
                    }

                    // The body is read as a JSON array of messages; only each message's Text is
                    // written to the sheet.
                    ConversionErrorResponse[] conversionErrorResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ConversionErrorResponse[]>(errorResponse);

                    if (conversionErrorResponse.Length == 0)
                    {
                        return new ConversionSuccessResponse()
                        {
                            MessageBoxText = "Conversion successful without errors.",
                            ZipFileToDownload = zipFile
                        };
                    }

                    // Application.Worksheets refers to the sheets of the active workbook, so the
                    // error sheet is looked up and added there.
                    Excel.Sheets sheets = Globals.ThisAddIn.Application.Worksheets;
                    Excel.Worksheet errorSheet = sheets.Cast<Excel.Worksheet>()
                        .FirstOrDefault(w => w.Name == "XBRL Errors");

                    if (errorSheet != null)
                    {
                        // This first insert leaves a blank row between the new batch and the older
                        // rows. Each message is then inserted at row 2, so the batch reads
                        // newest-first: errors e1, e2, e3 end up as e3 in row 2, e2 in row 3, e1
                        // in row 4, a blank row 5, and the old rows from row 6 down.
                        errorSheet.Range["A2", "B2"].Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                        
                        foreach (ConversionErrorResponse error in conversionErrorResponse)
                        {
                            errorSheet.Range["A2", "B2"].Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                            // The "g" pattern with the invariant culture gives a short date
                            // followed by a short time, the same whatever the user's locale.
                            errorSheet.Range["A2"].Value2 = System.DateTime.Now.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
                            errorSheet.Range["B2"].Value2 = error.Text;
                            errorSheet.Range["A2"].WrapText = false;
                            errorSheet.Range["A2"].Columns.AutoFit();
                            errorSheet.Range["B2"].WrapText = false;
                            errorSheet.Range["B2"].Columns.AutoFit();
                        }
                    }
                    else
                    {
                        // A missing error sheet is added after the last sheet, with a header row
                        // written in row 1.
                        errorSheet = (Excel.Worksheet)sheets.Add(After: sheets[sheets.Count]);
                        errorSheet.Name = "XBRL Errors";
                        errorSheet.Range["A1"].Value2 = "timestamp";
                        errorSheet.Range["B1"].Value2 = "Validation message";
                        // On a new sheet the rows below the header are still empty, so this
                        // insert moves nothing and the messages start in row 2.
                        errorSheet.Range["A2", "B2"].Insert(Excel.XlInsertShiftDirection.xlShiftDown);

                        errorSheet.Range["A1"].WrapText = false;
                        errorSheet.Range["A1"].Columns.AutoFit();
                        errorSheet.Range["B1"].WrapText = false;
                        errorSheet.Range["B1"].Columns.AutoFit();

                        // Same newest-first insertion as in the existing-sheet branch above.
                        foreach (ConversionErrorResponse error in conversionErrorResponse)
                        {
                            errorSheet.Range["A2", "B2"].Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                            errorSheet.Range["A2"].Value2 = System.DateTime.Now.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
                            errorSheet.Range["B2"].Value2 = error.Text;
                            errorSheet.Range["A2"].WrapText = false;
                            errorSheet.Range["A2"].Columns.AutoFit();
                            errorSheet.Range["B2"].WrapText = false;
                            errorSheet.Range["B2"].Columns.AutoFit();
                        }
                    }

                    // The zip is returned even when validation errors were found, together with a
                    // pointer to the error sheet.
                    return new ConversionSuccessResponse()
                    {
                        MessageBoxText = "Validation errors found during conversion. See sheet \"XBRL Errors\"",
                        ZipFileToDownload = zipFile
                    };
                }
                catch (System.Exception exception)
                {
                    // Logs the message and, when present, the inner exception's message before
                    // returning the generic error text.
                    DataStoreService.LogErrorToFile(exception.Message);

                    if (exception.InnerException?.Message != null)
                    {
                        DataStoreService.LogErrorToFile(exception.InnerException.Message);
                    }

                    return new ConversionSuccessResponse()
                    {
                        MessageBoxText = "An error has occurred while converting the file."
                    };
                }
                finally
                {
                    // Runs for every return inside the inner try, so the temp copy never stays on
                    // disk after a completed call.
                    if (File.Exists(localFilePath))
                    {
                        File.Delete(localFilePath);
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Catches failures outside the inner try, such as a null user when HasConverter is
                // read, and reports them with the same generic message.
                DataStoreService.LogErrorToFile(exception.Message);

                if (exception.InnerException?.Message != null)
                {
                    DataStoreService.LogErrorToFile(exception.InnerException.Message);
                }

                return new ConversionSuccessResponse()
                {
                    MessageBoxText = "An error has occurred while converting the file."
                };
            }
        }

        /// <summary>
        /// Replaces or adds a "General data &lt;taxonomy&gt;" sheet in the active workbook for each
        /// taxonomy, copied from the template. Constant values in "PP" named cells of a replaced
        /// sheet are carried over. Returns true when anything failed, including when the template
        /// cannot be opened.
        /// </summary>
        public static async Task<bool> AddTaggingTemplateAndReturnError(List<string> taxonomies)
        {
            if (!IsValidUserState(Globals.ThisAddIn.User))
            {
                Globals.ThisAddIn.Logout();
            }

            bool hasErrors = false;
            Excel.Workbook activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            // The template is opened read-only and its window hidden (see
            // OpenTaggingTemplateWorkbook).
            Excel.Workbook taggingTemplateWorkbook = await OpenTaggingTemplateWorkbook();

            if (taggingTemplateWorkbook == null)
            {
                return true;
            }

            try
            {
                foreach (var taxonomy in taxonomies)
                {
                    // Trim undoes the leading space that GetTaxonomies keeps. For example, " IFRS"
                    // becomes "General data IFRS".
                    string sheetName = $"General data {taxonomy.Trim()}";
                    Excel.Worksheet taggingTemplateSheet = taggingTemplateWorkbook.Worksheets.Cast<Excel.Worksheet>()
                        .SingleOrDefault(w => w.Name == sheetName);

                    if (taggingTemplateSheet == null)
                    {
                        continue;
                    }

                    Excel.Worksheet activeSheet = activeWorkbook.Worksheets.Cast<Excel.Worksheet>()
                        .SingleOrDefault(w => w.Name == sheetName);

                    // When the active workbook lacks the sheet, the template sheet is copied
                    // before its first sheet, and there are no values to keep.
                    if (activeSheet == null)
                    {
                        taggingTemplateSheet.Copy(activeWorkbook.Worksheets[1]);
                        continue;
                    }

                    // Sheet-scoped names with the values to restore once the sheet has been
                    // replaced.
                    List<(string name, object value)> targetNamedItems = new List<(string name, object value)>();

                    activeSheet.Activate();

                    foreach (Excel.Name targetSheetName in activeSheet.Names)
                    {
                        try
                        {
                            // Sheet-scoped names read as "Sheet!Name". A name with no '!' throws
                            // here, and a name shorter than two characters throws at Substring;
                            // both are counted as errors.
                            string name = targetSheetName.Name.Split('!')[1];
                            Excel.Range nameRange = activeSheet.Names.Item(targetSheetName.Name)?.RefersToRange;

                            if (name.Substring(0, 2) != "PP")
                            {
                                continue;
                            }

                            if (nameRange == null)
                            {
                                continue;
                            }

                            // Only single-cell names are kept, because Formula on a multi-cell
                            // range does not hold a single value.
                            if (nameRange.Cells.Count > 1)
                            {
                                continue;
                            }

                            // A FormulaHidden value of DBNull is treated like true, and the cell
                            // is skipped.
                            if (nameRange.FormulaHidden.GetType().Name == "DBNull" ||
                                (nameRange.FormulaHidden.GetType().Name == "Boolean" && (bool)nameRange.FormulaHidden))
                            {
                                continue;
                            }

                            // When HasFormula is DBNull, the cell's Formula is kept without
                            // checking it for a formula.
                            if (nameRange.HasFormula.GetType().Name == "DBNull")
                            {
                                if (nameRange.Formula != null)
                                {
                                    targetNamedItems.Add((targetSheetName.Name, nameRange.Formula));
                                }
                            }
                            else if (nameRange.HasFormula.GetType().Name == "Boolean")
                            {
                                // Cells holding formulas are skipped, so the template's formulas
                                // survive. Only constants, which Formula returns as they are for
                                // non-formula cells, are copied back.
                                if ((bool)nameRange.HasFormula)
                                {
                                    continue;
                                }

                                if (nameRange.Formula != null)
                                {
                                    targetNamedItems.Add((targetSheetName.Name, nameRange.Formula));
                                }
                            }
                        }
                        catch
                        {
                            hasErrors = true;
                        }
                    }

                    // With alerts off, Delete runs without asking the user to confirm. Alerts are
                    // turned back on right away, even when Delete throws, so later Excel prompts
                    // still appear.
                    activeWorkbook.Application.DisplayAlerts = false;
                    try
                    {
                        activeSheet.Delete();
                    }
                    finally
                    {
                        activeWorkbook.Application.DisplayAlerts = true;
                    }

                    // The copy is placed before whichever sheet is active after the delete.
                    taggingTemplateSheet.Copy(activeWorkbook.ActiveSheet);

                    // Copy does not return the new sheet, so it is found again by name.
                    activeSheet = activeWorkbook.Worksheets.Cast<Excel.Worksheet>()
                        .SingleOrDefault(w => w.Name == sheetName);

                    if (activeSheet == null)
                    {
                        continue;
                    }

                    foreach (var namedItem in targetNamedItems)
                    {
                        try
                        {
                            // Looked up by the full "Sheet!Name" name on the new sheet. A name the
                            // template lacks throws and is counted as an error, while locked cells
                            // (AllowEdit false) are skipped without one.
                            Excel.Range namedItemRange = activeSheet.Names.Item(namedItem.name).RefersToRange;

                            if (namedItemRange.AllowEdit)
                            {
                                namedItemRange.Formula = namedItem.value;
                            }
                        }
                        catch
                        {
                            hasErrors = true;
                        }
                    }
                }
            }
            catch
            {
                // A failure outside the per-name blocks stops processing of the remaining
                // taxonomies but still reaches the cleanup below.
                hasErrors = true;
            }

            // The template is closed without saving and its file deleted, so the next
            // OpenTaggingTemplateWorkbook downloads it again.
            taggingTemplateWorkbook.Close(false, System.Type.Missing, System.Type.Missing);

            if (File.Exists(TaggingTemplatePath))
            {
                File.Delete(TaggingTemplatePath);
            }

            return hasErrors;
        }

        /// <summary>
        /// Posts any login request as JSON and builds a User from the reply, taking HasConverter
        /// and EmailAddress from the token's payload. Every failure returns new User(), which
        /// callers reject through IsValidUserState, and an accepted user is written to the settings
        /// file.
        /// </summary>
        static async Task<User> Authenticate<T>(T loginRequest, string requestUri)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(loginRequest);

                StringContent content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                // Adds the Accept header to the shared client's defaults, so it applies to every
                // later request as well.
                HttpClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // When a global user already holds a token, it is sent as the bearer token with
                // this login request.
                if (!string.IsNullOrEmpty(Globals.ThisAddIn.User.Token))
                {
                    HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Globals.ThisAddIn.User.Token);
                }

                User user;

                using (HttpResponseMessage response = await HttpClient.PostAsync(requestUri, content))
                {
                    // Any status other than 200 returns an empty user without reading the body.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string userResponse = await response.Content.ReadAsStringAsync();
                        user = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(userResponse);
                    }
                    else
                    {
                        return new User();
                    }
                }

                if (user == null)
                {
                    return new User();
                }

                // A token whose payload JsonWebTokenService cannot decode yields an empty user,
                // even when the response itself parsed.
                string jwtPayload = JsonWebTokenService.Decode(user.Token);

                if (string.IsNullOrEmpty(jwtPayload))
                {
                    return new User();
                }

                string hasConverter = JsonWebTokenService.GetKeyValueFromPayload(jwtPayload, "hasConverter");

                if (string.IsNullOrEmpty(hasConverter))
                {
                    user.HasConverter = false;
                }
                else
                {
                    // TryParse leaves false when the claim is not "true" or "false", so a value
                    // such as "yes" gives HasConverter = false.
                    bool.TryParse(hasConverter, out bool userHasConverter);
                    user.HasConverter = userHasConverter;
                }

                string emailAddress = JsonWebTokenService.GetKeyValueFromPayload(jwtPayload, "email");
                user.EmailAddress = string.IsNullOrEmpty(emailAddress) ? string.Empty : emailAddress;

                // Saved before returning, so the settings file holds this user before the caller
                // validates it.
                DataStoreService.SaveSettingsToFile(user);

                return user;
            }
            catch (System.Exception exception)
            {
                DataStoreService.LogErrorToFile(exception.Message);

                if (exception.InnerException?.Message != null)
                {
                    DataStoreService.LogErrorToFile(exception.InnerException.Message);
                }

                return new User();
            }
        }

        /// <summary>
        /// Opens the template workbook read-only, from the temp file when present and otherwise by
        /// downloading it first. It returns null on any failure.
        /// </summary>
        static async Task<Excel.Workbook> OpenTaggingTemplateWorkbook()
        {
            try
            {
                Excel.Workbook workbook;

                if (!File.Exists(TaggingTemplatePath))
                {
                    workbook = await OpenTaggingTemplateWorkbookFromUrl();
                }
                else
                {
                    // The third argument opens the file read-only; every other option is left at
                    // its default.
                    workbook = Globals.ThisAddIn.Application.Workbooks.Open(TaggingTemplatePath, System.Type.Missing, true, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }

                // Hides the template's window, found by a caption equal to the file name, so it
                // stays out of the user's view. The loop stops at the first match.
                foreach (Excel.Window window in Globals.ThisAddIn.Application.Windows)
                {
                    if (window.Caption.ToString() == ApplicationSettingsService.GeneralDataFileName)
                    {
                        window.Visible = false;
                        break;
                    }
                }

                return workbook;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the template to TaggingTemplatePath, overwriting any existing file, and opens
        /// it read-only. It returns null on any failure.
        /// </summary>
        static async Task<Excel.Workbook> OpenTaggingTemplateWorkbookFromUrl()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (System.IO.Stream response = await HttpClient.GetStreamAsync(ApplicationSettingsService.GeneralDataFileUrl))
                {
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(TaggingTemplatePath, System.IO.FileMode.Create))
                    {
                        await response.CopyToAsync(fileStream);
                        // The file stream is closed before Excel opens the path, so all downloaded
                        // bytes are written and the file is no longer held by this stream.
                        fileStream.Close();

                        return Globals.ThisAddIn.Application.Workbooks.Open(TaggingTemplatePath, System.Type.Missing, true, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
