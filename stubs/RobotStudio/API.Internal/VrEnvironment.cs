// Stand-in for the RobotStudio host: the VR environment that starts and ends the headset session.
using System;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    /// <summary>One session at a time: StartSession opens it on a station and raises SessionStarted, EndSession closes it.</summary>
    public static partial class VrEnvironment
    {
        public static event EventHandler SessionStarted;
        public static event EventHandler SessionEnded;

        public static VrSession Session { get; private set; }

        public static VrSession StartSession(Station station)
        {
            EndSession();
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
        }
    }
}
