using LisensGen;

namespace Textpilot.Licensing
{
    /// <summary>
    /// The licence in force: its name, key and the options the key carries.
    /// </summary>
    public class LoadedLicense
    {
        public string LicenseName { get; private set; }
        public string LicenseKey { get; private set; }
        public LicenseOptions Options { get; private set; }

        public LoadedLicense(string licenseName, string licenseKey)
            : this(licenseName, licenseKey, new LisensValidator().PopulateFromLicenseKey(licenseName, licenseKey))
        {
        }

        public LoadedLicense(string licenseName, string licenseKey, LicenseOptions options)
        {
            LicenseName = licenseName;
            LicenseKey = licenseKey;
            Options = options;
        }

        /// <summary>The key checks for the name.</summary>
        public bool Valid
        {
            get { return !new LisensValidator().PopulateFromLicenseKey(LicenseName, LicenseKey).IsNullLicense(); }
        }
    }
}
