using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// RAPID STRING
    /// "This is a string."
    /// A string consists of characters inside double quotation marks ".
    /// Maximum 80 characters in a string constant.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Checks if Value contains double quotes only if '"' is the first character index and for end character is equal by lenght - 1.
        /// </summary>
        /// <param name="Value">Value to check</param>
        /// <returns>Check true or false</returns>
        public static bool IsRapidString(string Value)
        {
            bool IsRapidString = false;
            const char dQuote = '\"';

            if (Value.Length > 0)
            {
                string tempString = Value.Trim();
                // The trimmed value must start and end with a quote, so a lone quote passes too.
                // Empty or blank input returns false, because the first test fails before the
                // second IndexOf runs.
                if (tempString.IndexOf(dQuote) == 0 && tempString.IndexOf(dQuote, tempString.Length - 1) == tempString.Length - 1)
                    IsRapidString = true;
            }

            return IsRapidString;
        }

        public static string RapidStringValue(string Value)
        {
            return RapidStringValue(Value, false);
        }

        public static string RapidStringValue(string Value, bool IfEmptyReturnQuotes)
        {
            const char dQuote = '\"';
            const int cMaxLength = 80;
            string Result = Value;
            bool isEvenNumberOfQuotes = false;

            int NumberOfsQuote = GetNumberOfQuotes(Result, out isEvenNumberOfQuotes);
            // A non-zero even count returns the input unchanged, with no 80-character cap. An odd
            // count falls through and is requoted.
            if (NumberOfsQuote > 0 && isEvenNumberOfQuotes == true)
            {
                // If there are even number of double quotes in the string ("), it can be 
                // "correct and contain "1" quotes" or "Incorrect string contains ""
                //
                // Such a string is accepted as it is.
                //
                return Result;
            }

            // A function call needs no "" around it.
            if (IsFunctionUsed(Result))
                return Value;

            // Empty or quotes-only input gives an empty string unless IfEmptyReturnQuotes is set.
            Result = string.Empty;
            string tempString = RemoveDoubleQuotes(Value);
            if (tempString.Length > 0)
            {
                if (tempString.Length > cMaxLength)
                    Result = dQuote + tempString.Remove(cMaxLength - 1) + dQuote;
                else
                    Result = dQuote + tempString + dQuote;
            }
            else if (IfEmptyReturnQuotes)
            {
                StringBuilder sb = new StringBuilder();
                // This produces the two-character literal with nothing inside.
                sb.Append(dQuote, 2);
                Result = sb.ToString();
            }

            return Result;
        }

        /// <summary>
        /// Counts number of double quotes in string (")
        /// </summary>
        /// <param name="InString">String to check</param>
        /// <returns>number of double quotes</returns>
        private static int GetNumberOfQuotes(string InString, out bool EvenNumberOfQuotes)
        {
            const char dQuote = '\"';
            int Quotes = 0;
            // Starting at true means zero quotes also reports even, which is why the caller also
            // checks for a count above zero.
            EvenNumberOfQuotes = true;

            for (int i = 0; i < InString.Length; i++)
            {
                if (dQuote == InString[i])
                {
                    Quotes += 1;
                    EvenNumberOfQuotes = !EvenNumberOfQuotes;
                }
            }

            return Quotes;
        }

        /// <summary>
        /// Returns if string contains start ( and stop )
        /// </summary>
        /// <param name="InString">String to check</param>
        /// <returns>If string condition is met return true else false</returns>
        private static bool IsFunctionUsed(string InString)
        {
            char functionStart = '(';
            char functionStop = ')';
            bool foundStart = false;
            bool isStartAndStopSet = false;

            for (int i = 0; i < InString.Length; i++)
            {
                // This is true once any '(' has a later ')'. After that pair, further brackets are
                // ignored, and ")(" returns false.
                if (InString[i] == functionStart && isStartAndStopSet == false)
                {
                    foundStart = true;
                }
                else if (InString[i] == functionStop && foundStart == true)
                {
                    isStartAndStopSet = true;
                }
            }
            return foundStart && isStartAndStopSet;
        }

        /// <summary>
        /// Remove double quotes or spaces (Trim)
        /// </summary>
        /// <param name="Value">Value to operate on.</param>
        /// <returns>Value which was trimmed off quotes.</returns>
        public static string RemoveDoubleQuotes(string Value)
        {
            const char dQuote = '\"';
            string Result = string.Empty;
            if (Value.Length > 0)
                Result = Value.Trim().Trim(dQuote); // remove blanks and quotes, see http://msdn.microsoft.com/en-us/library/t97s7bs3(v=VS.90).aspx
            return Result;
        }
    }
}
