/*
 * Wraps an RsTask for the arc model, keeping its ArcProgram collection and parent controller. Its
 * helpers look up instruction descriptions and path procedures, generate numbered RAPID names, and
 * read part cycles stored as XML in a task attribute. They also track which data needs
 * synchronizing with a real controller, make the task active in the element browser, and find
 * matching action instructions in other tasks. ArcObjectsHandler fills Programs, and
 * GetAllLinkedTaskwithActionInstruction reads that model back.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using DRAVEVIO.Robotics.ProcessPac;
    using DRAVEVIO.Robotics.RobotStudio.Stations;
    using DRAVEVIO.Robotics.RobotStudio;
    using DRAVEVIO.Robotics.RobotStudio.Controllers;
    using DRAVEVIO.Robotics.RobotStudio.Environment;
    using DRAVEVIO.Robotics.RobotStudio.UI;

    using DRAVEVIO.Robotics.RobotStudioArc.Common;

    public class ArcTask : ArcProjectObject
    {
        /// <summary>
        /// Attribute key on the RsTask under which the XML for SavedPartCycles is stored.
        /// </summary>
        const string cKeyPartCyclesData = "KeyPartCyclesData";

        private readonly ArcProgramCollection m_programs = new ArcProgramCollection();

        /// <summary>
        /// Leaves ParentController null; only the two-argument constructor sets it.
        /// </summary>
        public ArcTask(RsTask task)
            : base(task)
        {
            this.Task = task;
        }

        public ArcTask(ArcController lgCon, RsTask task)
            : base(task)
        {
            this.Task = task;
            this.ParentController = lgCon;
        }

        public RsTask Task { get; private set; }

        public override string ID
        {
            get { return this.Task.UniqueId; }
        }

        public RsJointTarget JointTgt
        {
            get; set;
        }

        public ArcProgramCollection Programs
        {
            get { return this.m_programs; }

        }

        /// <summary>
        /// Returns the description only if the task knows the name and its description is an action
        /// instruction description; other kinds and unknown names give null, and so do exceptions,
        /// which are logged.
        /// </summary>
        public RsActionInstructionDescription FindActionInstructionDescription(string instName)
        {
            try
            {
                if (this.Task.InstructionDescriptions.Contains(instName))
                {
                    RsActionInstructionDescription tmpInst = this.Task.InstructionDescriptions[instName] as RsActionInstructionDescription;
                    if (tmpInst != null)
                    {
                        return tmpInst;
                    }
                }
            }
            catch (Exception exp)
            {
                Helper.ErrorLog(exp);
            }

            return null;
        }

        public ArcController ParentController { get; private set; }

        /// <summary>
        /// Builds baseName + seperator + (highest existing numeric suffix + stepRate). With "Seam",
        /// "_", stepRate 1 and existing names "Seam_3" and "SEAM_10", the prefix match ignores
        /// case, the maximum is 10 and the result is "Seam_11"; with no matches the result is
        /// "Seam_1". Invalid names are only logged, not rejected.
        /// </summary>
        public string GetValidRapidNameInModuleScope(string moduleName, string baseName, string seperator, int stepRate)
        {
            string validName = string.Empty;

            try
            {
                string tmpName = baseName + seperator;
                if (!this.Task.IsValidRapidNameInModuleScope(moduleName, tmpName))
                {
                    Helper.OutputLog(LogMessageSeverity.Error, "", tmpName + "is invalid rapid name");
                }

                int tmpNum = 0;
                char[] validDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

                foreach (RsDataDeclaration dataDec in this.Task.DataDeclarations)
                {
                    // Data declarations count only inside the given module, while the path
                    // procedure scan below does not filter by module.
                    if (dataDec.ModuleName == moduleName && dataDec.Name.StartsWith(tmpName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        string numericalPart = dataDec.Name.Remove(0, tmpName.Length);
                        // Trimming every trailing digit leaves nothing only when the suffix is all
                        // digits, so remainders such as "x2" or "2b" are skipped.
                        if (!string.IsNullOrEmpty(numericalPart) && numericalPart.TrimEnd(validDigits).Length == 0)
                        {
                            // A suffix too large for int makes Convert.ToInt32 throw; the catch
                            // logs it, and the method returns an empty string because validName is
                            // still unset.
                            int num = System.Convert.ToInt32(numericalPart);
                            if (num > tmpNum)
                            {
                                tmpNum = num;
                            }
                        }
                    }
                }

                foreach (RsPathProcedure procedurePath in this.Task.PathProcedures)
                {
                    if (procedurePath.Name.StartsWith(tmpName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        string numericalPart = procedurePath.Name.Remove(0, tmpName.Length);
                        if (!string.IsNullOrEmpty(numericalPart) && numericalPart.TrimEnd(validDigits).Length == 0)
                        {
                            int num = System.Convert.ToInt32(numericalPart);
                            if (num > tmpNum)
                            {
                                tmpNum = num;
                            }
                        }
                    }
                }

                validName = string.Format("{0}{1}", tmpName, tmpNum + stepRate);
                if (!this.Task.IsValidRapidNameInModuleScope(moduleName, validName))
                {
                    Helper.OutputLog(LogMessageSeverity.Error, "", validName + "is invalid rapid name");
                }
            }
            catch (Exception exp)
            {
                Helper.ErrorLog(exp);
            }

            return validName;
        }

        public PpPartCycles SavedPartCycles
        {
            get
            {
                try
                {
                    // The empty default sends a missing attribute into the null branch.
                    string XmlCycles = ObjAttributes.ReadString(this.Task, cKeyPartCyclesData, string.Empty);
                    if (XmlCycles != string.Empty)
                    {
                        System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(PpPartCycles));
                        return (PpPartCycles)deserializer.Deserialize((System.IO.TextReader)new System.IO.StringReader(XmlCycles));
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    // Any deserialization failure also yields null, so callers cannot tell
                    // malformed XML from having no saved data.
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the first procedure whose name matches exactly and case-sensitively, or null.
        /// </summary>
        public RsPathProcedure FindPathProcedure(string PathName)
        {
            if (this.Task.PathProcedures.Any(proc => proc.Name == PathName))
            {
                return this.Task.PathProcedures.FirstOrDefault(proc => proc.Name == PathName);
            }
            return null;
        }

        /// <summary>
        /// Outside real controller mode it returns true and leaves updatedData untouched. In real
        /// controller mode the key is the lowercased type followed by the lowercased name, so "num"
        /// and "Speed" give "numspeed". The first query for a key records true and returns true;
        /// later queries return whatever value is stored, which callers may have set to false.
        /// </summary>
        public bool NeedToSynchronizeData(string dataTypeName, string dataName, bool realControllerMode, Hashtable updatedData)
        {
            if (realControllerMode)
            {
                string checkData = dataTypeName.ToLower(System.Globalization.CultureInfo.InvariantCulture) + dataName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (updatedData.Contains(checkData))
                {
                    return (bool)updatedData[checkData];
                }
                else
                {
                    updatedData.Add(checkData, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Turns root auto-expansion off, makes this task the station's active task, refreshes the
        /// tree and turns auto-expansion back on. If the window's control is not an IObjectBrowser,
        /// the as cast gives null and the next line throws; every exception here is logged, not
        /// rethrown.
        /// </summary>
        public void SetActiveTask()
        {
            try
            {
                var objectBrowser = UIEnvironment.Windows["ElementBrowser"].Control as DRAVEVIOInternal.GUISupport.IObjectBrowser;
                WpfTreeView tv = objectBrowser.TreeView;
                objectBrowser.TreeView.TreeModel.ExpandRootNodes = false;
                StationHelper.GetStation().ActiveTask = this.Task;
                tv.Refresh(false);
                objectBrowser.TreeView.TreeModel.ExpandRootNodes = true;
            }
            catch (Exception exp)
            {
                Helper.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Maps each other task, compared by Name, to an action instruction in its arc model whose
        /// Name equals the dragged instruction's DisplayName.
        /// </summary>
        public static Dictionary<ArcTask, ArcProjectObject> GetAllLinkedTaskwithActionInstruction(RsTask currentTask, ArcTaskCollection tasks, RsInstruction draggedInst)
        {
            Dictionary<ArcTask, ArcProjectObject> result = new Dictionary<ArcTask, ArcProjectObject>();
            foreach (ArcTask tsk in tasks)
            {
                if (tsk.Name == currentTask.Name)
                {
                    continue;
                }

                // Cast<ArcProcessSection> expects every path element to be a section; any other
                // element type throws InvalidCastException, which is not caught here.
                var query = from program in tsk.Programs.Cast<ArcProgram>()
                            from path in program.PathCollection.Cast<ArcPath>()
                            from pathElement in path.PathElements.Cast<ArcProcessSection>()
                            from inst in pathElement.ArcStrokeContents

                            where
                            inst is ArcActionInstruction
                            && inst.Name == draggedInst.DisplayName
                            select inst;

                foreach (var item in query)
                {
                    try
                    {
                        // Dictionary.Add throws on a second match in the same task, so only the
                        // first match is kept and the duplicate is reported as a warning.
                        result.Add(tsk, item);
                    }
                    catch (Exception)
                    {
                        Helper.OutputLog(LogMessageSeverity.Warning, Properties.TextResources.DUPLICATED_SYNC_IDS_FOUND + " " + tsk.Name);
                    }
                }
            }

            return result;
        }
    }
}
