using System;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RibbonImages = DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.RibbonImages;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public partial class TabArcWeldingPP
    {
        /// <summary>
        /// Builds the Arc Welding tab's groups: one control for each command that cmd_ExecuteCommand and
        /// cmd_UpdateCommandUI handle, and the host commands they gate.
        /// </summary>
        private void AddRibbonTabs()
        {
            RibbonControlLayout[] large = { RibbonControlLayout.Large };
            RibbonControlLayout[] small = { RibbonControlLayout.Small };

            // Simulation: the play gallery, the programs combo and the host's simulation tools
            RibbonGroup simulation = AddGroup("Rbn_SimulationGroup_ID", "Simulation");
            CommandBarGalleryPopup gallery = new CommandBarGalleryPopup(TabArcWeldingDef.RBN_GALLERYPOPUP_SIMULATION_ID, "Play")
            {
                Image = RibbonImages.vc_start_up32,
                HelpText = ResManager.GetString("MSG_SIM_HELPTEXT")
            };
            AddCmdBarGalleryPopupIntoGroup(gallery, simulation, large);
            AddCmdBarBtnIntoCmdGallery(NewButton(TabArcWeldingDef.Rbn_Full_Simulation_ID, "Play", "MSG_SIM_HELPTEXT", RibbonImages.vc_start_up32), gallery);
            AddCmdBarBtnIntoCmdGallery(NewButton(TabArcWeldingDef.RbnMenuId_SyncAndPlayActivePath, "Sync and Play", "MSG_SIM_HELPTEXT", RibbonImages.Rbn_Sync_SyncToVC_32), gallery);
            AddCmdBarBtnIntoCmdGallery(NewButton(TabArcWeldingDef.Rbn_SimulationGroup_RecordViewer_ID, "Record to Viewer", "MSG_SIM_HELPTEXT", RibbonImages.save_program32), gallery);

            programsComboBox = CommandBarComboBox.FromID(TabArcWeldingDef.RBN_PROGRAM_COMBO_BOX_ID)
                ?? new CommandBarComboBox(TabArcWeldingDef.RBN_PROGRAM_COMBO_BOX_ID, "Program");
            AddCmdBarComboBoxIntoGroup(programsComboBox, simulation, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarSimulatePause(), simulation, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarSimulateStop(), simulation, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarIOSimulator(), simulation, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarTCPTraceTool(), simulation, small);

            // Move to and the host's freehand commands
            RibbonGroup freehand = AddGroup("Rbn_FreehandGroup_ID", ResManager.GetString("RIBBON_GROUP_TARGET_FREEHAND"));
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.Rbn_MoveTo_ID, ResManager.GetString("Move_To"), "PathView_Button_Execute_MoveTo_Help", RibbonImages.MoveToMoveInstruction), freehand, large);
            freeHandReferencecmdBox = UIHelper.GetCmdBarComboFreehandReference();
            AddCmdBarComboBoxIntoGroup(freeHandReferencecmdBox, freehand, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarViewFreehandModeMove(), freehand, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarViewFreehandModeRotate(), freehand, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarViewFreehandModeJogJoint(), freehand, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarViewFreehandModeJogLinear(), freehand, small);
            AddRSCmdBarButton(UIHelper.GetCmdBarViewFreehandModeJogReorient(), freehand, small);
            AddCmdBarPopUpBtnIntoGroup(UIHelper.GetCmdBarMenuMultiRobotJog(), freehand, small);

            // Weld markup
            RibbonGroup markup = AddGroup("Rbn_MarkupGroup_ID", ResManager.GetString("WELD_MARKUP"));
            AddCmdBarBtnIntoGroup(NewButton(UIDef.TS_MenuKey_CreateProcessMarkup, _ProcessMarkupCaption, "MSG_PROCESS_MARKUP", RibbonImages.VirtualArc), markup, large);
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.ShowLabelMP, "Show Labels", "AVAILABLE_MARKUPS", RibbonImages.Label), markup, small);
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.ShowMarkups, "Show Markups", "AVAILABLE_MARKUPS", RibbonImages.ShowAll), markup, small);
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.ClearMarkups, ResManager.GetString("ClearAll"), "AVAILABLE_MARKUPS", RibbonImages.clear), markup, small);
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.Rbn_Properties_ID, ResManager.GetString("PROPERTIES_TEXT"), "PROPERTIES_HELP_TEXT", RibbonImages.properties32), markup, large);

            // Programs and templates
            RibbonGroup program = AddGroup("Rbn_ProgramGroup_ID", ResManager.GetString("Templates"));
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.CreateProgram_ID, ResManager.GetString("Create_Program"), "Create_Program", RibbonImages.new_program32), program, large);
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.Rbn_Editor_ID, ResManager.GetString("Template_Editor"), "Editing_of_Templates", RibbonImages.Rbn_VC_Options_32), program, large);

            // Online controller and VR
            RibbonGroup online = AddGroup("Rbn_OnlineGroup_ID", "Online");
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.Rbn_OneLineStream_ID, "Online Stream", null, RibbonImages.Arc_controller_on32), online, large);
            AddCmdBarBtnIntoGroup(NewButton(TabArcWeldingDef.VR_ID, ResManager.GetString("Vr_Reality"), "Vr_Settings", RibbonImages.VirtualRealityToggle_Large), online, large);

            // Help
            RibbonGroup help = AddGroup(TabArcWeldingDef.Rbn_Help_Group_ID, ResManager.GetString("RIBBON_HELP_GROUP_CAPTION"));
            CommandBarPopup helpPopup = new CommandBarPopup(TabArcWeldingDef.Rbn_Help_Group_PopUp_ID, ResManager.GetString("RIBBON_HELP_POPUP_CAPTION"))
            {
                Image = RibbonImages.rbn32_generalhelp
            };
            AddCmdBarBtnIntoCmdBarPopup(NewButton(TabArcWeldingDef.Rbn_Help_ID, ResManager.GetString("RIBBON_HELP_CAPTION"), "RIBBON_HELP_HELPTEXT", RibbonImages.rbn32_generalhelp), helpPopup);
            AddCmdBarBtnIntoCmdBarPopup(NewButton(TabArcWeldingDef.Rbn_Help_About_ID, ResManager.GetString("RIBBON_ABOUT_CAPTION"), "RIBBON_ABOUT_HELPTEXT", RibbonImages.ArcWeldingPowerPac), helpPopup);
            AddCmdBarPopUpBtnIntoGroup(helpPopup, help, large);

            // the workpiece tab's "select from station" popup: one button per component group of the station not yet a workpiece
            CommandBarGalleryPopup selectFromStation = new CommandBarGalleryPopup(TabArcWeldingDef.Rbn_Import_SelectFromStation_ID, ResManager.GetString("RIBBON_SELECTFROMSTATION"))
            {
                HelpText = ResManager.GetString("RIBBON_SELECTFROMSTATION_HELPTEXT"),
                Image = RibbonImages.SelectFromStation
            };
            selectFromStation.UpdateContent += SelectFromStation_UpdateContent;
            cmdPopUp = selectFromStation;
        }

        private RibbonGroup AddGroup(string id, string caption)
        {
            RibbonGroup group = new RibbonGroup(id, caption);
            RibbonTabArcWelding.Groups.Add(group);
            return group;
        }

        private static CommandBarButton NewButton(string id, string caption, string helpKey, System.Drawing.Image image)
        {
            CommandBarButton button = CommandBarButton.FromID(id) ?? new CommandBarButton(id, caption);
            button.HelpText = helpKey == null ? null : ResManager.GetString(helpKey);
            button.Image = image;
            return button;
        }

        private void SelectFromStation_UpdateContent(object sender, EventArgs e)
        {
            CommandBarGalleryPopup popup = (CommandBarGalleryPopup)sender;
            popup.GalleryControls.Clear();
            Station station = Station.ActiveStation;
            if (station == null)
            {
                return;
            }
            // the groups: UCComponentsBrowser.CreateWorkpieceNode turns a part on its own into no workpiece, and an import takes only parts and groups
            foreach (GraphicComponent gc in station.GraphicComponents.OfType<GraphicComponentGroup>().Where(g => !WorkpieceHelper.IsIdentifiedAsWorkpiece(g)))
            {
                string buttonId = "Rbn_Import_SelectFromStation_" + gc.UniqueId;
                CommandBarButton button = CommandBarButton.FromID(buttonId);
                if (button == null)
                {
                    button = new CommandBarButton(buttonId, gc.Name)
                    {
                        DefaultEnabled = true
                    };
                    button.ExecuteCommand += menuItemPanel2_ExecuteCommand;
                }
                button.Caption = gc.Name;
                button.Tag = gc;
                popup.GalleryControls.Add(button);
            }
        }
    }
}
