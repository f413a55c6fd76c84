/*
 * Adds the arc-welding entries to the host's context menus and removes them again, and builds the
 * command lists shown on the workpieces, templates, generic data and process section nodes.
 * CustomizeContextMenu runs a controller option check, then the Create and CustomizeMenuFor
 * methods in a fixed order, and finally subscribes two UIEnvironment events. ResetContextMenu
 * clears the node lists, removes the inserted entries by id, puts the host's Delete and
 * insert-action entries back and unsubscribes the events. Many buttons are looked up with
 * CommandBarButton.FromID and only built and wired when absent, so command ids act as keys shared
 * by both passes and by several menus. Clicks go through cmdButton_ExecuteCommand or dedicated
 * handlers that open panels in the right or left tool window or run edits through
 * ProcessPacHelper.WithUndo, and the UpdateCommandUI handlers enable entries from the active task
 * and the current selection.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
    using DRAVEVIO.Robotics.ProcessPac;
    using DRAVEVIO.Robotics.RobotStudio;
    using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
    using DRAVEVIO.Robotics.RobotStudio.Environment;
    using DRAVEVIO.Robotics.RobotStudio.Stations;
    using DRAVEVIO.Robotics.RobotStudioArc.Business;
    using DRAVEVIO.Robotics.RobotStudioArc.Common;
    using DRAVEVIO.Robotics.RobotStudioArc.UI.Manage_Programs;
    using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;
    using DRAVEVIO.Robotics.RobotStudioArc.UI.MultiPane;
    using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
    using DRAVEVIO.Robotics.RobotStudioArc.UI.Properties;
    using global::RobotStudio.API.Internal;

    /// <summary>
    /// Class for Customizing the context Menu Commands
    /// </summary>
    public class ContextMenuHandler
    {
        /// <summary>
        /// ShowAddProcessPath opens its panel only while this is null.
        /// </summary>
        private ToolWindow _CreateProcessPath;
        private const string _CreateProcessPathId = "Arc_VrCreateProcessPath";
        private const string _CreateProcessPathCaption = "Create Process Path";
        /// <summary>
        /// ShowAddAirMove opens the air move panel only while this is null.
        /// </summary>
        private ToolWindow _CreateAirMove;
        private const string _CreateAirMoveId = "Arc_VrCreateAirMove";
        /// <summary>
        /// Used as the caption of every Add Air Move button that AddAirMove builds.
        /// </summary>
        private const string _CreateAirMoveCaption = "Add Air Move";
        /// <summary>
        /// ShowSetConfigurationToolWindow opens the configuration control only while this is null.
        /// </summary>
        private ToolWindow _SetConfiguration;
        private const string _SetConfigurationId = "Arc_VrSetConfiguration";
        private const string _SetConfigurationCaption = "Set Configuration";
        /// <summary>
        /// CheckSearchTemplate overwrites this on every call with the active station's task, or
        /// null, and then scans that task's process definitions.
        /// </summary>
        private RsTask _ActiveTask;

        #region "Context Menu Commands management"

        /// <summary>
        /// The context menu commands for workpieces node.
        /// </summary>
        internal List<CommandBarControl> WorkpiecesNodeCommands { get; } = new BaseObjectCollection<CommandBarControl>();

        /// <summary>
        /// The process section node commands.
        /// </summary>
        internal List<CommandBarControl> ProcessSectionNodeCommands { get; } = new BaseObjectCollection<CommandBarControl>();

        /// <summary>
        /// The templates node commands.
        /// </summary>
        internal List<CommandBarControl> TemplatesNodeCommands { get; } = new BaseObjectCollection<CommandBarControl>();

        /// <summary>
        /// The generic data node commands.
        /// </summary>
        internal List<CommandBarControl> GenericDataNodeCommands { get; } = new BaseObjectCollection<CommandBarControl>();

        #endregion "Context Menu Commands management"

        #region "AddProcessPath"

        /// <summary>
        /// Add Process Path for ProcessSection
        /// </summary>
        private void CustomizeMenuForProcessSection()
        {
            // WP_PATH_TO_FOLLOW_FULL_VERSION_OnlyParameters---Menu options---WP_CREATE_PROCESS_PATH_1.1.5
            CommandBarButton addProcessPath = AddProcessPath(SelectionType.ProcessSection);
            // These node lists are filled only during customization and emptied only by
            // ResetContextMenu, so a reset must come between two customizations to keep a single
            // copy of each entry.
            ProcessSectionNodeCommands.Add(addProcessPath);

            // AddModifySpecial builds a new popup on each call, but its child buttons are fetched
            // by id, so this popup and the one on the move instruction menu share the same button
            // objects and handlers.
            CommandBarPopup cmdPopupSpecOpt = AddModifySpecial();
            ProcessSectionNodeCommands.Add(cmdPopupSpecOpt);
        }

        #endregion "AddProcessPath"

        /// <summary>
        /// Resets the context menu.
        /// </summary>
        internal void ResetContextMenu()
        {
            // The first exception ends the reset at that step and is only logged, so later menus
            // keep their add-in entries and the events stay subscribed.
            try
            {
                // The lists are emptied first so that the next CustomizeContextMenu rebuilds them
                // from scratch.
                WorkpiecesNodeCommands.Clear();
                ProcessSectionNodeCommands.Clear();
                TemplatesNodeCommands.Clear();
                GenericDataNodeCommands.Clear();
                //RS-Arc Process: Based on Option engines, controllers etc check and enable or disable the commands WP_ARC_OPTION_MENU
                ResetMenuForWorkpiece();
                // Each ResetMenuFor method removes entries by id only when they are present, so a
                // reset run without an earlier customization leaves the host menus as they were.
                ResetMenuForPart();
                ResetMenuForTask();
                ResetMenuForInstruction();
                // Removes the air move, process path, search and sync-with-functions entries from
                // the path procedure menu.
                ResetMenuForPathProcedure();
                ResetMenuForDeleteInstruction();
                // Restores the host's insert-action and delete entries on the action instruction
                // menu.
                ResetMenuForActionInstruction();
                // Removing the same method references undoes the += in CustomizeContextMenu; in C#
                // removing a handler that was never added changes nothing.
                UIEnvironment.ExecutedCommand -= UIEnvironment_ExecutedCommand;
                UIEnvironment.UpdateCommandUI -= UIEnvironment_UpdateCommandUI;
            }
            catch (Exception ex)
            {
                // The exception goes to Helper.ErrorLog and is not rethrown, so the caller cannot
                // tell that the reset stopped partway.
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reset to Menu Part
        /// </summary>
        private void ResetMenuForPart()
        {
            // Get the standard part popup.
            CommandBarContextPopup partPopup = UIEnvironment.GetContextMenu(typeof(Part));
            // Only the split markup entry that CustomizeMenuForPart inserts is listed; the part
            // menu's other entries belong to the host.
            string[] controlNames =
            {
                "SplitMarkup_ID"
            };
            foreach (var name in controlNames)
            {
                // Checking Contains first means the entry is removed only when it was actually
                // inserted.
                if (partPopup.Controls.Contains(name))
                {
                    partPopup.Controls.Remove(name);
                }
            }
        }

        /// <summary>
        /// Reset to Menu for PathProcedure
        /// </summary>
        private void ResetMenuForPathProcedure()
        {
            // Get the standard path procedure popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsPathProcedure));
            // Each id is checked separately because a customization may have inserted only some of
            // these entries.
            if (popup.Controls.Contains("ShowCreateProcessPathTool"))
            {
                popup.Controls.Remove("ShowCreateProcessPathTool");
            }

            if (popup.Controls.Contains("ShowCreateAirMovePathTool"))
            {
                popup.Controls.Remove("ShowCreateAirMovePathTool");
            }

            if (popup.Controls.Contains("ShowCreateSearchInstructionTool"))
            {
                popup.Controls.Remove("ShowCreateSearchInstructionTool");
            }

            if (popup.Controls.Contains("ShowUpdateTargetFunctions"))
            {
                popup.Controls.Remove("ShowUpdateTargetFunctions");
            }
        }

        /// <summary>
        /// Reset to Menu for Task
        /// </summary>
        private void ResetMenuForTask()
        {
            // Get the standard task popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsTask));
            // The create program and refresh buttons that CustomizeMenuForTask adds are removed
            // from the task menu.
            string[] controlNames =
            {
                "CreateProgram_ID",
                "RefreshTask_ID"
            };
            foreach (var name in controlNames)
            {
                if (popup.Controls.Contains(name))
                {
                    popup.Controls.Remove(name);
                }
            }
        }

        /// <summary>
        /// Resets the menu for workpiece.
        /// </summary>
        private void ResetMenuForWorkpiece()
        {
            // Get the standard component group popup.
            CommandBarContextPopup workpieceMenu = UIEnvironment.GetContextMenu(typeof(GraphicComponentGroup));
            // Remove workpiece is the only entry the add-in places on the component group menu.
            string[] controlNames =
            {
                "RemoveWorkpiece_ID"
            };
            foreach (var name in controlNames)
            {
                if (workpieceMenu.Controls.Contains(name))
                {
                    workpieceMenu.Controls.Remove(name);
                }
            }
        }

        /// <summary>
        /// Resets the menu for instruction.
        /// </summary>
        private void ResetMenuForInstruction()
        {
            // Get the standard move instruction popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsMoveInstruction));
            // These ids match the entries that MenuForMoveInstruction inserts above
            // ToolEditInstruction.
            string[] controlNames =
            {
                "ShowCreateProcessPathTool",
                "ShowCreateAirMovePathTool",
                "ShowInsertProcessMovePathTool",
                "ShowCreateSearchInstructionTool",
                "ShowModifySpecial"
            };
            foreach (var name in controlNames)
            {
                if (popup.Controls.Contains(name))
                {
                    popup.Controls.Remove(name);
                }
            }

            // With reset true, an add-in 'Delete' entry is swapped back for the host's EditDelete
            // at the same index.
            ReplaceDeleteCommand(popup, true);
            // Likewise, the add-in insert-action popup is swapped back for the host's
            // CreateActionInstructionContextMenuCommand button at its index.
            ReplaceInsertActionCommand(popup, true);
        }

        /// <summary>
        /// Resets the menu for action instruction.
        /// </summary>
        private void ResetMenuForActionInstruction()
        {
            // Get the standard action instruction popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsActionInstruction));

            // Action instructions get the same two swaps as move instructions, in the opposite
            // order; each swap keeps its entry at the index it already had.
            ReplaceInsertActionCommand(popup, true);
            ReplaceDeleteCommand(popup, true);
        }

        /// <summary>
        /// Handles the ExecutedCommand event of the UIEnvironment control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedCommandEventArgs"/> instance containing the event data.</param>
        private void UIEnvironment_ExecutedCommand(object sender, ExecutedCommandEventArgs e)
        {
            //// Not required
        }

        /// <summary>
        /// Resets the menu for delete instruction.
        /// </summary>
        private void ResetMenuForDeleteInstruction()
        {
            // Runs the Delete swap on the move instruction menu; it acts only if an add-in
            // 'Delete' entry is still present there.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsMoveInstruction));
            ReplaceDeleteCommand(popup, true);
        }

        /// <summary>
        /// Uis the environment_ update command UI.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UpdateCommandUIEventArgs"/> instance containing the event data.</param>
        private void UIEnvironment_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Only the host's rename command is handled; every other id keeps whatever state the
            // host gave it.
            switch (e.Id)
            {
                case "EditRename":
                    // Rename is enabled when exactly one object is selected; with zero or several
                    // objects this handler leaves Enabled as it was and does not set it to false.
                    if (Selection.SelectedObjects.Count is 1)
                    {
                        e.Enabled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates *Master* workpiece node context menu.
        /// </summary>
        internal void CreateWorkpiecesNodeContextMenu()
        {
            // Import geometry and import library come from UIHelper and are appended in that
            // order; the list is the menu shown for the workpieces node.
            var importGeometry = UIHelper.GetCmdBarFileImportGeometry();
            WorkpiecesNodeCommands.Add(importGeometry);
            var importLibrary = UIHelper.GetCmdBarFileImportLibrary();
            WorkpiecesNodeCommands.Add(importLibrary);
        }

        /// <summary>
        /// Creates *Master* templates node context menu.
        /// </summary>
        internal void CreateTemplatesNodeContextMenu()
        {
            // The four template commands are looked up by id and appended in menu order:
            // properties, create copy, save as, delete. None of them is created here.
            var commandBarButton = CommandBarButton.FromID("TemplatesProperties_ID");
            TemplatesNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("TemplateCreateCopy_ID");
            TemplatesNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("TemplateSaveAs_ID");
            TemplatesNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("TemplateDelete_ID");
            TemplatesNodeCommands.Add(commandBarButton);
        }

        /// <summary>
        /// Creates *Master* generic data node context menu.
        /// </summary>
        internal void CreateGenericDataNodeContextMenu()
        {
            // The six generic data commands are looked up by id and appended in this order. None
            // of them is created here, so each id has to be registered before this runs.
            var commandBarButton = CommandBarButton.FromID("GenericDataSyncronizeToRapid_ID");
            GenericDataNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("GenericDataSyncronizeToStation_ID");
            GenericDataNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("GenericDataDelete_ID");
            GenericDataNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("GenericDataCreateNew_ID");
            GenericDataNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("GenericDataCreateCopy_ID");
            GenericDataNodeCommands.Add(commandBarButton);
            commandBarButton = CommandBarButton.FromID("GenericDataProperties_ID");
            GenericDataNodeCommands.Add(commandBarButton);
        }

        /// <summary>
        /// Sets Customize Enviroment for the given object.
        /// </summary>
        internal void CustomizeContextMenu()
        {
            // The steps run in order and the first exception stops the rest, so menus later in the
            // sequence are left uncustomized and the two events are not subscribed.
            try
            {
                // Options based on whats loaded
                SystemOptionCheck();

                // WP_ARC_OPTION_MENU Based on Option engines, controllers etc check and enable or disable the commands
                CreateWorkpiecesNodeContextMenu();
                // The node lists are filled before any host popup is changed.
                CreateTemplatesNodeContextMenu();
                CreateGenericDataNodeContextMenu();
                // Besides remove workpiece, CustomizeMenuForWorkpiece also fills the move
                // instruction menu through MenuForMoveInstruction, before
                // CustomizeMenuForMoveInstruction later swaps that menu's insert-action entry.
                CustomizeMenuForWorkpiece();
                CustomizeMenuForPart();
                CustomizeMenuForTask();
                CustomizeMenuForPathProcedure();
                // Fills ProcessSectionNodeCommands with a process path button and a Modify Special
                // popup.
                CustomizeMenuForProcessSection();
                // Delete on move instructions is swapped for the add-in's undoable Delete before
                // the action instruction menu gets both of its swaps.
                CustomizeMenuForDeleteInstruction();
                CustomizeMenuForActionInstruction();
                // Replaces the host's insert-action command on move instructions with the add-in
                // popup.
                CustomizeMenuForMoveInstruction();
                // The events are subscribed last, so the rename handler runs only once every menu
                // is built; a second call without ResetContextMenu in between subscribes the
                // handlers again.
                UIEnvironment.ExecutedCommand += UIEnvironment_ExecutedCommand;
                UIEnvironment.UpdateCommandUI += UIEnvironment_UpdateCommandUI;
            }
            catch (Exception ex)
            {
                // The error is logged and the caller sees the customization as finished.
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Customize to Menu for Part
        /// </summary>
        private void CustomizeMenuForPart()
        {
            // WPM_SPLIT_MARKUP_038 - Right click a combined markup to Split Markup 2.2.7
            // Added split markup to Part
            // Get the standard part popup.
            CommandBarPopup popup = UIEnvironment.GetContextMenu(typeof(Part));
            // A repeat customization finds the split markup entry by id and adds nothing.
            if (!popup.Controls.Contains("SplitMarkup_ID"))
            {
                // Create a 'Split Markup' Command Button
                CommandBarButton splitMarkup = CommandBarButton.FromID("SplitMarkup_ID");
                // FromID returns null when no command has that id yet, so the button and its click
                // handler are built only the first time.
                if (splitMarkup == null)
                {
                    splitMarkup = new CommandBarButton("SplitMarkup_ID")
                    {
                        Caption = ResManager.GetString("Split Markup"),
                        Image = RibbonImages.SplitMarkup32,
                        HelpText = ResManager.GetString("SplitMarkup_Help"),
                        DefaultEnabled = true
                    };
                    // Add a Execute Command
                    splitMarkup.ExecuteCommand += cmdButton_ExecuteCommand;
                }
                // The button is placed directly above the object position entry; when that entry
                // is missing, the button is built but never added to the part menu.
                if (popup.Controls.Contains("ObjectPositionPopup"))
                {
                    // Inserting at the found index pushes ObjectPositionPopup down by one, so
                    // split markup lands just before it, e.g. ObjectPositionPopup at 3 becomes 4
                    // and split markup takes 3.
                    var index = popup.Controls.IndexOf("ObjectPositionPopup");
                    popup.Controls.Insert(index, splitMarkup);
                }
            }
        }

        /// <summary>
        /// Customize to Menu for Task
        /// </summary>
        private void CustomizeMenuForTask()
        {
            // Get the standard task popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsTask));
            // Without a task menu there is nothing to change, so the method returns before adding
            // separators or buttons.
            if (popup is null)
            {
                return;
            }

            // WPM_CREATEPROGRAM_ADD_011 - Context Menu for creating program
            // WP_IMPROVED_CONTEXT_MENU - seperate context menu with line
            CommandBarSeparator _sep = new()
            {
                HelpId = "Task_Seperator_ID"
            };
            // A separator opens the add-in's group of task entries.
            popup.Controls.Add(_sep);
            CommandBarButton createProgram = CommandBarButton.FromID("CreateProgram_ID");
            // The host's 'Part program' command, when present, only lends its image to a newly
            // built create program button.
            CommandBarButton part = CommandBarButton.FromID("Part program");
            if (createProgram == null)
            {
                createProgram = new CommandBarButton("CreateProgram_ID", ResManager.GetString("Create_Program"))
                {
                    HelpText = ResManager.GetString("Create_Program"),
                    Image = RibbonImages.new_program32,
                    DefaultEnabled = true
                };
                if (part != null)
                {
                    createProgram.Image = part.Image;
                }
                createProgram.ExecuteCommand += cmdButton_ExecuteCommand;
            }
            // Removing any existing copy by id and then adding it moves create program to the end
            // of the menu, right after the separator just added.
            if (popup.Controls.Contains(createProgram.Id))
            {
                popup.Controls.Remove(createProgram.Id);
            }
            popup.Controls.Add(createProgram);

            // Refresh follows create program, and the multi move group with its own separator
            // comes last.
            AddRefreshForTask(popup);

            AddMultiMoveForMotionTasks(popup);
        }

        /// <summary>
        /// Adds the multi move for motion tasks.
        /// </summary>
        /// <param name="popup">The popup.</param>
        private void AddMultiMoveForMotionTasks(CommandBarContextPopup popup)
        {
            CommandBarSeparator _sep = new CommandBarSeparator
            {
                HelpId = "Task_Seperator_ID"
            };
            // A second separator divides the multi move entry from create program and refresh.
            popup.Controls.Add(_sep);

            // Create MultiMove Command Button
            CommandBarButton multiPane = CommandBarButton.FromID("MultiPane");
            // Built and wired only when no MultiPane command exists; otherwise the registered
            // button and its handlers are reused.
            if (multiPane == null)
            {
                multiPane = new CommandBarButton("MultiPane", ResManager.GetString("MULTI_MOVE"))
                {
                    HelpText = ResManager.GetString("MULTI_MOVE_HELP_TEXT"),
                    Image = RibbonImages.MultiPane,
                    DefaultEnabled = true
                };
                multiPane.ExecuteCommand += cmdButton_ExecuteCommand;
                // cmd_UpdateCommandUI acts only on the remove workpiece id, so for this button it
                // leaves the state unchanged.
                multiPane.UpdateCommandUI += cmd_UpdateCommandUI;
            }
            // Remove then add places multi move at the end of the menu, after its separator.
            if (popup.Controls.Contains(multiPane.Id))
            {
                popup.Controls.Remove(multiPane.Id);
            }

            popup.Controls.Add(multiPane);
        }

        /// <summary>
        /// Method to add refresh task for task
        /// </summary>
        /// <param name="popup"></param>
        private void AddRefreshForTask(CommandBarContextPopup popup)
        {
            // Unlike create program, refresh is left where it is when the menu already has it.
            if (!popup.Controls.Contains("RefreshTask_ID"))
            {
                CommandBarButton refreshTask = CommandBarButton.FromID("RefreshTask_ID");
                if (refreshTask == null)
                {
                    refreshTask = new CommandBarButton("RefreshTask_ID")
                    {
                        Caption = ResManager.GetString("REFRESH"),
                        HelpText = ResManager.GetString("REFRESH_TASK"),
                        DefaultEnabled = true
                    };
                    refreshTask.ExecuteCommand += cmdButton_ExecuteCommand;
                    refreshTask.UpdateCommandUI += cmd_UpdateCommandUI;
                }
                // Appended at the end, after create program.
                popup.Controls.Add(refreshTask);
            }
        }

        /// <summary>
        /// Customize workpiece objects menu
        /// </summary>
        internal void CustomizeMenuForWorkpiece()
        {
            // Get the standard component group popup.
            CommandBarPopup popup = UIEnvironment.GetContextMenu(typeof(GraphicComponentGroup));
            // MenuForRemoveWorkpiece works on the component group popup passed in, while
            // MenuForMoveInstruction fetches the move instruction popup itself.
            MenuForRemoveWorkpiece(popup);
            MenuForMoveInstruction();
        }

        /// <summary>
        /// Customize Menu For ActionInstruction
        /// </summary>
        internal void CustomizeMenuForActionInstruction()
        {
            // Get the standard action instruction popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsActionInstruction));

            // With reset false the host's insert-action button becomes the add-in popup and
            // EditDelete becomes the add-in Delete, each at the same index.
            ReplaceInsertActionCommand(popup, false);
            ReplaceDeleteCommand(popup, false);
        }

        /// <summary>
        /// Customize Menu For Delete Instruction
        /// </summary>
        internal void CustomizeMenuForDeleteInstruction()
        {
            // Get the standard move instruction popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsMoveInstruction));
            // Swaps EditDelete for the add-in Delete on the move instruction menu.
            ReplaceDeleteCommand(popup, false);
        }

        /// <summary>
        /// Customize Menu For Move Instruction
        /// </summary>
        internal void CustomizeMenuForMoveInstruction()
        {
            // Get the standard move instruction popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsMoveInstruction));

            // Replaces the host insert-action command on move instructions with the popup of wait
            // sync, sync instructions and other entries.
            ReplaceInsertActionCommand(popup, false);
        }

        /// <summary>
        /// Method to customise menu for remove workpiece
        /// </summary>
        /// <param name="popup"></param>
        private void MenuForRemoveWorkpiece(CommandBarPopup popup)
        {
            // Skipped when the menu already has a remove workpiece entry.
            if (!popup.Controls.Contains("RemoveWorkpiece_ID"))
            {
                CommandBarButton removeWorkipiece = CommandBarButton.FromID("RemoveWorkpiece_ID");
                if (removeWorkipiece == null)
                {
                    removeWorkipiece = new CommandBarButton("RemoveWorkpiece_ID")
                    {
                        Caption = ResManager.GetString("CMENU_REMOVE_WORKPIECE"),
                        HelpText = ResManager.GetString("CMENU_REMOVE_WORKPIECE_HELPTEXT"),
                        DefaultEnabled = true
                    };
                    removeWorkipiece.ExecuteCommand += cmdButton_ExecuteCommand;
                    removeWorkipiece.UpdateCommandUI += cmd_UpdateCommandUI;
                }
                // Placed right after EditDelete by inserting at index + 1, e.g. EditDelete at 4
                // puts the button at 5; without EditDelete the button is built but not shown.
                if (popup.Controls.Contains("EditDelete"))
                {
                    var index = popup.Controls.IndexOf("EditDelete");
                    popup.Controls.Insert(index + 1, removeWorkipiece);
                }
            }
        }

        /// <summary>
        /// Customize to Menu for Path Procedure
        /// </summary>
        private void CustomizeMenuForPathProcedure()
        {
            // Get the standard path procedure popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsPathProcedure));
            // Each entry checks its own id so a repeat run adds none twice. All are inserted at
            // the current index of CreateMoveInstructionContextMenuDispatch, so each one lands
            // between the earlier ones and that entry, giving air move, process path, search, sync
            // with functions.
            if (!popup.Controls.Contains("ShowCreateAirMovePathTool"))
            {
                // WP_AIR_APPROACH_MENU - Create Air Move CommandBar for Processline context menu
                CommandBarButton createAirMove = AddAirMove(SelectionType.PathProcedure);
                // The index is read again before each insert because the previous insert moved the
                // dispatch entry down by one.
                var index = popup.Controls.IndexOf("CreateMoveInstructionContextMenuDispatch");
                popup.Controls.Insert(index, createAirMove);
            }

            if (!popup.Controls.Contains("ShowCreateProcessPathTool"))
            {
                // WP_CREATE_PROCESS_PATH_WORKFLOW--- WP_SEARCH_INSTRUCTION_PARAMETERS---WP_CREATE_SEARCH_INSTRUCTIONS
                CommandBarButton cmdCreateProcessPathTool = AddProcessPath(SelectionType.PathProcedure);
                var index = popup.Controls.IndexOf("CreateMoveInstructionContextMenuDispatch");
                popup.Controls.Insert(index, cmdCreateProcessPathTool);
            }

            if (!popup.Controls.Contains("ShowCreateSearchInstructionTool"))
            {
                // Without the option the search entry is still added, built by
                // UpdateSearchInstruction with the add-option help text, and its update handler
                // keeps it disabled.
                if (SmarTacOptionCheck())
                {
                    CommandBarButton cmdCreateSearchInstructionTool = AddSearchInstruction();
                    var index = popup.Controls.IndexOf("CreateMoveInstructionContextMenuDispatch");
                    popup.Controls.Insert(index, cmdCreateSearchInstructionTool);
                }
                else
                {
                    CommandBarButton cmdCreateSearchInstructionTool = UpdateSearchInstruction(true, "MSG_Add_SmarTac");
                    var index = popup.Controls.IndexOf("CreateMoveInstructionContextMenuDispatch");
                    popup.Controls.Insert(index, cmdCreateSearchInstructionTool);
                }
            }

            if (!popup.Controls.Contains("ShowUpdateTargetFunctions"))
            {
                // The sync-with-functions button goes last, directly above the dispatch entry.
                CommandBarButton updateTargetFunctionsTool = AddUpdateTargetFunctions();
                var index = popup.Controls.IndexOf("CreateMoveInstructionContextMenuDispatch");
                popup.Controls.Insert(index, updateTargetFunctionsTool);
            }
        }

        #region "Check SystemConfig Options"

        /// <summary>
        /// Systems the option check.
        /// </summary>
        private void SystemOptionCheck()
        {
            // Collects the names of controllers that fail the check as comma-ended text, e.g.
            // 'C1,C2,' for two controllers.
            var controllerlist = new System.Text.StringBuilder();
            // Every controller in the active station is checked, each wrapped in a new
            // ArcController.
            foreach (RsIrc5Controller item in Station.ActiveStation.Irc5Controllers)
            {
                // Check if MOC is loaded
                ArcController ctrl = new(item);
                // CheckControllerComplete returning false for this option string marks the
                // controller as lacking it.
                if (ctrl != null && ctrl.CheckControllerComplete("633-4") == false)
                {
                    controllerlist.Append(ctrl.Name + ",");
                }
            }

            // One warning lists all failing controllers; nothing is shown when every controller
            // passes or the station has none.
            if (!string.IsNullOrEmpty(controllerlist.ToString()))
            {
                System.Windows.Forms.MessageBox.Show($"{ResManager.GetString("MSG_ArcOption_Part1")} {controllerlist} {ResManager.GetString("MSG_ArcOption_Part2")}\n{ResManager.GetString("MSG_ArcOption_Part3")}",
                    ResManager.GetString("Title_ArcWelding2"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Check if searchTemp is availabe or not
        /// </summary>
        /// <returns></returns>
        private bool SmarTacOptionCheck()
        {
            bool retValue = false;
            // With no controllers the result stays false; otherwise it is the check result for the
            // controller whose ID matches the active controller.
            if (ArcStation.Instance.Controllers.Count > 0)
            {
                // The active controller is found by ID in the station's list and checked for this
                // option string.
                retValue = ArcStation.Instance.Controllers.ToList().Find(x => x.ID.Equals(ArcStation.Instance.ActiveController.ID))
                    .CheckControllerComplete("657-1");
            }
            return retValue;
        }

        #endregion "Check Systemconfig options"

        #region "Modify Special Commands"

        /// <summary>
        /// Customize Menu For MoveInstruction
        /// </summary>
        private void MenuForMoveInstruction()
        {
            // WP_MODIFYS---Import menu options---MULTIMOVE_POSITIONER_DATA_ACCESSOR_006
            // Get the standard move instruction popup.
            CommandBarContextPopup popup = UIEnvironment.GetContextMenu(typeof(RsMoveInstruction));
            // All five entries are inserted at the current index of ToolEditInstruction, each one
            // just above it, so the final order is Modify Special, process path, insert process,
            // air move, search.
            if (!popup.Controls.Contains("ShowModifySpecial"))
            {
                CommandBarPopup cmdPopupSpecOpt = AddModifySpecial();
                // The index is read again for each insert because every insert shifts
                // ToolEditInstruction down by one.
                var index = popup.Controls.IndexOf("ToolEditInstruction");
                popup.Controls.Insert(index, cmdPopupSpecOpt);
            }

            if (!popup.Controls.Contains("ShowCreateProcessPathTool"))
            {
                // SelectionType.Instruction binds the button to the instruction handler, so the
                // panel opens in instruction mode.
                CommandBarButton showCreateProcessPathTool = AddProcessPath(SelectionType.Instruction);
                var index = popup.Controls.IndexOf("ToolEditInstruction");
                popup.Controls.Insert(index, showCreateProcessPathTool);
            }

            if (!popup.Controls.Contains("ShowInsertProcessMovePathTool"))
            {
                // Insert process is reused by id and enabled only for approach or depart moves.
                CommandBarButton cmdInsertProcessTool = InsertProcessInstruction();
                var index = popup.Controls.IndexOf("ToolEditInstruction");
                popup.Controls.Insert(index, cmdInsertProcessTool);
            }

            if (!popup.Controls.Contains("ShowCreateAirMovePathTool"))
            {
                // WP_AIR_APPROACH_MENU - Create Air Move CommandBar
                CommandBarButton createAirMove = AddAirMove(SelectionType.Instruction);
                var index = popup.Controls.IndexOf("ToolEditInstruction");
                popup.Controls.Insert(index, createAirMove);
            }

            // WP_SEARCH_INSTRUCTION_PARAMETERS---WP_CREATE_SEARCH_INSTRUCTIONS---SEARCH_INSTRUCTION_SETUP_14
            if (!popup.Controls.Contains("ShowCreateSearchInstructionTool"))
            {
                // Same option rule as on the path procedure menu: the entry is always present, but
                // its help text and enabling depend on the option check.
                if (SmarTacOptionCheck())
                {
                    CommandBarButton cmdCreateSearchInstructionTool = AddSearchInstruction();
                    var index = popup.Controls.IndexOf("ToolEditInstruction");
                    popup.Controls.Insert(index, cmdCreateSearchInstructionTool);
                }
                else
                {
                    CommandBarButton cmdCreateSearchInstructionTool = UpdateSearchInstruction(true, "MSG_Add_SmarTac");
                    var index = popup.Controls.IndexOf("ToolEditInstruction");
                    popup.Controls.Insert(index, cmdCreateSearchInstructionTool);
                }
            }
        }

        /// <summary>
        /// Replace Delete instructions with special menu item
        /// </summary>
        /// <param name="popup"></param>
        /// <param name="reset"></param>
        private void ReplaceDeleteCommand(CommandBarContextPopup popup, bool reset)
        {
            // position is only used after IndexOf has set it.
            int position = 0;
            // reset true turns the add-in Delete back into the host's EditDelete, and false does
            // the reverse; either way nothing changes when the entry being looked for is missing,
            // which keeps repeated calls from stacking.
            if (reset)
            {
                // Get the EditDelete and replace with our Delete command
                if (popup.Controls.Contains("Delete"))
                {
                    position = popup.Controls.IndexOf("Delete");
                    popup.Controls.Remove("Delete");
                    var editDelete = CommandBarButton.FromID("EditDelete");
                    // Inserting at the removed entry's index keeps the delete entry in place, e.g.
                    // Delete at 6 gives EditDelete at 6.
                    popup.Controls.Insert(position, editDelete);
                }
            }
            else
            {
                // Get the Delete and replace with EditDelete this command won't execute
                if (popup.Controls.Contains("EditDelete"))
                {
                    position = popup.Controls.IndexOf("EditDelete");
                    popup.Controls.Remove("EditDelete");
                    // The replacement copies EditDelete's look, so the menu appears unchanged but
                    // runs the add-in's undoable delete.
                    var deleteInst = AddDeleteInstructionCommand();
                    popup.Controls.Insert(position, deleteInst);
                }
            }
        }

        /// <summary>
        /// Replaces the action instruction.
        /// </summary>
        /// <param name="popup">The popup.</param>
        /// <param name="reset">if set to <c>true</c> [reset].</param>
        private void ReplaceInsertActionCommand(CommandBarContextPopup popup, bool reset)
        {
            int position = 0;
            if (reset)
            {
                // Only the popup built by the customization pass is swapped back.
                if (popup.Controls.Contains("CreateActionInstructionContextMenu"))
                {
                    position = popup.Controls.IndexOf("CreateActionInstructionContextMenu");
                    popup.Controls.Remove("CreateActionInstructionContextMenu");
                    // The host button is fetched by id and put back at the popup's old index.
                    CommandBarButton cmdBarCreateActionInst = CommandBarButton.FromID("CreateActionInstructionContextMenuCommand");
                    popup.Controls.Insert(position, cmdBarCreateActionInst);
                }
            }
            else
            {
                // When the host button is absent, position stays 0 and the popup is inserted at
                // the top of the menu.
                if (popup.Controls.Contains("CreateActionInstructionContextMenuCommand"))
                {
                    position = popup.Controls.IndexOf("CreateActionInstructionContextMenuCommand");
                    popup.Controls.Remove("CreateActionInstructionContextMenuCommand");
                }
                // The popup is enabled only while objects are selected.
                CommandBarPopup cmdPopupCreateActionInst = new("CreateActionInstructionContextMenu")
                {
                    Caption = ResManager.GetString("STR_INSERT_ACTION"),
                    Enabled = CommandBarPopupEnableMode.WhenSelectedObjects
                };

                // Three new entries are added, each routed to cmdButton_ExecuteCommand, which maps
                // their ids to the wait sync insert, the sync instructions insert and the host's
                // action instruction command.
                CreateContextMenuCommand(ref cmdPopupCreateActionInst, "MenuWaitSync", "WaitSyncTask", ResManager.GetString("MENU_WAIT_SYNC_TASK_HELP"));
                CreateContextMenuCommand(ref cmdPopupCreateActionInst, "Add Sync Instructions", "SyncMove instructions", ResManager.GetString("MENU_SYNC_MOVE_INSTRUCTIONS_HELP"));
                CreateContextMenuCommand(ref cmdPopupCreateActionInst, "Other", "Other", ResManager.GetString("MENU_LAUNCH_ACTION_INSTRUCTION"));

                // The popup takes the old button's place, or index 0 when there was none.
                popup.Controls.Insert(position, cmdPopupCreateActionInst);
            }
        }

        /// <summary>
        /// Adds the process path.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private CommandBarButton AddProcessPath(SelectionType type)
        {
            // A new button is built on every call, so each menu gets its own instance whose click
            // handler matches the selection type it was built for.
            CommandBarButton cmdCreateProcessPathTool = CommandBarButton.FromID("ShowCreateProcessPathTool");
            // WP_EXECUTE_PROPERTIES_MENU - Execute from instruction or procedure level.
            cmdCreateProcessPathTool = new CommandBarButton("ShowCreateProcessPathTool", ResManager.GetString("MENU_ADD_PROCESS_PATH"))
            {
                HelpText = ResManager.GetString("MENU_ADD_PROCESS_PATH_HELP")
            };
            // A SelectionType outside these three cases leaves the button with no click handler.
            switch (type)
            {
                case SelectionType.Instruction:
                    cmdCreateProcessPathTool.ExecuteCommand += AddProcPathForInstruction_ExecuteCommand;
                    break;

                case SelectionType.PathProcedure:
                    cmdCreateProcessPathTool.ExecuteCommand += AddProcPathForProcedure_ExecuteCommand;
                    break;

                case SelectionType.ProcessSection:
                    cmdCreateProcessPathTool.ExecuteCommand += AddProcPathForPS_ExecuteCommand;
                    break;
            }
            // The same enabling rule serves all three selection types and is worked out from the
            // selection when the menu updates.
            cmdCreateProcessPathTool.UpdateCommandUI += _ShowCreateProcessPathTool_UpdateCommandUI;
            return cmdCreateProcessPathTool;
        }

        /// <summary>
        /// Adds the search instruction.
        /// </summary>
        /// <returns></returns>
        private CommandBarButton AddSearchInstruction()
        {
            // Reused by id when present, so a single search button with one pair of handlers
            // serves both the path procedure and the move instruction menus.
            CommandBarButton cmdCreateSearchInstructionTool = CommandBarButton.FromID("ShowCreateSearchInstructionTool");
            if (cmdCreateSearchInstructionTool == null)
            {
                cmdCreateSearchInstructionTool = new CommandBarButton("ShowCreateSearchInstructionTool", ResManager.GetString("MENU_ADD_SEARCH_INSTRUCTION"))
                {
                    HelpText = ResManager.GetString("MENU_ADD_SEARCH_INSTRUCTION_HELP")
                };
                cmdCreateSearchInstructionTool.ExecuteCommand += AddSearchInstruction_ExecuteCommand;
                // The search button shares _ShowAddProcessPathTool_UpdateCommandUI, which tests
                // e.Id to add the option check and the help text update.
                cmdCreateSearchInstructionTool.UpdateCommandUI += _ShowAddProcessPathTool_UpdateCommandUI;
            }
            return cmdCreateSearchInstructionTool;
        }

        /// <summary>
        /// Adds the delete instruction command.
        /// </summary>
        /// <returns></returns>
        private CommandBarButton AddDeleteInstructionCommand()
        {
            // EditDelete supplies the look of the replacement; it is looked up before the null
            // check and used only when Delete has to be built.
            CommandBarButton editDelete = CommandBarButton.FromID("EditDelete");
            CommandBarButton deleteInst = CommandBarButton.FromID("Delete");
            if (deleteInst == null)
            {
                // Caption, help text, shortcuts and image are copied from EditDelete, so the swap
                // in ReplaceDeleteCommand keeps the entry looking the same.
                deleteInst = new CommandBarButton("Delete", editDelete.Caption)
                {
                    HelpText = editDelete.HelpText,
                    KeyboardShortcuts = editDelete.KeyboardShortcuts,
                    Image = editDelete.Image,
                    Enabled = true
                };
                // Clicks go to cmdButton_ExecuteCommand, which deletes the selected instructions
                // inside an undo step named Delete.
                deleteInst.ExecuteCommand += cmdButton_ExecuteCommand;
            }
            return deleteInst;
        }

        /// <summary>
        /// Updates the search instruction.
        /// </summary>
        /// <param name="updateInstruction">Selection</param>
        /// <param name="helpText">Text to Show</param>
        /// <returns></returns>
        private CommandBarButton UpdateSearchInstruction(bool updateInstruction, string helpText)
        {
            // Looks up the shared search button, or builds and wires it when absent, then sets its
            // help text and caption.
            CommandBarButton cmdCreateSearchInstructionTool = CommandBarButton.FromID("ShowCreateSearchInstructionTool");

            if (cmdCreateSearchInstructionTool != null)
            {
                // In both branches the help text becomes the resource string for helpText, e.g.
                // MSG_Add_SmarTac when the option is missing.
                if (updateInstruction)
                {
                    cmdCreateSearchInstructionTool.HelpText = ResManager.GetString(helpText);
                }
                else
                {
                    cmdCreateSearchInstructionTool.HelpText = ResManager.GetString(helpText);
                }
            }
            else
            {
                // A newly built button gets the same handlers as one built by
                // AddSearchInstruction, so later lookups by id work the same either way.
                cmdCreateSearchInstructionTool = new CommandBarButton("ShowCreateSearchInstructionTool", ResManager.GetString("MENU_ADD_SEARCH_INSTRUCTION"));
                if (updateInstruction)
                {
                    cmdCreateSearchInstructionTool.HelpText = ResManager.GetString(helpText);
                }
                else
                {
                    cmdCreateSearchInstructionTool.HelpText = ResManager.GetString(helpText);
                }
                cmdCreateSearchInstructionTool.ExecuteCommand += AddSearchInstruction_ExecuteCommand;
                cmdCreateSearchInstructionTool.UpdateCommandUI += _ShowAddProcessPathTool_UpdateCommandUI;
            }
            // The caption is reset on every call, so a button found by id always ends up with the
            // standard search caption.
            cmdCreateSearchInstructionTool.Caption = ResManager.GetString("MENU_ADD_SEARCH_INSTRUCTION");
            return cmdCreateSearchInstructionTool;
        }

        /// <summary>
        /// Inserts the process instruction.
        /// </summary>
        /// <returns></returns>
        private CommandBarButton InsertProcessInstruction()
        {
            CommandBarButton cmdInsertProcessInstTool = CommandBarButton.FromID("ShowInsertProcessMovePathTool");
            if (cmdInsertProcessInstTool == null)
            {
                // Caption and help text here are literal strings, not resource lookups.
                cmdInsertProcessInstTool = new CommandBarButton("ShowInsertProcessMovePathTool", "Insert Process Instr")
                {
                    HelpText = "Insert a proces move instruction before"
                };
                cmdInsertProcessInstTool.ExecuteCommand += InsertProcessInstr_ExecuteCommand;
                // InsertProcessInstr_UpdateCommandUI enables the entry only on a single approach
                // or depart move instruction.
                cmdInsertProcessInstTool.UpdateCommandUI += InsertProcessInstr_UpdateCommandUI;
            }
            return cmdInsertProcessInstTool;
        }

        /// <summary>
        /// Adds the synchronize functions.
        /// </summary>
        /// <returns></returns>
        private CommandBarButton AddUpdateTargetFunctions()
        {
            CommandBarButton cmdUpdateTargetFunctionsTool = CommandBarButton.FromID("ShowUpdateTargetFunctions");
            if (cmdUpdateTargetFunctionsTool == null)
            {
                // Built and wired only the first time; later calls return the registered button.
                cmdUpdateTargetFunctionsTool = new CommandBarButton("ShowUpdateTargetFunctions", "Sync with Functions")
                {
                    HelpText = ResManager.GetString("MENU_ADD_SEARCH_INSTRUCTION_HELP")
                };
                cmdUpdateTargetFunctionsTool.ExecuteCommand += UpdateTargetFunctions_ExecuteCommand;
                // Enabled only for a path procedure that is not the active one; see
                // _UpdateTargetFunctions_UpdateCommandUI.
                cmdUpdateTargetFunctionsTool.UpdateCommandUI += _UpdateTargetFunctions_UpdateCommandUI;
            }
            return cmdUpdateTargetFunctionsTool;
        }

        #region "Add, Search & Insert Process Path Functions"

        /// <summary>
        /// Addproc paths for ps_ execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddProcPathForPS_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Each of the three handlers passes its own SelectionType, so the panel knows which
            // menu opened it.
            ShowAddProcessPath(SelectionType.ProcessSection);
        }

        /// <summary>
        /// Addproc paths for procedure_ execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddProcPathForProcedure_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            ShowAddProcessPath(SelectionType.PathProcedure);
        }

        /// <summary>
        /// Addproc paths for instruction_ execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddProcPathForInstruction_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            ShowAddProcessPath(SelectionType.Instruction);
        }

        /// <summary>
        /// Handles the ExecuteCommand event of the AddSearchInstruction control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddSearchInstruction_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Opens the search panel only when a search template exists in the active task.
            ShowAddSearchInstruction();
        }

        /// <summary>
        /// Handles the ExecuteCommand event of the InsertProcessInstr control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void InsertProcessInstr_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Opens a new insert process panel in the right tool window.
            ShowInsertProcessInstruction();
        }

        /// <summary>
        /// As an async void handler it returns to the host at the first await, and the remaining
        /// paths continue one after another as each sync completes.
        /// </summary>
        private async void UpdateTargetFunctions_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Only path procedures in the selection are processed; other selected objects are
            // ignored.
            List<RsPathProcedure> paths = Selection.SelectedObjects.OfType<RsPathProcedure>().ToList();

            // An empty selection returns before any undo step is opened.
            if (paths.Count == 0)
            {
                return;
            }

            for (int i = 0; i < paths.Count; i++)
            {
                RsPathProcedure path = paths[i];
                // The parent task's active path procedure is skipped, which matches the update
                // handler that disables the command when the active path is selected.
                if (!path.GetInternalParentOfType<RsTask>().ActivePathProcedure.Equals(path))
                {
                    // The target conversion runs in an undo step named ConvertFunctionsAndSync,
                    // and the path is then synchronized under the same name.
                    ProcessPacHelper.WithUndo("ConvertFunctionsAndSync", () =>
                        ArcHelperFunctions.ConvertTargetToFunction(path)
                    );

                    // Awaiting inside the loop keeps the paths in selection order, each sync
                    // finishing before the next conversion starts.
                    await ArcHelperFunctions.SyncronizePath(path, "ConvertFunctionsAndSync");
                }
            }
        }

        #endregion "Add, Search & Insert Process Path Functions"

        /// <summary>
        /// Add our Modify Special Commands
        /// </summary>
        /// <returns></returns>
        private CommandBarPopup AddModifySpecial()
        {
            // A new popup is built on every call, enabled only while objects are selected; its six
            // buttons are reused by id through AddCommandToPopup.
            var cmdBarModifySpecial = new CommandBarPopup("ShowModifySpecial",
                                                            ResManager.GetString("MODIFY_SPECIAL"))
            {
                HelpText = ResManager.GetString("MODIFY_INSTRUCTION_PROPERTIES"),
                Enabled = CommandBarPopupEnableMode.WhenSelectedObjects
            };

            // The three axis commands differ only in the two flags later passed to
            // ModPosExtAxesOnInstructionList: positioner true/false, track and gantry false/true,
            // all axes true/true.
            AddCommandToPopup(ref cmdBarModifySpecial, "ModifyPositionerAxis", ResManager.GetString("MODIFY_POSITIONER_AXIS"), ResManager.GetString("MODIFY_POSITIONER_AXIS_HELP"));
            AddCommandToPopup(ref cmdBarModifySpecial, "ModifyTrackGantryAxes", ResManager.GetString("MODIFY_TRACK_GANTRY_AXIS"), ResManager.GetString("MODIFY_TRACK_GANTRY_AXIS_HELP"));
            AddCommandToPopup(ref cmdBarModifySpecial, "ModifyAllExternalAxes", ResManager.GetString("MODIFY_ALL_EXTERNAL_AXES"), ResManager.GetString("MODIFY_ALL_EXTERNAL_AXES_HELP"));
            AddCommandToPopup(ref cmdBarModifySpecial, "ModifyToolXAxis", ResManager.GetString("MODIFY_TOOL_XAXIS"), ResManager.GetString("MODIFY_TOOL_XAXIS_HELP"));
            AddCommandToPopup(ref cmdBarModifySpecial, "SetToolGravityPos", ResManager.GetString("SET_TOOL_GRAVITY_POSITION"), ResManager.GetString("SET_TOOL_GRAVITY_POSITION_HELP"));
            AddCommandToPopup(ref cmdBarModifySpecial, "Function", ResManager.GetString("MODIFY_FUNCTION"), ResManager.GetString("MODIFY_FUNCTION_HELP"));

            return cmdBarModifySpecial;
        }

        /// <summary>
        /// Adds the command to popup.
        /// </summary>
        /// <param name="popupCommandBar">The popup command bar.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="helpText">The help text.</param>
        private void AddCommandToPopup(ref CommandBarPopup popupCommandBar, string id, string caption, string helpText)
        {
            // An id already present in this popup is skipped, so a button appears at most once per
            // popup.
            if (popupCommandBar.Controls.Contains(id))
            {
                return;
            }

            // Buttons are shared across popups by id, so the same button can appear in both the
            // move instruction and process section menus.
            var command = CommandBarButton.FromID(id);
            if (command == null)
            {
                command = new CommandBarButton(id, caption);
                // Handlers are attached only when the button is created, so a reused button keeps
                // a single subscription.
                command.ExecuteCommand += ModifySpecialCommands_ExecuteCommand;
                command.UpdateCommandUI += ModifySpecialCommands_UpdateCommandUI;
            }
            // Help text and default enabling are set on new and reused buttons alike.
            command.HelpText = helpText;
            command.DefaultEnabled = true;
            popupCommandBar.Controls.Add(command);
        }

        /// <summary>
        /// Modify special commands execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void ModifySpecialCommands_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Only move instructions in the selection are changed; with none selected the command
            // does nothing.
            List<RsMoveInstruction> moveInstructions = Selection.SelectedObjects.OfType<RsMoveInstruction>().ToList();
            if (moveInstructions.Count is 0)
            {
                return;
            }

            // The command id is logged before the switch, so every modify command leaves a log
            // line.
            ApplicationLogger.LogInfo("ModifySpecialCommands_ExecuteCommand: " + e.Id);
            switch (e.Id)
            {
                case "ModifyPositionerAxis":
                    // Each geometry edit is passed to ProcessPacHelper.WithUndo under a name equal
                    // to the command id.
                    ProcessPacHelper.WithUndo("ModifyPositionerAxis",
                        new Action(() => DRAVEVIO.Robotics.ProcessPac.MathHelper.ModPosExtAxesOnInstructionList(moveInstructions, true, false))
                        );
                    break;

                case "ModifyTrackGantryAxes":
                    ProcessPacHelper.WithUndo("ModifyTrackGantryAxes",
                        new Action(() => DRAVEVIO.Robotics.ProcessPac.MathHelper.ModPosExtAxesOnInstructionList(moveInstructions, false, true))
                        );
                    break;

                case "ModifyAllExternalAxes":
                    ProcessPacHelper.WithUndo("ModifyAllExternalAxes",
                        new Action(() => DRAVEVIO.Robotics.ProcessPac.MathHelper.ModPosExtAxesOnInstructionList(moveInstructions, true, true))
                        );
                    break;

                case "ModifyToolXAxis":
                    // The direction comes from the x member of the active tool frame's global
                    // matrix; the lambda captures the task and reads the tool only when the undo
                    // wrapper runs it.
                    RsTask activeTask = Station.ActiveStation?.ActiveTask;
                    ProcessPacHelper.WithUndo("ModifyToolXAxis",
                        new Action(() => DRAVEVIO.Robotics.ProcessPac.MathHelper.ModPosTargetXVectOnInstructionList(moveInstructions, new DRAVEVIO.Robotics.Math.Vector3(activeTask.ActiveTool.Frame.GlobalMatrix.x)))
                        );
                    break;

                case "SetToolGravityPos":
                    ProcessPacHelper.WithUndo("SetToolGravityPos",
                        new Action(() => DRAVEVIO.Robotics.ProcessPac.MathHelper.SetTargetsToGravityPositionAction(moveInstructions))
                        );
                    break;

                case "Function":
                    // Opens a modal dialog for the first selected move instruction only and
                    // disposes it once the dialog closes.
                    DisplacementFunctions displacementFunctions = new(moveInstructions[0]);
                    displacementFunctions.ShowDialog();
                    displacementFunctions.Dispose();
                    break;
            }
        }

        /// <summary>
        /// Modify special commands update command UI.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UpdateCommandUIEventArgs"/> instance containing the event data.</param>
        private void ModifySpecialCommands_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
        }

        /// <summary>
        /// Creates the context menu command.
        /// </summary>
        /// <param name="cmdPopupCreateActionInst">The command popup create action inst.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="cmdDisplayName">Display name of the command.</param>
        /// <param name="cmdHelpText">The command help text.</param>
        private void CreateContextMenuCommand(ref CommandBarPopup cmdPopupCreateActionInst, string commandName, string cmdDisplayName, string cmdHelpText = "")
        {
            // A new button is created on every call, so these action entries do not reuse an
            // existing command by id.
            CommandBarButton button = new(commandName)
            {
                Caption = cmdDisplayName,
                DefaultEnabled = true,
                HelpText = cmdHelpText
            };
            // Clicks are dispatched by the button's id, which is commandName.
            button.ExecuteCommand += cmdButton_ExecuteCommand;
            cmdPopupCreateActionInst.Controls.Add(button);
        }

        #endregion "Modify Special Commands"

        #region "AddAirMove Methods"

        /// <summary>
        /// Adds the air move.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private CommandBarButton AddAirMove(SelectionType type)
        {
            // WP_AIR_APPROACH_MENU - Create Air Move CommandBar
            CommandBarButton cmdCreateAirMoveTool = CommandBarButton.FromID("ShowCreateAirMovePathTool");
            // A new button is built on every call, like the process path button, so its click
            // handler matches the caller's selection type.
            cmdCreateAirMoveTool = new CommandBarButton("ShowCreateAirMovePathTool", _CreateAirMoveCaption)
            {
                HelpText = "Adds Air instruction"
            };
            switch (type)
            {
                case SelectionType.Instruction:
                    cmdCreateAirMoveTool.ExecuteCommand += AddAirMovePathForInstruction_ExecuteCommand;
                    break;

                case SelectionType.PathProcedure:
                    cmdCreateAirMoveTool.ExecuteCommand += AddAirMovePathhForProcedure_ExecuteCommand;
                    break;

                case SelectionType.ProcessSection:
                    cmdCreateAirMoveTool.ExecuteCommand += AddAirMovePathForPS_ExecuteCommand;
                    break;
            }
            // Shares the process path enabling rule, minus path call instructions.
            cmdCreateAirMoveTool.UpdateCommandUI += _ShowAddProcessPathTool_UpdateCommandUI;
            return cmdCreateAirMoveTool;
        }

        /// <summary>
        /// Addairmove paths for ps_ execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddAirMovePathForPS_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Each of the three handlers passes its own SelectionType to the air move panel.
            ShowAddAirMove(SelectionType.ProcessSection);
        }

        /// <summary>
        /// Addairmove pathh for procedure_ execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddAirMovePathhForProcedure_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            ShowAddAirMove(SelectionType.PathProcedure);
        }

        /// <summary>
        /// Addairmove paths for instruction_ execute command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecuteCommandEventArgs"/> instance containing the event data.</param>
        private void AddAirMovePathForInstruction_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            ShowAddAirMove(SelectionType.Instruction);
        }

        #endregion "AddAirMove Methods"

        #region "ShowPathConfigurationTool Methods"

        /// <summary>
        /// Show Configuration UC
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ShowPathConfigurationTool_UpdateCommandUI(object sender,
                                           UpdateCommandUIEventArgs e)
        {
            // Always enabled, whatever is selected.
            e.Enabled = true;
        }

        /// <summary>
        /// Show Configuration UC
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ShowPathConfigurationTool_ExecuteCommand(object sender,
                                             ExecuteCommandEventArgs e)
        {
            // Delegates to ShowSetConfigurationToolWindow.
            ShowSetConfigurationToolWindow();
        }

        /// <summary>
        /// Show Set Configuration Tool Window
        /// </summary>
        private void ShowSetConfigurationToolWindow()
        {
            // WP_SET_CONFIGURATION
            if (_SetConfiguration is null)
            {
                // Runs only while _SetConfiguration is null; each call places a new configuration
                // control in the right tool window.
                ucSetConfiguration configUserControl = new();
                UIManager.Instance.ShowUCIntoRightTW(configUserControl);
            }
        }

        #endregion "ShowPathConfigurationTool Method"

        #region "AddProcessPath Methods"

        /// <summary>
        /// _ShowCreateProcessPath Tool UpdateCommandUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ShowCreateProcessPathTool_UpdateCommandUI(object sender,
                                          UpdateCommandUIEventArgs e)
        {
            // Disabled when there is no active task; the cases below are tested in order and the
            // first match decides.
            var activeTask = Station.ActiveStation?.ActiveTask;

            if (activeTask is null)
            {
                e.Enabled = false;
                return;
            }

            ProjectObject selectedObject = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;

            // A single selected Path is enabled only when it is the task's active path procedure.
            if (selectedObject is not null && selectedObject.TypeDisplayName is "Path")
            {
                // WP_EXECUTE_PROPERTIES_MENU - If Proc option is added to command bar, Need to check if enable  based on selected object
                e.Enabled = activeTask.ActivePathProcedure.Equals(selectedObject);
                return;
            }

            if (selectedObject is not null &&
                    (selectedObject.TypeDisplayName is "RsMoveInstruction" ||
                     selectedObject.TypeDisplayName is "RsActionInstruction" ||
                     selectedObject.TypeDisplayName is "RsPathCallInstruction"))
            {
                // WP_SEARCH_INSTRUCTION_PARAMETERS---WP_CREATE_SEARCH_INSTRUCTIONS---SEARCH_INSTRUCTION_SETUP_12
                e.Enabled = activeTask.IsChild((RsInstruction)selectedObject) &&
                     activeTask.ActivePathProcedure.IsChild((RsInstruction)selectedObject);
                return;
            }

            // With several objects selected, only the last one's type is tested, not which task or
            // path holds it.
            if (Selection.SelectedObjects.Count > 1)
            {
                selectedObject = Selection.SelectedObjects.LastOrDefault() as ProjectObject;
                e.Enabled = selectedObject is not null &&
                            (selectedObject.TypeDisplayName is "RsMoveInstruction" ||
                             selectedObject.TypeDisplayName is "RsActionInstruction" ||
                             selectedObject.TypeDisplayName is "RsPathCallInstruction");
                return;
            }
            // Any other single selection disables the entry.
            e.Enabled = false;
        }

        /// <summary>
        /// InsertProcessInstr_ UpdateCommandUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InsertProcessInstr_UpdateCommandUI(object sender,
                                          UpdateCommandUIEventArgs e)
        {
            // With no station or active task the entry is disabled.
            if (Station.ActiveStation?.ActiveTask is null)
            {
                e.Enabled = false;
                return;
            }

            ProjectObject selectedObject = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;

            // Enabled only for a single move instruction whose process type is Approach or Depart;
            // every other selection disables it.
            if (selectedObject is not null &&
                    selectedObject.TypeDisplayName is "RsMoveInstruction" &&
                    (((RsMoveInstruction)selectedObject).GetInstructionType() is PpInstructionType.Approach ||
                     ((RsMoveInstruction)selectedObject).GetInstructionType() is PpInstructionType.Depart))
            {
                // WP_INSTRUCTION_MISSING_COMMANDS - JOG_APPROACH_MOVE_01 - Process Menu for Insert before Jmove and Lmove
                e.Enabled = true;
                return;
            }

            e.Enabled = false;
        }

        private void _UpdateTargetFunctions_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Disabled when there is no active task.
            var activeTask = Station.ActiveStation?.ActiveTask;

            if (activeTask is null)
            {
                e.Enabled = false;
                return;
            }

            ProjectObject selectedObject = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;

            // The reverse of the process path rule for paths: a single selected Path is enabled
            // only when it is not the task's active path procedure.
            if (selectedObject is not null && selectedObject.TypeDisplayName is "Path")
            {
                // WP_EXECUTE_PROPERTIES_MENU - If Proc option is added to command bar, Need to check if enable  based on selected object
                RsPathProcedure path = (RsPathProcedure)selectedObject;
                e.Enabled = !activeTask.ActivePathProcedure.Equals(selectedObject);
                return;
            }

            // Instructions, several objects or nothing selected all disable the entry.
            e.Enabled = false;
        }

        /// <summary>
        /// Shows the add process path.
        /// </summary>
        /// <param name="type">Tool Instruction/Procedure/ProcessSection</param>
        private void ShowAddProcessPath(SelectionType type)
        {
            // Runs only while _CreateProcessPath is null and a task is active; otherwise nothing
            // happens.
            if (_CreateProcessPath is null)
            {
                var activeTask = Station.ActiveStation?.ActiveTask;
                if (activeTask is not null)
                {
                    // A task that is not a motion task, or whose mechanism is not a robot, gets an
                    // information log line and no panel.
                    if (!activeTask.IsMotionTask ||
                        activeTask.Mechanism.MechanismType is not MechanismType.Robot)
                    {
                        Helper.OutputLog(LogMessageSeverity.Information,
                            "The selected task should be of type MotionTask and Mechanism Type should be Robot. Process path cannot be created.");
                        return;
                    }
                    // WP_BROWSER_MENU - Need to close available UC to maintain one UC at a time
                    if (UIManager.Instance.RightTW.Control is UCBase)
                    {
                        // ProcessControl is hard to update the data
                        // We need Close this usercontrol if any UCBase usercontrol is opened.
                        UIManager.Instance.CloseRightTWControl();
                    }
                    // The panel receives the SelectionType of the menu that opened it and is shown
                    // in the right tool window.
                    ucCreateProcessPath createProcessPath = new(type);
                    UIManager.Instance.ShowUCIntoRightTW(createProcessPath);
                }
            }
        }

        /// <summary>
        /// _ShowAddProcessPathTool UpdateCommandUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ShowAddProcessPathTool_UpdateCommandUI(object sender,
                                          UpdateCommandUIEventArgs e)
        {
            // Like the process path rule but without path call instructions; for the search button
            // it also checks the option and rewrites the button's help text on each UI update.
            var activeTask = Station.ActiveStation?.ActiveTask;

            if (activeTask is null)
            {
                e.Enabled = false;
                return;
            }

            ProjectObject selectedObject = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;

            if (selectedObject is not null && selectedObject.TypeDisplayName is "Path")
            {
                // WP_EXECUTE_PROPERTIES_MENU - If Proc option is added to command bar, Need to check if enable  based on selected object
                var selectedPath = (RsPathProcedure)selectedObject;

                // Without the option the search entry is disabled and its help text switched to
                // the add-option message; with it, enabling follows the active path rule and the
                // normal help text comes back.
                if (e.Id.Equals("ShowCreateSearchInstructionTool"))
                {
                    if (!SmarTacOptionCheck())
                    {
                        e.Enabled = false;
                        UpdateSearchInstruction(true, "MSG_Add_SmarTac");
                    }
                    else
                    {
                        e.Enabled = activeTask.ActivePathProcedure.Equals(selectedObject);
                        UpdateSearchInstruction(false, "MENU_ADD_SEARCH_INSTRUCTION_HELP");
                    }
                }
                else
                {
                    // Air move follows the plain rule: enabled only on the active path procedure.
                    e.Enabled = activeTask.ActivePathProcedure.Equals(selectedObject);
                }

                return;
            }

            if (selectedObject is not null &&
                    (selectedObject.TypeDisplayName is "RsMoveInstruction" ||
                     selectedObject.TypeDisplayName is "RsActionInstruction"))
            {
                // WP_SEARCH_INSTRUCTION_PARAMETERS---WP_CREATE_SEARCH_INSTRUCTIONS---SEARCH_INSTRUCTION_SETUP_12
                if (e.Id.Equals("ShowCreateSearchInstructionTool"))
                {
                    // Same option handling for a single instruction; with the option present the
                    // entry needs the instruction to be in the active task and in its active path
                    // procedure.
                    if (!SmarTacOptionCheck())
                    {
                        e.Enabled = false;
                        UpdateSearchInstruction(true, "MSG_Add_SmarTac");
                    }
                    else
                    {
                        e.Enabled = activeTask.IsChild((RsInstruction)selectedObject) &&
                                     activeTask.ActivePathProcedure.IsChild((RsInstruction)selectedObject);
                        UpdateSearchInstruction(false, "MENU_ADD_SEARCH_INSTRUCTION_HELP");
                    }
                }
                else
                {
                    // Non-search buttons use the membership rule without the option check.
                    e.Enabled = activeTask.IsChild((RsInstruction)selectedObject) &&
                                     activeTask.ActivePathProcedure.IsChild((RsInstruction)selectedObject);
                }
                return;
            }

            // With several objects selected, the last one's type decides for every button, with no
            // option check even for search.
            if (Selection.SelectedObjects.Count > 1)
            {
                selectedObject = Selection.SelectedObjects.LastOrDefault() as ProjectObject;
                e.Enabled = selectedObject is not null &&
                            (selectedObject.TypeDisplayName is "RsMoveInstruction" ||
                             selectedObject.TypeDisplayName is "RsActionInstruction");
                return;
            }
            // Any other single selection disables the entry.
            e.Enabled = false;
        }

        #endregion "AddProcessPath Methods"

        #region "ShowAddAirMove Methods'

        /// <summary>
        /// Show Add Air Move
        /// </summary>
        /// <param name="type"></param>
        private void ShowAddAirMove(SelectionType type)
        {
            // WP_AIR_APPROACH_MENU - Create air move tool window (SELECTION_TYPE_ADD_007)
            if (_CreateAirMove is null)
            {
                // Only a NullReferenceException from building or showing the panel is caught and
                // logged as an error; other exceptions propagate to the caller.
                try
                {
                    ucCreateAirMove ucAirMove = new(type);
                    UIManager.Instance.ShowUCIntoRightTW(ucAirMove);
                }
                catch (NullReferenceException ex)
                {
                    Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
                }
            }
        }

        #endregion "ShowAddAirMove Method"

        #region "ShowAddSearchInstruction Method"

        /// <summary>
        /// Show Add Search Instruction
        /// </summary>
        private void ShowAddSearchInstruction()
        {
            // WP_SEARCH_INSTRUCTION_PARAMETERS
            if (CheckSearchTemplate())
            {
                // The search panel opens only when CheckSearchTemplate finds a search template;
                // otherwise an information message is logged.
                ucCreateSearchPanelHost addSearchInstruction = new();
                UIManager.Instance.ShowUCIntoRightTW(addSearchInstruction);
            }
            else
            {
                Helper.OutputLog(LogMessageSeverity.Information, MessageText.Msg_Import_Search_1D);
            }
        }

        /// <summary>
        /// Searches for scanner templates
        /// </summary>
        /// <returns></returns>
        private bool CheckSearchTemplate()
        {
            Station station = Station.ActiveStation;
            // Null when there is no station or no active task, which makes the method return
            // false.
            _ActiveTask = station?.ActiveTask; // active controller -> active task -> process defintions (search_1d)
            if (_ActiveTask is not null && _ActiveTask.ProcessDefinitions is not null)
            {
                // Every template of every process definition is checked; the first joint template
                // whose grandparent is named Search_1D ends the scan with true.
                foreach (RsProcessDefinition processDefinition in _ActiveTask.ProcessDefinitions)
                {
                    foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                    {
                        RsInstructionTemplate moveInstruction = processTemplate.GetTemplate(MotionType.Joint);
                        // The match is an exact name comparison on the template's grandparent
                        // object.
                        if (moveInstruction is not null &&
                             moveInstruction.Parent.Parent.Name is "Search_1D")
                        {
                            return true;
                        }
                    }
                }
            }

            // No matching template, or no task or definitions, gives false.
            return false;
        }

        #endregion "ShowAddSearchInstruction Method"

        #region "ShowInsertProcessInstruction Method"

        /// <summary>
        /// Show Insert Process Instruction
        /// </summary>
        private void ShowInsertProcessInstruction()
        {
            // A new insert process panel is created each time and gets no selection check beyond
            // the button's update handler.
            ucInsertProcessInstPanelHost insertProcess = new();
            UIManager.Instance.ShowUCIntoRightTW(insertProcess);
        }

        #endregion "ShowInsertProcessInstruction Method"

        #region "Execute commands"

        /// <summary>
        /// Callback method to handle events when the ex button is clicked
        /// </summary>
        /// <param name="sender">The sender button object</param>
        /// <param name="e">The executed command</param>
        private void cmdButton_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                // Senders that are not buttons are ignored; the button's id selects the action.
                CommandBarButton button = sender as CommandBarButton;
                if (button is null)
                {
                    return;
                }
                string commandId = ((CommandBarControl)button).Id;

                switch (commandId)
                {
                    case "RemoveWorkpiece_ID":
                        {
                            // Without a workpieces node instance nothing is removed and the tree
                            // is not refreshed.
                            if (NodeWorkpieces.Instance is not null)
                            {
                                // Only a Yes answer removes anything; after No the tree below is
                                // still refreshed.
                                if (UIHelper.ShowAWPPMessageBox(ResManager.GetString("MSG_WORKPIECE_REMOVE_CONFIRMATION"), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // The loop covers every NodeWorkpiece currently in the
                                    // components browser, not just the selected one.
                                    var treeNodes = UIManager.Instance.PowerPacComponentsBrowser.ComponentsWorkpieceObjects.OfType<NodeWorkpiece>().ToList();
                                    foreach (NodeWorkpiece node in treeNodes)
                                    {
                                        if (node != null)
                                        {
                                            var importLogWorkPiece = node.Tag as ArcWorkpiece;
                                            if (importLogWorkPiece != null)
                                            {
                                                // When the node's tag is an ArcWorkpiece, its
                                                // reference is dropped from the collection by unique
                                                // id.
                                                WorkPieceManager.Instance.WorkPieceCollection.RemoveWorkpieceRef(importLogWorkPiece.UniqueId);
                                            }

                                            var obj = StationHelper.GetObjectFromUniqueId(node.UID)?.FirstOrDefault();
                                            if (obj is GraphicComponent component)
                                            {
                                                // The ArcWorkpiece attribute is removed and added
                                                // back as false, so the component keeps the key but
                                                // is marked as no longer a workpiece.
                                                component.Attributes.Remove("ArcWorkpiece");
                                                component.Attributes.Add("ArcWorkpiece", false);
                                                // The selection is cleared whenever a matching
                                                // component is changed.
                                                Selection.SelectedObjects.Clear();
                                            }
                                        }
                                    }
                                }
                                // The tree is refreshed after the loop, or right after a No
                                // answer.
                                NodeWorkpieces.Instance.RefreshTreeNode();
                            }
                        }
                        break;

                    case "CreateProgram_ID":
                        {
                            // The create program control is wrapped in a UCHost sized to the
                            // control and shown in the right tool window.
                            UCPartPrograms programs = new(new UCPartProgramsViewModel());
                            string controlText = ResManager.GetString("Create_Program");
                            UCHost ucHost = new(programs, controlText, new System.Windows.Size(programs.Width, programs.Height), false);
                            UIManager.Instance.ShowUCIntoRightTW(ucHost);
                        }

                        break;

                    case "MultiPane":
                        {
                            // WP_SPLIT_VIEW_030 - Multi move & Browser Screen Set up
                            ProgramBrowser programBrowser = new();
                            // InitializeTreeNode returns the action and fills sourceNodes through
                            // the out parameter; both are passed to the multi move browser.
                            var sourceActionTest = programBrowser.InitializeTreeNode(out ObservableCollection<ITreeNode> sourceNodes);
                            string controlText = ResManager.GetString("MULTI_MOVE");
                            System.Windows.Controls.UserControl multiPane = new MultiMoveBrowser(sourceNodes, sourceActionTest);
                            UCMultiMoveHost ucHost = new(multiPane, controlText, new System.Windows.Size(multiPane.Width, multiPane.Height), programBrowser, false);
                            // The selection is cleared and selection events are hooked to the
                            // program browser before the normal browser window and tree toolbar
                            // are disabled.
                            Selection.SelectedObjects.Clear();
                            programBrowser.SubscribeSelectionEvents();
                            UIManager.Instance.DisableBrowserWindow();
                            TreeViewHelper.ShowToolBar(false);

                            // The multi move button's default enabling is turned off before the
                            // host is shown in the left tool window.
                            button.DefaultEnabled = false;

                            UIManager.Instance.ShowUCIntoLeftTW(ucHost);
                        }

                        break;

                    case "SplitMarkup_ID":
                        {
                            // Edits the first selected part; with no part selected the control
                            // receives null.
                            List<Part> parts = Selection.SelectedObjects.OfType<Part>().ToList();
                            string controlText = ResManager.GetString("Split_Markup");
                            UCEditMarkup editMarkup = new(parts.FirstOrDefault());
                            UCHost ucHost = new(editMarkup, controlText, new System.Windows.Size(editMarkup.Width, editMarkup.Height), false);
                            UIManager.Instance.ShowUCIntoRightTW(ucHost);
                        }
                        break;

                    case "RefreshTask_ID":
                        // Refresh only rebuilds the project browser.
                        UIManager.Instance.RefreshProjectBrowser();
                        break;

                    case "MenuWaitSync":
                        // Both sync inserts run inside named undo steps.
                        ProcessPacHelper.WithUndo("Insert WaitSyncTask", () => Commands.InsertWaitSyncTaskInstruction());
                        break;

                    case "Add Sync Instructions":
                        ProcessPacHelper.WithUndo("Insert Sync Instructions", () => Commands.InsertSyncInstructions());
                        break;

                    // 'Other' and the popup id both run the host's create action instruction
                    // command.
                    case "Other":
                    case "CreateActionInstructionContextMenu":
                        UIHelper.GetCmdBarCreateActionInst().Execute();
                        break;

                    case "Delete":
                        // The add-in Delete removes the selected instructions inside an undo step
                        // named Delete.
                        ProcessPacHelper.WithUndo("Delete", () => Commands.DeleteSelectedInstructions());
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure inside a command is logged and goes no further.
                Helper.ErrorLog(ex);
            }
        }

        #endregion "Execute commands"

        /// <summary>
        /// Command bar button update GUI
        /// </summary>
        /// <param name="sender">The sender button object</param>
        /// <param name="e">The update command event</param>
        private void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Only the remove workpiece id is handled; other buttons that share this handler keep
            // their state.
            if (e.Id == "RemoveWorkpiece_ID")
            {
                // Without a premium license the entry is disabled and given a reason text, but it
                // can still be visible.
                if (!UIManager.Instance.IsLicensePremium())
                {
                    TabArcWeldingPP.SetDisableReason(e.Id, ResManager.GetString("FeatureNotAvailable"));
                    e.Enabled = false;
                }
                // Feature WP_MODIFYS_CONTEXT_MENU_40: Remove attribute from context menu
                if (Selection.SelectedObjects.Count == 1 && UIEnvironment.ActiveRibbonTab.Id == UIManager.Instance.TabArcPP.RibbonTabArcWelding.Id)
                {
                    // Visible only when one object is selected on the arc welding ribbon tab and
                    // its ToString name matches a workpiece reference name; otherwise it is
                    // hidden.
                    string name = Selection.SelectedObjects.FirstOrDefault()?.ToString();
                    e.Visible = !string.IsNullOrEmpty(name) && WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs.Any(x => x.Name == name);
                }
                else
                {
                    e.Visible = false;
                }
            }
        }
    }
}
