using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public class ArcProgramCollection : BaseObjectCollection<ArcProgram>
    {
        private int m_programNumber;
        private const int defaultProgramNumber = 4;
        /// <summary>
        /// default contructor
        /// </summary>
        public ArcProgramCollection()
            : base()
        {
        }

        /// <summary>
        /// Indexer to find an ArcProgram based on ID.
        /// </summary>
        /// <param name="id">unique ID</param>
        /// <returns>An instance of ArcProgram if found otherwise null.</returns>
        public new ArcProgram this[string id]
        {
            get
            {
                return GetBaseObjectByID(id) as ArcProgram;
            }
        }

        /// <summary>
        /// Recomputed from the current program names on every read, so it follows added or renamed
        /// programs.
        /// </summary>
        public int ProgramNumber
        {
            get
            {
                Dictionary<int, string> existingNames = ReadFromArcObjects();
                GetProgramNumber(existingNames);
                return m_programNumber;
            }
        }

        /// <summary>
        /// Result is the number from the last name made of a lowercase "m" plus digits, otherwise
        /// 4. For example, names "m7", "weld", "m12" give 12, and "a", "b" give 4. The Count + 1
        /// value is always replaced inside the loop.
        /// </summary>
        private void GetProgramNumber(Dictionary<int, string> existingProgramNames)
        {
            bool containsm = false;
            if (existingProgramNames.Count > 0)
            {
                m_programNumber = existingProgramNames.Count + 1;
                for (int i = 0; i < existingProgramNames.Count; i++)
                {
                    //Gets the name
                    string name = existingProgramNames[i].ToString();
                    if (Regex.Match(name, "^[m][0-9]+$").Success && name.Length >= 1)
                    {
                        //Starts with m
                        //Gets the number from the name and sets the program number to it
                        m_programNumber = Convert.ToInt32(name.Substring(1));
                        containsm = true;
                    }
                    // After the first match, containsm stays true, so later non-matching names
                    // cannot reset the number to the default.
                    if (!containsm)
                    {
                        m_programNumber = defaultProgramNumber;
                    }
                }
            }
            else
            {
                m_programNumber = defaultProgramNumber;
            }
        }

        /// <summary>
        /// Read from arc objects
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, string> ReadFromArcObjects()
        {
            //Dictionary to store all existing programNames
            Dictionary<int, string> existingProgramNames = new Dictionary<int, string>();
            //Integer to store the number the programNames are stored - start at 0
            int storageNumber = 0;

            // Keys run from 0 to Count - 1 in enumeration order, which the index loop in
            // GetProgramNumber relies on.
            foreach (ArcProgram program in this)
            {
                existingProgramNames.Add(storageNumber, program.Name);
                storageNumber++;
            }
            return existingProgramNames;
        }

        /// <summary>
        /// Delete targets
        /// </summary>
        public void DeleteTargets()
        {
            foreach (var item in this)
            {
                item.DeletTargets();
            }
        }
    }
}
