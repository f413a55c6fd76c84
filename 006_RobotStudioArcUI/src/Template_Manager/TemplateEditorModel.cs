/*
 * Holds the state the instruction template editor binds to, shared through one lazily created
 * instance. That state covers the process definition and template name lists, the selected
 * template and instruction, the argument rows, and the position, orientation and approach/depart
 * vectors. Most properties store a field and raise NotifyPropertyChanged with their own name,
 * while the auto-properties raise nothing. Several collections start pre-sized with five or three
 * entries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;


namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager
{
    public class TemplateEditorModel : ViewBase
    {
        /// <summary>
        /// Static backing field, so every caller of Instance shares one model for the life of the
        /// process. Nothing here resets it, so values from an earlier edit remain until they are
        /// overwritten.
        /// </summary>
        private static TemplateEditorModel _templateEditorModel;
        public List<MotionType> MotionTypes { get; set; } = new List<MotionType>();
        /// <summary>
        /// Creates the model on first read and returns that same object on every later read.
        /// </summary>
        public static TemplateEditorModel Instance
        {
            get
            {
                if (_templateEditorModel == null)
                {
                    _templateEditorModel = new TemplateEditorModel();
                }
                return _templateEditorModel;
            }
        }

        private ObservableCollection<PpInstructionTemplate> _instructions = new ObservableCollection<PpInstructionTemplate>();
        /// <summary>
        /// SelectedMotionType, ProcessList and MotionTypes are plain auto-properties, so
        /// reassigning them does not notify bound views.
        /// </summary>
        public MotionType SelectedMotionType { get; set; }
        public PpPathProcessCollection ProcessList { get; set; }
        private ObservableCollection<RsInstructionTemplate> _instTemplates = new ObservableCollection<RsInstructionTemplate>();
        public ObservableCollection<PpInstructionTemplate> Instructions
        {
            get {  return _instructions; }
            set { _instructions = value; NotifyPropertyChanged("Instructions"); }
        }

        /// <summary>
        /// Starts with five empty lists. The outer collection raises events when a whole list is
        /// added, removed or replaced. Adding names inside one List&lt;string&gt; raises nothing,
        /// so a view sees such changes only when that slot is replaced or DefinitionNames is
        /// reassigned.
        /// </summary>
        private ObservableCollection<List<string>> _defNames = new ObservableCollection<List<string>>() { new List<string>(), new List<string>(), new List<string>(), new List<string>(), new List<string>() };
        public ObservableCollection<List<string>> DefinitionNames
        {
            get { return _defNames; }
            set { _defNames = value; NotifyPropertyChanged("DefinitionNames"); }
        }

        /// <summary>
        /// Has the same five-slot shape as DefinitionNames, and the same rule applies to changes
        /// inside the inner lists.
        /// </summary>
        private ObservableCollection<List<string>> _tempNames = new ObservableCollection<List<string>>() { new List<string>(), new List<string>(), new List<string>(), new List<string>(), new List<string>() };
        public ObservableCollection<List<string>> TemplateNames
        {
            get { return _tempNames; }
            set { _tempNames = value; NotifyPropertyChanged("TemplateNames"); }
        }

        /// <summary>
        /// Starts with a fresh settings object, so Parameters is non-null before anything assigns
        /// it.
        /// </summary>
        private PathGenerationSettings _parameters = new PathGenerationSettings();
        public PathGenerationSettings Parameters
        {
            get { return _parameters; }
            set { _parameters = value; NotifyPropertyChanged("Parameters"); }
        }
        public ObservableCollection<RsInstructionTemplate> InstructionTemplates
        {
            get { return _instTemplates; }
            set { _instTemplates = value; NotifyPropertyChanged("InstructionTemplates"); }
        }

        /// <summary>
        /// Starts with five empty strings. Writing one slot by index, e.g.
        /// AvailableInstructionNames[2] = "x", raises a Replace collection change. The property
        /// setter fires only when the whole collection is swapped.
        /// </summary>
        private ObservableCollection<string> _availableInstructionNames = new ObservableCollection<string>() { "", "", "", "", "" };
        public ObservableCollection<string> AvailableInstructionNames
        {
            get { return _availableInstructionNames; }
            set { _availableInstructionNames = value; NotifyPropertyChanged("AvailableInstructionNames"); }
        }

        /// <summary>
        /// Has the same five-slot, empty-string start as AvailableInstructionNames.
        /// </summary>
        private ObservableCollection<string> _SelectedTemplateName = new ObservableCollection<string>() { "", "", "", "", "" };
        
        public ObservableCollection<string> SelectedTemplateName
        {
            get { return _SelectedTemplateName; }
            set { 
                _SelectedTemplateName = value;
                NotifyPropertyChanged("SelectedTemplateName");
            }
        }

        /// <summary>
        /// Has the same five-slot, empty-string start.
        /// </summary>
        private ObservableCollection<string> _SelectedProcessDefinition = new ObservableCollection<string>() { "", "", "", "", "" };
        public ObservableCollection<string> SelectedProcessDefinition
        {
            get { return _SelectedProcessDefinition; }
            set { _SelectedProcessDefinition = value;
                NotifyPropertyChanged("SelectedProcessDefinition");
            }
        }

        /// <summary>
        /// Null until a template is selected, as is _selectedTemplate below.
        /// </summary>
        private RsInstructionTemplate _selectedInstTemplate;
        public RsInstructionTemplate SelectedInstTemplate
        {
            get { return _selectedInstTemplate; }
            set { _selectedInstTemplate = value; NotifyPropertyChanged("SelectedInstTemplate"); }
        }

        private PpPathProcessTemplate _selectedTemplate ;
        public PpPathProcessTemplate SelectedTemplate
        {
            get {  return _selectedTemplate; }
            set { _selectedTemplate = value; NotifyPropertyChanged("SelectedTemplate"); }
        }

        private string _description = "";
        public string Description
        {
            get { return _description; }
            set { _description = value; NotifyPropertyChanged("Description"); }
        }
        private bool _approachDepartEnabled = false;
        public bool ApproachDepartEnabled
        {
            get { return _approachDepartEnabled; }
            set { _approachDepartEnabled = value; NotifyPropertyChanged("ApproachDepartEnabled"); }
        }

        /// <summary>
        /// Starts null, unlike _description, which starts as an empty string.
        /// </summary>
        private string _templateName;
        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; NotifyPropertyChanged("TemplateName"); }
        }
        private PpInstructionTemplate _selectedInstruction;
        public PpInstructionTemplate SelectedInstruction
        {
            get { return _selectedInstruction; }
            set { _selectedInstruction = value; NotifyPropertyChanged("SelectedInstruction"); }
        }

        /// <summary>
        /// Holds three components starting at zero. Editing one element notifies through the
        /// collection, not through PropertyChanged.
        /// </summary>
        private ObservableCollection<double> _positionXYZ = new ObservableCollection<double>() {0,0,0};
        public ObservableCollection<double> PositionXYZ
        {
            get { return _positionXYZ; }
            set { _positionXYZ = value; NotifyPropertyChanged("PositionXYZ"); }
        }


        private ObservableCollection<double> _orientationXYZ = new ObservableCollection<double>() { 0, 0, 0 };
        public ObservableCollection<double> OrientationXYZ
        {
            get { return _orientationXYZ; }
            set { _orientationXYZ = value; NotifyPropertyChanged("OrientationXYZ"); }
        }

        /// <summary>
        /// Starts at (0, 0, 0.02). DepartPositionXYZ starts with the same values but is a separate
        /// collection, so editing one leaves the other unchanged.
        /// </summary>
        private ObservableCollection<double> _approachPositionXYZ = new ObservableCollection<double>() { 0, 0, 0.02 };
        public ObservableCollection<double> ApproachPositionXYZ
        {
            get { return _approachPositionXYZ; }
            set { _approachPositionXYZ = value; NotifyPropertyChanged("ApproachPositionXYZ"); }
        }

        private ObservableCollection<double> _departPositionXYZ = new ObservableCollection<double>() { 0, 0, 0.02 };
        public ObservableCollection<double> DepartPositionXYZ
        {
            get { return _departPositionXYZ; }
            set { _departPositionXYZ = value; NotifyPropertyChanged("DepartPositionXYZ"); }
        }

        /// <summary>
        /// Kept separately from ApproachDepartEnabled. Both start false, and nothing here ties one
        /// to the other.
        /// </summary>
        private bool _isApproachDepartAdded = false;
        public bool IsApproachDepartAdded
        {
            get { return _isApproachDepartAdded; }
            set { _isApproachDepartAdded = value; NotifyPropertyChanged("IsApproachDepartAdded"); }
        }

        private MotionType _motiontype;

        /// <summary>
        /// Raises change notification, unlike SelectedMotionType, and nothing here keeps the two in
        /// step.
        /// </summary>
        public MotionType Motiontype
        {
            get { return _motiontype; }
            set { _motiontype = value; NotifyPropertyChanged("Motiontype"); }
        }

        /// <summary>
        /// IsJointType and IsLinearType are independent flags. Nothing in this class keeps them
        /// mutually exclusive or derives them from Motiontype.
        /// </summary>
        private bool _isJointType = false;

        public bool IsJointType
        {
            get { return _isJointType; }
            set { _isJointType = value;
                NotifyPropertyChanged("IsJointType");
            }
        }
        private bool _isLinearType = false;

        public bool IsLinearType
        {
            get { return _isLinearType; }
            set { _isLinearType = value;
                NotifyPropertyChanged("IsLinearType");
            }
        }

        /// <summary>
        /// ToolPosition and InstType are auto-properties without change notification.
        /// </summary>
        public ToolPosition ToolPosition { get; set; } 

        public PpInstructionType InstType { get; set; }

        /// <summary>
        /// Holds the argument rows for the selected instruction, starting empty. Replacing the
        /// collection notifies, and adding rows raises the collection's own events.
        /// </summary>
        private ObservableCollection<InstArgumentData> _instArgs = new ObservableCollection<InstArgumentData>();
        public ObservableCollection<InstArgumentData> InstArgumentDatas
        {
            get { return _instArgs; }
            set { _instArgs = value;
                NotifyPropertyChanged("InstArgumentDatas");
            }
        }

    }
}
