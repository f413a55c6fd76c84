/*
 * Records the objects a post-processing run adds to the station and controller (a temporary module
 * name, a path procedure, data declarations and the simulation configuration active beforehand) so
 * they can be undone later. TryRestoreAllObjects first removes the client-side path and
 * declarations and restores the earlier simulation configuration. It then deletes the temporary
 * module on the controller. Each step logs errors instead of throwing and clears its references in
 * a finally block, so a step is not repeated on a later call.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools
{
    /// <summary>
    /// A container for all the temporary objects created for the Post Motion Cleanup Post Processor
    /// </summary>
    public class PostMotionCleanupPP
    {
        internal RsTask ModifiedTask { get; set; } = null;

        internal string TemporaryModule { get; set; } = null;

        internal RsPathProcedure TemporaryPath { get; set; } = null;

        internal SimulationConfiguration ActiveConfigurationBefore { get; set; } = null;

        private List<RsDataDeclaration> _temporaryDeclarations = null;
        internal List<RsDataDeclaration> TemporaryDeclarations
        {
            get
            {
                // Created on first access so callers can add declarations without a null check;
                // TryRemoveClientObjects sets it back to null once it has removed them.
                if (_temporaryDeclarations == null) { _temporaryDeclarations = new List<RsDataDeclaration>(); }
                return _temporaryDeclarations;
            }
        }

        /// <summary>
        /// Attempts to revert back to the original test environment
        /// </summary>
        internal async Task TryRestoreAllObjects()
        {
            // Runs first because it needs ModifiedTask to find the task and its station, and the
            // finally block below clears ModifiedTask.
            TryRestoreClientObjects();

            try
            {
                if (TemporaryModule != null && ModifiedTask != null)
                {
                    var controllerId = ((DRAVEVIO.Robotics.RobotStudio.Stations.RsIrc5Controller)ModifiedTask.Parent).SystemId;
                    var conn = ModifiedTask.GetControllerConnection();
                    // The module deletion runs only while the Edit mastership resource is held on
                    // the controller connection.
                    await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Edit, async () =>
                    {
                        // Up to four attempts, each after a one-second wait. Success sets the
                        // counter to zero to leave the loop. If every attempt fails, the loop ends
                        // after about four seconds without throwing and the module stays on the
                        // controller.
                        var numTimesToTry = 4;
                        while (numTimesToTry > 0)
                        {
                            await Task.Delay(1000);
                            try
                            {
                                await conn.Rapid.DeleteModule(ModifiedTask.Name, TemporaryModule);
                                numTimesToTry = 0;
                            }
                            catch
                            {
                                numTimesToTry--;
                            }
                        }
                    }, true);
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLogDebug(LogMessageSeverity.Error, ex.Message);
            }
            finally
            {
                // Cleared even when deletion failed, so later calls skip the controller step.
                ModifiedTask = null;
                TemporaryModule = null;
            }
        }

        /// <summary>
        /// Attempts to remove the temporary DataDeclarations, and Path Procedure created by the Post Motion Cleanup Post Processor
        /// </summary>
        internal void TryRemoveClientObjects()
        {
            // With no task there is nothing to remove from, and the path and declaration
            // references are left as they are.
            if (ModifiedTask == null) { return; }
            if(TemporaryPath != null) 
            { 
                try { ModifiedTask.PathProcedures.Remove(TemporaryPath); } 
                catch (Exception ex) 
                { 
                    Helper.OutputLogDebug(LogMessageSeverity.Error, ex.Message);
                }
                finally
                {
                    TemporaryPath = null;
                }
            }
            if (_temporaryDeclarations != null)
            {
                try
                {
                    // An exception from one Remove ends the loop early, and the finally block
                    // still clears the whole list.
                    foreach (var dataDec in _temporaryDeclarations)
                    {
                        ModifiedTask.DataDeclarations.Remove(dataDec);
                    }
                }
                catch (Exception ex) { Helper.OutputLogDebug(LogMessageSeverity.Error, ex.Message); }
                finally
                {
                    _temporaryDeclarations.Clear();
                    _temporaryDeclarations = null;
                }
            }
        }

        /// <summary>
        /// Attempts to revert back to the original test environment within the Client
        /// </summary>
        private void TryRestoreClientObjects()
        {
            TryRemoveClientObjects();

            // Resolves to null if any link is missing or the project is not a Station, which skips
            // the configuration restore below.
            var station = ModifiedTask?.Parent?.ContainingProject as Station;

            try
            {
                var activeConfigurationAfter = Simulator.ActiveConfiguration;
                var simulationConfigurations = station?.SimulationConfigurations;
                // Only when the configuration changed: the earlier one becomes active again, and
                // the one that replaced it is removed from the station.
                if (simulationConfigurations != null && !activeConfigurationAfter.Equals(ActiveConfigurationBefore))
                {
                    Simulator.ActiveConfiguration = ActiveConfigurationBefore;
                    simulationConfigurations.Remove(activeConfigurationAfter);
                }
            }
            catch (Exception ex) { Helper.OutputLogDebug(LogMessageSeverity.Error, ex.Message); }
            finally
            {
                ActiveConfigurationBefore = null;
            }
        }
    }
}
