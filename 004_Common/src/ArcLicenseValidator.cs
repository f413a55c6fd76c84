using System;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{

    /// <summary>
    /// This class is LicenseValidator wrapper class specifically for RobotStudio Arcing
    /// </summary>
    public class ArcLicenseValidator
    {
        /// <summary>
        /// Expiration date of the valid license.
        /// </summary>
        static private string _expirationDate = string.Empty;
        /// <summary>
        /// This version text is only passed on as the Version argument, which is used in the log
        /// message and not in the license check.
        /// </summary>
        static private string cLicenseVersionNumber = "2008";

        /// <summary>
        /// Get license expiration date
        /// </summary>
        public static string GetLicenseValidDate()
        {
            // IsLicenseValid refreshes _expirationDate when a license is found. On failure,
            // including any exception it swallows, the cached text is replaced by the message
            // below.
            if (!IsLicenseValid("Arcing_PowerPac", cLicenseVersionNumber))
            {
                _expirationDate = "No License found";
            }

            return _expirationDate;
        }

        /// <summary>
        /// Validate license base or extended license
        /// </summary>
        /// <param name="feature">normally "Arcing_PowerPac"</param>
        /// <param name="Version">normally "2008" </param>
        public static bool IsLicenseValid(string feature, string Version)
        {
            try
            {
                LicenseInformation licInfo = new LicenseInformation();
                bool licValid = LicenseValidator.IsValidLicenseAvailable(feature);
                if (licValid)
                {
                    LicenseValidator.GetLicenseInformation(feature, ref licInfo);
                    // The date is cached only when the check succeeds, so a failed check leaves
                    // the previous value in place.
                    _expirationDate = licInfo.ExpirationDate.ToShortDateString();
                }
                else
                {
                    Helper.OutputLog(LogMessageSeverity.Information, "Did Not find license: " + feature + " : " + Version);
                }

                return licValid;
            }
            catch
            {
                // Any exception, from the check or from reading license information, counts as no
                // license and leaves _expirationDate unchanged.
                return false;
            }
        }

        /// <summary>
        /// Clears the cached license expiration date
        /// </summary>
        public static void LicenseRelease(string feature)
        {
            try
            {
                _expirationDate = string.Empty;
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }
    }
}
