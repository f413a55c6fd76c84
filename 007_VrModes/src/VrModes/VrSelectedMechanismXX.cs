/*
 * Shared static state for choosing a mechanism: a list of names, a matching list of names cut to
 * 20 characters, and an index into both. Callers set the index, read the selected name, and use
 * Updated to notice and acknowledge index changes.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    using System.Collections.Generic;

    public static class VrSelectedMechanismXX
    {
        public static int MechNamesListIndex { get; set; } = 0;

        //
        // Summary:
        //     This flag shows if MechNamesListIndex has been updated
        public static bool Updated
        {
            get
            {
                // Starts out true, because the last seen index begins at -1.
                return !(VrSelectedMechanismXX._MechNamesListIndexLast == VrSelectedMechanismXX.MechNamesListIndex);
            }
            set
            {
                // Setting true forces a reported change; setting false records the current index
                // as seen.
                if (value)
                {
                    VrSelectedMechanismXX._MechNamesListIndexLast = -1;
                    return;
                }

                VrSelectedMechanismXX._MechNamesListIndexLast = VrSelectedMechanismXX.MechNamesListIndex;
            }
        }

        public static List<string> MechNames = new List<string>();

        public static List<string> ShortMechNames = new List<string>();

        public static string GeSelectedtMechName()
        {
            return MechNames[MechNamesListIndex];
        }

        public static string GeSelectedtShortMechName()
        {
            // Call UpdateShortMechNames after changing MechNames, or the index may miss.
            return ShortMechNames[MechNamesListIndex];
        }

        public static void UpdateShortMechNames()
        {
            int lengthLimit = 20;
            ShortMechNames.Clear();
            for (int i = 0; i < MechNames.Count; i++)
            {
                // For example, a 25-character name keeps only its first 20 characters.
                if (MechNames[i].Length > lengthLimit)
                {
                    ShortMechNames.Add(MechNames[i].Substring(0, lengthLimit));
                }
                else
                {
                    ShortMechNames.Add(MechNames[i]);
                }
            }
        }

        private static int _MechNamesListIndexLast = -1;
    }
}
