using Microsoft.Win32;
using System.Resources;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    class ResManager
    {
        static ResourceManager _rm = Properties.Resources.ResourceManager;

        public ResManager()
        {
        }

        public static string GetString(string keyName, string DefaultString)
        {
            try
            {
                return _rm.GetString(keyName) ?? DefaultString;
            }
            catch (MissingManifestResourceException)
            {
                return DefaultString;
            }
        }

        public static string GetString(string keyName)
        {
            return GetString(keyName, keyName);
        }
    }
}
