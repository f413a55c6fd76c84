/*
 * Root node that lists the weld markup workpieces, kept as a single lazily created instance.
 * RefreshTreeNode records which nodes are expanded and rebuilds the children from the workpiece
 * manager, keeping only items flagged as workpieces. It then re-expands nodes whose text matches a
 * recorded label. The context menu is a host popup cleared and refilled with two import commands
 * from the menu handler and a separator. Without a premium license, all workpiece node commands
 * are disabled. ClearInstance drops the singleton, so the next Instance access builds a new node
 * with a new uid.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    
    /// <summary>
    /// Defines the NodeWorkpieces.
    /// </summary>
    public sealed class NodeWorkpieces : ComponentsBrowserNode
    {
        #region Fields

        /// <summary>
        /// A new GUID per construction, so the root's UID changes after ClearInstance and the next
        /// rebuild.
        /// </summary>
        private string uid;
        private const string STRPREFIXNEWWORKPIECE = "NewWorkpiece_";
        /// <summary>
        /// Volatile, so the null test outside the lock in Instance sees a fully published object.
        /// </summary>
        private static volatile NodeWorkpieces instance;
        private static readonly object SyncRoot = new Object();

        private string _text = String.Empty;
        /// <summary>
        /// Labels of nodes expanded before the last rebuild. It stays null until
        /// SaveExpandedNodeStates first runs, so RestoreExpandedState depends on being called after
        /// it, as RefreshTreeNode does.
        /// </summary>
        private List<string> _expandedMarkupNodes;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeWorkpieces"/> class.
        /// </summary>
        private NodeWorkpieces()
        {
            // Init runs before the label is assigned; it sets the flags, icon and tooltip, none of
            // which read the text.
            this.Init();
            this.Text = ResManager.GetString("WELD_MARKUP");
            WpfTreeHeader header = new WpfTreeHeader(ResManager.GetString("MANAGE_WELD_MARKUP"), -1, null);
            this.Header = header;
            // The GUID is created last and is only read through UID.
            uid = Guid.NewGuid().ToString();
        }
        #endregion
        #region Properties

        internal override string UID
        {
            get
            {
                return uid;
            }
        }


        /// <summary>
        /// Gets the node name.
        /// </summary>
        private string Text
        {
            get { return this._text; }

            // A null or empty label throws; otherwise both the base label and the local copy are
            // updated, so the two stay equal.
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    base.Text = value;
                    this._text = value;
                }
                else
                {
                    throw new Exception(ResManager.GetString("MSG_WORKPIECES_TEXT_NOT_EMPTY"));
                }
            }
        }
        /// <summary>
        /// Gets the Component type index enum.
        /// </summary>
        public override ComponentsBrowserNode.ComponentsNodeType Type
        {
            get
            {
                return ComponentsBrowserNode.ComponentsNodeType.WorkPieces;
            }
        }
        /// <summary>
        /// Gets instance of NodeWorkpieces  
        /// </summary>
        public static NodeWorkpieces Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists, and the
                // second test stops two threads from each constructing one.
                if (instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new NodeWorkpieces();
                        }
                    }
                }

                return instance;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialization routine.
        /// </summary>
        protected override void Init()
        {
            // base.Init already dispatches to the override of InitDragDropProperties below, so the
            // flags are set through the notifying properties.
            base.Init();
            this.InitDragDropProperties();
            this.UpdateTreeNodeImage();
            this.ToolTip = ResManager.GetString("TXT_LIST_WORKPIECES");
         
        }
        /// <summary>
        /// Sets Droppable,Draggable and Leafnode flags.
        /// </summary>
        protected override void InitDragDropProperties()
        {
            // Assigning through the properties raises Droppable, Draggable and IsLeafNode
            // notifications.
            this.Droppable = false;
            this.Draggable = false;
            this.LeafNode = false;
        }
        /// <summary>
        /// Update tree node icons.
        /// </summary>
        public override void UpdateTreeNodeImage()
        {
            // Fixed icon; the root's image does not depend on any state.
            this.Image = new BitmapImage(UIDef.ImageSource("Workpiece_16x16px", ".png"));

        }

        private void SaveExpandedNodeStates()
        {
            // The list is replaced on each save, so only the latest state is restored.
            _expandedMarkupNodes = new List<string>();
            // Without a tree model, the list stays empty and RestoreExpandedState changes nothing.
            if (Instance.Model == null)
            {
                return;
            }
            else
            {
                foreach (global::RobotStudio.API.Internal.TreeNodeEx node in ((global::RobotStudio.API.Internal.TreeModel)Instance.Model).ExpandedNodes)
                {
                    if (node.IsExpanded)
                    {
                        // Nodes are identified by their edit text, so restoring relies on labels
                        // rather than object identity.
                        _expandedMarkupNodes.Add(node.EditText);
                    }
                }
            }
        }
        public void RefreshTreeNode()
        {
            
            SaveExpandedNodeStates();
            // All old child nodes are discarded. Each NodeWorkpiece built below also registers
            // browser nodes for its workpiece.
            Instance.Children.Clear();
            foreach (ArcWorkpiece workpiece in WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs)
            {
                // Workpieces not flagged as workpieces get no node.
                if (workpiece.IdentifyAsWorkpiece)
                {
                    Instance.Children.Add(new NodeWorkpiece(workpiece));
                }
            }
            RestoreExpandedState();
            
        }
        public void RestoreExpandedState()
        {
            // Each saved label is matched first against the workpiece nodes, where only the first
            // node with that text is expanded. If no workpiece node matches, every workpiece's
            // direct children are searched and all matches are expanded. For example, if "Group1"
            // was saved and two workpieces each have a child named "Group1", both children open.
            if (_expandedMarkupNodes.Count > 0)
            {
                foreach (string editText in _expandedMarkupNodes)
                {
                    WpfTreeNode node = Instance.Children.FirstOrDefault(x => x.Text == (editText));
                    if (node != null)
                    {
                        node.IsExpanded = true;
                    }
                    else
                    {
                        foreach (var wpfTreeNode in Instance.Children)
                        {
                            // Children may be null, in which case that workpiece is skipped.
                            node = wpfTreeNode.Children?.FirstOrDefault(x => x.Text == (editText));
                            if (node != null)
                            {
                                node.IsExpanded = true;
                            }
                        }
                    }
                }
                
            }
        }
        internal override CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            CommandBarContextPopup popup = null;
            // A popup is built only for exactly one type key; otherwise null is returned and no
            // menu is shown.
            if (types.Count == 1)
            {
                popup = UIEnvironment.GetContextMenu(types[0]);
                // The host popup's controls are cleared first, so commands from an earlier opening
                // do not pile up.
                popup.Controls.Clear();
                CreateCommands(popup);
            }
            return popup;
        }

        private void CreateCommands(CommandBarContextPopup popup)
        {

            List<CommandBarControl> nodeCommands = UIManager.Instance.MenuHandler.WorkpiecesNodeCommands;

            // Commands are looked up by Id in the menu handler's list; a missing or non-button
            // command is skipped.
            CommandBarButton commandCopy = nodeCommands.FirstOrDefault(command => command.Id == "FileImportGeometry") as CommandBarButton;
            if (commandCopy != null)
            {
                // The Contains check by Id keeps the same command from being added twice.
                if (popup.Controls.Contains(commandCopy.Id) == false)
                {
                    popup.Controls.Add(commandCopy);
                }
            }
            commandCopy = nodeCommands.FirstOrDefault(command => command.Id == "FileImportLibrary") as CommandBarButton;
            if (commandCopy != null)
            {
                if (popup.Controls.Contains(commandCopy.Id) == false)
                {
                    popup.Controls.Add(commandCopy);
                }
            }
            // A separator is always added, even when neither import command was found.
            popup.Controls.Add(new CommandBarSeparator());

            // The license check covers every command in the handler's list, not just the two added
            // here.
            CheckForValidArcLicense(nodeCommands);
        }

        private void CheckForValidArcLicense(List<CommandBarControl> nodeCommands)
        {
            // With a premium license nothing changes, so the commands keep whatever enabled state
            // they already had.
            if (!UIManager.Instance.IsLicensePremium())
            {
                foreach (CommandBarControl command in nodeCommands)
                {
                    // A disable reason is recorded for each command before it is disabled.
                    TabArcWeldingPP.SetDisableReason(command.Id, ResManager.GetString("FeatureNotAvailable"));

                    // Buttons and popups are disabled through different members; other control
                    // kinds get only the reason.
                    if (command is CommandBarButton)
                    {
                        (command as CommandBarButton).DefaultEnabled = false;
                    }
                    else if (command is CommandBarPopup)
                    {
                        (command as CommandBarPopup).Enabled = CommandBarPopupEnableMode.Disabled;
                    }
                }
                
            }
        }

        #endregion
        /// <summary>
        /// The next Instance access builds a new root with a new uid; the old object is not
        /// detached here.
        /// </summary>
        internal static void ClearInstance()
        {
            instance = null;
        }
    }
}
