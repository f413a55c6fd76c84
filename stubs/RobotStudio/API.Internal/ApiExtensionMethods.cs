// Stand-in for the RobotStudio host: extension methods of project objects.
using DRAVEVIO.Robotics.RobotStudio;

namespace RobotStudio.API.Internal
{
    public static partial class ApiExtensionMethods
    {
        /// <summary>True when the ancestor is among the object's parents.</summary>
        public static bool IsDescendant(this ProjectObject obj, ProjectObject ancestor, bool excludeTargets = false)
        {
            for (ProjectObject o = obj?.Parent; o != null; o = o.Parent)
                if (o == ancestor) return true;
            return false;
        }

        /// <summary>The nearest ancestor (or the object itself) of type T; null for a null object.</summary>
        public static T GetInternalParentOfType<T>(ProjectObject obj) where T : class => obj?.GetInternalParentOfType<T>();
    }
}
