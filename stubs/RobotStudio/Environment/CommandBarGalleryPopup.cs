// Stand-in for the RobotStudio host: a gallery popup of command buttons in a ribbon group.
using System;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class CommandBarGalleryPopup : CommandBarPopup
    {
        public CommandBarGalleryPopup(string id, string caption) : base(id, caption) { }

        public CommandBarControlCollection GalleryControls { get; } = new CommandBarControlCollection();

        public event EventHandler UpdateContent;

        /// <summary>Raised by the host before it opens the gallery.</summary>
        public void RaiseUpdateContent() => UpdateContent?.Invoke(this, EventArgs.Empty);

        public static new CommandBarGalleryPopup FromID(string id) => CommandBarControl.FromID(id) as CommandBarGalleryPopup;
    }
}
