/*
 * Builds one tree node of the generic-data browser at one of three levels, depending on the
 * constructor used: a task node, a data-type node under it, or a declaration node under that. The
 * Type property works out the level from which of the uid and data-type fields are filled, and
 * CreateCommands uses that level to choose which shared context-menu commands to attach.
 * Declaration nodes also build a tooltip from the declaration's module, storage type, name,
 * dimensions and initial expression. They pick their icon by whether the data is present in the
 * controller. Every constructor runs Init and ends with UpdateTreeNodeImage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DRAVEVIO.Robotics.RobotStudio.Stations;

using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.Linq;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Node representing a Generic Data Declaration or a Generic Data Type
    /// </summary>
    public sealed class NodeGenericData : ComponentsBrowserNode
    {
        /// <summary>
        /// Holds the declaration's UniqueId. It stays empty for task and data-type nodes, and Type
        /// relies on that.
        /// </summary>
        private string uid = string.Empty;
        /// <summary>
        /// UniqueId of the owning task, set by every constructor; the root node uses it to find
        /// task nodes.
        /// </summary>
        private string taskUid = string.Empty;

        /// <summary>
        /// Data type name; empty only for task nodes.
        /// </summary>
        string DataType = string.Empty;
        /// <summary>
        /// Set only by the declaration constructor; it drives both the icon and the tooltip suffix.
        /// </summary>
        private bool _PresentInController = false;

        public override ComponentsNodeType Type
        {
            get
            {
                // Order matters: a declaration node has both fields set, so it must be tested
                // before the data-type check, which would otherwise also match it.
                if (uid!= string.Empty && DataType != string.Empty) return ComponentsNodeType.GenericData;
                if (DataType != string.Empty) return ComponentsNodeType.GenericDataType;
                return ComponentsNodeType.Task;
            }
        }

        public string TaskUid { get { return taskUid; } }
        internal override string UID { get { return uid; } }

        private string _text = string.Empty;
        /// <summary>
        /// Hides the base Text so every assignment goes through the non-empty check and keeps the
        /// base label and the local copy equal. A task or declaration with an empty name makes its
        /// constructor throw.
        /// </summary>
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




        /// <summary>
        /// Task-level node: only taskUid and Text are filled, so Type yields Task.
        /// </summary>
        public NodeGenericData(RsTask task) : base()
        {
            Init();
            taskUid = task.UniqueId;
            Text = task.Name;
            DataType = string.Empty;
            uid = string.Empty;

            UpdateTreeNodeImage();
        }

        /// <summary>
        /// Data-type node: Text and DataType both hold the type name. The root later matches
        /// children by this Text to find the node and refill it.
        /// </summary>
        public NodeGenericData(RsTask task, string datatype) : base()
        {
            Init();
            taskUid = task.UniqueId;
            Text = datatype;
            DataType = datatype;
            uid = string.Empty;

            UpdateTreeNodeImage();

        }

        /// <summary>
        /// Declaration node for one data declaration of a task. The owning task is found through
        /// the declaration's parent chain.
        /// </summary>
        public NodeGenericData(RsGenericDataDeclaration GenericDataDeclaration, bool PresentInController)
        {
            uid = string.Empty;
            taskUid = string.Empty;
            DataType = string.Empty;
            _text = string.Empty;

            Init();

            // Set before the UpdateTreeNodeImage call at the end, so the chosen icon matches.
            _PresentInController = PresentInController;

            RsTask task = GenericDataDeclaration.GetInternalParentOfType<RsTask>();
            taskUid = task.UniqueId;
            Text = GenericDataDeclaration.Name;
            DataType = GenericDataDeclaration.DataType;
            uid = GenericDataDeclaration.UniqueId;

            SyncToModuleSetting setting = GenericDataDeclaration.GetSyncToModuleSetting();
            // Module label: the process-data setting shows "ProcessData", the calibration setting
            // shows "CalibData", and any other setting shows the declaration's own module name.
            string ModuleName = setting == SyncToModuleSetting.ProcDataModule ? "ProcessData" : GenericDataDeclaration.ModuleName;
            if (setting == SyncToModuleSetting.CalibDataModule)
                ModuleName = "CalibData";

            string Dimensions = GetDimensionsString(GenericDataDeclaration);
            string ControllerTooltip = _PresentInController ? "\r\n Present in the Controller" : string.Empty;

            // For example, module M, storage type S, name wd1, dimensions [2,4] and expression E
            // give "M S wd1{2,4} := E", followed by a second line when the data is present in the
            // controller.
            ToolTip = ModuleName + " " + GenericDataDeclaration.StorageType.ToString() + " " + GenericDataDeclaration.Name + Dimensions + " := " + GenericDataDeclaration.InitialExpression + ControllerTooltip;

            UpdateTreeNodeImage();
        }

        /// <summary>
        /// Formats up to three array dimensions in braces, separated by commas: [5] gives "{5}" and
        /// [2,3,4] gives "{2,3,4}". No dimensions, or four or more, give an empty string.
        /// </summary>
        private string GetDimensionsString(RsGenericDataDeclaration GenericDataDeclaration)
        {
            string str = string.Empty;

            int[] dimentions = GenericDataDeclaration.GetDimensions();
            if (dimentions.Length > 0)
            {
                if (dimentions.Length == 1)
                    str = "{" + dimentions[0].ToString() + "}";
                else if (dimentions.Length == 2)
                    str = "{" + dimentions[0].ToString() + "," + dimentions[1].ToString() + "}";
                else if (dimentions.Length == 3)
                    str = "{" + dimentions[0].ToString() + "," + dimentions[1].ToString() + "," + dimentions[2].ToString() + "}";
            }
            return str;
        }

        /// <summary>
        /// Builds a menu only when exactly one type is passed and returns null otherwise. The
        /// environment's menu for that type is emptied before this node's commands are added, so
        /// none of its earlier entries remain.
        /// </summary>
        internal override CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            CommandBarContextPopup popup = null;

            if (types.Count == 1)
            {
                popup = UIEnvironment.GetContextMenu(types[0]);
                popup.Controls.Clear();
                CreateCommands(popup);
            }
            return popup;
        }

        private void CreateCommands(CommandBarContextPopup popup)
        {
            // Shared command objects owned by the menu handler. Buttons are looked up by Id, and
            // an Id that isn't found is skipped.
            List<CommandBarControl> nodeCommands = UIManager.Instance.MenuHandler.GenericDataNodeCommands;

            // Declaration nodes get both sync directions, copy, properties and delete. Data-type
            // nodes get both sync directions and create new, and task nodes get no commands. The
            // Contains check on Id keeps a command from being added twice.
            if (Type == ComponentsNodeType.GenericData)
            {
                CommandBarButton button_Syncronize_Rapid = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataSyncronizeToRapid_ID") as CommandBarButton;
                if (button_Syncronize_Rapid != null && !popup.Controls.Contains(button_Syncronize_Rapid.Id))
                    popup.Controls.Add(button_Syncronize_Rapid);

                CommandBarButton button_Syncronize_Station = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataSyncronizeToStation_ID") as CommandBarButton;
                if (button_Syncronize_Station != null && !popup.Controls.Contains(button_Syncronize_Station.Id))
                    popup.Controls.Add(button_Syncronize_Station);

                CommandBarButton buttonCreateCopy = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataCreateCopy_ID") as CommandBarButton;
                if (buttonCreateCopy != null && !popup.Controls.Contains(buttonCreateCopy.Id))
                    popup.Controls.Add(buttonCreateCopy);

                CommandBarButton buttonPropertires = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataProperties_ID") as CommandBarButton;
                if (buttonPropertires != null && !popup.Controls.Contains(buttonPropertires.Id))
                    popup.Controls.Add(buttonPropertires);

                CommandBarButton buttonDelete = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataDelete_ID") as CommandBarButton;
                if (buttonDelete != null && !popup.Controls.Contains(buttonDelete.Id))
                    popup.Controls.Add(buttonDelete);

            }
            else if (Type == ComponentsNodeType.GenericDataType)
            {
                CommandBarButton button_Syncronize_Rapid = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataSyncronizeToRapid_ID") as CommandBarButton;
                if (button_Syncronize_Rapid != null && !popup.Controls.Contains(button_Syncronize_Rapid.Id))
                    popup.Controls.Add(button_Syncronize_Rapid);

                CommandBarButton button_Syncronize_Station = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataSyncronizeToStation_ID") as CommandBarButton;
                if (button_Syncronize_Station != null && !popup.Controls.Contains(button_Syncronize_Station.Id))
                    popup.Controls.Add(button_Syncronize_Station);

                CommandBarButton buttonCreateNew = nodeCommands.FirstOrDefault(command => command.Id == "GenericDataCreateNew_ID") as CommandBarButton;
                if (buttonCreateNew != null && !popup.Controls.Contains(buttonCreateNew.Id))
                    popup.Controls.Add(buttonCreateNew);
            }

            // Runs for every node type, after the menu has been filled.
            CheckForValidArcLicense(nodeCommands);
        }

        /// <summary>
        /// Without a premium license, every command in the shared list gets a disable reason, not
        /// only those added to this menu. Buttons are then disabled through DefaultEnabled and
        /// popups through their enable mode, while other item types only get the reason. With a
        /// premium license nothing is changed here.
        /// </summary>
        private void CheckForValidArcLicense(List<CommandBarControl> nodeCommands)
        {
            if (!UIManager.Instance.IsLicensePremium())
            {
                foreach (var item in nodeCommands)
                {
                    TabArcWeldingPP.SetDisableReason(item.Id, ResManager.GetString("FeatureNotAvailable"));

                    var button = item as CommandBarButton;
                    if (button != null)
                    {
                        button.DefaultEnabled = false;
                        continue;
                    }

                    var popup = item as CommandBarPopup;
                    if (popup != null)
                    {
                        popup.Enabled = DRAVEVIO.Robotics.RobotStudio.Environment.CommandBarPopupEnableMode.Disabled;
                    }
                }
            }
        }

        /// <summary>
        /// Base setup runs first, then the drag-and-drop settings for this node.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            InitDragDropProperties();

        }

        /// <summary>
        /// Picks one of two icons by whether the declaration is present in the controller. Task and
        /// data-type nodes always get the plain icon, since their flag stays false.
        /// </summary>
        public override void UpdateTreeNodeImage()
        {
            if (_PresentInController)
                Image = new BitmapImage(UIDef.ImageSource("Rbn_Task_DataManager_16_Green", ".png"));
            else
                Image = new BitmapImage(UIDef.ImageSource("Rbn_Task_DataManager_16", ".png"));
        }
    }
}
