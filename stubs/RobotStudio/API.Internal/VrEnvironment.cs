// Stand-in for the RobotStudio host: the VR environment that starts and ends the headset session.
using System;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.API.Internal
{
    /// <summary>
    /// One session at a time: StartSession opens it on a station, shows the active view in the headset's interleaved
    /// stereo mode and raises SessionStarted; EndSession closes it and turns that view back to Mono.
    /// </summary>
    public static partial class VrEnvironment
    {
        private static GraphicControl _view;

        public static event EventHandler SessionStarted;
        public static event EventHandler SessionEnded;

        public static VrSession Session { get; private set; }

        /// <summary>True while a VR headset (with its two hand controllers) is plugged in.</summary>
        public static bool HeadsetPresent { get; set; }

        public static VrSession StartSession(Station station)
        {
            EndSession();
            _view = GraphicControl.ActiveGraphicControl;
            _view.StereoMode = GraphicStereoMode.Interleaved;
            Session = new VrSession(station);
            SessionStarted?.Invoke(null, EventArgs.Empty);
            return Session;
        }

        public static void EndSession()
        {
            if (Session == null) return;
            Session.ActivateMode(null);
            SessionEnded?.Invoke(null, EventArgs.Empty);
            Session = null;
            _view.StereoMode = GraphicStereoMode.Mono;
        }

        /// <summary>The host's VR toggle: ends the running session, or starts one on the open station while a headset is present.</summary>
        internal static void Toggle()
        {
            if (Session != null)
                EndSession();
            else if (HeadsetPresent && Station.ActiveStation != null)
                StartSession(Station.ActiveStation);
        }
    }
}
