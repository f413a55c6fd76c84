/*
 * Plain data holders that pair a controller's connection settings (address, system name, login and
 * a default-credential flag) with an identifier and a name. Every property only stores and returns
 * its backing field, with no checks, so null or empty values pass through unchanged.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public class ControllerMappingValues
    {
        private string password;

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string systemIP;

        public string SystemIP
        {
            get { return systemIP; }
            set { systemIP = value; }
        }

        private string systemName;

        public string SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        private string userName;
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Starts as true, so a new instance reports default credentials as chosen until a caller
        /// clears it.
        /// </summary>
        private bool isDefaultCredentialChecked = true;
        public bool IsDefaultCredentialChecked
        {
            get { return isDefaultCredentialChecked; }
            set { isDefaultCredentialChecked = value; }
        }
    }
    public class ControllerMappingInfo
    {

        /// <summary>
        /// Created along with the holder, so the settings are non-null unless a caller assigns null
        /// through the setter.
        /// </summary>
        private ControllerMappingValues controllerMappingValue = new ControllerMappingValues();
        public ControllerMappingValues ControllerMappingValue
        {
            get { return controllerMappingValue; }
            set { controllerMappingValue = value; }
        }
        private string vcUniqueID;
        public string VcUniqueID
        {
            get { return vcUniqueID; }
            set { vcUniqueID = value; }
        }
        private string vcName;

        public string VcName
        {
            get { return vcName; }
            set { vcName = value; }
        }

    }
}
