/*
 * Wraps a RobotStudio ProjectObject as a base business object, copying its display name into Name
 * when built from one; ToString returns Name, and ID, Name and ErrorCode are overridable fields
 * with no change notification.
 */
using System;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public abstract class ArcProjectObject
    {
        public override string ToString()
        {
            return Name;
        }

        private ProjectObject _projectObject = null;

        public ProjectObject ProjectObject
        {
            get { return _projectObject; }
        }

        protected string m_ID = String.Empty;
        public virtual string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        protected ErrorCodes m_ErrorCode;
        /// <summary>
        /// po must not be null because DisplayName is read at once; Name is copied only here, so
        /// later renames of po are not reflected.
        /// </summary>
        protected ArcProjectObject(ProjectObject po)
        {
            _projectObject = po;
            Name = po.DisplayName;
        }

        /// <summary>
        /// Leaves ProjectObject null and Name empty until set.
        /// </summary>
        public ArcProjectObject()
        {


        }

        /// <summary>
        /// Name. NB. Property Changed Event not triggered 
        ///
        /// </summary>
        protected string m_Name = String.Empty;
        public virtual string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                }
            }
        }
        public virtual ErrorCodes ErrorCode
        {
            get { return m_ErrorCode; }
            set
            {
                if (m_ErrorCode != value)
                {
                    m_ErrorCode = value;
                }
            }
        }
    }
}
