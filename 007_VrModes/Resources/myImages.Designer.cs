using System.Drawing;
using System.Resources;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR
{
    /// <summary>
    ///   A strongly-typed resource class for the VR menu images.
    /// </summary>
    internal class myImages
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.VR.myImages", typeof(myImages).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   The image of the Process tab in the VR menu.
        /// </summary>
        internal static Bitmap VrProcessPac
        {
            get
            {
                return (Bitmap)ResourceManager.GetObject("VrProcessPac");
            }
        }
    }
}
