// Stand-in for the RobotStudio host: the host's own commands and what its context menus hold before an add-in changes them.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    internal static class HostCommands
    {
        private static readonly string[] Buttons =
        {
            "EditDelete", "EditRename", "ViewVisible", "FileImportGeometry", "FileImportLibrary", "FileDisconnectLibrary",
            "SimulationPlay", "SimulationRecord", "SimulationStop", "SimulationStep", "SimulationReset", "TcpTraceTool",
            "ControllerIOSimulator", "ViewFreehandModeMove", "ViewFreehandModeRotate", "ViewFreehandModeJogJoint",
            "ViewFreehandModeJogLinear", "ViewFreehandModeJogReorient", "CreateActionInstructionContextMenuCommand",
            "ToolEditInstruction", "CreateMoveInstructionContextMenuDispatch", "VirtualRealityToggle", "ViewRobotAtTarget",
            "ResetConveyor"
        };

        internal static void Register()
        {
            foreach (string id in Buttons)
                UIEnvironment.CommandBarControls.Add(new CommandBarButton(id, id) { DefaultEnabled = true });
            UIEnvironment.CommandBarControls.Add(new CommandBarPopup("ObjectPositionPopup", "Position"));
            UIEnvironment.CommandBarControls.Add(new CommandBarPopup("MenuMultiRobotJog", "Multi Robot Jog"));
            UIEnvironment.CommandBarControls.Add(new CommandBarComboBox("ComboFreehandReference", "Reference"));

            // the simulation commands drive the simulator
            CommandBarButton.FromID("SimulationPlay").ExecuteCommand += (s, e) => Simulator.Start(false);
            CommandBarButton.FromID("SimulationRecord").ExecuteCommand += (s, e) => Simulator.Start(true);
            CommandBarButton.FromID("SimulationStop").ExecuteCommand += (s, e) => Simulator.Stop();
            // the VR toggle starts or ends the headset session
            CommandBarButton.FromID("VirtualRealityToggle").ExecuteCommand += (s, e) => global::RobotStudio.API.Internal.VrEnvironment.Toggle();
        }

        internal static IEnumerable<string> ContextMenuIds(Type type)
        {
            if (typeof(RsPathProcedure).IsAssignableFrom(type))
                return new[] { "CreateMoveInstructionContextMenuDispatch", "EditRename", "EditDelete" };
            if (typeof(RsMoveInstruction).IsAssignableFrom(type))
                return new[] { "ToolEditInstruction", "CreateActionInstructionContextMenuCommand", "EditDelete" };
            if (typeof(RsInstruction).IsAssignableFrom(type))
                return new[] { "CreateActionInstructionContextMenuCommand", "EditDelete" };
            if (typeof(Part).IsAssignableFrom(type))
                return new[] { "ObjectPositionPopup", "EditRename", "EditDelete" };
            return new[] { "EditRename", "EditDelete" };
        }
    }
}
