using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Helpers of the add-in's UI: command state and the markups of the workpieces.
    /// </summary>
    internal static class UIHelperFunctions
    {
        internal static void UpdateCommandBarButton(string id, bool enabled)
        {
            CommandBarButton button = CommandBarButton.FromID(id);
            if (button != null)
            {
                button.DefaultEnabled = enabled;
            }
        }

        /// <summary>
        /// The markup parts of all workpieces.
        /// </summary>
        internal static List<Part> GetAllMarkups()
        {
            Station station = Station.ActiveStation;
            if (station == null)
            {
                return new List<Part>();
            }
            return WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs
                .SelectMany(w => w.MarkupGCGRefs)
                .SelectMany(g => g.MarkupPartRefs)
                .Select(p => station.GetObjectFromUniqueId(p.PartUniqueId) as Part)
                .Where(p => p != null)
                .Distinct()
                .ToList();
        }

        internal static bool IsMarkupLabelShown(Part part)
        {
            return part != null && ShowLabelManager.Instance.ListParts.ContainsKey(part.UniqueId);
        }

        internal static bool IsAllMarkupLabelShown()
        {
            return GetAllMarkups().All(IsMarkupLabelShown);
        }
    }
}
