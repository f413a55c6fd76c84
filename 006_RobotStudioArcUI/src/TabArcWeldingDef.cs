/*
 * Gathers the string keys for ribbon tabs, panels, groups, buttons and context-menu entries in one
 * place, so every part of the UI can refer to the same text. Every member is a public const
 * string, so its value is copied into each place that uses it at build time, and a changed value
 * takes effect only after that code is rebuilt. All values in the class differ from one another,
 * so no two constants collide as keys.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Holding only constants, the class needs no instance, and its members are read through the
    /// type name.
    /// </summary>
    internal class TabArcWeldingDef
    {
        
        // ID for FunctionsTab
        public const string Rbn_View_Robot_At_Target_ID = "View_Robot_At_Target";
        /// <summary>
        /// Rbn_ID and Rbn_Name hold different values, the second ending in a digit, so code that
        /// matches one cannot use the other in its place.
        /// </summary>
        public const string Rbn_ID = "ArcWeldingTab";
        public const string Rbn_Name = "ArcWelding2";
        public const string Rbn_Import_SelectFromStation_ID = "Rbn_Import_SelectFromStation_ID";

        /// <summary>
        /// The panel uses the same ID and name pairing as the tab above, and its name is the only
        /// value here that contains a space.
        /// </summary>
        public const string Rbn_Panel_ID = "FunctionsTabPanel";
        public const string Rbn_Panel_Name = "Arc Panel";
        
        public const string Rbn_ImportGroup_ID = "Rbn_ImportGroup_ID";
        public const string Rbn_Properties_ID = "Rbn_MarkUp_Properties_ID";
        public const string CreateProgram_ID = "CreateProgram_ID";
        public const string MultiMove = "MultiMove";        
        public const string MultiPane = "MultiPane";

        
        // One line stream for all welding
        public const string Rbn_OneLineStream_ID = "Rbn_OnlineStream_ID";
        
        // ID for robot/RcControl
        public const string Rbn_RcControl_ID = "Rbn_RcControl_ID";

        // ID for MainTab        
        public const string RBN_PROGRAM_COMBO_BOX_ID = "RBN_PROGRAM_COMBO_BOX_ID";

        public const string RBN_GALLERYPOPUP_SIMULATION_ID = "RBN_GALLERYPOPUP_SIMULATION_ID";  
        public const string Rbn_Full_Simulation_ID = "Rbn_Full_Simulation_ID";
        public const string Rbn_SimulationGroup_RecordViewer_ID = "Rbn_SimulationGroup_RecordViewer_ID";
        /// <summary>
        /// This value does not repeat the constant's own name, as with several values below, so a
        /// lookup compares this string and not the constant name.
        /// </summary>
        public const string Rbn_Record_To_Viewer_ID = "SimulationRecord";
        public const string RbnMenuId_SyncAndPlayActivePath = "RbnMenuId_SyncAndPlayActivePath";
        public const string Rbn_Simulation_Setup_ID = "SimulationSetup";
        public const string Rbn_MoveTo_ID = "Rbn_MoveTo_ID";

        public const string Ribbon_VC_SaveAsProgram = "Ribbon_VC_SaveAsProgram";


        public const string VR_ID = "VR_ID";

        public const string ShowMarkups = "ShowMarkups";
        public const string ClearMarkups = "ClearMarkups";
        public const string ShowLabelMP = "ShowLabelMP";

        // ID for HelpTab
        public const string Rbn_Help_Group_ID = "Rbn_Help_Group_ID";
        public const string Rbn_Help_Group_PopUp_ID = "Rbn_Help_Group_PopUp_ID";
        public const string Rbn_Help_ID = "Rbn_Help_ID";
        public const string Rbn_Help_About_ID = "Rbn_Help_About_ID";

        // ID for editor        
        public const string Rbn_Editor_ID = "Rbn_Editor_ID"; 

        // ID for RcCommands (robot controller commands)
        // Simulation
        public const string Rbn_IOSimulator_ID = "ControllerIOSimulator";

        // Support
        public const string Rbn_TCPTrace_ID = "TcpTraceTool";

        // stepwise simulation
        public const string Rbn_SimulationStep_ID = "SimulationStep";
        /// <summary>
        /// Step and stop sit under the stepwise simulation heading, and like the controller command
        /// IDs above, their values have no prefix.
        /// </summary>
        public const string Rbn_SimulationStop_ID = "SimulationStop";

        

        // Manual control
        public const string Rbn_ComboFreehandReference_ID = "ComboFreehandReference";
        
        /// <summary>
        /// The five freehand mode values share one stem and differ only in their last word, which
        /// alone tells them apart.
        /// </summary>
        public const string Rbn_ViewFreehandModeMove_ID = "ViewFreehandModeMove";
        public const string Rbn_ViewFreehandModeRotate_ID = "ViewFreehandModeRotate";
        public const string Rbn_ViewFreehandModeJogJoint_ID = "ViewFreehandModeJogJoint";
        public const string Rbn_ViewFreehandModeJogLinear_ID = "ViewFreehandModeJogLinear";
        public const string Rbn_ViewFreehandModeJogReorient_ID = "ViewFreehandModeJogReorient";

        public const string Rbn_MenuMultiRobotJog_ID = "MenuMultiRobotJog";
        
        // Process templates
        public const string Rbn_ProcessTemplates = "ProcessTemplates";
        /// <summary>
        /// Rbn_ProcessTemplates and Rbn_ProcessTemplates_ID differ only by the suffix, so they are
        /// two separate keys for process templates.
        /// </summary>
        public const string Rbn_ProcessTemplates_ID = "ProcessTemplates_ID";
        
        /// <summary>
        /// Each context-menu value below is built from an area, an action and an _ID suffix, and
        /// changing a value changes which key it matches.
        /// </summary>
        public const string Ctxt_Template_Properties = "TemplatesProperties_ID";       
        public const string Ctxt_Template_Create_Copy = "TemplateCreateCopy_ID";
        public const string Ctxt_Template_Save_As = "TemplateSaveAs_ID";       
        public const string Ctxt_Template_Delete = "TemplateDelete_ID";

        public const string Ctxt_Add_Search_Instruction = "AddSearchInstruction_ID";

        // Generic Data
        public const string Rbn_GenericData = "GenericData";

        /// <summary>
        /// These keys follow the template entries above and add create-new and two synchronize
        /// keys, one toward the station and one toward RAPID.
        /// </summary>
        public const string Ctxt_GenericData_Properties = "GenericDataProperties_ID";       
        public const string Ctxt_GenericData_Create_New= "GenericDataCreateNew_ID";
        public const string Ctxt_GenericData_Create_Copy = "GenericDataCreateCopy_ID";
        public const string Ctxt_GenericData_SyncronizeToStation = "GenericDataSyncronizeToStation_ID";
        public const string Ctxt_GenericData_SyncronizeToRapid = "GenericDataSyncronizeToRapid_ID";
        public const string Ctxt_GenericData_Delete= "GenericDataDelete_ID";

    }
    
}
