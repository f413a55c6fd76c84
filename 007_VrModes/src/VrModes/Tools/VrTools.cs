using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools
{
    /// <summary>
    /// A class containing multiple helpful tools when building VR functionality
    /// </summary>
    public static class VrTools
    {
        /// <summary>
        /// Detects if the relevant buttons are touched on the connected right hand controller
        /// </summary>
        /// <param name="args"></param>
        /// <returns>Boolean if touched according to controller type</returns>
        public static bool VrHandControllerTouched(VrUpdateArgs args)
        {
            bool rightTouched = false;
            if (args.Right.ControllerType == VrHandControllerType.Vive)
            {
                rightTouched = args.Right.RawState.IsTouched(VrHandControllerButton.Touchpad);
            }
            else if (args.Right.ControllerType == VrHandControllerType.Vive_Pro)
            {
                rightTouched = args.Right.RawState.IsTouched(VrHandControllerButton.Touchpad);
            }
            else if (args.Right.ControllerType == VrHandControllerType.Oculus_CV1)
            {
                rightTouched = args.Right.RawState.IsTouched(VrHandControllerButton.Thumbstick) || args.Right.RawState.IsTouched(VrHandControllerButton.Grip);

            }
            else if (args.Right.ControllerType == VrHandControllerType.WMR)
            {
                rightTouched = args.Right.RawState.IsTouched(VrHandControllerButton.Touchpad);
            }
            else if (args.Right.ControllerType == VrHandControllerType.Index || args.Right.ControllerType == VrHandControllerType.Knuckles)
            {
                rightTouched = (args.Right.RawState.IsTouched(VrHandControllerButton.Touchpad) || args.Right.RawState.IsTouched(VrHandControllerButton.A) || args.Right.RawState.IsTouched(VrHandControllerButton.B));
            }
            return rightTouched;
        }

        /// <summary>
        /// Shows the Animation Speed adjustment scroll selector
        /// </summary>
        /// <param name="RightHandController"></param>
        /// <param name="ScrollSelector"></param>
        /// <param name="PresentAnimationSpeedSetting"></param>
        public static void ShowAnimationSpeedScrollSelector(VrHandController RightHandController, ref VrScrollSelector ScrollSelector, int PresentAnimationSpeedSetting)
        {
            if(ScrollSelector != null)
            {
                ScrollSelector.Dispose();
                ScrollSelector = null;
            }
            List<string> animationSpeeds = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
            ScrollSelector = new VrScrollSelector(RightHandController, "Animation Speed", animationSpeeds, animationSpeeds[PresentAnimationSpeedSetting - 1]);
        }

        /// <summary>
        /// Update the Animation Speed setting
        /// </summary>
        /// <param name="ScrollSelector"></param>
        /// <param name="AnimationSpeed"></param>
        public static void UpdateAnimationSpeedSetting(VrScrollSelector ScrollSelector, ref int AnimationSpeed)
        {
            if (int.TryParse(ScrollSelector.SelectedValue, out int newSetting))
            {
                AnimationSpeed = newSetting;
                DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", $"Mechanism.JumpToAnimationSpeed", (double)AnimationSpeed);
            }
        }

        /// <summary>
        /// Shows the Clear Dist adjustment scroll selector - will only work when ProcessPac option is installed
        /// </summary>
        /// <param name="RightHandController"></param>
        /// <param name="ScrollSelector"></param>
        /// <param name="ToolGeometryProperties"></param>
        public static void ShowSearchClearDistScrollSelector(VrHandController RightHandController, ref VrScrollSelector ScrollSelector, ProcessPacToolGeometryProperties ToolGeometryProperties)
        {
            if (ScrollSelector != null)
            {
                ScrollSelector.Dispose();
                ScrollSelector = null;
            }
            List<string> clearDistances = new List<string>();
            var maxClearDist = ToolGeometryProperties.MaxWireClearance * 1000;
            if (ToolGeometryProperties.GasCupSearchActive)
            {
                maxClearDist = ToolGeometryProperties.MaxGasCupClearance * 1000;
            }
            var minClearDist = ToolGeometryProperties.MinWireClearance * 1000;
            int currentValueIndex = -1;
            var incrementValue = 0.1;
            var currentValue = 1000.0 * ToolGeometryProperties.GetActiveClearance();
            
            if(currentValue + (incrementValue * 10.0) > maxClearDist)
            {
                minClearDist = maxClearDist - incrementValue * 10.0;
            }
            else if (currentValue - (incrementValue * 10.0) < minClearDist)
            {
                maxClearDist = minClearDist + incrementValue * 10.0;
            }
            else //We are in the middle
            {
                maxClearDist = currentValue + (incrementValue * 10.0);
                minClearDist = currentValue - (incrementValue * 10.0);
            }

            for (; minClearDist <= maxClearDist; minClearDist += 0.1)
            {
                if ((currentValue <= minClearDist) && (currentValueIndex == -1))
                {
                    currentValueIndex = clearDistances.Count;
                }
                clearDistances.Add(minClearDist.ToString("0.0"));
            }
            if(currentValueIndex == -1)
            {
                currentValueIndex = 0;
            }
            ScrollSelector = new VrScrollSelector(RightHandController, "Clear Distance", clearDistances, clearDistances[currentValueIndex]);
        }

        /// <summary>
        /// Update the Clear Distance setting - will only work when ProcessPac option is installed
        /// </summary>
        /// <param name="ScrollSelector"></param>
        /// <param name="ToolGeometryProperties"></param>
        public static bool UpdateSearchClearDist(VrScrollSelector ScrollSelector, ProcessPacToolGeometryProperties ToolGeometryProperties)
        {
            if (double.TryParse(ScrollSelector.SelectedValue, out double selectedClearance))
            {
                var newValue = (selectedClearance / 1000.0);
                if (newValue != ToolGeometryProperties.GetActiveClearance())
                {
                    ToolGeometryProperties.SetActiveClearance(newValue);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether the info button is pressed on the right hand controller
        /// </summary>
        /// <param name="args"></param>
        public static bool InfoButtonClicked(VrUpdateArgs args)
        {
            var controller = args.Right;
            if (controller.ControllerType == VrHandControllerType.Vive)
            {
                if (controller.PressEvent(VrHandControllerButton.Touchpad) == VrPressEvent.Touch)
                {
                    if (args.Right.RawState.GetPositionValue(VrHandControllerButton.Touchpad).Value.SquareLength() < 0.5)
                    {
                        return true;
                    }
                }
            }
            else if (controller.ControllerType == VrHandControllerType.WMR)
            {
                if (controller.PressEvent(VrHandControllerButton.Touchpad) == VrPressEvent.Touch)
                {
                    if (args.Right.RawState.GetPositionValue(VrHandControllerButton.Touchpad).Value.SquareLength() < 0.5)
                    {
                        return true;
                    }
                }
            }
            else if (controller.ControllerType == VrHandControllerType.Index || controller.ControllerType == VrHandControllerType.Knuckles)
            {
                if (controller.PressEvent(VrHandControllerButton.B) == VrPressEvent.Touch)
                {
                    return true;
                }
            }
            else if (controller.ControllerType == VrHandControllerType.Vive_Pro || controller.ControllerType == VrHandControllerType.Oculus_CV1)
            {
                if (controller.PressEvent(VrHandControllerButton.B) == VrPressEvent.Touch)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns if the Vive Wand reset button or remote home button is pressed
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool ResetButtonPressedEvent(VrUpdateArgs args, bool EnableViveWand)
        {
            var controller = args.Right;
            if (controller.ControllerType == VrHandControllerType.Vive && EnableViveWand)
            {
                if (controller.PressEvent(VrHandControllerButton.Touchpad) == VrPressEvent.Touch)
                {
                    Vector2 rawAxis = args.Right.RawState.GetPositionValue(VrHandControllerButton.Touchpad).Value;
                    if (rawAxis.SquareLength() >= 0.5 && rawAxis.v <= -0.5)
                    {
                        return true;
                    }
                }
            }
            else if (controller.ControllerType == VrHandControllerType.WMR)
            {
                if (controller.PressEvent(VrHandControllerButton.Touchpad) == VrPressEvent.Touch)
                {
                    if (args.Right.RawState.GetPositionValue(VrHandControllerButton.Touchpad).Value.v <= -0.5)
                    {
                        return true;
                    }
                }
            }
            else if (controller.ControllerType == VrHandControllerType.Index || controller.ControllerType == VrHandControllerType.Knuckles)
            {
                if (controller.PressEvent(VrHandControllerButton.A) == VrPressEvent.Touch)
                {
                    return true;
                }
            }
            else if (controller.ControllerType == VrHandControllerType.Oculus_CV1)
            {
                if (controller.PressEvent(VrHandControllerButton.A) == VrPressEvent.Touch)
                {
                    return true;
                }
            }
            else if (controller.ControllerType == VrHandControllerType.Vive_Pro)
            {
                if (args.Right.RawState.GetPositionValue(VrHandControllerButton.Touchpad).Value.v <= -0.5 && controller.PressEvent(VrHandControllerButton.Touchpad) == VrPressEvent.Touch)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns if the external tool should be moved
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool UpdateExternalToolLocationEvent(VrUpdateArgs args)
        {
            return !args.Left.IsPressed(VrHandControllerButton.Trigger) && args.Right.PressEvent(VrHandControllerButton.Trigger) == VrPressEvent.Touch;

        }

        /// <summary>
        /// Tries to get a valid Motion Instruction from a Task inside of a Station.
        /// If the current Task or Active Path Proedure is null, or has 0 instructions this will just return null.
        /// Note you can check if the instruction is from a Mechanical Unit Selection if the IsSelectedObject returns TRUE.
        /// If not this instruction was taken as the last Instruction from the Active Path Procedure within the Task, this could be invalid it you have been arranging
        /// the order of the Instructions in the Active Path Procedure.
        /// </summary>
        /// <param name="Task"></param>
        /// <param name="IsSelectedObject"></param>
        /// <returns></returns>
        public static RsInstruction GetInitialInstruction(RsTask Task, out bool IsSelectedObject)
        {
            IsSelectedObject = false;
            if (Selection.SelectedObjects.SingleSelectedObject is ProjectObject selectedObj)
            {
                if (selectedObj.TypeDisplayName == "RsMoveInstruction" || selectedObj.TypeDisplayName == "RsActionInstruction")
                {
                    var selectedInstruction = (RsInstruction)selectedObj;
                    if (selectedInstruction.IsDescendant(Task, false))
                    {
                        IsSelectedObject = true;
                        return selectedInstruction;
                    }
                }
            }
            var PathProcedure = Task?.ActivePathProcedure;
            if (PathProcedure != null && PathProcedure.IsDescendant(Task, false) && PathProcedure.Instructions.Count > 0)
            {
                return PathProcedure.Instructions[PathProcedure.Instructions.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Instantiates a new VrInterfaceMenuPane, adds it to Session, and returns the new Pane
        /// </summary>
        /// <returns></returns>
        public static VrMenuPane GetInterfaceMenuPane(VrSession Session, bool DemoMode = false, double Width = 0.18, double Height = 0.35)
        {
            VrMenuPane newPane = null;
            VrTabMenuPane RsTabPane = Session.UserInterface.TabPane.SelectedPane;
            if (DemoMode)
            {
                Matrix4 newMatrix = RsTabPane.GetGlobalMatrix();
                newMatrix.CleanRigid();
                newPane = new VrMenuPane((VrTrackedDevice)null, Width, Height);
                newPane.Matrix = (newMatrix) * new DRAVEVIO.Robotics.Math.Matrix4(new DRAVEVIO.Robotics.Math.Vector3((RsTabPane.Width + 0.005), 0, 0));
            }
            else
            {
                newPane = new VrMenuPane(Session.LeftController, Width, Height);
                newPane.Matrix = (RsTabPane.Matrix) * new DRAVEVIO.Robotics.Math.Matrix4(new DRAVEVIO.Robotics.Math.Vector3((RsTabPane.Width + 0.005), 0, 0));
            }
            Session.UserInterface.Panes.Add(newPane);
            return newPane;
        }

        /// <summary>
        /// Removes UI Items from a Menu Pane
        /// </summary>
        /// <param name="MenuPane"></param>
        public static void RemoveMenuPaneItems(VrMenuPane MenuPane)
        {
            if (MenuPane != null)
            {
                if (MenuPane.Items.Count > 0)
                {
                    for (int i = MenuPane.Items.Count - 1; i >= 0; i--)
                    {
                        MenuPane.Items.Remove(MenuPane.Items[i]);
                    }
                }
            }
        }

    }
}
