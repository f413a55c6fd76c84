/*
 * Runs a VR mode that lets the user point the right controller at a visible part face, preview a
 * tool pose there, pull the trigger to move the active task's robot to that pose, and then insert
 * an air move instruction built from a chosen air instruction template. The static constructor
 * registers command bar buttons whose static handlers only flip static flags. Each frame, Update
 * compares those flags with per-instance "Last" copies and reacts to any change: it switches
 * picking mode, reapplies the template or redraws the new-segment arrows. Activate must succeed
 * before Update does any work, because it sets _ModeActive, and Deactivate disposes what Activate
 * created. _BlockUpdate stays true across Update's awaits and pane actions, so frames that arrive
 * meanwhile are skipped and marked handled.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools;
using RobotStudio.API;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics.VR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
  /// <summary>
  /// Per-instance state lives in the instance fields, but the toggle flags are static so the static
  /// command handlers can reach them.
  /// </summary>
  internal class CreateAirMoveMode : VrUpdateHandler
  {
    private RsTask _ActiveTask;
    /// <summary>
    /// Set when a trigger press starts a robot move. While it is true, every frame is marked
    /// handled; a reset clears it.
    /// </summary>
    private bool _BlockJogMode;
    private Face _CurrentFace;
    private RsInstruction _SelectedInstruction;
    private RsMoveInstruction _CurrentMoveInstruction;
    private Mechanism _ActiveMechanism;
    /// <summary>
    /// Set while an awaited preview or move, or a pane action, is in progress. Update skips its
    /// body while it is set, and Update's finally block clears it again.
    /// </summary>
    private bool _BlockUpdate;
    private Matrix4 _ToolIndicatorPosition;
    private IndicatorTool _TempIndicatorTool;
    private bool _ModeActive;
    private VrMenuPane _pane;
    /// <summary>
    /// These static flags are written only by the command handlers below. Update notices a change
    /// by comparing each one with its instance "Last" copy.
    /// </summary>
    private static bool _SelectInstModeActive = false;
    private static bool _LinMoveChecked = false;
    private bool _LinMoveCheckedLast;
    private static bool _TemplateIncludesLinear = false;
    private static bool _SnapVertex = false;
    private bool _SnapVertexLast;
    private static bool _SetNormal = false;
    private static bool _AutoSpin = false;
    private static bool _InsertBefore = false;
    private bool _InsertBeforeLast;
    private VrPicker _picker = new VrPicker();
    private VrPickPreview _pickPreview = new VrPickPreview();
    private PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
    private bool _LastMoveResult = true;
    private TempInformationObject _TempInfoObject = new TempInformationObject();
    /// <summary>
    /// Two separate boxes, one for the selected instruction and one for the active work object,
    /// shown together by the info button.
    /// </summary>
    private TempInformationObject _SelectedInstructionTextBox = new TempInformationObject(10000.0);
    private TempInformationObject _SelectedWorkObjectTextBox = new TempInformationObject(10000.0);
    private TempSegmentArrows _NewSegmentIndicator = new TempSegmentArrows();
    private List<string> _ExcluedPartList = new List<string>();
    /// <summary>
    /// Starts unequal to _SelectInstModeActive, which Activate also ensures, so the first Update
    /// after activation always runs the mode-switch branch and applies surface picking.
    /// </summary>
    private bool _SelectInstModeActiveLast = true;
    /// <summary>
    /// Index 0 is Reset and index 1 is Create Inst. The pane buttons read their enabled state from
    /// this array.
    /// </summary>
    private bool[] _ActionButtonEnabled = new bool[2];
    private int _ActionButton_Reset;
    private int _ActionButton_CreateInst = 1;
    /// <summary>
    /// Raised by the Reset pane button or by the controller reset event, and consumed by the next
    /// Update.
    /// </summary>
    private bool _ResetSelection;
    /// <summary>
    /// Holds -1 when no pane action is running.
    /// </summary>
    private int _selectedActionButton;
    private static DRAVEVIOInternal.ElementCommands.ElementNameServices _elementNameServices;
    private List<VrMenuItem> _MenuItems = new List<VrMenuItem>();
    private List<ArcHelperFunctions.PpAirInstructionTemplate> _AirInstructionTemplates = new List<ArcHelperFunctions.PpAirInstructionTemplate>();
    private string _Tip_InvalidTask = "Control can only be used for tasks with a TCP robot that has a Search instruction template defined";
    private string _Tip_PointOnSurface = "Select point on surface or move robot\r\nCreate instruction \r\nReset to Clear";
    private string _Tip_MoveToPosition = "Press trigger to move the robot to the selected position \r\nReset to Clear";
    private string _Tip_CreateInstruction = "Create instruction or \r\nAdjust tool angle \r\nReset to Clear";
    private string _Tip_SelectInstruction = "Select instruction before new instruction";
    private string _Tip_NotReachable = "Position not reachable \r\nAdjust position";
    private string _Tip_Last = "";

    /// <summary>
    /// Field initializers have already created _picker, so it can be set to face picking here.
    /// Copying the snap flag stops the first Update from treating it as changed.
    /// </summary>
    public CreateAirMoveMode()
    {
      SetSelectionModeToSurface(_SnapVertex);
      _SnapVertexLast = _SnapVertex;
      _ModeActive = false;
    }

    /// <summary>
    /// Returns without setting _ModeActive if there is no station, no active task, no right
    /// controller, a non-robot mechanism, or no air instruction template; Update then stays idle.
    /// </summary>
    public override void Activate()
    {
      Station Station = Station.ActiveStation;
      if ((object)Station == null)
        return;
      _ActiveTask = Station?.ActiveTask;
      if ((object)_ActiveTask == null)
        return;
      VrSession Session = base.Session;
      if ((object)Session.RightController == null)
        return;
      _BlockJogMode = false;
      if ((object)_ActiveTask.Mechanism != null && _ActiveTask.Mechanism.MechanismType == MechanismType.Robot && ArcHelperFunctions.GetAirInstructionTemplates(_ActiveTask).Count > 0)
      {
        // Listening to joint changes lets the new-segment arrows follow the robot's TCP while it
        // moves. Deactivate removes this handler.
        _ActiveMechanism = Station.ActiveStation?.ActiveTask?.Mechanism;
        if ((object)_ActiveMechanism != null)
          _ActiveMechanism.JointValuesChanged += new EventHandler(_ActiveMechanism_JointValuesChanged);
        _NewSegmentIndicator = new TempSegmentArrows();
        // The pane is built before ShowTip below because the tip is attached to _pane.
        AddRightAttachedPane(Session, _ActiveTask);
        _TempInfoObject = new TempInformationObject(5000.0, 0.05);
        _SelectedInstructionTextBox = new TempInformationObject(10000.0);
        _SelectedWorkObjectTextBox = new TempInformationObject(10000.0);
        _CurrentFace = null;
        _CurrentMoveInstruction = null;
        _picker = new VrPicker();
        _pickPreview = new VrPickPreview();
        _TempIndicatorTool = new IndicatorTool(Station, "ArcTempIndicator", AppSettings.IndicatorSize, true);
        _ExcluedPartList = Helper.GetExcludedPartList(Station);
        bool AnnulmentModeActive;
        _SelectedInstruction = VrTools.GetInitialInstruction(_ActiveTask, out AnnulmentModeActive);
        // The initial instruction becomes the selected object only outside annulment mode, and
        // that step is appended to the previous undo step.
        if ((object)_SelectedInstruction != null && !AnnulmentModeActive)
          ArcHelperFunctions.WithUndoAppend("Set Selected Instruction", () => ArcHelperFunctions.SetAsSelectedObject(_SelectedInstruction));
        // Reset stays disabled until a trigger press has started a move.
        _ActionButtonEnabled[_ActionButton_Reset] = false;
        _ActionButtonEnabled[_ActionButton_CreateInst] = true;
        _SelectInstModeActiveLast = true;
        _SelectInstModeActive = false;
        _BlockUpdate = false;
        _ModeActive = true;
        Session.UserInterface.ShowTip(_Tip_PointOnSurface, (VrPane) _pane, false);
      }
    }

    /// <summary>
    /// Releases everything Activate created. The whole body sits in a catch-all, so an exception
    /// ends the cleanup at that step without surfacing, yet _BlockUpdate is still cleared
    /// afterwards.
    /// </summary>
    public override void Deactivate()
    {
      try
      {
        VrSession Session = base.Session;
        Session.UserInterface.HideTip();
        _ModeActive = false;
        _NewSegmentIndicator.Clear();
        _NewSegmentIndicator.Dispose();
        _NewSegmentIndicator = null;
        // Removing a newly built delegate works because C# delegate equality compares the target
        // and the method.
        if ((object)_ActiveMechanism != null)
          _ActiveMechanism.JointValuesChanged -= new EventHandler(_ActiveMechanism_JointValuesChanged);
        _ActiveMechanism = null;
        _BlockJogMode = false;
        _TempInfoObject.Dispose();
        _TempInfoObject = null;
        _SelectedInstructionTextBox.Dispose();
        _SelectedInstructionTextBox = null;
        _SelectedWorkObjectTextBox.Dispose();
        _SelectedWorkObjectTextBox = null;
        _TempIndicatorTool.Dispose();
        _TempIndicatorTool = null;
        VrTools.RemoveMenuPaneItems(_pane);
        Session.UserInterface.Panes.Remove((VrPane) _pane);
        _pane = null;
        _MenuItems.Clear();
        _pickPreview.Clear(Session);
        _ActiveTask = null;
        _CurrentFace = null;
        _CurrentMoveInstruction = null;
        _SelectedInstruction = null;
        _picker = null;
        _pickPreview = null;
        _ExcluedPartList.Clear();
      }
      catch
      {
      }
      _BlockUpdate = false;
    }

    /// <summary>
    /// Runs once per type and registers seven command buttons by id. PopulateRightAttachedPane
    /// later refers to them by those ids through VrMenuCommandButton.
    /// </summary>
    static CreateAirMoveMode()
    {
      _elementNameServices = new DRAVEVIOInternal.ElementCommands.ElementNameServices();
      CommandBarButton addLinearMove = new CommandBarButton("VrAWPP2AddLinearMove");
      ((CommandBarControl) addLinearMove).Caption = "Linear";
      // The Linear and Joint buttons share AddMoveExecute, which flips the flag, so pressing
      // either one switches the motion type. Their update handlers show the two as a checked or
      // unchecked pair.
      addLinearMove.ExecuteCommand += new ExecuteCommandEventHandler(AddMoveExecute);
      addLinearMove.UpdateCommandUI += new UpdateCommandUIEventHandler(AddLinearMoveUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) addLinearMove);
      CommandBarButton addJointMove = new CommandBarButton("VrAWPP2AddJointMove");
      ((CommandBarControl) addJointMove).Caption = "Joint";
      addJointMove.ExecuteCommand += new ExecuteCommandEventHandler(AddMoveExecute);
      addJointMove.UpdateCommandUI += new UpdateCommandUIEventHandler(AddJointMoveUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) addJointMove);
      CommandBarButton selectInstMode = new CommandBarButton("VrAWPP2SelectInstModeActiveAr");
      ((CommandBarControl) selectInstMode).Caption = "Select Inst";
      selectInstMode.ExecuteCommand += new ExecuteCommandEventHandler(SelectInstModeActiveArExecute);
      selectInstMode.UpdateCommandUI += new UpdateCommandUIEventHandler(SelectInstModeActiveArUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) selectInstMode);
      CommandBarButton snapVertex = new CommandBarButton("VrAWPP2SnapVertex");
      ((CommandBarControl) snapVertex).Caption = "Snap On";
      snapVertex.ExecuteCommand += new ExecuteCommandEventHandler(SnapVertexExecute);
      snapVertex.UpdateCommandUI += new UpdateCommandUIEventHandler(SnapVertexUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) snapVertex);
      CommandBarButton setNormal = new CommandBarButton("VrAWPP2SetNormal");
      ((CommandBarControl) setNormal).Caption = "Normal";
      setNormal.ExecuteCommand += new ExecuteCommandEventHandler(SetNormalExecute);
      setNormal.UpdateCommandUI += new UpdateCommandUIEventHandler(SetNormalUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) setNormal);
      CommandBarButton autoSpin = new CommandBarButton("VrAWPP2AutoSpin");
      ((CommandBarControl) autoSpin).Caption = "Spin towards robot";
      autoSpin.ExecuteCommand += new ExecuteCommandEventHandler(SetAutoSpinExecute);
      autoSpin.UpdateCommandUI += new UpdateCommandUIEventHandler(SetAutoSpinUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) autoSpin);
      CommandBarButton insertBefore = new CommandBarButton("VrAWPP2InsertBefore");
      ((CommandBarControl) insertBefore).Caption = "Before";
      insertBefore.ExecuteCommand += new ExecuteCommandEventHandler(InsertBeforeExecute);
      insertBefore.UpdateCommandUI += new UpdateCommandUIEventHandler(InsertBeforeUpdate);
      UIEnvironment.CommandBarControls.Add((CommandBarControl) insertBefore);
    }

    /// <summary>
    /// Loads the air templates and preselects the one matching the task's active process definition
    /// and template, taking the linear/joint choice from its active motion type. For example, with
    /// templates [A/T1, B/T2] and B/T2 active, index 1 is chosen; with no match, index 0 is kept.
    /// Activate calls this only after at least one template was found, so templateNames[0] exists.
    /// </summary>
    private void AddRightAttachedPane(VrSession session, RsTask Task)
    {
      RsProcessDefinition ActiveProcessDefinition = Task.ActiveProcessDefinition;
      RsProcessTemplate ActiveProcessTemplate = Task.ActiveProcessDefinition.ActiveProcessTemplate;
      MotionType ActiveMotionType = Task.ActiveProcessDefinition.ActiveProcessTemplate.ActiveMotionType;
      _MenuItems = new List<VrMenuItem>();
      this._AirInstructionTemplates = ArcHelperFunctions.GetAirInstructionTemplates(Task);
      List<string> templateNames = new List<string>();
      int activeTemplateIndex = 0;
      for (int index = 0; index < _AirInstructionTemplates.Count; ++index)
      {
        // ToString(true) is the display string, and GetAirInstructionTemplateByDisplayName looks
        // templates up by this same string.
        templateNames.Add(_AirInstructionTemplates[index].ToString(true));
        if (_AirInstructionTemplates[index].DefinitionName == ActiveProcessDefinition.Name && _AirInstructionTemplates[index].TemplateName == ActiveProcessTemplate.Name)
        {
          _LinMoveChecked = Task.ActiveProcessDefinition.ActiveProcessTemplate.ActiveMotionType == MotionType.Linear;
          activeTemplateIndex = index;
        }
      }
      VrDataList.AirInstTemplateSelector.Init(templateNames, templateNames[activeTemplateIndex]);
      List<string> speedDataNames = ConvertToStringList(Task.GetAllDataNamesByDataType("speeddata", true, true));
      // Speed and zone start at the first data name; UpdateActiveProcessDefinition below then
      // moves them to the template's own argument values where those exist.
      VrDataList.SpeedDataSelector.Init(speedDataNames, speedDataNames[0]);
      List<string> zoneDataNames = ConvertToStringList(Task.GetAllDataNamesByDataType("zonedata", true, true));
      VrDataList.ZoneDataSelector.Init(zoneDataNames, zoneDataNames[0]);
      string SelectedAirInstTemplate = VrDataList.AirInstTemplateSelector.GetSelectedtName();
      UpdateActiveProcessDefinition(SelectedAirInstTemplate);
      PopulateRightAttachedPane(session);
    }

    /// <summary>
    /// Copies the array into a new list in the same order.
    /// </summary>
    private List<string> ConvertToStringList(string[] StringArray)
    {
      List<string> stringList = new List<string>();
      for (int index = 0; index < StringArray.Length; ++index)
        stringList.Add(StringArray[index]);
      return stringList;
    }

    /// <summary>
    /// Creates the pane on the first call; later calls empty it and rebuild it so the selector
    /// captions show the current selections.
    /// </summary>
    private void PopulateRightAttachedPane(VrSession session)
    {
      if (_pane == null)
        _pane = VrTools.GetInterfaceMenuPane(session, SpectatorData.DemoModeActive, 0.18, 0.35);
      else
        VrTools.RemoveMenuPaneItems(_pane);
      _pane.Items.Add((VrMenuItem) new VrMenuHeader("Insert Instruction"));
      List<string> templateDisplayNames = VrDataList.AirInstTemplateSelector.DisplayNames;
      // Picking an entry stores its index in the shared selector, and Update acts on that selector
      // when it reports Updated.
      _pane.Items.Add((VrMenuItem) new VrMenuSelector(VrDataList.AirInstTemplateSelector.GetSelectedtDisplayName(), (IEnumerable<string>) templateDisplayNames, (Action<string>) (s => VrDataList.AirInstTemplateSelector.NamesListIndex = templateDisplayNames.IndexOf(s))));
      _pane.Items.Add((VrMenuItem) new VrMenuHeader("Motion Type"));
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2AddLinearMove"));
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2AddJointMove"));
      _pane.Items.Add((VrMenuItem) new VrMenuHeader("Speed Data, Zone Data"));
      List<string> speedDisplayNames = VrDataList.SpeedDataSelector.DisplayNames;
      _pane.Items.Add((VrMenuItem) new VrMenuSelector(VrDataList.SpeedDataSelector.GetSelectedtDisplayName(), (IEnumerable<string>) speedDisplayNames, (Action<string>) (s => VrDataList.SpeedDataSelector.NamesListIndex = speedDisplayNames.IndexOf(s))));
      List<string> zoneDisplayNames = VrDataList.ZoneDataSelector.DisplayNames;
      _pane.Items.Add((VrMenuItem) new VrMenuSelector(VrDataList.ZoneDataSelector.GetSelectedtDisplayName(), (IEnumerable<string>) zoneDisplayNames, (Action<string>) (s => VrDataList.ZoneDataSelector.NamesListIndex = zoneDisplayNames.IndexOf(s))));
      _pane.Items.Add((VrMenuItem) new VrMenuHeader("Snap/Orient Mode"));
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2SnapVertex"));
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2SetNormal"));
      _pane.Items.Add((VrMenuItem) new VrMenuNewLine());
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2AutoSpin"));
      _pane.Items.Add((VrMenuItem) new VrMenuHeader("Select/ Create"));
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2SelectInstModeActiveAr"));
      _pane.Items.Add((VrMenuItem) new VrMenuCommandButton("VrAWPP2InsertBefore"));
      _pane.Items.Add((VrMenuItem) new VrMenuNewLine());
      // The Reset and Create Inst buttons read their enabled state from _ActionButtonEnabled and
      // route clicks to ExecuteOptionButton with their index.
      _pane.Items.Add((VrMenuItem) new VrMenuButton("Reset", (Func<bool>) (() => _ActionButtonEnabled[_ActionButton_Reset]), (Action) (() => ExecuteOptionButton(_ActionButton_Reset))));
      _pane.Items.Add((VrMenuItem) new VrMenuButton("Create Inst", (Func<bool>) (() => _ActionButtonEnabled[_ActionButton_CreateInst]), (Action) (() => ExecuteOptionButton(_ActionButton_CreateInst))));
      _selectedActionButton = -1;
    }

    /// <summary>
    /// Makes the chosen template's process definition active with the current motion type, in a
    /// single undo step, after syncing the speed and zone selectors to that template's arguments.
    /// </summary>
    private void UpdateActiveProcessDefinition(
      string SelectedAirInstTemplate)
    {
      ArcHelperFunctions.PpAirInstructionTemplate airTemplateByDisplayName = GetAirInstructionTemplateByDisplayName(SelectedAirInstTemplate);
      if (airTemplateByDisplayName.IncludesLinear)
        _TemplateIncludesLinear = true;
      else
      {
        // A template without a linear variant forces joint motion, so the motion type below
        // becomes Joint even if Linear was checked.
        _TemplateIncludesLinear = false;
        _LinMoveChecked = false;
      }
      RsProcessDefinition procDef = _ActiveTask.ProcessDefinitions[airTemplateByDisplayName.DefinitionName];
      // If the task has no definition with that name, the active definition and the selectors are
      // left unchanged.
      if (procDef == null)
        return;
      MotionType MotionType = _LinMoveChecked ? MotionType.Linear : MotionType.Joint;
      RsInstructionArgument speedArgument = GetInstructiondArgument(procDef, airTemplateByDisplayName.TemplateName, MotionType, "Speed");
      if (speedArgument != null)
        VrDataList.SpeedDataSelector.SetListIndexByName(speedArgument.Value);
      RsInstructionArgument zoneArgument = GetInstructiondArgument(procDef, airTemplateByDisplayName.TemplateName, MotionType, "Zone");
      if (zoneArgument != null)
        VrDataList.ZoneDataSelector.SetListIndexByName(zoneArgument.Value);
      ArcHelperFunctions.WithUndo("Set ActiveProcessDefinition", () => ArcHelperFunctions.SetToActiveProcessDefinition(procDef, airTemplateByDisplayName.TemplateName, MotionType));
    }

    /// <summary>
    /// Returns the named argument from the first process template with this name that has an
    /// instruction template for the motion type. Same-named entries without that motion type are
    /// skipped, and null is returned when none qualifies.
    /// </summary>
    private RsInstructionArgument GetInstructiondArgument(
      RsProcessDefinition procDef,
      string TemplateName,
      MotionType MotionType,
      string ArgumentName)
    {
      RsInstructionArgument argument = null;
      foreach (RsProcessTemplate processTemplate in procDef.ProcessTemplates)
      {
        if (processTemplate.Name == TemplateName)
        {
          RsInstructionTemplate template = processTemplate.GetTemplate(MotionType);
          if (template != null)
          {
            argument = template.InstructionArguments[ArgumentName];
            break;
          }
        }
      }
      return argument;
    }

    /// <summary>
    /// Writes the value into the joint, linear and circular instruction templates of the first
    /// process template with this name, wherever that argument exists. The loop stops after that
    /// first name match.
    /// </summary>
    private void SetInstructiondArgumentAllMotionTypes(
      RsProcessDefinition procDef,
      string TemplateName,
      string ArgumentName,
      string ArgumentValue)
    {
      foreach (RsProcessTemplate processTemplate in procDef.ProcessTemplates)
      {
        if (processTemplate.Name == TemplateName)
        {
          RsInstructionTemplate jointTemplate = processTemplate.GetTemplate(MotionType.Joint);
          if (jointTemplate != null && jointTemplate.InstructionArguments.Contains(ArgumentName))
            jointTemplate.InstructionArguments[ArgumentName].Value = ArgumentValue;
          RsInstructionTemplate linearTemplate = processTemplate.GetTemplate(MotionType.Linear);
          if (linearTemplate != null && linearTemplate.InstructionArguments.Contains(ArgumentName))
            linearTemplate.InstructionArguments[ArgumentName].Value = ArgumentValue;
          RsInstructionTemplate circularTemplate = processTemplate.GetTemplate(MotionType.Circular);
          if (circularTemplate != null && circularTemplate.InstructionArguments.Contains(ArgumentName))
          {
            circularTemplate.InstructionArguments[ArgumentName].Value = ArgumentValue;
            break;
          }
          break;
        }
      }
    }

    /// <summary>
    /// Linear search over the loaded templates; returns null when no display string matches.
    /// </summary>
    private ArcHelperFunctions.PpAirInstructionTemplate GetAirInstructionTemplateByDisplayName(
      string DisplayName)
    {
      ArcHelperFunctions.PpAirInstructionTemplate instructionTemplateByDisplayName = null;
      for (int index = 0; index < _AirInstructionTemplates.Count; ++index)
      {
        if (DisplayName == _AirInstructionTemplates[index].ToString(true))
        {
          instructionTemplateByDisplayName = _AirInstructionTemplates[index];
          break;
        }
      }
      return instructionTemplateByDisplayName;
    }

    /// <summary>
    /// The static handlers below serve the command buttons. The Update handlers set enabled and
    /// checked state from the static flags, and the Execute handlers flip one flag each.
    /// </summary>
    private static void SelectInstModeActiveArUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = true;
      e.Checked = CreateAirMoveMode._SelectInstModeActive;
    }

    private static void SelectInstModeActiveArExecute(object sender, ExecuteCommandEventArgs e)
    {
      CreateAirMoveMode._SelectInstModeActive = !CreateAirMoveMode._SelectInstModeActive;
    }

    private static void AddLinearMoveUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      // Linear can be chosen only when the selected template includes a linear variant.
      e.Enabled = CreateAirMoveMode._TemplateIncludesLinear;
      e.Checked = CreateAirMoveMode._LinMoveChecked;
    }

    private static void AddJointMoveUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = true;
      e.Checked = !CreateAirMoveMode._LinMoveChecked;
    }

    private static void AddMoveExecute(object sender, ExecuteCommandEventArgs e)
    {
      CreateAirMoveMode._LinMoveChecked = !CreateAirMoveMode._LinMoveChecked;
    }

    private static void SnapVertexUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      // Snap, Normal and Spin apply only to surface picking, so they are disabled while
      // instruction picking is on.
      e.Enabled = !CreateAirMoveMode._SelectInstModeActive;
      e.Checked = CreateAirMoveMode._SnapVertex;
    }

    private static void SnapVertexExecute(object sender, ExecuteCommandEventArgs e)
    {
      CreateAirMoveMode._SnapVertex = !CreateAirMoveMode._SnapVertex;
    }

    private static void SetNormalUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = !CreateAirMoveMode._SelectInstModeActive;
      e.Checked = CreateAirMoveMode._SetNormal;
    }

    private static void SetNormalExecute(object sender, ExecuteCommandEventArgs e)
    {
      CreateAirMoveMode._SetNormal = !CreateAirMoveMode._SetNormal;
    }

    private static void SetAutoSpinUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = !CreateAirMoveMode._SelectInstModeActive;
      e.Checked = CreateAirMoveMode._AutoSpin;
    }

    private static void SetAutoSpinExecute(object sender, ExecuteCommandEventArgs e)
    {
      CreateAirMoveMode._AutoSpin = !CreateAirMoveMode._AutoSpin;
    }

    private static void InsertBeforeUpdate(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = true;
      e.Checked = CreateAirMoveMode._InsertBefore;
    }

    private static void InsertBeforeExecute(object sender, ExecuteCommandEventArgs e)
    {
      CreateAirMoveMode._InsertBefore = !CreateAirMoveMode._InsertBefore;
    }

    /// <summary>
    /// Picks faces only, snapping to vertices when requested, and accepts a pick only if it is a
    /// visible Face.
    /// </summary>
    private void SetSelectionModeToSurface(bool SnapModeOn)
    {
      _picker.SelectionModes = SelectionModes.Face;
      if (SnapModeOn)
        _picker.SnapMode = SnapMode.Vertex;
      else
        _picker.SnapMode = SnapMode.Off;
      _picker.Filter = (Func<PickData, bool>) (pd =>
      {
        Face selectedObject = pd.selectedObject as Face;
        return selectedObject != null && selectedObject.Visible;
      });
    }

    /// <summary>
    /// Switches the picker to move instructions and accepts only visible ones.
    /// </summary>
    private void SetSelectionModeToInstruction(VrSession session)
    {
      _picker.SelectionModes = SelectionModes.MoveInstruction;
      _picker.Filter = (Func<PickData, bool>) (pd =>
      {
        RsMoveInstruction selectedObject = pd.selectedObject as RsMoveInstruction;
        return selectedObject != null && selectedObject.Visible;
      });
    }

    /// <summary>
    /// Runs every frame. In the instruction-picking branch, hovering a move instruction previews
    /// the new segment and the trigger selects it. In the surface branch, the picked face gives a
    /// preview pose and the trigger moves the robot there. Because this is async void, its finally
    /// block runs only after any await completes, so _BlockUpdate stays true for the frames in
    /// between.
    /// </summary>
    public override async void Update(VrUpdateArgs args)
    {
      SpectatorData.UpdateAvatar(args);
      // Marks the frame handled while a move is blocking jogging or while an earlier frame's work
      // is still pending.
      if (_BlockJogMode || _BlockUpdate)
        args.Handled = true;
      if (!_BlockUpdate && _ModeActive)
      {
        try
        {
          // The info button toggles both text boxes. Without a press, they clear themselves after
          // their delay.
          if (VrTools.InfoButtonClicked(args))
          {
            if (_SelectedInstructionTextBox.IsShown())
            {
              _SelectedInstructionTextBox.Clear();
              _SelectedWorkObjectTextBox.Clear();
            }
            else
            {
              _SelectedInstructionTextBox.ShowSelectedInstruction(true, true);
              _SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
            }
          }
          else
          {
            _SelectedInstructionTextBox.ClearAfterDelay();
            _SelectedWorkObjectTextBox.ClearAfterDelay();
          }
          _TempInfoObject.ClearAfterDelay();
          _TempIndicatorTool.ClearAfterDelay();
          // The else-if chain handles only one of the template, speed and zone changes per frame.
          // A selector whose change was not handled keeps its Updated flag for a later frame.
          if (VrDataList.AirInstTemplateSelector.Updated || _LinMoveChecked != _LinMoveCheckedLast)
          {
            VrDataList.AirInstTemplateSelector.Updated = false;
            string SelectedAirInstTemplate = VrDataList.AirInstTemplateSelector.GetSelectedtName();
            UpdateActiveProcessDefinition(SelectedAirInstTemplate);
            PopulateRightAttachedPane(Session);
            _LinMoveCheckedLast = _LinMoveChecked;
          }
          else if (VrDataList.SpeedDataSelector.Updated)
          {
            VrDataList.SpeedDataSelector.Updated = false;
            ArcHelperFunctions.PpAirInstructionTemplate instructionTemplate = GetAirInstructionTemplateByDisplayName(VrDataList.AirInstTemplateSelector.GetSelectedtName());
            // A new speed choice is written into the argument of the task's active template, not
            // just into the selector.
            ArcHelperFunctions.UpdateActiveTemplateArgument(Station.ActiveStation.ActiveTask, instructionTemplate, "Speed", VrDataList.SpeedDataSelector.GetSelectedtName());
          }
          else if (VrDataList.ZoneDataSelector.Updated)
          {
            VrDataList.ZoneDataSelector.Updated = false;
            ArcHelperFunctions.PpAirInstructionTemplate instructionTemplate = GetAirInstructionTemplateByDisplayName(VrDataList.AirInstTemplateSelector.GetSelectedtName());
            ArcHelperFunctions.UpdateActiveTemplateArgument(Station.ActiveStation.ActiveTask, instructionTemplate, "Zone", VrDataList.ZoneDataSelector.GetSelectedtName());
          }
          // Changing Before redraws the arrows so they show the new segment on the other side of
          // the selected instruction.
          if (_InsertBefore != _InsertBeforeLast)
          {
            _InsertBeforeLast = _InsertBefore;
            _NewSegmentIndicator.ShowNewPathSegment(_SelectedInstruction, Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, _InsertBeforeLast);
          }
          // Clears the preview and the picked face and unblocks jogging, returning to the
          // surface-picking tip.
          if (_ResetSelection)
          {
            _ResetSelection = false;
            _TempInfoObject.Clear();
            _TempIndicatorTool.Clear();
            _CurrentFace = null;
            _BlockJogMode = false;
            Session.UserInterface.ShowTip(_Tip_PointOnSurface, (VrPane) _pane, false);
          }
          // Each switch between instruction and surface picking reconfigures the picker and
          // redraws the arrows from the selected instruction.
          if (_SelectInstModeActive != _SelectInstModeActiveLast)
          {
            _SelectInstModeActiveLast = _SelectInstModeActive;
            _TempIndicatorTool.Clear();
            _TempInfoObject.Clear();
            if (_SelectInstModeActive)
              SetSelectionModeToInstruction(Session);
            else
            {
              SetSelectionModeToSurface(_SnapVertex);
              _SnapVertexLast = _SnapVertex;
            }
            _NewSegmentIndicator.ShowNewPathSegment(_SelectedInstruction, Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, _InsertBeforeLast);
          }
          else if (_SnapVertex != _SnapVertexLast)
          {
            SetSelectionModeToSurface(_SnapVertex);
            _SnapVertexLast = _SnapVertex;
          }
          if (_SelectInstModeActive)
          {
            // While a move instruction is hovered, the arrows preview a new segment from it. A
            // trigger press makes it the selected instruction, with undo.
            RsMoveInstruction MoveInstruction = ArcHelperFunctions.GetPickedMoveInstruction(Session, _picker, _pickPreview);
            if (MoveInstruction != _CurrentMoveInstruction)
            {
              _CurrentMoveInstruction = MoveInstruction;
              if (_CurrentMoveInstruction != null)
                _NewSegmentIndicator.ShowNewPathSegment((RsInstruction) MoveInstruction, Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, _InsertBeforeLast);
            }
            if (_CurrentMoveInstruction != null && args.IsPrimaryTriggerPressed)
            {
              _SelectedInstruction = _CurrentMoveInstruction;
              ArcHelperFunctions.WithUndo("Set Selected Instruction", () => ArcHelperFunctions.SetAsSelectedObject(_CurrentMoveInstruction));
            }
            else if (_CurrentMoveInstruction == null)
              _NewSegmentIndicator.ShowNewPathSegment(_SelectedInstruction, Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, _InsertBeforeLast);
            _CurrentFace = null;
          }
          else
          {
            Matrix4 toolPosition = Matrix4.Identity;
            Station ActiveStation = Station.ActiveStation;
            Vector3 pickedPos = new Vector3();
            Face pickedFace = GetPickedFace(Session, out pickedPos);
            if (pickedFace != null)
            {
              Vector3 hitPoint = new Vector3();
              Vector3 normal = new Vector3();
              // The surface lookup yields the hit point and the normal. If it fails, no preview is
              // drawn, but the face is still recorded below.
              if (pickedFace.GetNormalToSurface(pickedPos, ref hitPoint, ref normal))
              {
                Part part = pickedFace.GetInternalParentOfType<Part>();
                _TempInfoObject.ObjectSize = 0.05;
                Vector3 X = new Vector3(ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.x);
                Vector3 reversedNormal = normal.Multiply(-1.0);
                Matrix4 pointerPosition = GetPointerPosition(Session);
                // Builds a frame at the hit point with Z along the reversed normal, pointing into
                // the surface, and X taken from the current tool's X axis.
                pointerPosition = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(hitPoint, X, reversedNormal);
                toolPosition = pointerPosition;
                Matrix4 toolFrame = ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix;
                // Orientation rules: Spin with Normal keeps the surface Z and turns X toward the
                // robot base. Spin alone keeps the tool's current Z and turns X toward the base.
                // Normal alone keeps the surface frame from above. With neither, the tool's
                // current orientation is moved to the hit point.
                if (_AutoSpin)
                {
                  Vector3 translation = ActiveStation.ActiveTask.Mechanism.Transform.GlobalMatrix.Translation;
                  Vector3 towardsRobot = translation.Subtract(hitPoint);
                  if (_SetNormal)
                  {
                    Vector3 Z = new Vector3(pointerPosition.z);
                    toolPosition = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(pointerPosition.Translation, towardsRobot, Z);
                  }
                  else
                  {
                    Vector3 Z = new Vector3(toolFrame.z);
                    toolPosition = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(pointerPosition.Translation, towardsRobot, Z);
                  }
                }
                else if (!_SetNormal)
                {
                  toolPosition = toolFrame;
                  toolPosition.Translation = pointerPosition.Translation;
                }
                // Blocks further frames, draws the preview, forces a graphics update and yields
                // for 10 ms so the preview can render before the next frame.
                _BlockUpdate = true;
                _TempIndicatorTool.Show(toolPosition, ReachabilityState.Reachable, "Found" + part.Name, false);
                DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.Update();
                await Task.Delay(10);
              }
              if (pickedFace != _CurrentFace)
                _CurrentFace = pickedFace;
            }
            else
            {
              _TempIndicatorTool.Clear();
              _TempInfoObject.Clear();
              _pickPreview.Clear(Session);
              _CurrentFace = null;
            }
            // A trigger press on a picked face starts the move toward the pose computed this
            // frame. Jogging stays blocked until a reset.
            if (_CurrentFace != null && args.IsPrimaryTriggerPressed)
            {
              _ToolIndicatorPosition = toolPosition;
              _BlockJogMode = true;
              _TempIndicatorTool.Clear();
              _BlockUpdate = true;
              bool Result = await MoveActiveMechanismToPosition(toolPosition);
              _LastMoveResult = Result;
              // The mode may have been deactivated while the move was awaited. In that case Reset
              // is not enabled, though the finally block still runs.
              if (!_ModeActive)
                return;
              _ActionButtonEnabled[_ActionButton_Reset] = true;
            }
            _CurrentMoveInstruction = null;
            toolPosition = new Matrix4();
            pickedFace = null;
          }
        }
        catch
        {
        }
        finally
        {
          // The reset button is polled only when this frame started no preview or move, because
          // those set _BlockUpdate.
          if (!_BlockUpdate && VrTools.ResetButtonPressedEvent(args, true))
            _ResetSelection = true;
          _BlockUpdate = false;
        }
      }
    }

    /// <summary>
    /// Handles the Reset and Create Inst pane buttons. Reset only raises _ResetSelection for
    /// Update. Create Inst inserts a new instruction after the selected one, or after its prior
    /// instruction when Before is active, then selects it and makes its path active.
    /// </summary>
    private void ExecuteOptionButton(int buttonIndex)
    {
      _BlockUpdate = true;
      _selectedActionButton = buttonIndex;
      if (_selectedActionButton == _ActionButton_Reset)
      {
        _ResetSelection = true;
      }
      else if (_selectedActionButton == _ActionButton_CreateInst)
      {
        RsTask task = Station.ActiveStation?.ActiveTask;
        if (task == null)
          return;
        // Uses the task's active path, or creates and activates a new one.
        RsPathProcedure path = GetActiveRsPathProcedure(task);
        if (path == null)
          return;
        RsInstruction _InstructionBefore = _SelectedInstruction;
        if (_SelectedInstruction != null && _InsertBeforeLast)
          _InstructionBefore = _SelectedInstruction.GetPriorInstruction();
        ArcHelperFunctions.PpAirInstructionTemplate selTempl = GetAirInstructionTemplateByDisplayName(VrDataList.AirInstTemplateSelector.GetSelectedtName());
        string text = "Insert Instruction: " + path.Name;
        MotionType motionType = _LinMoveChecked ? MotionType.Linear : MotionType.Joint;
        string targetName = "";
        // Absolute-joint templates get a unique RsJointTarget name, and other templates get a name
        // from the element name service.
        if (selTempl.IsAbsJointInstruction)
          targetName = DRAVEVIOInternal.StationLogic.NamingManager.GetUniqueNameForType(typeof (RsJointTarget), (ProjectObject) task, true);
        else
          targetName = _elementNameServices.UpdateTargetName("");
        RsMoveInstruction mv = null;
        // mv is assigned inside the undo lambda. The next two steps are appended to the same undo
        // text, so they group with the insertion.
        ArcHelperFunctions.WithUndo(text, () => mv = ArcHelperFunctions.CreateNewInstructionAfter(selTempl, motionType, path, _InstructionBefore, VrDataList.SpeedDataSelector.GetSelectedtName(), VrDataList.ZoneDataSelector.GetSelectedtName(), targetName));
        ArcHelperFunctions.WithUndoAppend(text, () => ArcHelperFunctions.SetAsSelectedObject(mv));
        List<string> usedToolNames = new List<string>();
        ArcHelperFunctions.WithUndoAppend(text, () => ArcHelperFunctions.SetPathActive(path, out usedToolNames));
        _SelectedInstruction = (RsInstruction) mv;
      }
      _SelectedInstructionTextBox.ShowSelectedInstruction(true, true);
      _SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
      _selectedActionButton = -1;
      _BlockUpdate = false;
    }

    /// <summary>
    /// Uses the active path procedure only if it belongs to this task. Otherwise it creates a
    /// "VrPath_" path with a valid RAPID name, tied to the active work object's user frame
    /// mechanical unit, and activates it. Returns null if creation fails.
    /// </summary>
    private RsPathProcedure GetActiveRsPathProcedure(RsTask task)
    {
      RsPathProcedure path = task?.ActivePathProcedure;
      if (path != null && !path.IsDescendant((ProjectObject) task))
        path = null;
      if (path == null)
      {
        string pathName = task.GetValidRapidName("VrPath_", string.Empty);
        string mechUnitname = task.ActiveWorkObject.UserFrameMechanicalUnit;
        ArcHelperFunctions.WithUndo("Create Path " + pathName, () => path = ArcHelperFunctions.CreateProcessPath(task, pathName, false, mechUnitname));
        if (path != null)
        {
          List<string> usedToolNames = new List<string>();
          ArcHelperFunctions.WithUndoAppend("Create Path " + pathName, () => ArcHelperFunctions.SetPathActive(path, out usedToolNames));
        }
      }
      return path;
    }

    /// <summary>
    /// Picks the nearest object and updates the preview only when a face or wire was hit. Returns
    /// null for non-face picks and for faces on parts in the excluded list (matched by UniqueId).
    /// SnapPos stays a zero vector when nothing was hit.
    /// </summary>
    private Face GetPickedFace(VrSession session, out Vector3 SnapPos)
    {
      SnapPos = new Vector3();
      PickData pickData = _picker.PickNearest(session);
      if (pickData.pickedFaceOrWire != null)
      {
        _pickPreview.Update(session, pickData);
        SnapPos = pickData.snapPos;
      }
      Face selectedObject = pickData.selectedObject as Face;
      if (selectedObject != null)
      {
        Part part = selectedObject.GetInternalParentOfType<Part>();
        if (part != null && _ExcluedPartList.Contains(part.UniqueId))
          return null;
      }
      return selectedObject;
    }

    /// <summary>
    /// Rebuilds the controller pointer pose from its translation and ZYX Euler angles, then passes
    /// it through CleanRigid.
    /// </summary>
    private Matrix4 GetPointerPosition(VrSession session)
    {
      Matrix4 pointerPosition = new Matrix4(session.RightController.PointerTransform.Translation, session.RightController.PointerTransform.EulerZYX);
      pointerPosition.CleanRigid();
      return pointerPosition;
    }

    /// <summary>
    /// Refreshes _SelectedInstruction from the current RobotStudio selection, which may make it
    /// null. It then derives a reference configuration and external axis values from that
    /// instruction and the Before flag, and returns whether the move succeeded.
    /// </summary>
    private async Task<bool> MoveActiveMechanismToPosition(Matrix4 NewPos)
    {
      _SelectedInstruction = GetSelectedInstruction();
      ExternalAxisValues AxesValues = new ExternalAxisValues();
      ConfigurationData ReferenceConf = MoveToHelper.GetReferenceConfiguration(_ActiveTask, _SelectedInstruction, _SelectedInstruction == null, _InsertBefore, out AxesValues);
      return await MoveToHelper.TryMoveTaskRobotToPosition(_ActiveTask, NewPos, ReferenceConf, true, true, AxesValues, false);
    }

    /// <summary>
    /// Returns the single selected object only if its type display name is RsMoveInstruction or
    /// RsActionInstruction, and null otherwise.
    /// </summary>
    private RsInstruction GetSelectedInstruction()
    {
      ProjectObject singleSelectedObject = DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject as ProjectObject;
      if (singleSelectedObject != null && (singleSelectedObject.TypeDisplayName == "RsMoveInstruction" || singleSelectedObject.TypeDisplayName == "RsActionInstruction"))
        return (RsInstruction) singleSelectedObject;
      return null;
    }

    /// <summary>
    /// On each robot joint change, redraws the new-segment arrows from the selected instruction to
    /// the current TCP position.
    /// </summary>
    private void _ActiveMechanism_JointValuesChanged(object sender, EventArgs e)
    {
      if (_ActiveMechanism == null)
        return;
      _NewSegmentIndicator.ShowNewPathSegment(_SelectedInstruction, Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, _InsertBeforeLast);
    }
  }
}
