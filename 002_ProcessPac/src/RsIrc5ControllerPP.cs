/*
 * Extension methods on an RsIrc5Controller. One finds the live RobControllerConnection whose
 * system id matches the controller's. The others inspect the controller's tasks to detect, list or
 * look up motion tasks. They share no state and need no call order; each call walks the controller
 * manager's references or the controller's task collection again.
 */
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// Extension class for RsIrc5ControllerPP
    /// </summary>
    public static class RsIrc5ControllerPPExtensions
    {
        /// <summary>
        /// Returns null when no robot-controller reference has a matching system id.
        /// </summary>
        public static RobControllerConnection GetControllerConnectionXX(this RsIrc5Controller Irc5Cont)
        {
            RobControllerConnection ctrlC = null;
            foreach (ControllerObjectReference ctrlr in ControllerManager.ControllerReferences)
            {
                if (ctrlr.ControllerType == ControllerType.RobotController)
                {
                    // The "B" format gives the braced GUID form, upper-cased here, so the ordinal
                    // string comparison below matches only if Irc5Cont.SystemId is stored in that
                    // same braced upper-case form.
                    string guid = ctrlr.SystemId.ToString("B").ToUpperInvariant();
                    if (guid == Irc5Cont.SystemId)
                    {
                        ctrlC = ctrlr.RobControllerConnection;
                        // Stops at the first matching reference.
                        break;
                    }
                }
            }

            return ctrlC;
        }

        public static bool HasMultiMotionTasks(this RsIrc5Controller Controller)
        {
            int motionTaskCount = 0;
            foreach (RsTask task in Controller.Tasks)
            {
                if (task.IsMotionTask) motionTaskCount++;
                // Returns as soon as a second motion task is counted. Zero or one motion task
                // falls through to false.
                if (motionTaskCount > 1) return true;
            }
            return false;
        }

        public static List<string> GetAllMotionTaskNames(this RsIrc5Controller Controller)
        {
            var taskNamesList = new List<string>();
            foreach (RsTask task in Controller.Tasks)
            {
                // Names keep the order of Controller.Tasks; the list is empty when there is no
                // motion task.
                if (task.IsMotionTask) taskNamesList.Add(task.Name);
            }
            return taskNamesList;
        }

        public static RsTask GetMotionTaskByName(this RsIrc5Controller Controller, string TaskName)
        {
            RsTask motionTask = null;
            // Any exception from the name lookup or from reading IsMotionTask is swallowed, so the
            // result is null. A found task that is not a motion task also gives null.
            try
            {
                RsTask findTask = Controller.Tasks[TaskName];
                if (findTask.IsMotionTask)
                    motionTask = findTask;
            }
            catch { }

            return motionTask;
        }
    }
}
