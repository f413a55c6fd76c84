using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public static class AppSettings
    {
        public const string ArcTempIndicatorName = "ArcTempIndicator";

        /// <summary>Gets or sets the simulation speed.</summary>
        /// <value>The simulation speed.</value>
        public static double SimulationSpeed { get; set; }

        /// <summary>Gets or sets the simulation resolution.</summary>
        /// <value>The simulation resolution.</value>
        public static double SimulationResolution { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is simulation full speed.
        /// </summary>
        /// <value><c>true</c> if this instance is simulation full speed; otherwise, <c>false</c>.</value>
        public static bool SimulationFullSpeed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [configuration mask axis1].
        /// </summary>
        /// <value><c>true</c> if [configuration mask axis1]; otherwise, <c>false</c>.</value>
        public static bool ConfigurationMaskAxis1 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [configuration include turns].
        /// </summary>
        /// <value><c>true</c> if [configuration include turns]; otherwise, <c>false</c>.</value>
        public static bool ConfigurationIncludeTurns { get; set; }

        /// <summary>
        /// Gets PathProcessListDocName
        /// </summary>
        /// <param name="Task">Task whose controller and name form the document name</param>
        /// <returns>Document name, or an empty string if the task has no controller</returns>
        public static string GetPathProcessListDocName(RsTask Task)
        {
            // The document name depends on an IRC5 controller that owns the task; without one the
            // empty string is returned, so callers must check for empty before using it as a file
            // name.
            RsIrc5Controller controller = Task.GetInternalParentOfType<RsIrc5Controller>();
            string docName = string.Empty;
            if(controller != null) {
                // Example: controller "C1" and task "T_ROB1" give "C1_T_ROB1_ProcessList.xml".
                docName = controller.Name + "_" + Task.Name + "_ProcessList.xml";
            }

            return docName;
        }

        /// <summary>
        /// Gets icon size when visualizations indicators.
        /// </summary>
        public static double IndicatorSize { get; set; } = 0.1;
        
        /// <summary>
        /// if true try controller.Reach() if status of RsRobotStatus is unknown.
        /// </summary>
        public static bool TryReachIfStatusUnknown { get; set; } = false;

        /// <summary>
        /// Path Process Name
        /// </summary>
        public static string ActivePathProcess { get; set; } = "";

        /// <summary>
        /// List SupportedGenData executed in the Contoller.
        /// </summary>
        public static string SupportedGenDataListDocName { get; set; } = "SupportedGenDataList.xml";

        /// <summary>
        /// set true/false when path process selected
        /// </summary>
        public static bool PathSelected { get; set; } = false;

        /// <summary>
        /// Returns the horizontal DPI relative to 96, for example 1.5 at 144 DPI. A temporary
        /// control is created only to obtain a Graphics object, and both are disposed before
        /// returning.
        /// </summary>
        public static double DpiScaleFactor()
        {
            double scaleFactor = 1;
            using (Control c = new Control())
            {
                using (System.Drawing.Graphics g = c.CreateGraphics())
                {
                    // 96 DPI is the 100% scaling baseline.
                    scaleFactor = g.DpiX / 96.0f;
                    return scaleFactor;
                }
            }
        }

        public static float VrFontSize { get; set; } = 9f;

        public static bool BlockProjectObjectChangedEvent { get; set; } = false;
    }
}
