/*
 * Groups the instructions of one weld or weave section of an ArcPath and edits their targets. The
 * contents are wrapper objects kept in order. AlignArcStroke uses the first and last move ToPoints
 * to build one shared orientation for all the section's move targets. The flip, rotate and delete
 * methods forward to each move instruction and ignore action instructions.
 * RemoveInstructionsFromRS deletes the underlying instructions from whichever procedure is
 * currently active in the station.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Process section is unified both weld- and weave section, since both are
    /// composted by arc stroker. This class is inherited from ArcProjectObject,
    /// since collections need name and id properties.
    /// </summary>
    public class ArcProcessSection : ArcProjectObject
    {
        #region data members

        private bool isArcStroke;
        private ArcPath m_path;
        /// <summary>
        /// Mixed move and action wrappers in program order; AlignArcStroke depends on that order
        /// for its first and last points.
        /// </summary>
        private List<ArcProjectObject> arcStrokeContents;
        #endregion

        #region properties
        public bool IsArcStroke
        {
            get
            {
                return isArcStroke;
            }
        }
        public List<ArcProjectObject> ArcStrokeContents
        {
            get
            {
                return arcStrokeContents;
            }
        }
        public bool IsHidden { get; set; }

        public ArcPath Path
        {
            get
            {
                return m_path;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Construcor class for ArcPaths
        /// </summary>
        /// <param name="path">ArcPath parent.</param>
        /// <param name="name">Name of process section.</param>
        public ArcProcessSection(ArcPath path, string name)
        {
            arcStrokeContents = new List<ArcProjectObject>();
            m_path = path;
            Name = name;
            // Each section gets a fresh GUID, so two sections with the same name are still told
            // apart by ID.
            ID = Guid.NewGuid().ToString();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Aligns arc stroke by reorinting targets.
        /// </summary>
        public void AlignArcStroke()
        {
            List<RsTarget> arcStrokeTargets = new List<RsTarget>();

            foreach (ArcProjectObject projectObject in this.ArcStrokeContents)
            {
                if (projectObject is ArcMoveInstruction)
                {
                    ArcMoveInstruction moveInstruction = projectObject as ArcMoveInstruction;
                    arcStrokeTargets.Add(moveInstruction.ToPoint);
                }
            }

            if (arcStrokeTargets.Count == 0)
            {
                return;
            }

            {
                // The weld direction runs from the first to the last ToPoint, the tool Z of the
                // first target is reused for all targets, and Y completes the frame; for a first
                // point at (0,0,0) with Z (0,0,-1) and a last point at (100,0,0), X is (1,0,0) and
                // Y is (0,1,0).
                RsTarget lastPoint = arcStrokeTargets[arcStrokeTargets.Count - 1];
                RsTarget firstPoint = arcStrokeTargets[0];
                Vector3 lastPointPosition = lastPoint.Transform.GlobalMatrix.Translation;
                Vector3 firstPointPosition = firstPoint.Transform.GlobalMatrix.Translation;
                Vector3 refPoint = new Vector3(firstPoint.Transform.GlobalMatrix.z.x, firstPoint.Transform.GlobalMatrix.z.y, firstPoint.Transform.GlobalMatrix.z.z);

                // The vectors along local axis
                Vector3 XAxis_gbl = lastPointPosition.Subtract(firstPointPosition);
                XAxis_gbl.Normalize();
                Vector3 YAxis_gbl = XAxis_gbl.Cross(refPoint);
                YAxis_gbl.Normalize();

                // transformation matrix is calcaulted from the localframe to global frame.
                foreach (RsTarget target in arcStrokeTargets)
                {
                    Matrix4 globalMatrix = target.WorkObject.ObjectFrame.GlobalMatrix;
                    // The new frame's x column is YAxis_gbl and its y column is the weld
                    // direction, and every target keeps its own position.
                    Matrix4 targetMatrix = new Matrix4(YAxis_gbl, XAxis_gbl, refPoint, target.Transform.GlobalMatrix.Translation);

                    // Converts the global frame into the target's work-object coordinates, by
                    // multiplying with the inverted work-object frame, before storing it in
                    // RobTarget.Frame.
                    globalMatrix.InvertRigid();
                    target.RobTarget.Frame.Matrix = globalMatrix * targetMatrix;
                }
            }
        }

        /// <summary>
        /// Remove programming instructions from station.
        /// </summary>
        public void RemoveInstructionsFromRS()
        {
            // Removes from the active procedure of the station's active task, not from m_path, so
            // the owning procedure has to be active (see ArcPath.SetActiveProcedure) for the
            // removal to reach these instructions.
            foreach (ArcProjectObject projectObject in this.ArcStrokeContents)
            {
                RsInstruction instruction = null;
                if (projectObject is ArcMoveInstruction)
                {
                    instruction = (projectObject as ArcMoveInstruction).MoveInstruction;
                }
                else if (projectObject is ArcActionInstruction)
                {
                    instruction = (projectObject as ArcActionInstruction).ActionInstruction;
                }
                ArcStation.Instance.Station.ActiveTask.ActivePathProcedure.Instructions.Remove(instruction);
            }
        }

        /// <summary>
        /// Only move instructions are turned; action instructions in the contents are skipped, as
        /// in the rotate and delete methods below.
        /// </summary>
        public void Flip180()
        {
            foreach (ArcProjectObject projectObject in this.ArcStrokeContents)
            {
                if (projectObject is ArcMoveInstruction)
                {
                    (projectObject as ArcMoveInstruction).Flip180();
                }
            }
        }

        public void RotateClockwise()
        {
            foreach (ArcProjectObject projectObject in this.ArcStrokeContents)
            {
                if (projectObject is ArcMoveInstruction)
                {
                    (projectObject as ArcMoveInstruction).RotateClockwise();
                }
            }
        }

        public void RotateCounterClockwise()
        {
            foreach (ArcProjectObject projectObject in this.ArcStrokeContents)
            {
                if (projectObject is ArcMoveInstruction)
                {
                    (projectObject as ArcMoveInstruction).RotateCounterClockwise();
                }
            }
        }

        public void DeleteTargets()
        {
            foreach (ArcProjectObject projectObject in this.ArcStrokeContents)
            {
                if (projectObject is ArcMoveInstruction)
                {
                    (projectObject as ArcMoveInstruction).DeleteTarget();
                }
            }
        }
        #endregion
    }
}
