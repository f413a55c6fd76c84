/*
 * Static wrappers around the project's undo context that open, close, roll back and clear undo
 * steps, and that track a temporary step in the shared TempUndoActive flag. UndoStepStart and
 * UndoStepEnd log COM and other errors instead of throwing, while the other methods let exceptions
 * reach the caller. UndoStartTemp or UndoSuspendTemp sets the flag. UndoResumeTemp resumes only
 * while it is set, and UndoEndTemp ends an open step and clears the flag.
 */
using DRAVEVIO.Robotics.RobotStudio;
using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Power Pac Undo relate methods
    /// </summary>
    public class PPUndo
    {
        /// <summary>
        /// Shared by all the temp methods; it is set on a temporary start or suspend and cleared
        /// only by UndoEndTemp.
        /// </summary>
        public static bool TempUndoActive = false;

        public static void UndoStepStart(string undoStepName, bool appendIfPossible)
        {
            try
            {
                // When a step is already open the call joins it under that step's current name, so
                // undoStepName is used only when a new step begins.
                if (Project.UndoContext.IsInUndoStep)
                {
                    Project.UndoContext.AppendToUndoStep(Project.UndoContext.CurrentUndoStepName);
                }
                else if (!Project.UndoContext.IsInUndoStep)
                {
                    Project.UndoContext.BeginUndoStep(undoStepName);
                }
            }
            catch (COMException cex)
            {
                // COM errors are written to the output log with only their message; other
                // exceptions go to Helper.ErrorLog.
                Helper.OutputLog(LogMessageSeverity.Error, cex.Message, "");
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        public static void UndoStepEnd()
        {
            try
            {
                if (Project.UndoContext.IsInUndoStep)
                {
                    Project.UndoContext.EndUndoStep();
                }
            }
            catch (COMException cex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, cex.Message, "");
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        public static void UndoStepClear()
        {
            Project.UndoContext.Clear();
            return;
        }

        public static void UndoStepRollback()
        {
            Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            return;
        }

        public static void UndoStartTemp(string name)
        {
            Project.UndoContext.BeginUndoStep(name);
            TempUndoActive = true;
            return;
        }

        public static void UndoEndTemp()
        {
            if (TempUndoActive)
            {
                if (Project.UndoContext.IsInUndoStep)
                {
                    Project.UndoContext.EndUndoStep();
                }
            }

            TempUndoActive = false;
            return;
        }

        public static void UndoSuspendTemp()
        {
            if (Project.UndoContext.IsInUndoStep)
            {
                Project.UndoContext.SuspendUndoStep();
                TempUndoActive = true;
            }
        }

        public static void UndoResumeTemp()
        {
            if (TempUndoActive)
            {
                Project.UndoContext.ResumeUndoStep();
            }
        }
    }
}
