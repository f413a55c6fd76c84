using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Utility functions for UI
    /// </summary>
    public class UIHelper
    {
        /// <summary>
        /// Created on first access to Instance, then reused for the rest of the process.
        /// </summary>
        private static UIHelper _uiHelper = null;

        /// <summary>
        /// Create a singleton instance of type <see cref="UIHelper"/>
        /// </summary>
        public static UIHelper Instance
        {
            get
            {
                if (_uiHelper == null)
                {
                    _uiHelper = new UIHelper();
                }
                return _uiHelper;
            }
        }

        /// <summary>
        /// Get application name
        /// </summary>
        public static string ApplicationFullName
        {
            get
            {
                return _applicationName;
            }
        }
        /// <summary>
        /// Used as the caption of every message box shown through ShowAWPPMessageBox.
        /// </summary>
        private static string _applicationName = "ArcWelding2 PowerPac";

        /// <summary>
        /// Gets or sets the right properties tool window.
        /// </summary>
        /// <value>The right properties tool window.</value>
        public ToolWindow rightPropertiesTW { get; set; }

        /// <summary>
        /// Left ToolWindow
        /// </summary>
        public ToolWindow LeftTW { get; set; }

        /// <summary>
        /// Right ToolWindow
        /// </summary>
        public ToolWindow RightTW { get; set; }

        /// <summary>
        /// Left New ToolWindow
        /// </summary>
        public ToolWindow leftNewTW { get; set; }

        /// <summary>
        /// Get the BackGround color for RobotStudio.
        /// </summary>
        public static Color GetBackGroundColor()
        {
            // In the dark theme the Light0 color replaces the Default color.
            Color bgcolor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.Default);
            if (UIEnvironment.VisualStyle.Theme == Theme.Dark){
                bgcolor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.Light0);
            }

            return bgcolor;
        }

        /// <summary>
        /// Get Simulation Pause Command
        /// </summary>
        public static CommandBarButton GetCmdBarSimulatePause()
        {
            // Each command getter looks up a host command by its string ID, so the ID must match
            // the registered command exactly.
            return CommandBarButton.FromID("SimulationStep");
        }

        /// <summary>
        /// Get Freehand command - ViewFreehandModeMove
        /// </summary>
        public static CommandBarButton GetCmdBarViewFreehandModeMove()
        {
            return CommandBarButton.FromID("ViewFreehandModeMove");
        }

        /// <summary>
        /// Get Freehand command - ViewFreehandModeRotate
        /// </summary>
        public static CommandBarButton GetCmdBarViewFreehandModeRotate()
        {
            return CommandBarButton.FromID("ViewFreehandModeRotate");
        }

        /// <summary>
        /// Get Freehand command - ViewFreehandModeJogLinear
        /// </summary>
        public static CommandBarButton GetCmdBarViewFreehandModeJogLinear()
        {
            return CommandBarButton.FromID("ViewFreehandModeJogLinear");
        }

        /// <summary>
        /// Get Freehand command - ViewFreehandModeJogReorient
        /// </summary>
        public static CommandBarButton GetCmdBarViewFreehandModeJogReorient()
        {
            return CommandBarButton.FromID("ViewFreehandModeJogReorient");
        }

        /// <summary>
        /// Get Simulation Play With Record Command
        /// </summary>
        public static CommandBarButton GetCmdBarSimulatePlayWithRecord()
        {
            return CommandBarButton.FromID("SimulationRecord");
        }

        /// <summary>
        /// Get Frame Reference combo box command
        /// </summary>
        public static CommandBarComboBox GetCmdBarComboFreehandReference()
        {
            return CommandBarComboBox.FromID("ComboFreehandReference");
        }

        /// <summary>
        /// Get Multi Robot Jog Menu Button command
        /// </summary>
        public static CommandBarPopup GetCmdBarMenuMultiRobotJog()
        {
            return CommandBarPopup.FromID("MenuMultiRobotJog");
        }

        /// <summary>
        /// Get Freehand command - ViewFreehandModeJogJoint
        /// </summary>
        public static CommandBarButton GetCmdBarViewFreehandModeJogJoint()
        {
            return CommandBarButton.FromID("ViewFreehandModeJogJoint");
        }

        /// <summary>
        /// Get Simulation Stop command
        /// </summary>
        public static CommandBarButton GetCmdBarSimulateStop()
        {
            return CommandBarButton.FromID("SimulationStop");
        }

        /// <summary>
        /// Get Simulation Reset command
        /// </summary>
        public static CommandBarButton GetCmdBarSimulateReset()
        {
            return CommandBarButton.FromID("SimulationReset");
        }

        /// <summary>
        /// Get Simulation TCP Trace Tool command
        /// </summary>
        public static CommandBarButton GetCmdBarTCPTraceTool()
        {
            return CommandBarButton.FromID("TcpTraceTool");
        }
        /// <summary>
        /// Get Create activity instruction command
        /// </summary>
        public static CommandBarButton GetCmdBarCreateActionInst()
        {
            return CommandBarButton.FromID("CreateActionInstructionContextMenuCommand");
        }

        /// <summary>
        /// Show message box 
        /// </summary>
        public static DialogResult ShowAWPPMessageBox(string msg, MessageBoxButtons msgBtn)
        {
            // A null message shows no box and returns Yes, so callers proceed as if the user had
            // confirmed.
            if (msg == null)
            {
                return DialogResult.Yes;
            }
            return MessageBox.Show(msg, _applicationName, msgBtn);
        }

        /// <summary>
        /// Show message box
        /// </summary>
        public static DialogResult ShowAWPPMessageBox(string msg, MessageBoxButtons msgBtn, MessageBoxIcon msgIcon)
        {
            // Same null rule as the overload without an icon.
            if (msg == null)
            {
                return DialogResult.Yes;
            }
            return MessageBox.Show(msg, _applicationName, msgBtn, msgIcon);
        }

        /// <summary>
        /// Get Simulation Play Command
        /// </summary>
        public static CommandBarButton GetCmdBarSimulatePlay()
        {
            return CommandBarButton.FromID("SimulationPlay");
        }

        public static CommandBarButton GetCmdBarFileImportGeometry()
        {
            return CommandBarButton.FromID("FileImportGeometry");
        }
        /// <summary>
        /// Get Disconnect library Command
        /// </summary>
        public static CommandBarButton GetCmdBarViewDisconnectLibrary()
        {
            return CommandBarButton.FromID("FileDisconnectLibrary");
        }

        /// <summary>
        /// Get Controller IO Simulator command
        /// </summary>
        public static CommandBarButton GetCmdBarIOSimulator()
        {
            return CommandBarButton.FromID("ControllerIOSimulator");
        }

        /// <summary>
        /// Get Import library Command
        /// </summary>
        public static CommandBarButton GetCmdBarFileImportLibrary()
        {
            return CommandBarButton.FromID("FileImportLibrary");
        }
        /// <summary>
        /// Get the BackGround color for RobotStudio.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush GetRSBackGroundColor()
        {
            Color bgcolor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.Default);
            if (UIEnvironment.VisualStyle.Theme == Theme.Dark)
            {
                bgcolor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.Light0);
            }
            // Builds a WPF brush from the same theme color as GetBackGroundColor by copying the A,
            // R, G and B channels one to one.
            return  new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color { A = bgcolor.A, R = bgcolor.R, G = bgcolor.G, B = bgcolor.B } );
        }

        public static CommandBarButton GetCmdBarResetConveyor()
        {
            return CommandBarButton.FromID("ResetConveyor");
        }

        /// <summary>
        /// Remove the power pac close button by short/quick cut.
        /// </summary>
        public static void RemoveClosePowerPacButton()
        {
            try
            {
                // Removes the DeactivatePowerPac entry from the quick access toolbar if it is
                // present. Any exception is swallowed, so a failure here never interrupts the
                // caller.
                var controls = UIEnvironment.QuickAccessToolBar.Controls;
                if (controls.Count > 0)
                {
                    var cc = controls.FirstOrDefault((c) => c.Id == "DeactivatePowerPac");
                    if (cc != null)
                    {
                        UIEnvironment.QuickAccessToolBar.Controls.Remove(cc);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes the right properties tool window control.
        /// </summary>
        public void CloseRightPropertiesTWControl()
        {
            // Only controls derived from UCBase are closed; a tool window hosting any other
            // control is left as it is.
            if(this.rightPropertiesTW == null)
            {
                return;
            }
            if(rightPropertiesTW.Control is UCBase baseCtrl)
            {
                baseCtrl.CloseWindow();
            }
        }

        /// <summary>
        /// Closes the left online tool window control.
        /// </summary>
        public void CloseLeftOnlineTWControl()
        {
            // Acts on leftNewTW, the same window handled by CloseLeftNewTWControl.
            if (leftNewTW == null)
            {
                return;
            }
            if (leftNewTW.Control is UCBase baseCtrl)
            {
                baseCtrl.CloseWindow();
            }
        }


        /// <summary>
        /// Asks whether to save the changes before closing.
        /// </summary>
        public static DialogResult ConfirmClose(string message)
        {
            string msg = message;
            // A null or empty message falls back to the default save prompt. The Yes/No/Cancel
            // result goes back to the caller unchanged.
            if (string.IsNullOrEmpty(msg))
                msg = "Do you want to save your changes?";
            return ShowAWPPMessageBox(msg, MessageBoxButtons.YesNoCancel);
        }

        /// <summary>
        /// Closes the left tool window control.
        /// </summary>
        public void CloseLeftTWControl()
        {
            if(LeftTW == null)
            {
                return;
            }
            if(LeftTW.Control is UCBase baseCtrl)
            {
                baseCtrl.CloseWindow();
            }
        }

        /// <summary>
        /// Closes the right tool window control.
        /// </summary>
        public void CloseRightTWControl()
        {
            if(RightTW == null)
            {
                return;
            }
            if(RightTW.Control is UCBase baseCtrl)
            {
                baseCtrl.CloseWindow();
            }
        }

        /// <summary>
        /// Closes the left new tool window control.
        /// </summary>
        public void CloseLeftNewTWControl()
        {
            if(leftNewTW == null)
            {
                return;
            }
            if(leftNewTW.Control is UCBase baseCtrl)
            {
                baseCtrl.CloseWindow();
            }
        }
    }
}
