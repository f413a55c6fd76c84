using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
using Xunit;

namespace RobotStudioArc.Tests.VR
{
    public class CreateProcessPathModeTests
    {
        /// <summary>Runs one update and lets the mode's awaited work finish.</summary>
        static void Step(VrSession session)
        {
            System.Console.Error.WriteLine("step " + System.Threading.SynchronizationContext.Current);
            session.Update();
            Thread.Sleep(System.Environment.GetEnvironmentVariable("P7SLEEP") != null ? 4000 : 300);
            System.Console.Error.WriteLine("stepped " + string.Join(" | ", Logger.Messages.Select(m => m.Text + (m is DRAVEVIO.Robotics.RobotStudio.ExceptionLogMessage e ? e.Exception.ToString() : ""))));
            object mode = session.ActiveMode;
            foreach (string n in new[] { "_CurrentWire", "_BlockUpdate", "_BlockJogMode", "_ActionButtonEnabled", "_TriggerPressed", "_LastMoveResult", "_ProcessPointsGenerated", "_PresentSnapPos", "_pickedPos", "_ToolIndicatorPosition", "_ParameterLast", "_SelectInstModeActive", "_SelectInstModeActiveLast", "_ResetSelection" })
            {
                var f = mode.GetType().GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                object v = f.GetValue(mode);
                if (v is bool[] ba) v = string.Join(",", ba);
                System.Console.Error.WriteLine("  " + n + " = " + (v == null ? "null" : v.ToString().Replace("\r\n", " ")));
            }
        }
        }

        [Fact]
        public void ProcessModeCreatesAProcessPathFromThePickedSeam()
        {
            Station station = VrModesTests.NewStation();
            RsTask task = station.ActiveTask;
            PpPathProcessTemplate template = new PpPathProcessTemplate("Weld", "");
            template.Init(task, true);
            ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(station, new PpPathProcessCollection(template), AppSettings.GetPathProcessListDocName(task));
            Part part = new Part { Name = "Plate" };
            station.GraphicComponents.Add(part);
            part.Bodies.Add(Body.CreateSolidBox(new Matrix4(new Vector3(0.5, -0.1, -0.01)), new Vector3(0.4, 0.2, 0.01)));
            part.Bodies.Add(Body.CreateLine(new Vector3(0.6, 0, 0), new Vector3(0.8, 0, 0)));
            VrSession session = VrModesTests.StartWithMenu(station);
            try
            {
                VrModesTests.ModeButton(session, "Process").Click();
                session.RightController.PointerTransform = new Matrix4(new Vector3(0.7, 0.02, 0.03));
                Step(session);
                Step(session);
                Step(session);
                session.RightController.SetPressed(VrHandControllerButton.Trigger, true);
                Step(session);
                session.RightController.SetPressed(VrHandControllerButton.Trigger, false);
                Step(session);
                session.UserInterface.Panes.OfType<VrMenuPane>().Last().Items.OfType<VrMenuButton>().Single(b => b.Text == "Create Process").Click();
                System.Console.Error.WriteLine("clicked " + string.Join(" | ", Logger.Messages.Select(m => m.Text + (m is DRAVEVIO.Robotics.RobotStudio.ExceptionLogMessage e ? e.Exception.ToString() : ""))));

                RsPathProcedure path = task.ActivePathProcedure;
                Assert.NotNull(path);
                Assert.True(path.Instructions.OfType<RsMoveInstruction>().Count() >= 2, string.Join("\n", Logger.Messages.Select(m => m.Text)));
            }
            finally { VrEnvironment.EndSession(); }
        }
    }
}
