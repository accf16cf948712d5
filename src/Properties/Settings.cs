namespace Torrora.Platform.Properties
{
    /// <summary>
    /// Settings shared by both environments. Every address points at the API stand-in
    /// (stubs/Api) on this machine.
    /// </summary>
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string GeneralDataFileUrl => "http://localhost:5217/files/tagging-template.xlsx";
        public string ApiLoginPart => "api/users/login";
        public string ApiLoginRefreshPart => "api/users/login/refresh";
        public string ApiMicrosoftLoginPart => "api/users/login/microsoft";
        public string ApiConversionsPart => "api/conversions/{0}";
        public string ApiConversionsErrorPart => "api/conversions/{0}/errors";
        public string GeneralDataFileName => "tagging-template.xlsx";
        public string WorkbookPassword => "";
        public string MicrosoftLoginUrl => "http://localhost:5217/{0}/oauth2/v2.0/authorize?";
        public string MicrosoftLoginClientId => "client_id={0}";
        public string MicrosoftLoginResponseType => "&response_type=code";
        public string MicrosoftLoginRedirectUri => "&redirect_uri=";
        public string MicrosoftLoginResponseMode => "&response_mode=query";
        public string MicrosoftLoginScope => "&scope=openid%20email";
        public string MicrosoftLoginState => "&state=";
        public string MicrosoftLoginCodeChallenge => "&code_challenge_method=plain&code_challenge=";
        public string ForgotPasswordUrl => "http://localhost:5217/forgot-password";
        public string SignUpUrl => "http://localhost:5217/sign-up";
    }
}
