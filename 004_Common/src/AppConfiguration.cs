using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Provide special access to shared files related to our product.
    /// </summary>
    /// <remarks>
    /// This class controls locations and naming for the files that belong to your product.
    /// Individual files may have a localized version. Call <see cref="FindLocalizedFile(string)"/>
    /// to get the path to a file in the users choice of language.
    /// </remarks>
    public static class AppConfiguration
    {
        private const string m_relativeLocation = @"DRAVEVIO\RobotStudio\";
        private const string m_arcRelativeLocation = @"DRAVEVIO\ArcWelding\";
        private const string m_registryHive = @"SOFTWARE\DRAVEVIO\Robotics IT\Applications\RobotStudio 6.0";

        static string m_productLocalAppData;
        static string m_productCommonAppData;
        static string m_productArcCommonAppData;

        /// <summary> This is the DRAVEVIO Library directory.
        /// 
        /// This property returns the folder where for example the robots can be found
        /// by the GetRobotInstance call.
        /// </summary>
        static string m_dravevioLibraryDir;
        static string m_userRobotStudioDir;
        static string m_dataDirectory;
        static string m_simulationRecordingsDirectory;

        static FeatureLevel m_featureLevel = FeatureLevel.Free;
        static bool m_internalUse = false;
        static DateTime m_buildDate = DateTime.MinValue;
        static bool m_InitProjectFolder = true;

        /// <summary> Backslash path separator </summary>
        public static char cBackSlash = '\\';

        /// <summary> Name of the supported generic data list document </summary>
        public static string SupportedGenDataListDocName { get; set; } = "SupportedGenDataList.xml";

        static AppConfiguration()
        {
            // Set application location fields
            m_productLocalAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m_relativeLocation);
            m_productCommonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_relativeLocation);
            m_productArcCommonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_arcRelativeLocation);
            m_userRobotStudioDir = Options.GetDefaultValue("RobotStudio", "Directories.UserDocuments").ToString();
            m_dataDirectory = Path.GetFullPath(Path.Combine(BinDirectory, ".."));
            m_dravevioLibraryDir = Path.Combine(m_dataDirectory, @"DRAVEVIO Library");
            m_simulationRecordingsDirectory = Path.Combine(CommonArcAppDataDirectory, @"Recordings");
        }

        #region Development Configuration

        /// <summary>
        /// Returns last used path of file type
        /// </summary>
        public static string GetLastUsedPath(string fileType, string defaultDir = null)
        {
            return (Options.GetValue("RobotStudio", "LastUsedPath." + fileType) as string) ?? defaultDir ?? UserRobotStudioDirectory;
        }

        /// <summary>
        /// Sets the last used path of file type
        /// </summary>
        public static void SetLastUsedPath(string fileType, string path)
        {
            Options.SetValue("RobotStudio", "LastUsedPath." + fileType, path);
        }

        #endregion

        /// <summary>
        /// Gets the path to a localized version of the file specified.
        /// </summary>
        /// <param name="basePath">Path to file that may have localized variants.</param>
        /// <returns>Path to the file that best matches the current culture.</returns>
        public static string FindLocalizedFile(string basePath)
        {
            return FindLocalizedFile(Path.GetDirectoryName(basePath), Path.GetFileName(basePath));
        }

        /// <summary>
        /// Gets the path to a localized version of the file specified.
        /// </summary>
        /// <param name="baseDir">Path to a folder that may contain localized variants of the file.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <returns>Path to the file that best matches the current culture.</returns>
        public static string FindLocalizedFile(string baseDir, string fileName)
        {
            return ApiConfiguration.FindLocalizedFile(baseDir, fileName);
        }

        /// <summary>
        /// Method to return absolute path of the process list document.
        /// </summary>
        public static string GetPathProcessListDocName(RsTask Task)
        {
            return Task.GetInternalParentOfType<RsIrc5Controller>().Name + "_" + Task.Name + "_ProcessList.xml";
        }

        #region Most recently used file list

        public static IEnumerable<string> GetMRUList(string tag)
        {
            string list = Options.GetValue("RobotStudio", string.Format("LastUsedFiles.{0}List", tag)) as string;
            int n = list != null ? list.Length : 0;
            for (int i = 0; i < n; ++i)
            {
                string valueName = string.Format("LastUsedFiles.{0}{1}", tag, list[i]);
                string value = Options.GetValue("RobotStudio", valueName) as string;
                if (value != null)
                    yield return value;
            }
        }

        public static void AddMRUItem(string tag, string item, int maxItems)
        {
            string valueName = string.Format("LastUsedFiles.{0}List", tag);
            // The list is a string of values. Each character corresponds to an item name.
            string list = Options.GetValue("RobotStudio", valueName) as string;
            if (list == null)
                list = "";
            for (int i = 0; i < list.Length; ++i)
            {
                string pathValue = string.Format("LastUsedFiles.{0}{1}", tag, list[i]);
                if (string.Compare((string)Options.GetValue("RobotStudio", pathValue), item, true) == 0)
                {
                    // This item is already in the list. Move it to the front.
                    list = list[i] + list.Remove(i, 1);
                    // Save the modified list
                    Options.SetValue("RobotStudio", valueName, list);
                    return;
                }
            }
            char listItemName = 'a';
            if (list.Length < maxItems)
            {
                // Find a character that does not occur in the list
                while (list.IndexOf(listItemName) != -1)
                    listItemName += (char)1;
            }
            else
            {
                // The list is full, throw away the least recently used item
                listItemName = list[maxItems - 1];
                list = list.Substring(0, maxItems - 1);
            }
            // Set the value of this list element
            Options.SetValue("RobotStudio", string.Format("LastUsedFiles.{0}{1}", tag, listItemName), item);
            // Sets the list order for this list element
            Options.SetValue("RobotStudio", valueName, listItemName + list);
            // Save the changed options
            Options.Save();

        }

        public static void RemoveMRUItem(string tag, string item)
        {
            string valueName = string.Format("LastUsedFiles.{0}List", tag);
            string list = (string)Options.GetValue("RobotStudio", valueName);
            if (list == null)
                list = "";
            for (int i = 0; i < list.Length; ++i)
            {
                string pathValue = string.Format("LastUsedFiles.{0}{1}", tag, list[i]);
                if (string.Compare((string)Options.GetValue("RobotStudio", pathValue), item, true) == 0)
                {
                    // Remove this list entry but do not clear the value
                    list = list.Remove(i, 1);
                    // Redo this check
                    --i;
                }
            }
            // Save the changed options
            Options.SetValue("RobotStudio", valueName, list);
        }

        public static void SetMRUList(string tag, IEnumerable<string> items)
        {
            char listItemName = 'a';
            string list = "";
            foreach (string path in items)
            {
                Options.SetValue("RobotStudio", string.Format("LastUsedFiles.{0}{1}", tag, listItemName), path);
                list += listItemName;
                ++listItemName;
            }
            Options.SetValue("RobotStudio", string.Format("LastUsedFiles.{0}List", tag), list);
        }

        #endregion

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public static string ApplicationName { get { return "DRAVEVIO RobotStudio"; } }

        /// <summary>
        /// Gets the friendly version of the application.
        /// </summary>
        public static string FriendlyVersion { get { return "5.15.01"; } }

        /// <summary>
        /// Gets a description of the service pack or the empty string in this version of RobotStudio.
        /// </summary>
        public static string ServicePack { get { return ""; } }

        /// <summary>
        /// Gets the Full version of RobotStudio.
        /// </summary>
        public static string FullVersion { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Gets the current feature level. 
        /// </summary>
        public static FeatureLevel FeatureLevel
        {
            get { return m_featureLevel; }
        }

        /// <summary>
        /// Gets whether this build is intended for internal use.
        /// </summary>
        public static bool InternalUse
        {
            get { return m_internalUse; }
        }

        /// <summary>
        /// Gets 32 bit Bin directory
        /// </summary>
        public static string Bin32Directory
        {
            get
            {
                return ApiConfiguration.BinDirectory;
            }
        }

        /// <summary>
        /// Gets the directory in which program binaries are installed.
        /// </summary>
        public static string BinDirectory
        {
            get
            {
                return ApiConfiguration.BinDirectory;
            }
        }

        /// <summary>
        /// Gets the directory in which program data files are installed, such as various
        /// document templates.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                // Relative to bin - one level up
                return m_dataDirectory;
            }
        }

        /// <summary>
        /// Gets the directory path for Add-In files
        /// </summary>
        public static IEnumerable<string> AddinDirectories
        {
            get
            {
                yield return Path.Combine(BinDirectory, "Addins");
                if (Environment.Is64BitProcess)
                {
                    yield return Path.Combine(Bin32Directory, "Addins");
                }
                string rsAddinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
                if (string.IsNullOrEmpty(rsAddinFolder))
                {
                    rsAddinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                }
                yield return Path.Combine(rsAddinFolder, m_relativeLocation, "Addins");

                // When running a developer build, we need to overrule the paths since the output goes to a different Bin folder instead.
                if (ApiConfiguration.BuildTag == "Developer")
                {
                    yield return Path.GetFullPath(Path.Combine(BinDirectory, @"..\..\..\..\Addins\Bin\Release"));
                }
            }
        }

        
        /// <summary>
        /// Gets the path to the directory in which RobotStudio SDK has been installed.
        /// </summary>
        public static string SdkDirectory
        {
            get {
                string rsAddinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
                if (string.IsNullOrEmpty(rsAddinFolder))
                {
                    rsAddinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                }
                return Path.Combine(rsAddinFolder,  @"DRAVEVIO\RobotStudio\5.15"); 
                }
        }

        /// <summary>
        /// Application directories RelativeLocation
        /// </summary>
        public static string RelativeLocation
        {
            get
            {
                return m_relativeLocation;
            }
        }

        /// <summary>
        /// Gets the local product specific application data directory e.g. CAD translator configuration files.
        /// 
        /// Returns the directory for the currently logged in user.<br/>
        /// </summary>
        public static string LocalAppDataDirectory
        {
            get
            {
                EnsureDirectory(m_productLocalAppData, false);
                return m_productLocalAppData;
            }
        }

        /// <summary>
        /// Gets the shared product specific application data directory
        /// </summary>
        public static string CommonAppDataDirectory
        {
            get
            {
                EnsureDirectory(m_productCommonAppData, true);
                return m_productCommonAppData;
            }
        }

        /// <summary>
        /// Gets the shared product specific application data directory
        /// </summary>
        public static string SimulationRecordingsDirectory
        {
            get
            {
                EnsureDirectory(m_simulationRecordingsDirectory, true);
                return m_simulationRecordingsDirectory;
            }
        }

        /// <summary>
        /// Gets the shared product specific application data directory
        /// </summary>
        public static string CommonArcAppDataDirectory
        {
            get
            {
                EnsureDirectory(m_productArcCommonAppData, true);
                return m_productArcCommonAppData;
            }
        }

        /// <summary> 
        /// Gets the DRAVEVIO Library directory.
        /// 
        /// Example of usage of this property is through the method GetRobotInstance to get the folder 
        /// where for example the robots can be found.
        /// </summary>
        public static string DRAVEVIOLibraryDirectory
        {
            get { return m_dravevioLibraryDir; }
        }

        /// <summary>
        /// Gets the users environment specific RobotStudio directory.
        /// 
        /// Returns the following directory for the currently logged in user.<br/>
        /// </summary>
        public static string UserRobotStudioDirectory
        {
            get
            {
                EnsureDirectory(m_userRobotStudioDir, false);
                return m_userRobotStudioDir;
            }
        }

        /// <summary> This property is used to access the workpiece directory for the User. </summary>        
        public static string WorkpieceDirectory
        {
            get
            {
                string path = (string)Options.GetValue("RobotStudio", "ArcWelding.Settings.WorkpieceLocation");
                EnsureDirectory(path, true);
                return path;
            }
        }

        /// <summary>
        /// Returns the path of the Cache for the Manage Programs Service
        /// </summary>
        public static string ManageProgramsCacheDirectory
        {
            get
            {
                string path = Path.Combine(CommonArcAppDataDirectory, "FileOperationsCache" + cBackSlash);
                EnsureDirectory(path, true);
                return path;
            }
        }
        /// <summary>
        /// This property is used to get the Brush Table Temp directory. It is used for caching the created table in this temp directory.
        /// </summary>
        public static string BrushTableTempDirectory
        {
            get
            {
                string orgPath = Path.Combine(CommonArcAppDataDirectory, "BrushTableCache" + cBackSlash);
                EnsureDirectory(orgPath, true);
                return orgPath;
            }
        }

        /// <summary>
        /// Returns the (default) path where to place the XML FTP file or other distribution data.
        /// </summary>
        public static string DistributionDirectory
        {
            get
            {
                return Path.Combine(CommonArcAppDataDirectory, "Distribution" + cBackSlash);
            }
        }

        /// <summary>
        /// Returns the (default) path where to place temporary files.
        /// </summary>
        public static string TempDirectory
        { 
            get
            {
                return Path.Combine(CommonArcAppDataDirectory, "Temp" + cBackSlash);
            }
        }        
         
        /// <summary>
        /// Gets the Modifications directory 
        /// </summary>
        public static string ModificationsDirectory
        {
            get
            {
                return Path.Combine(TempDirectory, "Modifications" + cBackSlash);
            }
        }

        /// <summary>
        /// Gets the Spray Patterns Directory for a Station Name
        /// </summary>
        public static string SprayPatternsStationNameDirectory
        {
            get
            {
                Station station = StationHelper.GetStation();
                if (station == null)
                {
                    return string.Empty; 
                }
                return Path.Combine(CommonArcAppDataDirectory, "SprayPatterns", station.Name);                
            }
        }

        /// <summary> This property returns the path where to place the Spray Pattern files </summary>
        public static string SprayPatternsDirectory
        {
            get
            {
                return Path.Combine(CommonArcAppDataDirectory, "SprayPatterns");
            }
        }

        /// <summary>
        /// Returns the path of the cache directory for the File Services (FTP Service and Manage Programs).
        /// </summary>
        public static string FileServiceDirectory
        {
            get
            {
                return Path.Combine(CommonArcAppDataDirectory, "FileService" + cBackSlash);
            }
        }

        /// <summary>
        /// Returns path of the cache directory for the PlantStructureService
        /// </summary>
        public static string PlantStructureDirectory
        {
            get
            {
                string path = Path.Combine(CommonArcAppDataDirectory, "PlantStructure" + cBackSlash);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the I/O Connection directory - used for caching Process Power Pac I/O connections and mappings.
        /// </summary>
        public static string IoConnectionsDirectory
        {
            get
            {
                string path = Path.Combine(CommonArcAppDataDirectory, "IOConnections" + cBackSlash);
                EnsureDirectory(path, true);
                return path;
            }
        }

        /// <summary> Gets the users project directory.
        /// 
        /// This property returns the directory where RobotStudio stations are stored by Default.
        /// This defaults to %User Profile%\Documents\RobotStudio\Projects.
        /// </summary>
        public static string UserProjectDirectory
        {
            get
            {
                string folder = (string)Options.GetValue("RobotStudio", "Directories.UserProjects");
                // Create this folder, if necessary, but only if the drive exists, because the CreateDirectory
                // blocks the thread while waiting for network drives to become available. For accessibility
                // reasons it should be fast to start RobotStudio, and folders are never important enough to
                // halt the startup process.
                if (Directory.Exists(Directory.GetDirectoryRoot(folder)))
                    EnsureDirectory(folder, false);
                if (!Directory.Exists(folder))
                    folder = UserRobotStudioDirectory;
                else if (m_InitProjectFolder)
                {
                    // This code section will be run only once per session, and handles:
                    // - making sure the ini file is not hidden once the project folder is the path.
                    // - sets the project folder to system, meaning it will show up with the folder icon.
                    m_InitProjectFolder = false;
                    string iniFile = Path.Combine(folder, "desktop.ini");
                    string iconFile = Path.Combine(Bin32Directory, "RSFolder.ico");
                    if (AutoCreateProjectFolders && File.Exists(iconFile))
                    {
                        try
                        {
                            if (File.Exists(iniFile))
                            {
                                File.SetAttributes(iniFile, File.GetAttributes(iniFile) & ~(FileAttributes.Hidden | FileAttributes.System));
                            }
                            File.SetAttributes(folder, File.GetAttributes(folder) | FileAttributes.System);
                        }
                        catch
                        {
                        }
                    }
                }
                return folder;
            }
        }

        /// <summary>
        /// Gets whether the RobotStudio application should create multiple folders automatically when the user first
        /// enters the Project Manager. Since Project Manager 4.0 this defaults to false (new projects belong in their own folder).
        /// </summary>
        public static bool AutoCreateProjectFolders
        {
            get
            {
                return (bool)Options.GetValue("RobotStudio", "Directories.CreateFolders");
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User projects where project stations are stored.
        /// This defaults to %User Profile%\Documents\RobotStudio\Projects\Stations.
        /// </summary>
        public static string UserStationsDirectory
        {
            get
            {
                string folder = Path.Combine(UserProjectDirectory, "Stations");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User projects where project robot motion libraries are stored.
        /// This defaults to %User Profile%\Documents\RobotStudio\Projects\Libraries.
        /// </summary>
        public static string UserLibraryDirectory
        {
            get
            {
                string folder = Path.Combine(UserProjectDirectory, "Libraries");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User projects where project systems are stored.
        /// This defaults to %User Profile%\Documents\RobotStudio\Projects\Systems.
        /// </summary>
        public static string UserSystemsDirectory
        {
            get
            {
                string folder = Path.Combine(UserProjectDirectory, "Systems");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User System Backups in Systems folder
        /// This defaults to %User Profile%\Documents\Systems\Backups.
        /// </summary>
        public static string UserBackupsDirectory
        {
            get
            {
                string folder = Path.Combine(UserSystemsDirectory, @"Backups");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User projects where project geometry data is stored.
        /// This defaults to %User Profile%\Documents\RobotStudio\Projects\Geometry.
        /// </summary>
        public static string UserGeometryDirectory
        {
            get
            {
                string folder = Path.Combine(UserProjectDirectory, "Geometry");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User projects where RAPID Programs are stored.
        /// This defaults to %User Profile%\Documents\RobotStudio\Projects\RAPID Programs.
        /// </summary>
        public static string UserRAPIDDirectory
        {
            get
            {
                string folder = Path.Combine(UserProjectDirectory, "RAPID Programs");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary> This property returns the subdirectory to User projects where VSTA projects are stored.
        /// This defaults to %User Profile%\Documents\RobotStudio\VSTA.
        /// </summary>
        public static string UserVSTADirectory
        {
            get
            {
                string folder = Path.Combine(UserRobotStudioDirectory, "VSTA");
                EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the the PC SDK Code Snippet directory.
        /// </summary>
        public static string UserCodeSnippetDirectory
        {
            get
            {
                string folder = Path.Combine(UserRobotStudioDirectory, "Code Snippets");
                EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the the Instruction Templates directory for user.
        /// </summary>
        public static string UserInstructionTemplatesDirectory
        {
            get
            {
                string folder = Path.Combine(UserRobotStudioDirectory, "Instruction Templates");
                EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// This property returns the subdirectory to User projects where Online Data is stored.
        /// This defaults to %User Profile%\Documents\User Data\Projects\Online.
        /// </summary>
        public static string UserOnlineDirectory
        {
            get
            {
                string folder = Path.Combine(UserProjectDirectory, "Online");
                if (AutoCreateProjectFolders)
                    EnsureDirectory(folder, false);
                return folder;
            }
        }

        public static string UserRapidModuleTemplatesDirectory
        {
            get
            {
                string folder = Path.Combine(UserRobotStudioDirectory, "RapidModule Templates");
                EnsureDirectory(folder, false);
                return folder;
            }
        }

        /// <summary>
        /// Gets the build date and time (if available). This is useful for alpha and beta builds.
        /// </summary>
        public static DateTime BuildDate
        {
            get
            {
                return m_buildDate;
            }
        }

        static void EnsureDirectory(string path, bool allowAllUserAccess)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    if (allowAllUserAccess)
                    {
                        System.Security.AccessControl.DirectorySecurity security = Directory.GetAccessControl(path);
                        security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                        security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                        Directory.SetAccessControl(path, security);
                    }
                }
            }
            catch { }
        }

        /// <summary> Gets the DRAVEVIO Robotics IT directory. </summary>
        public static string RoboticsITDirectory
        {
            get
            {
                IDictionary enviromentVariables = Environment.GetEnvironmentVariables();
                // Find the programfiles path
                string programFilesPath = string.Empty;
                if (enviromentVariables.Contains("ProgramFiles(x86)"))
                {
                    programFilesPath = enviromentVariables["ProgramFiles(x86)"].ToString();
                }
                else
                {
                    programFilesPath = enviromentVariables["ProgramFiles"].ToString();
                }

                // Find the path to DRAVEVIO directory
                return System.IO.Path.Combine(programFilesPath, "DRAVEVIO");
            }
        }
    }
}
