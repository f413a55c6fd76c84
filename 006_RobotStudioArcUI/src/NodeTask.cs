/*
 * Wraps one ArcTask as a node of the multi-move programming tree, exposing bindable properties
 * (name, icon, tooltip, font weight, expansion, selection) that raise PropertyChanged so the WPF
 * tree redraws. The task-based constructor runs Init, which refreshes the base node and picks the
 * icon. It then copies the base ToolTip and Image into ToolTipText and NodeImage and bolds the
 * node if the station's active task has this task's ID. Selection changes are reported to
 * MultiMoveNodeHelper, and SetAsActive makes this task the station's active task.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RsStation = DRAVEVIO.Robotics.RobotStudio.Stations.Station;
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class NodeTask : ArcInstructionNode, ITreeNode, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// String form of the node identity, returned by UID; it is either GUID.ToString() or the
        /// task ID, depending on the constructor used.
        /// </summary>
        private string uid;
        /// <summary>
        /// Set only by SetAsActive: true after the station accepted the task, false if the
        /// assignment threw.
        /// </summary>
        private bool isActive;
        private ArcTask _task;
        private string _name;
        /// <summary>
        /// Backing field for NodeImage; setting it directly skips the change notification.
        /// </summary>
        public ImageSource _image;
        public ArcTask RefTask            {             get { return _task; }             set { _task = value; }
        }
        internal override string UID        {            get { return uid; }        }

        /// <summary>
        /// Raises PropertyChanged so a bound label follows renames.
        /// </summary>
        public string InstanceName        {      get { return _name; }  set { _name = value; OnPropertyChanged("InstanceName"); }
        }

        public Guid GUID        {            get;    set;        }
        public ObservableCollection<ITreeNode> ChildNodes
        {
            get;
            set;
        }
        public ImageSource NodeImage         {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged("NodeImage");
            }
        }
        /// <summary>
        /// Normal by default; HighLightActiveTask switches it to Bold for the active task.
        /// </summary>
        private FontWeight itemFontWeight = FontWeights.Normal;
        public FontWeight ItemFontWeight
        {
            get { return itemFontWeight; }
            set
            {
                itemFontWeight = value;
                OnPropertyChanged("ItemFontWeight");
            }
        }
        private string toolTipText;
        public string ToolTipText
        {
            get { return toolTipText; }
            set { toolTipText = value; OnPropertyChanged("ToolTipText"); }
        }
        /// <summary>
        /// Nodes start expanded, so children show without a click.
        /// </summary>
        private bool isExpanded = true;
        public bool IsExpanded        {            get { return isExpanded; }            set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        public ITreeNode SelectedTreeNode
        {
            get;
            set;
        }
        public ObservableCollection<ITreeNodeContextMenu> ContextMenus
        {
            get;
            set;
        }
        bool _isSelected;
        public bool IsSelected        {            get { return _isSelected; }
            set
            {
                // Selecting adds the node to MultiMoveNodeHelper's selection and subscribes its
                // context menu; deselecting only removes it from the selection. Either way
                // SelectedTreeNode is this node and the change is announced.
                if (value == true)
                {
                    _isSelected = value;
                    SelectedTreeNode = this;
                    MultiMoveNodeHelper.AddSelectedNode(SelectedTreeNode);
                    MultiMoveNodeHelper.SubscribeContextMenu(SelectedTreeNode);
                    
                    OnPropertyChanged("IsSelected");
                }
                else
                {
                    _isSelected = value;
                    SelectedTreeNode = this;
                    MultiMoveNodeHelper.RemoveSelectedNode(SelectedTreeNode);
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public ITreeNode NodeParent
        {
            get;
            set;
        }

        /// <summary>
        /// INotifyPropertyChanged member.
        /// When PropertyName is changed, trigger the control to update the view.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Without subscribers nothing is raised; callers pass the property name explicitly, so
            // the CallerMemberName default is not relied on.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Builds a node from an explicit GUID without calling Init, so no icon, tooltip or
        /// highlight is set here; uid is the GUID's string form.
        /// </summary>
        public NodeTask(ArcTask rsTask, Guid gUID)
        {
            _task = rsTask;
            InstanceName = rsTask.Name;
            GUID = gUID;
            uid = GUID.ToString();
            ChildNodes = new ObservableCollection<ITreeNode>();
            ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
        }

        public void AddChild(ITreeNode node)
        {
            ChildNodes.Add(node);
        }

        public void RemoveChild(ITreeNode node)
        {
            ChildNodes.Remove(node);
        }

        public void AddContextMenu(ContextMenuViewModel menu)
        {
            ContextMenus.Add(menu);
        }

        /// <summary>
        /// INotifyPropertyChanged member.
        /// Raised when a property value changes, so the control updates the view.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Here the identity comes from the task ID, which must be a GUID string or new Guid throws
        /// a FormatException.
        /// </summary>
        public NodeTask(ArcTask task) : base((ArcProjectObject)task)
        {
            _task = task;
            uid = this._task.ID;
            GUID = new Guid(uid);

            this.InstanceName = this.Text;
            this.ChildNodes = new ObservableCollection<ITreeNode>();
            this.ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
         
            this.SelectedTreeNode= this;
            // Init has to run before the next two lines, because UpdateImageKey, reached through
            // UpdateTreeNode, is what fills Image.
            Init();
           

            // ToolTip and Image live on the base node; copying them into the notifying properties
            // is what makes the bound view show them.
            this.ToolTipText = ToolTip;
            this.NodeImage = Image;
            this.HighLightActiveTask();
        }


        protected override void Init()
        {
            base.Init();                        
            this.AddNodeInHash();
            UpdateTreeNode();
        }

        #region Highlight Active Task
        void HighLightActiveTask()
        {
            RsStation station = StationHelper.GetStation();
            // With no active task the weight is left as it is, which for a new node is Normal.
            if (station.ActiveTask != null)
            {
                if (station.ActiveTask.UniqueId == _task.ID)
                {
                    this.ItemFontWeight = FontWeights.Bold;
                }
                else
                {
                    this.ItemFontWeight = FontWeights.Normal;
                }
            }
        }
        #endregion
        public override void UpdateTreeNodeText()
        {
            base.UpdateTreeNodeText();
            // A null task leaves the base text untouched and skips the tooltip refresh.
            if (_task == null) return;

            Text = _task.Name;
            UpdateToolTipText();
        }
        public override void UpdateToolTipText()
        {
            try
            {
                RsTask RSTask = _task.Task;
                Mechanism RSMechanism = RSTask.Mechanism;
                // Tooltip formats for task T1, mechanism M and external axes "A, B": an orientable
                // device gives "T1 <M, A, B>", any other mechanism "T1 <A, B>", either with no
                // axes "T1 <M>", and a task without a mechanism just "T1".
                if (RSMechanism != null)
                { 
                    string axisNames = GetExternalAxisNames( RSTask );
                    if (RSMechanism.MechanismType == MechanismType.OrientableDevice)
                    {
                        if (axisNames == String.Empty)
                            this.ToolTip = String.Format("{0} <{1}>", RSTask.Name, RSMechanism.Name);
                        else
                            this.ToolTip = String.Format("{0} <{1}, {2}>", RSTask.Name, RSMechanism.Name, axisNames);
                    }
                    else
                    {  // Mechanism, comma separated axis names
                        if (axisNames == String.Empty)
                            this.ToolTip = String.Format("{0} <{1}>", RSTask.Name, RSMechanism.Name);
                        else
                            this.ToolTip = String.Format("{0} <{1}>", RSTask.Name, axisNames);
                    }
                }
                else
                {
                    this.ToolTip = RSTask.Name;
                }             
            }
            catch (Exception ex)
            {
                // Any exception, such as a null task or mechanism, is logged and the previous
                // tooltip is kept.
                Helper.ErrorLog(ex);
            }

        }

        private string GetExternalAxisNames(RsTask task)
        {
            string displayName = string.Empty;
            try
            {

                if(task == null)
                {
                    return displayName;
                }
                // Only units of type ExternalMechanicalUnit or ExternalRobot are counted; the
                // robot's own unit is skipped.
                RsMechanicalUnit[] mecUnits = RsIrc5Controller.FindMechanicalUnitsByTask(task);
                if (mecUnits.Length == 0)
                {
                    return displayName;
                }

                ArrayList list = new ArrayList(mecUnits.Length);
                foreach (RsMechanicalUnit unit in mecUnits)
                {
                    if (unit.MechanicalUnitType == MechanicalUnitType.ExternalMechanicalUnit || unit.MechanicalUnitType == MechanicalUnitType.ExternalRobot)
                    {
                        Mechanism m = unit.Mechanism;
                        // The list removes duplicates, so two units sharing one mechanism add its
                        // name once; names are joined with ", ", for example "Pos1, Pos2".
                        if (m != null && !list.Contains(m))
                        {
                            list.Add(m);
                            if (displayName == string.Empty)
                            {
                                displayName += string.Format("{0}", m.Name);
                            }
                            else
                            {
                                displayName += string.Format(", {0}", m.Name);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure the names collected so far are still returned, which may be a
                // partial list or empty.
                Helper.ErrorLog(ex);
            }
            return displayName;
        }
        public override void UpdateTreeNode()
        {
            base.UpdateTreeNode();
            
            // The icon is picked after the base update so it reflects the task's current
            // visibility.
            UpdateImageKey();
        }

        void UpdateImageKey()
        {

            // Visible tasks get the "RsTask" icon, hidden ones "RsTask_Invisible".
            if (RefTask.Task.Visible == true)
            {
                this.Image = new BitmapImage(UIDef.ImageSource("RsTask", ".png"));
            }
            else
            {
                this.Image = new BitmapImage(UIDef.ImageSource("RsTask_Invisible", ".png"));
            }
        }

        internal bool IsActive
        {
            get { return isActive; }
        }

        /// <summary>
        /// Set this task as active task.
        /// </summary>
        /// <returns>
        /// True if sucessfull
        /// </returns>
        internal bool SetAsActive()
        {

            RsStation station = StationHelper.GetStation();
            try
            {
                RsTask task = _task.Task;
                // The station setter may throw; in that case isActive is reset to false and false
                // is returned, with no icon update.
                station.ActiveTask = task;
                isActive = true;
                this.UpdateImageKey();
                return true;

            }
            catch (Exception)
            {
                isActive = false;
                return false;
            }
        }
    }
}
