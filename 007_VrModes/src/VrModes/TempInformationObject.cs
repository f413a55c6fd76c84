/*
 * Draws short-lived hints into the active graphic view: a text label, optionally with a coordinate
 * frame, one line or arrow, or a red and blue pair of them. Each Show overload first calls Clear,
 * so one instance holds at most one label and two shapes. Each Show may then start a one-shot
 * timer. The Elapsed handler only raises a flag, and the graphics stay until the owner polls
 * ClearAfterDelay, which deletes them on the calling thread. Several overloads return at once
 * while the timer runs, so a timed hint is not replaced until it expires or is cleared.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Timers;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    public class TempInformationObject : IDisposable
    {
        TemporaryGraphic _tgInformationText;
        TemporaryGraphic _tgObject;
        TemporaryGraphic _tgObject2;
        /// <summary>
        /// Set by the Elapsed handler, which System.Timers.Timer raises on a thread-pool thread.
        /// Read by ClearAfterDelay and reset by Clear.
        /// </summary>
        bool _ClearObjects = false;

        /// <summary>
        /// One-shot timer of 10000 ms unless a constructor sets another interval. Every constructor
        /// turns AutoReset off, so each Start raises Elapsed once.
        /// </summary>
        Timer _Timer = new Timer(10000);
        float _FontSize = 9;
        /// <summary>
        /// Sets the length of the lines, arrows and frame drawn by the vector and matrix overloads,
        /// and how far the matrix overload's label sits from the origin. The work-object overload
        /// uses a fixed 0.1 instead.
        /// </summary>
        double _ObjectSize = 0.1;


        public TempInformationObject()
        {
            _Timer.AutoReset = false;
            _Timer.Elapsed += _Timer_Elapsed;
        }

        /// <summary>
        /// Interval is in milliseconds, as for System.Timers.Timer.
        /// </summary>
        public TempInformationObject(double Interval)
        {
            _Timer.Interval = Interval;

            _Timer.AutoReset = false;
            _Timer.Elapsed += _Timer_Elapsed;
        }

        public TempInformationObject(double Interval, double ObjectSize)
        {
            _Timer.Interval = Interval;
            _ObjectSize = ObjectSize;

            _Timer.AutoReset = false;
            _Timer.Elapsed += _Timer_Elapsed;
        }

        /// <summary>
        /// Removes any shown graphics before unhooking the handler.
        /// </summary>
        public void Dispose()
        {
            Clear();
            _Timer.Elapsed -= _Timer_Elapsed;
        }


        /// <summary>
        /// Returns true and removes the graphics only when the timer has elapsed since the last
        /// Clear. Otherwise nothing changes and it returns false.
        /// </summary>
        public bool ClearAfterDelay()
        {
            if (_ClearObjects)
            {
                Clear();
                return true;
            }
            return false;
        }


        /// <summary>
        /// True while any of the three graphics is held, including untimed ones that wait for an
        /// explicit Clear.
        /// </summary>
        public bool IsShown()
        {
            return (_tgObject != null) || (_tgObject2 != null) || (_tgInformationText != null);
        }


        void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _ClearObjects = true;
        }


        /// <summary>
        /// Write-only. The new size applies to the next Show call and does not redraw what is
        /// already shown.
        /// </summary>
        public double ObjectSize
        {
            set
            {
                _ObjectSize = value;
            }
        }




        public void Clear()
        {
            // Resetting the flag and stopping the timer first means ClearAfterDelay returns false
            // until a new timer expires.
            _ClearObjects = false;
            if (_Timer.Enabled)
            {
                _Timer.Stop();
            }
            // Deletion errors are ignored. The references are nulled afterwards in any case, so
            // IsShown reads false after Clear even if a delete threw.
            try
            {
                if (_tgInformationText != null)
                {
                    _tgInformationText.Delete();
                }

                if (_tgObject != null)
                {
                    _tgObject.Delete();
                }

                if (_tgObject2 != null)
                {
                    _tgObject2.Delete();
                }
            }
            catch
            {
            }

            _tgObject = null;
            _tgObject2 = null;
            _tgInformationText = null;
        }



        /// <summary>
        /// Labels a work object with its name. When its user frame is not programmed, the label
        /// adds the mechanical unit that moves it. A non-empty InfoText goes on a line above. This
        /// overload does not check whether the timer is running.
        /// </summary>
        public void Show(RsWorkObject WorkObject, string InfoText, bool StartTimer)
        {
            Clear();
            string Locked = "";
            if (!WorkObject.UserFrameProgrammed)
            {
                Locked = " Moved By: " + WorkObject.UserFrameMechanicalUnit;
            }
            string Text = WorkObject.Name + Locked;
            if (InfoText.Length > 0)
            {
                Text = InfoText + Environment.NewLine + WorkObject.Name + Locked;
            }
            Matrix4 Frame1 = WorkObject.ObjectFrame.GlobalMatrix;
            // The label sits 0.1 along the frame's z axis from its origin. For an origin at (1, 0,
            // 0) with z along global Z, that is (1, 0, 0.1).
            Vector3 newPos = Frame1.Translation.Add(new Vector3(Frame1.z).Multiply(0.1));

            _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(newPos, Text, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawFrame(Frame1, 0.1, 4);
            if (StartTimer)
            {
                _Timer.Start();
            }
        }



        /// <summary>
        /// Joins the lines with newlines and no trailing break, so ["A", "B"] gives A, a line
        /// break, then B. An empty list draws an empty label.
        /// </summary>
        public void Show(Vector3 TextPosition, List<string> InfoTextList, bool StartTimer)
        {
            Clear();
            string TextOut = string.Empty;
            for (int n = 0; n < InfoTextList.Count; n++)
            {
                if (n != (InfoTextList.Count - 1))
                {
                    TextOut = TextOut + InfoTextList[n] + Environment.NewLine;
                }
                else
                {
                    TextOut = TextOut + InfoTextList[n];
                }

            }
            _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextPosition, TextOut, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            _Timer.AutoReset = false;
            if (StartTimer)
            {
                _Timer.Start();
            }
        }


        /// <summary>
        /// Used by both static helpers below. It always replaces what is shown, even while a timer
        /// runs.
        /// </summary>
        public void Show(Vector3 TextPosition, string InfoText, bool StartTimer)
        {
            Clear();
            _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextPosition, InfoText, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            _Timer.AutoReset = false;
            if (StartTimer)
            {
                _Timer.Start();
            }
        }


        /// <summary>
        /// Draws one blue segment along VectorZ. Its drawn length is _ObjectSize times the length
        /// of VectorZ.
        /// </summary>
        public void Show(Vector3 StartPoint, Vector3 VectorZ, string Header, string InfoText, bool StartTimer, bool ShowAsArrow, bool TextAtStartPoint)
        {
            // While a timed hint is pending the call is ignored, and the earlier graphics stay in
            // place.
            if (_Timer.Enabled) { return; }

            Clear();
            string Text = InfoText;
            if (Header.Length > 0)
            {
                Text = Header + Environment.NewLine + InfoText;
            }

            // With StartPoint (0, 0, 0), VectorZ (0, 0, 1) and the default size 0.1, EndPoint is
            // (0, 0, 0.1).
            Vector3 EndPoint = StartPoint.Add(VectorZ.Multiply(_ObjectSize));
            Vector3 TextPoint = TextAtStartPoint ? StartPoint : EndPoint;

            // An empty header and text draw no label, so only the line or arrow appears.
            if (Text.Length > 0)
            {
                _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextPoint, Text, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            }

            if (ShowAsArrow)
            {
                // DrawArrow receives the end point first and the start point second.
                _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawArrow(EndPoint, StartPoint, 0.008, 2, System.Drawing.Color.Blue);
            }
            else
            {
                _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawLine(StartPoint, EndPoint, 2, System.Drawing.Color.Blue);
            }

            _Timer.AutoReset = false;
            if (StartTimer)
            {
                _Timer.Start();
            }
        }


        /// <summary>
        /// Draws red for X and blue for Z from one start point. TextLocation 1 puts the label at
        /// the start and 3 at the end of the Z segment. Any other value puts it at the end of the X
        /// segment.
        /// </summary>
        public void Show(Vector3 StartPoint, Vector3 VectorX, Vector3 VectorZ, string Header, string InfoText, bool StartTimer, bool ShowAsArrow, int TextLocation)
        {
            if (_Timer.Enabled) { return; }

            Clear();
            string Text = InfoText;
            if (Header.Length > 0)
            {
                Text = Header + Environment.NewLine + InfoText;
            }

            Vector3 EndPointX = StartPoint.Add(VectorX.Multiply(_ObjectSize));
            Vector3 EndPointZ = StartPoint.Add(VectorZ.Multiply(_ObjectSize));

            Vector3 TextPoint = (TextLocation == 1) ? StartPoint : EndPointX;
            if (TextLocation == 3)
            {
                TextPoint = EndPointZ;
            }

            if (Text.Length > 0)
            {
                _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextPoint, Text, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            }

            if (ShowAsArrow)
            {
                _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawArrow(EndPointX, StartPoint, 0.008, 1, System.Drawing.Color.Red);
                _tgObject2 = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawArrow(EndPointZ, StartPoint, 0.008, 1, System.Drawing.Color.Blue);
            }
            else
            {
                _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawLine(StartPoint, EndPointX, 2, System.Drawing.Color.Red);
                _tgObject2 = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawLine(StartPoint, EndPointZ, 2, System.Drawing.Color.Blue);
            }

            _Timer.AutoReset = false;
            if (StartTimer)
            {
                _Timer.Start();
            }
        }


        /// <summary>
        /// Each axis has its own start point. The label goes at StartPointX by default, at
        /// EndPointX for TextLocation 2, at StartPointZ for 3 and at EndPointZ for 4. Other values
        /// keep the default.
        /// </summary>
        public void Show(Vector3 StartPointX, Vector3 VectorX, Vector3 StartPointZ, Vector3 VectorZ, string Header, string InfoText, bool StartTimer, bool ShowAsArrow, int TextLocation)
        {
            if (_Timer.Enabled) { return; }

            Clear();
            string Text = InfoText;
            if (Header.Length > 0)
            {
                Text = Header + Environment.NewLine + InfoText;
            }

            Vector3 EndPointX = StartPointX.Add(VectorX.Multiply(_ObjectSize));
            Vector3 EndPointZ = StartPointZ.Add(VectorZ.Multiply(_ObjectSize));
            Vector3 TextPoint = StartPointX;
            if (TextLocation == 2)
            {
                TextPoint = EndPointX;
            }

            if (TextLocation == 3)
            {
                TextPoint = StartPointZ;
            }
            if (TextLocation == 4)
            {
                TextPoint = EndPointZ;
            }

            if (Text.Length > 0)
            {
                _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextPoint, Text, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            }

            if (ShowAsArrow)
            {
                _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawArrow(EndPointX, StartPointX, 0.008, 1, System.Drawing.Color.Red);
                _tgObject2 = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawArrow(EndPointZ, StartPointZ, 0.008, 1, System.Drawing.Color.Blue);
            }
            else
            {
                _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawLine(StartPointX, EndPointX, 2, System.Drawing.Color.Red);
                _tgObject2 = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawLine(StartPointZ, EndPointZ, 2, System.Drawing.Color.Blue);
            }

            _Timer.AutoReset = false;
            if (StartTimer)
            {
                _Timer.Start();
            }
        }


        /// <summary>
        /// Draws a frame of size _ObjectSize at FrameOrigin, with the label _ObjectSize along the
        /// frame's z axis. Unlike the vector overloads, this one draws the label even when the text
        /// is empty.
        /// </summary>
        public void Show(Matrix4 FrameOrigin, string Header, string InfoText, bool StartTimer)
        {
            if (_Timer.Enabled) { return; }

            Clear();
            string Text = InfoText;
            if (Header.Length > 0)
            {
                Text = Header + Environment.NewLine + InfoText;
            }
            Vector3 newPos;
            newPos = (FrameOrigin.Translation.Add(new Vector3(FrameOrigin.z).Multiply(_ObjectSize)));

            _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(newPos, Text, _FontSize, System.Drawing.Color.LightCyan, System.Drawing.Color.Black);
            _tgObject = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawFrame(FrameOrigin, _ObjectSize, 1);
            if (StartTimer)
            {
                _Timer.Start();
            }
        }


        /// <summary>
        /// The final Show inside the helper is always reached, so a label replaces the old graphics
        /// even when no instruction is found.
        /// </summary>
        public void ShowSelectedInstruction(bool ShowHeader, bool StartTimer)
        {
            Clear();
            ShowSelectedInstructionCode(this, ShowHeader, StartTimer, string.Empty);
        }

        public void ShowSelectedInstruction(bool ShowHeader, bool StartTimer, string TextLineAtBottom)
        {
            Clear();
            ShowSelectedInstructionCode(this, ShowHeader, StartTimer, TextLineAtBottom);
        }


        /// <summary>
        /// If no active work object is found, this Clear leaves nothing shown.
        /// </summary>
        public void ShowActiveWorkObject(bool StartTimer)
        {
            Clear();
            ShowActiveWorkObjectCode(this, StartTimer);
        }



        private static void ShowActiveWorkObjectCode(TempInformationObject InformationTextBox, bool StartTimer)
        {
            // Each step of the chain may be null. Any null leaves ActualWorkObject null, and
            // nothing is drawn.
            RsWorkObject ActualWorkObject = Station.ActiveStation?.ActiveTask?.ActiveWorkObject;
            if (ActualWorkObject != null)
            {
                // The name is compared lower-cased, so any casing of wobj0 takes this branch. It
                // places the label relative to the active tool rather than the work object.
                if (ActualWorkObject.Name.ToLower() == "wobj0")
                {
                    RsTask ActualTask = ActualWorkObject.GetInternalParentOfType<RsTask>();
                    Matrix4 Frame1 = ActualTask.ActiveTool.Frame.GlobalMatrix;
                    // The offset is 0.1 against the tool's z axis. A tool at (0, 0, 1) pointing
                    // along global Z gives (0, 0, 0.9).
                    Vector3 newPos = Frame1.Translation.Add(new Vector3(ActualTask.ActiveTool.Frame.GlobalMatrix.z).Multiply(-0.1));

                    InformationTextBox.Show(newPos, "Selected Work Object: " + ActualWorkObject.Name, StartTimer);
                    return;
                }


                InformationTextBox.Show(ActualWorkObject, "Selected Work Object", StartTimer);
            }
        }




        private static void ShowSelectedInstructionCode(TempInformationObject InformationTextBox, bool ShowHeader, bool StartTimer, string TextLineAtBottom)
        {
            string InsText = "";
            Vector3 TextPoint = new Vector3();

            // Only a single selection counts. The check below compares the type display name
            // string, not the .NET type.
            ProjectObject InsRobotSelected = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;

            if (InsRobotSelected != null && InsRobotSelected.TypeDisplayName == "RsMoveInstruction")
            {
                RsMoveInstruction MoveInstruction = (RsMoveInstruction)InsRobotSelected;

                // Move instructions with a robot target are labelled at the target's global
                // position.
                if (MoveInstruction.HasToRobTarget())
                {
                    TextPoint = MoveInstruction.GetToTarget().Transform.GlobalMatrix.Translation;
                    if (ShowHeader)
                    {
                        InsText = (MoveInstruction).GetVrInformationString("Current MoveX Instruction");
                    }
                    else
                    {
                        InsText = (MoveInstruction).GetVrInformationString("");
                    }
                }
                else
                {
                    // Without a robot target, the label goes to the joint target's position.
                    // Failing that, it goes to the active tool of the owning task.
                    RsTask ActualTask = MoveInstruction.GetInternalParentOfType<RsTask>();
                    if (ActualTask != null)
                    {
                        var JointTargetInstruction = MoveInstruction.GetToJointTarget();

						if (JointTargetInstruction != null)
						{
							TextPoint = JointTargetInstruction.GetGlobalMatrix().Translation;
						}
						else
						{
							TextPoint = ActualTask.ActiveTool.Frame.GlobalMatrix.Translation;
						}

                        if (ShowHeader)
                        {
                            InsText = (MoveInstruction).GetVrInformationString("Current AbsJ Move Instruction");
                        }
                        else
                        {
                            InsText = (MoveInstruction).GetVrInformationString("");
                        }
                    }
                    else
                    {
                        // With no owning task, the active station task is used only to report its
                        // active path as an invalid selection. If that task has no active path,
                        // the text stays empty.
                        ActualTask = Station.ActiveStation?.ActiveTask;
                        if (ActualTask != null)
                        {
                            if (ActualTask.ActivePathProcedure != null)
                            {
                                TextPoint = ActualTask.ActiveTool.Frame.GlobalMatrix.Translation;
                                InsText = "Path: " + ActualTask.ActivePathProcedure.ToString() + Environment.NewLine + "Invalid instruction selected";
                            }
                        }
                    }
                }
            }
            else
            {

                RsTask ActualTask = Station.ActiveStation?.ActiveTask;
                // IsDescendant confirms that the active path belongs to the active task before its
                // contents are reported.
                if (ActualTask != null && ActualTask.ActivePathProcedure != null && ActualTask.ActivePathProcedure.IsDescendant(ActualTask, false))
                {
                    TextPoint = ActualTask.ActiveTool.Frame.GlobalMatrix.Translation;
                    // A null from GetLastMoveInstruction is taken to mean the path has no move
                    // instructions.
                    if (ActualTask.ActivePathProcedure.GetLastMoveInstruction() != null)
                    {
                        InsText = "Path: " + ActualTask.ActivePathProcedure.ToString() + Environment.NewLine + "No move instruction selected";
                    }
                    else
                    {
                        InsText = "Path: " + ActualTask.ActivePathProcedure.ToString() + Environment.NewLine + "Selected path has no move instructions";
                    }
                }
                else if (ActualTask != null)
                {
                    // Reached when the task has no active path, or has one that is not under this
                    // task.
                    TextPoint = ActualTask.ActiveTool.Frame.GlobalMatrix.Translation;
                    InsText = "Task has no paths" + Environment.NewLine + "Create new path";
                }
            }

            // Appended even when InsText is empty, which then starts with a line break.
            if (TextLineAtBottom.Length > 0)
            {
                InsText = InsText + Environment.NewLine + TextLineAtBottom;
            }
            // Always called. With no active task, it draws an empty text at the
            // default-constructed TextPoint.
            InformationTextBox.Show(TextPoint, InsText, StartTimer);

        }
    }
}
