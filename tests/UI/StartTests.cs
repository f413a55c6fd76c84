using System;
using System.Linq;
using System.Reflection;
using System.Text;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using RobotStudioArc.Tests.Common;
using Xunit;

namespace RobotStudioArc.Tests.UI
{
    public class StartTests
    {
        [Fact]
        public void AddinMain_AddsTheArcTabLoadsTheStationAndLeavesPremiumCommandsDisabled()
        {
            RsTask task = OpenArcWeldingStation();
            task.PathProcedures.Add(new RsPathProcedure("Path_10") { ModuleName = "m1" });
            ArcStation.InitializeArcStation(); // not the arc station another test left
            try
            {
                ArcWeldingAddin.AddinMain();

                var ids = UIEnvironment.RibbonTabs["ArcWeldingTab"].Groups.SelectMany(g => g.Controls)
                    .SelectMany(c => new[] { c }.Concat((c as CommandBarGalleryPopup)?.GalleryControls ?? Enumerable.Empty<CommandBarControl>()))
                    .Select(c => c?.Id).ToList();
                Assert.Contains("Rbn_MoveTo_ID", ids);
                Assert.Contains("Rbn_SimulationGroup_RecordViewer_ID", ids);
                Assert.Equal("IRC5_1", ArcStation.Instance.ActiveController.Name);
                Assert.Equal(new[] { "m1.Path_10" }, ArcStation.Instance.ActiveTask.Programs.SelectMany(p => p.PathCollection.Select(x => p.Name + "." + x.Name)));
                Assert.False(UIManager.Instance.IsLicensePremium());
                Assert.False(CommandBarButton.FromID("Rbn_SimulationGroup_RecordViewer_ID").Update().Enabled);
            }
            finally
            {
                Project.ActiveProject = null;
                UnhookAddin();
            }
        }

        [Fact]
        public void AddinMain_WritesTheTemplateAndGenericDataListsOnlyOnAStationWithoutThem()
        {
            RsTask task = OpenArcWeldingStation();
            try
            {
                ArcWeldingAddin.AddinMain();

                PpPathProcessCollection templates = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(Station.ActiveStation, AppSettings.GetPathProcessListDocName(task));
                Assert.Equal(new[] { "Arc", "Move" }, templates.GetAllNamesAsList(true));
                Assert.Equal(new[] { "Move", "ArcL", "ArcL", "ArcL", "Move" }, templates.GetProcessPath("Arc").Instructions.Select(i => i.DefinitionName));
                Assert.Equal(new[] { "welddata", "weavedata", "seamdata", "trackdata" },
                    ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName).GetDataTypesAsList());

                UnhookAddin();
                task = OpenArcWeldingStation();
                ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(Station.ActiveStation, new PpPathProcessCollection(ProcessTemplateTests.Fillet()), AppSettings.GetPathProcessListDocName(task));
                Station.ActiveStation.Documents.Add(new ProjectDocument(AppSettings.SupportedGenDataListDocName, Encoding.UTF8.GetBytes("<PpGenericDataTemplateCollection />")));
                var held = Station.ActiveStation.Documents.Select(d => d.Name + " " + Convert.ToBase64String(d.GetData())).ToList();

                ArcWeldingAddin.AddinMain();

                Assert.Equal(held, Station.ActiveStation.Documents.Select(d => d.Name + " " + Convert.ToBase64String(d.GetData())));
            }
            finally
            {
                Project.ActiveProject = null;
                UnhookAddin();
            }
        }

        /// <summary>The station of tests/Common on an arc welding system: without its option the add-in warns in a message box.</summary>
        internal static RsTask OpenArcWeldingStation()
        {
            RsTask task = CommonStation.Open();
            foreach (ControllerInfo info in new NetworkScanner().GetControllers(NetworkScannerSearchCriterias.Virtual))
                Controller.Connect(info, ConnectionType.Standalone, true).RobotWare.Options.Add(new RobotWareOption("633-4 Arc"));
            return task;
        }

        /// <summary>As the host unloading the add-in: the add-in's handlers leave the host's events, so that they reach no other test.</summary>
        internal static void UnhookAddin()
        {
            Assembly addin = typeof(ArcWeldingAddin).Assembly;
            var events = typeof(Project).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Select(f => (Field: f, Owner: (object)null)))
                .Concat(typeof(ProjectSelection).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => (Field: f, Owner: (object)Selection.SelectedObjects)));
            foreach (var (field, owner) in events)
                if (field.GetValue(owner) is Delegate handlers)
                    field.SetValue(owner, handlers.GetInvocationList().Where(h => h.Method.DeclaringType?.Assembly != addin).Aggregate((Delegate)null, Delegate.Combine));
        }
    }
}
