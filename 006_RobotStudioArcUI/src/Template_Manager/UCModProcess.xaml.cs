/*
 * Code-behind for the process editing user control; its constructor only builds the layout
 * declared in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager
{
    /// <summary>
    /// Interaction logic for UCModProcess.xaml
    /// </summary>
    public partial class UCModProcess : UserControl
    {
        public UCModProcess()
        {
            // Creates the controls declared in the markup, and must run before any named element
            // of the control is used.
            this.InitializeComponent();
        }
    }
}
