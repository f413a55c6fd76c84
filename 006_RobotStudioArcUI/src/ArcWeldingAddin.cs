using System;
using System.IO;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// The add-in's start: RobotStudio calls AddinMain when it loads the add-in
    /// </summary>
    public static class ArcWeldingAddin
    {
        private const string PowerPacFeature = "Arcing_PowerPac";
        private const string RobotStudioFeature = "RobotStudio";
        private const string LicenseVersion = "2008";
        private static bool _stationOpen;

        public static void AddinMain()
        {
            var ui = UIManager.Instance;
            ui.PowerPacLicenseValid = ArcLicenseValidator.IsLicenseValid(PowerPacFeature, LicenseVersion);
            ui.RobotStudioLicenseValid = ArcLicenseValidator.IsLicenseValid(RobotStudioFeature, LicenseVersion);

            Run(ui.InitRibbonTabs);
            Run(ui.InitBrowsers);
            ui.InitUI();

            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
            if (Project.ActiveProject is Station)
                StationOpened();
        }

        private static void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            if (_stationOpen)
                StationClosed();
            if (Project.ActiveProject is Station)
                StationOpened();
        }

        private static void StationOpened()
        {
            _stationOpen = true;
            var ui = UIManager.Instance;
            Run(WriteDefaultDocuments);
            Run(ui.InitControllersAndArcObjects);
            Run(() => ui.PowerPacPathBrowser.LoadPathBrowser());
            Run(() => TemplateManager.Instance.LoadTemplates());
            Run(() => ui.PowerPacPathBrowser.SubscribeSelectionEvents());
            Run(() => ui.PowerPacComponentsBrowser.SubscribeSelectionEvents());
            Run(ui.CustomizeContextMenuCommands);
        }

        /// <summary>
        /// A station opened without the add-in's documents gets them: the supported generic-data list shipped beside
        /// the add-in, and for each motion task a process-template list holding the default templates "Move" and "Arc".
        /// </summary>
        private static void WriteDefaultDocuments()
        {
            Station station = Station.ActiveStation;
            string genDataList = AppSettings.SupportedGenDataListDocName;
            if (!ArcHelperFunctions.StnDocumentPresent(genDataList))
                station.Documents.Add(new ProjectDocument(genDataList, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(ArcWeldingAddin).Assembly.Location) ?? string.Empty, genDataList))));

            foreach (RsIrc5Controller controller in station.Irc5Controllers)
            {
                foreach (RsTask task in controller.Tasks)
                {
                    string processList = AppSettings.GetPathProcessListDocName(task);
                    if (task.IsMotionTask && !ArcHelperFunctions.StnDocumentPresent(processList))
                        ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(station, DefaultTemplates(task), processList);
                }
            }
        }

        /// <summary>
        /// "Move": approach, start, via, end and depart as moves; "Arc": the same, with start, via and end on the
        /// task's arc welding process definition (the one whose linear instruction is an ArcL) where it has one.
        /// </summary>
        private static PpPathProcessCollection DefaultTemplates(RsTask task)
        {
            var move = new PpPathProcessTemplate("Move", "Default move template");
            move.Init(task, true);
            var arc = new PpPathProcessTemplate("Arc", "Default arc welding template");
            arc.Init(task, true);

            string arcDefinition = null, arcTemplate = null;
            foreach (RsProcessDefinition definition in task.ProcessDefinitions)
            {
                foreach (RsProcessTemplate template in definition.ProcessTemplates)
                {
                    if (arcDefinition == null && template.GetTemplate(MotionType.Linear)?.Name.StartsWith("ArcL") == true)
                    {
                        arcDefinition = definition.Name;
                        arcTemplate = template.Name;
                    }
                }
            }
            if (arcDefinition != null)
            {
                foreach (PpInstructionTemplate instruction in arc.Instructions)
                {
                    if (instruction.InstructionType is PpInstructionType.ProcStart or PpInstructionType.ProcVia or PpInstructionType.ProcEnd)
                    {
                        instruction.DefinitionName = arcDefinition;
                        instruction.TemplateName = arcTemplate;
                    }
                }
                arc.Init(task, false);
            }
            return new PpPathProcessCollection { Templates = { move, arc } };
        }

        private static void StationClosed()
        {
            _stationOpen = false;
            var ui = UIManager.Instance;
            Run(() => ui.PowerPacPathBrowser.UnsubscribeSelectionEvents());
            Run(() => ui.PowerPacComponentsBrowser.UnsubscribeSelectionEvents());
            Run(ui.ClearUIContents);
            Run(ui.ResetContextMenuCommands);
            Run(() => ArcStation.Instance?.Dispose());
        }

        private static void Run(Action step)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }
    }
}
