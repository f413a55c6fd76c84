/*
 * Presents one 3D pose as a WinForms user control: either three numeric boxes showing the position
 * relative to a reference frame, or, when ShowVector is 0 to 2, a row of labels showing one axis
 * of the pose beside a Modify button. The global pose is held in _Matrix. UpdateNumTextBoxArray
 * converts it into reference coordinates and display units, and UpdateMatrix runs the reverse path
 * when a box changes, after which ValueChanged is raised. An IndicatorObject in the graphics view
 * mirrors the pose, and ShowArrow puts the graphics control into picking mode using the cursor and
 * picker modes kept in PosInputData. The constructors run InitControl; ActivateControl attaches
 * the box change handlers, and ResetControl detaches them and removes the indicator.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Business;



namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// This class implements a user control showing a position.
    /// </summary>
    public partial class PosInput : UserControl
    {

        /// <summary>
        /// Optional reference system; when set, it replaces _RefMatrix in every conversion between
        /// global and displayed coordinates.
        /// </summary>
        private RefCoordSys m_RefCoordSys;

        /// <summary>
        /// Reference frame used when m_RefCoordSys is null; displayed values are _Matrix expressed
        /// relative to this frame.
        /// </summary>
        private Matrix4 _RefMatrix;
        /// <summary>
        /// The pose in global coordinates; every update path writes this first and then refreshes
        /// the boxes and the indicator from it.
        /// </summary>
        private Matrix4 _Matrix;

        /// <summary>
        /// Length quantity whose active measuring unit converts between SI values in the matrices
        /// and the numbers shown in the boxes and label texts.
        /// </summary>
        private Quantity m_quantity = Quantity.Length;

        /// <summary>
        /// Graphics control taken from Common.Helper in InitControl; ShowArrow, ResetControl and
        /// GetActivePosInputData dereference it, so InitControl must run before them.
        /// </summary>
        private GraphicControl m_GraphicControl;

        /// <summary>
        /// Read only by the RefMatrix and RefFramePosition setters, which keep the pose's local
        /// coordinates when this is true.
        /// </summary>
        private bool _LinkToReference = true;

        private bool _IsActive;

        private bool _ShowArrow;

        /// <summary>
        /// Passed to each new IndicatorObject and pushed to an existing one by the IndicatorSize
        /// setter.
        /// </summary>
        private double _IndicatorSize;

        private int _Index;

        /// <summary>
        /// Set by every path that supplies a position (property setters, MatrixUpdate, box edits)
        /// and cleared by InitControl and ResetControl; gates the indicator crosshair and view
        /// centering.
        /// </summary>
        public bool _PickPositionValid;

        /// <summary>
        /// Graphic marker for the pose; null until first needed, and ResetControl removes it from
        /// the view before dropping the reference.
        /// </summary>
        private IndicatorObject m_Indicator;

        /// <summary>
        /// Indicator kind passed to IndicatorObject; the two-argument ActivateControl overloads may
        /// replace it when a face is to be selected.
        /// </summary>
        private int _IndicatorType;

        /// <summary>
        /// Colour choice for the indicator: the control's Index normally, or the ShowVector value
        /// in face mode.
        /// </summary>
        private int _IndicatorColorIndex;

        private bool _AutoViewCenter;

        /// <summary>
        /// Settings for the active input; ActivateControl replaces it, and GetActivePosInputData
        /// writes the current picker modes back into it.
        /// </summary>
        private PosInputData _PosInputData = new PosInputData();

        /// <summary>
        /// Three numeric boxes holding X, Y and Z in display units, created in BuildControls rather
        /// than by the designer.
        /// </summary>
        public NumericTextBoxArray NumTextBoxArray;

        /// <summary>
        /// Cursor shown over the graphics view while picking; falls back to the standard cross when
        /// the resource cannot be loaded.
        /// </summary>
        private Cursor m_pickCursor;

        public delegate void PosInputEventHandler(object r, System.EventArgs e);

        /// <summary>
        /// Raised when the triangle label is clicked and the position or vector may be changed.
        /// </summary>
        public event PosInputEventHandler SelectPosInput;

        /// <summary>
        /// Raised after any box value changes or is validated, once _Matrix has been rebuilt from
        /// the boxes.
        /// </summary>
        public event PosInputEventHandler ValueChanged;


        /// <summary>
        /// Constructor.
        /// </summary>
        public PosInput()
        {
            // Set before InitializeComponent so the field holds a value while the designer layout
            // runs.
            ShowVector = -1;

            // The designer controls must exist first, because BuildControls positions them and
            // InitControl sets the triangle label's image.
            InitializeComponent();

            BuildControls();


            // Index 0 and indicator type 2 are the defaults for this overload.
            InitControl(0, 2);

            LoadPickCursor();
        }

        /// <summary>
        /// Alternative constructor
        /// </summary>
        /// <param name="Index"></param>
        public PosInput(int Index)
        {
            ShowVector = -1;

            InitializeComponent();

            BuildControls();


            // Same sequence as the parameterless constructor, with the caller's index.
            InitControl(Index, 2);

            LoadPickCursor();
        }



        /// <summary>
        /// Alternative constructor
        /// </summary>
        /// <param name="Index"></param>
        public PosInput(int Index, int ShowVector)
        {
            //Has to be in front on initComponents
            this.ShowVector = ShowVector;

            // InitControl below resets ShowVector to -1, so after construction the value given
            // here is overwritten until an ActivateControl overload sets it again.
            InitializeComponent();

            BuildControls();


            InitControl(Index, 2);

            LoadPickCursor();
        }

        /// <summary>
        /// Alternative constructor
        /// </summary>
        /// <param name="Index"></param>
        public PosInput(int Index, RefCoordSys RefCoordSys)
        {
            InitializeComponent();

            BuildControls();

            // Uses the overload that stores RefCoordSys, so all conversions go through that
            // reference system instead of _RefMatrix.
            InitControl(Index, 2, RefCoordSys);

            LoadPickCursor();
        }


        /// <summary>
        /// Alternative constructor
        /// </summary>
        /// <param name="Index"></param>
        public PosInput(int Index, int IndicatorType, RefCoordSys RefCoordSys)
        {
            InitializeComponent();

            BuildControls();

            // Unlike the other constructors, the caller chooses the indicator type here.
            InitControl(Index, IndicatorType, RefCoordSys);

            LoadPickCursor();
        }

        /// <summary>
        /// Load the pick cursor from resources
        /// </summary>
        private void LoadPickCursor()
        {
            // The cursor is built from an embedded resource stream; a failure here is logged
            // rather than thrown, so the control still constructs.
            try
            {
                m_pickCursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.editpick));
            }
            catch (Exception e)
            {
                Helper.OutputLogDebug(LogMessageSeverity.Error, "PosInput LoadPickCursor " + e?.ToString());
                // Fallback keeps m_pickCursor non-null, since ShowArrow and TemporaryShowControl
                // assign it to the graphics control.
                m_pickCursor = Cursors.Cross;
            }
        }

        /// <summary>
        /// Creates the NumTextBoxArray and places the controls
        /// </summary>
        private void BuildControls()
        {
            int x = 0;
            int y = 0;

            // The total width is fixed here, and the box array and triangle are laid out from it.
            this.Width = 240;

            NumTextBoxArray = new NumericTextBoxArray();
            NumTextBoxArray.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            NumTextBoxArray.LabelText = "Position";
            NumTextBoxArray.Location = new System.Drawing.Point(x, y);
            NumTextBoxArray.Name = "NumTextBoxArray";
            NumTextBoxArray.NumTextBoxes = 3;
            NumTextBoxArray.ShowLabel = true;
            // Leaves room at the right edge for the triangle label, which is placed immediately
            // after the array.
            NumTextBoxArray.Width = this.Width - m_LabelTriangle.Width;
            NumTextBoxArray.TabIndex = 0;
            NumTextBoxArray.VerticalLayout = false;
            this.Controls.Add(NumTextBoxArray);

            // Puts the triangle just right of the array, with its bottom one pixel above the
            // array's bottom edge.
            m_LabelTriangle.Location = new System.Drawing.Point(NumTextBoxArray.Width, NumTextBoxArray.Height - m_LabelTriangle.Height - 1);

            x = 0;
            y = 0;
            m_LabelText.Location = new System.Drawing.Point(x, y);
            // The Modify button sits on the row below the vector caption.
            y = m_LabelText.Height;

            m_Modify.Text = "Modify";
            m_Modify.Location = new System.Drawing.Point(x, y);

            // The X label starts two pixels right of the button and is centred vertically on it;
            // SetControlsWidth then places Y and Z from this position.
            m_xv.Location = new System.Drawing.Point(m_Modify.Width + 2, m_Modify.Top + (m_Modify.Height - m_xv.Height) / 2);

            // Width must be set before SetControlHeight, which centres the triangle on the Z
            // label.
            SetControlsWidth();
            SetControlHeight();

            // Layout and Resize both recompute the label widths so the three vector labels keep
            // filling the space up to the triangle.
            this.Layout += new LayoutEventHandler(PosInput_Layout);
            this.Resize += new System.EventHandler(PosInput_Resize);
        }

        /// <summary>
        /// Sets the width and location of the vector labels
        /// </summary>
        private void SetControlsWidth()
        {
            // Splits the space between the Modify button and the triangle into three equal labels,
            // after three 2-pixel gaps; with the triangle at 224 and a 48-pixel button, (224 - 48
            // - 6) / 3 gives 56 by integer division.
            m_xv.Width = (m_LabelTriangle.Left - m_Modify.Width - 6) / 3;
            m_yv.Width = m_xv.Width;
            m_zv.Width = m_xv.Width;

            // Y and Z follow X with 2-pixel gaps and share its top edge.
            m_yv.Location = new System.Drawing.Point(m_xv.Left + m_xv.Width + 2, m_xv.Top);
            m_zv.Location = new System.Drawing.Point(m_yv.Left + m_yv.Width + 2, m_xv.Top);
        }

        /// <summary>
        /// Shows either the vector controls or the NumTextBoxArray and sets the height
        /// </summary>
        private void SetControlHeight()
        {
            // The two modes are exclusive: vector mode hides the numeric boxes, and position mode
            // hides the caption, button and three vector labels.
            if (DisplayVector() == true)
            {
                // In vector mode the control ends at the button's bottom edge; with the designer
                // sizes, a 13-pixel caption and a 23-pixel button give a height of 36.
                this.Height = m_Modify.Top + m_Modify.Height;

                NumTextBoxArray.Visible = false;
                m_LabelText.Visible = true;
                m_Modify.Visible = true;
                m_xv.Visible = true;
                m_yv.Visible = true;
                m_zv.Visible = true;

                // Keeps the triangle vertically centred on the vector labels in this mode.
                m_LabelTriangle.Top = m_zv.Top + (m_zv.Height - m_LabelTriangle.Height) / 2;
            }
            else
            {
                // In position mode the height follows the box array alone.
                this.Height = NumTextBoxArray.Top + NumTextBoxArray.Height;

                NumTextBoxArray.Visible = true;
                m_LabelText.Visible = false;
                m_Modify.Visible = false;
                m_xv.Visible = false;
                m_yv.Visible = false;
                m_zv.Visible = false;

                // Restores the same triangle position that BuildControls uses for the box array.
                m_LabelTriangle.Top = NumTextBoxArray.Height - m_LabelTriangle.Height - 1;
            }
        }

        /// <summary>
        /// Returns true if a vector is to be shown
        /// </summary>
        private bool DisplayVector()
        {
            // ShowVector 0, 1 and 2 select the X, Y or Z axis; -1, the value set by InitControl,
            // and every other value select the position boxes.
            if (ShowVector >= 0 && ShowVector <= 2)
            {
                return true;
            }
            return false;
        }

        private void PosInput_Resize(object sender, System.EventArgs e)
        {
            // Only the widths are recomputed on resize; the height is recomputed only where
            // SetControlHeight is called.
            SetControlsWidth();
        }

        private void PosInput_Layout(object sender, LayoutEventArgs e)
        {
            SetControlsWidth();
        }


        /// <summary>
        /// Property, returns the instance id of this group box
        /// </summary>
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                _Index = value;
            }
        }

        /// <summary>
        /// Property, returns true if a face is to be selected
        /// </summary>
        public bool SelectFace
        {
            get
            {
                // Read from the active PosInputData, so it reflects whatever the last
                // ActivateControl or PosInputData setter supplied.
                return _PosInputData.SelectFace;
            }
        }

        /// <summary>
        /// If true, the position follows changes of the reference frame
        /// </summary>
        public bool LinkToReference
        {
            set
            {
                _LinkToReference = value;
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public Matrix4 Matrix
        {
            get
            {
                return _Matrix;
            }
            set
            {
                // Replaces the whole global pose, marks it as supplied, and refreshes the boxes
                // and indicator without showing the crosshair.
                _Matrix = value;
                _PickPositionValid = true;
                UpdateNumTextBoxArray();
                UpdateIndicator(false, true);
            }
        }
        /// <summary>
        /// Property
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return _Matrix.Translation;
            }
            set
            {
                // Only the translation changes; the orientation of _Matrix is kept.
                _Matrix.Translation = value;
                _PickPositionValid = true;
                UpdateNumTextBoxArray();
                UpdateIndicator(false, true);
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public Matrix4 RefMatrix
        {
            set
            {
                // When linked, the pose keeps its coordinates relative to the frame, so it moves
                // with the frame. If both frames are pure translations, a pose at (12,0,0) with
                // the frame at (10,0,0) is local (2,0,0), and moving the frame to (20,0,0) yields
                // (22,0,0).
                if(_LinkToReference == true)
                {
                    // The local transform must be taken from the old frame before _RefMatrix is
                    // overwritten.
                    Matrix4 refMatrixInverse = _RefMatrix.Inverse();

                    Matrix4 transform = refMatrixInverse.Multiply(_Matrix);
    
                    _RefMatrix = value;
                    _Matrix = _RefMatrix.Multiply(transform);

                }
                else
                {
                    // Unlinked, the global pose stays where it is, so the displayed values change
                    // instead.
                    _RefMatrix = value;
                }
                UpdateNumTextBoxArray();

                // The indicator is created here if missing, even when no position has been
                // supplied yet; unlike UpdateIndicator, this does not check for the None indicator
                // type.
                if (m_Indicator == null)
                {
                    m_Indicator = new IndicatorObject(_IndicatorType, false, _Matrix, _IndicatorSize, _IndicatorColorIndex);
                }
                else
                {
                    m_Indicator.Position = _Matrix;
                }
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public Vector3 RefFramePosition
        {
            set
            {
                // Same relinking as the RefMatrix setter, but only the frame's translation
                // changes, so its orientation is kept.
                if (_LinkToReference == true)
                {

                    Matrix4 refMatrixInverse = _RefMatrix.Inverse();

                    Matrix4 transform = refMatrixInverse.Multiply(_Matrix);

                    _RefMatrix.Translation = value;
                    _Matrix = _RefMatrix.Multiply(transform);
                }
                else
                {
                    _RefMatrix.Translation = value;
                }
                UpdateNumTextBoxArray();

                if (m_Indicator == null)
                {
                    m_Indicator = new IndicatorObject(_IndicatorType, false, _Matrix, _IndicatorSize, _IndicatorColorIndex);
                }
                else
                {
                    m_Indicator.Position = _Matrix;
                }
            }
        }

        /// <summary>
        /// This method can be used for updating the NumTextBoxArray with the new RefMatrix and Position
        /// </summary>
        public void MatrixUpdate(Matrix4 Position, Matrix4 RefFrame)
        {
            // The reference frame is replaced without relinking, so the given Position is taken as
            // the global pose and only the displayed values follow the new frame.
            _RefMatrix = RefFrame;

            MatrixUpdate(Position);
        }

        /// <summary>
        /// This method can be used for updating the NumTextBoxArray with the new Position
        /// </summary>
        public void MatrixUpdate(Matrix4 Position)
        {
            // Same effect as the Matrix setter: the pose is marked supplied and the boxes and
            // indicator follow.
            _Matrix = Position;

            _PickPositionValid = true;
            UpdateNumTextBoxArray();
            UpdateIndicator(false, true);
        }

        /// <summary>
        /// Property, returns X or Y or Z vector of _Matrix depending on which vector is selected
        /// </summary>
        public Vector3 FaceNormal
        {
            get
            {
                // The axis is read from the global pose, not from the reference-relative transform
                // used for the labels; any ShowVector other than 0 or 1, including -1, gives Z.
                switch (ShowVector)
                {
                    case 0:
                        return new Vector3(_Matrix.x);
                    case 1:
                        return new Vector3(_Matrix.y);
                    default:
                        return new Vector3(_Matrix.z);
                }
            }
        }

        public bool AutoViewCenter
        {
            set
            {
                _AutoViewCenter = value;
            }
        }


        /// <summary>
        /// Property
        /// </summary>
        public int IndicatorType
        {
            get
            {
                return _IndicatorType;
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public double IndicatorSize
        {
            set
            {
                _IndicatorSize = value;

                // With no indicator yet, the size is only stored and used when one is created.
                if (m_Indicator != null)
                {
                    m_Indicator.ObjectSize = _IndicatorSize;
                }
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public bool ShowArrow
        {
            get
            {
                return _ShowArrow;
            }
            set
            {
                _ShowArrow = value;

                // Entering pick mode swaps the cursor, shows the second triangle image and copies
                // the stored selection and snap modes into the graphics picker.
                if (_ShowArrow == true)  //Active
                {
                    m_GraphicControl.Cursor = m_pickCursor;

                    this.m_LabelTriangle.ImageIndex = 1;

                    m_GraphicControl.Picker.SelectionMode = (global::DRAVEVIO.Robotics.RobotStudio.Stations.Forms.SelectionModes)_PosInputData.SelectionMode;
                    m_GraphicControl.Picker.SnapMode = (global::DRAVEVIO.Robotics.RobotStudio.Stations.Forms.SnapMode)_PosInputData.SnapMode;


                    // Without a supplied position there is nothing to mark, so the crosshair and
                    // view centering are skipped.
                    if (_PickPositionValid == true)
                    {
                        // Shows the crosshair at the current indicator position without moving it.
                        UpdateIndicator(true, false);


                        if (_AutoViewCenter == true)
                        {
                            SetViewCenter(_Matrix.Translation);
                        }
                    }
                }
                else  //not Active
                {
                    // Leaving pick mode restores the default cursor and first image and hides the
                    // crosshair; the indicator itself stays visible.
                    m_GraphicControl.Cursor = Cursors.Default;

                    this.m_LabelTriangle.ImageIndex = 0;

                    if (m_Indicator != null)
                    {
                        m_Indicator.ShowCrossHair = false;
                    }
                }
            }
        }

        /// <summary>
        /// Show the current position in the middle of the screen
        /// </summary>
        public void SetViewCenter()
        {
            // Does nothing until a position has been supplied, so the view is never centred on the
            // default origin.
            if (_PickPositionValid == true)
            {
                SetViewCenter(_Matrix.Translation);
            }
        }

        /// <summary>
        /// Returns a PosInputData class
        /// </summary>
        /// <returns></returns>
        public PosInputData GetActivePosInputData()
        {
            // The picker's current modes are copied back so a later activation with this same
            // object restores them; the returned object is the control's own instance, not a copy.
            _PosInputData.SelectionMode = (int)m_GraphicControl.Picker.SelectionMode;
            _PosInputData.SnapMode = (int)m_GraphicControl.Picker.SnapMode;

            return _PosInputData;
        }

        /// <summary>
        /// Returns true if the position has been picked
        /// </summary>
        public bool PickPositionValid
        {
            get
            {
                return _PickPositionValid;
            }
        }


        /// <summary>
        /// Property indication if class is active
        /// </summary>
        /// <returns></returns>
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                _IsActive = value;
            }
        }


        /// <summary>
        /// Property
        /// </summary>
        public string LabelText
        {
            set
            {
                // Appends the active unit's display name, so "Start" would show as "Start (mm)" if
                // millimetres are active.
                NumTextBoxArray.LabelText = value + " (" + m_quantity.ActiveMeasuringUnit.DisplayName + ")";
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public string VectorText
        {
            set
            {
                m_LabelText.Text = value;
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        public PosInputData PosInputData
        {
            set
            {
                _PosInputData = value;
            }
        }

        /// <summary>
        /// Method that initiates the class
        /// </summary>
        public void InitControl(int Index, int IndicatorType)
        {
            // All three InitControl overloads reset the same state and differ only in how the
            // reference is set: a zero matrix, a reference system, or a given frame.
            _Index = Index;

            _IndicatorType = IndicatorType;

            _RefMatrix = new Matrix4();

            m_RefCoordSys = null;

            // Fetches the shared graphics control once; pick mode and cursor changes act on this
            // instance.
            m_GraphicControl = Common.Helper.GetGraphicControl();

            _IsActive = false;

            // Starts at the origin with no supplied position, so no indicator is drawn until a
            // position arrives.
            _Matrix = new Matrix4(new Vector3(), new Vector3(0, 0, 0));

            _PickPositionValid = false;

            // Resets the flag and image directly rather than through the ShowArrow setter, so the
            // graphics cursor and picker are left untouched.
            _ShowArrow = false; m_LabelTriangle.ImageIndex = 0;

            // for normal behavior in store operation
            ShowVector = -1;
        }

        /// <summary>
        /// Method that initiates the class
        /// </summary>
        public void InitControl(int Index, int IndicatorType, RefCoordSys RefCoordSys)
        {
            // Same reset as the two-argument overload, but conversions will use RefCoordSys
            // instead of _RefMatrix.
            _Index = Index;

            _IndicatorType = IndicatorType;

            _RefMatrix = new Matrix4();

            m_RefCoordSys = RefCoordSys;

            m_GraphicControl = Common.Helper.GetGraphicControl();

            _IsActive = false;

            _Matrix = new Matrix4(new Vector3(), new Vector3(0, 0, 0));

            _PickPositionValid = false;

            _ShowArrow = false;
            m_LabelTriangle.ImageIndex = 0;
            // for normal behavior in store operation
            ShowVector = -1;
        }

        /// <summary>
        /// Method that initiates the class
        /// </summary>
        public void InitControl(int Index, int IndicatorType, Matrix4 RefFrame)
        {
            _Index = Index;

            _IndicatorType = IndicatorType;

            // Here the reference frame is taken as given instead of being reset to a new matrix.
            _RefMatrix = RefFrame;

            m_RefCoordSys = null;

            m_GraphicControl = Common.Helper.GetGraphicControl();

            _IsActive = false;

            _Matrix = new Matrix4(new Vector3(), new Vector3(0, 0, 0));

            _PickPositionValid = false;

            _ShowArrow = false;  m_LabelTriangle.ImageIndex = 0;

            // for normal behavior in store operation
            ShowVector = -1;
        }
        /// <summary>
        /// Selects vector mode and its axis (0 to 2) or position mode (any other value); read by
        /// layout, display and UpdateMatrix(Vector3, Vector3).
        /// </summary>
        public int ShowVector;

        /// <summary>
        /// Activates the PosInput class with new active posInputData
        /// </summary>
        public void ActivateControl(PosInputData PosInputData, double IndicatorSize)
        {

            // The order matters: settings and label texts first, then ResetControl, which reads
            // PosChangable from the new data to enable the boxes.
            _PosInputData = PosInputData;

            _IndicatorSize = IndicatorSize;


            NumTextBoxArray.LabelText = _PosInputData.LabelText + " (" + m_quantity.ActiveMeasuringUnit.DisplayName + ")";


            m_LabelText.Text = _PosInputData.VectorText;

            // When a face is to be selected and an indicator is wanted, the indicator type becomes
            // 3 unless it is 5, and vector mode shows Z with colour index 2.
            if (_IndicatorType != 0 && _PosInputData.SelectFace == true)
            {
                if (_IndicatorType != 5)  // BOX
                {
                    _IndicatorType = 3; // FACE
                }
                ShowVector = 2;  // always z.
                _IndicatorColorIndex = ShowVector;
            }
            else
            {
                _IndicatorColorIndex = _Index;
            }

            // ResetControl detaches the box handlers, so InitNumTextBoxArray can zero the boxes
            // without raising ValueChanged; handlers are attached only afterwards.
            ResetControl();

            InitNumTextBoxArray();

            ActivateChangeEvents();


            // Height and visibility are recomputed last because ShowVector may have changed above.
            this.SetControlHeight();
            _IsActive = true;
        }


        /// <summary>
        /// Activates the PosInput class with new active posInputData
        /// </summary>
        public void ActivateControl(PosInputData PosInputData, double IndicatorSize, Matrix4 InitPosition, bool PickPositionValid)
        {

            _PosInputData = PosInputData;

            _IndicatorSize = IndicatorSize;

            NumTextBoxArray.LabelText = _PosInputData.LabelText + " (" + m_quantity.ActiveMeasuringUnit.DisplayName + ")";


            m_LabelText.Text = _PosInputData.VectorText;

            if (_IndicatorType != 0 && _PosInputData.SelectFace == true)
            {
                if (_IndicatorType != 5)  // BOX
                {
                    _IndicatorType = 3; // FACE
                }
                ShowVector = 2;  // always z.
                _IndicatorColorIndex = ShowVector;
            }
            else
            {
                _IndicatorColorIndex = _Index;
            }

            // ResetControl clears the pose and the valid flag, so both must be assigned after it.
            ResetControl();

            _PickPositionValid = PickPositionValid;
            _Matrix = InitPosition;
            // UpdateNumTextBoxArray also re-attaches the box handlers, so this overload needs no
            // separate ActivateChangeEvents call.
            UpdateNumTextBoxArray();

            // The indicator is drawn only for a supplied position; otherwise it is created on the
            // first later update.
            if (_PickPositionValid == true)
            {
                m_Indicator = new IndicatorObject(_IndicatorType, false, _Matrix, _IndicatorSize, _IndicatorColorIndex);
            }


            this.SetControlHeight();
            _IsActive = true;
        }

        /// <summary>
        /// Activates the PosInput class with new active posInputData
        /// </summary>
        public void ActivateControl(PosInputData PosInputData, double IndicatorSize, Matrix4 InitPosition, int ShowVector, bool PickPositionValid)
        {

            _PosInputData = PosInputData;

            _IndicatorSize = IndicatorSize;

            NumTextBoxArray.LabelText = _PosInputData.LabelText + " (" + m_quantity.ActiveMeasuringUnit.DisplayName + ")";


            m_LabelText.Text = _PosInputData.VectorText;

            // The caller chooses the displayed axis here, and the indicator type is not changed.
            this.ShowVector = ShowVector;
            // In face mode the colour follows the axis; otherwise it follows the control's index.
            if (_IndicatorType == (int)IndicatorObject.eType.Face)  // FACE
            {
                _IndicatorColorIndex = this.ShowVector;
            }
            else
            {
                _IndicatorColorIndex = _Index;
            }

            ResetControl();

            _PickPositionValid = PickPositionValid;
            _Matrix = InitPosition;
            UpdateNumTextBoxArray();

            if (_PickPositionValid == true)
            {
                m_Indicator = new IndicatorObject(_IndicatorType, false, _Matrix, _IndicatorSize, _IndicatorColorIndex);
            }


            this.SetControlHeight();
            _IsActive = true;
        }

        /// <summary>
        /// Reset PosInpu
        /// </summary>
        public void ResetControl()
        {
            // Detaching first prevents the value changes made during reset from reaching
            // SendValueChangedEvent.
            DeactivateChangeEvents();

            _Matrix = new Matrix4(new Vector3(), new Vector3(0, 0, 0));

            // The vector labels are refreshed from this by InitNumTextBoxArray.
            _Vector = new Vector3(_Matrix.z);


            _PickPositionValid = false;
            _AutoViewCenter = false;

            // The graphics cursor is restored only if this control had switched it to the pick
            // cursor.
            if (_ShowArrow == true)
            {
                m_GraphicControl.Cursor = Cursors.Default;
            }
            _ShowArrow = false;
            m_LabelTriangle.ImageIndex = 0;


            if (m_Indicator != null)
            {
                m_Indicator.Remove();
                m_Indicator = null;
            }

            // Box editing follows the current PosInputData, so ActivateControl must assign that
            // data before calling here.
            NumTextBoxArray[0].Enabled = _PosInputData.PosChangable;
            NumTextBoxArray[1].Enabled = _PosInputData.PosChangable;
            NumTextBoxArray[2].Enabled = _PosInputData.PosChangable;
  
        }

        /// <summary>
        /// Hide or show control temporary
        /// </summary>
        public void TemporaryShowControl(bool showOrHide)
        {
            // Showing again restores the pick cursor only if pick mode is still on; hiding always
            // resets the cursor, whatever the pick state.
            if (showOrHide == true)
            {
                if (m_Indicator != null)
                {
                    m_Indicator.Visible = true;
                }
                if (_ShowArrow == true)
                {
                    m_GraphicControl.Cursor = m_pickCursor;
                }
            }
            else
            {
                if (m_Indicator != null)
                {
                    m_Indicator.Visible = false;
                }
                m_GraphicControl.Cursor = Cursors.Default;
            }
        }


        private void InitNumTextBoxArray()
        {
            // Called while the change handlers are detached, so zeroing the boxes raises no
            // ValueChanged.
            NumTextBoxArray[0].Value = 0;
            NumTextBoxArray[1].Value = 0;
            NumTextBoxArray[2].Value = 0;

            UpdateVector(_Vector);
        }
        private Vector3 _Vector;

        private void UpdateVector(Vector3 v)
        {
            // Two decimals, so a component of 0.7071 shows as "0.71".
            string strFormat = "0.00";
            m_xv.Text = v.x.ToString(strFormat);
            m_yv.Text = v.y.ToString(strFormat);
            m_zv.Text = v.z.ToString(strFormat);
        }
        /// <summary>
        /// Update NumTextBoxArray with new position
        /// </summary>
        public void UpdateNumTextBoxArray()
        {

            try
            {
                // Handlers are detached before the boxes are written so the update does not loop
                // back through UpdateMatrix, and re-attached after, which also keeps a single
                // subscription per box.
                DeactivateChangeEvents();

                Matrix4 transform = _Matrix;

                if (m_RefCoordSys != null)
                {
                    // Expresses the global pose in the reference system's current frame.
                    transform = m_RefCoordSys.Current.GetMatrixInReference(null, transform);
                }
                else
                {
                    // Without a reference system, the local pose is the inverse of the frame times
                    // the global pose.
                    Matrix4 refMatrixInverse = _RefMatrix.Inverse();
                    transform = refMatrixInverse.Multiply(transform);
                }


                // Matrix translations are SI; the boxes show the active unit, so 0.25 m would
                // appear as 250 with millimetres active.
                NumTextBoxArray[0].Value = m_quantity.ActiveMeasuringUnit.ConvertFromSI(transform.Translation.x);
                NumTextBoxArray[1].Value = m_quantity.ActiveMeasuringUnit.ConvertFromSI(transform.Translation.y);
                NumTextBoxArray[2].Value = m_quantity.ActiveMeasuringUnit.ConvertFromSI(transform.Translation.z);
                if (DisplayVector() == true)
                {
                    // The vector labels show the selected axis of the reference-relative pose,
                    // unlike FaceNormal, which reads the global pose.
                    switch (ShowVector)
                    {
                        case 0:
                            _Vector = new Vector3(transform.x);
                            break;
                        case 1:
                            _Vector = new Vector3(transform.y);
                            break;
                        case 2:
                            _Vector = new Vector3(transform.z);
                            break;
                    }
                    UpdateVector(_Vector);
                }
                ActivateChangeEvents();
            }
            catch
            {
                // On any exception the handlers may remain detached; the failure is only logged at
                // warning level.
                Common.Helper.OutputLogDebug(LogMessageSeverity.Warning, "UpdateNumTextBoxArray: catch");
            }
        }
        /// <summary>
        /// Activate events for NumTextBoxArray
        /// </summary>
        private void ActivateChangeEvents()
        {

            // Each box raises both on value change and on validation, so edits are reported while
            // typing and again when the box loses focus.
            NumTextBoxArray[0].ValueChanged += new System.EventHandler(PosInput_ValueChanged_0);
            NumTextBoxArray[1].ValueChanged += new System.EventHandler(PosInput_ValueChanged_1);
            NumTextBoxArray[2].ValueChanged += new System.EventHandler(PosInput_ValueChanged_2);

            NumTextBoxArray[0].Validated += new System.EventHandler(PosInput_Validated_0);
            NumTextBoxArray[1].Validated += new System.EventHandler(PosInput_Validated_1);
            NumTextBoxArray[2].Validated += new System.EventHandler(PosInput_Validated_2);

        }

        /// <summary>
        /// Deactivate events for NumTextBoxArray
        /// </summary>
        private void DeactivateChangeEvents()
        {

            // Removal with new delegate instances works because delegates compare equal by target
            // and method; removing a handler that is not attached does nothing.
            NumTextBoxArray[0].ValueChanged -= new System.EventHandler(PosInput_ValueChanged_0);
            NumTextBoxArray[1].ValueChanged -= new System.EventHandler(PosInput_ValueChanged_1);
            NumTextBoxArray[2].ValueChanged -= new System.EventHandler(PosInput_ValueChanged_2);

            NumTextBoxArray[0].Validated -= new System.EventHandler(PosInput_Validated_0);
            NumTextBoxArray[1].Validated -= new System.EventHandler(PosInput_Validated_1);
            NumTextBoxArray[2].Validated -= new System.EventHandler(PosInput_Validated_2);
        }


        /// <summary>
        /// Method that sets the background color of the triangle label
        /// </summary>
        private void SetNumTextBoxArrayBackColor(Color BackColor)
        {
            m_LabelTriangle.BackColor = BackColor;
        }

        /// <summary>
        /// Method that updates position etc. with new position or new indicator type
        /// </summary>
        private void UpdateIndicator(bool ShowCrossHair, bool UpdateIndicatorWithNewMatrix)
        {

            // The first call creates the indicator at the current pose and returns, so the
            // crosshair argument is not applied on that call.
            if (m_Indicator == null && _IndicatorType != (int)IndicatorObject.eType.None)
            {
                m_Indicator = new IndicatorObject(_IndicatorType, true, _Matrix, _IndicatorSize, _IndicatorColorIndex);
                return;
            }

            // With the None type nothing is created or moved.
            if (_IndicatorType != (int)IndicatorObject.eType.None)
            {
                m_Indicator.ShowCrossHair = ShowCrossHair;
                if (UpdateIndicatorWithNewMatrix == true)
                {
                    m_Indicator.Position = _Matrix;
                }
            }
        }

        /// <summary>
        /// Event caused by changed in numTextBoxArray
        /// </summary>
        private void PosInput_ValueChanged_0(object sender, System.EventArgs e)
        {
            SendValueChangedEvent();
        }

        /// <summary>
        /// Event caused by changed in numTextBoxArray
        /// </summary>
        private void PosInput_ValueChanged_1(object sender, System.EventArgs e)
        {
            SendValueChangedEvent();
        }

        /// <summary>
        /// Event caused by changed in numTextBoxArray
        /// </summary>
        private void PosInput_ValueChanged_2(object sender, System.EventArgs e)
        {
            SendValueChangedEvent();
        }


        /// <summary>
        /// Event caused by changed in numTextBoxArray
        /// </summary>
        private void PosInput_Validated_0(object sender, System.EventArgs e)
        {
            SendValueChangedEvent();
        }

        /// <summary>
        /// Event caused by changed in numTextBoxArray
        /// </summary>
        private void PosInput_Validated_1(object sender, System.EventArgs e)
        {
            SendValueChangedEvent();
        }

        /// <summary>
        /// Event caused by changed in numTextBoxArray
        /// </summary>
        private void PosInput_Validated_2(object sender, System.EventArgs e)
        {
            SendValueChangedEvent();
        }


        /// <summary>
        /// Method that sends value changed event
        /// </summary>
        private void SendValueChangedEvent()
        {
            // Any box edit counts as a supplied position, even if the user only touched one
            // coordinate.
            _PickPositionValid = true;

            // The matrix is rebuilt before ValueChanged is raised, so handlers read the edited
            // pose through Matrix or Position.
            UpdateMatrix();

            System.EventArgs e = new System.EventArgs();
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        private void m_Modify_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// This method can be used for updating the _Matrix from the NumTextBoxArray
        /// </summary>
        public void UpdateMatrix()
        {
            // The current orientation is kept: the pose is taken into reference coordinates, only
            // its translation is replaced by the box values, and it is then taken back to global.
            Matrix4 transform = _Matrix;

            if (m_RefCoordSys != null)
            {
                transform = m_RefCoordSys.Current.GetMatrixInReference(null, transform);
            }
            else
            {
                Matrix4 refMatrixInverse = _RefMatrix.Inverse();
                transform = refMatrixInverse.Multiply(transform);
            }

            // Box values are in the active unit and are converted back to SI before going into the
            // matrix.
            transform.Translation = new Vector3(
                m_quantity.ActiveMeasuringUnit.ConvertToSI((double)NumTextBoxArray[0].Value),
                m_quantity.ActiveMeasuringUnit.ConvertToSI((double)NumTextBoxArray[1].Value),
                m_quantity.ActiveMeasuringUnit.ConvertToSI((double)NumTextBoxArray[2].Value));



            // Uses the same reference as UpdateNumTextBoxArray so the round trip returns the
            // displayed values.
            if (m_RefCoordSys != null)
            {
                _Matrix = m_RefCoordSys.Current.GetGlobalMatrixFromReference(transform);
            }
            else
            {
                _Matrix = _RefMatrix.Multiply(transform);
            }

            // The indicator follows the new pose and shows its crosshair only for a supplied
            // position.
            if (_PickPositionValid == true)
            {
                UpdateIndicator(true, true);
            }
        }


        /// <summary>
        /// This method can be used for updating the _Matrix with a new position and vector
        /// </summary>
        public void UpdateMatrix(Vector3 NewPosition, Vector3 NewVector)
        {
 
            // Like UpdateMatrix(), but the position comes from the arguments in display units and
            // may also reorient one axis.
            Matrix4 transform = _Matrix;

            if (m_RefCoordSys != null)
            {
                transform = m_RefCoordSys.Current.GetMatrixInReference(null, transform);
            }
            else
            {
                Matrix4 refMatrixInverse = _RefMatrix.Inverse();
                transform = refMatrixInverse.Multiply(transform);
            }

            transform.Translation = new Vector3(
            m_quantity.ActiveMeasuringUnit.ConvertToSI(NewPosition.x),
            m_quantity.ActiveMeasuringUnit.ConvertToSI(NewPosition.y),
            m_quantity.ActiveMeasuringUnit.ConvertToSI(NewPosition.z));


            // A zero-length vector leaves the orientation unchanged and only the position is
            // applied.
            if (NewVector.Length() > 0)
            {

                // The selected axis of the reference-relative pose is set to NewVector; for a
                // ShowVector outside 0 to 2 no axis is set, and the frame is taken from
                // arcTargetMath as constructed.
                ArcTargetMath arcTargetMath = new ArcTargetMath(transform);
                switch (ShowVector)
                {
                    case 0:
                        arcTargetMath.SetRefX(NewVector, false);
                        break;
                    case 1:
                        arcTargetMath.SetRefY(NewVector, false);
                        break;
                    case 2:
                        arcTargetMath.SetRefZ(NewVector, false);
                        break;
                }
                transform = arcTargetMath.RefFrame;
            }

            // Converts the local result back to global through the same reference used to read it.
            if (m_RefCoordSys != null)
            {
                _Matrix = m_RefCoordSys.Current.GetGlobalMatrixFromReference(transform);
            }
            else
            {
                _Matrix = _RefMatrix.Multiply(transform);
            }

            // Unlike SendValueChangedEvent, this does not set the valid flag or raise
            // ValueChanged.
            if (_PickPositionValid == true)
            {
                UpdateIndicator(true, true);
            }
        }
        private void PosInput_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Event caused by click on the triangle label
        /// </summary>
        private void m_LabelTriangle_Click(object sender, EventArgs e)
        {
            // Selecting is offered only when either the position or the vector may be changed;
            // otherwise the click is ignored.
            if (_PosInputData.PosChangable == true || _PosInputData.VectorChangable == true)
            {
                System.EventArgs argument = new System.EventArgs();
                if (SelectPosInput != null)
                {
                    SelectPosInput(this, argument);
                }
            }
        }

        /// <summary>
        /// Set a position at the center of the screen
        /// </summary>
        private void SetViewCenter(Vector3 Position)
        {
            //Find a visible window with a graphics control and send it view center
            foreach (Window window in UIEnvironment.Windows)
            {
                // Every window whose control is a graphics control and can take focus is centred,
                // not just the first.
                if (window.Control is GraphicControl)
                {
                    GraphicControl graphicControl = (GraphicControl)window.Control;
                    if (graphicControl.CanFocus == true)
                    {
                        // The float cast makes 15 / 100 evaluate to 0.15 instead of the integer 0.
                        graphicControl.ViewCenter(Position, 15 / (float)100);
                    }
                }
            }
        }

        private void NumTextBoxArray_Validated(object sender, EventArgs e)
        {
            System.EventArgs argument = new System.EventArgs();

            if (ValueChanged != null)
            {
                ValueChanged(this, argument);
            }
        }
    }
}
