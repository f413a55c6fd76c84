/*
 * Finds an instruction's neighbours in its enclosing path procedure. Each navigation method first
 * gets the instruction's index through GetPathInstructionIndex, which asks the parent
 * RsPathProcedure, then looks up an earlier or later instruction by that index.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class RsInstructionPPExtensions
    {
        /// <summary>
        /// The move index returned through the out parameter is discarded. The result is whatever
        /// RsPathProcedure.GetPriorMoveInstruction finds before this instruction's index.
        /// </summary>
        public static RsMoveInstruction GetPriorMoveInstruction(this RsInstruction instr)
        {
            int index = instr.GetPathInstructionIndex();

            RsPathProcedure path = instr.GetInternalParentOfType<RsPathProcedure>();
            int move_motion_index_not = 0;

            return path.GetPriorMoveInstruction(index, out move_motion_index_not);

        }

        public static RsMoveInstruction GetNextMoveInstruction(this RsInstruction instr)
        {
            int index = instr.GetPathInstructionIndex();

            RsPathProcedure path = instr.GetInternalParentOfType<RsPathProcedure>();

            return path.GetNextMoveInstruction(index);
        }

        /// <summary>
        /// Returns null for the first instruction of the path. Otherwise it returns the instruction
        /// directly before, whether or not that is a move.
        /// </summary>
        public static RsInstruction GetPriorInstruction(this RsInstruction instr)
        {
            int index = instr.GetPathInstructionIndex();

            if (index > 0)
            {
                RsPathProcedure path = instr.GetInternalParentOfType<RsPathProcedure>();

                return path.Instructions[index - 1];
            }
            else 
                return null;
        }

        /// <summary>
        /// The parent path procedure is used without a null check, so the instruction must sit
        /// inside an RsPathProcedure. All other methods here depend on this.
        /// </summary>
        public static int GetPathInstructionIndex(this RsInstruction instr)
        {
            return  instr.GetInternalParentOfType<RsPathProcedure>().GetPathInstructionIndex(instr);
        }
    }
}
