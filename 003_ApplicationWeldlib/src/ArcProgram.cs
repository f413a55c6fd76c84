/*
 * Represents one program (module) of an ArcTask and owns the ArcPath wrappers for its path
 * procedures. Creating a path stamps the program name as the procedure's module name, and one
 * overload also adds the new procedure to the task and makes it active. A static helper reads a
 * module name from a program file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System.Globalization;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public class ArcProgram : ArcProjectObject
    {
        private ArcTask m_task;
        private ArcPathCollection pathCollection;
        private string m_workpiece;
        /// <summary>
        /// ArcPathCollection
        /// </summary>
        public ArcPathCollection PathCollection
        {
            get
            {
                return pathCollection;
            }
        }

        /// <summary>
        /// Gets the task this program belongs to
        /// </summary>
        public ArcTask Task
        {
            get
            {
                return m_task;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ArcProgram(ArcTask task, string programName)
        {
            pathCollection = new ArcPathCollection();
            Name = programName;
            m_task = task;
            // A fresh GUID per instance gives each program an ID that does not depend on its name.
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Name of the workpiece
        /// </summary>
        public string Workpiece
        {
            get
            {
                return m_workpiece;
            }
            set
            {
                m_workpiece = value;
            }
        }

        /// <summary>
        /// Create ArcPath
        /// </summary>
        /// <param name="proc">procedure</param>
        public void CreateArcPath(RsPathProcedure proc)
        {
            // Wraps an existing procedure and sets its module name to this program, but does not
            // add it to the task's procedures.
            ArcPath arcPath = new ArcPath(this, proc);
            proc.ModuleName = this.Name;
            pathCollection.Add(arcPath);
        }

        /// <summary>
        /// Delete Targets
        /// </summary>
        public void DeletTargets()
        {
            this.pathCollection.DeleteTargets();
        }

        /// <summary>
        /// Create ArcPath
        /// </summary>
        /// <param name="procedureName">Procedure Name</param>
        /// <returns></returns>
        public ArcPath CreateArcPath(string procedureName)
        {
            RsPathProcedure proc = new RsPathProcedure(procedureName);
            proc.ModuleName = this.Name;
            ArcPath arcPath = new ArcPath(this, proc);
            // The new procedure is added to the task and made active, so later edits on the active
            // procedure act on it.
            this.Task.Task.PathProcedures.Add(proc);
            this.Task.Task.ActivePathProcedure = proc;
            pathCollection.Add(arcPath);
            return arcPath;
        }

        /// <summary>
        /// Removes pm procedures from program
        /// </summary>
        public void DeleteAllProcedures()
        {
            // Only the procedures leave the task; the ArcPath entries stay in PathCollection.
            foreach (ArcPath weldPath in PathCollection)
            {
                if (Task.Task.PathProcedures.Contains(weldPath.Path))
                {
                    Task.Task.PathProcedures.Remove(weldPath.Path);
                }
            }
        }

        public static string GetModuleNameFromFile(string modulePath)
        {
            string moduleName = null;
            
            try
            {
                // Reads the file with a fixed code page and returns the word after the first
                // space-separated MODULE token, on the first line that contains MODULE in any
                // case, so 'MODULE m5' gives 'm5' and two spaces after MODULE give an empty
                // string; if that line has MODULE only inside a longer word, the result is null,
                // and I/O errors are logged and return null.
                using (StreamReader sr = new StreamReader(modulePath, Encoding.GetEncoding(1252)))
                {
                    // Read lines until the module declaration is found.
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.ToUpper(CultureInfo.InvariantCulture).Contains("MODULE"))
                        {
                            moduleName = line.Split(' ').ToList().SkipWhile(word => !word.ToUpper(CultureInfo.InvariantCulture).Equals("MODULE")).Skip(1).FirstOrDefault();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            return moduleName;
        }
    }
}
