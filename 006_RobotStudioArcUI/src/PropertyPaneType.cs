namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Which view the property pane shows for the current selection.
    /// </summary>
    public enum PropertyPaneType
    {
        None,
        Markup,
        Workpiece,
        RsInstruction,
        RsTarget,
        Generic
    }
}
