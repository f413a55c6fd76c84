/*
 * Holds the single root of the generic-data browser tree and builds the levels beneath it. There
 * is one node per motion task of the active task's controller, one per supported data type the
 * task has in the controller, and one per declaration of that type. RefreshTreeNode() rebuilds the
 * whole tree from the supported data-type list document, while RefreshTreeNode(task, type) refills
 * a single data-type node and restores its selection. Both go through RefreshGenericDataTypeNode,
 * which remembers the earlier selection by node text. ClearInstance drops the singleton, so the
 * next Instance access builds a new root.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DRAVEVIO.Robotics.RobotStudio.Stations;

using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.ProcessPac;
using System.Linq;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Root node representing all Generic Data Types
    /// </summary>
    public sealed class NodeGenericDataRoot : ComponentsBrowserNode
    {
        // ReSharper disable once InconsistentNaming
        private readonly static object SyncRoot = new Object();

        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees a fully built object.
        /// </summary>
        private static volatile NodeGenericDataRoot instance;


        /// <summary>
        /// A new Guid per instance, so a root rebuilt after ClearInstance gets a different UID.
        /// </summary>
        private string uid;

        public override ComponentsNodeType Type { get { return ComponentsNodeType.Templates; } }
        internal override string UID { get { return uid; } }

        private string _text = string.Empty;

        private String Text
        {
            get { return _text; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.Text = value;
                    _text = value;
                }
                else
                    throw new Exception("Text is empty");
            }
        }

        NodeGenericDataRoot()
            : base()
        {
            Init();

            // The root label names the controller that owns the station's active task: for a
            // controller named C the text is "Data (C)".
            var controller = (StationHelper.GetStation()?.ActiveTask).GetInternalParentOfType<RsIrc5Controller>();
            if (!String.IsNullOrEmpty(controller.Name))
                Text = "Data" + " (" + controller.Name + ")";
            else
                Text = "Data";

            var header = new WpfTreeHeader("Generic Station Data", -1);
            Header = header;

            uid = Guid.NewGuid().ToString();

        }

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static NodeGenericDataRoot Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the root exists, and
                // the inner test stops two threads that both passed the outer test from each
                // creating a root.
                if (instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (instance == null) instance = new NodeGenericDataRoot();
                    }
                }
                return instance;
            }
        }

        protected override void Init()
        {
            base.Init();

            UpdateTreeNodeImage();
        }

        public void RefreshTreeNode()
        {
            // Starts from an empty root. If the template collection cannot be loaded, the tree
            // stays empty.
            Instance.Children.Clear();

            var controller = (StationHelper.GetStation()?.ActiveTask).GetInternalParentOfType<RsIrc5Controller>();
            var genDataTemplateCollection = ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName);

            List<string> DataTypes = genDataTemplateCollection?.GetDataTypesAsList();
            // Sorted so that data-type nodes appear in order under each task.
            DataTypes?.Sort();

            if (genDataTemplateCollection != null)
            {
                foreach (RsTask task in controller.Tasks)
                {
                    if (task.IsMotionTask)
                    {
                        NodeGenericData genDataTypeNode = new NodeGenericData( task );
                        Instance.Children.Add( genDataTypeNode );

                        foreach (string DataType in DataTypes)
                        {
                            // Only types the controller knows for this task get a node. The
                            // tooltip shows the template's default declaration for that type.
                            if (task.DataTypePresentInController(DataType))
                            {
                                NodeGenericData DataTypeNode = new NodeGenericData(task, DataType);
                                PpGenericDataTemplate genDataTemplate = genDataTemplateCollection.GetGenDataByDataType(DataType);

                                string ToolTipStr = "Default: " + genDataTemplate.ModuleName + " " + genDataTemplate.StorageType.ToString() + " " + genDataTemplate.Name + " := " + genDataTemplate.Expression;
                                DataTypeNode.ToolTip = ToolTipStr;

                                genDataTypeNode.Children.Add( DataTypeNode );
                                RefreshGenericDataTypeNode(task, DataTypeNode);
                            }
                        }
                    }
                }
            }
        }

        public void RefreshTreeNode(RsTask task, string DataType)
        {
            // Nothing to refresh before the full tree has been built.
            if (Instance == null || Instance.Children.Count == 0)
                return;

            NodeGenericData genDataTypeNode = GetGenericDataTypeNode(task, DataType);
            NodeGenericData lastSelected = RefreshGenericDataTypeNode(task, genDataTypeNode);

            // Reselects the rebuilt child that has the same text as the one selected before the
            // refill.
            if (lastSelected != null)
                lastSelected.IsSelected = true;
        }

        /// <summary>
        /// Remembers the selected child's text, or the last one if several are selected, then
        /// clears the node and adds one child per declaration whose type equals the node's text. A
        /// child is marked present when the controller's data names for that type include its name.
        /// Returns the new child with the remembered text, or null if none was selected or it is
        /// gone.
        /// </summary>
        private NodeGenericData RefreshGenericDataTypeNode(RsTask task, NodeGenericData genDataTypeNode)
        {
            NodeGenericData lastSelected = null;
            string selectedText = string.Empty;

            foreach (var child in genDataTypeNode.Children)
                if (child.IsSelected)
                    selectedText = child.Text;

            genDataTypeNode.Children.Clear();

            List<RsGenericDataDeclaration> genDataDecls = task.GetGenericDataDeclarationsByDataType(genDataTypeNode.Text);
            List<string> controllerDataNames = task.GetControllerDataNamesByDataType(genDataTypeNode.Text);

            if (genDataDecls.Count > 0)
            {
                foreach (RsGenericDataDeclaration genDataDecl in genDataDecls)
                {
                    bool presentInController = controllerDataNames.Contains(genDataDecl.Name);
                    NodeGenericData newChild = new NodeGenericData(genDataDecl, presentInController);

                    genDataTypeNode.Children.Add(newChild);

                    if (newChild.Text == selectedText)
                        lastSelected = newChild;
                }
            }

            return lastSelected;
        }

        private NodeGenericData GetGenericDataTypeNode(RsTask task, string DataType)
        {
            NodeGenericData genTaskNode = null;
            NodeGenericData genDataTypeNode = null;

            // Task nodes are matched by task UniqueId and type nodes by text. Returns null if
            // either is missing, and the last match if several type nodes share the text.
            foreach (NodeGenericData genTaskNodeIt in Instance.Children)
            {
                if (genTaskNodeIt.TaskUid == task.UniqueId)
                {
                    genTaskNode = genTaskNodeIt;
                    break;
                }
            }
            if (genTaskNode != null)
            {
                foreach (NodeGenericData genDataNode in genTaskNode.Children)
                {
                    if (genDataNode.Text == DataType)
                        genDataTypeNode = genDataNode;
                }
            }

            return genDataTypeNode;
        }

        internal static void ClearInstance()
        {
            // The next Instance access builds a new root.
            instance = null;
        }

        public override void UpdateTreeNodeImage()
        {
            Image = new BitmapImage(UIDef.ImageSource("Rbn_Task_DataManager_16", ".png"));
        }
    }
}
