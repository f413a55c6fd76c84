/*
 * Collects a start point, an end point and dash and space lengths from a form, then builds a
 * dashed straight line in the active station as a part with one line body per dash. Edit handlers
 * copy control values into fields, turning the millimetre inputs into metres, and refresh the
 * distance readout. CreateDashLine opens one undo step, calls CalculateDashLine to fill dashesList
 * from those fields, and then turns each pair of corners into a body. In manual mode the dash
 * count follows from the lengths. With auto spacing the user's dash count is used, the gap is
 * derived from it, and centering is forced on.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Properties;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Tools
{
    public class ucDashedLine : UserControl
    {
        //Input variables
        private Vector3 StartPoint;
        private Vector3 EndPoint;
        /// <summary>
        /// Dash and space lengths are stored in metres, converted from the millimetre spin boxes.
        /// </summary>
        private double DashLength;
        private double SpaceLength;
        /// <summary>
        /// Set by the user when auto spacing is on; otherwise CalculateDashLine recomputes it.
        /// </summary>
        private int NrOfDashes;
        /// <summary>
        /// Each entry is a two-point array holding the start and end of one dash; it is rebuilt on
        /// every CalculateDashLine call.
        /// </summary>
        private List<Vector3[]> dashesList = new List<Vector3[]>();

        public ucDashedLine()
        {
            InitializeComponent();
            //Initialize reference options
            ReferenceComboBox.Items.Add("World");
            ReferenceComboBox.Items.Add("UCS");
            // Selecting an item fires ReferenceComboBox_SelectedIndexChanged, which reads the
            // active station, so an active station must exist when the control is built.
            ReferenceComboBox.SelectedItem = "World";
        }

        public void AdjustFormHeight()
        {
            //Make the form as tall as necessary to contain all controls
            Height = SpaceLengthNumUD.Top + SpaceLengthNumUD.Height + 20;
        }

        private void ReferenceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Station station = Project.ActiveProject as Station;
            // Either choice gives both point controls the same frame, so the two points are
            // entered in one reference.
            if (ReferenceComboBox.SelectedItem.ToString() == "World")
            {
                StartPointControl.ReferenceMatrix = station.Transform.GlobalMatrix;
                EndPointControl.ReferenceMatrix = station.Transform.GlobalMatrix;
            }
            if (ReferenceComboBox.SelectedItem.ToString() == "UCS")
            {
                StartPointControl.ReferenceMatrix = station.UCS.GlobalMatrix;
                EndPointControl.ReferenceMatrix = station.UCS.GlobalMatrix;
            }
        }

        private void StartPointControl_ValueChanged(object sender, EventArgs e)
        {
            StartPoint = StartPointControl.Value;
            UpdateDistanceText();
        }

        private void EndPointControl_ValueChanged(object sender, EventArgs e)
        {
            EndPoint = EndPointControl.Value;
            UpdateDistanceText();
        }

        private void DashLengthNumUD_ValueChanged(object sender, EventArgs e)
        {
            // The spin box is in millimetres; dividing by 1000 gives metres, e.g. 5 becomes 0.005.
            DashLength = (double)DashLengthNumUD.Value / 1000;
        }
        private void SpaceLengthNumUD_ValueChanged(object sender, EventArgs e)
        {
            SpaceLength = (double)SpaceLengthNumUD.Value / 1000;
        }

        private void SpacingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Auto spacing derives the gap from the dash count. The fixed space length is zeroed,
            // which also zeroes SpaceLength through its handler, and centering is forced on and
            // locked.
            if (SpacingCheckBox.Checked)
            {
                CenterCheckBox.Checked = true;
                CenterCheckBox.Enabled = false;
                SpaceLengthNumUD.Value = 0;
                SpaceLengthNumUD.Enabled = false;
                NrOfDashesLabel.Enabled = true;
                NrOfDashesNumUD.Enabled = true;
                NrOfDashesNumUD.Value = 0;
            }
            else
            {
                CenterCheckBox.Enabled = true;
                SpaceLengthNumUD.Enabled = true;
                NrOfDashesLabel.Enabled = false;
                // The count is reset on leaving auto spacing; manual mode recomputes it anyway.
                NrOfDashesNumUD.Value = 0;
                NrOfDashesNumUD.Enabled = false;
            }
        }

        private void NrOfDashesNumUD_ValueChanged(object sender, EventArgs e)
        {
            // Fractional entries are rounded to whole dashes. Writing Value here re-enters this
            // handler at most once, and the second call sees no change.
            NrOfDashesNumUD.Value = System.Math.Round(NrOfDashesNumUD.Value, 0);
            NrOfDashes = (int)NrOfDashesNumUD.Value;
        }

        private double CalculateDistance()
        {
            // Straight-line length between the points, in the points' units.
            return (StartPoint - EndPoint).Length();
        }
        private void UpdateDistanceText()
        {

            // Example: a distance of 0.12345 shows as 123.45.
            DistanceLabel.Text = "Distance: " + System.Math.Round(CalculateDistance() * 1000, 2);
        }

        private void CalculateDashLine()
        {
            dashesList.Clear();
            //Total distance btw pointA and pointB
            double totalDist = CalculateDistance();
            Vector3 dirVect = (EndPoint - StartPoint).Normalized();

            //Calculate number of dashes
            if (!SpacingCheckBox.Checked) // Case Dash and space length set by user
            {
                // Fits N dashes and N-1 gaps, so N = (d + s) / (L + s). Rounding to four places
                // before the int cast keeps a quotient like 6.99999 at 7 rather than truncating it
                // to 6. Example: d=0.1, L=0.02, s=0.01 gives 3.667, so 3 dashes.
                NrOfDashes = (int)System.Math.Round((totalDist + SpaceLength) / (DashLength + SpaceLength),4);
            }
            //Else case for automatic Spacing NrOfDashes already calculated in backwards direction.

            double calculatedSpaceLength = SpaceLength;
            if (SpacingCheckBox.Checked)
            {
                // Spreads the space left after N dashes over the N-1 gaps. Example: d=0.1, L=0.01,
                // N=5 gives (0.1-0.05)/4 = 0.0125.
                calculatedSpaceLength = (totalDist - NrOfDashes * DashLength) / (NrOfDashes - 1);
            }

            //Calculate Dashes
            Vector3 corner = StartPoint;
            // Each dash starts where the previous gap ends and runs DashLength along the
            // direction.
            for (int i = 0; i < NrOfDashes; i++)
            {

                Vector3 corner1 = corner;
                Vector3 corner2 = corner1 + dirVect * DashLength;
                dashesList.Add(new Vector3[] { corner1, corner2 });
                corner = corner2 + dirVect * calculatedSpaceLength;
            }
            //Modify points if center checked
            if (CenterCheckBox.Checked)
            {
                //Check if any dashes have been created
                if (dashesList.Count > 0)
                {
                    //Calculate missing space
                    double usedDistance = CalculateDistance() - (dashesList.First()[0] - dashesList.Last()[1]).Length();
                    //Half of the missing space should be removed from each side
                    double missingSpace = usedDistance / 2;
                    //Modify points
                    foreach (Vector3[] corners in dashesList)
                    {
                        // The arrays are references, so writing into corners updates the stored
                        // dashes. Example: d=0.1 with 3 dashes of 0.02 and gaps of 0.01 spans
                        // 0.08, so every point moves by 0.01 and the dashes end at 0.09.
                        corners[0] = missingSpace * dirVect + corners[0];
                        corners[1] = missingSpace * dirVect + corners[1];
                    }
                }
                else
                {
                    //Only add start and end points
                    dashesList.Add(new Vector3[] { StartPoint, EndPoint });
                    return;
                }
            }
            else
            {
                //Non-Center-Case
                //Check if any dashes have been created
                if (dashesList.Count > 0)
                {
                    //Calulate missing space
                    double usedDistance = CalculateDistance() - (dashesList.First()[0] - dashesList.Last()[1]).Length();
                    //If there is missing space left, add a last dash up to EndPoint
                    if (usedDistance > calculatedSpaceLength)
                    {
                        // A leftover longer than one gap gets a shorter closing dash. With the
                        // same 3 dashes, 0.02 remains past 0.08, so a dash from 0.09 to the end
                        // point at 0.1 is added.
                        dashesList.Add(new Vector3[] { dashesList.Last()[1] + calculatedSpaceLength * dirVect , EndPoint});
                    }
                }
                else
                {
                    //Only add start and end points
                    dashesList.Add(new Vector3[] { StartPoint, EndPoint });
                }
            }
        }

        /// <summary>
        /// Resets the fields and inputs to zero; NrOfDashes and the check boxes keep their state.
        /// Setting the control values also fires the change handlers, which write the same fields
        /// again.
        /// </summary>
        public void Clear()
        {
            StartPoint = new Vector3(0,0,0);
            EndPoint = new Vector3(0, 0, 0);
            DashLength = 0;
            SpaceLength = 0;
            StartPointControl.Value = new Vector3(0, 0, 0);
            EndPointControl.Value = new Vector3(0, 0, 0);
            DashLengthNumUD.Value = 0;
            SpaceLengthNumUD.Value = 0;
        }
        public void SetDefaultFocus()
        {
            StartPointControl.SetFocus();
        }
        /// <summary>
        /// Returns true if both the start point and the end point have been entered.
        /// </summary>
        public bool IsGraphicPointsEntered()
        {
            Vector3 emptyVect = new Vector3(0, 0, 0);
            // A point left at the origin counts as not entered, so a line that truly starts or
            // ends at the origin reports false.
            if (StartPointControl.Value != emptyVect && EndPointControl.Value != emptyVect)
            {
                return true;
            }
            return false;

        }
        public Part CreateDashLine(string name)
        {

            Part retPart = new Part();
            // With an empty name nothing is calculated or added, and an unnamed part that is not
            // in the station is returned.
            if (!string.IsNullOrEmpty(name))
            {
                // Start undo step
                Project.UndoContext.BeginUndoStep("Create dashed Line");
                // Begin and End of the undo step are paired through finally, so the step is closed
                // even if building fails; caught exceptions leave the part as built so far.
                try
                {
                    // Must run before the loop so that dashesList reflects the current inputs.
                    CalculateDashLine();
                    Station station = Project.ActiveProject as Station;
                    // Set part's name
                    retPart.Name = name;
                    //Add dashed line to station
                    station.GraphicComponents.Add(retPart);

                    //Create dashed line
                    foreach (Vector3[] dash in dashesList)
                    {
                        Body body = DRAVEVIO.Robotics.RobotStudio.Stations.Body.CreateLine(dash[0], dash[1]);
                        body.Name = "Body";
                        retPart.Bodies.Add(body);
                    }
                    // Set after the bodies exist, placing the part and its dash coordinates in the
                    // station's UCS frame.
                    retPart.Transform.GlobalMatrix = station.UCS.GlobalMatrix;
                    Logger.AddMessage("Curve created (Dashed line)");
                }
                catch (Exception)
                {
                }
                finally
                {
                    // End undo step
                    Project.UndoContext.EndUndoStep();
                }
            }
            return retPart;
        }

        /// <summary>
        /// Disposes the designer component container, when present, before the base control's own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates the controls and wires their change events to the handlers above; the dash-count
        /// controls start disabled until auto spacing is checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.StartPointControl = new PositionControl();
            this.EndPointControl = new PositionControl();
            this.ReferenceLabel = new System.Windows.Forms.Label();
            this.DashLengthNumUD = new System.Windows.Forms.NumericUpDown();
            this.DashLengthLabel = new System.Windows.Forms.Label();
            this.SpaceLengthLabel = new System.Windows.Forms.Label();
            this.SpaceLengthNumUD = new System.Windows.Forms.NumericUpDown();
            this.DistanceLabel = new System.Windows.Forms.Label();
            this.CenterCheckBox = new System.Windows.Forms.CheckBox();
            this.SpacingCheckBox = new System.Windows.Forms.CheckBox();
            this.NrOfDashesNumUD = new System.Windows.Forms.NumericUpDown();
            this.NrOfDashesLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ReferenceComboBox = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.DashLengthNumUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SpaceLengthNumUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NrOfDashesNumUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // StartPointControl
            // 
            this.StartPointControl.AccessibleName = "Start Point";
            this.StartPointControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.StartPointControl.ErrorProviderControl = null;
            this.StartPointControl.ExpressionErrorString = "Bad Expression";
            this.StartPointControl.LabelQuantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Distance;
            this.StartPointControl.LabelText = "Start Point";
            this.StartPointControl.Location = new System.Drawing.Point(2, 125);
            this.StartPointControl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.StartPointControl.MaxValueErrorString = "Value exceeds maximum";
            this.StartPointControl.MinValueErrorString = "Value is below minimum";
            this.StartPointControl.Name = "StartPointControl";
            this.StartPointControl.NumTextBoxes = 3;
            this.StartPointControl.ReadOnly = false;
            this.StartPointControl.RefCoordSys = null;
            this.StartPointControl.ShowLabel = true;
            this.StartPointControl.Size = new System.Drawing.Size(200, 47);
            this.StartPointControl.TabIndex = 0;
            this.StartPointControl.Text = "positionControl1";
            this.StartPointControl.VerticalLayout = false;
            this.StartPointControl.ValueChanged += new System.EventHandler(this.StartPointControl_ValueChanged);
            // 
            // EndPointControl
            // 
            this.EndPointControl.AccessibleName = "End Point";
            this.EndPointControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EndPointControl.ErrorProviderControl = null;
            this.EndPointControl.ExpressionErrorString = "Bad Expression";
            this.EndPointControl.LabelQuantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Distance;
            this.EndPointControl.LabelText = "End Point";
            this.EndPointControl.Location = new System.Drawing.Point(2, 186);
            this.EndPointControl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.EndPointControl.MaxValueErrorString = "Value exceeds maximum";
            this.EndPointControl.MinValueErrorString = "Value is below minimum";
            this.EndPointControl.Name = "EndPointControl";
            this.EndPointControl.NumTextBoxes = 3;
            this.EndPointControl.ReadOnly = false;
            this.EndPointControl.RefCoordSys = null;
            this.EndPointControl.ShowLabel = true;
            this.EndPointControl.Size = new System.Drawing.Size(200, 47);
            this.EndPointControl.TabIndex = 1;
            this.EndPointControl.Text = "positionControl1";
            this.EndPointControl.VerticalLayout = false;
            this.EndPointControl.ValueChanged += new System.EventHandler(this.EndPointControl_ValueChanged);
            // 
            // ReferenceLabel
            // 
            this.ReferenceLabel.AutoSize = true;
            this.ReferenceLabel.Location = new System.Drawing.Point(90, 40);
            this.ReferenceLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ReferenceLabel.Name = "ReferenceLabel";
            this.ReferenceLabel.Size = new System.Drawing.Size(80, 20);
            this.ReferenceLabel.TabIndex = 2;
            this.ReferenceLabel.Text = "Reference";
            // 
            // DashLengthNumUD
            // 
            this.DashLengthNumUD.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DashLengthNumUD.Location = new System.Drawing.Point(2, 363);
            this.DashLengthNumUD.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.DashLengthNumUD.Maximum = new decimal(new int[] {
            410065408,
            2,
            0,
            0});
            this.DashLengthNumUD.Name = "DashLengthNumUD";
            this.DashLengthNumUD.Size = new System.Drawing.Size(80, 26);
            this.DashLengthNumUD.TabIndex = 4;
            this.DashLengthNumUD.ValueChanged += new System.EventHandler(this.DashLengthNumUD_ValueChanged);
            // 
            // DashLengthLabel
            // 
            this.DashLengthLabel.AutoSize = true;
            this.DashLengthLabel.Location = new System.Drawing.Point(2, 338);
            this.DashLengthLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.DashLengthLabel.Name = "DashLengthLabel";
            this.DashLengthLabel.Size = new System.Drawing.Size(135, 20);
            this.DashLengthLabel.TabIndex = 5;
            this.DashLengthLabel.Text = "Dash length (mm)";
            // 
            // SpaceLengthLabel
            // 
            this.SpaceLengthLabel.AutoSize = true;
            this.SpaceLengthLabel.Location = new System.Drawing.Point(2, 394);
            this.SpaceLengthLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.SpaceLengthLabel.Name = "SpaceLengthLabel";
            this.SpaceLengthLabel.Size = new System.Drawing.Size(143, 20);
            this.SpaceLengthLabel.TabIndex = 6;
            this.SpaceLengthLabel.Text = "Space length (mm)";
            // 
            // SpaceLengthNumUD
            // 
            this.SpaceLengthNumUD.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SpaceLengthNumUD.Location = new System.Drawing.Point(2, 420);
            this.SpaceLengthNumUD.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SpaceLengthNumUD.Maximum = new decimal(new int[] {
            410065408,
            2,
            0,
            0});
            this.SpaceLengthNumUD.Name = "SpaceLengthNumUD";
            this.SpaceLengthNumUD.Size = new System.Drawing.Size(80, 26);
            this.SpaceLengthNumUD.TabIndex = 7;
            this.SpaceLengthNumUD.ValueChanged += new System.EventHandler(this.SpaceLengthNumUD_ValueChanged);
            // 
            // DistanceLabel
            // 
            this.DistanceLabel.AutoSize = true;
            this.DistanceLabel.Location = new System.Drawing.Point(2, 243);
            this.DistanceLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.DistanceLabel.Name = "DistanceLabel";
            this.DistanceLabel.Size = new System.Drawing.Size(80, 20);
            this.DistanceLabel.TabIndex = 12;
            this.DistanceLabel.Text = "Distance: ";
            // 
            // CenterCheckBox
            // 
            this.CenterCheckBox.AutoSize = true;
            this.CenterCheckBox.Location = new System.Drawing.Point(2, 268);
            this.CenterCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.CenterCheckBox.Name = "CenterCheckBox";
            this.CenterCheckBox.Size = new System.Drawing.Size(101, 24);
            this.CenterCheckBox.TabIndex = 13;
            this.CenterCheckBox.Text = "Centered";
            this.CenterCheckBox.UseVisualStyleBackColor = true;
            // 
            // SpacingCheckBox
            // 
            this.SpacingCheckBox.AutoSize = true;
            this.SpacingCheckBox.Location = new System.Drawing.Point(110, 268);
            this.SpacingCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SpacingCheckBox.Name = "SpacingCheckBox";
            this.SpacingCheckBox.Size = new System.Drawing.Size(131, 24);
            this.SpacingCheckBox.TabIndex = 14;
            this.SpacingCheckBox.Text = "Auto Spacing";
            this.SpacingCheckBox.UseVisualStyleBackColor = true;
            this.SpacingCheckBox.CheckedChanged += new System.EventHandler(this.SpacingCheckBox_CheckedChanged);
            // 
            // NrOfDashesNumUD
            // 
            this.NrOfDashesNumUD.Enabled = false;
            this.NrOfDashesNumUD.Location = new System.Drawing.Point(155, 297);
            this.NrOfDashesNumUD.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.NrOfDashesNumUD.Name = "NrOfDashesNumUD";
            this.NrOfDashesNumUD.Size = new System.Drawing.Size(50, 26);
            this.NrOfDashesNumUD.TabIndex = 16;
            this.NrOfDashesNumUD.ValueChanged += new System.EventHandler(this.NrOfDashesNumUD_ValueChanged);
            // 
            // NrOfDashesLabel
            // 
            this.NrOfDashesLabel.AutoSize = true;
            this.NrOfDashesLabel.Enabled = false;
            this.NrOfDashesLabel.Location = new System.Drawing.Point(2, 297);
            this.NrOfDashesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.NrOfDashesLabel.Name = "NrOfDashesLabel";
            this.NrOfDashesLabel.Size = new System.Drawing.Size(139, 20);
            this.NrOfDashesLabel.TabIndex = 17;
            this.NrOfDashesLabel.Text = "Number of dashes";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Image = global::DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.Resources.DashedLineIcon;
            this.pictureBox1.Location = new System.Drawing.Point(14, 12);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(70, 80);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 18;
            this.pictureBox1.TabStop = false;
            // 
            // ReferenceComboBox
            // 
            this.ReferenceComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ReferenceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ReferenceComboBox.FormattingEnabled = true;
            this.ReferenceComboBox.Location = new System.Drawing.Point(90, 71);
            this.ReferenceComboBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ReferenceComboBox.Name = "ReferenceComboBox";
            this.ReferenceComboBox.Size = new System.Drawing.Size(80, 28);
            this.ReferenceComboBox.TabIndex = 19;
            this.ReferenceComboBox.SelectedIndexChanged += new System.EventHandler(this.ReferenceComboBox_SelectedIndexChanged);
            // 
            // ucDashedLine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.Controls.Add(this.ReferenceComboBox);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.NrOfDashesLabel);
            this.Controls.Add(this.NrOfDashesNumUD);
            this.Controls.Add(this.SpacingCheckBox);
            this.Controls.Add(this.CenterCheckBox);
            this.Controls.Add(this.DistanceLabel);
            this.Controls.Add(this.SpaceLengthNumUD);
            this.Controls.Add(this.SpaceLengthLabel);
            this.Controls.Add(this.DashLengthLabel);
            this.Controls.Add(this.DashLengthNumUD);
            this.Controls.Add(this.ReferenceLabel);
            this.Controls.Add(this.EndPointControl);
            this.Controls.Add(this.StartPointControl);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "ucDashedLine";
            this.Size = new System.Drawing.Size(220, 453);
            ((System.ComponentModel.ISupportInitialize)(this.DashLengthNumUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SpaceLengthNumUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NrOfDashesNumUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Point inputs whose Value reaches StartPoint and EndPoint through the ValueChanged
        /// handlers.
        /// </summary>
        private PositionControl StartPointControl;
        private PositionControl EndPointControl;
        private System.Windows.Forms.Label ReferenceLabel;
        private System.Windows.Forms.NumericUpDown DashLengthNumUD;
        private System.Windows.Forms.Label DashLengthLabel;
        private System.Windows.Forms.Label SpaceLengthLabel;
        private System.Windows.Forms.NumericUpDown SpaceLengthNumUD;
        private System.Windows.Forms.Label DistanceLabel;
        private System.Windows.Forms.CheckBox CenterCheckBox;
        private System.Windows.Forms.CheckBox SpacingCheckBox;
        private System.Windows.Forms.NumericUpDown NrOfDashesNumUD;
        private System.Windows.Forms.Label NrOfDashesLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox ReferenceComboBox;

    }
}
