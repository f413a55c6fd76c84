/*
 * Wraps a path-call or action instruction as a sequence object whose ID is the wrapped
 * instruction's UniqueId, and can insert that instruction into a path procedure.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using DRAVEVIO.Robotics.RobotStudio.Stations;
    using DRAVEVIO.Robotics.RobotStudioArc.Common;
    
    public class ArcSequence : ArcProjectObject
    {
        /// <summary>
        /// Keeps the instruction given to the constructor for CreateSequenceInstruction, separate
        /// from the ProjectObject that SequenceInstruction reads.
        /// </summary>
        private RsInstruction m_inst;
        public ArcSequence(RsPathCallInstruction inst)
            : base(inst)
        {
            this.m_inst = inst;
        }

        public ArcSequence(RsActionInstruction inst)
            : base(inst)
        {
            this.m_inst = inst;
        }

        public RsInstruction SequenceInstruction
        {
            get
            {
                return this.ProjectObject as RsInstruction;
            }
        }

        public override string ID
        {
            get
            {
                return this.SequenceInstruction.UniqueId;
            }
        }

        /// <summary>
        /// Adds the kept instruction to pathProcedure. It is appended when the procedure is empty.
        /// Otherwise it is added relative to the first end instruction that Helper finds, or
        /// relative to the last instruction when there is none. Nothing happens when no instruction
        /// is kept.
        /// </summary>
        public void CreateSequenceInstruction(RsPathProcedure pathProcedure)
        {
            if (m_inst != null) 
            {
                if (pathProcedure.Instructions.Count == 0)
                {
                    pathProcedure.Instructions.Add(this.m_inst);
                }
                else
                {
                    RsInstruction tmpEndInstruction = Helper.GetFirstEndInstruction(pathProcedure);
                    if (tmpEndInstruction != null)
                    {
                        pathProcedure.Instructions.Add(m_inst, tmpEndInstruction);
                    }
                    else
                    {
                        pathProcedure.Instructions.Add(m_inst, pathProcedure.Instructions[(pathProcedure.Instructions.Count - 1)]);
                    }
                }
            }
        }
    }
}
