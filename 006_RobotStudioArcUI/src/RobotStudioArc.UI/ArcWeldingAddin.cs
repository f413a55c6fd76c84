using System;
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
            Run(ui.InitControllersAndArcObjects);
            Run(() => ui.PowerPacPathBrowser.LoadPathBrowser());
            Run(() => TemplateManager.Instance.LoadTemplates());
            Run(ui.CustomizeContextMenuCommands);
        }

        private static void StationClosed()
        {
            _stationOpen = false;
            var ui = UIManager.Instance;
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
