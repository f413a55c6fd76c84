/*
 * Collects helpers for a RobotStudio add-in. They find tool windows by id prefix and normalise
 * RAPID string literals. They also draw temporary indicator graphics: a tool mesh, a frame, labels
 * and pick circles coloured by reachability. Further helpers draw wire paths as labelled cable
 * graphics with a running total length, and hold a serializable list of path process templates.
 * IndicatorTool and ProcessPathVisualizerList own the TemporaryGraphic objects they create and
 * delete them in Clear, so callers must call Clear or Dispose to remove them from the view.
 * IndicatorTool's timer only raises a flag, and the caller must poll ClearAfterDelay to act on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.Math;
using System.Drawing;
using DRAVEVIO.Robotics.ProcessPac;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using Forms = System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    #region Class RsWindowHelper
    //-------------------------------------------------------
    //---------------------- Class RsWindowHelper -----------
    //-------------------------------------------------------
    public static class RsWindowHelper
    {
        /// <summary>
        /// Returns a ToolWindow instance of the toolwindow with ToolWindowId
        /// </summary>
        /// <param name="ToolWindowId">ToolWindowId</param>
        /// <returns>Returns the toolwindow if it is found else null</returns>
        public static ToolWindow GetToolWindow(string ToolWindowId)
        {
            // Stays null if no window matches or if the scan throws before a match; any exception
            // ends the scan and the value found so far is returned.
            ToolWindow tw = null;
            try {
                for (int i = 0; i < UIEnvironment.Windows.Count; i++) {
                    if (UIEnvironment.Windows[i] != null && UIEnvironment.Windows[i] is ToolWindow && UIEnvironment.Windows[i].Id != null) {
                        // Matching is a case-sensitive prefix test on the id text, so several
                        // windows can match one ToolWindowId.
                        if (UIEnvironment.Windows[i].Id.ToString().StartsWith(ToolWindowId)) {
                            tw = (ToolWindow)UIEnvironment.Windows[i];
                            // Each match overwrites tw, but the loop stops at the first docked
                            // match. The result is therefore the first docked match, else the last
                            // undocked match, else null.
                            if (tw.Docked)
                                break;
                        }
                    }
                }
            } catch {
                // no handling
            }
            return tw;
        }

       public static ToolWindow GetWindowDockedAtTheBottom (string ToolWindowId)
        {
            // Same scan as GetToolWindow, except a window whose id is exactly "Output" also counts
            // as a match. The first docked window among the prefix matches and Output is returned,
            // else the last match found, else null.
            ToolWindow tw = null;
            try
            {
                for (int i = 0; i < UIEnvironment.Windows.Count; i++)
                {
                    if (UIEnvironment.Windows[i] != null && UIEnvironment.Windows[i] is ToolWindow && UIEnvironment.Windows[i].Id != null)
                    {
                        String ID = UIEnvironment.Windows[i].Id.ToString();
                        if (UIEnvironment.Windows[i].Id.ToString().StartsWith(ToolWindowId) | UIEnvironment.Windows[i].Id.ToString() == "Output")
                        {
                            tw = (ToolWindow)UIEnvironment.Windows[i];
                            if (tw.Docked)
                            { 
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // no handling
            }
            return tw;
        }

       

    }
    #endregion


    #region Class StringHelper
    //-------------------------------------------------------
    //---------------------- Class StringHelper -------------
    //-------------------------------------------------------
    public static class StringHelper
    {
        public static bool IsRapidString(String Value)
        {
            // Value must not be null, since Length is read directly; an empty string returns
            // false.
            bool returnValue = false;
            string TempString = String.Empty;

            if (Value.Length > 0) {
                Char Double_quote = '"';
                string TestString = Value.Trim();
                // After trimming, the first character must be a double quote and the last
                // character must also be one. Example: "  \"abc\" " passes, "abc\"" fails. A lone
                // quote character satisfies both checks because it is both the first and the last
                // character.
                if (TestString.IndexOf(Double_quote) == 0 &&
                    TestString.IndexOf(Double_quote, TestString.Length - 1) == (TestString.Length - 1)) {
                    returnValue = true;
                }
            }
            return returnValue;
        }
        public static string RapidStringValue(string Value)
        {
            // Empty input gives an empty string rather than a pair of quotes.
            return RapidStringValue(Value, false);
        }

        public static string RapidStringValue(string Value, bool IfEmptyReturnQuotes)
        {
            // Value must not be null, because GetNumberOfQuotes reads its Length.
            string returnValue = Value;

            bool EvenNumberOfQuotes;
            int NumberOfQuotes = GetNumberOfQuotes(returnValue, out EvenNumberOfQuotes);
            // A non-zero even count of quotes means the text is taken as already quoted and
            // returned unchanged. Example: "\"abc\"" has 2 quotes and is kept as it is.
            if (NumberOfQuotes > 0 && EvenNumberOfQuotes == true) {
                return returnValue;
            }

            // Text with an opening parenthesis before a closing one is taken as a function call
            // expression and returned unquoted. Example: "StrPart(s,1,2)".
            if (IsFunctionUsed(returnValue)) {
                return returnValue;
            }

            returnValue = String.Empty;

            // Odd or zero quote counts fall through to here. Surrounding whitespace and any run of
            // leading or trailing quotes are removed before the text is wrapped again. Example:
            // "\"abc" (1 quote) becomes "abc" and is then returned as "\"abc\"".
            string TempString = RemoveDoubleQuotes(Value);

            if (TempString.Length > 0) {
                Char Double_quote = '"';
                // Text longer than 80 characters keeps only its first 79 characters. Example: 100
                // characters become 79 plus two quotes, 81 in all. Text of exactly 80 stays whole,
                // giving 82.
                if (TempString.Length > 80) { //Is allowed to be 82 BUT !
                    returnValue = Double_quote.ToString() + TempString.Remove(79) + Double_quote.ToString();
                }
                else {
                    returnValue = Double_quote.ToString() + TempString + Double_quote.ToString();
                }

            }
            else {
                // Without this flag an empty or all-quote input returns an empty string.
                if (IfEmptyReturnQuotes) { // Make sure we return "" if empty string
                    StringBuilder sb = new StringBuilder();
                    sb.Append('"', 2);
                    returnValue = sb.ToString();
                }
            }
            return returnValue;
        }

        private static int GetNumberOfQuotes(string InString, out bool EvenNumberOfQuotes)
        {
            char chr = '"';
            int ReturnValue = 0;
            // The flag starts true and flips on each quote, so zero quotes also reports even;
            // callers must check the count as well.
            EvenNumberOfQuotes = true;

            for (int i = 0; i < InString.Length; i++) {
                if (InString[i] == chr) {
                    ReturnValue++;
                    EvenNumberOfQuotes = !EvenNumberOfQuotes;
                }
            }
            return ReturnValue;
        }

        private static bool IsFunctionUsed(string InString)
        {
            char Opening_Parenthesis = '(';
            char Closing_Parenthesis = ')';
            // Once a closing parenthesis has been seen, no later opening one is recorded. The
            // result is true only if some '(' occurs before some ')'. Example: "a(b)" gives true
            // and ")(" gives false.
            bool Opening_Found = false;
            bool Closing_Found = false;

            for (int i = 0; i < InString.Length; i++) {
                char chr = InString[i];
                if (InString[i] == Opening_Parenthesis && !Closing_Found) {
                    Opening_Found = true;
                }
                else if (InString[i] == Closing_Parenthesis && Opening_Found) {
                    Closing_Found = true;
                }
            }
            return Opening_Found && Closing_Found;
        }

        public static string RemoveDoubleQuotes(string Value)
        {
            string returnValue = string.Empty;

            if (Value.Length > 0) {
                Char Double_quote = '"';
                // Only outer quotes are removed, and whitespace inside them is kept. Example: "
                // \" a \" " becomes " a ". An inner quote such as in a\"b stays. Value must not be
                // null.
                returnValue = Value.Trim().Trim(Double_quote);
            }
            return returnValue;
        }

    }
    #endregion


    #region Class MoveIndicatorTool
    //-------------------------------------------------------
    //---------------------- Class IndicatorTool -------------
    //-------------------------------------------------------

    public class IndicatorTool : IDisposable
    {


        #region Class Local --    IndicatorTool Declarations
        /// <summary>
        /// Every TemporaryGraphic field is either null or a live graphic owned by this instance.
        /// Clear deletes each one and resets it to null.
        /// </summary>
        private TemporaryGraphic _tgInformationText = null;
        private TemporaryGraphic _TempGraphicTempTool = null;
        private TemporaryGraphic _TempGraphicJointTarget = null;
        private TemporaryGraphic _PickLocation = null;
        private TemporaryGraphic _PickNegativeArrow = null;
        /// <summary>
        /// Interval is 5000 ms. AutoReset stays at its default, so once started the timer keeps
        /// raising Elapsed until Clear stops it.
        /// </summary>
        private System.Timers.Timer _Timer = new System.Timers.Timer(5000);
        /// <summary>
        /// Set from the timer thread and read by ClearAfterDelay; the graphics are only removed
        /// when the caller polls that method.
        /// </summary>
        private bool _ClearObjects = false;
        private float _FontSize = 14f;
        private Mesh _ToolIndicatorMesh = null;
        /// <summary>
        /// Length in model units used to offset the label from the mesh and, scaled by 0.75, as the
        /// axis length of the joint target frame.
        /// </summary>
        private double _IndicatorSize = 0.1;
        /// <summary>
        /// Colour the mesh material currently has. Show compares against it to decide whether the
        /// mesh must be recoloured and redrawn.
        /// </summary>
        private Color _PresentColor = Color.FromArgb(175, Color.White);

        #endregion




        #region Public Methods.


        public IndicatorTool()
        {
            // The mesh is loaded once per instance. If loading fails it stays null, and every Show
            // method then returns without drawing.
            _ToolIndicatorMesh = LoadModelMesh(GetTempIndicatorFileName(), 175, _PresentColor);
            _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
        }

        /// <summary>
        /// Creates new instance of Indicator tool
        /// </summary>
        /// <param name="Stn"></param>
        /// <param name="ToolIndicatorPartName"></param>
        /// <param name="IndicatorSize"></param>
        public IndicatorTool(Station Stn, string ToolIndicatorPartName, double IndicatorSize)
        {
            // Only IndicatorSize is stored from the arguments; the station and part name play no
            // part in building the indicator.
            _IndicatorSize = IndicatorSize;
            _ToolIndicatorMesh = LoadModelMesh(GetTempIndicatorFileName(), 175, _PresentColor);
            _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
        }


        /// <summary>
        /// Creates new instance of Indicator tool
        /// </summary>
        /// <param name="Stn"></param>
        /// <param name="ToolIndicatorPartName"></param>
        /// <param name="IndicatorSize"></param>
        public IndicatorTool(Station Stn, string ToolIndicatorPartName, double IndicatorSize, bool VR_Mode)
        {
            // VR mode only lowers the label font size from 14 to 9.
            if (VR_Mode)
                _FontSize = 9;

            _IndicatorSize = IndicatorSize;
            _ToolIndicatorMesh = LoadModelMesh(GetTempIndicatorFileName(), 175, _PresentColor);
            _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
        }


        private static string GetTempIndicatorFileName()
        {
            // The mesh variant is chosen from the current graphics frame size option, compared
            // against this threshold.
            double ZoomFactorCritical = 0.015; // This value, based on my estimate is at what Zoom Factor the shape is almost touching the screen
            double ZoomFactor = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");
            // Below the threshold gives 1, above it gives 3, and exactly equal keeps 2. Example: a
            // frame size of 0.01 selects "ArcTempIndicator_1.rsgfx".
            int Size = ZoomFactor < ZoomFactorCritical ? 1 : 2;   // Start with the FrameSizeNormal ArcTempIndicator
            if (ZoomFactor > ZoomFactorCritical) Size = 3;

            string FileName = "ArcTempIndicator_" + Size + ".rsgfx";

            return FileName;
        }

        private static Mesh LoadModelMesh(string FileName, int Alpha, Color Color)
        {
            // Load graphics file
            try {
                // The Models folder is looked up beside the parent of the folder holding the
                // executing assembly.
                string filePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)) + "\\Models\\", FileName);

                Mesh mesh = Mesh.Load(filePath);

                // Set lighting.
                Material material = new Material(Color.FromArgb(Alpha, Color));
                // Applies a single material with the given alpha to the whole shape; -1 together
                // with the All filter is passed so the effect covers it all.
                mesh.Shape.SetEffect(-1, GfxMaterialFilter.All, material);
                return mesh;
            }
            catch {
                // you cannot load a Mesh when the program is running native on a  RobotControl.
            }
            // A null mesh disables every Show method of the instance; the failure itself is not
            // reported.
            return null;
        }



        /// <summary>
        /// Free any temporary resources owned by this object.
        /// </summary>
        public void Dispose()
        {
            try {
                // Clear stops the timer and deletes all graphics. Unsubscribing with a new
                // delegate of the same target and method removes the handler added in the
                // constructor.
                Clear();
                _ToolIndicatorMesh = null;
                _Timer.Elapsed -= new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
            }
            catch {
                // ignore exceptions
            }
        }

        public bool ClearAfterDelay()
        {
            // Intended to be polled by the owner. It returns true only once per timer period, when
            // it actually cleared the graphics, because Clear resets the flag.
            if (_ClearObjects) {
                Clear();
                return true;
            }
            return false;
        }

        private void _Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread pool thread, so it only raises a flag and leaves the graphics
            // untouched.
            _ClearObjects = true;
        }

        /// <summary>
        /// Cleans up Temporary Graphic objects
        /// </summary>
        public void Clear()
        {
            // Resets the flag and stops the timer first. This way a pending timeout cannot clear
            // graphics drawn after this call, and the reachability Show is allowed to draw again.
            _ClearObjects = false;
            if (_Timer.Enabled == true)
                _Timer.Stop();
            try {
                if (_TempGraphicTempTool != null)
                    _TempGraphicTempTool.Delete();
                if (_tgInformationText != null)
                    _tgInformationText.Delete();
                if (_TempGraphicJointTarget != null)
                    _TempGraphicJointTarget.Delete();
                if (_PickLocation != null)
                    _PickLocation.Delete();
                if (_PickNegativeArrow != null)
                    _PickNegativeArrow.Delete();
            }
            catch {
                // ignore exceptions
            }

            // The references are nulled even if a Delete threw, so the next Show draws fresh
            // graphics instead of reusing a broken one.
            _TempGraphicTempTool = null;
            _tgInformationText = null;
            _TempGraphicJointTarget = null;
            _PickLocation = null;
            _PickNegativeArrow = null;
        }

        /// <summary>
        /// Show temporary reachability tool for RsTarget object
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="Color"></param>
        public void Show(RsTarget Target, Color Color, string InformationText, bool EnableTimer)
        {
            if (Target != null) {
                // Uses the global matrix, so the indicator is placed in world coordinates whatever
                // the target's parent frame.
                Matrix4 posRelative = Target.Transform.GlobalMatrix;

                Show(posRelative, Color, InformationText, EnableTimer);
            }
        }

        public void ShowJointTarget(Matrix4 Location, string InformationText, bool EnableTimer)
        {
            // Needs the mesh only as a sign that graphics can be drawn; the joint target itself is
            // shown as a coordinate frame, not the mesh.
            if (_ToolIndicatorMesh == null)
                return;
            try {
                if (_Timer.Enabled == true)
                    _Timer.Stop();
                Clear();

                // Example: with IndicatorSize 0.1 the frame axes are 0.075 long.
                double axisSize = _IndicatorSize * 0.75;

                TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();
                _TempGraphicJointTarget = tgc.DrawFrame(Location, axisSize, 3);

                if (InformationText.Length > 0) {
                    // The label sits at the tip of the frame's x axis: origin plus x direction
                    // times axisSize.
                    Vector3 Loaction = Location.Translation.Add(new Vector3(Location.x).Multiply(axisSize));
                    _tgInformationText = tgc.DrawText(Loaction, InformationText, _FontSize, Color.LightCyan, Color.Black);
                }

                // With the timer enabled, the frame and label are removed only when
                // ClearAfterDelay is polled after 5 seconds.
                if (EnableTimer == true)
                    _Timer.Start();
            }
            catch {
            }
        }


        /// <summary>
        /// Show temporary reachability tool for Matrix4 coordinates
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="Color"></param>
        public void Show(Matrix4 Location, Color Color, string InformationText, bool EnableTimer)
        {
            // Unlike the reachability overload, this one redraws even while the timer runs,
            // because it stops the timer itself.
            if (_ToolIndicatorMesh == null)
                return;
            try {

                // The joint target frame is deleted so it is not shown together with the mesh
                // indicator.
                if (_TempGraphicJointTarget != null)
                    _TempGraphicJointTarget.Delete();

                if (_Timer.Enabled == true)
                    _Timer.Stop();

                if (Color != _PresentColor) {
                    _PresentColor = Color;

                    // A colour change deletes all graphics before recolouring the shared mesh.
                    // This leaves _TempGraphicTempTool null, so the mesh is drawn anew below with
                    // the new material.
                    Clear();

                    Material material = new Material(Color.FromArgb(175, Color));
                    _ToolIndicatorMesh.Shape.SetEffect(-1, GfxMaterialFilter.All, material);

                }

                // With an unchanged colour the existing mesh graphic is only moved to the new
                // location, which avoids redrawing.
                if (_TempGraphicTempTool == null) {
                    TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();

                    _TempGraphicTempTool = tgc.DrawMesh(Location, _ToolIndicatorMesh);
                }
                else
                    _TempGraphicTempTool.Matrix = Location;

                if (_tgInformationText != null)
                    _tgInformationText.Delete();
                _tgInformationText = null;

                if (InformationText.Length > 0) {
                    // The label is placed IndicatorSize along the negative z direction of the
                    // location. Example: size 0.1 puts it 0.1 behind the origin along z.
                    Vector3 Loaction = Location.Translation.Add(new Vector3(Location.z).Multiply(-_IndicatorSize));
                    TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();
                    _tgInformationText = tgc.DrawText(Loaction, InformationText, _FontSize, Color.LightCyan, Color.Black);
                }

                // Without EnableTimer the graphics stay until Clear or Dispose is called.
                if (EnableTimer == true)
                    _Timer.Start();
            }
            catch {
                // ignore exceptions
            }
        }

        public void Show(Matrix4 Location, ReachabilityState result, string InformationText, bool EnableTimer)
        {
            // Shows no pick circle; the zero vector is only passed to fill the parameter.
            Show(Location, result, InformationText, EnableTimer, false, new Vector3());
        }
        /// <summary>
        /// Show temporary reachability tool for Matrix4 coordinates
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="Color"></param>
        public void Show(Matrix4 Location, ReachabilityState result, string InformationText, bool EnableTimer, bool ShowPickLocation, Vector3 PathVector)
        {
            if (_ToolIndicatorMesh == null)
                return;

            // While a timed display is active this call is ignored. Since the timer keeps running
            // after it elapses, drawing resumes only after Clear, for example through
            // ClearAfterDelay, stops it.
            if (_Timer.Enabled == true)
                return;

            try {
                if (_PickLocation != null) {
                    _PickLocation.Delete();
                    _PickLocation = null;
                }

                if (_PickNegativeArrow != null) {
                    _PickNegativeArrow.Delete();
                    _PickNegativeArrow = null;
                }


                // The pick circle's frame is built from the location's origin, its z direction and
                // the origin offset by PathVector, with a radius of 0.0075 and a semi-transparent
                // yellow.
                if (ShowPickLocation == true) {
                    Matrix4 TransPose = Matrix4.FromTwoPointXZ(Location.Translation, Location.Translation.Add(new Vector3(Location.z)), Location.Translation.Add(PathVector));
                    TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();
                    _PickLocation = tgc.DrawSurfaceCircle(TransPose, 0.0075, System.Drawing.Color.FromArgb(100, System.Drawing.Color.Yellow));
                }
                Color Color = Color.FromArgb(175, Color.Yellow);

                // Out maps to white, Near to red, and Reachable or SignularityNear to yellow. Any
                // other state falls back to white. All colours use alpha 175 so they compare equal
                // to _PresentColor.
                switch (result) {
                    case ReachabilityState.Out:
                        Color = Color.FromArgb(175, Color.White);
                        break;
                    case ReachabilityState.Near:
                        Color = Color.FromArgb(175, Color.Red);
                        break;
                    case ReachabilityState.Reachable:
                        Color = Color.FromArgb(175, Color.Yellow);
                        break;
                    case ReachabilityState.SignularityNear:
                        Color = Color.FromArgb(175, Color.Yellow);
                        break;
                    default:
                        Color = Color.FromArgb(175, Color.White);
                        break;
                }

                if (_Timer.Enabled == true)
                    _Timer.Stop();

                // Same recolour-then-redraw sequence as the colour overload. Clear here also
                // deletes the pick circle drawn just above, so a pick circle only survives when
                // the colour is unchanged.
                if (Color != _PresentColor) {
                    _PresentColor = Color;

                    Clear();

                    Material material = new Material(Color.FromArgb(175, Color));
                    _ToolIndicatorMesh.Shape.SetEffect(-1, GfxMaterialFilter.All, material);

                }

                // Existing mesh graphics are moved rather than redrawn to keep repeated preview
                // updates cheap.
                if (_TempGraphicTempTool == null) {
                    TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();
                    _TempGraphicTempTool = tgc.DrawMesh(Location, _ToolIndicatorMesh);
                }
                else
                    _TempGraphicTempTool.Matrix = Location;

                if (_tgInformationText != null)
                    _tgInformationText.Delete();

                _tgInformationText = null;
                if (InformationText.Length > 0) {
                    Vector3 Loaction = Location.Translation.Add(new Vector3(Location.z).Multiply(-_IndicatorSize));
                    TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();
                    _tgInformationText = tgc.DrawText(Loaction, InformationText, _FontSize, Color.LightCyan, Color.Black);
                }

                // Starting the timer here makes later reachability calls return early until the
                // graphics are cleared.
                if (EnableTimer == true)
                    _Timer.Start();
            }
            catch {
                // ignore exceptions
            }
        }
        #endregion
    }
    #endregion


    #region Class ProcessPathVisualizerList
    ///---------------------------------------------
    /// --------------- Class ProcessPathVisualizerList ---------
    ///---------------------------------------------

    public class ProcessPathVisualizerList : IDisposable
    {

        /// <summary>
        /// Every graphic drawn for the shown wires, owned by this instance and deleted in Clear.
        /// </summary>
        private readonly List<TemporaryGraphic> _TempGraphicList = new List<TemporaryGraphic>();
        /// <summary>
        /// One label line per drawn wire, in drawing order, read through WireDescriptions.
        /// </summary>
        private List<String> _WireDescriptions = new List<string>();
        private float _FontSize = 9f;
        /// <summary>
        /// Sum of drawn wire lengths in model units (metres); WireDescriptions multiplies it by
        /// 1000 to show millimetres.
        /// </summary>
        public Double TotalLength { get; set; }
        /// <summary>
        /// Set only by the font size constructor. When true, labels use _FontSize with colours, and
        /// start circles and cable radii are doubled.
        /// </summary>
        private bool VrMode;

        public ProcessPathVisualizerList()
        {

        }

        /// <summary>
        /// Selecting a font size also switches the instance to VR drawing mode.
        /// </summary>
        public ProcessPathVisualizerList(float FontSize)
        {
            _FontSize = FontSize;
            VrMode = true;
        }
        public void Dispose()
        {
            Clear();
        }

        public void Clear()
        {
            try {
                // Resets the length and descriptions as well as the graphics, so every Show method
                // that calls Clear starts a fresh tally.
                TotalLength = 0;
                _WireDescriptions.Clear();
                foreach (var t in _TempGraphicList) {
                    t.Delete();
                }
                _TempGraphicList.Clear();
            }
            catch {
                // ignore exceptions
            }
        }

        public int TempGraphicListCount()
        {
            return _TempGraphicList.Count;
        }

        public String WireDescriptions
        {
            get {
                // Each description ends with CRLF and a total line follows. Example: TotalLength
                // 0.2534 gives "   Total Length: 253.4 mm".
                String Description = "";
                for (int i = 0; i < _WireDescriptions.Count; i++) {
                    Description += _WireDescriptions[i] + "\r\n";
                }
                double TotalLength = this.TotalLength * 1000;
                Description += "   Total Length: " + TotalLength.ToString("0.0") + " mm";
                return Description;
            }

        }


        public void Show(bool ShowALL)
        {
            // ShowALL false skips wires whose part already has process section data.
            Clear();
            TagAllVisibleWires(this, ShowALL);
        }

        public void ShowMarkup(GraphicComponentGroup Markup, bool ShowALL)
        {
            Clear();
            // Only Parts directly in the group with a base plate search side defined are drawn;
            // other components are skipped.
            if (Markup != null) {
                foreach (GraphicComponent g in Markup.GraphicComponents) {
                    if (g is Part) {
                        Part part = (Part)g;
                        if (part.BasePlateSearchSideDefined()) {
                            ShowWirePartTempGraphic(this, part, ShowALL);
                        }
                    }
                }
            }

        }

        public void ShowWire(Wire wire)
        {
            Clear();
            // The wire is drawn through its owning Part, so only that part's first wire is drawn,
            // which may differ from the wire passed in.
            Part WirePart = wire.GetInternalParentOfType<Part>();
            ShowWirePartTempGraphic(this, WirePart, true);
        }


        public void ShowWire(Part WirePart)
        {
            Clear();
            ShowWirePartTempGraphic(this, WirePart, true);
        }


        public void ShowWires(Part WirePart)
        {
            // ShowWires, ShowVisibleWires and AddWire do not call Clear, so they add to what is
            // already shown and keep summing TotalLength.
            ShowWirePartTempGraphic(this, WirePart, true);
        }

        public void ShowVisibleWires(Part WirePart)
        {
            ShowWirePartTempGraphic(this, WirePart, false);
        }

        public void AddWire(Part WirePart)
        {
            ShowWirePartTempGraphic(this, WirePart, true);
        }

        private static void TagAllVisibleWires(ProcessPathVisualizerList WireList, bool ShowALL)
        {
            try {
                // The active project must be a Station; otherwise the cast throws, is swallowed
                // and nothing is drawn.
                Station stn = (Station)Project.ActiveProject;
                ProcessPacHelper.GetTemporaryGraphicCollection();
                // Each part is drawn on its own. A failure inside one part is caught in
                // ShowWirePartTempGraphic and does not stop the loop.
                foreach (Part part in stn.FindGraphicComponentsByType(typeof(Part))) {
                    ShowWirePartTempGraphic(WireList, part, ShowALL);
                }
            }
            catch {
                // ignore exceptions
            }
        }

        private static bool IsPartVisible(Part part)
        {
            // A hidden part is never drawn, whatever its parents.
            bool Visible = part.Visible;
            if (!Visible)
                return Visible;

            // check parent groups
            foreach (var p in ((ProjectObject)part).GetAllParents(false)) {
                // Each parent whose type display name is "Group" overwrites the result, so the
                // value returned is the visibility of the last such group in the order
                // GetAllParents yields.
                if (p.TypeDisplayName == "Group") {
                    Visible = ((GraphicComponent)p).Visible;
                }
            }
            return Visible;
        }

        private static void ShowWirePartTempGraphic(ProcessPathVisualizerList WireList, Part WirePart, bool ShowALL)
        {
            // check and get created paths 
            PathGenerator pathGenerator = MoveToHelper.GetDefaultPathGenerator(0.2, 0.00001, 0.0002);


            // The path generator is created before this block and always cleared in finally, even
            // when drawing fails or is skipped.
            try {
                // Only the first wire of the first body is drawn; parts without bodies or wires
                // are skipped.
                if (IsPartVisible(WirePart) && WirePart.Bodies.Count > 0 && WirePart.Bodies[0].Wires.Count > 0) {

                    Wire wire = WirePart.Bodies[0].Wires[0];

                    bool WireHasProcessData = Helper.IsProsessSectionAvailable(WirePart);

                    // Parts that already carry process data are drawn only when ShowALL is set;
                    // parts without it are always drawn.
                    if (!WireHasProcessData || ShowALL) {

                        pathGenerator.AddWire(wire);

                        // The path is flipped only for a single reversed coedge, so it follows
                        // that coedge's direction.
                        if (wire.Coedges[0].Reversed && wire.Coedges.Count == 1)
                            pathGenerator.Reverse();

                        // Matrices and point types come from the same generation and share
                        // indexes; the loop below relies on Tipes[i] describing Preview[i].
                        pathGenerator.GenerateMatrices();
                        List<RsPointType> Tipes = pathGenerator.GetMatrixTypeInPath();

                        List<Matrix4> Preview = pathGenerator.GetMatrices();
                        pathGenerator.ClearPreview();

                        // At least two frames are needed, since a single frame gives no path to
                        // draw.
                        if (Preview.Count > 1) {
                            TemporaryGraphicCollection tgc = ProcessPacHelper.GetTemporaryGraphicCollection();

                            WireList.TotalLength += wire.Length;
                            double Length = wire.Length * 1000;
                            string BasePlatePostion = "";
                            Color Color = WireHasProcessData ? Color.LightGreen : Color.LightGray;
                            string TextAdd = WireHasProcessData ? " *" : "";

                            // A negative search side adds " R", a positive one adds " L", and zero
                            // adds nothing.
                            double SearchSide = WirePart.GetBasePlateSearchSide();
                            if (SearchSide < 0)
                                BasePlatePostion = " R";
                            else if (SearchSide > 0)
                                BasePlatePostion = " L";

                            // Example: part "W1" with a 0.1234 long wire, positive search side and
                            // process data gives "W1 123 mm L *".
                            string WireName = WirePart.Name + " " + Length.ToString("0") + " mm" + BasePlatePostion + TextAdd;
                            WireList._WireDescriptions.Add(WireName);
                            // The label is offset 0.002 along the first frame's y axis so it does
                            // not sit on the wire start.
                            Vector3 locateWireText = Preview[0].Translation.Add(new Vector3(Preview[0].y).Multiply(0.002));

                            if (WireList.VrMode)
                                WireList._TempGraphicList.Add(tgc.DrawText(locateWireText, WireName, WireList._FontSize, Color, Color.Black));
                            else
                                WireList._TempGraphicList.Add(tgc.DrawText(locateWireText, WireName));

                            Matrix4 TransPose = Matrix4.FromTwoPointXZ(Preview[0].Translation, Preview[0].Translation.Add(new Vector3(Preview[0].z)), Preview[0].Translation.Add(new Vector3(Preview[0].y)));
                            // Marks the path start with a red circle built from the first frame's
                            // origin, z and y directions, radius 0.008 in VR mode and 0.004
                            // otherwise.
                            double TubeRadius = WireList.VrMode ? 0.008 : 0.004;
                            WireList._TempGraphicList.Add(tgc.DrawSurfaceCircle(TransPose, TubeRadius, Color.FromArgb(100, Color.Red)));

                            List<Vector3> CablePoints = new List<Vector3>();

                            // Cable points are expressed relative to the first frame, so the start
                            // point becomes the origin and DrawCable is given that frame to place
                            // them.
                            Matrix4 ToCableFrame = Preview[0].Inverse();
                            CablePoints.Add(ToCableFrame.MultiplyPoint(Preview[0].Translation)); // Start point

                            // Used as the cable radius for drawing and as the tolerance for arc
                            // segmentation.
                            double FromToCartesiaCablePath = WireList.VrMode ? 0.004 : 0.002;

                            for (int i = 1; i < Preview.Count; i++) {
                                // An arc start followed by an arc end adds interpolated arc
                                // points, using the two frames before the end as the other circle
                                // points. Other point type pairs add only fine linear points that
                                // follow an arc end or another fine linear point.
                                if (Tipes[i - 1] == RsPointType.ArcStartPt && Tipes[i] == RsPointType.ArcEndPt)  // Handle Circle points
                                    CablePoints.AddRange(GetCircleSegmentsPoints(ToCableFrame, Preview[i - 2].Translation, Preview[i - 1].Translation, Preview[i].Translation, FromToCartesiaCablePath));
                                else if (Tipes[i - 1] == RsPointType.ArcEndPt || Tipes[i - 1] == RsPointType.FineLinearPt) {
                                    if (Tipes[i] == RsPointType.FineLinearPt)
                                        CablePoints.Add(ToCableFrame.MultiplyPoint(Preview[i].Translation));
                                }
                            }

                            Vector3[] CablePath = CablePoints.ToArray();
                            // The cable takes the part's colour at alpha 127.
                            WireList._TempGraphicList.Add(tgc.DrawCable(Preview[0], FromToCartesiaCablePath, CablePath, Color.FromArgb(127, WirePart.Color)));
                        }
                    }
                }
            }
            catch {
                // ignore exceptions
            }
            finally {
                // Clearing the generator releases the wire and previews added above so they do not
                // linger between calls.
                pathGenerator.Clear();
                pathGenerator = null;
            }

        }

        private static List<Vector3> GetCircleSegmentsPoints(Matrix4 ToCableFrame, Vector3 p1, Vector3 p2, Vector3 p3, double TubeRadius)
        {
            // If the Mesh file has be assign a certain coordinate system, our circle have to have the same coordinate system when are point are created.
            List<Vector3> CircleSegmentsPoints = new List<Vector3>();
            double Radius = 0;
            Vector3 Center = new Vector3();
            Vector3 Normal = new Vector3();

            // If no circle fits the three points, an empty list is returned and the arc adds no
            // cable points.
            if (MathFunctions.ThreePointCircle(p1, p2, p3, ref Radius, ref Center, ref Normal)) {
                Matrix4 posRelative = Matrix4.FromTwoPointXZ(Center, p1, Center.Add(Normal));
                // The local frame has its origin at the centre; p2 is expressed in it so its angle
                // can be measured from the frame's x axis.
                Vector3 Vec = posRelative.Inverse().MultiplyPoint(p2);
                // The sweep is taken as twice the angle of p2, so the arc runs from p1 through p2
                // to the same angle again beyond it.
                double Angle = System.Math.Atan2(Vec.y, Vec.x) * 2;
                double NumOfSegments = 2;
                if (TubeRadius < Radius) {
                    // Each segment spans the angle of a chord whose sagitta is 0.9 of TubeRadius.
                    // Example: Radius 0.05 and TubeRadius 0.002 give acos(0.964) ≈ 0.269 rad, so a
                    // sweep of π needs round(11.67) = 12 segments.
                    NumOfSegments = System.Math.Round(Angle / (System.Math.Acos((Radius - (TubeRadius * 0.9)) / Radius)));

                    // At least two segments are always used, which is also the count when
                    // TubeRadius is not smaller than Radius.
                    if (NumOfSegments < 2)
                        NumOfSegments = 2;
                }


                for (int i = 0; i < NumOfSegments; i++) {
                    // The frame is rotated before each point, so the first point lies one step
                    // past p1 and the last at the full sweep. The start point itself is not
                    // repeated.
                    posRelative.Rotate(posRelative.Translation, new Vector3(posRelative.z), Angle / NumOfSegments);
                    Vector3 Localpos = posRelative.MultiplyPoint(new Vector3(Radius, 0, 0));
                    CircleSegmentsPoints.Add(ToCableFrame.MultiplyPoint(Localpos));
                }
            }

            return CircleSegmentsPoints;
        }
    }
    #endregion


    #region Class PpPathProcessCollection
    ///---------------------------------------------
    /// --------------- Class PpPathProcessCollection ---------
    ///---------------------------------------------
    [Serializable]
    public class PpPathProcessCollection
    {
        /// <summary>
        /// Public field so serialization includes it; names are not required to be unique.
        /// </summary>
        public List<PpPathProcessTemplate> Templates = new List<PpPathProcessTemplate>();
        /// <summary>
        /// Set to 1 by UpdateTemplatesCommonProcInstructionArguments; it stays at its default of 0
        /// until then.
        /// </summary>
        public int Version { get; set; }

        public PpPathProcessCollection()
        {

        }

        public PpPathProcessCollection(PpPathProcessTemplate NewProcess)
        {
            Templates.Add(NewProcess);
        }

        public async System.Threading.Tasks.Task<bool> UpdateGenericDataCollection(RsTask Task)
        {
            // Templates are updated one after another, each awaited before the next starts. The
            // method returns true once all are done, and any exception propagates to the caller.
            foreach (PpPathProcessTemplate pathProcess in Templates)
                await pathProcess.UpdateGenericDataCollection(Task);
            return true;
        }

        public PpPathProcessTemplate GetProcessPath(string ProcessPathName)
        {
            // Exact, case-sensitive match; the first template with the name wins, and null means
            // none matched.
            foreach (PpPathProcessTemplate pathProcess in Templates)
                if (pathProcess.Name == ProcessPathName)
                    return pathProcess;
            return null;
        }

        public List<String> GetAllNamesAsList(Boolean SortList)
        {
            List<String> AllNames = new List<string>();
            foreach (PpPathProcessTemplate pathProcess in Templates)
                AllNames.Add(pathProcess.Name);

            // Sorting uses the default string comparer; duplicate names are kept.
            if (SortList)
                AllNames.Sort();
            return AllNames;
        }

        public List<String> GetAllNamesAsList(Boolean SortList, Boolean VrMode)
        {
            List<String> AllNames = new List<string>();
            // Each entry is the name followed by a space and the template's tool angle display
            // text, so the entries do not match GetProcessPath lookups by name.
            foreach (PpPathProcessTemplate pathProcess in Templates)
                AllNames.Add(pathProcess.Name + " " + pathProcess.GetToolAngleDisplayString());

            if (SortList)
                AllNames.Sort();
            return AllNames;
        }

        public bool ContainsProcessPath(string ProcessPathName)
        {
            foreach (PpPathProcessTemplate pathProcess in Templates) {
                if (pathProcess.Name == ProcessPathName)
                    return true;
            }
            return false;
        }

        public void UpdateTemplatesCommonProcInstructionArguments()
        {
            for (int i = 0; i < Templates.Count; i++) {
                Templates[i].UpdateCommonProcInstructionArguments();
            }
            // The version is set only after every template has been updated; an exception part way
            // leaves it unchanged.
            Version = 1;
        }
    }
    #endregion
}
