using System;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Raised when a components-browser node changes.
    /// </summary>
    public delegate void ChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// A selected group: the markup group of a workpiece or another group.
    /// </summary>
    public enum GCGType
    {
        MarkupGCG,
        GCG
    }

    /// <summary>
    /// The weld parameters written to the CSV export.
    /// </summary>
    public enum WeldParamType
    {
        TransportSpeed,
        WireSize,
        Efficiency,
        StartTime,
        EndTime,
        WeldSpeed,
        WireFeedSpeed
    }

    /// <summary>
    /// Frames a target's orientation is shown in.
    /// </summary>
    public enum Frames
    {
        XYS,
        World
    }

    /// <summary>
    /// Frames a target's position is shown in.
    /// </summary>
    public enum PosFrames
    {
        World,
        WorkObject,
        Local,
        UCS
    }
}
