/*
 * Groups static helpers of three kinds: undo-step wrappers around the shared Project.UndoContext,
 * lookups of temporary-graphics collections across the open graphic controls, and string utilities
 * that trim names or split off a trailing index number. The undo wrappers open or append to a
 * step, run the action, roll back if it throws, and end the step in a finally block.
 * RemoveIndexNumber and GetIndexNumber use the same right-to-left digit scan and rely on
 * ReverseString to put the collected characters back in order.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class ProcessPacHelper
    {
        /// <summary>
        /// Runs operation inside a new undo step named name. If operation throws, the step is
        /// rolled back and the exception is not rethrown, so the caller sees no error. EndUndoStep
        /// in the finally block closes the step whether or not the action succeeded.
        /// </summary>
        public static void WithUndo(string name, Action operation)
        {
            Project.UndoContext.BeginUndoStep(name);
            try
            {
                operation();
            }
            catch
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
        /// <summary>
        /// Same pattern as WithUndo, but it starts with AppendToUndoStep rather than BeginUndoStep.
        /// The rollback on failure and the closing EndUndoStep are the same.
        /// </summary>
        public static void WithUndoAppend(string name, Action operation)
        {
            Project.UndoContext.AppendToUndoStep(name);
            try
            {
                operation();
            }
            catch
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// With OnlyStereoModeWindow set, returns the temporary graphics of the first control in
        /// stereo-window or frustum mode. If the flag is false or no such control exists, it falls
        /// back to the active station's collection.
        /// </summary>
        public static TemporaryGraphicCollection GetTemporaryGraphicCollection(bool OnlyStereoModeWindow = false)
        {
            if (OnlyStereoModeWindow)
            {
                foreach (var gc in GraphicControl.GetAllGraphicControls().ToList())
                {
                    if (gc.StereoMode == GraphicStereoMode.StereoModeWindow || gc.StereoMode == GraphicStereoMode.Frustum)
                        return gc.TemporaryGraphics;
                }
            }

            return Station.ActiveStation.TemporaryGraphics;
        }

        /// <summary>
        /// True as soon as any open graphic control is in mono mode; false when none are open or
        /// all use a stereo mode.
        /// </summary>
        public static bool NormalGraphicControlWindowOpen()
        {    
            foreach (var gc in GraphicControl.GetAllGraphicControls().ToList())
            {
                if (gc.StereoMode == GraphicStereoMode.Mono)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first mono control's temporary graphics, or null when no mono control is
        /// open, so callers must check for null.
        /// </summary>
        public static TemporaryGraphicCollection GetNormalGraphicControlTempGraphicCollection()
        {
            foreach (var gc in GraphicControl.GetAllGraphicControls().ToList())
            {
                if (gc.StereoMode == GraphicStereoMode.Mono)
                    return gc.TemporaryGraphics;
            }

            return null;
        }

        /// <summary>
        /// Keeps the last MaxLength characters, then optionally drops one leading underscore, so
        /// the result can be one character shorter than MaxLength. Example: "Path_Weld" with
        /// MaxLength 5 gives "_Weld", or "Weld" with RemoveFirstUnderscore.
        /// </summary>
        public static string TrimStringLengthKeepEnd(this string InString, int MaxLength, bool RemoveFirstUnderscore)
        {
            string res;

            res = InString;

            if (InString.Length > MaxLength)
                res = InString.Substring(InString.Length - MaxLength);

            if (RemoveFirstUnderscore == true)
            {
                char ch = '_';
                if (res.Length > 0 && res[0] == ch)
                    res = res.Remove(0, 1);
            }

            return res;
        }

        /// <summary>
        /// Splits a trailing run of digits off the trimmed string. Scanning from the end, digits
        /// are collected until the first non-digit, and after that every character goes to the name
        /// part. Both parts are built reversed and restored by ReverseString. Example: "Target_10"
        /// returns "Target_" with IndexNumber 10, while "Target" returns itself with 0. A digit run
        /// too large for an int makes Convert.ToInt32 throw.
        /// </summary>
        public static string RemoveIndexNumber(this string InString, out int IndexNumber)
        {
            IndexNumber = 0;
            string res = String.Empty;
            string decSeqRev = String.Empty;
            bool indexNumberContinues = true;

            if (InString.Length > 0)
            {
                string trimString = InString.Trim();
                for (int i1 = trimString.Length - 1; i1 >= 0; i1--)
                {
                    char ch = trimString[i1];
                    if (Char.IsDigit(trimString[i1]) && indexNumberContinues)
                    {
                        decSeqRev = decSeqRev + trimString[i1];
                    }
                    else
                    {
                        indexNumberContinues = false;
                        res = res + trimString[i1];
                    }
                }
            }

            if (decSeqRev.Length > 0)
                IndexNumber = Convert.ToInt32(ProcessPacHelper.ReverseString(decSeqRev));

            return ProcessPacHelper.ReverseString(res);

        }

        /// <summary>
        /// Same scan as RemoveIndexNumber but keeps only the number. It returns false and 0 when
        /// there are no trailing digits, so "A12B" gives false.
        /// </summary>
        public static bool GetIndexNumber(string InString, out int IndexNumber)
        {
            IndexNumber = 0;
            string decSeqRev = String.Empty;
            bool indexNumberContinues = true;

            if (InString.Length > 0)
            {
                string trimString = InString.Trim();
                for (int i1 = trimString.Length - 1; i1 >= 0; i1--)
                {
                    char ch = trimString[i1];
                    if (Char.IsDigit(trimString[i1]) && indexNumberContinues)
                    {
                        decSeqRev = decSeqRev + trimString[i1];
                    }
                    else
                    {
                        indexNumberContinues = false;
                    }
                }
            }

            if (decSeqRev.Length > 0)
            {
                IndexNumber = Convert.ToInt32(ProcessPacHelper.ReverseString(decSeqRev));
                return true;
            }
            else return false;


        }

        /// <summary>
        /// Builds the reversed string one character at a time; empty input gives an empty string.
        /// </summary>
        private static string ReverseString(string In)
        {
            string res = String.Empty;
            if (In.Length > 0)
                for (int j = In.Length - 1; j >= 0; j--)
                    res = res + In[j];

            return res;
        }
    }
}
