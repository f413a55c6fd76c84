/*
 * Represents one ArcPath procedure as an expandable node in the path browser tree and keeps its
 * label, icon, tooltip, bold state and expansion in step with the station's active procedure. The
 * main constructor builds the GUID from the path ID and runs Init, which registers the node, sets
 * its drag flags and picks its icon. It then bolds and expands the node when it is the active
 * task's active procedure, expands it when it is its own task's active procedure, and finally
 * copies the base tooltip and image into the bound properties. SetAsActive makes the procedure
 * active in its task, clears the highlight from the task's other active procedures, highlights
 * this one and, after a 300 ms timer, highlights the active task node. Expansion and selection are
 * mirrored into the multi-move browser through NodeHelper and MultiMoveNodeHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Timers;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIOInternal.GUISupport;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Represents NodeProcedure object of arc.
    /// </summary>
    public class NodeProcedure : ArcInstructionNode,ITreeNode,INotifyPropertyChanged
    {
        #region NodeProcedure Variablesand Properties
        /// <summary>
        /// Path ID; backs UID and is the key used by HighlightNode and by the lookup in IsExpanded.
        /// </summary>
        private string uid;
        /// <summary>
        /// Marks this node as the highlighted active procedure. SetAsActive reads and clears it on
        /// sibling nodes and sets it on the node being activated.
        /// </summary>
        private bool isActive;
        private string _name;
        private bool _isExpanded;
        public ImageSource _image;
        private string toolTipText;
        private bool _isSelected;
        private FontWeight itemFontWeight = FontWeights.Normal;



        /// <summary>
        /// Gets/sets reference path.
        /// </summary>
        public ArcPath RefPath
        {
            // Typed view of RefBaseObject; it is null when the base object is not an ArcPath.
            get { return RefBaseObject as ArcPath; }
            set { RefBaseObject = value; }
        }

        /// <summary>
        /// Gets/sets procedure state.
        /// </summary>
        internal bool IsActive
        {
            get
            {
                return isActive;
            }

            set
            {
                isActive = value;
            }
        }

        /// <summary>
        /// gets Identifier.
        /// </summary>
        internal override String UID
        {
            get { return uid; }
        }
        #endregion
        #region Construtor ....
        //Constructor 
        public NodeProcedure(ArcPath ArcPath) : base(ArcPath)
        {
            // Init runs before the active-path checks, and ToolTipText and NodeImage are copied
            // last, after Init has computed the base ToolTip and Image. new Guid(uid) throws
            // FormatException unless the path ID is in a GUID format.
            RefPath = ArcPath;
            uid = ArcPath.ID;
            InstanceName = Text;
            GUID = new Guid(uid);
            ChildNodes = new ObservableCollection<ITreeNode>();
            ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
            SelectedTreeNode = this;
            Init();
            HighLightActivePath();
            ExpandActivePathProcedure(ArcPath);
            ToolTipText = ToolTip;
            NodeImage = Image;
        }

        #endregion
        #region  NodeBase
        /// <summary>
        /// Defines behavior when node is created.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            AddNodeInHash();
            InitDragDropProperties();
            UpdateTreeNode();
        }

        /// <summary>
        /// Expands ActivePathProcedure.
        /// </summary>
        private void ExpandActivePathProcedure(ArcPath arcPath)
        {
            // The task's active procedure ID is parsed into a Guid and compared as a Guid, so
            // differences in braces or letter case between the two IDs do not matter.
            if ((arcPath.Path.Parent as RsTask).ActivePathProcedure != null && GUID == new Guid((arcPath.Path.Parent as RsTask).ActivePathProcedure.UniqueId))
            {
                IsExpanded = true;
            }
        }

        /// <summary>
        /// Highlights the  currently active pathprocedure in BOLD Format.
        /// </summary>
        private void HighLightActivePath()
        {
            // Compares against the station's active task, not the path's own task, using an exact
            // string match on the IDs. When the task has no active procedure, the font weight is
            // left at its Normal default.
            Station station = StationHelper.GetStation();

            if (station.ActiveTask.ActivePathProcedure != null)
            {
                if (station.ActiveTask.ActivePathProcedure.UniqueId == RefPath.ID)
                {
                    ItemFontWeight = FontWeights.Bold;
                    IsExpanded = true;
                }
                else
                {
                    ItemFontWeight = FontWeights.Normal;
                }
            }
        }


        /// <summary>
        /// Updates image  the node.
        /// </summary>
        public override void UpdateTreeNode()
        {
            base.UpdateTreeNode();
            UpdateImageKey();
        }

        /// <summary>
        /// Defines DragDrop behavior of the ProcedureNode.
        /// </summary>
        protected override void InitDragDropProperties()
        {
            // Procedure nodes can be dragged and can accept drops, and they hold child nodes.
            Droppable = true;
            Draggable = true;
            LeafNode = false;
        }

        /// <summary>
        /// Handles a procedure rename; always succeeds.
        /// </summary>
        /// <param name="moduleName">moduleName - parent module of the pProcedure</param>
        /// <param name="oldProcName">oldprocName - procedure of procedure to rename</param>
        /// <param name="newProcName">newProcName- Procedure to set</param>

        internal bool UpdateProcedureOnRename(string moduleName, string oldProcName, string newProcName)
        {


            return true;
        }

        /// <summary>
        /// Updates the TreeView node tooltip text.
        /// </summary>
        public override void UpdateToolTipText()
        {
            try
            {
                // Builds "LOCAL " for a local procedure, then the parent formatted with its
                // ToString, the module and the name. A local Path_10 in Module1 gives "LOCAL " +
                // parent text + "/Module1/Path_10". Without a path the tooltip is left unchanged.
                String prefix = String.Empty;
                RsPathProcedure path = RefPath.Path;
                if (path != null)
                {
                    prefix = path.Local ? "LOCAL " : String.Empty;
                    ToolTip = String.Format("{0}{1}/{2}/{3}", prefix, path.Parent, path.ModuleName, path.Name);

                }
            }
            catch (Exception ex)
            {
                // Failures are logged and the previous tooltip is kept.
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Updates the TreeView node text.
        /// </summary>
        public override void UpdateTreeNodeText()
        {
            base.UpdateTreeNodeText();
            if (RefPath == null)
                return;
            // The label is the path name, and the tooltip is rebuilt after it changes.
            Text = RefPath.Name;
            UpdateToolTipText();
        }



        #endregion
        #region Node Methods

        /// <summary>
        /// Updates image of treenode.
        /// </summary>
        private void UpdateImageKey()
        {
            // A procedure that contains any RsMoveInstruction gets the path-procedure icon, and
            // any other procedure gets the plain RAPID procedure icon; each has an invisible
            // variant chosen from Path.Visible. Only Image is set here, and the constructor later
            // copies it into NodeImage.
            if (RefPath.Path.Instructions.Any(i => i is RsMoveInstruction))
            {
                Image = RefPath.Path.Visible ? new BitmapImage(UIDef.ImageSource("RsPathProcedure", ".png")) :
                    new BitmapImage(UIDef.ImageSource("RsPathProcedure_Invisible", ".png"));

            }
            else
            {
                Image = RefPath.Path.Visible ? new BitmapImage(UIDef.ImageSource("RapidProcedure", ".png")) :
                    new BitmapImage(UIDef.ImageSource("RapidProcedureInvisible", ".png"));
            }
        }

        /// <summary>
        /// retrieves arcmoveinstructionlist.
        /// </summary>
        /// <returns>movetarget collection.</returns>
        private ArcPathCollection GetPathCollection()
        {
            // Keeps only the ArcPaths from the browser's selected objects, in their original
            // order; when none are selected it returns an empty collection.
            ArcPathCollection collection = new ArcPathCollection();

            foreach (ArcProjectObject instruction in UIManager.Instance.PowerPacPathBrowser.SelectedArcObjects)
            {
                if (instruction is ArcPath)
                {
                    ArcPath path = instruction as ArcPath;
                    collection.Add(path);
                }
            }
            return collection;
        }


        /// <summary>
        ///  Makes the Procedure Active.
        /// </summary>
        internal void SetAsActive()
        {
            try
            {
                // The owning task is activated first when needed, then its active procedure is
                // set. The loop then walks two levels, module nodes and then their children,
                // removing the highlight from every procedure node marked active.
                NodeTask taskNode = TaskNode as NodeTask;
                if (taskNode != null)
                {
                    if (!taskNode.IsActive)
                    {
                        taskNode.SetAsActive();
                    }
                    taskNode.RefTask.Task.ActivePathProcedure = RefPath.Path;
                    foreach (WpfTreeNode moduleNode in taskNode.Children)
                    {
                        foreach (WpfTreeNode childNode in moduleNode.Children)
                        {
                            NodeProcedure procedureNode = childNode as NodeProcedure;
                            if (procedureNode != null && procedureNode.IsActive)
                            {
                                UIManager.Instance.PowerPacPathBrowser.HighlightNode(procedureNode.UID, false);
                                procedureNode.IsActive = false;
                            }
                        }
                    }
                }

                // The loop above also reaches this node, so a node that was already active is
                // cleared there and highlighted again here.
                if (!IsActive)
                {
                    UIManager.Instance.PowerPacPathBrowser.HighlightNode(this.UID, true);
                    isActive = true;
                    MakeTaskNodeAsBold();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a timer that highlights the active task node.
        /// </summary>
        private static void MakeTaskNodeAsBold()
        {
            // System.Timers raises Elapsed on a thread-pool thread, not on the UI thread; the 300
            // ms delay lets the task highlight run after the procedure highlight above.
            Timer timer = new Timer { Interval = 300 };
            timer.Elapsed += timer_Elapsed;

            timer.Start();
        }

        /// <summary>
        /// Makes the node as BOLD .
        /// </summary>
        /// <param name="sender">the object that triggers the event.</param>
        /// <param name="e">timerEventArgs</param>
        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Timer i = sender as Timer;

            if (i != null)
            {
                // Stopping the timer on its first tick makes the task highlight happen once per
                // call.
                i.Stop();
                if (UIManager.Instance != null && UIManager.Instance.PowerPacPathBrowser != null)

                    UIManager.Instance.PowerPacPathBrowser.HighlightNode(ArcStation.Instance.ActiveTask.ID, true);

            }
        }

        /// <summary>
        /// Validates the node while editing.
        /// </summary>
        /// <param name="newLabel">the new label text.</param>
        /// <param name="errorMsg">error message from the base validation.</param>
        /// <returns>true if newlabel confirms to all rapid norms.</returns>
        public override bool CheckAfterLabelEdit(String newLabel, out string errorMsg)
        {
            // The base check runs first, and its message is the only errorMsg; an empty label or a
            // name that is not a valid RAPID name in the task's scope is rejected without changing
            // that message.
            if (base.CheckAfterLabelEdit(newLabel, out errorMsg))
            {
                var taskNode = TaskNode as NodeTask;

                if (newLabel == String.Empty)
                    return false;

                if (!taskNode.RefTask.Task.IsValidRapidNameInTaskScope(newLabel))
                    return false;

                return true;
            }

            return false;
        }

        #endregion

        #region ITreeNode
        public string InstanceName
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("InstanceName");
            }
        }
        public FontWeight ItemFontWeight
        {
            get
            {
                return itemFontWeight;
            }
            set
            {
                // Unlike NodeMove, a notification is raised on every set, even when the weight is
                // unchanged.
                itemFontWeight = value;
                OnPropertyChanged("ItemFontWeight");
            }
        }

        public Guid GUID { get; set; }
        public ObservableCollection<ITreeNode> ChildNodes { get; set; }
        public ObservableCollection<ITreeNodeContextMenu> ContextMenus { get; set; }

        //Expand the TreeNode
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");

                
                //multimove programming browser
                if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
                {
                    ArcInstructionNode node = NodeHelper.GetNodeFromUniqueId(UID);
                    if (node != null)
                    node.IsExpanded = value;

                    GenericTreeViewModel.MultiSelectedElements.Clear();
                }
                    
                

            }
        }

        public ImageSource NodeImage
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                OnPropertyChanged("NodeImage");
            }
        }

        public string ToolTipText
        {
            get
            {
                return toolTipText;

            }
            set
            {
                toolTipText = value;
                OnPropertyChanged("ToolTipText");
            }
        }

        public ITreeNode SelectedTreeNode { get; set; }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // Unlike NodeMove, there is no multi-selection count guard, and the context menu
                // is subscribed only when the node becomes selected.
                if (value)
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
            // Both accessors throw NotSupportedException, so callers must not read or write
            // NodeParent on this node.
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }


        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot make the call fail.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));

        }
        #endregion
        #region Constructor INC

        /// <summary>
        /// Runs neither Init nor the active-path checks, so the node is not registered, has no drag
        /// flags and no icon. The GUID is taken from the argument rather than from the path ID, so
        /// it can differ from uid.
        /// </summary>
        public NodeProcedure(ArcPath path, Guid gUID)
        {
            RefPath = path;
            InstanceName = path.Name;
            uid = path.ID;
            GUID = gUID;
            ChildNodes = new ObservableCollection<ITreeNode>();
            ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
        }
        #endregion

        #region ITreeNode Members

        public void AddChild(ITreeNode node)
        {
            // ChildNodes is created by both constructors, so it is not null here.
            ChildNodes.Add(node);
        }

        public void RemoveChild(ITreeNode node)
        {
            ChildNodes.Remove(node);
        }



        #endregion

        #region Context Menu
        /// <summary>
        /// Adds context menu to the node.
        /// </summary>
        /// <param name="menu">context menu.</param>
        public void AddContextMenu(ContextMenuViewModel menu)
        {
            ContextMenus.Add(menu);
        }
        #endregion
    }
}
