// Stands in for the TurboActivate licensing library (class TurboFloatLicensing.TurboActivate). The licence
// server cannot be reached from here and no key is ever accepted: this stand-in always refuses.
namespace TurboFloatLicensing
{
    /// <summary>
    /// The licence check. Nothing is ever activated or genuine, no feature has a value and no key is
    /// accepted; what needs an activation throws a <see cref="TurboActivateException"/>.
    /// </summary>
    public class TurboActivate
    {
        private const string Refused = "The product is not activated.";

        public TurboActivate(string versionGuid, string pdetsFilename)
        {
        }

        public bool IsActivated()
        {
            return false;
        }

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDays, bool skipOffline)
        {
            return IsGenuineResult.NotGenuine;
        }

        public string GetFeatureValue(string name, string defaultValue)
        {
            return defaultValue;
        }

        public bool CheckAndSavePKey(string key, TA_Flags flags)
        {
            return false;
        }

        public void Activate(string extraData)
        {
            throw new TurboActivateException(Refused);
        }

        public void Deactivate(bool eraseKey)
        {
            throw new TurboActivateException(Refused);
        }

        public string GetPKey()
        {
            throw new TurboActivateException(Refused);
        }
    }

    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError
    }

    public enum TA_Flags
    {
        TA_SYSTEM = 1
    }
}
