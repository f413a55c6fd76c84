// Stand-in for the RobotStudio host: undo steps (names kept; no state is rolled back).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public enum CancelUndoStepType { Rollback, Keep, Undo = Rollback, RollBack = Rollback }

    public partial class UndoContext
    {
        private readonly Stack<string> _open = new Stack<string>();

        /// <summary>Names of the finished undo steps, the last one last.</summary>
        public List<string> Steps { get; } = new List<string>();

        public bool IsInUndoStep => _open.Count > 0;
        public string CurrentUndoStepName => _open.Count > 0 ? _open.Peek() : null;

        public void BeginUndoStep(string name) => _open.Push(name ?? string.Empty);

        public void EndUndoStep()
        {
            if (_open.Count > 0) Steps.Add(_open.Pop());
        }

        /// <summary>Joins the work that follows to the last finished step.</summary>
        public void AppendToUndoStep(string name)
        {
            if (Steps.Count > 0) Steps.RemoveAt(Steps.Count - 1);
            _open.Push(name ?? string.Empty);
        }

        public void AppendToUndoStep(string name, bool forceAppend) => AppendToUndoStep(name);

        private readonly Stack<string> _suspended = new Stack<string>();

        /// <summary>Puts the open step aside until ResumeUndoStep.</summary>
        public void SuspendUndoStep() { if (_open.Count > 0) _suspended.Push(_open.Pop()); }

        public void ResumeUndoStep() { if (_suspended.Count > 0) _open.Push(_suspended.Pop()); }

        /// <summary>Forgets every step.</summary>
        public void Clear() { Steps.Clear(); _open.Clear(); _suspended.Clear(); }

        public event EventHandler Undone;
        public event EventHandler Redone;

        public void CancelUndoStep(CancelUndoStepType type)
        {
            if (_open.Count > 0) _open.Pop();
        }
    }
}
