// Stand-in for the RobotStudio host: unique names for new station objects.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIOInternal.StationLogic
{
    public static partial class NamingManager
    {
        /// <summary>The type name without its "Rs" prefix and the first free number, e.g. "JointTarget_1", unique among the scope's objects.</summary>
        public static string GetUniqueNameForType(Type type, ProjectObject scope, bool withIndex)
        {
            string prefix = type.Name.StartsWith("Rs") ? type.Name.Substring(2) : type.Name;
            HashSet<string> used = new HashSet<string>();
            if (scope != null) { used.Add(scope.Name); used.UnionWith(scope.Descendants().Select(o => o.Name)); }
            for (int i = 1; ; i++)
                if (!used.Contains(prefix + "_" + i)) return prefix + "_" + i;
        }
    }
}
