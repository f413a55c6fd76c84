// Stand-in for the RobotStudio host: the licence server, which here always refuses (no licence is available).
using System;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class LicenseInformation
    {
        public DateTime ExpirationDate { get; set; }
    }

    public static partial class LicenseValidator
    {
        public static bool IsValidLicenseAvailable(string feature) { return false; }

        /// <summary>There is no licence, so there is nothing to report.</summary>
        public static void GetLicenseInformation(string feature, ref LicenseInformation information)
        {
            throw new InvalidOperationException("No licence for " + feature);
        }
    }
}
