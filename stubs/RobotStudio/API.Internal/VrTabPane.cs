// Stand-in for the RobotStudio host: the VR tab pane holding the add-ins' tab menus.
using System.Collections.Generic;
using System.Linq;

namespace RobotStudio.API.Internal
{
    public partial class VrTabPane
    {
        VrTabMenuPane _selected;

        public List<VrTabMenuPane> MenuPanes { get; } = new List<VrTabMenuPane>();

        /// <summary>The tab chosen last, else the last one added.</summary>
        public VrTabMenuPane SelectedPane
        {
            get => _selected != null && MenuPanes.Contains(_selected) ? _selected : MenuPanes.LastOrDefault();
            set => _selected = value;
        }
    }
}
