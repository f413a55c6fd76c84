using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using DRAVEVIO.Robotics.RobotStudio;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
{
	/// <summary>
	/// Application specific utility methods and properties.
	/// </summary>
	public static class AppConfiguration
	{
		private const string m_relativeLocation = @"DRAVEVIO\RobotStudio\";
		private const string m_registryHive = @"SOFTWARE\DRAVEVIO\Robotics IT\Applications\RobotStudio 5.61";
		private static string m_productLocalAppData;
		private static string m_productCommonAppData;
		private static string m_dravevioLibraryDir;
		private static string m_userRobotStudioDir;
		private static string m_dataDirectory;
		private static FeatureLevel m_featureLevel = FeatureLevel.Free;
		private static bool m_internalUse = false;
		private static DateTime m_buildDate = DateTime.MinValue;
		private static bool m_InitProjectFolder = true;

		static AppConfiguration()
		{		
			m_productLocalAppData = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.LocalApplicationData), m_relativeLocation);
			m_productCommonAppData = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.CommonApplicationData), m_relativeLocation);
			
			m_userRobotStudioDir = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.Personal), @"RobotStudio");
			DRAVEVIO.Robotics.RobotStudio.Options.SetDefaultValue("RobotStudio", "Directories.UserProjects", m_userRobotStudioDir);
			DRAVEVIO.Robotics.RobotStudio.Options.SetDefaultValue("RobotStudio", "Directories.CreateFolders", true);


			m_dataDirectory = Path.GetFullPath(Path.Combine(BinDirectory, @"..\..\..\..\Deploy\Components\Data"));
			if (!Directory.Exists(m_dataDirectory))
			{
				m_dataDirectory = Path.GetFullPath(Path.Combine(BinDirectory, @".."));
			}

			m_dravevioLibraryDir = Path.Combine(m_dataDirectory, "DRAVEVIO Library");
		}

		#region Localization
		/// <summary>
		/// Tries to find a localized version of the given file.
		/// </summary>
		/// <remarks>
		/// If a file just has been specified a search for that file in the program directories and its 
		/// appropriate language directories will be performed. If the given file name is rooted, a search 
		/// for the localized version of the directory containing the file name will be performed. If the 
		/// given file name contains path information, a search may also be performed in the directory 
		/// containing the non-localized version. If no localized version into used language can be found, 
		/// the file name will be returned.
		/// </remarks>
		/// <param name="basePath">The non-localized path of the file.</param>
		/// <returns>A full path to the preferred localized version of the file.</returns>
		public static string FindLocalizedFile(string basePath)
		{
			return FindLocalizedFile(Path.GetDirectoryName(basePath), Path.GetFileName(basePath));
		}

		/// <summary>
		/// Tries to find a localized version of the given file.
		/// </summary>
		/// <remarks>
		/// If a file just has been specified a search for that file in the program directories and its 
		/// appropriate language directories will be performed. If the given file name is rooted, a search 
		/// for the localized version of the directory containing the file name will be performed. If the 
		/// given file name contains path information, a search may also be performed in the directory 
		/// containing the non-localized version. If no localized version into used language can be found, 
		/// the file name will be returned.
		/// </remarks>
		/// <param name="baseDir">The non-localized basedirectory of the file.</param>
		/// <param name="fileName">The filename with or without path information.</param>
		/// <returns>A full path to the preferred localized version of the file.</returns>
		public static string FindLocalizedFile(string baseDir, string fileName)
		{
			return ApiConfiguration.FindLocalizedFile(baseDir, fileName);
		}
		#endregion

		#region UserFiles
		/// <summary>
		/// Gets the last used path for a specific file type.
		/// </summary>
		/// <param name="fileType">The file type for storing the last used paths.</param>
		/// <param name="defaultDir">The directory to return if no path has been stored.</param>
		/// <returns>Returns the last used path. If this does not exist it returns the default directory or the user RobotStudio directory.</returns>
		public static string GetLastUsedPath(string fileType, string defaultDir = null)
		{
			return (DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "LastUsedPath." + fileType) as string) ??
				defaultDir ?? UserRobotStudioDirectory;
		}

		/// <summary>
		/// Set the last used path for a specific file type.
		/// </summary>
		/// <param name="fileType">The file type for storing the last used paths.</param>
		/// <param name="path">The path to store for the file type.</param>
		public static void SetLastUsedPath(string fileType, string path)
		{
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "LastUsedPath." + fileType, path);
		}

		/// <summary>
		/// Enumerates a MRU list from registry.
		/// </summary>
		/// <param name="tag">Identifier of the list (typically a file type).</param>
		/// <returns>A list of stored items.</returns>
		public static IEnumerable<string> GetMRUList(string tag)
		{
			string order = DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", string.Format("LastUsedFiles.{0}List", tag)) as string;
			int count = order?.Length ?? 0;

			for (int i = 0; i < count; i++)
			{
				var keyName = string.Format("LastUsedFiles.{0}{1}", tag, order[i]);
				string item = DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", keyName) as string;
				if (item != null)
					yield return item;
			}
		}

		/// <summary>
		/// Adds a item to a MRU list in registry.
		/// </summary>
		/// <remarks>
		/// If the item already exists it will move to the top (its first position).
		/// </remarks>
		/// <param name="tag">Identifier of the list (typically a file type).</param>
		/// <param name="item">The item to add.</param>
		/// <param name="maxItems">The maximal number of elements in the list.</param>
		public static void AddMRUItem(string tag, string item, int maxItems)
		{
			string keyName = string.Format("LastUsedFiles.{0}List", tag);
			string order = DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", keyName) as string;
			if (order == null)
				order = "";

			for (int i = 0; i < order.Length; i++)
			{
				string mruName = string.Format("LastUsedFiles.{0}{1}", tag, order[i]);
				string existing = (string)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", mruName);
				if (string.Compare(existing, item, true) == 0)
				{
					order = order[i] + order.Remove(i, 1);
					DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", keyName, order);
					return;
				}
			}

			char newChar = 'a';
			if (order.Length < maxItems)
			{
				while (order.IndexOf(newChar) != -1)
					newChar++;
			}
			else
			{
				newChar = order[maxItems - 1];
				order = order.Substring(0, (maxItems - 1));
			}

			var name = string.Format("LastUsedFiles.{0}{1}", tag, newChar);
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", name, item);
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", keyName, newChar + order);
			DRAVEVIO.Robotics.RobotStudio.Options.Save();
		}

		/// <summary>
		/// Removes a item from a MRU list in registry.
		/// </summary>
		/// <param name="tag">Identifier of the list (typically a file type).</param>
		/// <param name="item">The item to remove.</param>
		public static void RemoveMRUItem(string tag, string item)
		{
			string keyName = string.Format("LastUsedFiles.{0}List", tag);

			string order = (string)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", keyName);
			if (order == null)
				order = "";

			for (int i = 0; i < order.Length; i++)
			{
				string mruName = string.Format("LastUsedFiles.{0}{1}", tag, order[i]);
				string existing = (string)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", mruName);
				if (string.Compare(existing, item, true) == 0)
				{
					order = order.Remove(i, 1);
					i--;
				}
			}

			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", keyName, order);
		}

		/// <summary>
		/// Replaces a stored MRU list with a new list.
		/// </summary>
		/// <param name="tag">Identifier of the list (typically a file type).</param>
		/// <param name="items">The new content of the list.</param>
		public static void SetMRUList(string tag, IEnumerable<string> items)
		{
			char newChar = 'a';
			string order = "";


			foreach (string item in items)
			{
				string name = string.Format("LastUsedFiles.{0}{1}", tag, newChar);
				DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", name, item);
				order += newChar;
				newChar++;
			}

			string keyName = string.Format("LastUsedFiles.{0}List", tag);
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", keyName, order);
		}
		#endregion

		/// <summary>
		/// Returns true if this is the 64 bit version of the executable.
		/// </summary>
		public static bool Is64bit
		{
			get { return (IntPtr.Size == 8); }
		}
		/// <summary>
		/// Gets the full name of the application
		/// </summary>
		public static string ApplicationName
		{
			get { return "DRAVEVIO RobotStudio"; }
		}
		/// <summary>
		/// Gets the friendly version number for the application.
		/// </summary>
		/// <remarks>
		/// The friendly version number contains the main and sub version 
		/// numbers for the application.
		/// </remarks>
		public static string FriendlyVersion
		{
			get { return "5.15.01"; }
		}
		/// <summary>
		/// Gets the service pack level of the application.
		/// </summary>
		public static string ServicePack
		{
			get { return ""; }
		}
		/// <summary>
		/// Gets the full version number of the application.
		/// </summary>
		public static string FullVersion
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}
		/// <summary>
		/// Gets the level of feature availability
		/// </summary>
		public static FeatureLevel FeatureLevel
		{
			get { return m_featureLevel; }
		}
		/// <summary>
		/// Gets whether the product is only avaiable for internal use.
		/// </summary>
		public static bool InternalUse
		{
			get { return m_internalUse; }
		}

		/// <summary>
		/// Gets the on disk 32-bit directory where the application executes from.
		/// </summary>
		/// <value>Bin32 directory where the application executables reside.</value>
		public static string Bin32Directory
		{
			get { return ApiConfiguration.BinDirectory; }
		}

		/// <summary>
		/// Gets the on disk main directory where the application executes from.
		/// </summary>
		/// <value>Bin directory where the application executables reside.</value>
		public static string BinDirectory
		{
			get { return ApiConfiguration.BinDirectory; }
		}
		/// <summary>
		/// Gets the on disk data directory.
		/// </summary>
		/// <value>Data directory where the application data files (not executable) reside.</value>
		public static string DataDirectory
		{
			get { return m_dataDirectory; }
		}
		/// <summary>
		/// Gets the on disk directories where the application loads add-ins from.
		/// </summary>
		/// <value>Directories where the application (automatically) loads add-ins from.</value>
		public static IEnumerable<string> AddinDirectories
		{
			get
			{
				yield return Path.Combine(BinDirectory, @"Addins");
				if (Environment.Is64BitProcess)
					yield return Path.Combine(Bin32Directory, @"Addins");

				var baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
				if (string.IsNullOrEmpty(baseDir))
					baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
				yield return Path.Combine(baseDir, m_relativeLocation, @"Addins");
				
				if (ApiConfiguration.BuildTag == "Developer")
					yield return Path.GetFullPath(Path.Combine(BinDirectory, @"..\..\..\..\Addins\Bin\Release"));
			}
		}

		/// <summary>
		/// Gets the shared SDK directory that contains interop assemblies.
		/// </summary>
		/// <value>The shared SDK directory for interop stuff.</value>
		public static string SdkDirectory
		{
			get
			{
				var baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
				if (string.IsNullOrEmpty(baseDir))
					baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
				return Path.Combine(baseDir, @"DRAVEVIO\RobotStudio\5.15");
			}
		}

		/// <summary>
		/// Gets the location, relative to application common/roaming user data, 
		/// of where products store their data.
		/// </summary>
		public static string RelativeLocation
		{
			get { return m_relativeLocation; }
		}
		/// <summary>
		/// Gets the application local user data directory.
		/// </summary>
		/// <value>Directory where local user data (not synced) is stored.</value>
		public static string LocalAppDataDirectory
		{
			get
			{
				EnsureDirectory(m_productLocalAppData, false);
				return m_productLocalAppData;
			}
		}
		/// <summary>
		/// Gets the application common user data directory.
		/// </summary>
		/// <value>Directory where user data (synced) is stored.</value>
		public static string CommonAppDataDirectory
		{
			get
			{
				EnsureDirectory(m_productCommonAppData, true);
				return m_productCommonAppData;
			}
		}
		/// <summary>
		/// Gets the DRAVEVIO library directory.
		/// </summary>
		/// <value>
		/// The directory where the DRAVEVIO library is installed (per definition not the
		/// UD downloaded from the robot).
		/// </value>
		public static string DRAVEVIOLibraryDirectory
		{
			get
			{
				return m_dravevioLibraryDir;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio data directory.
		/// </summary>
		/// <value>
		/// The directory where the user RobotStudio data (both local and common)
		/// is stored.
		/// </value>
		public static string UserRobotStudioDirectory
		{
			get
			{
				EnsureDirectory(m_userRobotStudioDir, false);
				return m_userRobotStudioDir;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio project directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RobotStudio projects is stored.
		/// </value>
		public static string UserProjectDirectory
		{
			get 
			{ 
				string direcotry = (string)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Directories.UserProjects");
				if (Directory.Exists(Directory.GetDirectoryRoot(direcotry)))
				{
					EnsureDirectory(direcotry, false);
				}
				
				if (!Directory.Exists(direcotry))
				{
					direcotry = UserRobotStudioDirectory;
				}
				else if (m_InitProjectFolder)
				{
					m_InitProjectFolder = false;

					string filePath = Path.Combine(direcotry, "desktop.ini");
					string iconPath = Path.Combine(Bin32Directory, "RSFolder.ico");
					if (AutoCreateProjectFolders && File.Exists(iconPath))
					{
						try
						{
							if (File.Exists(filePath))
							{
								File.SetAttributes(filePath, File.GetAttributes(filePath) & ~(FileAttributes.Hidden | FileAttributes.System));
							}
							File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.System | FileAttributes.Hidden);
							File.SetAttributes(direcotry, File.GetAttributes(direcotry) | FileAttributes.System);
						}
						catch
						{
						}
					}
				}

				return direcotry;
			}
		}

		/// <summary>
		/// Gets the setting of whether to automatically create project folders.
		/// </summary>
		public static bool AutoCreateProjectFolders
		{
			get
			{
				return (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Directories.CreateFolders");
			}
		}

		/// <summary>
		/// Gets the user RobotStudio station directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RobotStudio stations are stored.
		/// </value>
		public static string UserStationsDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserProjectDirectory, "Stations");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio library directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RobotStudio libraries are stored.
		/// </value>
		public static string UserLibraryDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserProjectDirectory, "Libraries");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio controller directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RobotStudio controllers is stored.
		/// </value>
		public static string UserSystemsDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserProjectDirectory, "Systems");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio controller backups directory.
		/// </summary>
		/// <value>
		/// The directory where the backups of the user's RobotStudio controllers is stored.
		/// </value>
		public static string UserBackupsDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserSystemsDirectory, "Backups");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio geometry directory.
		/// </summary>
		/// <value>
		/// The directory where the user's geometries is stored.
		/// </value>
		public static string UserGeometryDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserProjectDirectory, "Geometry");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio RAPID ource file directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RAPID source files is stored.
		/// </value>
		public static string UserRAPIDDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserProjectDirectory, "RAPID Programs");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}

		}
		/// <summary>
		/// Gets the user RobotStudio VSTA storage directory.
		/// </summary>
		/// <value>
		/// The directory where the user's VSTA files are stored.
		/// </value>
		public static string UserVSTADirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserRobotStudioDirectory, "VSTA");
				EnsureDirectory(direcotry, false);
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio RAPID code snippets directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RAPID code snippets files is stored.
		/// </value>
		public static string UserCodeSnippetDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserRobotStudioDirectory, "Code Snippets");
				EnsureDirectory(direcotry, false);
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio RAPID instruction templates directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RAPID instruction templates files is stored.
		/// </value>
		public static string UserInstructionTemplatesDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserRobotStudioDirectory, "Instruction Templates");
				EnsureDirectory(direcotry, false);
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio real controller directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RobotStudio online controller data (except of backups) is stored.
		/// </value>
		public static string UserOnlineDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserProjectDirectory, "Online");
				if (AutoCreateProjectFolders)
				{
					EnsureDirectory(direcotry, false);
				}
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the user RobotStudio RapidModule templates directory.
		/// </summary>
		/// <value>
		/// The directory where the user's RobotStudio RapidModule templates (to build a system)
		/// is stored.
		/// </value>
		public static string UserRapidModuleTemplatesDirectory
		{
			get
			{
				string direcotry = System.IO.Path.Combine(UserRobotStudioDirectory, "RapidModule Templates");
				EnsureDirectory(direcotry, false);
				return direcotry;
			}
		}
		/// <summary>
		/// Gets the build date of the software.
		/// </summary>
		public static DateTime BuildDate
		{
			get { return m_buildDate; }
		}

		#region private methods
		private static void EnsureDirectory(string path, bool allowAllUserAccess)
		{
			try
			{
				if (Directory.Exists(path))
					return;

				Directory.CreateDirectory(path);
				if (allowAllUserAccess)
				{
					DirectorySecurity ds = Directory.GetAccessControl(path);
					FileSystemAccessRule acessRuleObjectInherit = new FileSystemAccessRule(
						"users", FileSystemRights.FullControl,
						InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
					ds.AddAccessRule(acessRuleObjectInherit);
					FileSystemAccessRule acessRuleContainerInherit = new FileSystemAccessRule(
						"users", FileSystemRights.FullControl,
						InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
					ds.AddAccessRule(acessRuleContainerInherit);
					Directory.SetAccessControl(path, ds);
				}
			}
			catch { }
		}
		#endregion
	}
}
