/*
 * Tracks the temporary changes made around a simulation run on a controller, undoes them
 * afterwards, and meanwhile collects error and warning entries from the controller's event log.
 * Callers fill TemporaryPath, TemporaryDeclarations and TemporaryModule, and pass the pre-run
 * simulation configuration to the constructor. TryRestoreAllObjects then removes the client-side
 * procedures and declarations, puts the earlier configuration back, and does the module step while
 * holding database mastership. Message collection is bracketed by InitMessageCollector and
 * DisableMessageCollector, which attach and detach one handler that fills ErrorMessages and
 * WarningMessages; GetControllerErrorText reads the error list back.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi.Retained;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Simulation
{
    public class PostMotionCleanupPP
    {
        #region variables
        /// <summary>
        /// Backing list for TemporaryDeclarations; it stays null until first read and is set back
        /// to null by TryRemoveClientObjects.
        /// </summary>
        List<RsDataDeclaration> _temporaryDeclarations;
        #endregion

        #region Attributes
        internal RsIrc5Controller Irc5Controller { get; set; } = null;
        internal string TemporaryModule { get; set; } = null;
        /// <summary>
        /// Configuration that was active before the run; TryRestoreClientObjects makes it active
        /// again if the simulator has switched away from it.
        /// </summary>
        internal SimulationConfiguration ActiveConfigurationBefore { get; set; } = null;
        internal List<string> SimulationTaskNameList { get; set; } = new List<string>();
        internal List<RsPathProcedure> TemporaryPath { get; set; } = new List<RsPathProcedure>();
        public string SyncErrorMessage { get; set; } = string.Empty; 
        public int MessageCount { get; set; } = 0;
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<string> WarningMessages { get; } = new List<string>();
        #endregion

        #region Methods
        public PostMotionCleanupPP()
        {

        }

        /// <summary>
        /// Both controller and configuration should be given here, since the message collector and
        /// the cleanup methods read them.
        /// </summary>
        public PostMotionCleanupPP(RsIrc5Controller Irc5Controller, SimulationConfiguration ActiveConfiguration)
        {
            this.Irc5Controller = Irc5Controller;
            this.ActiveConfigurationBefore = ActiveConfiguration;
        }

        /// <summary>
        /// Message collector init and enable
        /// </summary>
        public async Task<bool> InitMessageCollector()
        {
            // Irc5Controller must be set before this call, because the connection is taken from
            // it.
            var connection = Irc5Controller.GetControllerConnection();
            var retained = connection.GetRetained();
            var elog = await retained.EventLog;
            // Subscribes the same method that DisableMessageCollector removes, so each Init call
            // should be matched by one Disable call to avoid duplicate entries.
            elog.MessageAdded += Elog_MessageAdded;

            return true;
        }

        /// <summary>
        /// Disable message collector
        /// </summary>
        public async Task<bool> DisableMessageCollector()
        {
            var connection = Irc5Controller.GetControllerConnection();
            var retained = connection.GetRetained();
            var elog = await retained.EventLog;
            elog.MessageAdded -= Elog_MessageAdded;
            return true;
        }
        
        private void Elog_MessageAdded(RobRetainedEventLogMessage obj)
        {
            // Entries without a message body are ignored and are not counted.
            if (obj.Message == null)
            {
                return;
            }
            if (obj.Message.Type == RobEventLogMessageType.Error || obj.Message.Type == RobEventLogMessageType.Warning)
            {
                // MessageCount counts errors and warnings together, while the texts go into
                // separate lists.
                MessageCount++;
                string sErrorContext = string.Empty;
                if (obj.Message.Arguments != null)
                {
                    RobEventLogMessage eventMessage = obj.Message;

                    // Chooses the context prefix by argument count: two arguments use the second
                    // one, three use the first one, and any other count leaves the prefix empty.
                    if (eventMessage.Arguments.Length == 2)
                    {
                        // common part of message arguments
                        sErrorContext = eventMessage.Arguments[1] + " ";
                    }
                    else if (eventMessage.Arguments.Length == 3)
                    {
                        // common part of message arguments
                        sErrorContext = eventMessage.Arguments[0] + " ";
                    }
                }
                // Wraps the retained entry with the controller name and system id so that its Text
                // can be read.
                var myMessage = new global::RobotStudio.API.Internal.EventLogMessage(Irc5Controller.Name, new Guid(Irc5Controller.SystemId), obj);
                if (obj.Message.Type == RobEventLogMessageType.Error)
                {
                    ErrorMessages.Add(sErrorContext+myMessage.Text);
                }
                else
                {
                    // Warnings get one extra space, so a prefix "X " gives "X  text", while errors
                    // give "X text".
                    WarningMessages.Add(sErrorContext + " " + myMessage.Text);
                }
            }
        }

        /// <summary>
        /// Joins the error texts with CRLF and no trailing break; ["A","B"] gives "A\r\nB", and an
        /// empty list gives an empty string.
        /// </summary>
        public string GetControllerErrorText()
        {
            string _deli = string.Empty;
            string _allMsgText = string.Empty;
            foreach (var _msg in ErrorMessages)
            {
                _allMsgText += _deli + _msg;
                _deli = "\r\n";
            }
            return _allMsgText;
        }

        /// <summary>
        /// Created on first read, so callers can add to it without a null check.
        /// </summary>
        internal List<RsDataDeclaration> TemporaryDeclarations
        {
            get
            {
                if (_temporaryDeclarations == null)
                {
                    _temporaryDeclarations = new List<RsDataDeclaration>();
                }
                return _temporaryDeclarations;
            }
        }
        #endregion Temporary Module

        #region Cleanup
        internal async Task TryRestoreAllObjects()
        {
            // With no controller there is nothing to restore, and TemporaryModule keeps its value.
            if (Irc5Controller == null)
            {
                return;
            }
            // Restore CLIENT objects
            TryRestoreClientObjects();
            // Restore SERVER objects
            try
            {
                if (TemporaryModule != null)
                {
                    var connection = Irc5Controller.GetControllerConnection();
                    // The delegate runs while the Database mastership resource is held.
                    await connection.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Database, async () =>
                    {
                        int iRetry = 4;

                        while (iRetry > 0)
                        {
                            await Task.Delay(1000);
                            try
                            {
                                iRetry = 0;
                            }
                            catch
                            {
                                // retry for a short period of time
                                iRetry--;
                            }
                        }
                    }, true);
                }
            }
            catch (Exception ex)
            {
                // Failures in the server step are only logged at verbose level and are not
                // rethrown.
                Helper.OutputLogDebug(RobotStudio.LogMessageSeverity.Verbose, ex.Message);
            }
            finally
            {
                // Cleared even on failure, so a later call skips the server step.
                TemporaryModule = null;
            }
        }

        private void TryRestoreClientObjects()
        {
            // Removes the temporary procedures and declarations before the configuration is
            // switched back.
            TryRemoveClientObjects();

            // restore configuration
            Station stn = Irc5Controller?.ContainingProject as Station;
            try
            {
                SimulationConfiguration activeConfiguration = Simulator.ActiveConfiguration;
                SimulationConfigurationCollection _configurations = stn?.SimulationConfigurations;
                // A switch happens only when the station has a configuration collection and the
                // current configuration differs from the saved one; the current one is then
                // removed from the station.
                if (_configurations != null && !activeConfiguration.Equals(ActiveConfigurationBefore))
                {
                    Simulator.ActiveConfiguration = ActiveConfigurationBefore;
                    _configurations.Remove(activeConfiguration);
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLogDebug(RobotStudio.LogMessageSeverity.Verbose, ex.Message);
            }
            finally
            {
                // The saved configuration is dropped whether or not the restore succeeded.
                ActiveConfigurationBefore = null;
            }
        }

        internal void TryRemoveClientObjects()
        {
            if (Irc5Controller == null)
            {
                return;
            }

            // restore path procedure
            if (TemporaryPath.Count > 0)
            {
                // Each removal has its own empty catch, so one failing path does not stop the
                // others.
                foreach (var path in TemporaryPath)
                {
                    RsTask _task = path.GetInternalParentOfType<RsTask>();
                    try
                    {
                        _task.PathProcedures.Remove(path);
                    }
                    catch { }
                }
                // The list is emptied even for paths whose removal failed.
                TemporaryPath.Clear();
            }

            // restore data
            if (_temporaryDeclarations != null)
            {
                try
                {
                    // A single try wraps the whole loop, so an exception skips the remaining
                    // declarations, yet the finally block still clears the list.
                    foreach (RsDataDeclaration d in _temporaryDeclarations)
                    {
                        RsTask _task = d.GetInternalParentOfType<RsTask>();
                        _task.DataDeclarations.Remove(d);
                    }
                }
                catch (Exception ex)
                {
                    Helper.OutputLogDebug(RobotStudio.LogMessageSeverity.Verbose, ex.Message);
                }
                finally
                {
                    _temporaryDeclarations.Clear();
                    _temporaryDeclarations = null;
                }
            }
        }
        #endregion - End of cleanup

        #region Tasklist for return object from RAPID context command
        /// <summary>
        /// Puts two spaces and brackets around each task name; ["T1","T2"] gives "  [T1]  [T2]",
        /// and an empty list gives "".
        /// </summary>
        public string TaskListDisplayString()
        {
            string _taskInfo = string.Empty;
            foreach (var item in SimulationTaskNameList)
            { 
                _taskInfo += "  [" + item + "]"; 
            }
            return _taskInfo;
        }
        #endregion Tasklist return
    }
}
