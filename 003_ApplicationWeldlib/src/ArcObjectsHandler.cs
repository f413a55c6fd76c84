/*
 * Rebuilds the program, path and section model of every task in the current ArcStation from each
 * task's path procedures. InitializeArcObjects groups a task's procedures into one ArcProgram per
 * module name, wraps each procedure in an ArcPath and passes it to CreateArcStrokeObjects. That
 * method cuts the instruction list into seam sections, each running from an Approach move to the
 * next Depart move, and support sections for the instructions around them. CreateProcessSection
 * then turns every instruction in a section into a move, action or sequence object.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System.Linq;

    using DRAVEVIO.Robotics.RobotStudio.Stations;
    using DRAVEVIO.Robotics.ProcessPac;

    using DRAVEVIO.Robotics.RobotStudioArc.Common;

    public class ArcObjectsHandler
    {
        private ArcController currentController;

        public void InitializeArcObjects()
        {
            // return if station is null.
            if (ArcStation.Instance == null)
            {
                // With no station instance there are no controllers to walk, so nothing is built.
                return;
            }

            foreach (ArcController currentEntrySet in ArcStation.Instance.Controllers)
            {
                this.currentController = currentEntrySet;
                foreach (ArcTask task in currentEntrySet.Tasks)
                {
                    // Programs are cleared first so that a repeated call rebuilds the model
                    // instead of adding duplicate programs.
                    task.Programs.Clear();
                    foreach (RsPathProcedure pathProcedure in task.Task.PathProcedures)
                    {
                            ArcProgram tmpArcProgram;
                            ArcPath tmpNewPath;
                            // Procedures that share a ModuleName become paths in the same
                            // ArcProgram; the first procedure of a module creates that program.
                            if (!this.CheckIfProgramExists(pathProcedure.ModuleName, task, out tmpArcProgram))
                            {
                                ArcProgram newProgram = new ArcProgram(task, pathProcedure.ModuleName);
                                tmpNewPath = new ArcPath(newProgram, pathProcedure);
                                newProgram.PathCollection.Add(tmpNewPath);
                                task.Programs.Add(newProgram);
                            }
                            else
                            {
                                tmpNewPath = new ArcPath(tmpArcProgram, pathProcedure);
                                tmpArcProgram.PathCollection.Add(tmpNewPath);
                            }

                            this.CreateArcStrokeObjects(tmpNewPath);
                    }
                }
            }
        }

        /// <summary>
        /// Matches names exactly and case-sensitively and takes the first hit; program is null when
        /// there is none.
        /// </summary>
        private bool CheckIfProgramExists(string programName, ArcTask task, out ArcProgram program)
        {
            program = task.Programs.FirstOrDefault(item => item.Name.Equals(programName));
            return program != null;
        }

        /// <summary>
        /// Returns the index of the first Approach move at or after inst, counting inst itself, or
        /// -1 when none follows; FindNextDepart does the same for Depart moves.
        /// </summary>
        public int FindNextApproach(RsPathProcedure path, RsInstruction inst)
        {
            for (int i = path.Instructions.IndexOf(inst); i < path.Instructions.Count; i++)
            {
                RsMoveInstruction mInst = path.Instructions[i] as RsMoveInstruction;
                if (mInst != null && mInst.GetInstructionType() == PpInstructionType.Approach)
                {
                    return path.Instructions.IndexOf(mInst);
                }
            }

            return -1;
        }

        public int FindNextDepart(RsPathProcedure path, RsInstruction inst)
        {
            for (int i = path.Instructions.IndexOf(inst); i < path.Instructions.Count; i++)
            {
                RsMoveInstruction mInst = path.Instructions[i] as RsMoveInstruction;
                if (mInst != null && mInst.GetInstructionType() == PpInstructionType.Depart)
                {
                    return path.Instructions.IndexOf(mInst);
                }
            }

            return -1;
        }

        /// <summary>
        /// Splits the instructions into consecutive sections that cover each index once. For
        /// [MoveJ, Approach, ArcL, Depart, MoveJ]: at i=0 the approach lies ahead, so
        /// SupportInstruction_1 covers 0..0; at i=1 the instruction is the approach, so 1..3 become
        /// a seam section named from SeamName or ArcSection_2; at i=4 no approach follows, so
        /// SupportInstruction_3 covers 4..4.
        /// </summary>
        public void CreateArcStrokeObjects(ArcPath arcPath)
        {
            RsPathProcedure rsProcedure = arcPath.Path;
            ArcProcessSection tmpArcProcessSection;

            // One counter numbers both kinds of section, so their suffixes interleave, as in
            // ArcSection_2 between SupportInstruction_1 and SupportInstruction_3.
            int sectionCount = 1;

            if (rsProcedure.Instructions.Count > 0)
            {
                for (int i = 0; i < rsProcedure.Instructions.Count; i++)
                {
                    RsInstruction currentInst = rsProcedure.Instructions[i];

                    int approach = this.FindNextApproach(rsProcedure, currentInst);
                    int depart = this.FindNextDepart(rsProcedure, currentInst);

                    // weld seam contents are found
                    if (approach != -1 && depart != -1 && rsProcedure.Instructions.IndexOf(currentInst) == approach)
                    {
                        // The seam name comes from the first SeamName argument found between
                        // approach and depart; if there is none, the name is ArcSection_ plus the
                        // counter.
                        string seamName = this.FindSeamName(rsProcedure, approach, depart);
                        if (seamName != string.Empty)
                        {
                            tmpArcProcessSection = new ArcProcessSection(arcPath, seamName);
                        }
                        else
                        {
                            tmpArcProcessSection = new ArcProcessSection(arcPath, "ArcSection_" + sectionCount.ToString());
                        }

                        CreateProcessSection(arcPath, rsProcedure, approach, depart, ref tmpArcProcessSection);
                        arcPath.PathElements.Add(tmpArcProcessSection);
                        
                        // Setting i to depart makes the loop's increment resume right after the
                        // seam.
                        i = depart;
                        sectionCount++;
                    }
                    else if (approach != -1 && depart != -1)
                    {
                        // The current instruction comes before the next approach, so everything up
                        // to just before the approach becomes a support section; i = approach - 1
                        // makes the next iteration start at the approach itself.
                        tmpArcProcessSection = new ArcProcessSection(arcPath, "SupportInstruction_" + sectionCount.ToString());

                        CreateProcessSection(arcPath, rsProcedure, i, approach - 1, ref tmpArcProcessSection);
                        arcPath.PathElements.Add(tmpArcProcessSection);

                        i = approach - 1;
                        sectionCount++;
                    }
                    else
                    {
                        // Reached when no Approach or no Depart follows, so the rest of the list
                        // becomes one support section and the loop ends.
                        tmpArcProcessSection = new ArcProcessSection(arcPath, "SupportInstruction_" + sectionCount.ToString());

                        CreateProcessSection(arcPath, rsProcedure, i, rsProcedure.Instructions.Count - 1, ref tmpArcProcessSection);
                        
                        arcPath.PathElements.Add(tmpArcProcessSection);

                        i = rsProcedure.Instructions.Count - 1;
                        sectionCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Scans approach to depart inclusive and returns the first SeamName argument value; a null
        /// lookup means the instruction lacks that argument, and an empty string is returned when
        /// no instruction has it.
        /// </summary>
        private string FindSeamName(RsPathProcedure rsProcedure, int approach, int depart)
        {
            for (int currentIndex = approach; currentIndex <= depart; currentIndex++)
            {
                RsInstruction rsInstuction = rsProcedure.Instructions[currentIndex];
                if (rsInstuction.InstructionArguments["SeamName"] != null)
                {
                    return rsInstuction.InstructionArguments["SeamName"].Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts each instruction in the inclusive index range into a stroke object appended to
        /// the section; approach and depart are only range bounds, so support sections pass other
        /// indices.
        /// </summary>
        private static void CreateProcessSection(ArcPath arcPath, RsPathProcedure rsProcedure, int approach, int depart, ref ArcProcessSection arcProcessSection)
        {
            for (int currentIndex = approach; currentIndex <= depart; currentIndex++)
            {
                RsInstruction rsInstruction = rsProcedure.Instructions[currentIndex];
                if (rsInstruction is RsMoveInstruction)
                {
                    ArcMoveInstruction arcMoveInstruction;
                    // Only these three exact names are typed ArcL; every other move instruction is
                    // typed Move.
                    if (rsInstruction.Name.Equals("ArcL") || rsInstruction.Name.Equals("ArcLStart") || rsInstruction.Name.Equals("ArcLEnd"))
                    {
                        arcMoveInstruction = new ArcMoveInstruction(rsInstruction as RsMoveInstruction, MoveInstructionType.ArcL, arcPath);
                    }
                    else
                    {
                        arcMoveInstruction = new ArcMoveInstruction(rsInstruction as RsMoveInstruction, MoveInstructionType.Move, arcPath);
                    }

                    arcProcessSection.ArcStrokeContents.Add(arcMoveInstruction);
                }
                else if (rsInstruction is RsActionInstruction)
                {
                    // Action instructions without arguments are wrapped as sequences, and those
                    // with arguments as ArcActionInstruction.
                    if (rsInstruction.InstructionArguments.Count == 0)
                    {
                        ArcSequence arcSequence = new ArcSequence(rsInstruction as RsActionInstruction);
                        arcProcessSection.ArcStrokeContents.Add(arcSequence);
                    }
                    else
                    {
                        ArcActionInstruction arcActionInstruction = new ArcActionInstruction(rsInstruction as RsActionInstruction, arcPath);
                        arcProcessSection.ArcStrokeContents.Add(arcActionInstruction);
                    }
                }
                else if (rsInstruction is RsPathCallInstruction)
                {
                    // Path calls become sequences; instructions that match none of the three
                    // branches are not added to the section.
                    ArcSequence arcSequence = new ArcSequence(rsInstruction as RsPathCallInstruction);
                    arcProcessSection.ArcStrokeContents.Add(arcSequence);
                }
            }
        }
    }
}
