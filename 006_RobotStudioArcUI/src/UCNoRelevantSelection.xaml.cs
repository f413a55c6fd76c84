using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Property-pane view shown when the selection has nothing the pane can show.
    /// </summary>
    public partial class UCNoRelevantSelection : UserControl
    {
        public UCNoRelevantSelection()
        {
            InitializeComponent();
            m_Message.Text = ResManager.GetString("MSG_NO_RELEVANT_SELECTION");
        }
    }
}
