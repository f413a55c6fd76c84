namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// What a context-menu command was started on.
    /// </summary>
    public enum SelectionType
    {
        Instruction,
        PathProcedure,
        ProcessSection
    }
}
