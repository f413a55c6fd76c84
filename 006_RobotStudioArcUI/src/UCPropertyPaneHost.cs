/*
 * Shows a properties panel whose content depends on what is currently selected in the station. A
 * WinForms control hosts a WPF element host, and the host's child is swapped for a workpiece,
 * instruction, target or "no relevant selection" view. The constructor picks a pane for the
 * current selection and then subscribes to selection add/remove events. Each event, while the
 * ribbon Properties button is checked, runs SetActivePropertyPane followed by ShowPropertyPane.
 * ShowPropertyPane tears down the previous view models before building a new child, and CleanUp
 * undoes subscriptions and view models when the window is deactivated or closed.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Environment = DRAVEVIO.Robotics.RobotStudio.Environment;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class UCPropertyPaneHost : UCBase
    {
        private UCPropertiesWorkpiece ucPropertiesWorkpiece;
        private UCPropertiesWorkpieceViewModel ucPropWorkpieceVM;
        private UCProperties ucPropertiesRsInstruction;
        private Property_Pane.UCPropertiesTarget ucPropertiesTarget;
        private UCPropertiesTargetViewModel ucPropertiesTargetVM;
        private IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.Button btnClose;

        public UCPropertyPaneHost()
        {
            InitializeComponent();
            // Runs before the selection handlers are attached, so the first pane reflects what is
            // already selected. With an empty selection both pane properties keep the same value,
            // so only the RsInstruction or RsTarget branches, which also test for a null control,
            // could build a child here.
            ShowProperties();
            this.BackColor = UIHelper.GetBackGroundColor();
            SubscribeToSelectionEvents();
            btnClose.Text = ResManager.GetString("BTN_CLOSE");
        }

        /// <summary>
        /// Set by SetActivePropertyPane from the selection; ShowPropertyPane reads it to pick the
        /// child view.
        /// </summary>
        public PropertyPaneType ActivePropertyPane { get; set; }
        /// <summary>
        /// The pane shown by the previous ShowPropertyPane call; comparing against it avoids
        /// rebuilding the same view on every selection change.
        /// </summary>
        public PropertyPaneType ActivePropertyPaneLast { get; set; }
        /// <summary>
        /// Reflects the ribbon toggle, so selection events refresh the pane only while the
        /// Properties button is pressed.
        /// </summary>
        private bool IsPropertiesChecked
        {
            get
            {
                return CommandBarButton.FromID("Rbn_MarkUp_Properties_ID").IsChecked;
            }
        }

        internal void SubscribeToSelectionEvents()
        {
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
        }

        internal void ShowProperties()
        {
            SetActivePropertyPane();
            ShowPropertyPane();
        }

        /// <summary>
        /// An empty selection leaves ActivePropertyPane untouched. OfType also matches derived
        /// types, so the order of these tests decides which pane wins when an object fits more than
        /// one of them.
        /// </summary>
        private void SetActivePropertyPane()
        {
            if (Selection.SelectedObjects.Count > 0)
            {
                if (!IsSameTypeObjectsSelected())
                {
                    ActivePropertyPane = PropertyPaneType.None;
                    return;
                }
                if (Selection.SelectedObjects.OfType<Body>().Any() || Selection.SelectedObjects.OfType<Part>().Any())
                {

                    ActivePropertyPane = PropertyPaneType.Markup;

                }
                else if (Selection.SelectedObjects.OfType<GraphicComponent>().Any())
                {
                    ActivePropertyPane = PropertyPaneType.Workpiece;
                }
                else if (Selection.SelectedObjects.OfType<RsInstruction>().Any())
                {
                    ActivePropertyPane = PropertyPaneType.RsInstruction;
                }
                else if (Selection.SelectedObjects.OfType<RsTarget>().Any())
                {
                    ActivePropertyPane = PropertyPaneType.RsTarget;
                }
                else
                {
                    ActivePropertyPane = PropertyPaneType.None;
                }

            }
        }
        /// <summary>
        /// First() throws on an empty collection, so callers check Count &gt; 0 beforehand. The
        /// comparison is by exact runtime type: with three objects selected and only two sharing
        /// the first one's type, 2 != 3 returns false.
        /// </summary>
        private static bool IsSameTypeObjectsSelected()
        {
            Type type = Selection.SelectedObjects.First().GetType();
            return Selection.SelectedObjects.Count(selectedObject => selectedObject.GetType() == type) == Selection.SelectedObjects.Count;
        }

        private void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            // When the last object is deselected, the pane keeps its current content instead of
            // being rebuilt.
            if (Selection.SelectedObjects.Count == 0)
            {
                return;
            }
            if (IsPropertiesChecked)
            {
                SetActivePropertyPane();
                ShowPropertyPane();
            }
        }

        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            if (IsPropertiesChecked)
            {
                SetActivePropertyPane();
                ShowPropertyPane();
            }
        }
        private void ShowPropertyPane()
        {
            // With no active station or task, DisplayName is null and concatenation turns it into
            // an empty string, so the header ends in " ()".
            RsTask rsTask = Station.ActiveStation?.ActiveTask;

            switch (ActivePropertyPane)
            {
                case PropertyPaneType.None:
                // None and Markup share the same placeholder view, but because the test compares
                // enum values, switching between them still recreates it.
                case PropertyPaneType.Markup:
                    {
                        if (ActivePropertyPane != ActivePropertyPaneLast)
                        {
                            elementHost1.Child = new UCNoRelevantSelection();
                            ControlHeaderText = ResManager.GetString("NO_RELEVANT_SELECTION") + " (" + rsTask?.DisplayName + ")";
                        }
                        break;
                    }
                case PropertyPaneType.Workpiece:
                    {
                        if (ActivePropertyPane != ActivePropertyPaneLast)
                        {
                            ClearPropInstructionUI();
                            ClearPropTargetUI();
                            List<GraphicComponent> listGraphics = Selection.SelectedObjects.OfType<GraphicComponent>().ToList();
                            // Only the first graphic component is used; if it is not a
                            // GraphicComponentGroup, the view model receives null.
                            ucPropWorkpieceVM = new UCPropertiesWorkpieceViewModel(listGraphics.FirstOrDefault() as GraphicComponentGroup);
                            ucPropertiesWorkpiece = new UCPropertiesWorkpiece(ucPropWorkpieceVM);
                            elementHost1.Child = ucPropertiesWorkpiece;
                            ControlHeaderText = ResManager.GetString("PROPERTIES_TEXT") + " (" + rsTask?.DisplayName + ")";
                        }
                        break;
                    }
                case PropertyPaneType.RsInstruction:
                    {
                        // Also rebuilds when the control is null, for example after
                        // ClearPropInstructionUI dropped it while another pane was active. The
                        // existing instance is cleared before being replaced.
                        if (ActivePropertyPane != ActivePropertyPaneLast || ucPropertiesRsInstruction == null)
                        {
                            ClearPropTargetUI();
                            ucPropertiesRsInstruction?.ClearUI();
                            ucPropertiesRsInstruction = new UCProperties();
                            elementHost1.Child = ucPropertiesRsInstruction;
                            ControlHeaderText = ResManager.GetString("PROPERTIES_TEXT");
                        }
                        break;
                    }
                case PropertyPaneType.RsTarget:
                    {
                        if (ActivePropertyPane != ActivePropertyPaneLast || ucPropertiesTarget == null)
                        {
                            ClearPropInstructionUI();
                            ClearPropTargetUI();
                            ucPropertiesTargetVM = new UCPropertiesTargetViewModel();
                            ucPropertiesTarget = new Property_Pane.UCPropertiesTarget(ucPropertiesTargetVM);
                            elementHost1.Child = ucPropertiesTarget;
                            ControlHeaderText = ResManager.GetString("PROPERTIES_TEXT");
                        }
                        break;
                    }
            }
            // Must run after the switch on every call, so the next call can tell whether the pane
            // type changed.
            ActivePropertyPaneLast = ActivePropertyPane;
        }
        /// <summary>
        /// Clears the target view model and its nested position and external-axes parts, and
        /// detaches the external-axes events. It then blocks the calling thread for 100 ms before
        /// dropping the reference.
        /// </summary>
        private void ClearPropTargetUI()
        {
            if (ucPropertiesTargetVM != null)
            {
                ucPropertiesTargetVM.ClearUI();
                ucPropertiesTargetVM?.ModifyTargetPosVM?.ClearUI();
                ucPropertiesTargetVM?.ModifyTargetExtAxes?.UnSubscribeEvents();
                System.Threading.Thread.Sleep(100);
                ucPropertiesTargetVM = null;
            }
        }
        /// <summary>
        /// Also deactivates the workpiece view model even when no instruction control exists, but
        /// keeps its reference.
        /// </summary>
        private void ClearPropInstructionUI()
        {
            if (ucPropertiesRsInstruction != null)
            {
                ucPropertiesRsInstruction.ClearUI();
                System.Threading.Thread.Sleep(100);
                ucPropertiesRsInstruction = null;
            }
            ucPropWorkpieceVM?.DeactivateControl();
        }
        /// <summary>
        /// Refreshes the project browser only while the Generic pane is active and the changed
        /// object is an instruction argument.
        /// </summary>
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (ActivePropertyPane == PropertyPaneType.Generic && e.ChangedObject is RsInstructionArgument)
            {
                UIManager.Instance.RefreshProjectBrowser();
            }
        }

        /// <summary>
        /// After cleanup, reuses the close-button logic with null arguments to untoggle the ribbon
        /// button and close the window.
        /// </summary>
        public override void DeactivateControl()
        {
            CleanUp();
            btnClose_Click(null, null);
            base.DeactivateControl();
        }

        /// <summary>
        /// Cleans up without touching the ribbon toggle, unlike DeactivateControl.
        /// </summary>
        public override bool CloseWindow()
        {
            CleanUp();
            return base.CloseWindow();
        }

        /// <summary>
        /// Handlers are detached first, so no selection event can rebuild a pane while view models
        /// are being torn down. Each reference is nulled after deactivation, so a second call skips
        /// the ones already released.
        /// </summary>
        private void CleanUp()
        {
            UnsubscribeSelectionEvents();
            if (ucPropWorkpieceVM != null)
            {
                ucPropWorkpieceVM.DeactivateControl();
                ucPropWorkpieceVM = null;
            }
            if (ucPropertiesRsInstruction != null)
            {
                ucPropertiesRsInstruction.DeactivateControl();
                ucPropertiesRsInstruction = null;
            }
            if (ucPropertiesTargetVM != null)
            {
                ucPropertiesTargetVM.DeactivateControl();
                ucPropertiesTargetVM = null;
            }
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Clearing DefaultChecked makes IsPropertiesChecked false, so later selection events
            // stop refreshing the pane.
            CommandBarButton button = Environment.CommandBarButton.FromID("Rbn_MarkUp_Properties_ID"); ;
            button.DefaultChecked = false;
            UIManager.Instance.CloseRightPropertiesTWControl();
        }
        /// <summary>
        /// Reverses SubscribeToSelectionEvents and also detaches the project-object change handler.
        /// </summary>
        internal void UnsubscribeSelectionEvents()
        {
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
            DRAVEVIO.Robotics.RobotStudio.ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The element host is anchored on all sides so it stretches with the control, and the
        /// close button stays pinned bottom-right below it. The button's designer text is replaced
        /// in the constructor by a resource string.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.elementHost1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.MinimumSize = new System.Drawing.Size(200, 200);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(397, 719);
            this.elementHost1.TabIndex = 1;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(322, 725);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // UCPropertyPaneHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.elementHost1);
            this.MinimumSize = new System.Drawing.Size(400, 200);
            this.Name = "UCPropertyPaneHost";
            this.Size = new System.Drawing.Size(400, 761);
            this.ResumeLayout(false);
        }
    }
}
