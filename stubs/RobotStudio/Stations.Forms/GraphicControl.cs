// Stand-in for the RobotStudio host: the 3D view control of a document window.
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class GraphicControl : Control
    {
        private static readonly System.Collections.Generic.List<GraphicControl> _all = new System.Collections.Generic.List<GraphicControl>();

        /// <summary>Every view made is listed; the last one made is the active one.</summary>
        public GraphicControl() { _all.Add(this); ActiveGraphicControl = this; }

        public static GraphicControl[] GetAllGraphicControls() => _all.ToArray();

        /// <summary>Redraws every view (nothing is drawn by this stand-in).</summary>
        public static void UpdateAll() { if (SuspendUpdate) return; foreach (GraphicControl g in _all) g.Invalidate(); }

        /// <summary>While true, UpdateAll redraws nothing.</summary>
        public static bool SuspendUpdate { get; set; }

        /// <summary>The display offers Mono, and the interleaved mode (the headset's) while a VR headset is present.</summary>
        public static bool IsStereoModeAvailable(GraphicStereoMode mode) =>
            mode == GraphicStereoMode.Mono || (mode == GraphicStereoMode.Interleaved && global::RobotStudio.API.Internal.VrEnvironment.HeadsetPresent);

        /// <summary>The picker of this view: what a pick selects and snaps to, and the last picked point.</summary>
        public Picker Picker { get; } = new Picker();

        public GraphicStereoMode StereoMode { get; set; } = GraphicStereoMode.Mono;

        /// <summary>The camera: where it looks from and at (FlyTo moves it there).</summary>
        public Math.Vector3 CameraPosition { get; private set; }
        public Math.Vector3 CameraTarget { get; private set; }

        public void FlyTo(Math.Vector3 position, Math.Vector3 target, float time) { CameraPosition = position; CameraTarget = target; }

        /// <summary>Moves the camera so that it looks at center from the same offset as before.</summary>
        public void ViewCenter(Math.Vector3 center, float time) { FlyTo(CameraPosition + (center - CameraTarget), center, time); }

        /// <summary>The object the view is zoomed onto, null when none.</summary>
        public object ExaminedObject { get; private set; }

        public bool CanExamineObject(object obj) { return obj is ProjectObject; }

        public void ExamineObject(object obj, float time) { ExaminedObject = obj; }

        public bool CanUnexamine() { return ExaminedObject != null; }

        public void Unexamine(float time) { ExaminedObject = null; }

        private static GraphicControl _active;

        /// <summary>The 3D view with the focus; one view is made on first use.</summary>
        public static GraphicControl ActiveGraphicControl
        {
            get { return _active ?? (_active = new GraphicControl()); }
            set { _active = value; }
        }

        /// <summary>The temporary graphics drawn in this view.</summary>
        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();
    }
}
