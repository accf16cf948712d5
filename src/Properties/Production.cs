namespace Torrora.Platform.Properties
{
    /// <summary>
    /// The production environment's settings, which point at the API stand-in on this machine.
    /// </summary>
    internal sealed class Production
    {
        public static Production Default { get; } = new Production();

        public string ApiBaseAddress => "http://localhost:5217/";
        public string Tenant => "common";
        public string ClientId => "torrora-excel-addin";
        public string RedirectUri => "http://localhost:5217/signin-microsoft";
        public string VersionAppend => "";
    }
}
