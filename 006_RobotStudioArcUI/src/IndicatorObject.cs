/*
 * Draws and maintains temporary 3D marker graphics in the first document window whose control is a
 * GraphicControl. The possible shapes are a tool made of cone, cylinder and box, a sphere, axis
 * arrows for a face, a single search vector, a reference frame of three arrows, or an arrow along
 * the start of an edge. The constructor finds that control, hooks its close and dispose events,
 * and draws the shape chosen by the type code; the Position and ObjectSize setters then redraw or
 * move it from the stored pose and size. Each drawn handle is kept in one of two arrays, one for
 * the shape and one for an optional white three-line crosshair, so the Remove methods can take
 * them back out of the control's TemporaryGraphics. Once the window closes or the control is
 * disposed, the control reference is null and every drawing method returns without drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;


using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Holds one indicator's kind, pose, size, color index and crosshair flag; the public setters
    /// keep the drawn graphics in step with these fields.
    /// </summary>
    public class IndicatorObject
    {
        /// <summary>
        /// Type codes are passed to the constructor as int. Part is drawn only through
        /// CreateIndicatorFromEdge, because the constructor's switch has no case for it or for
        /// None.
        /// </summary>
        public enum eType
        {
            None = 0,
            Tool = 1,
            Sphere = 2,
            Face = 3,
            RefFrame = 4,
            SearchVector = 5,
            Part = 6
        }

        /// <summary>
        /// Color indices for tool indicators: 5 maps to Blue and 7 to LightGreen in ColorByIndex.
        /// The tool's box takes the next index, which gives DarkBlue or Green.
        /// </summary>
        public enum eToolColor
        {
            LargeTool = 5,
            SmallTool = 7
        }


        /// <summary>
        /// Null until a suitable window is found, and set back to null on window close or control
        /// dispose; every drawing and removal path checks it first.
        /// </summary>
        GraphicControl m_GraphicControl = null;
        string Name = "IndicatorObject";
        /// <summary>
        /// Shape handles. Each Create method swaps in an array sized for its parts (one, two or
        /// three), and ModifyToolPosition relies on the three-slot array that CreateTool leaves.
        /// </summary>
        TemporaryGraphic[] m_TempGraphicObjs = new TemporaryGraphic[1];
        /// <summary>
        /// Crosshair handles, replaced by a fresh three-slot array whenever a crosshair is drawn.
        /// </summary>
        TemporaryGraphic[] m_TempGraphicCrossHair = new TemporaryGraphic[1];
        int _Type;
        Matrix4 _Position;
        double _ObjSize;
        bool _ShowCrossHair;
        int _ColorIndex;
        /// <summary>
        /// Counts the Closed handlers attached by GetGraphicControl; the count is written to the
        /// debug log when the window closes.
        /// </summary>
        int counter;

        public IndicatorObject()
        {

        }

        /// <summary>
        /// The control must be looked up before the switch, because each Create method draws
        /// nothing while it is null. ColorIndex also picks the axis for Face and SearchVector
        /// indicators.
        /// </summary>
        public IndicatorObject(int Type, bool ShowCrossHair, Matrix4 Position, double ObjSize, int ColorIndex)
        {
            _Type = Type;
            _ShowCrossHair = ShowCrossHair;
            _Position = Position;
            _ObjSize = ObjSize;
            _ColorIndex = ColorIndex;

            m_GraphicControl = GetGraphicControl();
            if (m_GraphicControl != null)
            {
                m_GraphicControl.Disposed += new EventHandler(m_GraphicControl_Disposed);
            }

            switch (_Type)
            {
                case (int)(eType.Tool):
                    Name = "Indicator Tool";
                    CreateTool();
                    break;
                case (int)(eType.Sphere):
                    Name = "Indicator Sphere";
                    CreateSphere();
                    break;
                case (int)(eType.Face):
                    Name = "Indicator Face";
                    CreateArrow(_ColorIndex);
                    break;
                case (int)(eType.SearchVector):
                    Name = "Indicator Face";
                    CreateSearchVector(_ColorIndex);
                    break;
                case (int)(eType.RefFrame):
                    Name = "Indicator RefFrame";
                    CreateRefFrame();
                    break;
            }

        }

        /// <summary>
        /// Scans the UI windows in order and takes the first document window whose control is a
        /// GraphicControl, subscribing to its Closed event. Returns null when no such window is
        /// open, which leaves the indicator without graphics.
        /// </summary>
        GraphicControl GetGraphicControl()
        {
            foreach (Window w in UIEnvironment.Windows)
            {
                if ((w.Control is GraphicControl) && (w is DocumentWindow))
                {
                    w.Closed += new EventHandler(w_Closed);
                    counter++;
                    return (GraphicControl)w.Control;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the graphics while the control reference is still set, then clears it; in the
        /// reverse order both Remove calls would see null and skip their handles.
        /// </summary>
        void w_Closed(object sender, EventArgs e)
        {
            Helper.OutputLogDebug(LogMessageSeverity.Information, Name.ToString() + " Window_Closed: " + counter.ToString(CultureInfo.InvariantCulture));
            RemoveTempGraphic();
            RemoveCrosshair();
            m_GraphicControl = null;
        }

        /// <summary>
        /// A Tool only moves its existing parts. A Sphere needs the explicit removal because
        /// CreateSphere does not clear old handles, while the Face, SearchVector and RefFrame
        /// builders clear them themselves. Part and None store the new value without redrawing.
        /// </summary>
        public Matrix4 Position
        {
            get
            {
                return _Position;
            }
            set
            {
                _Position = value;
                switch (_Type)
                {
                    case (int)(eType.Tool):
                        ModifyToolPosition();
                        break;
                    case (int)(eType.Sphere):
                        RemoveTempGraphic();
                        CreateSphere();
                        break;
                    case (int)(eType.Face):
                        CreateArrow(_ColorIndex);
                        break;
                    case (int)(eType.SearchVector):
                        CreateSearchVector(_ColorIndex);
                        break;
                    case (int)(eType.RefFrame):
                        CreateRefFrame();
                        break;
                }
            }
        }

        /// <summary>
        /// Write-only; shows or hides each existing shape and crosshair handle without removing it,
        /// and does nothing once the control is gone.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (m_GraphicControl != null)
                {
                    for (int i = 0; i < m_TempGraphicObjs.Length; i++)
                    {
                        if (m_TempGraphicObjs[i] != null)
                        {
                            m_TempGraphicObjs[i].Visible = value;
                        }
                    }
                    for (int i = 0; i < m_TempGraphicCrossHair.Length; i++)
                    {
                        if (m_TempGraphicCrossHair[i] != null)
                        {
                            m_TempGraphicCrossHair[i].Visible = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turning it on draws a crosshair with half-length _ObjSize for a sphere and 0.003 for
        /// tool, face and search-vector indicators. RefFrame and Part types store the flag but draw
        /// nothing. Turning it off removes any crosshair.
        /// </summary>
        public bool ShowCrossHair
        {
            get
            {
                return _ShowCrossHair;
            }
            set
            {
                _ShowCrossHair = value;

                if (_ShowCrossHair)
                {
                    switch (_Type)
                    {
                        case (int)(eType.Sphere):
                            CreateSphereCrossHair(_ObjSize);
                            break;
                        case (int)(eType.Tool):
                        case (int)(eType.Face):
                        case (int)(eType.SearchVector):
                            CreateSphereCrossHair(0.003);
                            break;
                    }
                }
                else
                {
                    RemoveCrosshair();
                }
            }
        }

        /// <summary>
        /// Uses the same redraw dispatch as Position. For a tool only the part poses are recomputed
        /// from the new size; the cone, cylinder and box keep the dimensions they were drawn with.
        /// </summary>
        public double ObjectSize
        {
            get
            {
                return _ObjSize;
            }
            set
            {
                _ObjSize = value;

                switch (_Type)
                {
                    case (int)(eType.Tool):
                        ModifyToolPosition();
                        break;
                    case (int)(eType.Sphere):
                        RemoveTempGraphic();
                        CreateSphere();
                        break;
                    case (int)(eType.Face):
                        CreateArrow(_ColorIndex);
                        break;
                    case (int)(eType.SearchVector):
                        CreateSearchVector(_ColorIndex);
                        break;
                    case (int)(eType.RefFrame):
                        CreateRefFrame();
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the stored color index; any value outside 0 to 10 gives Yellow.
        /// </summary>
        public System.Drawing.Color ObjectColor
        {
            get
            {
                return ColorByIndex(_ColorIndex);
            }
        }

        /// <summary>
        /// Takes shape and crosshair out of the view but keeps the control reference and event
        /// subscriptions, so later setters can draw again.
        /// </summary>
        public void Remove()
        {
            RemoveTempGraphic();
            RemoveCrosshair();
        }

        /// <summary>
        /// Builds a Part indicator with identity pose, whose constructor draws nothing, and then
        /// draws the edge arrow. The width is stored as the object size, but the arrow sizing in
        /// CreateFromEdge does not read it.
        /// </summary>
        public static IndicatorObject CreateIndicatorFromEdge(Edge edge, bool reversed, double width, int edgeColorIndex)
        {
            IndicatorObject io = new IndicatorObject((int)(IndicatorObject.eType.Part), false, Matrix4.Identity, width, edgeColorIndex);
            io.CreateFromEdge(edge, reversed);
            return io;
        }

        /// <summary>
        /// Nulls each slot after removing it, so a repeated call removes nothing twice. Any
        /// exception from the control is logged and swallowed, and the remaining slots are left as
        /// they are.
        /// </summary>
        void RemoveTempGraphic()
        {
            try
            {
                if (null != m_GraphicControl)
                {
                    for (int i = 0; i < m_TempGraphicObjs.Length; i++)
                    {
                        if (null != m_TempGraphicObjs[i])
                        {
                            m_GraphicControl.TemporaryGraphics.Remove(m_TempGraphicObjs[i]);
                            m_TempGraphicObjs[i] = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                Helper.OutputLogDebug(LogMessageSeverity.Error, "IndicatorObject - RemoveTempGraphic catch");
            }
        }

        /// <summary>
        /// Follows the same pattern as RemoveTempGraphic for the crosshair array, and shares its
        /// log text.
        /// </summary>
        void RemoveCrosshair()
        {
            try
            {
                if (null != m_GraphicControl)
                {
                    for (int i = 0; i < m_TempGraphicCrossHair.Length; i++)
                    {
                        if (null != m_TempGraphicCrossHair[i])
                        {
                            m_GraphicControl.TemporaryGraphics.Remove(m_TempGraphicCrossHair[i]);
                            m_TempGraphicCrossHair[i] = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                Helper.OutputLogDebug(LogMessageSeverity.Error, "IndicatorObject - RemoveTempGraphic catch");
            }
        }


        /// <summary>
        /// Old graphics are cleared before the null checks, so a null edge or a missing control
        /// still leaves the indicator empty.
        /// </summary>
        void CreateFromEdge(Edge edge, bool reversed)
        {
            RemoveTempGraphic();
            RemoveCrosshair();

            if (null == edge || null == m_GraphicControl)
            {
                return;
            }

            m_TempGraphicObjs = new TemporaryGraphic[1];

            ParameterRange range = new ParameterRange();
            edge.GetParameterRange(ref range);

            double st = range.Start;
            // Takes the first tenth of the edge's parameter range, or the last tenth when
            // reversed: a range of 0 to 2 gives 0 to 0.2, or 2 to 1.8.
            double ed = (range.End - range.Start) * 0.1 + range.Start;
            if (reversed)
            {
                st = range.End;
                ed = range.End + (range.Start - range.End) * 0.1;
            }

            Vector3 vStart = edge.GetPointAtParameter(st);
            Vector3 vEnd = edge.GetPointAtParameter(ed);
            double dist = vStart.Distance(vEnd);
            // A zero-length stretch draws nothing and leaves the single slot null.
            if (dist > 0)
            {
                double tipLength = 0.005;
                double coneLength = 2.5;

                // Traced: a dist of 0.004 gives tip 0.002 and cone 0.01, and the floors below
                // raise these to 0.005 and 2.5.
                if (dist < 0.01)
                {
                    tipLength = dist / 2;
                    coneLength = 5 * tipLength;
                }
                if (tipLength <= 0.005)
                {
                    tipLength = 0.005;
                }
                if (coneLength <= 2.5)
                {
                    coneLength = 2.5;
                }

                // Edge points come in the body's own frame; the body's global matrix maps them
                // into the global frame for drawing.
                vStart = vStart.TransformPoint(edge.Body.Transform.GlobalMatrix, Matrix4.Identity);
                vEnd = vEnd.TransformPoint(edge.Body.Transform.GlobalMatrix, Matrix4.Identity);

                System.Drawing.Color matColor = ColorByIndex(_ColorIndex);
                // Drawn with the interior point as first argument and the edge's start (or end,
                // when reversed) as second, in the indicator's color index.
                m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(vEnd, vStart, tipLength, coneLength,
                        matColor);
            }
        }

        /// <summary>
        /// Draws three translucent parts with alpha 150. The cone gets size/64 and size/8, the
        /// cylinder size/16 and three quarters of the size, and the box size/2 by size/8 by size/8
        /// in the next color index. For size 0.1 the cylinder's second value is 0.075 and the box
        /// is 0.05 by 0.0125 by 0.0125.
        /// </summary>
        void CreateTool()
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            m_TempGraphicObjs = new TemporaryGraphic[3];

            Matrix4[] m = new Matrix4[3];
            CalcToolObjPositions(ref _Position, ref m[0], ref m[1], ref m[2]);
            m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawCone(m[0], _ObjSize / 64.0, _ObjSize / 8.0, System.Drawing.Color.FromArgb(150, ColorByIndex(_ColorIndex)));
            m_TempGraphicObjs[1] = m_GraphicControl.TemporaryGraphics.DrawCylinder(m[1], _ObjSize / 16.0, _ObjSize - _ObjSize / 4.0, System.Drawing.Color.FromArgb(150, ColorByIndex(_ColorIndex)));
            m_TempGraphicObjs[2] = m_GraphicControl.TemporaryGraphics.DrawBox(m[2], new Vector3(_ObjSize / 2.0, _ObjSize / 8.0, _ObjSize / 8.0), System.Drawing.Color.FromArgb(150, ColorByIndex(_ColorIndex + 1)));

            if (_ShowCrossHair)
            {
                CreateSphereCrossHair(0.003);
            }
        }

        /// <summary>
        /// Reuses the handles from CreateTool and only sets their matrices, so it requires the
        /// three-slot array that CreateTool filled. The crosshair is redrawn at the new pose.
        /// </summary>
        void ModifyToolPosition()
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            Matrix4[] m = new Matrix4[3];
            CalcToolObjPositions(ref _Position, ref m[0], ref m[1], ref m[2]);
            for (int i = 0; i < m.Length; i++)
            {
                m_TempGraphicObjs[i].Matrix = m[i];
            }

            if (_ShowCrossHair)
            {
                CreateSphereCrossHair(0.003);
            }
        }

        /// <summary>
        /// The cone pose is the position pulled back size/8 along its z axis. The cylinder pose
        /// negates the y and z axes, a half turn about x that keeps the frame right-handed, then
        /// steps size/8 along that flipped z. The box pose goes a further three quarters of the
        /// size along it and size/16 back in y and in x.
        /// </summary>
        void CalcToolObjPositions(ref Matrix4 Position, ref Matrix4 m1, ref Matrix4 m2, ref Matrix4 m3)
        {
            m1 = Position;
            m1.TranslateLocal(0, 0, -_ObjSize / 8.0);

            m2 = Position;
            m2.y = Reverse(_Position.y);
            m2.z = Reverse(_Position.z);
            m2.TranslateLocal(0, 0, _ObjSize / 8.0);

            m3 = m2;
            m3.TranslateLocal(0, 0, _ObjSize - _ObjSize / 4.0);
            m3.TranslateLocal(0, -_ObjSize / 16, 0);
            m3.TranslateLocal(-_ObjSize / 16, 0, 0);
        }

        /// <summary>
        /// Draws a sphere centered on the pose's translation with _ObjSize as its size value. It
        /// does not remove old handles, so callers do that first.
        /// </summary>
        void CreateSphere()
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            m_TempGraphicObjs = new TemporaryGraphic[1];
            m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawSphere(_Position.Translation, _ObjSize, System.Drawing.Color.FromArgb(150, ColorByIndex(_ColorIndex)));
            if (_ShowCrossHair)
            {
                CreateSphereCrossHair(_ObjSize);
            }
        }
        /// <summary>
        /// Draws one arrow of length _ObjSize from the position along local x, y or z (index 0, 1,
        /// or anything else), colored red, green or blue, with its tip sized by ArrowTipLength.
        /// </summary>
        void CreateSearchVector(int VectorIndex)
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            RemoveTempGraphic();

            Matrix4 mpos = _Position;
            Matrix4 mori = _Position;

            m_TempGraphicObjs = new TemporaryGraphic[1];
            switch (VectorIndex)
            {
                case 0:
                    mpos.TranslateLocal(_ObjSize, 0, 0);
                    m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mori.Translation, mpos.Translation, ArrowTipLength(_ObjSize), 8.0, System.Drawing.Color.Red);
                    break;
                case 1:
                    mpos.TranslateLocal(0, _ObjSize, 0);
                    m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mori.Translation, mpos.Translation, ArrowTipLength(_ObjSize), 8.0, System.Drawing.Color.Green);
                    break;
                default:
                    mpos.TranslateLocal(0, 0, _ObjSize);
                    m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mori.Translation, mpos.Translation, ArrowTipLength(_ObjSize), 8.0, System.Drawing.Color.Blue);
                    break;
            }

            if (_ShowCrossHair)
            {
                CreateSphereCrossHair(0.003);
            }
        }

        /// <summary>
        /// Draws two arrows on an axis chosen as in CreateSearchVector. One runs from 8 times the
        /// size out on the positive axis into the position, and the other from the position a
        /// quarter of that onto the negative side. For size 0.002 these are 0.016 and 0.004 long,
        /// and both tips are 0.004.
        /// </summary>
        void CreateArrow(int VectorIndex)
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            RemoveTempGraphic();

            Matrix4 mori = _Position;
            Matrix4 mpos1 = _Position;
            Matrix4 mpos2 = _Position;

            m_TempGraphicObjs = new TemporaryGraphic[2];

            double arrowlen = 8.0 * _ObjSize;

            switch (VectorIndex)
            {
                case 0:
                    mpos1.TranslateLocal(arrowlen, 0, 0);
                    mpos2.TranslateLocal(-arrowlen / 4, 0, 0);
                    m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mpos1.Translation, mori.Translation, ArrowTipLength(arrowlen), 8.0, System.Drawing.Color.Red);
                    m_TempGraphicObjs[1] = m_GraphicControl.TemporaryGraphics.DrawArrow(mori.Translation, mpos2.Translation, ArrowTipLength(arrowlen), 8.0, System.Drawing.Color.Red);
                    break;
                case 1:
                    mpos1.TranslateLocal(0, arrowlen, 0);
                    mpos2.TranslateLocal(0, -arrowlen / 4, 0);
                    m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mpos1.Translation, mori.Translation, ArrowTipLength(arrowlen), 8.0, System.Drawing.Color.Green);
                    m_TempGraphicObjs[1] = m_GraphicControl.TemporaryGraphics.DrawArrow(mori.Translation, mpos2.Translation, ArrowTipLength(arrowlen), 8.0, System.Drawing.Color.Green);
                    break;
                default:
                    mpos1.TranslateLocal(0, 0, arrowlen);
                    mpos2.TranslateLocal(0, 0, -arrowlen / 4);
                    m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mpos1.Translation, mori.Translation, ArrowTipLength(arrowlen), 8.0, System.Drawing.Color.Blue);
                    m_TempGraphicObjs[1] = m_GraphicControl.TemporaryGraphics.DrawArrow(mori.Translation, mpos2.Translation, ArrowTipLength(arrowlen), 8.0, System.Drawing.Color.Blue);
                    break;
            }

            if (_ShowCrossHair)
            {
                CreateSphereCrossHair(_ObjSize);
            }
        }

        /// <summary>
        /// The tip is 0.004 or half the arrow's length, whichever is smaller: a length of 0.1 gives
        /// 0.004, and 0.006 gives 0.003.
        /// </summary>
        static double ArrowTipLength(double ArrowLength)
        {
            double length = 0.004;
            if (length > (ArrowLength) / 2)
            {
                length = (ArrowLength) / 2;
            }
            return length;
        }

        /// <summary>
        /// Draws three arrows of length _ObjSize, each passed the point on one local axis first and
        /// the origin second, in tomato, green and blue. The y arrow's tip is sized from half the
        /// length, so for size 0.006 the x and z tips are 0.003 and the y tip is 0.0015.
        /// </summary>
        void CreateRefFrame()
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            RemoveTempGraphic();

            m_TempGraphicObjs = new TemporaryGraphic[3];

            Matrix4 mori = _Position;
            Matrix4 mpos = _Position;

            mpos.TranslateLocal(_ObjSize, 0, 0);
            m_TempGraphicObjs[0] = m_GraphicControl.TemporaryGraphics.DrawArrow(mpos.Translation, mori.Translation, ArrowTipLength(_ObjSize), 8.0, System.Drawing.Color.Tomato);

            // Both copies are reset from _Position before each axis because TranslateLocal changed
            // mpos in place.
            mori = _Position;
            mpos = _Position;
            mpos.TranslateLocal(0, _ObjSize, 0);
            m_TempGraphicObjs[1] = m_GraphicControl.TemporaryGraphics.DrawArrow(mpos.Translation, mori.Translation, ArrowTipLength(_ObjSize / 2), 8.0, System.Drawing.Color.Green);

            mori = _Position;
            mpos = _Position;
            mpos.TranslateLocal(0, 0, _ObjSize);
            m_TempGraphicObjs[2] = m_GraphicControl.TemporaryGraphics.DrawArrow(mpos.Translation, mori.Translation, ArrowTipLength(_ObjSize), 8.0, System.Drawing.Color.Blue);
        }

        void CreateSphereCrossHair(double Size)
        {
            if (null == m_GraphicControl)
            {
                return;
            }
            RemoveCrosshair();

            m_TempGraphicCrossHair = new TemporaryGraphic[3];

            Matrix4 mori = _Position;
            Matrix4 mpos = _Position;

            mori.TranslateLocal(Size, 0, 0);
            mpos.TranslateLocal(-Size, 0, 0);
            m_TempGraphicCrossHair[0] = m_GraphicControl.TemporaryGraphics.DrawLine(mori.Translation, mpos.Translation, 4.0, System.Drawing.Color.White);

            mori = _Position;
            mpos = _Position;
            mori.TranslateLocal(0, Size, 0);
            mpos.TranslateLocal(0, -Size, 0);
            m_TempGraphicCrossHair[1] = m_GraphicControl.TemporaryGraphics.DrawLine(mori.Translation, mpos.Translation, 4.0, System.Drawing.Color.White);

            mori = _Position;
            mpos = _Position;
            mori.TranslateLocal(0, 0, Size);
            mpos.TranslateLocal(0, 0, -Size);
            m_TempGraphicCrossHair[2] = m_GraphicControl.TemporaryGraphics.DrawLine(mori.Translation, mpos.Translation, 4.0, System.Drawing.Color.White);
        }

        /// <summary>
        /// Negates the direction part and keeps w; used to flip a matrix axis.
        /// </summary>
        static Vector4 Reverse(Vector4 v)
        {
            return new Vector4(-v.x, -v.y, -v.z, v.w);
        }

        /// <summary>
        /// Maps indices 0 to 10 to fixed colors, where 3 and 8 both give Green. Any other index,
        /// negative ones included, falls back to Yellow.
        /// </summary>
        static System.Drawing.Color ColorByIndex(int Index)
        {
            switch (Index)
            {
                case 0: return System.Drawing.Color.Yellow;
                case 1: return System.Drawing.Color.Tan;
                case 2: return System.Drawing.Color.Cyan;
                case 3: return System.Drawing.Color.Green;
                case 4: return System.Drawing.Color.YellowGreen;
                case 5: return System.Drawing.Color.Blue;
                case 6: return System.Drawing.Color.DarkBlue;
                case 7: return System.Drawing.Color.LightGreen;
                case 8: return System.Drawing.Color.Green;
                case 9: return System.Drawing.Color.Tomato;
                case 10: return System.Drawing.Color.White;
                default: return System.Drawing.Color.Yellow;
            }
        }

        /// <summary>
        /// Only drops the reference. The handles stay in the arrays, but later removals skip them
        /// because the control is null.
        /// </summary>
        void m_GraphicControl_Disposed(object sender, EventArgs e)
        {
            m_GraphicControl = null;
        }
    }
}
