/*
 * Converts between RAPID-style aggregate strings and two record classes, PartData and MenuData.
 * Each constructor passes the text through RapidDataHelper: GetSubValues strips the outer brackets
 * and splits on commas outside quotes, TrimArrayQuotes removes the surrounding quotes, and
 * RemoveBrackets deletes any remaining bracket characters. Fields are then read by position, and
 * each one falls back to a default when it is missing or unparsable. ToString writes the fields in
 * the order the constructor reads them. Valid stations are kept as a bitmask byte, and
 * RapidDataHelper translates it to and from a digit string.
 */
using System;
using System.Text;

namespace DRAVEVIO.Robotics.ProcessPac
{

    /// <summary>
    /// Fields by position in the aggregate: 0 PathProcName, 1 Description, 2 TaskList, 3
    /// ValidStation, 4 PlcCode, 5 ImageFileName, 6 AdvPart.
    /// </summary>
    public class PartData
    {
        public PartData()
        { }

        /// <summary>
        /// A missing index or a number that fails to parse is caught field by field and replaced by
        /// a default, so a short or malformed expression yields defaults instead of an exception.
        /// The parse-failure default for ValidStation is 0, while a parameterless instance starts
        /// at 1.
        /// </summary>
        public PartData(string Expression)
        {
            //Split into sub values
            string[] SubValues;

            RapidDataHelper.GetSubValues(Expression, out SubValues);

            //Remove quotes "" from names 
            SubValues = RapidDataHelper.TrimArrayQuotes(SubValues);

            // Runs after quote trimming and deletes every '[' and ']' in each value, including
            // those inside quoted text.
            SubValues = RapidDataHelper.RemoveBrackets(SubValues);

            //retrive parts 
            try
            {
                _pathProcName = SubValues[0];
            }
            catch
            {
                _pathProcName = "";
            }

            try
            {
                _description = SubValues[1];
            }
            catch
            {
                _description = "";
            }

            try
            {
                _taskList = SubValues[2];
            }
            catch
            {
                _taskList = "";
            }

            try
            {
                // byte.Parse also fails for values outside 0 to 255, which then gives the 0
                // default.
                _validStation = byte.Parse(SubValues[3]);
            }
            catch
            {
                _validStation = 0;
            }

            try
            {
                _plcCode = int.Parse(SubValues[4]);
            }
            catch
            {
                _plcCode = 0;
            }

            try
            {
                _imageFileName = SubValues[5];
            }
            catch
            {
                _imageFileName = "";
            }

            try
            {
                _advPart = SubValues[6];
            }
            catch
            {
                _advPart = "";
            }

        }

        #region Public methods
        #region Properties
        public string Description { get => _description; set => _description = value; }

        public string PathProcName { get => _pathProcName; set => _pathProcName = value; }

        public string TaskList { get => _taskList; set => _taskList = value; }

        /// <summary>
        /// Plain substring test, so a task name that is part of a longer one also matches.
        /// </summary>
        public bool TaskListContains(string TaskName)
        {
            return _taskList.Contains(TaskName);
        }
        public byte ValidStation { get => _validStation; set => _validStation = value; }

        public string ValidStationAsText => RapidDataHelper.ConvertValidStationToText(_validStation);

        public void UpdateValidStation(string TextString)
        {
            _validStation = RapidDataHelper.ConvertValidStationFromText(TextString);
        }

        public int PlcCode { get => _plcCode; set => _plcCode = value; }

        public string ImageFileName { get => _imageFileName; set => _imageFileName = value; }

        public string AdvPart { get => _advPart; set => _advPart = value; }

        /// <summary>
        /// True only when PathProcName contains exactly one '@', so it splits into a url part and a
        /// name part. No '@', or more than one, gives false.
        /// </summary>
        public bool IsDynamic
        {
            get
            {
                string[] SubValues = _pathProcName.Split('@');
                //retrive parts from PathProcName: 
                if (SubValues.Length == 2)
                    return true;
                else
                    return false;

            }
        }

        /// <summary>
        /// Example: "lib@Part1" gives url "lib", name "Part1" and true. Without exactly one '@',
        /// the whole name is returned with an empty url and false.
        /// </summary>
        public bool SplitPartNameAndUrl(out string url, out string name)
        {
            string[] SubValues = _pathProcName.Split('@');
            //retrive parts from PathProcName: 
            if (SubValues.Length == 2)
            {
                url = SubValues[0];
                name = SubValues[1];
                return true;
            }
            else
            {
                url = "";
                name = _pathProcName;
                return false;
            }
        }

        /// <summary>
        /// Static form of the same split, for a name that is not held in a PartData.
        /// </summary>
        public static bool SplitPartNameAndUrl(string procName, out string url, out string name)
        {
            string[] SubValues = procName.Split('@');
                 
            if (SubValues.Length == 2)
            {
                url = SubValues[0];
                name = SubValues[1];
                return true;
            }
            else
            {
                url = "";
                name = procName;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Quotes the string fields and leaves the numbers bare, in constructor order. Example:
        /// ["p","d","t",1,0,"img","adv"].
        /// </summary>
        public override string ToString()
        {
            StringBuilder Expression = new StringBuilder();

            Expression.Append("[");

            Expression.Append("\"" + _pathProcName + "\"");
            Expression.Append(",");
            Expression.Append("\"" + _description + "\"");
            Expression.Append(",");
            Expression.Append("\"" + _taskList + "\"");
            Expression.Append(",");
            Expression.Append(_validStation.ToString());
            Expression.Append(",");
            Expression.Append(_plcCode.ToString());
            Expression.Append(",");
            Expression.Append("\"" + _imageFileName + @"""");
            Expression.Append(",");
            Expression.Append("\"" + _advPart + @"""");
            Expression.Append("]");

            return Expression.ToString();
        }
        #endregion

        #region Private fields
        int _plcCode;
        string _pathProcName = string.Empty;
        string _description = string.Empty;
        string _taskList = string.Empty;
        /// <summary>
        /// New instances start with only bit 0 set, which ValidStationAsText shows as "1".
        /// </summary>
        byte _validStation = 1;
        string _imageFileName = string.Empty;
        string _advPart = string.Empty;
        #endregion

    }

    /// <summary>
    /// Fields by position: 0 Description, 1 ImageFileName, 2 PathProcName, 3 ValidStation, 4
    /// TaskList, 5 ValidPosition, 6 AllowAfterError, 7 Type, 8 MinUserLevel, 9 BlockOtherTasks, 10
    /// PlcCode.
    /// </summary>
    public class MenuData
    {
        public MenuData()
        { }

        /// <summary>
        /// Uses the same parse pipeline and per-field fallback as PartData. Several fallbacks
        /// differ from the field initializers: ValidStation and ValidPosition become 0 instead of
        /// 0xff, and AllowAfterError becomes false instead of true.
        /// </summary>
        public MenuData(string Expression)
        {
            //Split into sub values
            string[] SubValues;

            RapidDataHelper.GetSubValues(Expression, out SubValues);

            //Remove quotes "" from names 
            SubValues = RapidDataHelper.TrimArrayQuotes(SubValues);

            SubValues = RapidDataHelper.RemoveBrackets(SubValues);

            //retrive parts 
            try
            {
                _description = SubValues[0];
            }
            catch
            {
                _description = "";
            }

            try
            {
                _imageFileName = SubValues[1];
            }
            catch
            {
                _imageFileName = "";
            }

            try
            {
                _procName = SubValues[2];
            }
            catch
            {
                _procName = "";
            }

            try
            {
                _validStation = byte.Parse(SubValues[3]);
            }
            catch
            {
                _validStation = 0;
            }

            try
            {
                _taskList = SubValues[4];
            }
            catch
            {
                _taskList = "";
            }

            try
            {
                _validPosition = byte.Parse(SubValues[5]);
            }
            catch
            {
                _validPosition = 0;
            }

            try
            {
                // bool.Parse ignores letter case, so both RAPID's TRUE/FALSE and the
                // "True"/"False" written by ToString are read.
                _allowAfterError = bool.Parse(SubValues[6]);
            }
            catch
            {
                _allowAfterError = false;
            }

            try
            {
                // Any integer is accepted, even one that is not an eMenuType value. Only a parse
                // failure falls back to GAP_SETUP_TYPE.
                _type = Convert.ToInt32(SubValues[7]);
            }
            catch
            {
                _type = (int)eMenuType.GAP_SETUP_TYPE;
            }
            
            try
            {
                _minUserLevel = byte.Parse(SubValues[8]);
            }
            catch
            {
                _minUserLevel = 255;
            }

            try
            {
                _blockOtherTasks = bool.Parse(SubValues[9]);
            }
            catch
            {
                _blockOtherTasks = false;
            }
            
            try
            {
                _plcCode = int.Parse(SubValues[10]);
            }
            catch
            {
                _plcCode = 0;
            }
        }

        #region Public methods
        #region Properties
        public string Description
        {
            get => _description;
            set => _description = value;
        }

        public string PathProcName
        {
            get => _procName;
            set => _procName = value;
        }

        public string TaskList
        {
            get => _taskList;
            set => _taskList = value;
        }
        public bool TaskListContains(string TaskName)
        {
            return _taskList.Contains(TaskName);
        }
        public byte ValidStation
        {
            get => _validStation;
            set => _validStation = value;
        }

        public int PlcCode
        {
            get => _plcCode;
            set => _plcCode = value;
        }

        public byte ValidPosition { get => _validPosition; set => _validPosition = value; }

        public string ValidStationAsText => RapidDataHelper.ConvertValidStationToText(_validStation);

        public void UpdateValidStation(string TextString)
        {
            _validStation = RapidDataHelper.ConvertValidStationFromText(TextString);
        }

        public bool AllowAfterError { get => _allowAfterError; set => _allowAfterError = value; }

        public int Type { get => _type; set => _type = value; }

        public byte MinUserLevel { get => _minUserLevel; set => _minUserLevel = value; }
        public bool BlockOtherTasks { get => _blockOtherTasks; set => _blockOtherTasks = value; }
        public string ImageFileName { get => _imageFileName; set => _imageFileName = value; }

        /// <summary>
        /// Example: "Setup#Gap check" gives category "Setup" and description "Gap check". With no
        /// '#' or more than one, the whole text is returned as the description with an empty
        /// category and false.
        /// </summary>
        public bool SplitCategoryAndDescription(out string Category, out string Description)
        {
            string[] SubValues = _description.Split('#');
            //retrive parts from Description: 
            if (SubValues.Length == 2)
            {
                Category = SubValues[0];
                Description = SubValues[1];
                return true;
            }
            else
            {
                Category = string.Empty;
                Description = _description;
                return false;
            }
        }




        #endregion
        /// <summary>
        /// Booleans are written through bool.ToString as "True" or "False", which the constructor's
        /// bool.Parse reads back.
        /// </summary>
        public override string ToString()
        {
            StringBuilder Expression = new StringBuilder();

            Expression.Append("[");

            Expression.Append("\"" + _description + @"""");
            Expression.Append(",");
            Expression.Append("\"" + _imageFileName + @"""");
            Expression.Append(",");
            Expression.Append("\"" + _procName + @"""");
            Expression.Append(",");
            Expression.Append(_validStation.ToString());
            Expression.Append(",");
            Expression.Append("\"" + _taskList + @"""");
            Expression.Append(",");
            Expression.Append(_validPosition.ToString());
            Expression.Append(",");
            Expression.Append(_allowAfterError.ToString());
            Expression.Append(",");
            Expression.Append(_type.ToString());
            Expression.Append(",");
            Expression.Append(_minUserLevel.ToString());
            Expression.Append(",");
            Expression.Append(_blockOtherTasks.ToString());
            Expression.Append(",");
            Expression.Append(_plcCode.ToString());
            Expression.Append("]");

            return Expression.ToString();
        }

        public enum eMenuType
        {
            GAP_SETUP_TYPE = 1,
            GAP_SERVICE_TYPE = 2
        }

        /// <summary>
        /// These three fields have no initializer, so a parameterless MenuData has a null image
        /// file name, BlockOtherTasks false and PlcCode 0.
        /// </summary>
        private string _imageFileName;
        private bool _blockOtherTasks;
        private int _plcCode;
        #endregion

        #region Private fields
        string _description = string.Empty;
        string _procName = string.Empty;
        byte _validStation = 0xff;
        string _taskList = string.Empty;
        byte _validPosition = 0xff;
        bool _allowAfterError = true;
        int _type = (int)eMenuType.GAP_SETUP_TYPE;
        byte _minUserLevel = 0xff;
        #endregion
    }

    internal class RapidDataHelper
    {
        /// <summary>
        /// Maps each set bit to a station digit in ascending order, from bit 0 as "1" up to bit 7
        /// as "8". Example: 5 (bits 0 and 2) gives "13", and 0 gives an empty string.
        /// </summary>
        public static string ConvertValidStationToText(byte ValidStation)
        {
            string res = string.Empty;

            if ((ValidStation & 1) != 0)
                res = res + "1";

            if ((ValidStation & 2) != 0)
                res = res + "2";

            if ((ValidStation & 4) != 0)
                res = res + "3";

            if ((ValidStation & 8) != 0)
                res = res + "4";

            if ((ValidStation & 0x10) != 0)
                res = res + "5";

            if ((ValidStation & 0x20) != 0)
                res = res + "6";

            if ((ValidStation & 0x40) != 0)
                res = res + "7";

            if ((ValidStation & 0x80) != 0)
                res = res + "8";

            return res;
        }

        /// <summary>
        /// Inverse of ConvertValidStationToText. Each digit 1 to 8 found anywhere in the text sets
        /// its bit once, so order and repeats don't matter and other characters are ignored.
        /// Example: "31" and "113" both give 5, and "9" gives 0. Since each bit is added at most
        /// once, the sum stays within a byte.
        /// </summary>
        public static byte ConvertValidStationFromText(string ValidStationAsText)
        {
            byte res = 0;

            if (ValidStationAsText.Contains("1"))
                res++;

            if (ValidStationAsText.Contains("2"))
                res += 2;

            if (ValidStationAsText.Contains("3"))
                res += 4;

            if (ValidStationAsText.Contains("4"))
                res += 8;

            if (ValidStationAsText.Contains("5"))
                res += 16;

            if (ValidStationAsText.Contains("6"))
                res += 32;

            if (ValidStationAsText.Contains("7"))
                res += 64;

            if (ValidStationAsText.Contains("8"))
                res += 128;

            return res;

        }

        /// <summary>
        /// Strips one outer pair of brackets, then splits at commas outside quotes. Quotes and any
        /// inner brackets stay in the values for the later steps.
        /// </summary>
        public static void GetSubValues(string data, out string[] values)
        {
            data = RapidDataHelper.GetInternalData(data.Trim());

            values = SplitOutsideQuotes(data);
        }

        /// <summary>
        /// Each double quote toggles the in-quotes state, and commas inside quotes are kept.
        /// Example: "a,b",2 splits into "a,b" (still quoted) and 2. The text after the last comma
        /// is always added, so n top-level commas give n+1 values and empty input gives one empty
        /// value.
        /// </summary>
        private static string[] SplitOutsideQuotes(string data)
        {
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            bool inQuotes = false;
            int start = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == '"')
                    inQuotes = !inQuotes;
                else if (data[i] == ',' && !inQuotes)
                {
                    parts.Add(data.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(data.Substring(start));
            return parts.ToArray();
        }

        /// <summary>
        /// Removes the brackets only when the trimmed text is at least three characters long,
        /// starts with '[' and ends with ']'. Anything else, including "[]", is returned unchanged.
        /// </summary>
        public static string GetInternalData(string data)
        {
            data = data.Trim();

            if ((data.Length < 3) || (data[0] != '[') || (data[data.Length - 1] != ']'))
                return data;

            return data.Substring(1, data.Length - 2);
        }

        /// <summary>
        /// Removes at most one quote from each end. A lone quote becomes empty, because the first
        /// removal leaves nothing for the second check.
        /// </summary>
        public static string TrimQuotes(string data)
        {
            if (data.Length > 0 && data[0] == '"')
                data = data.Remove(0, 1);
            if (data.Length > 0 && data[data.Length - 1] == '"')
                data = data.Remove(data.Length - 1, 1);

            return data;
        }

        /// <summary>
        /// Changes the passed array in place and returns that same array.
        /// </summary>
        public static string[] TrimArrayQuotes(string[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = TrimQuotes(data[i]);

            return data;
        }

        /// <summary>
        /// Also works in place on the passed array and returns it.
        /// </summary>
        public static string[] RemoveBrackets(string[] inArr)
        {
            string[] rem = new string[2];
            rem[0] = "[";
            rem[1] = "]";
            for (int i = 0; i <= inArr.Length - 1; i++)
            {
                foreach (string s in rem)
                {
                    inArr[i] = inArr[i].Replace(s, "");
                }
            }
            return inArr;
        }
    }
}
