using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
	/// <summary>
	/// Arc station information.
	/// </summary>
	public class ArcStation : ArcProjectObject
	{
		#region Private member variables
		/// <summary>
		/// Cached single instance shared by all callers; Dispose and InitializeArcStation are the
		/// only other places that reset or replace it.
		/// </summary>
		private static ArcStation m_station;
		private Station stn;
		private readonly ArcControllerCollection m_controllers = new ArcControllerCollection();

		private List<ControllerMappingInfo> controllerCollection;

		private Dictionary<string, RsMoveInstruction> _lastExecutedInstructions;

		#endregion Private member variables
		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="stn"></param>
		private ArcStation(Station stn) : base(stn)
		{
			this.stn = stn;
			InitSettings();
			ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
		}

		public static ArcStation Instance
		{
			get
			{
				if (m_station == null)
				{
					// When the active project is not a Station, nothing is cached and null is
					// returned, so a later access tries again.
					if (Project.ActiveProject is Station station)
					{
						m_station = new ArcStation(station);
					}
				}
				return m_station;
			}
		}

		public ArcController ActiveController
        {
			get
			{
				// Null when no controller owns the active task, or when ActiveTask itself resolves
				// to null.
				return Controllers.Where(controller => controller.Tasks.Contains(ActiveTask)).FirstOrDefault();
            }
        }

		/// <summary>
		/// The current collection of Controller objects
		/// </summary>
		public ArcControllerCollection Controllers
		{
			get
			{
				return m_controllers;
			}
		}

		/// <summary>
		/// Holds the mapping between ArcController and RsController
		/// </summary>
		public List<ControllerMappingInfo> ControllerCollection
		{
			get
			{
				// Created on first read, so the getter never returns null, even after null is
				// assigned through the setter.
				if (controllerCollection == null)
					controllerCollection = new List<ControllerMappingInfo>();

				return controllerCollection;
			}
			set
			{
				controllerCollection = value;
			}
		}

		/// <summary>
		/// Holds the last executed move instruction for a task
		/// </summary>
		public Dictionary<string, RsMoveInstruction> LastExecutedInstructions
		{
			get
			{
				// Created on first read, so the getter never returns null, even after null is
				// assigned through the setter.
				return _lastExecutedInstructions ?? (_lastExecutedInstructions = new Dictionary<string, RsMoveInstruction>());
			}
			set
			{
				_lastExecutedInstructions = value;
			}
		}

		/// <summary>
		/// Retrieves the last executed move instruction for the Task
		/// </summary>
		/// <param name="task">Task for which last executed instruction is looked for </param>
		/// <returns>Last executed move instruction</returns>
		public RsMoveInstruction GetLastExecutedInstruction(RsTask task)
		{
			// Keyed by task UniqueId; a task with no recorded move gives null rather than
			// throwing.
			if (!LastExecutedInstructions.ContainsKey(task.UniqueId))
			{
				return null;
			}

			return LastExecutedInstructions[task.UniqueId];
		}

		/// <summary>
		/// Sets the last executed move instruction for the task
		/// </summary>
		/// <param name="task"></param>
		/// <param name="instr"></param>
		public void SetLastExecutedInstruction(RsTask task, RsMoveInstruction instr)
		{
			// Overwrites any earlier entry, so each task keeps at most one instruction.
			if (LastExecutedInstructions.ContainsKey(task.UniqueId))
			{
				LastExecutedInstructions[task.UniqueId] = instr;
				return;
			}
			LastExecutedInstructions.Add(task.UniqueId, instr);
		}

		/// <summary>
		/// Removes the last executed move instruction for the task
		/// </summary>
		/// <param name="task"></param>
		public void RemoveLastExecutedInstruction(RsTask task)
		{
			// A null task is ignored here, unlike in the get and set methods.
			if (task != null && LastExecutedInstructions.ContainsKey(task.UniqueId))
				LastExecutedInstructions.Remove(task.UniqueId);
		}

		/// <summary>
		/// Tells if the Station browser should be refreshed
		/// or not. It is set to TRUE when any changes to the
		/// Station, Tasks or Programs
		/// </summary>
		public bool IsBrowserRefreshNeeded
		{ get; set; }

		/// <summary>
		/// Returns the underlying station.
		/// </summary>
		public Station Station
		{
			get
			{
				return stn;
			}
		}

		/// <summary>
		/// Returns the arc task for the active task of the station
		/// </summary>
		public ArcTask ActiveTask
		{
			get
			{
				return GetArcTask(stn.ActiveTask.UniqueId);
			}
		}
		#region "Methods"

		/// <summary>
		/// Initializes the Arc Station object to support multiple stations.
		/// Should be used only for testing.
		/// </summary>
		public static void InitializeArcStation()
		{
			// Replaces the cached instance unconditionally; if the active project is not a
			// Station, stn is null and the name falls back to the default.
			m_station = new ArcStation(Project.ActiveProject as Station);
		}

		/// <summary>
		/// Initializes the configuration of the Arc station.
		/// </summary>
		private void InitSettings()
		{
			if (stn != null)
			{
				Name = stn.Name;
			}
			// Covers both a missing station and a station with an empty name.
			if (string.IsNullOrEmpty(Name))
			{
				Name = "Station0"; // to preserve the same default name as before.
			}
		}

		/// <summary>
		/// Loads all the controllers from teh Station.
		/// </summary>
		public void LoadControllers()
		{
			// Appends to the existing collection without clearing it first.
			foreach (RsIrc5Controller controller in stn.Irc5Controllers)
			{
				LoadController(controller);
			}
		}

		/// <summary>
		/// Loads one single controller
		/// </summary>
		/// <param name="rsCtrl"></param>
		private void LoadController(RsIrc5Controller rsCtrl)
		{
			ArcController controller = new ArcController(rsCtrl);
			m_controllers.Add(controller);
		}

		//There are many occasions where the browser refresh
		//due to station/tasks events and we call refresh in all cases
		//causing multiple refreshs. We dont want that.
		private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
		{
			// Only these kinds of changes raise the flag; nothing in this class clears it again.
			if (e.ChangedObject is Station || e.ChangedObject is RsTask || e.ChangedObject is RsPathProcedure)
			{
				IsBrowserRefreshNeeded = true;
			}
		}

		#endregion

		public void Dispose()
		{
			// Only the static reference is cleared, so the next Instance access builds a new
			// object.
			m_station = null;
		}

		public ArcController GetArcController(string id)
		{
			return Controllers.Where(cont => cont.ID == id).FirstOrDefault();
		}

		public ArcTask GetArcTask(string id)
		{
			// First matching task ID across all controllers wins; returns null when none matches.
			foreach (ArcController controller in m_controllers)
			{
				foreach (ArcTask task in controller.Tasks)
				{
					if (task.ID == id)
						return task;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes the Arc Controller corresponding to the RS controller
		/// </summary>
		public void RemoveController(string controllerId)
		{
			//Remove the ArcController
			ArcController cont = GetArcController(controllerId);
			// An unknown ID removes nothing; the mapping entry is only looked up once a controller
			// was found.
			if (cont == null)
				return;
			m_controllers.Remove(cont);

			//Remove the <rscontroller, arcController> from dictionary
			var tobeRemovedController = ControllerCollection.Where(x => x.VcUniqueID == controllerId).FirstOrDefault();
			if (tobeRemovedController == null)
				return;
			ControllerCollection.Remove(tobeRemovedController);
		}

		public void AddController(RsIrc5Controller controller)
		{
			LoadController(controller);
		}

		public void SetDefaultActiveTask()
        {
			// Goes through Instance rather than this; does nothing when there are no controllers
			// or tasks.
			var controller = Instance.Controllers.FirstOrDefault();
			var task = controller?.Tasks.FirstOrDefault();
			task?.SetActiveTask();
		}
	}
}
