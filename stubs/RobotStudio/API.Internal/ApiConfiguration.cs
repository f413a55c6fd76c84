// Stand-in for the RobotStudio host: where the host's files are.
using System;
using System.IO;
using System.Reflection;

namespace RobotStudio.API.Internal
{
    public static partial class ApiConfiguration
    {
        /// <summary>The folder of the host's assemblies (here: the folder of this stand-in).</summary>
        public static string BinDirectory => Path.GetDirectoryName(typeof(ApiConfiguration).Assembly.Location);
        public static string DataDirectory => BinDirectory;
        /// <summary>The configuration this stand-in was built in.</summary>
        public static string BuildTag => typeof(ApiConfiguration).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration;

        /// <summary>The file in the culture's sub-folder of baseDir when there is one, else in baseDir.</summary>
        public static string FindLocalizedFile(string baseDir, string fileName)
        {
            string local = Path.Combine(baseDir, System.Globalization.CultureInfo.CurrentUICulture.Name, fileName);
            return File.Exists(local) ? local : Path.Combine(baseDir, fileName);
        }
    }
}
