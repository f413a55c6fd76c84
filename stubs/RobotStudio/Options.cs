// Stand-in for the RobotStudio host: the host's option store (values by category and name, kept in memory).
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public static partial class Options
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The host's own default values (the user's RobotStudio documents folder).</summary>
        private static readonly Dictionary<string, object> _defaults = new Dictionary<string, object>
        {
            { "RobotStudio/Directories.UserDocuments", System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "RobotStudio") }
        };

        /// <summary>The host's user-interface language.</summary>
        public static System.Globalization.CultureInfo Language { get; set; } = new System.Globalization.CultureInfo("en-US");

        /// <summary>The host's default of the option, or null when it has none.</summary>
        public static object GetDefaultValue(string category, string name)
        {
            return _defaults.TryGetValue(category + "/" + name, out object value) ? value : null;
        }

        /// <summary>The stored value, or null when the option was never set.</summary>
        public static object GetValue(string category, string name)
        {
            return _values.TryGetValue(category + "/" + name, out object value) ? value : null;
        }

        /// <summary>True with the stored value when the option is set and of type T.</summary>
        public static bool TryGetValue<T>(string category, string name, out T value)
        {
            object stored = GetValue(category, name);
            value = stored is T t ? t : default(T);
            return stored is T;
        }

        /// <summary>Sets the value only when the option has none yet.</summary>
        public static void SetDefaultValue(string category, string name, object value)
        {
            if (GetValue(category, name) == null) SetValue(category, name, value);
        }

        /// <summary>The options are kept in memory; saving has nothing to write.</summary>
        public static void Save() { }

        public static void SetValue(string category, string name, object value)
        {
            _values[category + "/" + name] = value;
        }
    }
}
