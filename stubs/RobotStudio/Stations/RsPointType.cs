// Stand-in for the RobotStudio host: the role of a point in a path.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum RsPointType
    {
        Target, Via, Circular, ProcessStart, ProcessVia, ProcessCircle, ProcessCircleEnd,
        None, To, ToPoint, ToJoint, Cartesian, ArcStartPt, ArcEndPt, FineLinearPt,
        Linear, RsPoint,
        Joint = ToJoint, LINEAR = ProcessVia, ARC_MID = ProcessCircle, ARC_END = ProcessCircleEnd
    }
}
