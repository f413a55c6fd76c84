// Stand-in for the RobotStudio host: what a graphics picker may select (flags).
namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    [System.Flags]
    public enum SelectionModes
    {
        None = 0,
        Face = 1,
        Edge = 2,
        LineSegment = 4,
        Target = 8,
        Path = 16,
        Paths = 32,
        Instruction = 64,
        MoveInstruction = 128,
        RobotInstruction = 256,
        Toolpath = 512,
        Markup = 1024,
    }
}
