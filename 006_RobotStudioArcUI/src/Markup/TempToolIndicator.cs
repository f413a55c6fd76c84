/*
 * Shows a temporary tool marker and an optional text label in the active 3D view, at a target
 * frame or a matrix, and removes them again. The marker comes from a station part that is built
 * from a cone, a cylinder and a box, and is reused if one with the same name and size already
 * exists. The Show overloads move or recolour the one drawn marker and replace its label. When
 * EnableTimer is set, a 5 second timer only raises a flag. The caller must poll ClearAfterDelay to
 * do the actual removal.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Drawing;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Markup
{
    public class TempToolIndicator : IDisposable
    {
        /// <summary>
        /// Label drawn next to the marker or frame; replaced on each Show call.
        /// </summary>
        private TemporaryGraphic _tgInformationText;
        /// <summary>
        /// Drawn copy of _ToolIndicatorPart; created on first Show, then moved and recoloured in
        /// place until Clear deletes it.
        /// </summary>
        private TemporaryGraphic _TempGraphicTempTool;
        private TemporaryGraphic _TempGraphicJointTarget;
        private Part _ToolIndicatorPart;
        /// <summary>
        /// Set on the timer's thread by _Timer_Elapsed and read by ClearAfterDelay, so no graphics
        /// are touched from the timer callback.
        /// </summary>
        private bool _ClearObjects;
        System.Timers.Timer _Timer = new System.Timers.Timer(5000);
        float _FontSize = 9.0f;
        double _IndicatorSize = 0.1;


        /// <summary>
        /// Looks up or builds the indicator part at construction, so the Show methods can return
        /// early when it is null.
        /// </summary>
        public TempToolIndicator(Station Stn, string ToolIndicatorPartName, double IndicatorSize)
        {
            _IndicatorSize = IndicatorSize;
            _ToolIndicatorPart = GetTempToolObject(Stn, ToolIndicatorPartName, _IndicatorSize);
            _Timer.Elapsed += _Timer_Elapsed;
        }
        /// <summary>
        /// Exceptions are swallowed, so disposal never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Clear();
                _ToolIndicatorPart = null;
                _Timer.Elapsed -= _Timer_Elapsed;
            }
            catch { }
        }

        /// <summary>
        /// Returns true only if the timer has fired since the last Clear, and in that case deletes
        /// the graphics. Callers poll this periodically.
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

        private void _Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _ClearObjects = true;
        }

        /// <summary>
        /// Resets the pending flag and stops the timer before deleting, so an elapsed event from an
        /// earlier display does not clear later graphics. Delete failures are ignored and the
        /// fields are nulled either way.
        /// </summary>
        public void Clear()
        {
            _ClearObjects = false;
            if (_Timer.Enabled)
                _Timer.Stop();
            try
            {
                if (_TempGraphicTempTool != null) _TempGraphicTempTool.Delete();
                if (_tgInformationText != null) _tgInformationText.Delete();
                if (_TempGraphicJointTarget != null) _TempGraphicJointTarget.Delete();
            }
            catch
            { }
            _TempGraphicTempTool = null;
            _tgInformationText = null;
            _TempGraphicJointTarget = null;
        }

        /// <summary>
        /// A null target does nothing. Otherwise the target's global matrix is passed to the matrix
        /// overload.
        /// </summary>
        public void Show(RsTarget Target, Color Color, string InformationText, bool EnableTimer)
        {
            if (Target != null)
            {
                Matrix4 Location = Target.Transform.GlobalMatrix;
                Show(Location, Color, InformationText, EnableTimer);
            }
        }

        /// <summary>
        /// Replaces everything with a coordinate frame whose axes are 0.75 of the indicator size,
        /// e.g. 0.075 for size 0.1.
        /// </summary>
        public void ShowJointTarget(Matrix4 Location, string InformationText, bool EnableTimer)
        {
            if (_ToolIndicatorPart == null)
                return;

            try
            {
                if (_Timer.Enabled)
                    _Timer.Stop();

                Clear();
                double AxesSize = _IndicatorSize * 0.75;

                _TempGraphicJointTarget = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawFrame(Location, AxesSize, 3d);

                if (InformationText.Length > 0)
                {
                    // The label sits at the end of the frame's x axis. An origin of (1,0,0.5) with
                    // x (1,0,0) and axes of 0.075 puts it at (1.075,0,0.5).
                    Vector3 TextLocation = Location.Translation.Add(new Vector3(Location.x).Multiply(AxesSize));
                    _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextLocation, InformationText, _FontSize, Color.LightCyan, Color.Black);
                }
                if (EnableTimer)
                    _Timer.Start();
            }
            catch
            { }

        }
        /// <summary>
        /// Reuses the existing marker graphic by setting its matrix and colour rather than
        /// redrawing the part.
        /// </summary>
        public void Show(Matrix4 Location, System.Drawing.Color Color, string InformationText, bool EnableTimer)
        {
            if (_ToolIndicatorPart == null)
                return;

            try
            {
                if (_TempGraphicJointTarget != null)
                    _TempGraphicJointTarget.Delete();

                if (_Timer.Enabled)
                    _Timer.Stop();

                if (_TempGraphicTempTool == null)
                {
                    _TempGraphicTempTool = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawPart(Location, _ToolIndicatorPart);
                    _TempGraphicTempTool.Color = Color;
                }
                else
                {
                    _TempGraphicTempTool.Matrix = Location;
                    _TempGraphicTempTool.Color = Color;
                }

                if (_tgInformationText != null)
                    _tgInformationText.Delete();

                _tgInformationText = null;
                if (InformationText.Length > 0)
                {
                    // The label is offset by the indicator size against the frame's z axis. With
                    // size 0.1, origin (1,0,0.5) and z (0,0,1), it lands at (1,0,0.4).
                    Vector3 TextLocation = Location.Translation.Add(new Vector3(Location.z).Multiply(-_IndicatorSize));
                    _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextLocation, InformationText, _FontSize, Color.LightCyan, Color.Black);
                }
                if (EnableTimer)
                    _Timer.Start();
            }
            catch
            { }
        }

        /// <summary>
        /// Unlike the colour overload, this returns without drawing while the timer runs, so a
        /// timed display stays until it is cleared.
        /// </summary>
        public void Show(Matrix4 Location, ReachabilityState result, string InformationText, bool EnableTimer)
        {
            if (_ToolIndicatorPart == null)
                return;

            if (_Timer.Enabled)
                return;

            try
            {
                // All colours use alpha 175. AVAILABLE and unknown states are white, FAILED is
                // red, and SAFE and UNSAFE are yellow.
                System.Drawing.Color Color = System.Drawing.Color.FromArgb(175, System.Drawing.Color.Yellow);

                switch (result)
                {
                    case ReachabilityState.AVAILABLE:
                        Color = System.Drawing.Color.FromArgb(175, System.Drawing.Color.White);
                        break;
                    case ReachabilityState.FAILED:
                        Color = System.Drawing.Color.FromArgb(175, System.Drawing.Color.Red);
                        break;
                    case ReachabilityState.SAFE:
                        Color = System.Drawing.Color.FromArgb(175, System.Drawing.Color.Yellow);
                        break;
                    case ReachabilityState.UNSAFE:
                        Color = System.Drawing.Color.FromArgb(175, System.Drawing.Color.Yellow);
                        break;
                    default:
                        Color = System.Drawing.Color.FromArgb(175, System.Drawing.Color.White);
                        break;
                }

                if (_Timer.Enabled)
                    _Timer.Stop();

                if (_TempGraphicTempTool == null)
                {
                    _TempGraphicTempTool = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawPart(Location, _ToolIndicatorPart);
                    _TempGraphicTempTool.Color = Color;
                }
                else
                {
                    _TempGraphicTempTool.Matrix = Location;
                    _TempGraphicTempTool.Color = Color;
                }

                if (_tgInformationText != null)
                    _tgInformationText.Delete();

                _tgInformationText = null;
                if (InformationText.Length > 0)
                {
                    Vector3 TextLocation = Location.Translation.Add(new Vector3(Location.z).Multiply(-_IndicatorSize));
                    _tgInformationText = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawText(TextLocation, InformationText, _FontSize, Color.LightCyan, Color.Black);
                }
                if (EnableTimer)
                    _Timer.Start();
            }
            catch
            { }
        }

        /// <summary>
        /// Reuses a station part whose name matches case-insensitively and whose stored
        /// IndicatorSize equals the requested size exactly. A missing part is created, and a part
        /// with a different size is removed and rebuilt. Each station change is recorded as its own
        /// undo step.
        /// </summary>
        public static Part GetTempToolObject(DRAVEVIO.Robotics.RobotStudio.Stations.Station Stn, string TempToolName, double IndicatorSize)
        {
            Part tempTool = null;
            double CurrIndicatorSize = 0;
            tempTool = FindPartTempTool(Stn, TempToolName, out CurrIndicatorSize);

            if (tempTool == null)
            {
                tempTool = CreateTempTool(TempToolName, IndicatorSize, System.Drawing.Color.Gray);

                ArcHelperFunctions.WithUndo(TempToolName + " Created", () =>
                  {
                      AddTempToolToStation(Stn, tempTool, IndicatorSize);
                  });
            }
            else if (tempTool != null && CurrIndicatorSize != IndicatorSize)
            {
                ArcHelperFunctions.WithUndo(TempToolName + " Removed", () =>
                {
                    Stn.GraphicComponents.Remove(tempTool);
                });

                tempTool = CreateTempTool(TempToolName, IndicatorSize, System.Drawing.Color.Gray);

                ArcHelperFunctions.WithUndo(TempToolName + " Created", () =>
                  {
                      AddTempToolToStation(Stn, tempTool, IndicatorSize);
                  });
            }

            return tempTool;
        }

        /// <summary>
        /// Stores the size on the part so a later GetTempToolObject can compare against it.
        /// </summary>
        public static void AddTempToolToStation(Station Stn, Part ToolIndicator, double IndicatorSize)
        {
            ArcHelperFunctions.WriteDouble(ToolIndicator, "IndicatorSize", IndicatorSize);
            Stn.GraphicComponents.Add(ToolIndicator);
        }

        /// <summary>
        /// Builds the marker around the origin. For ObjectSize 0.1 this gives a cone with 0.0015625
        /// and 0.0125, a cylinder with 0.00625 and 0.075, and a 0.05 by 0.0125 by 0.0125 box, all
        /// in one colour.
        /// </summary>
        public static Part CreateTempTool(string Name, double ObjectSize, System.Drawing.Color Color)
        {
            Part ObjBase = new Part() { Name = Name };
            Matrix4[] Transforms = new Matrix4[3];
            CalcToolObjPositions(new Matrix4(new Vector3(0, 0, 0)), ref Transforms[0], ref Transforms[1], ref Transforms[2], ObjectSize);
            Body bTempObject1 = Body.CreateSolidCone(Transforms[0], ObjectSize / 64, ObjectSize / 8);
            Body bTempObject2 = Body.CreateSolidCylinder(Transforms[1], ObjectSize / 16, ObjectSize - (ObjectSize / 4));
            Body bTempObject3 = Body.CreateSolidBox(Transforms[2], new Vector3(ObjectSize / 2, ObjectSize / 8, ObjectSize / 8));
            bTempObject1.Color = Color;
            bTempObject2.Color = Color;
            bTempObject3.Color = Color;
            ObjBase.Bodies.Add(bTempObject1);
            ObjBase.Bodies.Add(bTempObject2);
            ObjBase.Bodies.Add(bTempObject3);
            ObjBase.Visible = true;
            ObjBase.Color = Color;

            return ObjBase;
        }

        /// <summary>
        /// m1 shifts down its local z by ObjSize/8. m2 negates the y and z axes, turning the frame
        /// half a turn about x, then moves ObjSize/8 along its new z. m3 starts from m2, moves a
        /// further ObjSize*3/4 along that z, then steps ObjSize/16 back in y and in x.
        /// </summary>
        private static void CalcToolObjPositions(Matrix4 Position, ref Matrix4 m1, ref Matrix4 m2, ref Matrix4 m3, double ObjSize)
        {
            m1 = Position;
            m1.TranslateLocal(0, 0, -ObjSize / 8);
            m2 = Position;

            m2.y = Reverse(Position.y);
            m2.z = Reverse(Position.z);

            m2.TranslateLocal(0, 0, ObjSize / 8);
            m3 = m2;
            m3.TranslateLocal(0, 0, ObjSize - (ObjSize / 4));
            m3.TranslateLocal(0, -ObjSize / 16, 0);
            m3.TranslateLocal(-ObjSize / 16, 0, 0);
        }

        /// <summary>
        /// Negates the three direction components and keeps w, so an axis column points the
        /// opposite way.
        /// </summary>
        private static Vector4 Reverse(Vector4 v)
        {
            return new Vector4(-v.x, -v.y, -v.z, v.w);
        }

        /// <summary>
        /// Returns the first part whose name matches ignoring case, with its stored size. When none
        /// matches it returns null and a size of 0.
        /// </summary>
        private static Part FindPartTempTool(DRAVEVIO.Robotics.RobotStudio.Stations.Station Stn, string PartName, out double IndicatorSize)
        {
            IndicatorSize = 0;
            Part FoundTempTool = null;

            foreach (Part p in Stn.FindGraphicComponentsByType(typeof(Part)))
            {
                if (p.Name.ToLower() == PartName.ToLower())
                {
                    FoundTempTool = p;
                    IndicatorSize = ArcHelperFunctions.ReadDouble(FoundTempTool, "IndicatorSize");
                    break;
                }
            }

            return FoundTempTool;
        }
    }
}
