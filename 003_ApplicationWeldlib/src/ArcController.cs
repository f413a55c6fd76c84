using System;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.Controllers;
using System.Collections.ObjectModel;
using DRAVEVIO.Robotics.Controllers.RapidDomain;


namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Class ArcController, a wrapper class for Irc5Controller.
    /// </summary>

    public class ArcController : ArcProjectObject
    {
        // Declaration for class
        #region Declaration_Class
        /// <summary>
        /// Irc5 Controller
        /// </summary>
        private RsIrc5Controller m_irc5Controller;
        /// <summary>
        /// Virtual Controller, the real controller in RobotStudio
        /// </summary>
        private DRAVEVIO.Robotics.Controllers.Controller m_VirtualController;
        /// <summary>
        /// Arc Task Collection
        /// </summary>
        private ArcTaskCollection m_tasks = new ArcTaskCollection();

        #endregion

        /// <summary>
        /// Constructor method for the ArcController class
        /// </summary>
        /// <param name="con"></param>
        public ArcController(RsIrc5Controller con)
            : base(con)
        {
            m_irc5Controller = con;
            Name = con.Name;
            ID = con.UniqueId;
            CreateLgTasks();
        }

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                if (m_irc5Controller != null)
                {
                    return m_irc5Controller.DisplayName;
                }
                return string.Empty;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Gets the tasks of this arc controller
        /// </summary>
        public ArcTaskCollection Tasks
        {
            get { return m_tasks; }
        }

        /// <summary>
        /// Gets or sets the irc5Controller attribute
        /// </summary>
        public RsIrc5Controller Irc5Controller
        {
            get { return m_irc5Controller; }
            set
            {
                if (m_irc5Controller != value)
                {
                    m_irc5Controller = value;
                }
            }
        }

        /// <summary>
        /// Get the virtual controller of this Arc controller
        /// </summary>
        public DRAVEVIO.Robotics.Controllers.Controller VirtualController
        {
            get
            {
                if (m_VirtualController == null && m_irc5Controller != null)
                {
                    m_VirtualController = ControllerOperation.GetController(new Guid(m_irc5Controller.SystemId));
                }
                return m_VirtualController;
            }
        }

        public bool CheckControllerComplete(string optionName)
        {
            return ControllerOperation.CheckControllerComplete(VirtualController, optionName);
        }

        /// <summary>
        /// Method for adding controller's tasks
        /// </summary>
        public void CreateLgTasks()
        {
            foreach (RsTask myTask in m_irc5Controller.Tasks)
            {
                if (myTask.IsMotionTask)
                {
                    m_tasks.Add(new ArcTask(this, myTask));
                }
            }
        }

        public SystemState GetControllerState()
        {
            return Irc5Controller.SystemState;
        }
    }
}
