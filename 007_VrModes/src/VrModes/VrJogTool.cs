/*
 * Builds and hit-tests VR jog handles: translucent bars and discs placed just ahead of a hand
 * controller, each backed by a VrJogToolFrame that records its pose, hit volume and, for joint
 * sliders, the joint range. Callers add handles, either the Cartesian set or one slider per joint,
 * and then pass each pointer position to GetActiveJogToolFrameIndex to find the touched handle.
 * SetActivateToolFrame then copies that handle into ActiveJogToolFrame, and the copy turns later
 * pointer positions into linear offsets, rotation angles or joint values. In joint mode,
 * SetAxesValues keeps a yellow marker on each slider at the mechanism's current joint fraction.
 * ClearAll deletes every drawn graphic and empties the handle list.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Drawing;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    public class VrJogTool
    {
        /// <summary>
        /// Bars and discs drawn by the Add*Jog methods, one per handle; only ClearAll deletes them.
        /// </summary>
        private List<TemporaryGraphic> _temporaryGraphics = new List<TemporaryGraphic>();
        /// <summary>
        /// Handles in the order they were added. A handle's list position is what
        /// GetActiveJogToolFrameIndex returns and what GetToolFrame and SetActivateToolFrame take;
        /// it is not the frame's own Index, which the Cartesian set repeats as 0 to 2.
        /// </summary>
        private List<VrJogToolFrame> _JogToolFrameList = new List<VrJogToolFrame>();

        private List<TemporaryGraphic> _TempGraphicsAxesValue = new List<TemporaryGraphic>();
        /// <summary>
        /// Holds at most one text graphic, which AddTextBox reuses.
        /// </summary>
        private List<TemporaryGraphic> _TempGraphicsTextBox = new List<TemporaryGraphic>();

        /// <summary>
        /// A copy of the selected handle, not the listed instance. The parameterless default has
        /// Active false, which is how InMechanismMoveMode reports that no handle is held.
        /// </summary>
        public VrJogToolFrame ActiveJogToolFrame = new VrJogToolFrame();
        public double TranslateRadius { get; set; } = 0.010; // Jog tool radius
        public double TranslateLength { get; set; } = 0.5;   // Jog tool lenght in X dir and jog position range for joint motion
        public double ReorientRadius { get; set; } = 0.150;    // Jog tool axis radius
        public double AxisPoisitionIndicatorLength { get; set; } = 0.010; // Axis indicator lenght
        public double ReorientLength { get; set; } = 0.020;    // Jog tool axis lengt

        public VrJogTool()
        {
        }

        /// <summary>
        /// True once any handle has been added, until ClearAll runs.
        /// </summary>
        public bool Initialized
        {
            get
            {
               return _JogToolFrameList.Count > 0;
            }
        }

        public bool InMechanismMoveMode
        {
            get
            {
                return ActiveJogToolFrame.Active;
            }
        }

        /// <summary>
        /// Takes a list position as returned by GetActiveJogToolFrameIndex; a position outside the
        /// list throws from the list indexer.
        /// </summary>
        public VrJogToolFrame GetToolFrame(int Index)
        {
            return _JogToolFrameList[Index];
        }

        public void AddTextBox(Vector3 Location, string Text)
        {
            // A second call moves and retitles the existing label instead of drawing another.
            if (_TempGraphicsTextBox.Count > 0)
            {
                _TempGraphicsTextBox[0].Text = Text;
                _TempGraphicsTextBox[0].Matrix = new Matrix4(Location);

            }
            else
            {
                var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
                _TempGraphicsTextBox.Add(T1.DrawText(Location, Text));
            }
        }

        public void RemoveTextBox()
        {
            foreach (TemporaryGraphic G1 in _TempGraphicsTextBox)
            {
                G1.Delete();
            }
            _TempGraphicsTextBox.Clear();
        }

        public void ClearAll()
        {
            foreach (TemporaryGraphic G1 in _temporaryGraphics)
            {
                G1.Delete();
            }
            _temporaryGraphics.Clear();
            foreach (TemporaryGraphic G1 in _TempGraphicsAxesValue)
            {
                G1.Delete();
            }
            _TempGraphicsAxesValue.Clear();


            RemoveTextBox();
            // After this, Initialized and InMechanismMoveMode are both false, and the sizes below
            // are restored so handles added later use the initial sizes.
            _JogToolFrameList.Clear();
            ActiveJogToolFrame = new VrJogToolFrame();
            TranslateRadius = 0.010;
            TranslateLength = 0.5;
            ReorientRadius = 0.150;
            ReorientLength = 0.020;
        }

        /// <summary>
        /// Places a UI pane beside the most recently added handle, and returns identity when there
        /// is none.
        /// </summary>
        public Matrix4 PaneLocation(double PaneWidth, double PaneHeight)
        {
            Matrix4 Out = Matrix4.Identity;
            if (_JogToolFrameList.Count == 0)
            {
                return Out;
            }


            // Uses the last handle in the list, shifted half of TranslateLength along its z axis;
            // for a bar or slider, which starts half a length behind the controller point, that is
            // the middle of the bar.
            Matrix4 ToolFrame = _JogToolFrameList[_JogToolFrameList.Count - 1].ReferenceFrame;
            ToolFrame.TranslateLocal(0, 0, TranslateLength / 2);
            // Builds a frame at that point with x along the handle's axis and with world up lying
            // in its xz plane.
            Out = Matrix4.FromTwoPointXZ(ToolFrame.Translation, ToolFrame.Translation.Add(new Vector3(ToolFrame.z)), ToolFrame.Translation.Add(Vector3.ZVector));

            // Tilts the frame about its new x axis by about -135 degrees.
            Out.Rotate(Out.Translation, new Vector3(Out.x), -2.356194490192345);

            // Moves the origin back half a pane width along x and up half a pane height along y,
            // so the pivot point lies that far from the returned origin.
            Out.TranslateLocal(-PaneWidth / 2, 0, 0);
            Out.TranslateLocal(0, PaneHeight / 2, 0);

            return Out;

        }



        /// <summary>
        /// Finds the first handle in list order that contains CheckPoint and returns its list
        /// position. With no hit it returns -1, GlobalPoint stays the zero vector and
        /// FoundAxisPositionIndicator stays false.
        /// </summary>
        public int GetActiveJogToolFrameIndex(Vector3 CheckPoint, out Vector3 GlobalPoint, bool JointJogMode, out bool FoundAxisPositionIndicator)
        {
            GlobalPoint = new Vector3();
            int Out = -1;
            FoundAxisPositionIndicator = false;
            for(int I = 0; I < _JogToolFrameList.Count; I++)
            {
                Vector3 GlobalPoint1 = new Vector3();
                // In joint jog mode, a frame's marker is tested before that same frame's bar, so a
                // point inside both selects the marker and sets the flag; an earlier frame's bar
                // still wins over a later frame's marker.
                if(JointJogMode && _JogToolFrameList[I].IsInsideAxisPositionIndicator(CheckPoint, out GlobalPoint1))
                {
                    GlobalPoint = GlobalPoint1;
                    Out = I;
                    FoundAxisPositionIndicator = true;
                    break;
                }
                else if (_JogToolFrameList[I].IsInsideCylinder(CheckPoint, out GlobalPoint1))
                {
                    GlobalPoint = GlobalPoint1;
                    Out = I;
                    break;
                }

            }



            return Out;
        }

        /// <summary>
        /// Works on a copy with Active true, so the drag baseline and the re-aligned rotation frame
        /// live on ActiveJogToolFrame while the listed handle keeps the pose it was drawn with.
        /// </summary>
        public void SetActivateToolFrame(int JogToolFrameIndex, Vector3 CheckPoint)
        {
            ActiveJogToolFrame = _JogToolFrameList[JogToolFrameIndex].Copy();
            // Joint sliders always take a linear baseline, even for revolute joints, because the
            // slider maps its length onto the joint range.
            if (ActiveJogToolFrame.JointJog)
            {
                ActiveJogToolFrame.InitPrismaticControl(CheckPoint);
            }
            else if (ActiveJogToolFrame.IsRobot)
            {
                // The robot and non-robot branches are identical: prismatic handles record a
                // linear baseline and all others a rotational one.
                if (ActiveJogToolFrame.JointType == JointType.Prismatic)
                {
                    ActiveJogToolFrame.InitPrismaticControl(CheckPoint);
                }
                else
                {
                    ActiveJogToolFrame.InitRotationalControl(CheckPoint);
                }
            }
            else
            {
                if (ActiveJogToolFrame.JointType == JointType.Prismatic)
                {
                    ActiveJogToolFrame.InitPrismaticControl(CheckPoint);
                }
                else
                {
                    ActiveJogToolFrame.InitRotationalControl(CheckPoint);
                }
            }
        }

        /// <summary>
        /// Reads the current joint values and limits, then moves each slider's marker to that
        /// joint's fraction of its range.
        /// </summary>
        public void SetAxesValues(Mechanism Mech)
        {
            double[] JointValues = Mech.GetJointValues();
            double[] JointInferiorLimits;
            double[] JointSuperiorLimits;
            Mech.GetJointLimits(JointValues, out JointInferiorLimits, out JointSuperiorLimits);
            double[] JointPosition = new double[JointValues.Length];
            for (int I = 0; I < JointValues.Length; I++)
            {
                // Fraction of the range: value 0.5 with limits -1 and 2 gives (0.5 + 1) / 3 = 0.5.
                // Values outside the limits give fractions below 0 or above 1.
                JointPosition[I] = (JointValues[I] - JointInferiorLimits[I]) / (JointSuperiorLimits[I] - JointInferiorLimits[I]);
            }

            // Markers are drawn on the first call and only moved on later calls, matched to frames
            // by list position, so a frame added after the first call has no marker at its
            // position.
            bool UpdateTempGraphics = _TempGraphicsAxesValue.Count > 0;
           
            for (int I = 0; I < _JogToolFrameList.Count; I++)
            {
                Matrix4 NewAxisValuePosition = _JogToolFrameList[I].ReferenceFrame;
                // The marker sits TranslateLength times the fraction along the frame's z axis from
                // its origin, which is the start of the bar; with length 0.5 and fraction 0.5 it
                // sits 0.25 along, at the middle.
                NewAxisValuePosition.TranslateLocal(0, 0, TranslateLength * JointPosition[_JogToolFrameList[I].Index]);
                _JogToolFrameList[I].JointValue = JointValues[I];
                _JogToolFrameList[I].AxisPosition = NewAxisValuePosition;

                if (UpdateTempGraphics)
                {
                    _TempGraphicsAxesValue[I].Matrix = _JogToolFrameList[I].AxisPosition;
                }
                else
                {
                    var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
                    // The marker radius is twice the bar's, matching the radius that
                    // IsInsideAxisPositionIndicator tests.
                    _TempGraphicsAxesValue.Add(T1.DrawCylinder(_JogToolFrameList[I].AxisPosition, TranslateRadius * 2, AxisPoisitionIndicatorLength, Color.Yellow));
                }
            }
        }


        /// <summary>
        /// Ends the drag; InMechanismMoveMode becomes false.
        /// </summary>
        public void ResetActivateToolFrame()
        {
            ActiveJogToolFrame = new VrJogToolFrame();
        }

        /// <summary>
        /// Adds a disc handle for rotation about ControlAxis, coloured by the world axis its own
        /// axis lies along.
        /// </summary>
        public void AddRotationalAxisJog(Matrix4 ViveControllerPosition, Vector3 ControlAxis, int Index, bool IsRobot, double ZAxisOffset, string Description)
        {
            Matrix4 NewControlFrame = new Matrix4();
            // Handles start 0.05 ahead of the controller along the controller's z axis.
            Vector3 Seperation = ViveControllerPosition.Translation.Add(new Vector3(ViveControllerPosition.z).Multiply(0.05));

            // When the axis is within 0.1 of world +Z or -Z, a world-Z reference point would be
            // nearly on the axis line, so world Y defines the xz plane instead.
            if (ControlAxis.Angle(new Vector3(0, 0, 1)) < 0.1 |
                ControlAxis.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 1, 0)));
                // FromTwoPointXZ puts x along ControlAxis; the quarter turn about y then brings z
                // onto that axis, which the drawing, the hit tests and GetAxisColor all measure
                // along.
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }
            else
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 0, 1)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }

            // Slides the disc along its own axis; AddRobotCartesianJog uses this to place the
            // discs past the linear bars.
            NewControlFrame.TranslateLocal(0, 0, ZAxisOffset);

            var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            // With the defaults this is a disc of radius 0.15 and thickness 0.02, and the same two
            // values become its hit volume.
            _temporaryGraphics.Add(T1.DrawCylinder(NewControlFrame, ReorientRadius, ReorientRadius, ReorientLength, GetAxisColor(NewControlFrame)));


            _JogToolFrameList.Add(new VrJogToolFrame(NewControlFrame, JointType.Revolute, Index, IsRobot, ReorientRadius, ReorientLength, Description));
        }

        /// <summary>
        /// Same as the overload above, but tinted with Color at alpha 100 instead of using
        /// GetAxisColor.
        /// </summary>
        public void AddRotationalAxisJog(Matrix4 ViveControllerPosition, Vector3 ControlAxis, int Index, bool IsRobot, double ZAxisOffset, string Description, Color Color)
        {
            Matrix4 NewControlFrame = new Matrix4();
            Vector3 Seperation = ViveControllerPosition.Translation.Add(new Vector3(ViveControllerPosition.z).Multiply(0.05));

            if (ControlAxis.Angle(new Vector3(0, 0, 1)) < 0.1 |
                ControlAxis.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 1, 0)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }
            else
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 0, 1)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }

            NewControlFrame.TranslateLocal(0, 0, ZAxisOffset);

            var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            _temporaryGraphics.Add(T1.DrawCylinder(NewControlFrame, ReorientRadius, ReorientRadius, ReorientLength, Color.FromArgb(100, Color)));


            _JogToolFrameList.Add(new VrJogToolFrame(NewControlFrame, JointType.Revolute, Index, IsRobot, ReorientRadius, ReorientLength, Description));
        }

        

        /// <summary>
        /// Adds a bar for translation along ControlAxis, with its frame built the same way as for
        /// disc handles.
        /// </summary>
        public void AddLinearAxisJog(Matrix4 ViveControllerPosition, Vector3 ControlAxis, int Index, bool IsRobot, string Description)
        {
            Matrix4 NewControlFrame = new Matrix4();
            Vector3 Seperation = ViveControllerPosition.Translation.Add(new Vector3(ViveControllerPosition.z).Multiply(0.05));

            if (ControlAxis.Angle(new Vector3(0, 0, 1)) < 0.1 |
                ControlAxis.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 1, 0)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }
            else
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 0, 1)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }
            // Moves the origin back half a length so the bar, which spans local z 0 to
            // TranslateLength, is centred on the separation point; with the default 0.5 it runs
            // from -0.25 to +0.25.
            NewControlFrame.TranslateLocal(0, 0, -TranslateLength / 2);

            var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            _temporaryGraphics.Add(T1.DrawCylinder(NewControlFrame, TranslateRadius, TranslateRadius, TranslateLength, GetAxisColor(NewControlFrame)));


            _JogToolFrameList.Add(new VrJogToolFrame(NewControlFrame, JointType.Prismatic, Index, IsRobot, TranslateRadius, TranslateLength, Description));


        }

        /// <summary>
        /// Coloured variant of the method above, at alpha 100.
        /// </summary>
        public void AddLinearAxisJog(Matrix4 ViveControllerPosition, Vector3 ControlAxis, int Index, bool IsRobot, string Description, Color Color)
        {
            Matrix4 NewControlFrame = new Matrix4();
            Vector3 Seperation = ViveControllerPosition.Translation.Add(new Vector3(ViveControllerPosition.z).Multiply(0.05));

            if (ControlAxis.Angle(new Vector3(0, 0, 1)) < 0.1 |
                ControlAxis.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 1, 0)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }
            else
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(Seperation, Seperation.Add(ControlAxis), Seperation.Add(new Vector3(0, 0, 1)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.y), System.Math.PI / 2);
            }
            NewControlFrame.TranslateLocal(0, 0, -TranslateLength / 2);
            
            var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            _temporaryGraphics.Add(T1.DrawCylinder(NewControlFrame, TranslateRadius, TranslateRadius, TranslateLength, Color.FromArgb(100, Color)));


            _JogToolFrameList.Add(new VrJogToolFrame(NewControlFrame, JointType.Prismatic, Index, IsRobot, TranslateRadius, TranslateLength, Description));


        }

        /// <summary>
        /// Adds one slider for a single joint, stacked above the other sliders and laid across the
        /// pointing direction.
        /// </summary>
        public void AddJointAxisJog(Matrix4 ViveControllerPosition, int Index, int NumberOfAxes, bool IsRobot, string Description, double JointMin, double JointMax, JointType jointType)
        {
            Matrix4 NewControlFrame = new Matrix4();
            Vector3 LaserHeading = new Vector3(ViveControllerPosition.z);
            Vector3 Seperation = ViveControllerPosition.Translation.Add(LaserHeading.Multiply(0.05));
            // Each slider is raised in world Z by (NumberOfAxes - Index) times four radii. With 6
            // axes and radius 0.01, axis 0 sits 0.24 up and axis 5 sits 0.04 up, leaving a 0.02
            // gap between bars that are 0.02 thick.
            Vector3 OffSetSeperation = Seperation.Add(new Vector3(0, 0, (NumberOfAxes - Index) * (2 * 2 * TranslateRadius)));

            if (LaserHeading.Angle(new Vector3(0, 0, 1)) < 0.1 |
                LaserHeading.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(OffSetSeperation, OffSetSeperation.Add(LaserHeading), OffSetSeperation.Add(new Vector3(0, 1, 0)));
                // Here the quarter turn is about x, not y, so the slider's z axis lies across the
                // laser heading rather than along it.
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.x), System.Math.PI / 2);
            }
            else
            {
                NewControlFrame = Matrix4.FromTwoPointXZ(OffSetSeperation, OffSetSeperation.Add(LaserHeading), OffSetSeperation.Add(new Vector3(0, 0, 1)));
                NewControlFrame.Rotate(NewControlFrame.Translation, new Vector3(NewControlFrame.x), System.Math.PI / 2);
            }
            // Centres the slider as in AddLinearAxisJog; local z 0 then maps to JointMin and
            // TranslateLength maps to JointMax in GetJointJogJointValue.
            NewControlFrame.TranslateLocal(0, 0, -TranslateLength / 2);

            var T1 = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            _temporaryGraphics.Add(T1.DrawCylinder(NewControlFrame, TranslateRadius, TranslateRadius, TranslateLength, Color.FromArgb(100, Color.Yellow)));


            // This constructor sets JointJog, so SetActivateToolFrame treats the handle as a
            // slider whatever jointType is.
            _JogToolFrameList.Add(new VrJogToolFrame(NewControlFrame, jointType, Index, IsRobot, TranslateRadius, TranslateLength, AxisPoisitionIndicatorLength, Description, JointMin, JointMax));
        }

        /// <summary>
        /// Adds six handles in list order: bars along ReferenceCoord's x, y and z with Index 0 to
        /// 2, then discs about the same axes with Index 0 to 2. JointType tells the two triples
        /// apart.
        /// </summary>
        public void AddRobotCartesianJog(Matrix4 ViveControllerPosition, Matrix4 ReferenceCoord)
        {
            Vector3 XDir = new Vector3(ReferenceCoord.x);
            Vector3 YDir = new Vector3(ReferenceCoord.y);
            Vector3 ZDir = new Vector3(ReferenceCoord.z);

            AddLinearAxisJog(ViveControllerPosition, XDir, 0, true, "Robot Linear Jog X Dir", Color.Red);
            AddLinearAxisJog(ViveControllerPosition, YDir, 1, true, "Robot Linear Jog Y Dir", Color.Green);
            AddLinearAxisJog(ViveControllerPosition, ZDir, 2, true, "Robot Linear Jog Z Dir", Color.Blue);

            // With the defaults this is -(0.25 + 0.02) = -0.27, so each disc spans local z -0.27
            // to -0.25 and ends where the bars, spanning -0.25 to 0.25, begin.
            double ZAxisOffset = (TranslateLength / 2 + ReorientLength) * -1;
            AddRotationalAxisJog(ViveControllerPosition, XDir, 0, true, ZAxisOffset, "Robot Rotational Jog X Axis", Color.Red);
            AddRotationalAxisJog(ViveControllerPosition, YDir, 1, true, ZAxisOffset, "Robot Rotational Jog Y Dir", Color.Green);
            AddRotationalAxisJog(ViveControllerPosition, ZDir, 2, true, ZAxisOffset, "Robot Rotational Jog Z Dir", Color.Blue);
        }

        /// <summary>
        /// Adds one revolute slider per joint, numbered from 1 in its description, with the count
        /// taken from the limit arrays.
        /// </summary>
        public void AddRobotJointJog(Mechanism Mech, Matrix4 ViveControllerPosition)
        {
            double[] JointValues = Mech.GetJointValues();
            Mech.GetJointLimits(JointValues, out double[] JointMin, out double[] JointMax);

            for (int I = 0; I < JointMin.Length; I++)
            {
                AddJointAxisJog(ViveControllerPosition, I, JointMin.Length, true, "Robot Joint Jog Axis " + (I + 1), JointMin[I], JointMax[I], JointType.Revolute);
            }
        }

        /// <summary>
        /// Returns yellow when the z axis is 0.1 or more from every world axis.
        /// </summary>
        private Color GetAxisColor(Matrix4 ReferenceMatrix)
        {
            Color CheckColour = Color.FromArgb(100, Color.Yellow);
            Vector3 ActiveAxis = new Vector3(ReferenceMatrix.z);
            // Either direction of an axis picks the same colour.
            if (ActiveAxis.Angle(new Vector3(1, 0, 0)) < 0.1 | ActiveAxis.Angle(new Vector3(-1, 0, 0)) < 0.1)
            {
                CheckColour = Color.FromArgb(100, Color.Red);
            }
            else if (ActiveAxis.Angle(new Vector3(0, 1, 0)) < 0.1 | ActiveAxis.Angle(new Vector3(0, -1, 0)) < 0.1)
            {
                CheckColour = Color.FromArgb(100, Color.Green);
            }
            else if (ActiveAxis.Angle(new Vector3(0, 0, 1)) < 0.1 | ActiveAxis.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                CheckColour = Color.FromArgb(100, Color.Blue);
            }
            return CheckColour;
        }
    }

    /// <summary>
    /// One handle: its pose, hit volume, joint range and per-drag baseline.
    /// </summary>
    public class VrJogToolFrame
    {
        /// <summary>
        /// The origin is at the start of the hit cylinder with z along its axis; rotational
        /// tracking replaces this frame as the pointer turns.
        /// </summary>
        public Matrix4 ReferenceFrame { get; set; }
        /// <summary>
        /// Pose of the joint-position marker, set by SetAxesValues.
        /// </summary>
        public Matrix4 AxisPosition { get; set; }
        /// <summary>
        /// Joint or axis number, not the list position.
        /// </summary>
        public int Index { get; set; }
        public bool IsRobot { get; set; }
        public bool JointJog { get; set; }
        /// <summary>
        /// Local z recorded by InitPrismaticControl or the last GetPrismaticChangeFromLast call; it
        /// is the baseline for prismatic deltas.
        /// </summary>
        private double ZAxisPosition;
        private double CylinderLength;
        private double CylinderRadius;
        private double _JointMin;
        /// <summary>
        /// The defaults 0 and 100 remain unless the joint jog constructor sets the range.
        /// </summary>
        private double _JointMax = 100;
        public bool AxisIndicatorPositionSelected { get; set; }
        public double JointValue { get; set; }

        /// <summary>
        /// Copy sets this to true; the parameterless instance leaves it false.
        /// </summary>
        public bool Active { get; set; }
        private double AxisPoisitionIndicatorLength = 0.010;

        public string Description { get; set; } = "Jog Tool";
        public JointType JointType { get; set; } = JointType.Invalid;

        public VrJogToolFrame()
        {

        }

        /// <summary>
        /// Constructor for Cartesian handles: JointJog is false and the joint range keeps its
        /// defaults.
        /// </summary>
        public VrJogToolFrame(Matrix4 ReferenceFrame, JointType JointType, int Index, bool IsRobot, double CylinderRadius, double CylinderLength, string Description)
        {
            this.ReferenceFrame = ReferenceFrame;
            this.JointType = JointType;
            this.Index = Index;
            this.IsRobot = IsRobot;
            JointJog = false;
            this.CylinderRadius = CylinderRadius;
            this.CylinderLength = CylinderLength;
            this.Description = Description;
        }

        /// <summary>
        /// Constructor for joint sliders: JointJog is true and the range feeds
        /// GetJointJogJointValue.
        /// </summary>
        public VrJogToolFrame(Matrix4 ReferenceFrame, JointType JointType, int Index, bool IsRobot, double CylinderRadius, double CylinderLength, double AxisPoisitionIndicatorLength, string Description, double JointMin, double JointMax)
        {
            this.ReferenceFrame = ReferenceFrame;
            this.JointType = JointType;
            this.Index = Index;
            this.IsRobot = IsRobot;
            JointJog = true;
            this.CylinderRadius = CylinderRadius;
            this.CylinderLength = CylinderLength;
            this.AxisPoisitionIndicatorLength = AxisPoisitionIndicatorLength;
            this.Description = Description;
            _JointMin = JointMin;
            _JointMax = JointMax;
        }

        public void InitPrismaticControl(Vector3 CheckPosition)
        {
            ZAxisPosition = GetZAxisPosition(CheckPosition);
        }

        /// <summary>
        /// Incremental: returns the move since the last call and advances the baseline. For
        /// example, baseline 0.10, new position 0.13 and scale 2 give 0.06, and the baseline
        /// becomes 0.13.
        /// </summary>
        public double GetPrismaticChangeFromLast(Vector3 CheckPosition, double Scalefactor)
        {
            double NewZAxisLoc = GetZAxisPosition(CheckPosition);
            double OffSetZ = NewZAxisLoc - ZAxisPosition;
            ZAxisPosition = NewZAxisLoc;
            return OffSetZ * Scalefactor;
        }

        /// <summary>
        /// Total move since InitPrismaticControl; the baseline is not advanced.
        /// </summary>
        public double GetPrismaticOffset(Vector3 CheckPosition, double Scalefactor)
        {
            double NewZAxisLoc = GetZAxisPosition(CheckPosition);
            double T1 = NewZAxisLoc - ZAxisPosition;
            return T1 * Scalefactor;
        }

        /// <summary>
        /// Fraction along the slider, clamped to 0..1: with length 0.5, z 0.125 gives 0.25 and z
        /// 0.6 gives 1.
        /// </summary>
        public double GetJointJogPosition(Vector3 CheckPosition)
        {
            double NewZAxisLoc = GetZAxisPosition(CheckPosition);
            if (NewZAxisLoc < 0)
            {
                NewZAxisLoc = 0;
            }
            else if (NewZAxisLoc > CylinderLength)
            {
                NewZAxisLoc = CylinderLength;
            }

            return NewZAxisLoc / CylinderLength;
        }

        public double GetJointJogJointValue(Vector3 CheckPosition, bool ConvertToRapid)
        {
            double NewZAxisLoc = GetZAxisPosition(CheckPosition);
            if (NewZAxisLoc < 0)
            {
                NewZAxisLoc = 0;
            }
            else if (NewZAxisLoc > CylinderLength)
            {
                NewZAxisLoc = CylinderLength;
            }

            double Position = NewZAxisLoc / CylinderLength;
            // Linear map onto the range: limits -3 and 3 at fraction 0.25 give -1.5.
            double JointValue = (_JointMax - _JointMin) * Position + _JointMin;

            // Revolute values are converted from radians to degrees, so -1.5 becomes about -85.94;
            // any other joint type, Invalid included, is multiplied by 1000.
            if (ConvertToRapid && JointType == JointType.Revolute)
            {
                JointValue = JointValue * (180 / System.Math.PI);
            }
            else if(ConvertToRapid) //if it is a Prismatic Joint.
            {
                JointValue = JointValue * 1000;
            }
                       
            return JointValue;
        }

        /// <summary>
        /// Signed distance of the point along the frame's z axis from its origin, found by mapping
        /// the point into local coordinates.
        /// </summary>
        private double GetZAxisPosition(Vector3 CheckPosition)
        {
            Matrix4 T1 = ReferenceFrame;
            T1 = T1.Inverse();
            Vector3 LocalPoint = T1.MultiplyPoint(CheckPosition);
            return LocalPoint.z;
        }


        /// <summary>
        /// Discards the angle; the call only re-aligns ReferenceFrame so the next change is
        /// measured from where the grab began.
        /// </summary>
        public void InitRotationalControl(Vector3 CheckPosition)
        {
            GetRotationalChangeFromLast(CheckPosition, 1);
        }

        public double GetRotationalChangeFromLast(Vector3 CheckPosition, double Scalefactor)
        {
            double Out;

            Matrix4 T1 = ReferenceFrame;
            T1 = T1.Inverse();
            Vector3 LocalPoint = T1.MultiplyPoint(CheckPosition);
            // Only the position around the axis matters, so local z is dropped.
            Vector3 PosInXY = new Vector3(LocalPoint.x, LocalPoint.y, 0);
            // The angle is measured from local +y; a point on local +x gives -atan2(1, 0) = -π/2.
            Out = -System.Math.Atan2(PosInXY.x, PosInXY.y);

            T1 = ReferenceFrame;
            Vector3 GlobalPos = T1.MultiplyPoint(PosInXY);
            T1 = ReferenceFrame;
            Matrix4 NewJogToolFrame;
            // The new frame keeps the origin and z axis, with x toward the projected point. The
            // -π/2 turn about z then swings y onto that direction, so the point now reads angle 0
            // and each call returns only the turn since the previous call.
            NewJogToolFrame = Matrix4.FromTwoPointXZ(T1.Translation, GlobalPos, T1.Translation.Add(new Vector3(ReferenceFrame.z)));
            NewJogToolFrame.Rotate(NewJogToolFrame.Translation, new Vector3(NewJogToolFrame.z), -System.Math.PI / 2);
            ReferenceFrame = NewJogToolFrame;

            return Out * Scalefactor;
        }

        /// <summary>
        /// A hit means local z is within 0..CylinderLength and the distance from the axis is within
        /// CylinderRadius. GlobalPoint is set whether or not there is a hit, to the axis point at
        /// the same height.
        /// </summary>
        public bool IsInsideCylinder(Vector3 CheckPosition, out Vector3 GlobalPoint)
        {
            Matrix4 T1 = ReferenceFrame;
            T1 = T1.Inverse();
            Vector3 LocalPoint = T1.MultiplyPoint(CheckPosition);
            Vector3 PosInXY = new Vector3(LocalPoint.x, LocalPoint.y, 0);
            T1 = ReferenceFrame;
            GlobalPoint = T1.MultiplyPoint(new Vector3(0, 0, LocalPoint.z));
            if (LocalPoint.z >= 0 && LocalPoint.z <= CylinderLength && PosInXY.Length() <= CylinderRadius)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same test against the marker, measured from AxisPosition, using length
        /// AxisPoisitionIndicatorLength and twice the bar radius.
        /// </summary>
        public bool IsInsideAxisPositionIndicator(Vector3 CheckPosition, out Vector3 GlobalPoint)
        {
            Matrix4 T1 = AxisPosition;
            T1 = T1.Inverse();
            Vector3 LocalPoint = T1.MultiplyPoint(CheckPosition);
            Vector3 PosInXY = new Vector3(LocalPoint.x, LocalPoint.y, 0);
            T1 = AxisPosition;
            GlobalPoint = T1.MultiplyPoint(new Vector3(0, 0, LocalPoint.z));
            if (LocalPoint.z >= 0 && LocalPoint.z <= AxisPoisitionIndicatorLength && PosInXY.Length() <= CylinderRadius*2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a fresh instance with Active true. The constructor is chosen by JointJog, so
        /// only sliders carry the range and marker length; AxisPosition, JointValue and the
        /// prismatic baseline are not carried over.
        /// </summary>
        public VrJogToolFrame Copy()
        {
            VrJogToolFrame Tool = new VrJogToolFrame();
            if (JointJog)
            {
                Tool = new VrJogToolFrame(ReferenceFrame, JointType, Index, IsRobot, CylinderRadius, CylinderLength, AxisPoisitionIndicatorLength, Description, _JointMin, _JointMax);
            }
            else
            {
                Tool = new VrJogToolFrame(ReferenceFrame, JointType, Index, IsRobot, CylinderRadius, CylinderLength, Description);
            }
            Tool.Active = true;
            return Tool;
        }
    }
}
