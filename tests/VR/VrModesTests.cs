using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.VR;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes;
using RobotStudio.API.Internal;
using RobotStudioArc.Tests.Common;
using Xunit;

namespace RobotStudioArc.Tests.VR
{
    /// <summary>The VR modes of 007 driven through the add-in's VR menu on the stand-in session and station.</summary>
    public class VrModesTests
    {
        static readonly string[] ModeCaptions = { "Select Path", "Jog Utility", "Move To", "Move Instr", "Process", "Search Instr" };

        /// <summary>The station of tests/Common with the animation speed and frame size the modes read.</summary>
        internal static Station NewStation()
        {
            CommonStation.Open();
            Options.SetValue("RobotStudio", "Mechanism.JumpToAnimationSpeed", 5.0);
            Options.SetValue("RobotStudio", "Graphics.FrameSize.Current", 0.05);
            return Station.ActiveStation;
        }

        /// <summary>A process path with a linear move to a target at each given point in turn.</summary>
        internal static RsPathProcedure AddPath(RsTask task, string name, params Vector3[] at)
        {
            RsPathProcedure path = new RsPathProcedure(name);
            task.PathProcedures.Add(path);
            for (int i = 0; i < at.Length; i++)
            {
                RsRobTarget robTarget = new RsRobTarget { Name = name + "_p" + (i + 1) * 10 };
                task.DataDeclarations.Add(robTarget);
                RsTarget target = new RsTarget(task.ActiveWorkObject, robTarget);
                task.Targets.Add(target);
                target.Transform.GlobalMatrix = new Matrix4(at[i]);
                path.Instructions.Add(new RsMoveInstruction(task, "Move", "Default", MotionType.Linear, "wobj0", robTarget.Name, task.ActiveTool.Name));
            }
            path.SetPathProcedureType(PpPathProcedureType.ProcessPath);
            return path;
        }

        /// <summary>VR_ID's steps with a headset present: the add-in's VR interface, then the host's VR toggle on the open station.</summary>
        internal static VrSession StartWithMenu()
        {
            VrEnvironment.HeadsetPresent = true;
            VrPathInterface.InitInterface();
            CommandBarButton.FromID("VirtualRealityToggle").Execute();
            return VrEnvironment.Session;
        }

        internal static VrMenuInputModeButton ModeButton(VrSession session, string caption) =>
            session.UserInterface.TabPane.MenuPanes.Single(p => p.Name == "Process").Items.OfType<VrMenuInputModeButton>().Single(b => b.Text == caption);

        /// <summary>The menu item that follows the header with the given text in the mode's attached pane.</summary>
        internal static T AfterHeader<T>(VrSession session, string header) where T : VrMenuItem
        {
            List<VrMenuItem> items = session.UserInterface.Panes.OfType<VrMenuPane>().Last().Items;
            return items.Skip(items.FindIndex(i => i is VrMenuHeader && i.Text == header) + 1).OfType<T>().First();
        }

        [Fact]
        public void StartingTheSessionAddsTheProcessTabWithAModeForEachButton()
        {
            NewStation();
            VrSession session = StartWithMenu();
            try
            {
                VrTabMenuPane tab = session.UserInterface.TabPane.MenuPanes.Single(p => p.Name == "Process");
                List<VrMenuInputModeButton> buttons = tab.Items.OfType<VrMenuInputModeButton>().ToList();
                Assert.Equal(ModeCaptions, buttons.Select(b => b.Text).Take(ModeCaptions.Length));
                Assert.Equal(buttons.Count, buttons.Select(b => b.Mode).Distinct().Count());
                Assert.True(VrPathInterface.MenusAdded);
            }
            finally { VrEnvironment.EndSession(); }
            Assert.False(VrPathInterface.InterfaceInitiated);
            Assert.False(VrPathInterface.MenusAdded);
        }

        [Fact]
        public void ASessionOnAnotherStationThanTheActiveOneAddsNoMenu()
        {
            Station other = new Station();
            NewStation();
            VrPathInterface.InitInterface();
            VrSession session = VrEnvironment.StartSession(other);
            try
            {
                Assert.Empty(session.UserInterface.TabPane.MenuPanes);
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void SelectPathModeSelectsTheControllerTheTaskAndThePath()
        {
            Station station = NewStation();
            AddPath(station.ActiveTask, "Path_10", new Vector3(0.5, 0, 0.5));
            RsTask task2 = CommonStation.AddController(station, "IRC5_2", "T_ROB2");
            AddPath(task2, "Path_20", new Vector3(1, 0, 0.5));
            RsPathProcedure path30 = AddPath(task2, "Path_30", new Vector3(1, 0.5, 0.5));
            VrSession session = StartWithMenu();
            try
            {
                ModeButton(session, "Select Path").Click();
                session.Update();

                AfterHeader<VrMenuSelector>(session, "Controller").Select("IRC5_2");
                session.Update();
                Assert.Same(task2, station.ActiveTask);

                AfterHeader<VrMenuSelector>(session, "Task").Select("T_ROB2");
                session.Update();
                Assert.Same(task2, station.ActiveTask);

                AfterHeader<VrMenuCommandButton>(session, "Mode").Click();
                session.Update();
                session.RightController.PointerTransform = new Matrix4(new Vector3(1, 0.49, 0.5));
                session.RightController.SetPressed(VrHandControllerButton.Trigger, true);
                session.Update();
                Assert.Same(path30, task2.ActivePathProcedure);
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void JogModeMovesTheRobotAlongTheDraggedAxis()
        {
            Station station = NewStation();
            Vector3 axes = new Vector3(0.5, 0, 0.55);   // where the jog tool's axes cross: 5 cm ahead of the pointer
            VrSession session = CreateModesTests.Start("Jog Utility", new Vector3(0.5, 0, 0.5));
            try
            {
                CreateModesTests.Step(session, true);   // shows the jog tool at the pointer
                session.RightController.PointerTransform = new Matrix4(axes + new Vector3(0.1, 0, 0));
                CreateModesTests.Step(session, true);   // grabs its X axis
                session.RightController.PointerTransform = new Matrix4(axes + new Vector3(0.15, 0, 0));
                CreateModesTests.Step(session, true);   // drags it 5 cm

                Assert.Equal(0.05, System.Math.Round(station.ActiveTask.Mechanism.GetJointValues()[0], 3));
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void MoveToModeMovesTheRobotToThePointedInstruction()
        {
            Station station = NewStation();
            AddPath(station.ActiveTask, "Path_10", new Vector3(0.5, 0.2, 0.4));
            VrSession session = CreateModesTests.Start("Move To", new Vector3(0.5, 0.19, 0.4));
            try
            {
                CreateModesTests.Step(session);         // points at the move
                CreateModesTests.Step(session, true);   // moves there

                Assert.Equal(new[] { 0.5, 0.2, 0.4 }, station.ActiveTask.Mechanism.GetJointValues().Take(3).Select(j => System.Math.Round(j, 3)));
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void SelectPathModeStartAnimatesTheRobotAlongTheActivePath()
        {
            Station station = NewStation();
            RsTask task = station.ActiveTask;
            task.ActivePathProcedure = AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4), new Vector3(0.6, 0.1, 0.4));
            VrSession session = CreateModesTests.Start("Select Path", new Vector3(1, 1, 1));
            try
            {
                CreateModesTests.Step(session);         // the active path's instruction pane
                CreateModesTests.Click(session, "Start");
                CreateModesTests.Step(session);         // the animation runs on

                Assert.Equal(new[] { 0.6, 0.1, 0.4 }, task.Mechanism.GetJointValues().Take(3).Select(j => System.Math.Round(j, 3)));
                // each target keeps the configuration the robot reached it with
                Assert.Equal(new[] { "0.5 0.2 0.4", "0.6 0.1 0.4" }, task.ActivePathProcedure.Instructions.Select(i =>
                    string.Join(" ", ((RsMoveInstruction)i).GetToRobTarget().ConfigurationData.GetJointValues().Take(3).Select(j => System.Math.Round(j, 3)))));
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void SpectatorViewModeFliesTheFlatViewToTheSetCamera()
        {
            NewStation();
            GraphicControl view = new GraphicControl();
            Form form = new Form();
            form.Controls.Add(view);
            form.Show();
            Window window = new Window("View", view, "View");
            UIEnvironment.Windows.Add(window);
            new GraphicControl();   // the station's view, which the headset takes
            VrSession session = CreateModesTests.Start("Set View", new Vector3(1, 0, 1));
            try
            {
                AfterHeader<VrMenuCommandButton>(session, "Distance to Camera (m)").Click();   // turns the spectator view on
                CreateModesTests.Step(session);
                CreateModesTests.Step(session, true);   // sets the camera at the pointer, looking at the headset

                Assert.True(view.CameraPosition.AlmostEquals(new Vector3(1, 0, 1)));
                Assert.NotEqual(view.CameraPosition, view.CameraTarget);
            }
            finally
            {
                VrEnvironment.EndSession();
                UIEnvironment.Windows.Remove(window);
                form.Dispose();
                SpectatorData._ActivateSpectView = false;
            }
        }
    }
}
