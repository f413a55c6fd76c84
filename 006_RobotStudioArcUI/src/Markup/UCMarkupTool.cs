/*
 * Builds process markup wires in the station in one of three ways: by picking face edges or curves
 * into a shared path generator, by entering two or three positions for line, polyline and arc
 * shapes, or through the dashed line and dashed arc sub-panels. The shape combo box sets
 * _GeometryTemplateIndex, and pvActivateGeometryTemplate lays out the panel and the position
 * inputs for that shape. Graphic pick events then feed either the path generator or the active
 * PosInput. Create turns the collected input into a Part and places it in a process-list group
 * inside a workpiece group, both chosen or created from the two combo boxes, then resets the
 * panel. The picker's selection and snap modes are switched on construction and restored only by
 * ResetPathGeneratorInstance, which DeactivateControl reaches through ClearUI.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Tools;
using RobotStudio.API.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Markup
{
    /// <summary>
    /// All markup state lives in fields shared by the event handlers, so the order in which
    /// handlers fire decides what ends up in the created wire: shape change, picks, offset box
    /// focus, then Create.
    /// </summary>
    public class UCMarkupTool : UCBase
    {
        /// <summary>
        /// Collects picked edges and offsets for the Edge and Curve shapes, and receives the single
        /// wire built at Create for the point shapes. ResetPathGeneratorInstance sets it to null;
        /// after that, the null-conditional calls in this class do nothing.
        /// </summary>
        public PathGenerator _pathGenerator;
        /// <summary>
        /// Number of coedges added since the last clear. When it is above zero, HandleMarkupButtons
        /// enables Remove Last, Reverse and Create.
        /// </summary>
        private int _EdgeCount = 0;
        /// <summary>
        /// +1 for a left-side base plate search and -1 for the right side. It is written into each
        /// created wire part, and into the selected wire part when the check boxes change.
        /// </summary>
        private double _SelectedSearchSide = 1;
        /// <summary>
        /// Re-entrancy guard. The two side check boxes set each other, and this flag stops the
        /// second handler from running its body and recording an extra undo step.
        /// </summary>
        private bool _UpdatingSearchSide = false;
        /// <summary>
        /// Set while the start offset box has focus, so the next pick sets the start offset point
        /// instead of adding an edge. _selectEnd does the same for the end offset.
        /// </summary>
        private bool _selectStart = false;
        private bool _selectEnd = false;
        /// <summary>
        /// InitializeProcessMarkup saves the picker's selection and snap modes here as ints, and
        /// ResetPathGeneratorInstance casts them back. The initial values are overwritten in the
        /// constructor before any restore.
        /// </summary>
        private int _StoredSelectionMode = 32;
        private int _StoredSnapMode = 1;
        /// <summary>
        /// The wire part whose search side the check boxes edit. UpdateSearchSideControls sets it;
        /// each new selection and ClearUI clear it.
        /// </summary>
        Part _SingleSelectedWire = null;
        /// <summary>
        /// Running sum of added coedge lengths, reduced by Remove Last. The displayed length is
        /// recomputed separately by CalculateMarkupLength.
        /// </summary>
        private double _EdgeLength = 0.0;
        /// <summary>
        /// Counter for edge list names. It only grows and no clear resets it, so a new coedge never
        /// reuses an earlier number.
        /// </summary>
        private int _nextEdgeNumber = 1;
        /// <summary>
        /// Caches each coedge's list name so the same coedge always shows the same name. Remove
        /// Last deletes the entry of the edge it drops.
        /// </summary>
        private Dictionary<Coedge, string> _edgeNames = new Dictionary<Coedge, string>();

        /// <summary>
        /// Graphic control captured in the constructor. Its picker modes are changed at start and
        /// restored on reset.
        /// </summary>
        private GraphicControl gc;
        /// <summary>
        /// Snapshot of the workpiece combo items, taken before a pick or Create can add an entry.
        /// ResetActiveMarkup uses it to put the list back after Clear.
        /// </summary>
        private object[] markupGroupList;

        /// <summary>
        /// Holds one cable graphic per HandleSelection call, in pick order, so Remove Last can
        /// delete the newest one.
        /// </summary>
        List<TemporaryGraphic> markupTemporaryGraphics = new BaseObjectCollection<TemporaryGraphic>();
        /// <summary>
        /// The PosInput that receives the next picked position. It shows an arrow while it is the
        /// target.
        /// </summary>
        private PosInput m_ActivePosInput = null;
        /// <summary>
        /// Four inputs are built in BuildControls. Each point shape activates the first two or
        /// three and the rest are hidden.
        /// </summary>
        private PosInput[] posInputs = new PosInput[4] ;

        /// <summary>
        /// Label data indexed by [shape row, input index]. pvActivateGeometryTemplate reads row 0
        /// for one line, row 1 for two lines and row 3 for the circular shape.
        /// </summary>
        private PosInputData[,] posInputData;
        public string Id = string.Empty;
        /// <summary>
        /// When true, a completed pick moves the target to the next active input. It is turned off
        /// once every input is filled and the user then picks an input by hand.
        /// </summary>
        private bool _AutoIncrementEnabled = false;
        private Random _Rnd = new Random();

        /// <summary>
        /// Mirrors comboBox1.SelectedIndex: 0 Edge, 1 Curve, 2 one line, 3 two lines, 4 circular, 5
        /// dash line, 6 dash arc. The order follows the combo items set in InitializeComponent.
        /// </summary>
        private int _GeometryTemplateIndex;
        /// <summary>
        /// Only read, in pvAllDataEntered. It keeps its default of 0, so only the Edge shape skips
        /// the PosInput checks there.
        /// </summary>
        private int _IndexPathFromEdgesTemplate;
        /// <summary>
        /// Reference frame choices handed to every PosInput: World, the active task's work object
        /// when a task exists, and UCS.
        /// </summary>
        private RefCoordSys refCoordSys;
        private WorldRefCoordSys worldRefCoordSys;
        private UcsRefCoordSys ucsRefCoordSys;
        private ParentRefCoordSys parentRefCoordSys;
        /// <summary>
        /// Face color of the nearest part. Helper.FindClosestPartToWirePart fills it, and it is the
        /// base for the wire color.
        /// </summary>
        private Color _CloseFaceColor;

        #region Constructor
        /// <summary>
        /// Order matters here. gc must be set before InitializeProcessMarkup reads its picker.
        /// BuildControls and pvInitializePosInputData must run before pvActivateGeometryTemplate
        /// uses posInputs, refCoordSys and posInputData.
        /// </summary>
        public UCMarkupTool()
        {
            InitializeComponent();
            gc = GraphicControl.ActiveGraphicControl;
            InitializeProcessMarkup();
            // The edge list always ends with a prompt item. Pick handling, Reverse and Remove Last
            // all rely on the last slot being the prompt rather than an edge.
            m_listBoxEdges.Items.Add(_GeometryTemplateIndex == 0 ? ResManager.GetString("MARKUP_SELECT_EDGE") : ResManager.GetString("MARKUP_SELECT_CURVE"));
            HandleMarkupButtons();

            ControlHeaderText = ResManager.GetString("CONTEXT_CREATE_PROCESS_MARKUP");
            // Appends the active task's display name in parentheses when the active station has an
            // active task.
            RsTask RSTask = Station.ActiveStation?.ActiveTask;
            if (RSTask != null)
                ControlHeaderText = ControlHeaderText + " (" + RSTask.DisplayName + ")";

            // Focusing an offset box makes the next pick set that offset's point instead of adding
            // an edge.
            numericStartOffset.Enter += new EventHandler(NumericStartOffset_Enter);
            numericStartOffset.Leave += new EventHandler(NumericStartOffset_Leave);

            numericEndOffset.Enter += new EventHandler(NumericEndOffset_Enter);
            numericEndOffset.Leave += new EventHandler(NumericEndOffset_Leave);

            // Setting this fires m_SearchLeftSide_CheckedChanged, which sets _SelectedSearchSide
            // to +1 and unchecks the right box. _SingleSelectedWire is still null, so no part is
            // changed.
            m_SearchLeftSide.Checked = true;
            m_AutoViewCenter.Checked = true;

            VrEnvironment.SessionStarted += new EventHandler(VrEnvironment_SessionStarted);
            BuildControls();
            pvInitializePosInputData();
            // Activates the Edge layout. The comboBox1.SelectedIndex assignment below fires the
            // change handler, which activates it again after a Clear.
            pvActivateGeometryTemplate(0);

            numericStartOffset.Width = numericStartOffset.Width + 1;
            numericEndOffset.Width = numericEndOffset.Width + 1;

            // Fills the workpiece combo from ArcWorkpiece groups in the station. Selecting an
            // entry there fires its handler, which fills the path group list and the wire name.
            RefreshMarkupGroupList();
            // Changing from no selection to index 0 fires comboBox1_SelectedIndexChanged. That
            // handler clears and re-activates the Edge shape and turns picking off.
            comboBox1.SelectedIndex = 0;
            // The Existing/New radio buttons and the name box are hidden; grouping is driven by
            // the workpiece and path group combo boxes instead.
            rdoExistingMarkup.Visible = false;
            rdoNewMarkup.Visible = false;
            txtNewMarkupGCG.Visible = false;
            label3.Visible = false;
        }

        /// <summary>
        /// Creates the four PosInputs in groupBox2 at a 5-pixel left margin, each directly under
        /// the previous one with no gap. With inputs of height h they land at y 0, h, 2h and 3h;
        /// pvActivateGeometryTemplate later re-stacks the active ones. It then fills the reference
        /// frame list.
        /// </summary>
        private void BuildControls()
        {
            int hSpacing = 5;  //Horizontal spacing of controls
            Control ctlPrev = null;
            int w = groupBox2.Width - (2 * hSpacing);
            int groupboxHeight = 0;

            for (int i = 0; i < 4; i++)
            {
                posInputs[i] = new PosInput(i);
                posInputs[i].Width = w;
                posInputs[i].Anchor = AnchorStyles.Top | AnchorStyles.Left| AnchorStyles.Right;
                // These two events drive target switching and the Create button state.
                posInputs[i].SelectPosInput += new DRAVEVIO.Robotics.RobotStudioArc.UI.PosInput.PosInputEventHandler(PosInput_SelectPosInput);
                posInputs[i].ValueChanged += new DRAVEVIO.Robotics.RobotStudioArc.UI.PosInput.PosInputEventHandler(PosInput_ValueChanged);
                groupBox2.Controls.Add(posInputs[i]);

                posInputs[i].Location = LocationNextControl(ctlPrev, hSpacing, 0);
                ctlPrev = posInputs[i];
                groupboxHeight = groupboxHeight + ctlPrev.Height;
            }

            refCoordSys = new DRAVEVIO.Robotics.RobotStudio.Stations.Forms.RefCoordSys();

            worldRefCoordSys = new WorldRefCoordSys("World");
            ucsRefCoordSys = new UcsRefCoordSys("UCS");
            RsTask activeTask = Station.ActiveStation?.ActiveTask;
            if (activeTask != null)
            {
                // The work object frame is offered only when a task exists. Without one, the list
                // holds World and UCS.
                parentRefCoordSys = new ParentRefCoordSys(activeTask.ActiveWorkObject.Name);
                parentRefCoordSys.Transform = activeTask.ActiveWorkObject.ObjectFrame;
            }

            refCoordSys.Items.Add(worldRefCoordSys);
            if (parentRefCoordSys != null)
                refCoordSys.Items.Add(parentRefCoordSys);
            refCoordSys.Items.Add(ucsRefCoordSys);
        }

        /// <summary>
        /// Builds label data for each shape's inputs. One line uses start and end. Two lines put a
        /// corner between them. The circular shape uses start, a circle point and end.
        /// </summary>
        private void pvInitializePosInputData()
        {
            posInputData = new PosInputData[4, 4];
            posInputData[0, 0] = new PosInputData(ResManager.GetString("TextWeldStart"), string.Empty, 16, 0, false, true);
            posInputData[0, 1] = new PosInputData(ResManager.GetString("TextWeldEnd"), string.Empty, 16, 0, false, true);

            posInputData[1, 0] = new PosInputData(ResManager.GetString("TextWeldStart"), string.Empty, 16, 0, false, true);
            posInputData[1, 1] = new PosInputData(ResManager.GetString("TextCorner"), string.Empty, 16, 0, false, true);
            posInputData[1, 2] = new PosInputData(ResManager.GetString("TextWeldEnd"), string.Empty, 16, 0, false, true);

            posInputData[2, 0] = new PosInputData(ResManager.GetString("TextWeldStart"), string.Empty, 16, 0, false, true);
            posInputData[2, 1] = new PosInputData(ResManager.GetString("TextStartCircle"), string.Empty, 16, 0, false, true);
            posInputData[2, 2] = new PosInputData(ResManager.GetString("TextEndCircle"), string.Empty, 16, 0, false, true);
            posInputData[2, 3] = new PosInputData(ResManager.GetString("TextWeldEnd"), string.Empty, 16, 0, false, true);

            posInputData[3, 0] = new PosInputData(ResManager.GetString("TextWeldStart"), string.Empty, 16, 0, false, true);
            posInputData[3, 1] = new PosInputData(ResManager.GetString("TextCircPoint"), string.Empty, 16, 0, false, true);
            posInputData[3, 2] = new PosInputData(ResManager.GetString("TextEndCircle"), string.Empty, 16, 0, false, true);
        }

        private void DisableDashLineAndArc()
        {
            m_dashArcUC.Visible = false;
            m_dashLineUC.Visible = false;
        }

        /// <summary>
        /// Shows or hides the length labels and the Remove Last and Reverse buttons, and resets the
        /// length text. It places the Active Markup group 10 pixels under the Reverse button. The
        /// start offset box is shown either way.
        /// </summary>
        private void EnableDisableEdgeLengthUIElements(bool isEnable)
        {
            m_lblTotalEdgeLength.Visible = isEnable;
            m_lblEdgeLength.Top = m_lblTotalEdgeLength.Top;
            m_lblEdgeLength.Text = "0";
            m_lblEdgeLength.Visible = isEnable;
            m_RemoveLastCurve.Visible = isEnable;
            m_ReverseDir.Visible = isEnable;
            groupBox1.Top = m_ReverseDir.Top + m_ReverseDir.Height + 10;

            numericStartOffset.Show();
        }

        /// <summary>
        /// Stacks the controls under groupBox2 with 10-pixel gaps and a 20-pixel gap before the
        /// buttons. For example, groupBox2 at top 115 and height 220 puts groupBox1 at 345. The
        /// dash sub-panel sizes groupBox2 before this runs.
        /// </summary>
        private void SetUIForArcAndDashSegments()
        {
            groupBox1.Top = groupBox2.Top + groupBox2.Height + 10;
            label8.Top = groupBox1.Top + groupBox1.Height + 10;
            m_SearchLeftSide.Top = label8.Top + label8.Height + 10;
            m_SearchRightSide.Top = label8.Top + label8.Height + 10;
            numericStartOffset.Top = m_SearchLeftSide.Top + m_SearchLeftSide.Height + 10;
            numericEndOffset.Top = m_SearchRightSide.Top + m_SearchRightSide.Height + 10;
            m_CreateCurve.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
            m_ClearCurve.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
            m_CloseMarkup.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
        }

        /// <summary>
        /// Restores groupBox2 to 268 by 220, because the point and dash shapes resize it. It then
        /// stacks the length label, the Remove Last/Reverse row and the remaining controls below.
        /// </summary>
        private void SetUIForEdgeAndCurve()
        {
            groupBox2.Size = new System.Drawing.Size(268, 220);

            m_lblTotalEdgeLength.Top = groupBox2.Top + groupBox2.Height + 10;
            m_RemoveLastCurve.Top = m_lblTotalEdgeLength.Top + m_lblTotalEdgeLength.Height + 10;
            m_ReverseDir.Top = m_lblTotalEdgeLength.Top + m_lblTotalEdgeLength.Height + 10;
            groupBox1.Top = m_ReverseDir.Top + m_ReverseDir.Height + 10;
            label8.Top = groupBox1.Top + groupBox1.Height + 10;
            m_SearchLeftSide.Top = label8.Top + label8.Height + 10;
            m_SearchRightSide.Top = label8.Top + label8.Height + 10;
            numericStartOffset.Top = m_SearchLeftSide.Top + m_SearchLeftSide.Height + 10;
            numericEndOffset.Top = m_SearchRightSide.Top + m_SearchRightSide.Height + 10;
            m_CreateCurve.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
            m_ClearCurve.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
            m_CloseMarkup.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
        }

        /// <summary>
        /// Same stacking as the dash layout, used by the point shapes after they size groupBox2
        /// around their inputs.
        /// </summary>
        private void SetUIForOtherSegments()
        {
            groupBox1.Top = groupBox2.Top + groupBox2.Height + 10;
            label8.Top = groupBox1.Top + groupBox1.Height + 10;
            m_SearchLeftSide.Top = label8.Top + label8.Height + 10;
            m_SearchRightSide.Top = label8.Top + label8.Height + 10;
            numericStartOffset.Top = m_SearchLeftSide.Top + m_SearchLeftSide.Height + 10;
            numericEndOffset.Top = m_SearchRightSide.Top + m_SearchRightSide.Height + 10;
            m_CreateCurve.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
            m_ClearCurve.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
            m_CloseMarkup.Top = numericStartOffset.Top + numericStartOffset.Height + 20;
        }

        /// <summary>
        /// Re-initializes every PosInput. For Edge and Curve it hides the inputs and shows the edge
        /// list. For the other shapes it activates the inputs they need, sizes groupBox2 and
        /// repositions the panel. Clear and every Create branch call it, so it also returns the
        /// panel to a fresh input state.
        /// </summary>
        private void pvActivateGeometryTemplate(int GeometryTemplateIndex)
        {

            int i;
            double ePrecision = 0.004;
            int ctlvpos;
            for (i = 0; i < posInputs.Length; i++)
            {
                posInputs[i].InitControl(i, 2, refCoordSys);
            }
            ctlvpos = 4;

            // Edge and Curve return early, so the target, arrow and auto-advance settings at the
            // end are left untouched for them.
            if (GeometryTemplateIndex <= 1) //Edge or Curve
            {
                SetUIForEdgeAndCurve();
                m_listBoxEdges.Visible = true;
                EnableDisableEdgeLengthUIElements(true);
                DisableDashLineAndArc();

                //Set Geometry to No points
                foreach (PosInput p in posInputs)
                {
                    p.Visible = false;
                }

                return;
            }

            m_listBoxEdges.Visible = false;
            EnableDisableEdgeLengthUIElements(false);

            switch (GeometryTemplateIndex)
            {
                case 2:
                    DisableDashLineAndArc();

                    posInputs[0].Size = new System.Drawing.Size(270, 47);
                    posInputs[1].Size = new System.Drawing.Size(270, 47);
                    // groupBox2 is sized from the inputs' current Top, which is still the one from
                    // the previous layout. The active inputs are re-stacked only after the switch.
                    groupBox2.Height = posInputs[1].Top + posInputs[1].Height + 10;
                    groupBox2.Width = posInputs[1].Width + 10;
                    posInputs[0].ActivateControl(posInputData[0, 0], ePrecision);
                    posInputs[1].ActivateControl(posInputData[0, 1], ePrecision);

                    SetUIForOtherSegments();

                    break;
                case 3:
                    DisableDashLineAndArc();

                    posInputs[0].Size = new System.Drawing.Size(270, 47);
                    posInputs[1].Size = new System.Drawing.Size(270, 47);
                    posInputs[2].Size = new System.Drawing.Size(270, 47);
                    groupBox2.Height = posInputs[2].Top + posInputs[2].Height + 10;
                    groupBox2.Width = posInputs[2].Width + 10;
                    
                    posInputs[0].ActivateControl(posInputData[1, 0], ePrecision);
                    posInputs[1].ActivateControl(posInputData[1, 1], ePrecision);
                    posInputs[2].ActivateControl(posInputData[1, 2], ePrecision);
                    SetUIForOtherSegments();

                    break;
                case 4:
                    DisableDashLineAndArc();

                    posInputs[0].Size = new System.Drawing.Size(270, 47);
                    posInputs[1].Size = new System.Drawing.Size(270, 47);
                    posInputs[2].Size = new System.Drawing.Size(270, 47);
                    groupBox2.Height = posInputs[2].Top + posInputs[2].Height + 10;
                    groupBox2.Width = posInputs[2].Width + 10;

                    // The circular shape reads row 3 of posInputData: start, circle point, end.
                    posInputs[0].ActivateControl(posInputData[3, 0], ePrecision);
                    posInputs[1].ActivateControl(posInputData[3, 1], ePrecision);
                    posInputs[2].ActivateControl(posInputData[3, 2], ePrecision);

                    SetUIForOtherSegments();

                    break;
                case 5:
                    // The dash shapes take their points in their own sub-panel, which also decides
                    // groupBox2's size.
                    m_dashLineUC.Visible = true;
                    m_dashArcUC.Visible = false;
                    m_dashLineUC.AdjustFormHeight();
                    groupBox2.Height = m_dashLineUC.Height;
                    groupBox2.Width = m_dashLineUC.Width;

                    SetUIForArcAndDashSegments();
                    m_dashLineUC.SetDefaultFocus();
                    break;
                case 6:
                    m_dashLineUC.Visible = false;
                    m_dashArcUC.Visible = true;
                    m_dashArcUC.AdjustFormHeight();
                    groupBox2.Height = m_dashArcUC.Height;
                    groupBox2.Width = m_dashArcUC.Width;

                    SetUIForArcAndDashSegments();
                    m_dashArcUC.SetDefaultFocus();
                    break;
            }

            //positioning PosInput controls for two and three point modes
            foreach (PosInput p in posInputs)
            {
                // Active inputs are stacked from y 4 with a 2-pixel gap; with 47-pixel inputs the
                // tops are 4, 53 and 102. Inactive inputs are hidden.
                if (p.IsActive)
                {
                    p.Visible = true;
                    p.Top = ctlvpos;
                    ctlvpos = p.Bottom + 2;
                }
                else
                {
                    p.Visible = false;
                }
            }

            // Picking starts at the first input, with auto-advance on. Create stays off until
            // every input holds valid data.
            m_ActivePosInput = posInputs[0];
            m_ActivePosInput.ShowArrow = true;
            m_CreateCurve.Enabled = false;
            _AutoIncrementEnabled = true;
        }

        /// <summary>
        /// Clicking the input that already shows the arrow turns picking off and hides the arrow.
        /// Clicking any other input makes it the pick target and turns picking on. When every input
        /// is already filled, the view centers on the chosen input and auto-advance stops, so the
        /// next pick replaces only that input.
        /// </summary>
        private void PosInput_SelectPosInput(object r, EventArgs e)
        {
            if (m_ActivePosInput == null)
            {
                return;
            }

            PosInput p = (PosInput)r;

            if (m_ActivePosInput.ShowArrow)
            {
                if (p.Index == m_ActivePosInput.Index)
                {
                    DisableGraphicPick();
                    m_ActivePosInput.ShowArrow = false;
                    return;
                }
            }

            m_ActivePosInput.ShowArrow = false;
            m_ActivePosInput = (DRAVEVIO.Robotics.RobotStudioArc.UI.PosInput)r;
            m_ActivePosInput.ShowArrow = true;

            if (pvAllDataEntered())
            {
                m_ActivePosInput.SetViewCenter();
                _AutoIncrementEnabled = false;
            }

            EnableGraphicPick();
        }

        /// <summary>
        /// Keeps Create in step with typed edits as well as with picks.
        /// </summary>
        private void PosInput_ValueChanged(object r, EventArgs e)
        {
            m_CreateCurve.Enabled = pvAllDataEntered();
        }

        /// <summary>
        /// First checks that each active PosInput has a valid position distinct from the others. It
        /// then applies the shape's geometric rule: an angle window for two lines, an arc test for
        /// the circle, or the dash sub-panel's own point check. The one-line shape has no extra
        /// rule and passes once its inputs are valid.
        /// </summary>
        private bool pvAllDataEntered()
        {
            // Only the Edge shape skips this loop, because _IndexPathFromEdgesTemplate stays 0.
            if (_GeometryTemplateIndex != _IndexPathFromEdgesTemplate)
            {
                for (int i = 0; i < posInputs.Length; i++)
                {
                    if (pvPsInputsDataNotValid(i))
                    {
                        return false;
                    }
                }
            }

            if (_GeometryTemplateIndex == 3)
            {
                // Input 1, the corner, is both the end of the first line and the start of the
                // second.
                if (!IsValidTwoLinearVectors(posInputs[0].Position, posInputs[1].Position, posInputs[1].Position, posInputs[2].Position))
                    return false;
            }
            else if (_GeometryTemplateIndex == 4)
            {
                if (!IsValidCircleSegment(posInputs[0].Position, posInputs[1].Position, posInputs[2].Position))
                    return false;
            }
            else if (_GeometryTemplateIndex == 5)
            {
                if (!m_dashLineUC.IsGraphicPointsEntered())
                    return false;
            }
            else if (_GeometryTemplateIndex == 6)
            {
                if (!m_dashArcUC.IsGraphicPointsEntered())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when an active input has no valid picked position, or lies within 0.0001 of
        /// another active input. Inactive inputs never fail. pvAllDataEntered stops at the first
        /// failure, so each check logs at most one too-close warning.
        /// </summary>
        private bool pvPsInputsDataNotValid(int Index)
        {
            if (posInputs[Index].IsActive)
            {
                if (!posInputs[Index].PickPositionValid)
                {
                    return true;
                }
                // check if position is identical to other defined positions
                for (int i = 0; i < posInputs.Length; i++)
                {
                    if (Index != i)
                    {
                        if (posInputs[i].IsActive)
                        {
                            Vector3 d = posInputs[Index].Position.Subtract(posInputs[i].Position);
                            if (d.Length() < 0.0001)// 0.1 mm
                            {
                                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ControlHeaderText + ": ", ResManager.GetString("OUTPUT_TARGETS_TOO_CLOSE"));
                                return true;
                            }

                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Accepts the two directions when the angle between them is above 0 and below 3π/4 (135
        /// degrees). For points (0,0,0), (1,0,0) and (1,1,0) the angle is π/2, so they are valid. A
        /// straight continuation gives 0 and a full turn back gives π; both are rejected. Any
        /// exception leaves the result false, and every false result logs an error.
        /// </summary>
        private bool IsValidTwoLinearVectors(Vector3 v1Start, Vector3 v1End, Vector3 v2Start, Vector3 v2End)
        {
            bool bValid = false;

            try
            {
                Vector3 v1 = v1End.Subtract(v1Start);
                v1.Normalize();

                Vector3 v2 = v2End.Subtract(v2Start);
                v2.Normalize();

                double dAngle = v1.Angle(v2);
                if (dAngle > 0 && dAngle < ((System.Math.PI * 3.0)/4.0))
                {
                    bValid = true;
                }
            }
            catch { }

            if (!bValid)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, ControlHeaderText + " " + ResManager.GetString("MSG_InvalidInput"), ResManager.GetString("MSG_InvalidAngleBetweenWelds"));
            }

            return bValid;
        }

        /// <summary>
        /// Fits a circle through the three points and measures angles from its center. The p1→p2
        /// and p2→p3 angles must sum to at most π, and the p1→p3 angle must exceed each of them, so
        /// p2 lies between the ends on at most half a circle. Points at 0°, 45° and 90° give 45+45
        /// ≤ 180 and 90 &gt; 45, so they are valid. Points at 0°, 100° and 200° sum to 200 and are
        /// rejected. A failed fit or an exception also gives false and logs an error.
        /// </summary>
        bool IsValidCircleSegment(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            bool bValid = false;

            try
            {
                double radius = 0.0;
                Vector3 P0 = new Vector3(); //Center of circle
                Vector3 Cor = new Vector3();
                if (MathFunctions.ThreePointCircle(p1, p2, p3, ref radius, ref P0, ref Cor))
                {
                    Vector3 Rp1 = (p1.Subtract(P0));
                    Rp1.Normalize();
                    Vector3 Rp2 = (p2.Subtract(P0));
                    Rp2.Normalize();
                    Vector3 Rp3 = (p3.Subtract(P0));
                    Rp3.Normalize();

                    double dAngle1 = Rp1.Angle(Rp2);
                    double dAngle2 = Rp2.Angle(Rp3);
                    double dAngle12 = Rp1.Angle(Rp3);

                    if ((dAngle1 + dAngle2) <= System.Math.PI)
                    {
                        if (dAngle12 > dAngle1 && dAngle12 > dAngle2)
                            bValid = true;
                    }
                }
            }
            catch { }

            if (!bValid)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, ControlHeaderText + " " + ResManager.GetString("MSG_InvalidCircleSegment"), ResManager.GetString("MSG_CirularAngleLessThan180Deg"));
            }

            return bValid;
        }

        /// <summary>
        /// Places a control at the given left offset, ySpacing below the previous control, or
        /// ySpacing from the top when there is none. For example, left 5 with a previous Bottom of
        /// 47 and spacing 0 gives (5, 47).
        /// </summary>
        private System.Drawing.Point LocationNextControl(Control ctrl, int left, int ySpacing)
        {
            if (ctrl != null)
            {
                return new System.Drawing.Point(left, ctrl.Bottom + ySpacing);
            }
            else
                return new System.Drawing.Point(left, ySpacing);

        }

        /// <summary>
        /// Advances only when the next index exists and is active. For the one-line shape, a pick
        /// on input 1 keeps the target there because input 2 is inactive.
        /// </summary>
        private void SelectNexPosInputControl()
        {
            int capIndex = m_ActivePosInput.Index;
            if (capIndex + 1 < posInputs.Length)
            {
                if (posInputs[capIndex + 1].IsActive)
                {
                    m_ActivePosInput.ShowArrow = false;
                    m_ActivePosInput = posInputs[capIndex + 1];
                    m_ActivePosInput.ShowArrow = true;
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// ClearUI restores the picker modes and drops the path generator; after it, every PosInput
        /// is reset.
        /// </summary>
        public override void DeactivateControl()
        {   
            ClearUI();
            
            for (int i = 0; i < posInputs.Length; i++)
            {
                posInputs[i].ResetControl();
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Unhooks the handlers, tears down the path generator (which restores the picker modes)
        /// and removes the markup labels. After this, _pathGenerator is null.
        /// </summary>
        private void ClearUI()
        {
            VrEnvironment.SessionStarted -= new EventHandler(VrEnvironment_SessionStarted);
            Selection.SelectedObjects.ObjectAdded -= new SelectionEventHandler(SelectedObjects_ObjectAdded);
            ResetPathGeneratorInstance();
            ShowLabelManager.Instance.RemoveAllLabel(LabelType.Markup);
            _SingleSelectedWire = null;
        }

        /// <summary>
        /// Labels the selected wire part, a selected wire's owning part, or every wire part in a
        /// selected group. With auto view center checked, it centers the view on the path start.
        /// Only the single-part and wire cases load the search side controls; for groups
        /// _SingleSelectedWire stays null.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            _SingleSelectedWire = null;
            if (Selection.SelectedObjects.SingleSelectedObject is ProjectObject PrjObj && PrjObj.TypeDisplayName == "Part")
            {
                Part WirePart = (Part)PrjObj;
                // IsWirePart guards the Bodies[0].Wires[0] access below.
                if (IsWirePart(WirePart))
                {
                    ShowLabelManager.Instance.AddLabel(WirePart, null);
                    Wire W = WirePart.Bodies[0].Wires[0];
                    Vector3 StartPositionGlobal = GlobalStartPosition(W);
                    if (m_AutoViewCenter.Checked)
                        SetViewCenter(StartPositionGlobal);
                    UpdateSearchSideControls(WirePart);
                }
            }
            else if (Selection.SelectedObjects.SingleSelectedObject is ProjectObject PrjObj2 && PrjObj2.TypeDisplayName == "Wire")
            {
                Wire W = (Wire)PrjObj2;
                var part = W.GetInternalParentOfType<Part>();
                ShowLabelManager.Instance.AddLabel(part, null);
                Vector3 StartPositionGlobal = GlobalStartPosition(W);
                if (m_AutoViewCenter.Checked)
                    SetViewCenter(StartPositionGlobal);
                var wirePart = W.GetInternalParentOfType<Part>();
                UpdateSearchSideControls(wirePart);
            }
            else if (Selection.SelectedObjects.SingleSelectedObject is ProjectObject PrjObj3 && PrjObj3.TypeDisplayName == "Group")
            {
                ShowLabelManager.Instance.RemoveAllLabel(LabelType.Markup);
                int i = 0;
                Vector3 ViewCenterPosition = new Vector3();
                bool ViewCenterSet = false;
                string WirePartNames = $"{PrjObj3.Name}\r\n";

                foreach(ProjectObject pO in PrjObj3.Children)
                {
                    if (pO.TypeDisplayName == "Part")
                    {
                        Part WirePart = (Part)pO;
                        if (IsWirePart(WirePart))
                        {
                            Wire W = WirePart.Bodies[0].Wires[0];
                            Vector3 StartPositionGlobal = GlobalStartPosition(W);
                            // Each later start is averaged with the running value rather than with
                            // all earlier starts. Starts at x 0, 2 and 4 give 0, then 1, then 2.5.
                            if(i>0)
                                ViewCenterPosition = ViewCenterPosition.Add(StartPositionGlobal).Multiply(0.5) ;
                            else
                                ViewCenterPosition = StartPositionGlobal;
                            ShowLabelManager.Instance.AddLabel(WirePart, null);
                            ViewCenterSet = true;
                            i++;
                        }
                    }
                }

                if (m_AutoViewCenter.Checked && ViewCenterSet)
                    SetViewCenter(ViewCenterPosition);

            }

        }

        /// <summary>
        /// Centers each open graphic view that can take focus on the given point.
        /// </summary>
        public static void SetViewCenter(Vector3 ViewCenter)
        {
            foreach (DRAVEVIO.Robotics.RobotStudio.Environment.Window GraphicW in DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment.Windows)
            {
                if (GraphicW.Control is GraphicControl GPcontrol)
                {
                    if (GPcontrol.CanFocus)
                    {
                        GPcontrol.ViewCenter(ViewCenter, 0.3f);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a throwaway path generator holding only this wire and reads the translation of its
        /// first frame, then clears it. Returns the zero vector when no frames are produced.
        /// </summary>
        Vector3 GlobalStartPosition(Wire w)
        {
            Vector3 StartPositionGlobal = new Vector3();
            PathGenerator pg = new PathGenerator();
            pg.AddWire(w);
            pg.GenerateMatrices();
            List<Matrix4> Matrices = pg.GetMatrices();
            if (Matrices.Count > 0)
                StartPositionGlobal = Matrices[0].Translation;
            pg.ClearPreview();
            pg.Clear();
            return StartPositionGlobal;
        }

        /// <summary>
        /// A part counts as a wire part when its first body has at least one wire. The body count
        /// is tested first, so Bodies[0] is never read on an empty list.
        /// </summary>
        bool IsWirePart(Part WirePart)
        {
            return (WirePart.Bodies.Count == 0 || WirePart.Bodies[0].Wires.Count == 0) ? false : true;
        }

        private void VrEnvironment_SessionStarted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows a hover preview of what a pick would add. Faces always preview; anything that is
        /// neither face nor wire clears the preview. Exceptions are caught and logged.
        /// </summary>
        private void GraphicPicker_GraphicPickPreview(object sender, GraphicPickEventArgs e)
        {
            var face = e.PickedObject as Face;
            var wire = e.PickedObject as Wire;
            if (face != null)
            {
                try
                {
                    _pathGenerator?.Preview(face, e.PickedPosition);
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(new LogMessage("GraphicPicker_GraphicPickPreview " + ex.Message));
                }
            }
            else if (wire != null)
            {
                try
                {
                    var part = wire.GetInternalParentOfType<Part>();
                    if (part != null && ! part.BasePlateSearchSideDefined())   //Only wires without existing Base plate info are pickable.
                        _pathGenerator?.Preview(wire, e.PickedPosition);
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(new LogMessage("GraphicPicker_GraphicPickPreview " + ex.Message));
                }
            }
            else
            {
                _pathGenerator?.ClearPreview();
            }
        }

        /// <summary>
        /// Creates the path generator and draws its graphics, saves the picker's current modes,
        /// then switches picking to markup selection with face snapping. ResetPathGeneratorInstance
        /// later restores the saved modes.
        /// </summary>
        private void InitializeProcessMarkup()
        {
            _pathGenerator = MoveToHelper.GetDefaultPathGenerator(0.2, 0.00001, 0.0002);
            _pathGenerator.UpdateGraphics();
            _StoredSelectionMode = (int)gc.Picker.SelectionMode;
            _StoredSnapMode = (int)gc.Picker.SnapMode;
            gc.Picker.SelectionMode = SelectionModes.Markup;
            gc.Picker.SnapMode = SnapMode.Face;
            ExistingMarkupIsChecked();
        }

        /// <summary>
        /// Runs only while a path generator and an active graphic control exist, so a second call
        /// does nothing. It clears the path and the cable previews, unhooks the pick handlers and
        /// restores the saved picker modes.
        /// </summary>
        private void ResetPathGeneratorInstance()
        {
            if ((_pathGenerator != null) && (GraphicControl.ActiveGraphicControl != null))
            {
                ClearMarkupDetails();
                ClearMarkupTempGraphics();
                _pathGenerator = null;
                GraphicPicker.GraphicPick -= this.GraphicPicker_GraphicPick;
                GraphicPicker.GraphicPickPreview -= new GraphicPickEventHandler(GraphicPicker_GraphicPickPreview);
                gc.Picker.SelectionMode = (SelectionModes)_StoredSelectionMode;
                gc.Picker.SnapMode = (SnapMode)_StoredSnapMode;
            }
        }

        /// <summary>
        /// Handles picks of faces and wires only. For Edge and Curve, a pick sets the start or end
        /// offset point when that offset box is armed, otherwise appends edges through
        /// HandleSelection; the generator's offsets are then copied into the boxes. For point
        /// shapes, it names the wire if needed, stores the pick in the active input, and either
        /// enables Create or advances the target. After any pick, the picked object's part goes to
        /// RefreshActiveMarkup.
        /// </summary>
        protected override void GraphicPicker_GraphicPick(object sender, GraphicPickEventArgs e)
        {
            var pObj = e.PickedObject;
            if (pObj?.TypeDisplayName == "Face" || pObj?.TypeDisplayName == "Wire")
            {
                if (_GeometryTemplateIndex <= 1) //edge or curve
                {
                    if (_selectStart)
                    {
                        _pathGenerator.SetStartOffsetPoint(e.PickedPosition);
                        _selectStart = false;
                        // Restores the normal background by copying the other box's color.
                        numericStartOffset.BackColor = numericEndOffset.BackColor;
                        _pathGenerator.UpdateGraphics();
                    }
                    else if (_selectEnd)
                    {
                        _pathGenerator.SetEndOffsetPoint(e.PickedPosition);
                        _selectEnd = false;
                        numericEndOffset.BackColor = numericStartOffset.BackColor;
                        _pathGenerator.UpdateGraphics();
                    }
                    else
                    {
                        if (pObj?.TypeDisplayName == "Wire")
                        {
                            var wire = e.PickedObject as Wire;
                            var part = wire.GetInternalParentOfType<Part>();
                            // A wire whose part already has a base plate search side counts as an
                            // existing markup and is refused.
                            if (part != null && part.BasePlateSearchSideDefined())
                            {
                                Logger.AddMessage(new LogMessage(part.Name + " already used as a markup"));
                                return;
                            }
                        }

                            Vector3 StartPositionGlobal = HandleSelection(pObj, e.PickedPosition, false);
                        numericStartOffset.Enabled = true;
                        numericEndOffset.Enabled = true;
                        // HandleSelection returns the zero vector on failure, so the length test
                        // skips centering then. Otherwise the view moves to the last frame of the
                        // path.
                        if (m_AutoViewCenter.Checked && StartPositionGlobal.Length() > 0)
                            SetViewCenter(StartPositionGlobal);

                    }
                    numericStartOffset.Value = _pathGenerator.StartOffsetLength;
                    numericEndOffset.Value = _pathGenerator.EndOffsetLength;
                }
                else
                {
                    // Only an empty name is filled in. For part 'Plate' with 'Plate_1' and
                    // 'Plate_2' present, the name becomes 'Plate_3'.
                    if (m_CurveName.Text == string.Empty)
                    {
                        Part p =pObj?.GetInternalParentOfType<Part>();
                        if (p != null)
                        {
                            Station s = p.GetInternalParentOfType<Station>();
                            m_CurveName.Text = GetValidWeldName(s, p.Name + "_");
                        }

                        HandleMarkupGroup(p);
                    }

                    
                    // IsWithin excludes both bounds, so only shapes 2 to 4 store the input's data,
                    // in row index minus 2 (shape 3 uses row 1).
                    if (IsWithin(_GeometryTemplateIndex, 1, 5))
                    {
                        posInputData[_GeometryTemplateIndex -2, m_ActivePosInput.Index] = m_ActivePosInput.GetActivePosInputData();
                    }

                    m_ActivePosInput.Matrix = new Matrix4(e.PickedPosition);
                    if (pvAllDataEntered())
                    {
                        m_CreateCurve.Enabled = true;
                        m_ActivePosInput.ShowArrow = true;
                    }
                    else
                    {
                        m_CreateCurve.Enabled = false;
                        if (_AutoIncrementEnabled)
                        {
                            SelectNexPosInputControl();
                        }
                        else
                        {
                            m_ActivePosInput.ShowArrow = true;
                        }
                    }

                }
            }

            var part1 = pObj?.GetInternalParentOfType<Part>();
            RefreshActiveMarkup(part1);

        }

        /// <summary>
        /// Acts only when a part was picked and no workpiece entry is selected. With empty combo
        /// text, it snapshots the items, then selects the entry whose text equals the part name or
        /// adds the part as a new entry. With typed text, it selects an exact match if there is
        /// one.
        /// </summary>
        private void RefreshActiveMarkup(Part part)
        {
            if (part != null && cboMarkupGroupList.SelectedItem == null)
            {
                int idx;
                if (cboMarkupGroupList.Text.Trim().Length == 0)
                {
                    markupGroupList = cboMarkupGroupList.Items.Cast<object>().ToArray();

                    idx = cboMarkupGroupList.FindStringExact(part.Name);
                    if (idx == -1)
                    {
                        cboMarkupGroupList.Items.Add(part);
                        cboMarkupGroupList.SelectedIndex = cboMarkupGroupList.Items.Count - 1;
                    }
                    else
                    {
                        cboMarkupGroupList.SelectedIndex = idx;
                    }
                }
                else
                {
                    idx = cboMarkupGroupList.FindStringExact(cboMarkupGroupList.Text);
                    if (idx >= 0)
                    {
                        cboMarkupGroupList.SelectedIndex = idx;
                    }
                }
            }
        }
        /// <summary>
        /// Excludes both bounds: IsWithin(3, 1, 5) is true and IsWithin(5, 1, 5) is false.
        /// </summary>
        private bool IsWithin(int value, int minimum, int maximum)
        {
            return value > minimum && value < maximum;
        }

        /// <summary>
        /// Adds the edges under a picked face or wire to the path and redraws the whole path as a
        /// translucent yellow tube. On the first edge it names the wire after its part, then lists
        /// and measures the new coedges. It returns the translation of the path's last frame. Any
        /// exception is logged and yields the zero vector, which callers read as nothing to center
        /// on.
        /// </summary>
        private Vector3 HandleSelection(ProjectObject pObj, Vector3 pickedPosition, bool extendPath)
        {
            try
            {
                if (pObj == null || (!(pObj is Face) && (!(pObj is Wire))))
                    return new Vector3();
                Coedge[] addedCoedges = null;
                if (pObj is Face)
                {
                    addedCoedges = _pathGenerator.AddFaceEdge((Face)pObj, pickedPosition, extendPath);
                }
                else if (pObj is Wire)
                {
                    addedCoedges = _pathGenerator.AddWireEdge((Wire)pObj, pickedPosition, extendPath);
                }
                if (_pathGenerator.IsClosed)
                {
                    Helper.OutputLogDebug(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Information,
                    "Wire is Closed");
                }

                TemporaryGraphicCollection tg = ProcessPacHelper.GetTemporaryGraphicCollection(false);
                const double eWireSizeFactor = 0.08;
                // The tube radius scales with the graphics frame size option; a frame size of 0.1
                // gives 0.008.
                double eTubeRadius = ((double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current")) * eWireSizeFactor;
                _pathGenerator.GenerateMatrices();
                _pathGenerator.GetCoedges();

                List<Matrix4> matrices = _pathGenerator.GetMatrices();
                List<RsPointType> lsRsPointType = _pathGenerator.GetMatrixTypeInPath();
                Vector3[] displayPoints = MoveToHelper.GetDisplayTubeArray(matrices, lsRsPointType, eTubeRadius).ToArray();
                // One graphic is added per call, which keeps markupTemporaryGraphics in step with
                // picks for Remove Last. An empty matrix list makes matrices[0] throw, and the
                // catch handles it.
                markupTemporaryGraphics.Add(tg.DrawCable(matrices[0], eTubeRadius, displayPoints, Color.FromArgb(175, Color.Yellow)));


                Part WirePart = null;
                if (addedCoedges != null)
                {
                    WirePart = pObj.GetInternalParentOfType<Part>();

                    // Only the first edge sets the name, and only while the name box is empty,
                    // using the part name plus an underscore as the prefix.
                    if (_EdgeCount == 0 && WirePart != null && m_CurveName.Text == string.Empty)
                    {
                        Station s = WirePart.GetInternalParentOfType<Station>();
                        m_CurveName.Text = GetValidWeldName(s, WirePart.Name + "_");
                    }

                    foreach (Coedge coedge in addedCoedges)
                    {
                        _EdgeCount++;
                        // Each edge is inserted just before the trailing prompt, so the prompt
                        // stays last.
                        m_listBoxEdges.Items.Insert(m_listBoxEdges.Items.Count - 1, GetEdgeName(coedge));
                        _EdgeLength += coedge.Edge.Length;
                    }

                    HandleMarkupGroup(WirePart);

                    string st = CalculateMarkupLength();
                    m_lblEdgeLength.Text = st;
                }

                m_EdgeCount.Text = _EdgeCount.ToString();
                HandleMarkupButtons();

                _pathGenerator.GenerateMatrices();
                var webStations = _pathGenerator.GetMatrices();
                if (webStations.Count > 0)
                    return webStations[webStations.Count - 1].Translation;
                else
                    return new Vector3();
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }

            return new Vector3();
        }

        private void HandleMarkupGroup(Part p)
        {
        }

        private static List<Vector3> GetCircleSegmentsPoints(Matrix4 ToCableFrame, Vector3 p1, Vector3 p2, Vector3 p3, double TubeRadius)
        {
            List<Vector3> Points = new List<Vector3>();
            double radius = 0.0;
            Vector3 P0 = new Vector3(); //Center of circle
            Vector3 Cor = new Vector3();
            if (MathFunctions.ThreePointCircle(p1, p2, p3, ref radius, ref P0, ref Cor))
            {
                Matrix4 PlaneMatrix = Matrix4.FromTwoPointXZ(P0, p1, P0.Add(Cor));
                Vector3 midPoint = PlaneMatrix.Inverse().MultiplyPoint(p2);
                double dStepAngle = System.Math.Atan2(midPoint.y, midPoint.x) * 2.0;

                double dMidPointCount = 2;
                if (TubeRadius < radius)
                {
                    dMidPointCount = System.Math.Round(dStepAngle / System.Math.Acos((radius - (TubeRadius * 0.6)) / radius));
                    if (dMidPointCount < 2)
                        dMidPointCount = 2;
                }

                for (int i = 0; i < (dMidPointCount - 1); i++)
                {
                    PlaneMatrix.Rotate(PlaneMatrix.Translation, new Vector3(PlaneMatrix.z), (dStepAngle / dMidPointCount));
                    Vector3 Pt = PlaneMatrix.MultiplyPoint(new Vector3(radius, 0, 0));
                    Points.Add(ToCableFrame.MultiplyPoint(Pt));
                }
                Points.Add(ToCableFrame.MultiplyPoint(p3));

            }


            return Points;
        }

        /// <summary>
        /// Remove Last, Reverse and Create are enabled only when at least one edge is in the path.
        /// With none, it also resets the active markup inputs. Point shapes re-enable Create
        /// through pvAllDataEntered instead.
        /// </summary>
        private void HandleMarkupButtons()
        {
            bool isMarkupACurve = _EdgeCount > 0;
            m_RemoveLastCurve.Enabled = isMarkupACurve;
            m_ReverseDir.Enabled = isMarkupACurve;
            m_CreateCurve.Enabled = isMarkupACurve;
            if (!isMarkupACurve)
            {
                ClearActiveMarkupData();
            }
        }

        private void ClearActiveMarkupData()
        {
            rdoExistingMarkup.Enabled = true;
            txtNewMarkupGCG.Text = string.Empty;
        }

        /// <summary>
        /// Counts station parts whose names start with the prefix, then tries the prefix plus
        /// count+1, count+2 and so on until a name is free. With 'Plate_1' and 'Plate_3' present,
        /// the count is 2, so 'Plate_3' is tried first; it is taken, so 'Plate_4' is returned.
        /// </summary>
        private string GetValidWeldName(Station Stn, string PreFix)
        {
            string weldName = "";
            List<string> WeldNames = new List<string>();
            foreach (Part P in Stn.FindGraphicComponentsByType(typeof(Part)))
            {
                if (P.Name.StartsWith(PreFix))
                {
                    WeldNames.Add(P.Name);
                }
            }

            int index = 0;
            do
            {
                index++;
                int tmp = WeldNames.Count + index;
                weldName = PreFix + tmp.ToString();
            } while (WeldNames.Contains(weldName));

            return weldName;
        }

        #region Event Handlers
        /// <summary>
        /// Highlights the box and arms the next pick to set the start offset point.
        /// </summary>
        private void NumericStartOffset_Enter(object sender, EventArgs e)
        {
            numericStartOffset.BackColor = System.Drawing.Color.LightBlue;
            _selectStart = true;
        }

        /// <summary>
        /// Clearing the flag 250 ms after focus leaves lets a pick arriving within that time still
        /// set the start offset point. GraphicPick clears the flag at once when it uses it.
        /// </summary>
        private async void NumericStartOffset_Leave(object sender, EventArgs e)
        {
            numericStartOffset.BackColor = numericEndOffset.BackColor;
            await Task.Delay(250);
            _selectStart = false;
        }

        /// <summary>
        /// Same delayed disarm for the end offset flag.
        /// </summary>
        private async void NumericEndOffset_Leave(object sender, EventArgs e)
        {
            numericEndOffset.BackColor = numericStartOffset.BackColor;
            await Task.Delay(250);
            _selectEnd = false;
        }

        private void NumericEndOffset_Enter(object sender, EventArgs e)
        {
            numericEndOffset.BackColor = System.Drawing.Color.LightBlue;
            _selectEnd = true;
        }

        private void m_ClearCurve_Click(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// With a path generator present, it clears the path, the previews, the group inputs and
        /// both dash sub-panels, and restores the workpiece list. The shape is always re-activated,
        /// so the inputs start over.
        /// </summary>
        private void Clear()
        {

            if (_pathGenerator != null)
            {
                
                ClearMarkupDetails();
                ClearMarkupTempGraphics();
                HandleMarkupButtons();
                ClearMarkupGCGData();
                m_dashArcUC.Clear();
                m_dashLineUC.Clear();
                ResetActiveMarkup();
                
            }
            pvActivateGeometryTemplate(_GeometryTemplateIndex);
        }

        /// <summary>
        /// Puts back the workpiece entries saved in markupGroupList, dropping parts that picks had
        /// added, and selects the first entry.
        /// </summary>
        private void ResetActiveMarkup()
        {
            if (markupGroupList != null)
            {
                cboMarkupGroupList.Items.Clear();
                cboMarkupGroupList.Items.AddRange(markupGroupList);
                if (cboMarkupGroupList.Items.Count > 0)
                    cboMarkupGroupList.SelectedIndex = 0;
            }
        }

        private void ClearMarkupGCGData()
        {
            rdoExistingMarkup.Checked = true;
            ExistingMarkupIsChecked();
            ClearActiveMarkupData();
        }

        /// <summary>
        /// Resolves the target process-list group first, creating groups as needed, builds the wire
        /// for the current shape, clears the inputs, then refreshes the group lists and browser.
        /// Edge and Curve need a non-empty path. Point shapes build a line, polyline or arc body,
        /// hand its wire to the path generator and reuse CreateCurve. Dash shapes get a finished
        /// part from their sub-panel.
        /// </summary>
        private void m_CreateCurve_Click(object sender, EventArgs e)
        {
            GraphicComponentGroup markupListGroup = null;
            bool NewMarkupListGroupCreated;
            // Snapshot taken before GetActiveProcessMarkupGroup can add a new workpiece entry.
            markupGroupList = cboMarkupGroupList.Items.Cast<object>().ToArray();
            GraphicComponentGroup ActiveMarkupGroupList = GetActiveProcessMarkupGroup(out markupListGroup, out NewMarkupListGroupCreated);

            switch (_GeometryTemplateIndex)
            {
                case 0:
                case 1://Edge or Curve
                    if (_pathGenerator != null && !_pathGenerator.IsEmpty)
                    {
                        // Cable previews are removed before the real wire part is created.
                        ClearMarkupTempGraphics();

                        CreateCurve(ActiveMarkupGroupList);
                        ClearMarkupDetails();
                        ClearMarkupGCGData();
                    }
                    break;
                case 2:
                    {
                        Body markupBody = Body.CreateLine(posInputs[0].Position, posInputs[1].Position);
                        _pathGenerator?.AddWire(markupBody.Wires[0]);
                        CreateCurve(ActiveMarkupGroupList);
                        ClearMarkupDetails();
                        ClearMarkupGCGData();
                        pvActivateGeometryTemplate(_GeometryTemplateIndex);
                    }
                    break;
                case 3:
                    {
                        Body markupBody = Body.CreatePolyLine(new Vector3[] { posInputs[0].Position, posInputs[1].Position, posInputs[2].Position });
                        _pathGenerator?.AddWire(markupBody.Wires[0]);
                        CreateCurve(ActiveMarkupGroupList);
                        ClearMarkupDetails();
                        ClearMarkupGCGData();
                        pvActivateGeometryTemplate(_GeometryTemplateIndex);
                    }
                    break;
                case 4:
                    {
                        // CreateArc takes start, end and then a point on the arc, so input 1 (the
                        // circle point) goes last.
                        Body markupBody = Body.CreateArc(posInputs[0].Position, posInputs[2].Position, posInputs[1].Position);
                        _pathGenerator?.AddWire(markupBody.Wires[0]);
                        CreateCurve(ActiveMarkupGroupList);
                        ClearMarkupDetails();
                        ClearMarkupGCGData();
                        pvActivateGeometryTemplate(_GeometryTemplateIndex);
                    }
                    break;
                case 5:
                    Part DashLinePart = m_dashLineUC.CreateDashLine(m_CurveName.Text);
                    AddDashToMarkup(DashLinePart , ActiveMarkupGroupList);
                    ClearMarkupDetails();
                    ClearMarkupGCGData();
                    pvActivateGeometryTemplate(_GeometryTemplateIndex);
                    break;
                case 6:
                    Part DashArcPart = m_dashArcUC.CreateDashArc(m_CurveName.Text);
                    AddDashToMarkup(DashArcPart, ActiveMarkupGroupList);
                    ClearMarkupDetails();
                    ClearMarkupGCGData();
                    pvActivateGeometryTemplate(_GeometryTemplateIndex);
                    break;
            }

            // A workpiece group is added to the components browser only if no workpiece reference
            // shares its name. The workpiece list is then rebuilt with that group selected.
            if (markupListGroup != null)
            {
                if (
                    WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs.All(x => x.Name != markupListGroup.Name)
                )

                    WorkPieceManager.Instance.AddToComponentsBrowser(markupListGroup);

                RefreshMarkupGroupList(markupListGroup);

            }
            else if (NewMarkupListGroupCreated)
            {
                RefreshcboMarkupList();
            }
            else
            {
                SetNextCurveName();
            }
            // Brings the components browser tab to the front when its tool window is open.
            if (DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment.Windows.Contains(UIManager.Instance.PowerPacComponentsBrowser.ComponentsBrowserToolWindow))
                UIManager.Instance.PowerPacComponentsBrowser.ComponentsBrowserToolWindow.ActiveTab = true;

            // Refreshed snapshot, so a later Clear restores the lists as they stand after this
            // create.
            markupGroupList = cboMarkupGroupList.Items.Cast<object>().ToArray();
            NodeWorkpieces.Instance.RefreshTreeNode();
        }

        /// <summary>
        /// Returns the process-list group selected or typed in cboMarkupList, placed inside the
        /// workpiece group from cboMarkupGroupList, and creates either group if it is missing. Each
        /// group's marker attribute (ArcProcessList or ArcWorkpiece) is forced to true;
        /// RefreshMarkupGroupList and IsProcessMarkupGroup find groups by these attributes.
        /// Additions to the station are wrapped in undo steps.
        /// </summary>
        private GraphicComponentGroup GetActiveProcessMarkupGroup(out GraphicComponentGroup ParentGroup, out bool NewProcessMarkupGroupCreated)
        {
            ParentGroup = null;
            NewProcessMarkupGroupCreated = false;

            GraphicComponentGroup MarkupList = cboMarkupList.SelectedItem as GraphicComponentGroup;
            GraphicComponentGroup processMarkupGroupList = cboMarkupGroupList.SelectedItem as GraphicComponentGroup;

            // A stored false is replaced by true. A value that is not a boolean string makes
            // bool.Parse throw.
            if (MarkupList == null)
            {
                MarkupList = new GraphicComponentGroup();
                MarkupList.Attributes.Add("ArcProcessList", true);
            }
            else if (!MarkupList.Attributes.ContainsAttributeKey("ArcProcessList"))
            { 
                MarkupList.Attributes.Add("ArcProcessList", true);        
            }
            else if (!bool.Parse(MarkupList.Attributes["ArcProcessList"].ToString()))
            {
                MarkupList.Attributes.Remove("ArcProcessList");
                MarkupList.Attributes.Add("ArcProcessList", true);
            }

            if (processMarkupGroupList == null)
            {
                // Default names count the listed entries: with two workpieces listed, the new one
                // is 'WorkPiece_3' unless text was typed.
                int nameInxex = cboMarkupGroupList.Items.Count + 1;
                processMarkupGroupList = new GraphicComponentGroup();
                processMarkupGroupList.Attributes.Add("ArcWorkpiece", true);
                processMarkupGroupList.Name  = cboMarkupGroupList.Text.Length > 0 ? cboMarkupGroupList.Text :  "WorkPiece_" + nameInxex.ToString() ;
                
                ArcHelperFunctions.WithUndo(
                    "Create WorkPiece: " + processMarkupGroupList.Name, 
                    () => Station.ActiveStation.GraphicComponents.Add(processMarkupGroupList)
                );
                
                cboMarkupGroupList.Items.Add(processMarkupGroupList);
                NewProcessMarkupGroupCreated = true;
            }
            else
            {
                // An existing workpiece group is added to the station again only when the
                // station's components do not contain it.
                if(!Station.ActiveStation.GraphicComponents.Contains(processMarkupGroupList))
                    Station.ActiveStation.GraphicComponents.Add(processMarkupGroupList);

                if (!processMarkupGroupList.Attributes.ContainsAttributeKey("ArcWorkpiece"))
                {
                    processMarkupGroupList.Attributes.Add("ArcWorkpiece", true);
                }
                else if (!bool.Parse(processMarkupGroupList.Attributes["ArcWorkpiece"].ToString()))
                {
                    processMarkupGroupList.Attributes.Remove("ArcWorkpiece");
                    processMarkupGroupList.Attributes.Add("ArcWorkpiece", true);
                }
            }

            // The process list takes the typed text as its name, or 'ProcessList_N' with N one
            // more than the number of listed paths.
            int nameInxex2 = cboMarkupList.Items.Count + 1;
            MarkupList.Name = cboMarkupList.Text.Length > 0
                ? cboMarkupList.Text
                : "ProcessList_" + nameInxex2.ToString();
            
            // Added to the workpiece only once; a group already inside keeps its place.
            if (!processMarkupGroupList.GraphicComponents.Contains(MarkupList))
            {
                ArcHelperFunctions.WithUndo("Create ProcessList: " + processMarkupGroupList.Name,
                    () => processMarkupGroupList.GraphicComponents.Add(MarkupList));
                cboMarkupList.Items.Add(MarkupList);
            }

            ParentGroup = processMarkupGroupList;
            return MarkupList;
        }

        /// <summary>
        /// Builds the wire part from the current path inside one undo step named after the wire,
        /// then labels it. Nothing is labeled when building returns null.
        /// </summary>
        void CreateCurve(GraphicComponentGroup ProcessMarkupGroup)
        {
            Part wirePart = null;
            ArcHelperFunctions.WithUndo(
                "Create Wire: " + m_CurveName.Text,
                () => wirePart = CreateWireFromPath(Station.ActiveStation, _pathGenerator, m_CurveName.Text, _SelectedSearchSide, ProcessMarkupGroup)
            );

            if (wirePart != null)
            {
                ShowLabelManager.Instance.AddLabel(wirePart, null);
            }
        }

        /// <summary>
        /// Deletes every cable preview and empties the list, keeping it in step with the emptied
        /// path.
        /// </summary>
        private void ClearMarkupTempGraphics()
        {
            foreach (TemporaryGraphic tg in markupTemporaryGraphics)
            {
                tg.Delete();
            }
            markupTemporaryGraphics?.Clear();
        }

        /// <summary>
        /// Empties the path and resets the counts, the offsets and the edge list to just the
        /// prompt. The list handler is detached while the prompt is selected, so resetting the list
        /// does not change picking.
        /// </summary>
        private void ClearMarkupDetails()
        {
            if (_pathGenerator != null)
            {
                _pathGenerator.ClearPreview();
                _pathGenerator.Clear();
                _EdgeCount = 0;
                _EdgeLength = 0.0;
                numericStartOffset.Value = 0.0;
                numericEndOffset.Value = 0.0;
                numericStartOffset.Enabled = false;
                numericEndOffset.Enabled = false;
                m_listBoxEdges.SelectedIndexChanged -= new System.EventHandler(m_listBoxEdges_SelectedIndexChanged);
                m_listBoxEdges.Items.Clear();
                m_listBoxEdges.Items.Add(_GeometryTemplateIndex == 0 ? ResManager.GetString("MARKUP_SELECT_EDGE") : ResManager.GetString("MARKUP_SELECT_CURVE"));
                m_listBoxEdges.SelectedIndex = 0;
                m_listBoxEdges.SelectedIndexChanged += new System.EventHandler(m_listBoxEdges_SelectedIndexChanged);
                m_lblEdgeLength.Text = "0 mm";
                m_EdgeCount.Text = string.Empty;
            }
        }

        /// <summary>
        /// Turns the generator's frames and point types into line and arc bodies on a new Part,
        /// joins them when there are several, and places the part under the group. A LINEAR point
        /// after LINEAR or ARC_END closes a line from the last body end. An ARC_END after ARC_MID
        /// or ARC_END closes an arc through the stored middle point, unless an arc was just closed.
        /// Any other point is stored as the next middle point. Exceptions are logged and give null.
        /// </summary>
        private Part CreateWireFromPath(Station Stn, PathGenerator ProcessPath, string WeldName, double BasePlateSearchSide, GraphicComponentGroup ProcessMarkupGroup)
        {
            Part WirePart = null;
            try
            {
                List<Wire> Wires = new List<Wire>();
                List<RsPointType> lsRsPointType1 = ProcessPath.GetMatrixTypeInPath();
                List<Matrix4> lsMatrics = ProcessPath.GetMatrices();
                
                Part p = new Part();
                Matrix4 mPartOrigin = new Matrix4();
                Color wirePartColor = Color.Yellow;

                p.Name = WeldName;
                int bodyCount = 0;
                RsPointType prevRsPointType = lsRsPointType1[0];
                Matrix4 prevMatrix = lsMatrics[0];
                Vector3 lastBodyPosition = lsMatrics[0].Translation;
                Vector3 lastArcMidPoint = new Vector3();
                bool lastSegmentIsArc = false;

                // Types LINEAR, LINEAR, ARC_MID, ARC_END, LINEAR give three bodies: a line p0–p1,
                // then p2 stored as the middle, an arc p1–p3 through p2, and a line p3–p4.
                for (int i = 1; i < lsRsPointType1.Count; i++)
                {
                    RsPointType rsPointType = lsRsPointType1[i];
                    Matrix4 m = lsMatrics[i];

                    if (rsPointType == RsPointType.LINEAR && (prevRsPointType == RsPointType.ARC_END || prevRsPointType == RsPointType.LINEAR))
                    {
                        bodyCount++;
                        Body markupBody = Body.CreateLine(lastBodyPosition, m.Translation);
                        p.Bodies.Add(markupBody);
                        Wires.Add(markupBody.Wires[0]);
                        lastBodyPosition = m.Translation;
                        lastSegmentIsArc = false;
                    }
                    else if (!lastSegmentIsArc && rsPointType == RsPointType.ARC_END && (prevRsPointType == RsPointType.ARC_END || prevRsPointType == RsPointType.ARC_MID))
                    {
                        bodyCount++;
                        Body markupBody = Body.CreateArc(lastBodyPosition, m.Translation, lastArcMidPoint);
                        p.Bodies.Add(markupBody);
                        Wires.Add(markupBody.Wires[0]);
                        lastBodyPosition = m.Translation;
                        lastSegmentIsArc = true;
                    }
                    else
                    {
                        // Reached for ARC_MID, and for an ARC_END that directly follows a closed
                        // arc. That point then serves as the next arc's middle point.
                        lastArcMidPoint = m.Translation;
                        lastSegmentIsArc = false;
                    }
                    prevRsPointType = rsPointType;
                }

                // When joining gives exactly one body, the separate segment bodies are removed
                // from the part and the joined body is added.
                if (bodyCount > 1)
                {
                    
                    Body[] JoinedBodies = Body.JoinCurves(Wires.ToArray());

                    if (JoinedBodies != null && JoinedBodies.Length == 1)
                    {
                        
                        DeleteWireBodies(Wires, false);

                        p.Bodies.Add(JoinedBodies[0]);
                    }

                }

                // Only a part with exactly one body is placed and returned. If the join left
                // several bodies, WirePart stays null and the part is not added to any group.
                if (p.Bodies.Count == 1)
                {
                    // The nearest part supplies the base color and becomes the parent the wire is
                    // attached to.
                    Part closestPart = Helper.FindClosestPartToWirePart(Stn, p, out _CloseFaceColor);
                    SetCloseStPart(closestPart, Stn, p, ref mPartOrigin, ref wirePartColor, ProcessMarkupGroup, _CloseFaceColor);
                    UpdateCloseStPart(closestPart, p, ref prevMatrix, ref mPartOrigin, ref wirePartColor);
                    WirePart = p;
                }

            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("CreateWiresFromWeldsInPath " + ex.Message, LogMessageSeverity.Error));
            }

            return WirePart;
        }
        /// <summary>
        /// Adds the wire part to the group. When there is a nearest part, it first derives a
        /// contrasting color from that part's face color. It then compensates the bodies for any
        /// frame change caused by adding the part to the group, so the geometry stays where it was
        /// drawn.
        /// </summary>
        private void SetCloseStPart(Part closestPart, Station stn,  Part p, ref Matrix4 originalPosition, ref Color wirePartColor, GraphicComponentGroup ProcessMarkupGroup, Color FaceColor)
        {
            if (closestPart != null)
            {
                wirePartColor = GetWirePartColor(FaceColor, _Rnd);

                originalPosition = p.Transform.GlobalMatrix;
                ProcessMarkupGroup.GraphicComponents.Add(p);

                MoveBodiesBack(p, originalPosition);
            }
            else
            {
                ProcessMarkupGroup.GraphicComponents.Add(p);
            }
        }

        /// <summary>
        /// Attaches the part to the nearest part, when there is one, and takes that part's frame as
        /// mPartOrigin. It moves the wire part's frame to mPartOrigin while counter-moving the
        /// bodies so they keep their world position, then stores the search side and the color.
        /// </summary>
        private void UpdateCloseStPart(Part closestPart, Part p, ref Matrix4 mPartOrigin, ref Matrix4 originalPosition, ref Color wirePartColor)
        {
            if (closestPart != null)
            {
                
                closestPart.Attach(p);
                mPartOrigin = closestPart.Transform.GlobalMatrix;
            }
            originalPosition = p.Transform.GlobalMatrix;
            p.Transform.GlobalMatrix = mPartOrigin;
            MoveBodiesBack(p, originalPosition);
            p.SetBasePlateSearchSide(_SelectedSearchSide);
            p.Color = wirePartColor;
        }

        /// <summary>
        /// Places a dash part the same way as CreateWireFromPath: grouped, colored and attached to
        /// the nearest part. It does nothing when the active project is not a station or the part
        /// has no bodies.
        /// </summary>
        private void AddDashToMarkup(Part p, GraphicComponentGroup ProcessMarkupGroup)
    {
            Matrix4 mPartOrigin = new Matrix4();
            Matrix4 originalPosition = new Matrix4();
            Color wirePartColor = Color.Yellow;
            Station s = Project.ActiveProject as Station;
            
            if (s != null && p.Bodies.Count > 0)
            {
                Part closestPart = Helper.FindClosestPartToWirePart(s, p, out _CloseFaceColor);
                SetCloseStPart(closestPart, s, p, ref mPartOrigin, ref wirePartColor, ProcessMarkupGroup, _CloseFaceColor);
                UpdateCloseStPart(closestPart, p, ref originalPosition, ref mPartOrigin, ref wirePartColor);
            }

            
        }
        /// <summary>
        /// Each channel becomes max+min minus itself, which keeps the channel range but flips the
        /// hue. For near-gray input, with every channel gap under 20, green is first pushed to 0 or
        /// 255 so the result is not gray. For example, (200,100,50) gives (50,150,200) and
        /// (128,128,128) gives (0,128,0). Each result lies between min and max, so the byte casts
        /// never wrap.
        /// </summary>
        private Color GetWirePartColor(Color BaseColor, Random rnd)
        {
            int r = BaseColor.R;
            int g = BaseColor.G;
            int b = BaseColor.B;


            int minDif = System.Math.Abs(r - g) > System.Math.Abs(r - b) ? System.Math.Abs(r - g) : System.Math.Abs(r - b);
            if (System.Math.Abs(g - b) > minDif)
                minDif = System.Math.Abs(g - b);

            if(minDif<20)
            {
                g = g > 127 ? 0 : 255;
            }
            int min = r < g ? r : g;
            if (b < min)
                min = b;
            int max = r > g ? r : g;
            if (b > max)
                max = b;
            int sum = max + min;
            byte res1 = (byte)(sum - r);
            byte res2 = (byte)(sum - g);
            byte res3 = (byte)(sum - b);

            return Color.FromArgb(res1, res2, res3);
        }

        private Color GetWirePartColorOrg(Color BaseColor, Random rnd)
        {
            int r = BaseColor.R;
            int g = BaseColor.G;
            int b = BaseColor.B;

            byte res1 = (byte)(r >= 127 ? r - rnd.Next(10, 126) : r + rnd.Next(10, 126));
            byte res2 = (byte)(g >= 127 ? g - rnd.Next(10, 126) : g + rnd.Next(10, 126));
            byte res3 = (byte)(b >= 127 ? b - rnd.Next(10, 126) : b + rnd.Next(10, 126));

            return Color.FromArgb(res1, res2, res3);
        }
        private string GetMarkupHierarchy(GraphicComponent gc)
        {
            Stack<string> X = new Stack<string>();
            ProjectObject Parent = gc;
            do
            {
                X.Push(Parent.DisplayName);
                Parent = Parent.Parent as ProjectObject;
            } while (!(Parent is Station));

            StringBuilder Sb = new StringBuilder();
            foreach (string S1 in X)
            {
                Sb.Append(S1 + "/");
            }

            Sb.Remove(Sb.Length - 1, 1);
            return Sb.ToString();
        }

        static void AddToArcWorkpiece(GraphicComponent closestPart)
        {
            closestPart.Attributes.Remove("ArcWorkpiece");
            closestPart.Attributes.Add("ArcWorkpiece", true);
            WorkPieceManager.Instance.AddToComponentsBrowser(closestPart);
        }
        /// <summary>
        /// Multiplies each body by the inverse of the current part frame times OriginalPosition, so
        /// bodies keep their world pose after the part frame moved away from OriginalPosition. If
        /// the part moved +1 in x, the factor is a −1 shift in x and the body stays where it was.
        /// </summary>
        private void MoveBodiesBack(Part Wirepart, Matrix4 OriginalPosition)
        {
            Matrix4 m = Wirepart.Transform.GlobalMatrix;
            m.InvertRigid();
            Matrix4 comp = m * OriginalPosition;
            foreach (Body b in Wirepart.Bodies)
            {
                b.Transform.Matrix = comp * b.Transform.Matrix;
            }
        }
        /// <summary>
        /// Removes each body whose wires all appear in the given set; a body with wires A and B
        /// stays when only A is listed. With deleteEmptyPart, a part left without bodies is removed
        /// from its parent, which must implement IHasGraphicComponents for the cast to succeed.
        /// </summary>
        public static void DeleteWireBodies(IEnumerable<Wire> wires, bool deleteEmptyPart)
        {
            foreach (Body b in wires.Select(w => w.Body).Distinct().Where(b => !b.Wires.Except(wires).Any()))
            {
                Part p = (Part)b.Parent;
                p.Bodies.Remove(b);
                if (deleteEmptyPart && p.Bodies.Count == 0)
                {
                    ((IHasGraphicComponents)p.Parent).GraphicComponents.Remove(p);
                }
            }
        }
        #endregion

        #region User control events
        /// <summary>
        /// Checking left sets the side to +1 and unchecks the right box. The guard makes the right
        /// box's handler return at once, so the selected wire part gets a single undo step.
        /// </summary>
        private void m_SearchLeftSide_CheckedChanged(object sender, EventArgs e)
        {
            if (_UpdatingSearchSide)
                return;

            _UpdatingSearchSide = true;

            _SelectedSearchSide = m_SearchLeftSide.Checked ? +1 : -1;
            m_SearchRightSide.Checked = !m_SearchLeftSide.Checked;
            if (_SingleSelectedWire != null)
            {
                ArcHelperFunctions.WithUndo(
                    "SetBasePlateSearchSide: " + _SelectedSearchSide.ToString(),
                    () => _SingleSelectedWire.SetBasePlateSearchSide(_SelectedSearchSide)
                );
            }

            _UpdatingSearchSide = false;
        }

        /// <summary>
        /// Mirror of the left handler: checked gives −1 and unchecked gives +1.
        /// </summary>
        private void m_SearchRightSide_CheckedChanged(object sender, EventArgs e)
        {
            if (_UpdatingSearchSide)
                return;

            _UpdatingSearchSide = true;
            _SelectedSearchSide = m_SearchRightSide.Checked ? -1 : +1;
            m_SearchLeftSide.Checked = !m_SearchRightSide.Checked;
            if (_SingleSelectedWire != null)
            {
                ArcHelperFunctions.WithUndo(
                    "SetBasePlateSearchSide: " + _SelectedSearchSide.ToString(),
                    () => _SingleSelectedWire.SetBasePlateSearchSide(_SelectedSearchSide)
                );
            }

            _UpdatingSearchSide = false;
            _UpdatingSearchSide = false;
        }
        /// <summary>
        /// Subtracts the last coedge's length and forgets its name, removes the last edge entry,
        /// drops the last path segment and deletes the newest cable preview. Both offsets reset to
        /// 0 once no edge is left.
        /// </summary>
        private void m_RemoveLastCurve_Click(object sender, EventArgs e)
        {
            if (_pathGenerator != null && ! _pathGenerator.IsEmpty)
            {
                Coedge lastedge = _pathGenerator.GetCoedges().LastOrDefault();
                if (lastedge != null)
                {
                    _EdgeLength -= lastedge.Edge.Length;
                    _edgeNames.Remove(lastedge);
                    // Count−2 is the last edge, because the prompt occupies the final slot.
                    m_listBoxEdges.Items.RemoveAt(m_listBoxEdges.Items.Count - 2);
                    m_listBoxEdges.Refresh();

                }
                _pathGenerator.RemoveLast();
                _pathGenerator.ClearPreview();
                _pathGenerator.UpdateGraphics();
                _EdgeCount--;
                if (_EdgeCount == 0)
                {
                    numericStartOffset.Value = 0.0;
                    numericEndOffset.Value = 0.0;
                }
                m_EdgeCount.Text = _EdgeCount.ToString();
                string st = CalculateMarkupLength();
                m_lblEdgeLength.Text = st;
                HandleMarkupButtons();
                markupTemporaryGraphics[markupTemporaryGraphics.Count - 1].Delete();
                markupTemporaryGraphics.RemoveAt(markupTemporaryGraphics.Count - 1);
            }
        }

        /// <summary>
        /// Sums the edge lengths from the generator and shows millimetres with three decimals:
        /// 0.1234567 gives '123.457 mm'. A missing or empty path gives '0.000 mm'.
        /// </summary>
        private string CalculateMarkupLength()
        {
            double edgeLength = 0.0;
            if (_pathGenerator != null && !_pathGenerator.IsEmpty)
            {
                foreach (Coedge coedge in _pathGenerator.GetCoedges())
                {
                    edgeLength += coedge.Edge.Length;
                }
            }
            return string.Format("{0:F3}", (edgeLength * 1000.0)) + " mm";
        }

        /// <summary>
        /// Reverses the path, then reverses the listed edges to match.
        /// </summary>
        private void m_ReverseDir_Click(object sender, EventArgs e)
        {
            if (_pathGenerator != null && ! _pathGenerator.IsEmpty)
            {
                _pathGenerator.Reverse();
                UpdateEdgeList();
            }
        }

        /// <summary>
        /// Names each coedge once and reuses the name after that. Wire coedges become 'Edge_N (From
        /// Curve)'. Face coedges show the straight distance between their end vertices, so 0.125
        /// apart gives 'Edge_3 125.000 mm'. N is advanced only when a new name is made.
        /// </summary>
        private string GetEdgeName(Coedge coedge)
        {
            string name;
            if (!_edgeNames.TryGetValue(coedge, out name))
            {
                if (coedge.Parent is Wire)
                {
                    name = string.Format("{0}_{1} ({2})", "Edge", _nextEdgeNumber, "From Curve");
                }
                else
                {
                    Vector3 s = coedge.StartVertex.Position;
                    Vector3 e = coedge.EndVertex.Position;
                    double length_ = s.Distance(e);
                    name = string.Format("{0}_{1} {2}", "Edge", _nextEdgeNumber, string.Format("{0:F3}", (length_ * 1000.0)) + " mm");
                }

                _edgeNames.Add(coedge, name);
                _nextEdgeNumber++;
            }
            return name;
        }

        /// <summary>
        /// Takes the prompt off, swaps items from both ends inward, puts the prompt back and
        /// selects it; [E1, E2, E3, prompt] becomes [E3, E2, E1, prompt]. The selection handler is
        /// detached throughout and reattached in finally, so selecting the prompt here does not
        /// change picking.
        /// </summary>
        private void UpdateEdgeList()
        {
            try
            {
                _pathGenerator.ClearPreview();
                m_listBoxEdges.SelectedIndexChanged -= new System.EventHandler(m_listBoxEdges_SelectedIndexChanged);
                m_listBoxEdges.Items.RemoveAt(m_listBoxEdges.Items.Count - 1);
                for (int i = 0; i < m_listBoxEdges.Items.Count / 2; i++)
                {
                    object t = m_listBoxEdges.Items[i];
                    m_listBoxEdges.Items[i] = m_listBoxEdges.Items[m_listBoxEdges.Items.Count - i - 1];
                    m_listBoxEdges.Items[m_listBoxEdges.Items.Count - i - 1] = t;
                }
                m_listBoxEdges.Items.Add(_GeometryTemplateIndex == 0 ? ResManager.GetString("MARKUP_SELECT_EDGE") : ResManager.GetString("MARKUP_SELECT_CURVE"));
                m_listBoxEdges.SelectedIndex = m_listBoxEdges.Items.Count - 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                m_listBoxEdges.SelectedIndexChanged += new System.EventHandler(m_listBoxEdges_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// For Edge and Curve, selecting the trailing prompt turns picking on and selecting any
        /// listed edge turns it off.
        /// </summary>
        private void m_listBoxEdges_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_GeometryTemplateIndex <= 1)
            {
                if (m_listBoxEdges.SelectedIndex == m_listBoxEdges.Items.Count - 1)
                    EnableGraphicPick();
                else
                    DisableGraphicPick();
            }
        }

        /// <summary>
        /// The handlers are removed before they are added, so repeated calls never attach them
        /// twice.
        /// </summary>
        public override void EnableGraphicPick()
        {
            base.EnableGraphicPick();
            GraphicPicker.GraphicPick -= this.GraphicPicker_GraphicPick;
            GraphicPicker.GraphicPickPreview -= new GraphicPickEventHandler(this.GraphicPicker_GraphicPickPreview);
            GraphicPicker.GraphicPick += new GraphicPickEventHandler(this.GraphicPicker_GraphicPick);
            GraphicPicker.GraphicPickPreview += new GraphicPickEventHandler(this.GraphicPicker_GraphicPickPreview);
        }

        public override void DisableGraphicPick()
        {
            base.DisableGraphicPick();
            GraphicPicker.GraphicPick -= this.GraphicPicker_GraphicPick;
            GraphicPicker.GraphicPickPreview -= new GraphicPickEventHandler(this.GraphicPicker_GraphicPickPreview);
        }

        /// <summary>
        /// Pushes the typed offset into the generator and writes the generator's value back when it
        /// differs by more than 1e-10. If the generator kept less than was typed, the handler is
        /// detached during the write-back so the corrected value is not pushed again. A larger kept
        /// value is written with the handler attached. Exceptions, including a null generator, are
        /// logged.
        /// </summary>
        private void numericStartOffset_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                _pathGenerator.StartOffsetLength = numericStartOffset.Value;
                if (System.Math.Abs(_pathGenerator.StartOffsetLength - numericStartOffset.Value) > 0.0000000001)
                {

                    if (numericStartOffset.Value > _pathGenerator.StartOffsetLength)
                    {
                        numericStartOffset.ValueChanged -= new EventHandler(numericStartOffset_ValueChanged);
                        numericStartOffset.Value = _pathGenerator.StartOffsetLength;
                        numericStartOffset.ValueChanged += new EventHandler(numericStartOffset_ValueChanged);
                    }
                    else
                    {
                        numericStartOffset.Value = _pathGenerator.StartOffsetLength;
                    }
                }
                _pathGenerator.UpdateGraphics();
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Same rule as the start offset, applied to the end offset.
        /// </summary>
        private void numericEndOffset_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                _pathGenerator.EndOffsetLength = numericEndOffset.Value;

                if (System.Math.Abs(_pathGenerator.EndOffsetLength - numericEndOffset.Value) > 0.0000000001)
                {
                    if (numericEndOffset.Value > _pathGenerator.EndOffsetLength)
                    {
                        numericEndOffset.ValueChanged -= new EventHandler(numericEndOffset_ValueChanged);
                        numericEndOffset.Value = _pathGenerator.EndOffsetLength;
                        numericEndOffset.ValueChanged += new EventHandler(numericEndOffset_ValueChanged);
                    }
                    else
                    {
                        numericEndOffset.Value = _pathGenerator.EndOffsetLength;
                    }
                }
                _pathGenerator.UpdateGraphics();
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            }
        }

        private void m_CloseMarkup_Click(object sender, EventArgs e)
        {
            UIManager.Instance.CloseRightTWControl();
        }
        /// <summary>
        /// Shows the stored side of a wire part: 0 clears both boxes, a positive value checks left
        /// and a negative value checks right. The guard makes both check box handlers return early,
        /// so neither the part nor _SelectedSearchSide is changed here.
        /// </summary>
        private void UpdateSearchSideControls(Part WirePart)
        {
            _UpdatingSearchSide = true;

            _SingleSelectedWire = WirePart;
            double d = _SingleSelectedWire.GetBasePlateSearchSide();
            if (d == 0)
            {
                m_SearchLeftSide.Checked = false;
                m_SearchRightSide.Checked = false;
            }
            else if (d > 0)
            {
                m_SearchLeftSide.Checked = true;
                m_SearchRightSide.Checked = false;
            }
            else
            {
                m_SearchLeftSide.Checked = false;
                m_SearchRightSide.Checked = true;
            }
            _UpdatingSearchSide = false;

        }
        #endregion

        /// <summary>
        /// Enables either the path group combo box or the new-name box, depending on which radio
        /// button is checked.
        /// </summary>
        private void rdoMarkup_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoExistingMarkup.Checked)
                ExistingMarkupIsChecked();
            else if (rdoNewMarkup.Checked)
                NewMarkupIsChecked();
        }

        private void NewMarkupIsChecked()
        {
            cboMarkupList.Enabled = false;
            txtNewMarkupGCG.Enabled = true;
        }

        private void ExistingMarkupIsChecked()
        {
            txtNewMarkupGCG.Enabled = false;
            cboMarkupList.Enabled = true;
        }

        /// <summary>
        /// Switching shape clears everything and rebuilds the panel. Point and dash shapes start
        /// with picking on. Edge and Curve reset the edge list to just the prompt and turn picking
        /// off until the prompt is selected. The picker modes are applied again on every switch.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            _GeometryTemplateIndex = comboBox1.SelectedIndex;
            Clear();
            pvActivateGeometryTemplate(_GeometryTemplateIndex);
            if (_GeometryTemplateIndex > 1)
            {
                EnableGraphicPick();
            }
            else
            {
                m_listBoxEdges.Items.Clear();
                m_listBoxEdges.Items.Add(_GeometryTemplateIndex == 0 ? ResManager.GetString("MARKUP_SELECT_EDGE") : ResManager.GetString("MARKUP_SELECT_CURVE"));
                DisableGraphicPick();
            }
            GraphicControl.ActiveGraphicControl.Picker.SelectionMode = SelectionModes.Markup;
            GraphicControl.ActiveGraphicControl.Picker.SnapMode = SnapMode.Face; 
        }

        private void RefreshMarkupGroupList()
        {
            RefreshMarkupGroupList(null);
        }
        /// <summary>
        /// Lists each top-level station group marked ArcWorkpiece. It selects the given group, else
        /// the first entry, else leaves no selection with the text 'Part_1'. Selection handling is
        /// detached during the rebuild, so clearing and refilling do not refresh the path list part
        /// way through.
        /// </summary>
        private void RefreshMarkupGroupList(GraphicComponentGroup ActiveMarkupGroupList)
        {
            cboMarkupGroupList.SelectedIndexChanged -= CboMarkupGroupList_SelectedIndexChanged;
            cboMarkupGroupList.Items.Clear();
            int idx = -1;
            foreach (GraphicComponent gc in Station.ActiveStation.GraphicComponents)
            {
                if (gc is GraphicComponentGroup)
                {
                    GraphicComponentGroup childGroup = (GraphicComponentGroup)gc;

                    if (childGroup.Attributes.ContainsAttributeKey("ArcWorkpiece"))
                    {
                        if (childGroup.Equals(ActiveMarkupGroupList))
                            idx = cboMarkupGroupList.Items.Count;
                        cboMarkupGroupList.Items.Add(childGroup);
                    }
                }
            }
            cboMarkupGroupList.SelectedIndexChanged += CboMarkupGroupList_SelectedIndexChanged;
            cboMarkupGroupList.TextChanged += CboMarkupGroupList_TextChanged;
            if (idx >= 0)
            {
                cboMarkupGroupList.SelectedIndex = idx;
            }
            else if (cboMarkupGroupList.Items.Count > 0)
            {
                cboMarkupGroupList.SelectedIndex = 0;
            }
            else
                cboMarkupGroupList.Text = "Part_1";
        }

        /// <summary>
        /// When the text no longer names a listed workpiece, the path list is emptied and a default
        /// name is proposed. Typing 'Frame' gives 'Frame_Pth_1'; that text change then sets the
        /// wire name to 'Frame_Pth_1_1'.
        /// </summary>
        private void CboMarkupGroupList_TextChanged(object sender, EventArgs e)
        {
            if (!(cboMarkupGroupList.SelectedItem is GraphicComponentGroup))
            {
                cboMarkupList.SelectedIndexChanged -= CboMarkupList_SelectedIndexChanged;
                cboMarkupList.TextChanged -= CboMarkupList_TextChanged;
                cboMarkupList.Items.Clear();
                cboMarkupList.SelectedIndexChanged += CboMarkupList_SelectedIndexChanged;
                cboMarkupList.TextChanged += CboMarkupList_TextChanged;
                cboMarkupList.Text = cboMarkupGroupList.Text.Length > 0 ? cboMarkupGroupList.Text + "_Pth_1" : "";
            }
        }
        private void CboMarkupGroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshcboMarkupList();
        }
        private void RefreshcboMarkupList()
        {
            GraphicComponentGroup childGroup = cboMarkupGroupList.SelectedItem as GraphicComponentGroup;
            RefreshcboMarkupList(childGroup);
        }
        /// <summary>
        /// Lists the workpiece's child groups that count as process lists and selects the last one;
        /// with none, it proposes '&lt;workpiece&gt;_Pth_1'. Handlers are detached so the selection
        /// and text changes do not each recompute the wire name. SetNextCurveName runs once
        /// explicitly instead.
        /// </summary>
        private void RefreshcboMarkupList(GraphicComponentGroup MarkupGroupList)
        {
            cboMarkupList.SelectedIndexChanged -= CboMarkupList_SelectedIndexChanged;
            cboMarkupList.TextChanged -= CboMarkupList_TextChanged;
            cboMarkupList.Items.Clear();
            if (MarkupGroupList != null)
            {
                foreach (ProjectObject c in MarkupGroupList.Children)
                {
                    if (c is GraphicComponentGroup)
                    {
                        GraphicComponentGroup childGroup = (GraphicComponentGroup)c;
                        if (IsProcessMarkupGroup(childGroup))
                        {
                            cboMarkupList.Items.Add(childGroup);
                        }
                    }
                }
                if (cboMarkupList.Items.Count > 0)
                {
                    cboMarkupList.SelectedIndex = cboMarkupList.Items.Count - 1;
                }
                else
                {
                    cboMarkupList.Text = cboMarkupGroupList.Text + "_Pth_1";
                }
            }
            SetNextCurveName();
            cboMarkupList.SelectedIndexChanged += CboMarkupList_SelectedIndexChanged;
            cboMarkupList.TextChanged += CboMarkupList_TextChanged;
        }

        private void CboMarkupList_TextChanged(object sender, EventArgs e)
        {
            SetNextCurveName();
        }

        private void CboMarkupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetNextCurveName();
        }

        /// <summary>
        /// Clears the markup labels, then names the next wire after the path group plus its
        /// component count plus one; 'Frame_Pth_1' holding two components gives 'Frame_Pth_1_3'. It
        /// labels each part already in the group. With no group selected, the name is the typed
        /// text plus '_1'.
        /// </summary>
        private void SetNextCurveName()
        {
            ShowLabelManager.Instance.RemoveAllLabel(LabelType.Markup);
            GraphicComponentGroup gcg = cboMarkupList.SelectedItem as GraphicComponentGroup;
            if (gcg != null)
            {
                int i = gcg.GraphicComponents.Count() + 1;
                m_CurveName.Text = cboMarkupList.Text + "_" + i.ToString();

                foreach (GraphicComponent gc in gcg.GraphicComponents)
                {
                    if (gc is Part)
                    {
                        Part p = (Part)gc;
                        ShowLabelManager.Instance.AddLabel(p, null);
                        Logger.AddMessage(new LogMessage("ShowLabel " + p.Name));
                    }
                }
            }
            else
            {
                m_CurveName.Text = cboMarkupList.Text + "_1";
            }
        }

        /// <summary>
        /// A child group counts as a process list when it carries the ArcProcessList attribute,
        /// whatever its value, or contains at least one Part.
        /// </summary>
        private bool IsProcessMarkupGroup(GraphicComponentGroup childGroup)
        {
            bool isProcessGroup = false;

            if (childGroup.Attributes.ContainsAttributeKey("ArcProcessList"))
            {
                isProcessGroup = true;
            }
            else
            {
                //Check if the group contains part components
                foreach (ProjectObject pObj in childGroup.Children)
                {
                    if (pObj is Part)
                    {
                        isProcessGroup = true;
                    }
                }
            }

            return isProcessGroup;
        }
        private void CreateMarkupgroup()
        {

        }
    #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_lblTotalEdgeLength;
        private System.Windows.Forms.ListBox m_listBoxEdges;
        private ucDashedLine m_dashLineUC;
        private ucDashedArc m_dashArcUC;
        private System.Windows.Forms.Button m_ReverseDir;
        private System.Windows.Forms.CheckBox m_AutoViewCenter;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox m_SearchRightSide;
        private System.Windows.Forms.CheckBox m_SearchLeftSide;
        private System.Windows.Forms.Label m_lbCurveName;
        private System.Windows.Forms.TextBox m_CurveName;
        private System.Windows.Forms.Button m_RemoveLastCurve;
        private System.Windows.Forms.Label m_EdgeCount;
        private System.Windows.Forms.Button m_ClearCurve;
        private System.Windows.Forms.Button m_CreateCurve;
        private System.Windows.Forms.Label label1;
        private NumericTextBox numericEndOffset;
        private NumericTextBox numericStartOffset;
        private System.Windows.Forms.Label m_lblEdgeLength;
        private System.Windows.Forms.Button m_CloseMarkup;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtNewMarkupGCG;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cboMarkupGroupList;
        private System.Windows.Forms.ComboBox cboMarkupList;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_lbPathGroup;
        private System.Windows.Forms.RadioButton rdoNewMarkup;
        private System.Windows.Forms.RadioButton rdoExistingMarkup;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The Shapes combo item order defines _GeometryTemplateIndex values 0 to
        /// 6. The SetUIFor methods move the positions set here at runtime.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lblTotalEdgeLength = new System.Windows.Forms.Label();
            this.m_dashLineUC = new ucDashedLine();
            this.m_dashArcUC = new ucDashedArc();
            this.m_listBoxEdges = new System.Windows.Forms.ListBox();
            this.m_ReverseDir = new System.Windows.Forms.Button();
            this.m_AutoViewCenter = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.m_SearchRightSide = new System.Windows.Forms.CheckBox();
            this.m_SearchLeftSide = new System.Windows.Forms.CheckBox();
            this.m_lbCurveName = new System.Windows.Forms.Label();
            this.m_CurveName = new System.Windows.Forms.TextBox();
            this.m_RemoveLastCurve = new System.Windows.Forms.Button();
            this.m_EdgeCount = new System.Windows.Forms.Label();
            this.m_ClearCurve = new System.Windows.Forms.Button();
            this.m_CreateCurve = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.numericEndOffset = new NumericTextBox();
            this.numericStartOffset = new NumericTextBox();
            this.m_lblEdgeLength = new System.Windows.Forms.Label();
            this.m_CloseMarkup = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtNewMarkupGCG = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cboMarkupGroupList = new System.Windows.Forms.ComboBox();
            this.cboMarkupList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_lbPathGroup = new System.Windows.Forms.Label();
            this.rdoNewMarkup = new System.Windows.Forms.RadioButton();
            this.rdoExistingMarkup = new System.Windows.Forms.RadioButton();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_lblTotalEdgeLength
            // 
            this.m_lblTotalEdgeLength.AutoSize = true;
            this.m_lblTotalEdgeLength.Location = new System.Drawing.Point(12, 340);
            this.m_lblTotalEdgeLength.Name = "m_lblTotalEdgeLength";
            this.m_lblTotalEdgeLength.Size = new System.Drawing.Size(104, 13);
            this.m_lblTotalEdgeLength.TabIndex = 54;
            this.m_lblTotalEdgeLength.Text = "Overall Edge Length";
            // 
            // m_listBoxEdges
            // 
            this.m_listBoxEdges.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_listBoxEdges.FormattingEnabled = true;
            this.m_listBoxEdges.Location = new System.Drawing.Point(4, 22);
            this.m_listBoxEdges.Name = "m_listBoxEdges";
            this.m_listBoxEdges.Size = new System.Drawing.Size(248, 186);
            this.m_listBoxEdges.TabIndex = 53;
            this.m_listBoxEdges.Visible = false;
            this.m_listBoxEdges.SelectedIndexChanged += new System.EventHandler(this.m_listBoxEdges_SelectedIndexChanged);
            // 
            // m_dashLineUC
            // 
            this.m_dashLineUC.Location = new System.Drawing.Point(1, 5);
            this.m_dashLineUC.Margin = new System.Windows.Forms.Padding(1);
            this.m_dashLineUC.Name = "m_dashLineUC";
            this.m_dashLineUC.Size = new System.Drawing.Size(380, 300);
            this.m_dashLineUC.TabIndex = 53;
            this.m_dashLineUC.Visible = false;
            // 
            // m_dashArcUC
            // 
            this.m_dashArcUC.Location = new System.Drawing.Point(1, 5);
            this.m_dashArcUC.Margin = new System.Windows.Forms.Padding(1);
            this.m_dashArcUC.Name = "m_dashArcUC";
            this.m_dashArcUC.Size = new System.Drawing.Size(380, 330);
            this.m_dashArcUC.TabIndex = 53;
            this.m_dashArcUC.Visible = false;
            // 
            // m_ReverseDir
            // 
            this.m_ReverseDir.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.m_ReverseDir.Location = new System.Drawing.Point(102, 367);
            this.m_ReverseDir.Name = "m_ReverseDir";
            this.m_ReverseDir.Size = new System.Drawing.Size(80, 26);
            this.m_ReverseDir.TabIndex = 51;
            this.m_ReverseDir.Text = "Reverse";
            this.m_ReverseDir.UseVisualStyleBackColor = true;
            this.m_ReverseDir.Click += new System.EventHandler(this.m_ReverseDir_Click);
            // 
            // m_AutoViewCenter
            // 
            this.m_AutoViewCenter.AutoSize = true;
            this.m_AutoViewCenter.Location = new System.Drawing.Point(18, 50);
            this.m_AutoViewCenter.Name = "m_AutoViewCenter";
            this.m_AutoViewCenter.Size = new System.Drawing.Size(121, 17);
            this.m_AutoViewCenter.TabIndex = 52;
            this.m_AutoViewCenter.Text = "Update View Center";
            this.m_AutoViewCenter.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(18, 520);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(95, 13);
            this.label8.TabIndex = 48;
            this.label8.Text = "Base Plate Search";
            // 
            // m_SearchRightSide
            // 
            this.m_SearchRightSide.AutoSize = true;
            this.m_SearchRightSide.Location = new System.Drawing.Point(128, 547);
            this.m_SearchRightSide.Name = "m_SearchRightSide";
            this.m_SearchRightSide.Size = new System.Drawing.Size(75, 17);
            this.m_SearchRightSide.TabIndex = 47;
            this.m_SearchRightSide.Text = "Right Side";
            this.m_SearchRightSide.UseVisualStyleBackColor = true;
            this.m_SearchRightSide.CheckedChanged += new System.EventHandler(this.m_SearchRightSide_CheckedChanged);
            // 
            // m_SearchLeftSide
            // 
            this.m_SearchLeftSide.AutoSize = true;
            this.m_SearchLeftSide.Location = new System.Drawing.Point(20, 547);
            this.m_SearchLeftSide.Name = "m_SearchLeftSide";
            this.m_SearchLeftSide.Size = new System.Drawing.Size(68, 17);
            this.m_SearchLeftSide.TabIndex = 46;
            this.m_SearchLeftSide.Text = "Left Side";
            this.m_SearchLeftSide.UseVisualStyleBackColor = true;
            this.m_SearchLeftSide.CheckedChanged += new System.EventHandler(this.m_SearchLeftSide_CheckedChanged);
            // 
            // m_lbCurveName
            // 
            this.m_lbCurveName.AutoSize = true;
            this.m_lbCurveName.Location = new System.Drawing.Point(2, 65);
            this.m_lbCurveName.Name = "m_lbCurveName";
            this.m_lbCurveName.Size = new System.Drawing.Size(35, 13);
            this.m_lbCurveName.TabIndex = 45;
            this.m_lbCurveName.Text = "Process Path";
            // 
            // m_CurveName
            // 
            this.m_CurveName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_CurveName.Location = new System.Drawing.Point(90, 65);
            this.m_CurveName.Name = "m_CurveName";
            this.m_CurveName.Size = new System.Drawing.Size(180, 20);
            this.m_CurveName.TabIndex = 44;
            // 
            // m_RemoveLastCurve
            // 
            this.m_RemoveLastCurve.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.m_RemoveLastCurve.Location = new System.Drawing.Point(12, 367);
            this.m_RemoveLastCurve.Name = "m_RemoveLastCurve";
            this.m_RemoveLastCurve.Size = new System.Drawing.Size(80, 26);
            this.m_RemoveLastCurve.TabIndex = 43;
            this.m_RemoveLastCurve.Text = "Remove Last";
            this.m_RemoveLastCurve.UseVisualStyleBackColor = true;
            this.m_RemoveLastCurve.Click += new System.EventHandler(this.m_RemoveLastCurve_Click);
            // 
            // m_EdgeCount
            // 
            this.m_EdgeCount.BackColor = System.Drawing.SystemColors.Window;
            this.m_EdgeCount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_EdgeCount.Location = new System.Drawing.Point(85, 15);
            this.m_EdgeCount.Name = "m_EdgeCount";
            this.m_EdgeCount.Size = new System.Drawing.Size(31, 22);
            this.m_EdgeCount.TabIndex = 42;
            this.m_EdgeCount.Text = "0";
            this.m_EdgeCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_ClearCurve
            // 
            this.m_ClearCurve.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.m_ClearCurve.Location = new System.Drawing.Point(140, 633);
            this.m_ClearCurve.Name = "m_ClearCurve";
            this.m_ClearCurve.Size = new System.Drawing.Size(68, 26);
            this.m_ClearCurve.TabIndex = 41;
            this.m_ClearCurve.Text = "Clear";
            this.m_ClearCurve.UseVisualStyleBackColor = true;
            this.m_ClearCurve.Click += new System.EventHandler(this.m_ClearCurve_Click);
            // 
            // m_CreateCurve
            // 
            this.m_CreateCurve.Enabled = false;
            this.m_CreateCurve.Location = new System.Drawing.Point(68, 633);
            this.m_CreateCurve.Name = "m_CreateCurve";
            this.m_CreateCurve.Size = new System.Drawing.Size(65, 26);
            this.m_CreateCurve.TabIndex = 40;
            this.m_CreateCurve.Text = "Create";
            this.m_CreateCurve.UseVisualStyleBackColor = true;
            this.m_CreateCurve.Click += new System.EventHandler(this.m_CreateCurve_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 55;
            this.label1.Text = "Edge Count";
            // 
            // numericEndOffset
            // 
            this.numericEndOffset.AccessibleName = "End Offset";
            this.numericEndOffset.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.numericEndOffset.ErrorProviderControl = null;
            this.numericEndOffset.ExpressionErrorString = "Bad Expression";
            this.numericEndOffset.LabelText = "End Offset";
            this.numericEndOffset.Location = new System.Drawing.Point(160, 579);
            this.numericEndOffset.MaxValue = 1000000000D;
            this.numericEndOffset.MaxValueErrorString = "Value exceeds maximum";
            this.numericEndOffset.MinValue = 0D;
            this.numericEndOffset.MinValueErrorString = "Value is below minimum";
            this.numericEndOffset.Name = "numericEndOffset";
            this.numericEndOffset.Quantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.numericEndOffset.ReadOnly = false;
            this.numericEndOffset.ShowLabel = true;
            this.numericEndOffset.Size = new System.Drawing.Size(100, 34);
            this.numericEndOffset.MinimumSize = new System.Drawing.Size(90, 34);
            this.numericEndOffset.MaximumSize = new System.Drawing.Size(100, 34);
            this.numericEndOffset.StepSize = 1D;
            this.numericEndOffset.TabIndex = 57;
            this.numericEndOffset.UserEdited = false;
            this.numericEndOffset.Value = 0D;
            this.numericEndOffset.ValueChanged += new System.EventHandler(this.numericEndOffset_ValueChanged);
            // 
            // numericStartOffset
            // 
            this.numericStartOffset.AccessibleName = "Start Offset";
            this.numericStartOffset.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.numericStartOffset.ErrorProviderControl = null;
            this.numericStartOffset.ExpressionErrorString = "Bad Expression";
            this.numericStartOffset.LabelText = "Start Offset";
            this.numericStartOffset.Location = new System.Drawing.Point(12, 579);
            this.numericStartOffset.MaxValue = 1000000000D;
            this.numericStartOffset.MaxValueErrorString = "Value exceeds maximum";
            this.numericStartOffset.MinValue = 0D;
            this.numericStartOffset.MinValueErrorString = "Value is below minimum";
            this.numericStartOffset.Name = "numericStartOffset";
            this.numericStartOffset.Quantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.numericStartOffset.ReadOnly = false;
            this.numericStartOffset.ShowLabel = true;
            this.numericStartOffset.Size = new System.Drawing.Size(100, 34);
            this.numericStartOffset.MinimumSize = new System.Drawing.Size(90, 34);
            this.numericStartOffset.MaximumSize = new System.Drawing.Size(100, 34);
            this.numericStartOffset.StepSize = 1D;
            this.numericStartOffset.TabIndex = 56;
            this.numericStartOffset.UserEdited = false;
            this.numericStartOffset.Value = 0D;
            this.numericStartOffset.ValueChanged += new System.EventHandler(this.numericStartOffset_ValueChanged);
            // 
            // m_lblEdgeLength
            // 
            this.m_lblEdgeLength.AutoSize = true;
            this.m_lblEdgeLength.Location = new System.Drawing.Point(123, 338);
            this.m_lblEdgeLength.Name = "m_lblEdgeLength";
            this.m_lblEdgeLength.Size = new System.Drawing.Size(0, 13);
            this.m_lblEdgeLength.TabIndex = 58;
            // 
            // m_CloseMarkup
            // 
            this.m_CloseMarkup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.m_CloseMarkup.Location = new System.Drawing.Point(214, 633);
            this.m_CloseMarkup.Name = "m_CloseMarkup";
            this.m_CloseMarkup.Size = new System.Drawing.Size(68, 26);
            this.m_CloseMarkup.TabIndex = 59;
            this.m_CloseMarkup.Text = "Close";
            this.m_CloseMarkup.UseVisualStyleBackColor = true;
            this.m_CloseMarkup.Click += new System.EventHandler(this.m_CloseMarkup_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.txtNewMarkupGCG);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cboMarkupGroupList);
            this.groupBox1.Controls.Add(this.cboMarkupList);
            this.groupBox1.Controls.Add(this.m_lbCurveName);
            this.groupBox1.Controls.Add(this.m_CurveName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.m_lbPathGroup);
            this.groupBox1.Controls.Add(this.rdoNewMarkup);
            this.groupBox1.Controls.Add(this.rdoExistingMarkup);
            this.groupBox1.Location = new System.Drawing.Point(14, 403);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(280, 113);
            this.groupBox1.MinimumSize = new System.Drawing.Size(280, 113);
            this.groupBox1.TabIndex = 60;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Active Markup";
            // 
            // txtNewMarkupGCG
            // 
            this.txtNewMarkupGCG.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtNewMarkupGCG.Location = new System.Drawing.Point(90, 82);
            this.txtNewMarkupGCG.Name = "txtNewMarkupGCG";
            this.txtNewMarkupGCG.Size = new System.Drawing.Size(180, 20);
            this.txtNewMarkupGCG.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(2, 85);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Name";
            // 
            // cboMarkupGroupList
            // 
            this.cboMarkupGroupList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cboMarkupGroupList.FormattingEnabled = true;
            this.cboMarkupGroupList.Location = new System.Drawing.Point(90, 20);
            this.cboMarkupGroupList.Name = "cboMarkupGroupList";
            this.cboMarkupGroupList.Size = new System.Drawing.Size(180, 21);
            this.cboMarkupGroupList.TabIndex = 100;
            // 
            // cboMarkupList
            // 
            this.cboMarkupList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cboMarkupList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cboMarkupList.FormattingEnabled = true;
            this.cboMarkupList.Location = new System.Drawing.Point(90, 45);
            this.cboMarkupList.Name = "cboMarkupList";
            this.cboMarkupList.Size = new System.Drawing.Size(180, 21);
            this.cboMarkupList.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(2, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Part Group";
            // 
            // m_lbPathGroup
            // 
            this.m_lbPathGroup.AutoSize = true;
            this.m_lbPathGroup.Location = new System.Drawing.Point(2, 45);
            this.m_lbPathGroup.Name = "m_lbPathGroup";
            this.m_lbPathGroup.Size = new System.Drawing.Size(61, 13);
            this.m_lbPathGroup.TabIndex = 202;
            this.m_lbPathGroup.Text = "Path Group";
            // 
            // rdoNewMarkup
            // 
            this.rdoNewMarkup.AutoSize = true;
            this.rdoNewMarkup.Location = new System.Drawing.Point(9, 62);
            this.rdoNewMarkup.Name = "rdoNewMarkup";
            this.rdoNewMarkup.Size = new System.Drawing.Size(81, 17);
            this.rdoNewMarkup.TabIndex = 1;
            this.rdoNewMarkup.Text = "Create New";
            this.rdoNewMarkup.UseVisualStyleBackColor = true;
            this.rdoNewMarkup.CheckedChanged += new System.EventHandler(this.rdoMarkup_CheckedChanged);
            // 
            // rdoExistingMarkup
            // 
            this.rdoExistingMarkup.AutoSize = true;
            this.rdoExistingMarkup.Checked = true;
            this.rdoExistingMarkup.Location = new System.Drawing.Point(7, 20);
            this.rdoExistingMarkup.Name = "rdoExistingMarkup";
            this.rdoExistingMarkup.Size = new System.Drawing.Size(61, 17);
            this.rdoExistingMarkup.TabIndex = 0;
            this.rdoExistingMarkup.TabStop = true;
            this.rdoExistingMarkup.Text = "Existing";
            this.rdoExistingMarkup.UseVisualStyleBackColor = true;
            this.rdoExistingMarkup.CheckedChanged += new System.EventHandler(this.rdoMarkup_CheckedChanged);
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Edge",
            "Curve",
            "One Linear Segment",
            "Two Linear Segments",
            "One Circular Segment",
            "Dash Linear Segment",
            "Dash Arc Segment"});
            this.comboBox1.Location = new System.Drawing.Point(58, 90);
            this.comboBox1.Margin = new System.Windows.Forms.Padding(2);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(226, 21);
            this.comboBox1.TabIndex = 61;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 93);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 62;
            this.label4.Text = "Shapes";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.m_listBoxEdges);
            this.groupBox2.Controls.Add(this.m_dashLineUC);
            this.groupBox2.Controls.Add(this.m_dashArcUC);
            this.groupBox2.Location = new System.Drawing.Point(16, 115);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(255, 220);
            this.groupBox2.TabIndex = 63;
            this.groupBox2.TabStop = false;
            // 
            // UCMarkupTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_CloseMarkup);
            this.Controls.Add(this.m_lblEdgeLength);
            this.Controls.Add(this.numericEndOffset);
            this.Controls.Add(this.numericStartOffset);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_lblTotalEdgeLength);
            this.Controls.Add(this.m_ReverseDir);
            this.Controls.Add(this.m_AutoViewCenter);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.m_SearchRightSide);
            this.Controls.Add(this.m_SearchLeftSide);
            this.Controls.Add(this.m_RemoveLastCurve);
            this.Controls.Add(this.m_EdgeCount);
            this.Controls.Add(this.m_ClearCurve);
            this.Controls.Add(this.m_CreateCurve);
            this.Name = "UCMarkupTool";
            this.Size = new System.Drawing.Size(310, 690);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
