/*
 * Builds a browser tree node for one arc process, which NodeTemplates places under its root. The
 * constructor runs Init first, then sets the label through a private Text property that rejects
 * empty names, and takes the process's UniqueId as UID. Right-clicking builds a context menu from
 * the shared template node commands. After the commands are added, a license check disables every
 * template node command when the license is not premium.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using System.Windows.Media.Imaging;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public sealed class NodeProcess : ComponentsBrowserNode
    {
        #region Properties
        public override ComponentsNodeType Type
        {
            get
            {
                return ComponentsNodeType.Process;
            }
        }

        internal override string UID
        {
            get
            {
                return uid;
            }
        }

        /// <summary>
        /// Hides the base Text property. The setter writes both base.Text, which is displayed, and
        /// _text, so the two always agree. A null or empty value throws, so a process whose Name is
        /// empty makes the constructor fail.
        /// </summary>
        private string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    base.Text = value;
                    _text = value;
                }
                else
                {
                    throw new Exception("Text is empty");
                }
            }
        }

        private string _text = string.Empty;
        private string uid;
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Constructs a new ComponentsBrowserNode for the given process.
        /// </summary>
        public NodeProcess(ArcProcess arcProcess)
        {
            // Init runs before the label is set; it only sets the icon and the drag and drop
            // flags, so it needs no name.
            Init();
            Text = arcProcess.Name;
            uid = arcProcess.UniqueId;
        }
        internal override CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            CommandBarContextPopup popup = null;
            // A menu is built only when the types list has exactly one entry; for zero or several
            // entries this returns null, so callers must handle a null popup.
            if (types.Count == 1)
            {
                popup = UIEnvironment.GetContextMenu(types[0]);
                // The popup obtained for the selected type is emptied first so earlier entries do
                // not remain alongside the template commands added below.
                popup.Controls.Clear();

                CreateCommands(popup);
            }
            return popup;
        }

        private void CreateCommands(CommandBarContextPopup popup)
        {
            // Four commands are added in a fixed order: Properties, Create copy, Save As, Delete.
            // Each is looked up by id and skipped if it is missing, is not a CommandBarButton, or
            // is already present in the popup by id, so repeated calls do not add duplicates.
            var nodeCommands = UIManager.Instance.MenuHandler.TemplatesNodeCommands;

            // Properties
            var command = nodeCommands.FirstOrDefault(control => control.Id == "TemplatesProperties_ID") as CommandBarButton;
            if (command != null && !popup.Controls.Contains(command.Id))
            {
                popup.Controls.Add(command);
            }
            // Create copy
            command = nodeCommands.FirstOrDefault(control => control.Id == "TemplateCreateCopy_ID") as CommandBarButton;

            if (command != null && !popup.Controls.Contains(command.Id))
            {
                popup.Controls.Add(command);
            }

            // Save As...
            command = nodeCommands.FirstOrDefault(control => control.Id == "TemplateSaveAs_ID") as CommandBarButton;
            if (command != null && !popup.Controls.Contains(command.Id))
            {
                popup.Controls.Add(command);
            }
    
            // Delete
            command = nodeCommands.FirstOrDefault(control => control.Id == "TemplateDelete_ID") as CommandBarButton;
            if (command != null && !popup.Controls.Contains(command.Id))
            {
                popup.Controls.Add(command);
            }

            // Runs after the buttons are added and works on the whole nodeCommands list, not just
            // the four placed in this popup.
            CheckForValidArcLicense(nodeCommands);
        }

        private void CheckForValidArcLicense(List<CommandBarControl> nodeCommands)
        {
            //authorization if expired or basic version is selected. Commands related to premium licence version will be disabled
            if (UIManager.Instance.IsLicensePremium() == false)
            {
                // Every control in the list gets the "FeatureNotAvailable" disable reason. Buttons
                // then have DefaultEnabled set to false and popups are set to NeverEnabled; other
                // control types only receive the reason. Nothing in this method re-enables them
                // when the license is premium.
                foreach (var nodeButton in nodeCommands)
                {
                    TabArcWeldingPP.SetDisableReason(nodeButton.Id, ResManager.GetString("FeatureNotAvailable"));

                    if (nodeButton is CommandBarButton)
                    {
                        (nodeButton as CommandBarButton).DefaultEnabled = false;
                    }
                    else if (nodeButton is CommandBarPopup)
                    {
                        (nodeButton as CommandBarPopup).Enabled = CommandBarPopupEnableMode.NeverEnabled;
                    }
                }
            }
        }
        #endregion Constructor

        protected override void Init()
        {
            base.Init();
            InitDragDropProperties();
            UpdateTreeNodeImage();
        }

        public override void UpdateTreeNodeImage()
        {
            // Uses the same icon as the Templates root node.
            Image = new BitmapImage(UIDef.ImageSource("Rbn_Task_DataManager_16", ".png"));
        }
    }
}
