// Stand-in for the RobotStudio host: the undo manager's delta states, kept as steps of the project's undo context.
using DRAVEVIO.Robotics.RobotStudio;

namespace RobotStudio.API.Core
{
    public static partial class UndoManager
    {
        public static void AppendDeltaState(string name, bool append) => Project.UndoContext.AppendToUndoStep(name);

        public static void EndDeltaState() => Project.UndoContext.EndUndoStep();
    }
}
