/*
 * Dialog that lets the user attach, change or remove a RelTool or Offs displacement function on
 * the to-target of one move instruction, measured from a reference target in the same task and
 * work object. The constructor reads any existing embedded function to prefill the reference list,
 * the function radio buttons and the offset fields. Instructions without a robtarget get a
 * disabled layout instead. Later edits flow through UpdateFunctionType (reference or function kind
 * changed) and UpdateMoveInstruction (offset edited), each writing to the instruction inside an
 * undo step and then redrawing a temporary tool indicator and arrow. The _BlockEvents flag
 * silences the change handlers while the code itself sets control values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
using Action = System.Action;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Interface to allow setting, changing and removing Displacement Functions
    /// USED AS THE UI AND THE CLASS
    /// </summary>
    public class DisplacementFunctions : Form
    {
        /// <summary>
        /// Tool marker drawn at the to-target pose; the Disposed handler nulls it, which is why
        /// clearing uses a null check.
        /// </summary>
        private IndicatorTool _TempToolIndicator;
        /// <summary>
        /// Arrow from the to-target toward the reference target; null whenever no arrow is drawn.
        /// </summary>
        private TemporaryGraphic _TempArrow;
        #region Construct/Dispose

        /// <summary>
        /// Instruction whose to-target receives the function; set once by the constructor.
        /// </summary>
        private readonly RsMoveInstruction _moveInstruction;
        public List<RsMoveInstruction> MoveInstructions { get; set; }

        /// <summary>
        /// Target the function is measured from; null until it is found by unique ID or picked by
        /// name, and every write path returns early while it is null.
        /// </summary>
        private RsTarget _referenceTarget;
        /// <summary>
        /// True while the code itself changes control values, so the change handlers return instead
        /// of writing back to the instruction or closing the dialog.
        /// </summary>
        bool _BlockEvents;

        /// <summary>
        /// Constructor that takes the move instruction to modify as argument
        /// </summary>
        /// <param name="moveInstruction"></param>
        public DisplacementFunctions(RsMoveInstruction moveInstruction)
            {
            // Blocked before InitializeComponent because filling the combo box and checking radio
            // buttons below raise their change events.
            _BlockEvents = true;

            InitializeComponent();
            // The orientation control is positioned from positionControl and lblOrientation, so
            // this must follow InitializeComponent.
            AddOrientationControl();

            //build the toolindicator
            _referenceTarget = null;
            _moveInstruction = moveInstruction;
            this.Text = "Target Functions: " + _moveInstruction;
            _TempToolIndicator = new IndicatorTool(Station.ActiveStation, "ArcTempIndicator",AppSettings.IndicatorSize);

            // A non-null embedded function means the to-target is already displaced, and its
            // TargetUniqueId identifies the reference target.
            var func = _moveInstruction.GetToTargetEmbeddedFunction();
            if (func != null)
            {
                var to = _moveInstruction.GetToTarget();
                RsTarget[] targets = _moveInstruction.GetInternalParentOfType<RsTask>().FindTargetsByWorkObject(moveInstruction.GetWorkObject());
                m_RefTarget.Items.AddRange(targets);

                int index = 0;
                m_RefTarget.Enabled = true;
                m_RefTarget.Items.Clear();
                // Index 0 is the placeholder entry; selecting it later removes the function.
                m_RefTarget.Items.Add("Not Defined");

                // Candidates exclude the to-target itself and targets carrying function properties
                // of their own, but the current reference is always listed. Example: targets A, B
                // (the to-target) and C (the reference) give the items Not Defined, A, C, with
                // index 2 for C.
                for (int i = 0; i < targets.Length; i++)
                {
                    //Check if it has the same UID as the functions reference target.
                    if (targets[i].UniqueId == func.TargetUniqueId)
                    {
                        _referenceTarget = targets[i];
                        // The count before Add is the index the name lands at.
                        index = m_RefTarget.Items.Count;
                        ComboBox combobox = m_RefTarget;
                        combobox.Items.Add(targets[i].Name);
                    }
                    else if (!targets[i].Equals(to) && !targets[i].HasRsTargetFunctionProperties())
                    {
                        m_RefTarget.Items.Add(targets[i].Name);
                    }
                }

                if (_referenceTarget != null)
                {
                    m_RefTarget.SelectedIndex = index;
                    // Case-insensitive match on the function name; any other name leaves the radio
                    // buttons and offset fields unchanged.
                    switch (func.Name.ToLower())
                    {
                        case "reltool":
                            radRelTool.Checked = true;
                            var relToolFunction = new RsTargetRelToolFunction(func);
                            // Recomputes the stored offset from the actual reference and to-target
                            // poses before reading it into the controls.
                            relToolFunction.UpdateOffset(_referenceTarget.RobTarget, to.RobTarget);

                            if (relToolFunction.Valid)
                            {
                                var updatedPos = relToolFunction.GetOffset(true);
                                positionControl.Value = updatedPos.Translation;
                                orientationControl.Value = updatedPos.EulerXYZ;

                                //Set the visibility of the Orientation Control
                                orientationControl.Visible = true;
                                lblOrientation.Visible = true;
                            }
                            break;
                        case "offs":
                            radOffs.Checked = true;
                            // For Offs the to-target is first given the reference orientation, as
                            // its own undo step, since the Offs offset read below is a position
                            // only.
                            ArcHelperFunctions.WithUndo("Update Orient", () =>
                            {
                                _moveInstruction.UpdateOrientationToReference(_referenceTarget);
                            });
                            var offsFunction = new RsTargetOffsFunction(func);
                            offsFunction.UpdateOffset(_referenceTarget.RobTarget, to.RobTarget);
                            if (offsFunction.Valid)
                            {
                                var updatedPos = offsFunction.GetOffset(true);
                                positionControl.Value = updatedPos;

                                //Set the visibility of the Orientation Control
                                orientationControl.Visible = false;
                                lblOrientation.Visible = false;

                            }
                            break;
                    }
                    
                    // The arrow runs from the to-target to the reference target position.
                    ShowTempGraphic(to.Transform.GlobalMatrix, _referenceTarget.Transform.GlobalMatrix.Translation);
                    positionControl.Enabled = true;
                    btnRemove.Enabled = true;
                }
            }
            else if (_moveInstruction.HasToRobTarget())
            {
                // Robtarget without a function: list candidate references, but keep offset editing
                // disabled until one is chosen.
                var to = _moveInstruction.GetToTarget();
                // Indicator only, no arrow, because no reference exists yet.
                ShowTempGraphic(to.Transform.GlobalMatrix,new Vector3(), false);
                var allTargets = _moveInstruction.GetInternalParentOfType<RsTask>().FindTargetsByWorkObject(moveInstruction.GetWorkObject());
                m_RefTarget.Enabled = true;
                m_RefTarget.Items.Clear();
                m_RefTarget.Items.Add("Not Defined");
                for (int i = 0; i < allTargets.Length; i++)
                {
                    if (!allTargets[i].Equals(to) && !allTargets[i].HasRsTargetFunctionProperties())
                    {
                        m_RefTarget.Items.Add(allTargets[i].Name);
                    }
                }
                // Selecting the placeholder here does not close the dialog because events are
                // still blocked.
                m_RefTarget.SelectedIndex = 0;
                positionControl.Enabled = false;
                orientationControl.Visible = false;
                lblOrientation.Visible = false;
                btnRemove.Enabled = false;
            }
            else
            {
                // No robtarget, so the list holds a single JointTarget entry and selection,
                // editing and removal are all disabled.
                m_RefTarget.Items.Clear();
                m_RefTarget.Items.Add("JointTarget");
                m_RefTarget.SelectedIndex = 0;
                m_RefTarget.Enabled = false;
                positionControl.Enabled = false;
                orientationControl.Visible = false;
                lblOrientation.Visible = false;
                btnRemove.Enabled = false;

            }
            // Subscribed only after prefilling, so the values assigned above never reach
            // UpdateMoveInstruction.
            positionControl.ValueChanged += PositionControl_ValueChanged;
            this.Disposed += DisplacementFunctions_Disposed;
            _BlockEvents = false;
        }

        /// <summary>
        /// Replaces any previous temporary graphics. The indicator is always drawn at the given
        /// pose as reachable, and the cyan arrow is drawn only when ShowArrow is true, from the
        /// pose's translation to ArrowStart.
        /// </summary>
        private void ShowTempGraphic(Matrix4 ToTarget, Vector3 ArrowStart,bool ShowArrow = true)
            {
            ClearTempGraphic();
            _TempToolIndicator.Show(ToTarget, ReachabilityState.Reachable, "", false);
            
            if (ShowArrow)
            {
                TemporaryGraphicCollection tempGraphics = ProcessPacHelper.GetTemporaryGraphicCollection(false);
                _TempArrow = tempGraphics.DrawArrow(ToTarget.Translation, ArrowStart, 0.016d, 3, Color.Cyan);
            }
            }

        /// <summary>
        /// Can be called repeatedly: the arrow is deleted once and forgotten, and the indicator may
        /// already be null after dispose.
        /// </summary>
        private void ClearTempGraphic()
            {
            if (_TempArrow != null)
                {
                _TempArrow.Delete();
                }

            _TempArrow = null;

            _TempToolIndicator?.Clear();
            }

        
        /// <summary>
        /// Removes the temporary graphics and the reference target highlight when the dialog goes
        /// away, then drops the references so later clear calls do nothing.
        /// </summary>
        private void DisplacementFunctions_Disposed(object sender, EventArgs e)
        {
            ClearTempGraphic();
            if (_referenceTarget != null)
                {
                _referenceTarget.ResetHighlight();
                }
            _referenceTarget = null;
            _TempToolIndicator = null;
        }

        /// <summary>
        /// Builds the Euler-angle orientation control in code; it sits at positionControl's X and 5
        /// pixels below lblOrientation, e.g. 174 + 15 + 5 = 194 with the designer sizes.
        /// </summary>
        private void AddOrientationControl()
        {
            orientationControl = new OrientationControl();
            orientationControl.Location = new Point(positionControl.Location.X, lblOrientation.Height + lblOrientation.Location.Y + 5);
            orientationControl.Size = new Size(227, 22);
            orientationControl.EnableModeChange = true;
            orientationControl.ErrorProviderControl = null;
            orientationControl.LabelQuantity = BuiltinQuantity.Angle;
            orientationControl.EnableModeChange = false;
            orientationControl.Name = "orientationControl";
            orientationControl.NumTextBoxes = 3;
            orientationControl.QuaternionMode = false;
            orientationControl.ReadOnly = false;
            orientationControl.ShowLabel = false;
            orientationControl.VerticalLayout = false;
            // Wired immediately, unlike positionControl; the constructor's _BlockEvents flag keeps
            // the initial values from being written back.
            orientationControl.ValueChanged += OrientationControl_ValueChanged;
            this.Controls.Add(orientationControl);
        }

        #endregion		
        #region UI Event Handling

        /// <summary>
        /// Handles UI event to close the function window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void PositionControl_ValueChanged(object sender, EventArgs e)
        {
            if (_BlockEvents)
                {
                return;
                }

            UpdateMoveInstruction();
        }

        private void positionControl_Click(object sender, EventArgs e)
        {

        }

        private void OrientationControl_ValueChanged(object sender, EventArgs e)
        {
            if (_BlockEvents)
                {
                return;
                }
            UpdateMoveInstruction();
        }

        /// <summary>
        /// Index 0 removes any function from the to-target and closes the dialog; any other entry
        /// is resolved back to a target and the function is rebuilt for it.
        /// </summary>
        private void m_RefTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_BlockEvents)
                {
                return;
                }

            if (m_RefTarget.SelectedIndex == 0)
            {
                if (_moveInstruction != null && _moveInstruction.HasToRobTarget())
                {
                    _moveInstruction.GetToTarget().RemoveRsTargetFunctionProperties();
                }
                Close();
            }
            else
            {
                RsTarget[] targets = _moveInstruction.GetInternalParentOfType<RsTask>().FindTargetsByWorkObject(_moveInstruction.GetWorkObject());

                for (int i = 0; i < targets.Length; i++)
                {
                    // Items hold names, so the lookup is by name, and with duplicate names the
                    // first match wins.
                    if (targets[i].Name == m_RefTarget.Text)
                    {
                        _referenceTarget = targets[i];
                        UpdateFunctionType();
                        break;
                    }
                }
            }
        }

        #endregion
        #region Actions

        /// <summary>
        /// Updates the Displacement Function based on the content of the UI
        /// </summary>
        private void UpdateMoveInstruction()
        {
            // Nothing is written until a reference target exists.
            if (_referenceTarget == null || _moveInstruction == null)
            {
                return;
            }

            // Control values are scaled by 1000 before building the function, so 0.025 in the
            // control becomes 25.
            var pos = positionControl.Value.Multiply(1000);
            if (radRelTool.Checked)
            {
                // The orientation control holds radians; each axis is converted to degrees for the
                // RelTool function, e.g. 1.5708 becomes about 90.
                var orient = orientationControl.Value;
                orient.x = Globals.RadToDeg(orientationControl.Value.x);
                orient.y = Globals.RadToDeg(orientationControl.Value.y);
                orient.z = Globals.RadToDeg(orientationControl.Value.z);
                RsTargetRelToolFunction relToolFunction = new RsTargetRelToolFunction(_referenceTarget, pos, orient);
                // Each edit becomes one undo step.
                ArcHelperFunctions.WithUndo("Update RelTool Function", () =>
                {
                    _moveInstruction.UpdateTargetFromEmbededFunction(relToolFunction);
                });
            }
            else if (radOffs.Checked)
            {
                // Offs takes the position only; orientation values are not used.
                RsTargetOffsFunction offFunction = new RsTargetOffsFunction(_referenceTarget, pos);
                ArcHelperFunctions.WithUndo("Update Offs Function", () =>
                {
                    _moveInstruction.UpdateTargetFromEmbededFunction(offFunction);
                });
            }

            // Re-read the to-target after the update so the indicator shows its new pose; if
            // neither radio button is checked, nothing is written and only the graphics refresh.
            var to = _moveInstruction.GetToTarget();
            ShowTempGraphic(to.Transform.GlobalMatrix, _referenceTarget.Transform.GlobalMatrix.Translation);
        }

        /// <summary>
        /// Switching radio buttons raises CheckedChanged on both buttons, so UpdateFunctionType can
        /// run twice per switch.
        /// </summary>
        private void radRelTool_CheckedChanged(object sender, EventArgs e)
        {
            if (_BlockEvents)
                {
                return;
                }
            UpdateFunctionType();
        }

        private void radOffs_CheckedChanged(object sender, EventArgs e)
        {
            if (_BlockEvents)
                {
                return;
                }
            UpdateFunctionType();
        }

        /// <summary>
        /// Replaces the to-target's function with a fresh one of the selected kind for the current
        /// reference, then reads the resulting offset back into the controls. Events are blocked
        /// meanwhile because assigning the control values would otherwise call
        /// UpdateMoveInstruction.
        /// </summary>
        private void UpdateFunctionType()
        {
            if (_referenceTarget == null || _moveInstruction == null)
            {
                return;
            }

            _BlockEvents = true;
            var to = _moveInstruction.GetToTarget();
            // Only RelTool is tested, so any other state, including no radio button checked after
            // a first reference pick, adds an Offs function.
            if (radRelTool.Checked)
            {
                ArcHelperFunctions.WithUndo("Update RelTool Function",
                    () => { _moveInstruction.AddRelToolFunction(_referenceTarget); });
                // Read back from the instruction rather than computed locally, so the controls
                // show what was actually stored.
                var relToolFunction = new RsTargetRelToolFunction(_moveInstruction.GetToTargetEmbeddedFunction());
                if (relToolFunction.Valid)
                {
                    var updatedPos = relToolFunction.GetOffset(true);
                    positionControl.Value = updatedPos.Translation;
                    orientationControl.Value = updatedPos.EulerXYZ;

                    //Set the visibility of the Orientation Control
                    orientationControl.Visible = true;
                    lblOrientation.Visible = true;
                }
            }
            else
            {
                ArcHelperFunctions.WithUndo("Update Offs Function",
                    () => { _moveInstruction.AddOffsFunction(_referenceTarget); });
                var offsFunction = new RsTargetOffsFunction(_moveInstruction.GetToTargetEmbeddedFunction());
                if (offsFunction.Valid)
                {
                    var updatedPos = offsFunction.GetOffset(true);
                    positionControl.Value = updatedPos;

                    //Set the visibility of the Orientation Control
                    orientationControl.Visible = false;
                    lblOrientation.Visible = false;

                }
            }
            ShowTempGraphic(to.Transform.GlobalMatrix, _referenceTarget.Transform.GlobalMatrix.Translation);
            // Offset editing and removal become available once a function exists.
            positionControl.Enabled = true;

            btnRemove.Enabled = true;
            _BlockEvents = false;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (_moveInstruction == null)
            {
                return;

            }
            // Strips the function from the to-target and closes the dialog.
            _moveInstruction.GetToTarget().RemoveRsTargetFunctionProperties();
             Close();
        }


        #endregion

        #region Disposing, layout related

        private IContainer components;
        private GroupBox grpFunction;
        private RadioButton radOffs;
        private RadioButton radRelTool;
        private Label lblPosition;
        private PositionControl positionControl;
        private Label lblOrientation;
        private OrientationControl orientationControl;
        private Button btnRemove;
        private Button btnCancel;
        /// <summary>
        /// Index 0 is always a placeholder (Not Defined or JointTarget); later items are target
        /// names.
        /// </summary>
        private ComboBox m_RefTarget;
        private Label m_lbRefTarget;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the orientation control is not created here but in
        /// AddOrientationControl.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpFunction = new System.Windows.Forms.GroupBox();
            this.radOffs = new System.Windows.Forms.RadioButton();
            this.radRelTool = new System.Windows.Forms.RadioButton();
            this.lblPosition = new System.Windows.Forms.Label();
            this.positionControl = new DRAVEVIO.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.lblOrientation = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_RefTarget = new System.Windows.Forms.ComboBox();
            this.m_lbRefTarget = new System.Windows.Forms.Label();
            this.grpFunction.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpFunction
            // 
            this.grpFunction.Controls.Add(this.radOffs);
            this.grpFunction.Controls.Add(this.radRelTool);
            this.grpFunction.Location = new System.Drawing.Point(11, 64);
            this.grpFunction.Margin = new System.Windows.Forms.Padding(2);
            this.grpFunction.Name = "grpFunction";
            this.grpFunction.Padding = new System.Windows.Forms.Padding(2);
            this.grpFunction.Size = new System.Drawing.Size(222, 51);
            this.grpFunction.TabIndex = 0;
            this.grpFunction.TabStop = false;
            this.grpFunction.Text = "Function";
            // 
            // radOffs
            // 
            this.radOffs.AutoSize = true;
            this.radOffs.Location = new System.Drawing.Point(138, 24);
            this.radOffs.Margin = new System.Windows.Forms.Padding(2);
            this.radOffs.Name = "radOffs";
            this.radOffs.Size = new System.Drawing.Size(49, 19);
            this.radOffs.TabIndex = 1;
            this.radOffs.TabStop = true;
            this.radOffs.Text = "Offs";
            this.radOffs.UseVisualStyleBackColor = true;
            this.radOffs.CheckedChanged += new System.EventHandler(this.radOffs_CheckedChanged);
            // 
            // radRelTool
            // 
            this.radRelTool.AutoSize = true;
            this.radRelTool.Location = new System.Drawing.Point(18, 24);
            this.radRelTool.Margin = new System.Windows.Forms.Padding(2);
            this.radRelTool.Name = "radRelTool";
            this.radRelTool.Size = new System.Drawing.Size(71, 19);
            this.radRelTool.TabIndex = 0;
            this.radRelTool.TabStop = true;
            this.radRelTool.Text = "RelTool";
            this.radRelTool.UseVisualStyleBackColor = true;
            this.radRelTool.CheckedChanged += new System.EventHandler(this.radRelTool_CheckedChanged);
            // 
            // lblPosition
            // 
            this.lblPosition.AutoSize = true;
            this.lblPosition.Location = new System.Drawing.Point(14, 118);
            this.lblPosition.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.Size = new System.Drawing.Size(84, 15);
            this.lblPosition.TabIndex = 1;
            this.lblPosition.Text = "Position (mm)";
            // 
            // positionControl
            // 
            this.positionControl.ErrorProviderControl = null;
            this.positionControl.ExpressionErrorString = "Bad Expression";
            this.positionControl.LabelQuantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl.LabelText = null;
            this.positionControl.Location = new System.Drawing.Point(18, 138);
            this.positionControl.Margin = new System.Windows.Forms.Padding(2);
            this.positionControl.MaxValueErrorString = "Value exceeds maximum";
            this.positionControl.MinValueErrorString = "Value is below minimum";
            this.positionControl.Name = "positionControl";
            this.positionControl.NumTextBoxes = 3;
            this.positionControl.ReadOnly = false;
            this.positionControl.RefCoordSys = null;
            this.positionControl.ShowLabel = false;
            this.positionControl.Size = new System.Drawing.Size(212, 20);
            this.positionControl.TabIndex = 2;
            this.positionControl.Text = "Position Control";
            this.positionControl.VerticalLayout = false;
            this.positionControl.Click += new System.EventHandler(this.positionControl_Click);
            // 
            // lblOrientation
            // 
            this.lblOrientation.AutoSize = true;
            this.lblOrientation.Location = new System.Drawing.Point(14, 174);
            this.lblOrientation.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblOrientation.Name = "lblOrientation";
            this.lblOrientation.Size = new System.Drawing.Size(99, 15);
            this.lblOrientation.TabIndex = 3;
            this.lblOrientation.Text = "Orientation (deg)";
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(81, 271);
            this.btnRemove.Margin = new System.Windows.Forms.Padding(2);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(138, 30);
            this.btnRemove.TabIndex = 5;
            this.btnRemove.Text = "Remove Function";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(224, 271);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 30);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // m_RefTarget
            // 
            this.m_RefTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_RefTarget.FormattingEnabled = true;
            this.m_RefTarget.Location = new System.Drawing.Point(11, 34);
            this.m_RefTarget.Margin = new System.Windows.Forms.Padding(2);
            this.m_RefTarget.Name = "m_RefTarget";
            this.m_RefTarget.Size = new System.Drawing.Size(279, 21);
            this.m_RefTarget.TabIndex = 7;
            this.m_RefTarget.SelectedIndexChanged += new System.EventHandler(this.m_RefTarget_SelectedIndexChanged);
            // 
            // m_lbRefTarget
            // 
            this.m_lbRefTarget.AutoSize = true;
            this.m_lbRefTarget.Location = new System.Drawing.Point(11, 14);
            this.m_lbRefTarget.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_lbRefTarget.Name = "m_lbRefTarget";
            this.m_lbRefTarget.Size = new System.Drawing.Size(102, 15);
            this.m_lbRefTarget.TabIndex = 8;
            this.m_lbRefTarget.Text = "Reference Target";
            // 
            // DisplacementFunctions
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(308, 314);
            this.ControlBox = false;
            this.Controls.Add(this.m_lbRefTarget);
            this.Controls.Add(this.m_RefTarget);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.lblOrientation);
            this.Controls.Add(this.positionControl);
            this.Controls.Add(this.lblPosition);
            this.Controls.Add(this.grpFunction);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DisplacementFunctions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Target Function";
            this.grpFunction.ResumeLayout(false);
            this.grpFunction.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
