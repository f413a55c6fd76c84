// Stand-in for the RobotStudio host: the stereo mode of a 3D view.
namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public enum GraphicStereoMode { Mono, StereoModeWindow, Frustum, Interleaved, AnaglyphInterleaved, OFF = Mono, MonographicMode = Mono }
}
