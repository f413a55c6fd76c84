/*
 * A dialog panel for building a dashed circular arc from three typed points, a dash length and a
 * space length. Each point control's ValueChanged handler copies its value into a field and
 * refreshes the distance label through CalculateDistance. CalculateDistance also leaves radius,
 * CenterPoint and normal in the fields. CreateDashArc runs CalculateDashLine, which splits the arc
 * into three-point dashes in dashesList, and then adds one arc body per dash to a new Part in the
 * active station. Lengths are typed in the units shown on the labels (mm) and stored divided by
 * 1000.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Tools
{
    public class ucDashedArc : UserControl
    {
        /// <summary>
        /// Mirrors of the three position controls, written only by their ValueChanged handlers and
        /// by Clear.
        /// </summary>
        private Vector3 StartPoint;
        private Vector3 MidPoint;
        private Vector3 EndPoint;

        /// <summary>
        /// NrOfDashes is typed by the user in auto-spacing mode; otherwise CalculateDashLine
        /// overwrites it.
        /// </summary>
        private double DashLength;
        private double SpaceLength;
        private int NrOfDashes;

        /// <summary>
        /// Written by CalculateDistance, partly through ThreePointCircle's ref parameters and
        /// partly by its branches, and read by CalculateDashLine. They match the current points
        /// only after CalculateDistance has run on them.
        /// </summary>
        private double radius;
        private Vector3 CenterPoint;
        private Vector3 normal;

        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;
        private Label NrOfDashesLabel;
        private NumericUpDown NrOfDashesNumUD;
        private CheckBox SpacingCheckBox;
        private CheckBox CenterCheckBox;
        private Label DistanceLabel;
        private NumericUpDown SpaceLengthNumUD;
        private Label SpaceLengthLabel;
        private Label DashLengthLabel;
        private NumericUpDown DashLengthNumUD;
        private Label ReferenceLabel;
        private PositionControl EndPointControl;
        private PositionControl StartPointControl;
        private PositionControl MidPointControl;
        private ComboBox ReferenceComboBox;

        /// <summary>
        /// Each entry holds three points of one dash: its start at [0], its end at [1] and its
        /// midpoint at [2].
        /// </summary>
        private List<Vector3[]> dashesList = new List<Vector3[]>();

        public ucDashedArc()
        {
            InitializeComponent();

            // The handler is attached in InitializeComponent, so selecting "World" here already
            // raises SelectedIndexChanged. Project.ActiveProject must therefore be a Station when
            // the control is built.
            ReferenceComboBox.Items.Add("World");
            ReferenceComboBox.Items.Add("UCS");
            ReferenceComboBox.SelectedItem = "World";
        }

        public void AdjustFormHeight()
        {
            // Fits the control to the bottom of the lowest input box plus a 20-pixel margin.
            this.Height = this.SpaceLengthNumUD.Top + this.SpaceLengthNumUD.Height + 20;
        }

        #region EventHandlers

        private void ReferenceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every point control gets the same reference matrix, so all three points are read in
            // one frame.
            Station station = Project.ActiveProject as Station;
            if (this.ReferenceComboBox.SelectedItem.ToString() == "World")
            {
                this.StartPointControl.ReferenceMatrix = station.Transform.GlobalMatrix;
                this.MidPointControl.ReferenceMatrix = station.Transform.GlobalMatrix;
                this.EndPointControl.ReferenceMatrix = station.Transform.GlobalMatrix;
            }
            if (this.ReferenceComboBox.SelectedItem.ToString() == "UCS")
            {
                this.StartPointControl.ReferenceMatrix = station.UCS.GlobalMatrix;
                this.MidPointControl.ReferenceMatrix = station.UCS.GlobalMatrix;
                this.EndPointControl.ReferenceMatrix = station.UCS.GlobalMatrix;
            }
        }

        private void StartPointControl_ValueChanged(object sender, EventArgs e)
        {
            // Each edit recomputes the arc, so the distance label follows every point change.
            this.StartPoint = this.StartPointControl.Value;
            this.UpdateDistanceText();
        }

        private void MidPointControl_ValueChanged(object sender, EventArgs e)
        {
            this.MidPoint = this.MidPointControl.Value;
            this.UpdateDistanceText();
        }

        private void EndPointControl_ValueChanged(object sender, EventArgs e)
        {
            this.EndPoint = this.EndPointControl.Value;
            this.UpdateDistanceText();
        }

        private void DashLengthNumUD_ValueChanged(object sender, EventArgs e)
        {
            // Converts the millimetre entry to the stored unit; for example, 5 becomes 0.005.
            this.DashLength = (double)this.DashLengthNumUD.Value / 1000.0;
        }

        private void SpaceLengthNumUD_ValueChanged(object sender, EventArgs e)
        {
            this.SpaceLength = (double)this.SpaceLengthNumUD.Value / 1000.0;
        }

        private void SpacingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // With auto spacing, the user fixes the dash count and the gap is derived, so
            // centering is forced on and the space box is zeroed and locked.
            if (this.SpacingCheckBox.Checked)
            {
                this.CenterCheckBox.Checked = true;
                this.CenterCheckBox.Enabled = false;
                // Assigning the value raises SpaceLengthNumUD_ValueChanged when it changes, which
                // sets SpaceLength to 0.
                this.SpaceLengthNumUD.Value = 0;
                this.SpaceLengthNumUD.Enabled = false;
                this.NrOfDashesLabel.Enabled = true;
                this.NrOfDashesNumUD.Enabled = true;
                this.NrOfDashesNumUD.Value = 0;

                this.NrOfDashes = 0;

            }
            else
            {
                // NrOfDashes is left as it is here, because CalculateDashLine recomputes it
                // whenever auto spacing is off.
                this.CenterCheckBox.Enabled = true;
                this.SpaceLengthNumUD.Enabled = true;
                this.NrOfDashesLabel.Enabled = false;
                this.NrOfDashesNumUD.Value = 0;
                this.NrOfDashesNumUD.Enabled = false;
            }
        }

        private void NrOfDashesNumUD_ValueChanged(object sender, EventArgs e)
        {
            // When rounding changes the value, this assignment raises the event once more. The
            // second pass finds an integer and does not change it again.
            this.NrOfDashesNumUD.Value = System.Math.Round(this.NrOfDashesNumUD.Value, 0);
            this.NrOfDashes = (int)this.NrOfDashesNumUD.Value;

        }

        #endregion

        #region Private Methods

        private double CalculateDistance()
        {
            // If no circle fits the points, the method falls through and returns 0.
            if (MathFunctions.ThreePointCircle(this.StartPoint, this.MidPoint, this.EndPoint, ref radius, ref CenterPoint, ref normal))
            {
                // Each cross product of two radius vectors gives the turning side between two
                // points. A pair that is parallel or opposite normalizes to a NaN length, which
                // the checks below treat as degenerate.
                Vector3 forward = this.StartPoint - CenterPoint;
                forward = forward.Cross(MidPoint - CenterPoint);
                Vector3 startMidNormal = forward.Normalized();
                forward = MidPoint - CenterPoint;
                forward = forward.Cross(EndPoint - CenterPoint);
                Vector3 midEndNormal = forward.Normalized();
                forward = this.StartPoint - CenterPoint;
                forward = forward.Cross(this.EndPoint - CenterPoint);
                Vector3 startEndNormal = forward.Normalized();

                // Start and mid lie on one diameter. The normal is taken from end to start, and
                // the long way round is used.
                if (double.IsNaN(startMidNormal.Length()))
                {
                    forward = this.EndPoint - CenterPoint;
                    forward = forward.Cross(StartPoint - CenterPoint);
                    this.normal = forward.Normalized();
                    forward = this.StartPoint - CenterPoint;
                    return (2 * System.Math.PI - forward.Angle(EndPoint - CenterPoint)) * radius;
                }
                else if (double.IsNaN(midEndNormal.Length()))
                {
                    forward = this.StartPoint - CenterPoint;
                    forward = forward.Cross(MidPoint - CenterPoint);
                    this.normal = forward.Normalized();
                    forward = this.StartPoint - CenterPoint;
                    return (2 * System.Math.PI - forward.Angle(EndPoint - CenterPoint)) * radius;
                }
                else
                {
                    // Start and end lie on one diameter, so either way round is a half circle of
                    // length π·r.
                    if (double.IsNaN(startEndNormal.Length()))
                    {
                        forward = this.StartPoint - CenterPoint;
                        forward = forward.Cross(MidPoint - CenterPoint);
                        this.normal = forward.Normalized();
                        return System.Math.PI * radius;
                    }
                    else
                    {
                        // midSide compares the turn from start to mid with the turn from mid to
                        // end, and endSide compares it with the turn from start to end. For
                        // example, with r = 1 and points at 0°, 200° and 90°, the normals are −z,
                        // −z and +z, giving midSide 1 and endSide −1.
                        int midSide = System.Math.Sign(startMidNormal.Dot(midEndNormal));
                        int endSide = System.Math.Sign(startMidNormal.Dot(startEndNormal));
                        if (midSide == -1 && endSide == 1)
                        {
                            forward = MidPoint - CenterPoint;
                            forward = forward.Cross(StartPoint - CenterPoint);
                            this.normal = forward.Normalized();
                        }
                        else
                        {
                            forward = this.StartPoint - CenterPoint;
                            forward = forward.Cross(MidPoint - CenterPoint);
                            this.normal = forward.Normalized();
                        }
                        // Only when both signs are positive does the short arc from start to end
                        // pass through mid. In the 0°, 200°, 90° example, the else branch gives
                        // (2π − π/2)·1 ≈ 4.712.
                        if (midSide == 1 && endSide == 1)
                        {
                            forward = this.StartPoint - CenterPoint;
                            return forward.Angle(EndPoint - CenterPoint) * radius;
                        }
                        else
                        {
                            forward = this.StartPoint - CenterPoint;
                            return (2 * System.Math.PI - forward.Angle(EndPoint - CenterPoint)) * radius;
                        }
                    }
                }
            }
            // A failed circle fit gives length 0, which then yields 0 dashes in CalculateDashLine.
            return 0.0;
        }

        private void UpdateDistanceText()
        {
            // Scales back to the typed units and shows 2 decimals, so 0.0015708 becomes "Distance:
            // 1.57".
            this.DistanceLabel.Text = "Distance: " + System.Math.Round(this.CalculateDistance() * 1000.0, 2).ToString();
        }

        private Vector3 getNextPoint(Vector3 start, Vector3 center, Vector3 normal, double distance)
        {
            // Turns an arc length into an angle, using the radius measured from start. For
            // example, a distance of 0.01 on a radius of 0.1 gives 0.1 rad about normal.
            double rotationAngle = distance / (start - center).Length();
            return center + (start - center).Rotate(normal, rotationAngle);
        }

        private void CalculateDashLine()
        {
            // CalculateDistance runs next and refreshes CenterPoint, normal and radius before any
            // dash is placed.
            this.dashesList.Clear();

            double Length = this.CalculateDistance();
            if (!this.SpacingCheckBox.Checked)
            {
                // Fits dashes plus one fewer gaps into the length. For example, L = 0.1, D = 0.01
                // and S = 0.005 give 0.105/0.015 = 7 dashes. Rounding to 4 places keeps a value
                // like 6.99999 from truncating to 6.
                this.NrOfDashes = (int)System.Math.Round((Length + this.SpaceLength) / (this.DashLength + this.SpaceLength), 4);
            }
            double spacing = this.SpaceLength;
            if (this.SpacingCheckBox.Checked)
            {
                // Spreads the leftover length over N−1 gaps. For example, L = 0.1, N = 5 and D =
                // 0.01 give (0.1 − 0.05)/4 = 0.0125.
                spacing = (Length - this.NrOfDashes * this.DashLength) / (this.NrOfDashes - 1);
            }

            Vector3 start = this.StartPoint;
            for (int i = 0; i < this.NrOfDashes; i++)
            {
                Vector3 t0 = start;
                Vector3 t1 = getNextPoint(t0, CenterPoint, normal, this.DashLength / 2);
                Vector3 t2 = getNextPoint(t1, CenterPoint, normal, this.DashLength / 2);
                // Each dash is built in two half steps so its midpoint is kept for the three-point
                // arc.
                dashesList.Add(new Vector3[] { t0, t2, t1 });

                // The next dash starts one gap past the end of this one.
                start = getNextPoint(t2, CenterPoint, normal, spacing);

            }
            if (this.CenterCheckBox.Checked)
            {
                if (dashesList.Count != 0)
                {
                    // Half of the arc left after the last dash is added to every dash, so the
                    // leftover is split between both ends. A leftover of 0.004 moves each dash by
                    // 0.002.
                    Vector3 lastDashRadius = dashesList.Last()[1] - CenterPoint;
                    double correction = lastDashRadius.Angle(EndPoint - CenterPoint) * this.radius;
                    correction /= 2;

                    foreach (Vector3[] dash in dashesList)
                    {
                        dash[0] = getNextPoint(dash[0], CenterPoint, normal, correction);
                        dash[1] = getNextPoint(dash[1], CenterPoint, normal, correction);
                        dash[2] = getNextPoint(dash[2], CenterPoint, normal, correction);
                    }
                }
                else
                {
                    // When no dash fits, a single arc from start to end is added. Its third point
                    // is rotated from start by the chord length.
                    Vector3 t0 = StartPoint;
                    Vector3 t1 = EndPoint;
                    Vector3 t2 = getNextPoint(t0, CenterPoint, normal, (StartPoint - EndPoint).Length());
                    this.dashesList.Add(new Vector3[] { t0, t1, t2 });
                    return; 
                }
            }
            else
            {
                if (dashesList.Count != 0)
                {
                    // A last, shorter dash is added only if the remaining arc is longer than one
                    // gap. It begins one gap past the last dash and ends at EndPoint.
                    double connectingArc = (dashesList.Last()[1] - CenterPoint).Angle((EndPoint - CenterPoint)) * this.radius;

                    if (connectingArc > spacing)
                    {
                        Vector3 t0 = getNextPoint(dashesList.Last()[1], CenterPoint, normal, spacing);
                        Vector3 t1 = EndPoint;
                        Vector3 t2 = getNextPoint(t0, CenterPoint, normal, (t0 - EndPoint).Length());
                        this.dashesList.Add(new Vector3[] { t0, t1, t2 });
                    }

                }
                else
                {
                    Vector3 t0 = StartPoint;
                    Vector3 t1 = EndPoint;
                    Vector3 t2 = getNextPoint(t0, CenterPoint, normal, (StartPoint - EndPoint).Length());
                    this.dashesList.Add(new Vector3[] { t0, t1, t2 });
                }
            }
        }

        #endregion

        #region Public Methods

        public void Clear()
        {
            // Resets the fields and then the controls. Setting control values raises their
            // handlers again, which also refreshes the distance label. The checkboxes and the dash
            // count are left unchanged.
            this.StartPoint = new Vector3(0, 0, 0);
            this.MidPoint = new Vector3(0, 0, 0);
            this.EndPoint = new Vector3(0, 0, 0);

            this.DashLength = 0.0;
            this.SpaceLength = 0.0;

            // Assigning a control's value raises its ValueChanged handler.
            this.StartPointControl.Value = new Vector3(0, 0, 0);
            this.MidPointControl.Value = new Vector3(0, 0, 0);
            this.EndPointControl.Value = new Vector3(0, 0, 0);

            this.DashLengthNumUD.Value = 0;
            this.SpaceLengthNumUD.Value = 0;
        }

        public void SetDefaultFocus()
        {
            this.StartPointControl.SetFocus();
        }

        public bool IsGraphicPointsEntered()
        {
            Vector3 defVector = new Vector3(0, 0, 0);
            // A point lying exactly at the origin counts as not entered.
            if (this.StartPointControl.Value != defVector &&
                this.MidPointControl.Value != defVector &&
                this.EndPointControl.Value != defVector)
            {
                return true;
            }
            return false;
        }

        public Part CreateDashArc(string name)
        {
            Part part = new Part();

            // An empty or null name returns a bare Part that is never added to the station.
            if(!string.IsNullOrEmpty(name))
            {
                // Every change below is grouped into one undo step.
                Project.UndoContext.BeginUndoStep("Create Dashed arc");
                try
                {
                    // Dashes are computed before the part is added, so the bodies come from the
                    // points current at this moment.
                    this.CalculateDashLine();
                    Station station = Project.ActiveProject as Station;

                    part.Name = name;
                    station.GraphicComponents.Add(part);

                    foreach(Vector3[] arcPoints in this.dashesList)
                    {
                        Body body = Body.CreateArc(arcPoints[0], arcPoints[1], arcPoints[2]);
                        body.Name = "Body";
                        part.Bodies.Add(body);
                    }
                    // The part's transform is set to the station UCS after all bodies are
                    // attached.
                    part.Transform.GlobalMatrix = station.UCS.GlobalMatrix;

                    Logger.AddMessage("Curve created (Dashed arc)");

                }
                catch (Exception)
                {

                }
                finally
                {
                    // The step is closed whether the body ran or an exception was caught, so Begin
                    // and End stay paired.
                    Project.UndoContext.EndUndoStep();
                }

            }

            return part;
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer container only on an explicit dispose and then lets the base
            // class release the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new PictureBox();
            this.NrOfDashesLabel = new Label();
            this.NrOfDashesNumUD = new NumericUpDown();
            this.SpacingCheckBox = new CheckBox();
            this.CenterCheckBox = new CheckBox();
            this.DistanceLabel = new Label();
            this.SpaceLengthNumUD = new NumericUpDown();
            this.SpaceLengthLabel = new Label();
            this.DashLengthLabel = new Label();
            this.DashLengthNumUD = new NumericUpDown();
            this.ReferenceLabel = new Label();
            this.EndPointControl = new PositionControl();
            this.StartPointControl = new PositionControl();
            this.MidPointControl = new PositionControl();
            this.ReferenceComboBox = new ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NrOfDashesNumUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SpaceLengthNumUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DashLengthNumUD)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = BorderStyle.Fixed3D;
            this.pictureBox1.Image = UI.Properties.Resources.DashedArcIcon;
            this.pictureBox1.Location = new Point(10, 22);
            this.pictureBox1.Margin = new Padding(4, 5, 4, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(70, 80);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 35;
            this.pictureBox1.TabStop = false;
            // 
            // NrOfDashesLabel
            // 
            this.NrOfDashesLabel.AutoSize = true;
            this.NrOfDashesLabel.Enabled = false;
            this.NrOfDashesLabel.Location = new Point(0, 358);
            this.NrOfDashesLabel.Margin = new Padding(4, 0, 4, 0);
            this.NrOfDashesLabel.Name = "NrOfDashesLabel";
            this.NrOfDashesLabel.Size = new Size(139, 20);
            this.NrOfDashesLabel.TabIndex = 34;
            this.NrOfDashesLabel.Text = "Number of dashes";
            // 
            // NrOfDashesNumUD
            // 
            this.NrOfDashesNumUD.Enabled = false;
            this.NrOfDashesNumUD.Location = new Point(150, 356);
            this.NrOfDashesNumUD.Margin = new Padding(4, 5, 4, 5);
            this.NrOfDashesNumUD.Name = "NrOfDashesNumUD";
            this.NrOfDashesNumUD.Size = new Size(51, 26);
            this.NrOfDashesNumUD.TabIndex = 33;
            this.NrOfDashesNumUD.ValueChanged += new EventHandler(NrOfDashesNumUD_ValueChanged);
            // 
            // SpacingCheckBox
            // 
            this.SpacingCheckBox.AutoSize = true;
            this.SpacingCheckBox.Location = new Point(105, 329);
            this.SpacingCheckBox.Margin = new Padding(4, 5, 4, 5);
            this.SpacingCheckBox.Name = "SpacingCheckBox";
            this.SpacingCheckBox.Size = new Size(131, 24);
            this.SpacingCheckBox.TabIndex = 32;
            this.SpacingCheckBox.Text = "Auto Spacing";
            this.SpacingCheckBox.UseVisualStyleBackColor = true;
            this.SpacingCheckBox.CheckedChanged += new EventHandler(this.SpacingCheckBox_CheckedChanged);
            // 
            // CenterCheckBox
            // 
            this.CenterCheckBox.AutoSize = true;
            this.CenterCheckBox.Location = new Point(2, 329);
            this.CenterCheckBox.Margin = new Padding(4, 5, 4, 5);
            this.CenterCheckBox.Name = "CenterCheckBox";
            this.CenterCheckBox.Size = new Size(101, 24);
            this.CenterCheckBox.TabIndex = 31;
            this.CenterCheckBox.Text = "Centered";
            this.CenterCheckBox.UseVisualStyleBackColor = true;
            // 
            // DistanceLabel
            // 
            this.DistanceLabel.AutoSize = true;
            this.DistanceLabel.Location = new Point(2, 304);
            this.DistanceLabel.Margin = new Padding(4, 0, 4, 0);
            this.DistanceLabel.Name = "DistanceLabel";
            this.DistanceLabel.Size = new Size(80, 20);
            this.DistanceLabel.TabIndex = 30;
            this.DistanceLabel.Text = "Distance: ";
            // 
            // SpaceLengthNumUD
            // 
            this.SpaceLengthNumUD.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.SpaceLengthNumUD.Location = new Point(2, 473);
            this.SpaceLengthNumUD.Margin = new Padding(4, 5, 4, 5);
            this.SpaceLengthNumUD.Maximum = new decimal(new int[] {
            410065408,
            2,
            0,
            0});
            this.SpaceLengthNumUD.Name = "SpaceLengthNumUD";
            this.SpaceLengthNumUD.Size = new Size(80, 26);
            this.SpaceLengthNumUD.TabIndex = 25;
            this.SpaceLengthNumUD.ValueChanged += new EventHandler(this.SpaceLengthNumUD_ValueChanged);
            // 
            // SpaceLengthLabel
            // 
            this.SpaceLengthLabel.AutoSize = true;
            this.SpaceLengthLabel.Location = new Point(2, 447);
            this.SpaceLengthLabel.Margin = new Padding(4, 0, 4, 0);
            this.SpaceLengthLabel.Name = "SpaceLengthLabel";
            this.SpaceLengthLabel.Size = new Size(143, 20);
            this.SpaceLengthLabel.TabIndex = 24;
            this.SpaceLengthLabel.Text = "Space length (mm)";
            // 
            // DashLengthLabel
            // 
            this.DashLengthLabel.AutoSize = true;
            this.DashLengthLabel.Location = new Point(2, 390);
            this.DashLengthLabel.Margin = new Padding(4, 0, 4, 0);
            this.DashLengthLabel.Name = "DashLengthLabel";
            this.DashLengthLabel.Size = new Size(135, 20);
            this.DashLengthLabel.TabIndex = 23;
            this.DashLengthLabel.Text = "Dash length (mm)";
            // 
            // DashLengthNumUD
            // 
            this.DashLengthNumUD.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.DashLengthNumUD.Location = new Point(2, 415);
            this.DashLengthNumUD.Margin = new Padding(4, 5, 4, 5);
            this.DashLengthNumUD.Maximum = new decimal(new int[] {
            410065408,
            2,
            0,
            0});
            this.DashLengthNumUD.Name = "DashLengthNumUD";
            this.DashLengthNumUD.Size = new Size(80, 26);
            this.DashLengthNumUD.TabIndex = 22;
            this.DashLengthNumUD.ValueChanged += new EventHandler(this.DashLengthNumUD_ValueChanged);
            // 
            // ReferenceLabel
            // 
            this.ReferenceLabel.AutoSize = true;
            this.ReferenceLabel.Location = new Point(90, 49);
            this.ReferenceLabel.Margin = new Padding(4, 0, 4, 0);
            this.ReferenceLabel.Name = "ReferenceLabel";
            this.ReferenceLabel.Size = new Size(84, 20);
            this.ReferenceLabel.TabIndex = 2;
            this.ReferenceLabel.Text = "Reference";
            // 
            // EndPointControl
            // 
            this.EndPointControl.AccessibleName = "End Point";
            this.EndPointControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.EndPointControl.ErrorProviderControl = null;
            this.EndPointControl.ExpressionErrorString = "Bad Expression";
            this.EndPointControl.LabelQuantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Pos;
            this.EndPointControl.LabelText = "End Point";
            this.EndPointControl.Location = new Point(2, 239);
            this.EndPointControl.Margin = new Padding(4, 5, 4, 5);
            this.EndPointControl.MaxValueErrorString = "Value exceeds maximum";
            this.EndPointControl.MinValueErrorString = "Value is below minimum";
            this.EndPointControl.Name = "EndPointControl";
            this.EndPointControl.NumTextBoxes = 3;
            this.EndPointControl.ReadOnly = false;
            this.EndPointControl.RefCoordSys = null;
            this.EndPointControl.ShowLabel = true;
            this.EndPointControl.Size = new Size(200, 47);
            this.EndPointControl.TabIndex = 21;
            this.EndPointControl.Text = "positionControl1";
            this.EndPointControl.VerticalLayout = false;
            this.EndPointControl.ValueChanged += new EventHandler(this.EndPointControl_ValueChanged);
            // 
            // StartPointControl
            // 
            this.StartPointControl.AccessibleName = "Start Point";
            this.StartPointControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.StartPointControl.ErrorProviderControl = null;
            this.StartPointControl.ExpressionErrorString = "Bad Expression";
            this.StartPointControl.LabelQuantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Pos;
            this.StartPointControl.LabelText = "Start Point";
            this.StartPointControl.Location = new Point(2, 125);
            this.StartPointControl.Margin = new Padding(4, 5, 4, 5);
            this.StartPointControl.MaxValueErrorString = "Value exceeds maximum";
            this.StartPointControl.MinValueErrorString = "Value is below minimum";
            this.StartPointControl.Name = "StartPointControl";
            this.StartPointControl.NumTextBoxes = 3;
            this.StartPointControl.ReadOnly = false;
            this.StartPointControl.RefCoordSys = null;
            this.StartPointControl.ShowLabel = true;
            this.StartPointControl.Size = new Size(200, 47);
            this.StartPointControl.TabIndex = 19;
            this.StartPointControl.Text = "positionControl1";
            this.StartPointControl.VerticalLayout = false;
            this.StartPointControl.ValueChanged += new EventHandler(this.StartPointControl_ValueChanged);
            // 
            // MidPointControl
            // 
            this.MidPointControl.AccessibleName = "Mid Point";
            this.MidPointControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.MidPointControl.ErrorProviderControl = null;
            this.MidPointControl.ExpressionErrorString = "Bad Expression";
            this.MidPointControl.LabelQuantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Pos;
            this.MidPointControl.LabelText = "Mid Point";
            this.MidPointControl.Location = new Point(2, 182);
            this.MidPointControl.Margin = new Padding(4, 5, 4, 5);
            this.MidPointControl.MaxValueErrorString = "Value exceeds maximum";
            this.MidPointControl.MinValueErrorString = "Value is below minimum";
            this.MidPointControl.Name = "MidPointControl";
            this.MidPointControl.NumTextBoxes = 3;
            this.MidPointControl.ReadOnly = false;
            this.MidPointControl.RefCoordSys = null;
            this.MidPointControl.ShowLabel = true;
            this.MidPointControl.Size = new Size(200, 47);
            this.MidPointControl.TabIndex = 20;
            this.MidPointControl.Text = "Mid Point";
            this.MidPointControl.VerticalLayout = false;
            this.MidPointControl.ValueChanged += new EventHandler(this.MidPointControl_ValueChanged);
            // 
            // ReferenceComboBox
            // 
            this.ReferenceComboBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.ReferenceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ReferenceComboBox.FormattingEnabled = true;
            this.ReferenceComboBox.Location = new Point(90, 82);
            this.ReferenceComboBox.Margin = new Padding(4, 5, 4, 5);
            this.ReferenceComboBox.Name = "ReferenceComboBox";
            this.ReferenceComboBox.Size = new Size(80, 28);
            this.ReferenceComboBox.TabIndex = 3;
            this.ReferenceComboBox.SelectedIndexChanged += new EventHandler(this.ReferenceComboBox_SelectedIndexChanged);
            // 
            // ucDashedArc
            // 
            this.AutoScaleDimensions = new SizeF(144F, 144F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.ReferenceComboBox);
            this.Controls.Add(this.MidPointControl);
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
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "ucDashedArc";
            this.Size = new Size(240, 505);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NrOfDashesNumUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SpaceLengthNumUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DashLengthNumUD)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
