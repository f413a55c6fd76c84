/*
 * Static selection state for work object data names: full names, trimmed 15-character display
 * names and the chosen index. Init matches SelectedName exactly and case-sensitively, falling back
 * to the last entry. It then records that index so Updated reads false. A later SetListIndexByName
 * to a different name, a direct index write, or setting Updated to true makes Updated read true.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    public static class VrWorkObjectDataSelector
    {
        public static List<string> Names = new List<string>();
        public static List<string> DisplayNames = new List<string>();
        public static int NamesListIndex { get; set; } = 0;
        static int _NamesListIndexLast = -1;


        public static string GetSelectedtName()
        {
            return Names[NamesListIndex];
        }


        public static string GetSelectedtDisplayName()
        {
            return DisplayNames[NamesListIndex];
        }


        /// <summary>
        /// Names not in the list are ignored. For duplicates IndexOf picks the first, while Init
        /// picks the last.
        /// </summary>
        public static void SetListIndexByName(string Name)
        {
            if (Names.Contains(Name))
            {
                NamesListIndex = Names.IndexOf(Name);
            }
        }

        public static bool Updated
        {
            get
            {
                return !(_NamesListIndexLast == NamesListIndex);
            }
            set
            {
                if (value)
                {
                    _NamesListIndexLast = -1;
                }
                else
                {
                    _NamesListIndexLast = NamesListIndex;
                }
            }
        }

        public static void Init(List<string> NameList, string SelectedName)
        {
            Names = NameList;
            DisplayNames.Clear();
            // Starting at -1 lets the check below tell whether any name matched.
            NamesListIndex = -1;

            for (int i = 0; i < Names.Count; i++)
            {
                if (Names[i].Length > 15)
                {
                    DisplayNames.Add(Names[i].Substring(0, 15).Trim());
                }
                else
                {
                    DisplayNames.Add(Names[i].Trim());
                }

                if (Names[i] == SelectedName)
                {
                    NamesListIndex = DisplayNames.Count - 1;
                }
            }

            if (NamesListIndex >= DisplayNames.Count || NamesListIndex == -1)
            {
                NamesListIndex = DisplayNames.Count - 1;
            }

            // Recording the index here is what makes Updated read false right after Init.
            _NamesListIndexLast = NamesListIndex;
        }
    }
}
