/*
 * Copies configuration values into public static fields so the rest of the add-in can read them in
 * one place. Load has to run before any field is read, because until then every field is null.
 * Most values come from the shared Settings. The API base address, tenant, client id, redirect URI
 * and version suffix come from the Staging settings when a debugger is attached, and from
 * Production otherwise.
 */
using System.Diagnostics;
using Torrora.Platform.Properties;

namespace Torrora.Platform.Services
{
    internal class ApplicationSettingsService
    {
        /// <summary>
        /// These fields are public and writable, so any code can change them after Load, and a
        /// change holds until Load runs again.
        /// </summary>
        public static string GeneralDataFileUrl;
        public static string ApiBaseAddress;
        public static string ApiLoginPart;
        public static string ApiLoginRefreshPart;
        public static string ApiMicrosoftLoginPart;
        public static string ApiConversionsPart;
        public static string ApiConversionsErrorPart;
        public static string GeneralDataFileName;
        public static string WorkbookPassword;
        public static string Tenant;
        public static string ClientId;
        public static string RedirectUri;
        public static string MicrosoftLoginUrl;
        public static string MicrosoftLoginClientId;
        public static string MicrosoftLoginResponseType;
        public static string MicrosoftLoginRedirectUri;
        public static string MicrosoftLoginResponseMode;
        public static string MicrosoftLoginScope;
        public static string MicrosoftLoginState;
        public static string MicrosoftLoginCodeChallenge;
        public static string VersionAppend;
        public static string ForgotPasswordUrl;
        public static string SignUpUrl;

        /// <summary>
        /// Assigns every field of the class, so calling Load again overwrites any value changed
        /// since the last call.
        /// </summary>
        public static void Load()
        {
            GeneralDataFileUrl = Settings.Default.GeneralDataFileUrl;
            ApiLoginPart = Settings.Default.ApiLoginPart;
            ApiLoginRefreshPart = Settings.Default.ApiLoginRefreshPart;
            ApiMicrosoftLoginPart = Settings.Default.ApiMicrosoftLoginPart;
            ApiConversionsPart = Settings.Default.ApiConversionsPart;
            ApiConversionsErrorPart = Settings.Default.ApiConversionsErrorPart;
            GeneralDataFileName = Settings.Default.GeneralDataFileName;
            WorkbookPassword = Settings.Default.WorkbookPassword;
            MicrosoftLoginUrl = Settings.Default.MicrosoftLoginUrl;
            MicrosoftLoginClientId = Settings.Default.MicrosoftLoginClientId;
            MicrosoftLoginResponseType = Settings.Default.MicrosoftLoginResponseType;
            MicrosoftLoginRedirectUri = Settings.Default.MicrosoftLoginRedirectUri;
            MicrosoftLoginResponseMode = Settings.Default.MicrosoftLoginResponseMode;
            MicrosoftLoginScope = Settings.Default.MicrosoftLoginScope;
            MicrosoftLoginState = Settings.Default.MicrosoftLoginState;
            MicrosoftLoginCodeChallenge = Settings.Default.MicrosoftLoginCodeChallenge;
            ForgotPasswordUrl = Settings.Default.ForgotPasswordUrl;
            SignUpUrl = Settings.Default.SignUpUrl;

            // Debugger.IsAttached is checked only while Load runs, so attaching a debugger
            // afterwards keeps the Production values until Load is called again.
            if (Debugger.IsAttached)
            {
                //Staging
                ApiBaseAddress = Properties.Staging.Default.ApiBaseAddress;
                // The staging and production branches set the same five fields, so every field is
                // assigned whichever branch runs.
                Tenant = Properties.Staging.Default.Tenant;
                ClientId = Properties.Staging.Default.ClientId;
                RedirectUri = Properties.Staging.Default.RedirectUri;
                VersionAppend = Properties.Staging.Default.VersionAppend;
            }
            else
            {
                //Production
                ApiBaseAddress = Properties.Production.Default.ApiBaseAddress;
                Tenant = Properties.Production.Default.Tenant;
                ClientId = Properties.Production.Default.ClientId;
                RedirectUri = Properties.Production.Default.RedirectUri;
                VersionAppend = Properties.Production.Default.VersionAppend;
            }
        }
    }
}
