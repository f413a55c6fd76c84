using System;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Keeps the ribbon's programs combo in step with the station: item 0 plays the station's own simulation setup,
    /// item 1 synchronizes and simulates the active task's active path (what the simulation commands read).
    /// </summary>
    public class SimulationManager
    {
        private static SimulationManager simulationManager;

        private SimulationManager()
        { }

        public static SimulationManager Instance
        {
            get
            {
                if (simulationManager == null)
                {
                    simulationManager = new SimulationManager();
                }
                return simulationManager;
            }
        }

        internal void Init()
        {
            PopulateProgramsComboBox();
        }

        internal void PopulateProgramsComboBox()
        {
            try
            {
                CommandBarComboBox programsComboBox = CommandBarComboBox.FromID(TabArcWeldingDef.RBN_PROGRAM_COMBO_BOX_ID);
                if (programsComboBox == null)
                {
                    return;
                }
                programsComboBox.Items.Clear();
                programsComboBox.Items.Add(new CommandBarComboBoxItem("Simulation Setup", TabArcWeldingDef.Rbn_Simulation_Setup_ID));

                RsTask task = Station.ActiveStation?.ActiveTask;
                RsPathProcedure activePath = task?.ActivePathProcedure;
                if (activePath != null)
                {
                    programsComboBox.Items.Add(new CommandBarComboBoxItem(task.Name + ": " + activePath.Name, activePath));
                }
                programsComboBox.SelectedIndex = programsComboBox.Items.Count - 1;
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }
    }
}
