/*
 * Holds the fixed string keys the UI uses for images and menus, and builds a resource URI for an
 * image. Image names come in pairs with an _Invisible variant for hidden items. Menu keys identify
 * context-menu and tool commands. ImageSource joins an image name and an extension into a pack URI
 * that points into the Resources folder of the UI assembly.
 */
using System;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public static class UIDef
    {

        #region Image Declaration
        /// <summary>
        /// Image base names without extension. ImageSource adds one of the TN_Image_Png or
        /// TN_Image_Bmp extensions.
        /// </summary>
        public const string TN_ImageProcedure_Name = "RsPathProcedure";
        /// <summary>
        /// The _Invisible variants follow the same naming pattern: base name plus "_Invisible".
        /// </summary>
        public const string TN_ImageProcedure_Invisible = "RsPathProcedure_Invisible";
        public const string TN_ImageTask_Name = "RsTask";
        public const string TN_ImageTask_Invisible_Name = "RsTask_Invisible";
        public const string TN_ImageInstructionAction_Name = "RsActionInstruction";
        public const string TN_ImageRapidProcedure_Name = "RapidProcedure";
        public const string TN_ImageRapidProcedureInvisible_Name = "RapidProcedureInvisible";
        public const string ImagePartPrograms = "Part_Programs";
        public const string ImagePathProcedures = "PathProcedures";
        public const string ImageServicePrograms = "ServicePrograms";
        public const string ImageSetupPrograms = "Setup_Programs";
        public const string ImageProcessSection = "ProcessSection";
        public const string ImageProgPointer = "ProgPointer";
        public const string TN_ImageTarget_Name = "RsTarget";
        public const string TN_ImageJointTarget_Name = "RsJointTarget";
        public const string TN_ImageInstructionLinear_Name = "RsMoveInstructionL";
        public const string TN_ImageInstructionJoint_Name = "RsMoveInstructionJ";
        public const string TN_ImageInstructionCircular_Name = "RsMoveInstructionC";
        public const string TN_ImageInstructionLinearInvisible_Name = "RsMoveInstructionL_Invisible";
        public const string TN_ImageInstructionJointInvisible_Name = "RsMoveInstructionJ_Invisible";
        public const string TN_ImageInstructionCircularInvisible_Name = "RsMoveInstructionC_Invisible";
        public const string TN_ImageTargetInvisible_Name = "RsTarget_Invisible";
        public const string TN_ImageJointTargetInvisible_Name = "RsJointTarget_Invisible";

        /// <summary>
        /// Extensions include the leading dot, because ImageSource appends them directly after the
        /// name.
        /// </summary>
        public const string TN_Image_Png = ".png";
        public const string TN_Image_Bmp = ".bmp";
        public const string Expand = "Expand";
        public const string TN_ImageBrokenWorkpiece_Name = "CreateComponentGroup";
        public const string TN_Image_Part_Name = "Part";
        public const string TN_Image_Body_Name = "Body";
        public const string TN_ImageWorkpieces_Name = "Workpiece_16x16px";
        public const string TN_ImageBrokenWorkpieceInvisible_Name = "CreateComponentGroup_Invisible";
        public const string TN_ImageWorkpieceSave_Name = "CreateComponentGroup_Save";
        #endregion
        #region MenuConfigurations

        #region context menu on tree nodes
        /// <summary>
        /// Keys for commands in the tree-node context menu. They are identifiers, not display text.
        /// </summary>
        public const string TS_MenuKey_RemoveWorkpiece = "RemoveWorkpiece_ID";
        public const string TS_MenuKey_SplitMarkup = "SplitMarkup_ID";
        public const string TS_MenuKey_RefreshTask = "RefreshTask_ID";
        public const string TS_MenuKey_IdentifyAsWorkpiece = "IdentifyWorkpiece_ID";
        public const string TS_MenuKey_Curves = "Curves";
        #endregion

        #region create Path Process
        /// <summary>
        /// This key contains spaces, unlike most keys here. Keys match only on their exact text.
        /// </summary>
        public const string TS_MenuKey_CreateProcessMarkup = "Create Process Markup";
        public const string TS_MenuKey_ShowPathConfigurationTool = "ShowPathConfigurationTool";

        public const string TS_MenuKy_ShowCreateProcessPathTool = "ShowCreateProcessPathTool";         
        #endregion

        #region Insert Move Instruction
        public const string TS_MenuKy_ShowInsertProcessMovePathTool = "ShowInsertProcessMovePathTool";
        #endregion

        #region insert Air move Instruction
        public const string TS_MenuKy_ShowCreateAirMovePathTool = "ShowCreateAirMovePathTool"; 
        #endregion

        #region CreatesearchInstruction
        public const string TS_MenuKy_ShowCreateSearchInstructionTool = "ShowCreateSearchInstructionTool"; 
        #endregion

        #region Subroutine CALL
        /// <summary>
        /// Image names for procedure-call nodes, for both path procedures and RAPID procedures.
        /// </summary>
        public const string TN_ImageRsPathProcedurecall_Name = "RsPathProcedureCall";
        public const string TN_ImageRapidProcedureCall_Name = "RapidProcedureCall";
        #endregion

        /// <summary>
        /// The template image has a green variant, named by adding "_Green" to the base name.
        /// </summary>
        public const string TN_ImageTemplate = "Rbn_Task_DataManager_16";
        public const string TN_ImageTemplateGreen = "Rbn_Task_DataManager_16_Green";
        public const string TS_MenuKy_ShowModifySpecial = "ShowModifySpecial";
        public const string TS_MenuKy_ShowModifyAllExternalAxes = "ModifyAllExternalAxes";
        public const string TS_MenuKy_ModifyPositionerAxis = "ModifyPositionerAxis";
        public const string TS_MenuKy_ModifyTrackGantryAxes = "ModifyTrackGantryAxes";
        public const string TS_MenuKy_ShowModifyToolXAxis = "ModifyToolXAxis";
        public const string TS_MenuKy_SetToolGravityPos = "SetToolGravityPos";

        /// <summary>
        /// Menu keys for function, action, synchronisation and delete commands. Some of these
        /// values are readable phrases rather than _ID-style keys.
        /// </summary>
        public const string TS_MenuKy_Function = "Function";
        public const string TsMenuKyInsertActionInstruction = "MenuInsertActionInstruction";
        public const string TsMenuKeyCreateActionInstructionContextMenu = "CreateActionInstructionContextMenu";
        public const string TsMenuKyWaitSync = "MenuWaitSync";
        public const string TsMenuKyAddSyncInstr = "Add Sync Instructions";
        public const string TsMenuKeyInsertOther = "Other";
        public const string TsMenuKeyDelete = "Delete";

        public const string TS_MenuKy_ShowUpdateTargetFunctions = "ShowUpdateTargetFunctions";
        /// <summary>
        /// Names for the WaitSyncTask and SyncMove instructions, kept next to the sync menu keys.
        /// </summary>
        public const string InstructionWaitSyncTask = "WaitSyncTask";
        public const string InstructionsSyncMove = "SyncMove instructions";
        #endregion

        #region images
        /// <summary>
        /// Joins the parts with no separator between name and extension. For example,
        /// ImageSource("RsTask", ".png") yields a URI ending in "component/Resources/RsTask.png". A
        /// null name or extension adds nothing to the string.
        /// </summary>
        public static Uri ImageSource(string imageName, string imageExtension)
        {
            String strIcon = String.Empty;
            strIcon = "pack://application:,,,/DRAVEVIO.Robotics.RobotStudioArc.UI;component/Resources/" + imageName + imageExtension;

            return new Uri(strIcon);
        }
        #endregion
    }
}
