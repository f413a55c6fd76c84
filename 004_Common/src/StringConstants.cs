/*
 * Defines shared enums and the string constants that name commands, attributes, parameter keys,
 * workpiece and markup sections, and culture codes. A key is written and read through the same
 * constant, so the two uses stay in step when its text changes. Several constants share text or
 * differ only in case, and that matters when they are compared ordinally.
 */
using System;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Declared in order, so by default numbering Online is 0, Free 1 and Full 2.
    /// </summary>
    public enum FeatureLevel
    {
        Online,
        Free,
        Full
    }

    [Flags]
    public enum FileTypes
    {
        Station,
        Library,
    }

    /// <summary>
    /// Each member is a separate bit, so values combine with | and are tested with &amp; or
    /// HasFlag; for example rsstn | mod is 0x41.
    /// </summary>
    [Flags]
    public enum ProjectFileTypes
    {
        rsstn = 0x01,
        rslib = 0x02,
        rsxml = 0x04,
        rspag = 0x08,
        mod = 0x40,
        cfg = 0x80
    }
    public class StringConstants
    {
        public const string STR_ROBOTSTUDIO = "RobotStudio";
        public const string STR_POWERPAC = "ArcWeld_PowerPac";

        public const string STRNULL = "";
        public const string STRSEGOEUI = "Segoe UI";
        public const string STREDITCOPY = "EditCopy";
        public const string STR_FILE_IMPORT_LIBRARY = "FileImportLibrary";
        public const string STR_FILE_IMPORT_GEOMETRY = "FileImportGeometry";
        public const string STR_WORKPIECE_LOCATION = "ArcWelding.Settings.WorkpieceLocation";
        public const string ATTRIBUTE_IDENTIFIED_AS_WORKPIECE = "ArcWorkpiece";
        public const string ATTRIBUTE_IDENTIFIED_AS_PROCESSLIST = "ArcProcessList";
        /// <summary>
        /// strNameAttribute and STRNAME below hold the same text, "name".
        /// </summary>
        public const string strNameAttribute = "name";
        public const string STREDITDELETE = "EditDelete";
        public const string STRUPDATEGEOMETRY = "LinkedGeometryUpdate";

        /// <summary>
        /// Holds the same text as STR_POWERPAC.
        /// </summary>
        public const string STRPAINTING_POWERPAC = "ArcWeld_PowerPac";
        public const string STRVALID = "Valid";

        public const string STR_ADD_PROCESS_PATH = "CreateMoveInstructionContextMenu";

        public const string StrIdCreateActionInstructionContextMenuCommand = "CreateActionInstructionContextMenuCommand";


        public const string strWorkpieces = "SelectedWorkpieces";
        public const string WeldParameters = "WeldParameters";
        public const string MarkupParameters = "MarkupParameters";
        public const string SequenceParameters = "SequenceParameters";
        public const string IsReversed = "IsReversed";
        public const string IsCornerChanged = "IsCornerChanged";
        public const string Parameters = "Parameters";
        public const string Parameter = "Parameter";
        public const string Value = "Value";


        public const string Markup = "Markup";
        public const string TransportSpeed = "TransportSpeed";
        public const string WireSize = "WireSize";
        
        
        public const string Efficiency = "Efficiency";
        public const string Voltage = "Voltage";
        public const string StartTime = "StartTime";
        public const string EndTime = "EndTime";


        public const string WireFeedSpeed = "WireFeedSpeed";
        public const string WeldSpeed = "WeldSpeed";

        public const string WeldParamInfo = "WeldParamInfo";

        public const string STRNAME = "name";
        public const string strUniqueIdAttribute = "UniqueId";
        /// <summary>
        /// STRWORKPIECES, STR_WORKPIECES and strWorkpieces differ in text or case ("Workpieces",
        /// "SelectedWorkPieces", "SelectedWorkpieces"), so they are distinct keys under ordinal
        /// comparison.
        /// </summary>
        public const string STRWORKPIECES = "Workpieces";
        public const string STR_WORKPIECES = "SelectedWorkPieces";
        public const string STR_SelectedMarkUpWPs = "SelectedMarkupWPs";
        public const string strWorkpiece = "SelectedMarkupWP";


        public const string STR_MarkUpParts = "MarkUpParts";
        public const string STR_MarkUpPart = "MarkUpPart";
        public const string STR_MarkUpBodies = "MarkUpBodies";
        public const string STR_MarkUpBody = "MarkUpBody";
        public const string ATTRIBUTE_MARKUP_INFO = "MarkUpInfo";

       
        /// <summary>
        /// STR_EN_US and STR_EN_US1 differ only in case, so an ordinal comparison treats them as
        /// different; the remaining culture codes are all lower case.
        /// </summary>
        public const string STR_EN_US = "en-US";
        public const string STR_EN_US1 = "en-us";
        public const string STR_DE_DE = "de-de";
        public const string STR_ES_ES_TRADNL = "es-es_tradnl";
        public const string STR_FR_FR = "fr-fr";
        public const string STR_IT_IT = "it-it";
        public const string STR_JA_JP = "ja-jp";
    }

}
