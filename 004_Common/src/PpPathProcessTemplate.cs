/*
 * Defines reusable path-process templates: an ordered list of instruction templates, such as
 * approach, process start, via, end and depart moves, plus the arguments shared by the
 * process-start, via and end instructions. Instruction templates are filled from an RsTask through
 * ArcHelperFunctions, which reads the task's instruction template and keeps only enabled,
 * non-sync-id arguments. UpdateGenericDataCollection then gathers the data names those arguments
 * refer to and resolves them against the task and the controller, adding declarations with undo
 * steps. Call Init, or build Instructions, before GetDefinition and the tool-angle or
 * common-argument helpers, because they expect the matching instruction types to exist.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
	/// <summary>
	/// Holds one named process template: its instruction templates, path-generation settings, tags
	/// and the generic data its arguments refer to, plus a lazily built Definition per instruction
	/// type.
	/// </summary>
	public class PpPathProcessTemplate
	{
		public string Name = "";
		public string Description = "";
		public List<PpInstructionArgument> CommonProcInstructionArguments = new List<PpInstructionArgument>();
		public List<PpInstructionTemplate> Instructions = new List<PpInstructionTemplate>();
		public PpGenericDataTemplateCollection GenericDataCollection = new PpGenericDataTemplateCollection();
		public List<string> Tags = new List<string>();
		public PathGenerationSettings Parameters { get; set; } = new PathGenerationSettings();

		/// <summary>
		/// Cache for GetDefinitionByInstructionType; each field stays null until that type is first
		/// requested.
		/// </summary>
		public Definition Air;
		public Definition Approach;
		public Definition Start;
		public Definition Via;
		public Definition End;
		public Definition Depart;

		/// <summary>
		/// Becomes true only once Init has run; nothing shown resets it to false.
		/// </summary>
		private bool _Valid = false;

		public PpPathProcessTemplate()
		{ }

		public PpPathProcessTemplate(string Name, string Description)
		{
			this.Name = Name;
			this.Description = Description;
		}

		/// <summary>
		/// MemberwiseClone copies every field first, so Parameters, GenericDataCollection and the
		/// six Definition fields stay shared with the source, while Instructions,
		/// CommonProcInstructionArguments and Tags are replaced below with new lists.
		/// </summary>
		public PpPathProcessTemplate DeepCopy(string name, string description)
		{
			PpPathProcessTemplate copy = (PpPathProcessTemplate)this.MemberwiseClone();
			copy.Name = string.Copy(name);
			copy.Description = string.Copy(description);
			copy.Instructions = this.Instructions.Select(i => i.Copy()).ToList();
			copy.CommonProcInstructionArguments = this.CommonProcInstructionArguments.Select(a => a.Copy()).ToList();
			copy.Tags = new List<string>(this.Tags);

			return copy;
		}

		/// <summary>
		/// Checks every instruction instead of stopping at the first failure, because each call
		/// also updates that instruction's own Valid flag.
		/// </summary>
		public bool PathProcessTemplateValid(DRAVEVIO.Robotics.RobotStudio.Stations.RsTask Task)
		{
			bool valid = true;
			foreach (PpInstructionTemplate instructionTemplate in this.Instructions)
			{
				if (!instructionTemplate.InstructionTemplateValid(Task))
					valid = false;
			}
			return valid;
		}

		/// <summary>
		/// Returns the first instruction whose type matches, or null. When asked to include common
		/// arguments and the type has any bit of 0xE0 set, it returns a copy with the shared
		/// arguments appended, so the stored template is left unchanged. For example, a type value
		/// of 0x40 gives 0x40 &amp; 0xE0 = 0x40 and takes the copy branch, while 0x1F gives 0 and
		/// does not.
		/// </summary>
		public PpInstructionTemplate GetDefinition(DRAVEVIO.Robotics.ProcessPac.PpInstructionType InstructionType, bool IncludeCommonProcInstructionArguments)
		{
			PpInstructionTemplate instTemplateToReturn = null;
			for (int i = 0; i < this.Instructions.Count; i++)
			{
				if (this.Instructions[i].InstructionType == InstructionType)
				{
					if ((IncludeCommonProcInstructionArguments) && (((int)InstructionType & 0xE0) > 0))
					{
						instTemplateToReturn = this.Instructions[i].Copy();
						for (int j = 0; j < this.CommonProcInstructionArguments.Count; j++)
						{
							instTemplateToReturn.EnabledInstructionArguments.Add(this.CommonProcInstructionArguments[j].Copy());
						}
					}
					else
					{
						// The live instance is returned here, so changes made by the caller affect
						// the template itself.
						instTemplateToReturn = this.Instructions[i];
					}
					break;
				}
			}
			return instTemplateToReturn;
		}

		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Builds a multi-line hover text from Description and Parameters; distances are stored in
		/// metres and shown in millimetres.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				String text = this.Description;

				if (Parameters.Tool_X_FixedInWorld)
					text += "\r\nTool spin in refrence to World";
				else
					text += "\r\nTool spin in refrence to RCS";

				// Centering takes precedence: if both flags are set, only the center-of-seam line
				// is added.
				if (Parameters.SetAll_RCS_Z_To_Center)
					text += "\r\nSet RCS to center of seam for all targets";
				else if (Parameters.SetAll_RCS_Z_Normal)
					text += "\r\nSet RCS to normal for all targets";

				// For example, a CordaFault of 0.0005 becomes 0.5 and is shown as "0.50 mm".
				double cordaFaultmm = Parameters.CordaFault * 1000.0;
				text += "\r\nCordaFault: " + cordaFaultmm.ToString("0.00") + " mm";

				double minDistancemm = Parameters.MinDistance * 1000.0;
				text += "\r\nMinDistance: " + minDistancemm.ToString("0.0") + " mm";

				// Lead-in and lead-out lines appear only above 0.001, that is more than 1 mm, so
				// zero or tiny values are left out.
				if (Parameters.DistanceFromStartForInsertedPoint > 0.001)
				{
					double d = Parameters.DistanceFromStartForInsertedPoint * 1000.0;
					text += "\r\nLead In Distance: " + d.ToString("0.0") + " mm";
				}

				if (Parameters.DistanceToEndForInsertedPoint > 0.001)
				{
					double d = Parameters.DistanceToEndForInsertedPoint * 1000.0;
					text += "\r\nLead Out Distance: " + d.ToString("0.0") + " mm";
				}

				return text;
			}
		}

		/// <summary>
		/// Reads the ProcVia template's tool orientation, whose x and y are taken as radians, and
		/// formats them as whole degrees.
		/// </summary>
		public string GetToolAngleDisplayString()
		{
			string returnString = 	string.Empty;
			PpInstructionTemplate AppTemplate = this.GetDefinition(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcVia, false);
			// Math.Round uses round-half-to-even by default; for example 0.7854 rad converts to
			// about 45.0 and gives "45".
			double xRotDeg = System.Math.Round(DRAVEVIO.Robotics.Math.Globals.RadToDeg(AppTemplate.ToolPosition.Orientation.x));
			double yRotDeg = System.Math.Round(DRAVEVIO.Robotics.Math.Globals.RadToDeg(AppTemplate.ToolPosition.Orientation.y));
			returnString = "(X=" + xRotDeg.ToString() + " Y=" + yRotDeg.ToString() + ")";
			return returnString;
		}

		/// <summary>
		/// Moves arguments that appear with the same name and value in all three of ProcStart,
		/// ProcVia and ProcEnd into CommonProcInstructionArguments, then strips them from each of
		/// the three templates. New entries are appended to whatever the list already holds.
		/// </summary>
		public void UpdateCommonProcInstructionArguments()
		{
			PpInstructionTemplate startTemplate = this.GetDefinition(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcStart, false);
			PpInstructionTemplate viaTemplate = this.GetDefinition(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcVia, false);
			PpInstructionTemplate endTemplate = this.GetDefinition(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcEnd, false);

			// Only ProcStart's arguments are candidates, so an argument found only in via and end
			// is never made common.
			for (int i = 0; i < startTemplate.EnabledInstructionArguments.Count; i++)
			{
				PpInstructionArgument roArg = startTemplate.EnabledInstructionArguments[i];
				if (viaTemplate.HasEqualArgument(roArg) && endTemplate.HasEqualArgument(roArg))
				{
					this.CommonProcInstructionArguments.Add(roArg.Copy());
				}
			}

			// Removal happens in a second pass so that the start template's list is not changed
			// while the first loop is still indexing it.
			if (this.CommonProcInstructionArguments.Count > 0)
			{
				for (int i = 0; i < this.CommonProcInstructionArguments.Count; i++)
				{
					PpInstructionArgument roArg = this.CommonProcInstructionArguments[i];
					startTemplate.RemoveEqualArgument(roArg);
					viaTemplate.RemoveEqualArgument(roArg);
					endTemplate.RemoveEqualArgument(roArg);
				}
			}
		}

		/// <summary>
		/// With InitAsMove the instruction list is replaced by five default Move instructions in a
		/// fixed order: Approach as a joint move, then ProcStart, ProcVia, ProcEnd and Depart as
		/// linear moves. Whether or not that happens, every instruction then reloads its arguments
		/// from the task.
		/// </summary>
		public bool Init(RsTask Task, bool InitAsMove)
		{
			if (InitAsMove)
			{
				this.Instructions.Clear();
				this.Instructions.Add(new PpInstructionTemplate(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.Approach, "Move", "Default", DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Joint));
				this.Instructions.Add(new PpInstructionTemplate(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcStart, "Move", "Default", DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear));
				this.Instructions.Add(new PpInstructionTemplate(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcVia, "Move", "Default", DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear));
				this.Instructions.Add(new PpInstructionTemplate(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.ProcEnd, "Move", "Default", DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear));
				this.Instructions.Add(new PpInstructionTemplate(DRAVEVIO.Robotics.ProcessPac.PpInstructionType.Depart, "Move", "Default", DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear));
			}

			foreach (PpInstructionTemplate item in Instructions)
				item.Init(Task);

			// Valid is set to true here no matter what the per-instruction Init calls found.
			_Valid = true;
			return _Valid;
		}

		/// <summary>
		/// Only the first instruction of the given type is touched, and an argument name that
		/// template lacks is silently ignored.
		/// </summary>
		public void SetInstructionArgumentValue(PpInstructionType InstructionType, string ArgumentName, string ArgumentValue)
		{
			foreach (PpInstructionTemplate item in this.Instructions)
			{
				if (item.InstructionType == InstructionType)
				{
					PpInstructionArgument arg = item.GetArgumentByName(ArgumentName);
					if (arg != null)
						arg.Value = ArgumentValue;
					break;
				}
			}
		}

		/// <summary>
		/// Gathers each argument value that names sync-referenced data, keyed by that value and
		/// mapped to its parameter's data type. It then rebuilds GenericDataCollection from
		/// declarations found in the task, or failing that from the controller. Controller data
		/// found this way is also added to the task under an undo step. It always returns true.
		/// </summary>
		public async Task<bool> UpdateGenericDataCollection(RsTask Task)
		{
			Dictionary<string, string> dataTypeAndNames = new Dictionary<string, string>();

			foreach (PpInstructionTemplate item in this.Instructions)
			{
				PpInstructionTemplate instTemplate;

				// Same 0xE0 bit test as GetDefinition: matching instructions are checked with the
				// common arguments added, on a copy.
				if (((int)item.InstructionType & 0xE0) > 0)
				{
					// for instructions of this type, common procedure callers' arguments should be included
					instTemplate = item.Copy();
					if (CommonProcInstructionArguments.Count > 0)
					{
						for (int i = 0; i < CommonProcInstructionArguments.Count; i++)
						{
							instTemplate.EnabledInstructionArguments.Add(CommonProcInstructionArguments[i].Copy());
						}
					}
				}
				else
				{
					instTemplate = item;
				}

				// An instruction whose RsInstructionTemplate can't be found contributes no data
				// names.
				RsInstructionTemplate instructionTemplate = ArcHelperFunctions.GetRsInstructionTemplate(Task, instTemplate);
				if (instructionTemplate != null)
				{
					PpInstructionParameters instructionParameters = ArcHelperFunctions.GetInstructionParameters(instructionTemplate, true);
					foreach (var argument in instTemplate.EnabledInstructionArguments)
					{
						if (argument.Value.Length > 0)
						{
							RsInstructionParameter parameter = instructionParameters.GetInstructionParameter(argument.Name);
							// The first occurrence of a data name wins, so a name reused with a
							// different parameter type keeps the type seen first.
							if ((parameter != null) && (parameter.SyncReferencedData) && (!dataTypeAndNames.ContainsKey(argument.Value)))
							{
								dataTypeAndNames.Add(argument.Value, parameter.DataType);
							}
						}
					}
				}
			}

			// The collection is cleared before rebuilding, so names not resolved below disappear
			// from it.
			GenericDataCollection.List.Clear();
			foreach (var pair in dataTypeAndNames)
			{
				var existingGenericDataDeclaration = Task.FindGenericDataDeclarationsByTypeAndName(pair.Value, pair.Key);
				RsGenericDataDeclaration gdd;
				if (existingGenericDataDeclaration != null)
				{
					// When the controller holds a declaration equal to the task's, the local
					// reference is switched to the controller's object inside an undo step before
					// being wrapped.
					var controlDataDec = await Task.GetControllerDataByNameAndDataType(pair.Key, pair.Value);
					if (controlDataDec != null && existingGenericDataDeclaration.IsEqual(controlDataDec))
					{
						ArcHelperFunctions.WithUndo("Updated: " + existingGenericDataDeclaration.Name, () =>
						{
							existingGenericDataDeclaration = controlDataDec;
						});
					}
					GenericDataCollection.List.Add(new PpGenericDataTemplate(existingGenericDataDeclaration));
					continue;
				}

				// Try to see if the generic data is defined in the controller.
				gdd = await Task.GetControllerDataByNameAndDataType(pair.Key, pair.Value);
				// Names found in neither the task nor the controller are left out of
				// GenericDataCollection.
				if (gdd != null)
				{
					GenericDataCollection.List.Add(new PpGenericDataTemplate(gdd));
					ArcHelperFunctions.WithUndo(("Created Generic Data " + gdd.Name), () =>
					{
						Task.DataDeclarations.Add(gdd);
					});
				}
			}

			return true;
		}

		public bool Valid
		{
			get { return _Valid; }
		}

		/// <summary>
		/// Returns the children of the task's process template named by the instruction's
		/// DefinitionName and TemplateName, or null when the template is missing or has no
		/// children, rather than an empty collection.
		/// </summary>
		public ObservableCollection<RsInstructionTemplate> GetRsInstTemplates(RsTask Task, PpInstructionTemplate instTemplate)
		{
			ObservableCollection<RsInstructionTemplate> pp = null;

			var processTemplateDefinition = Task.GetRsProcessTemplate(instTemplate.DefinitionName, instTemplate.TemplateName);
			if (processTemplateDefinition != null && processTemplateDefinition.Children.Any())
			{
				pp = new ObservableCollection<RsInstructionTemplate>();
				foreach (RsInstructionTemplate child in processTemplateDefinition.Children)
				{
					pp.Add(child);
				}
				return pp;
			}

			return null;
		}

		/// <summary>
		/// Looks up the move-instruction description by the template's name and pairs its
		/// parameters with the template's arguments.
		/// </summary>
		public PpInstructionArgumentData[] GetInstructionArgumentDatas(RsTask Task, RsInstructionTemplate instTempl)
		{
			var proc = Task.GetRsMoveInstructionDescription(instTempl.Name);
			return GetPpInstructionArgumentDatas(Task, instTempl, proc);
		}

		/// <summary>
		/// Fixes the instruction type to Move and marks it as not an action instruction; the
		/// problem outputs are discarded, so a mismatch shows only as a null result.
		/// </summary>
		private PpInstructionArgumentData[] GetPpInstructionArgumentDatas(RsTask Task, RsInstructionTemplate InstTmpl, RsMoveInstructionDescription InstDec)
		{
			int problemIndex;
			RsInstructionParameter probelmParam;
			return GetPpInstructionArgumentDatas(InstTmpl.InstructionArguments, InstDec, (int)PpInstructionType.Move, false, out problemIndex, out probelmParam);
		}
		/// <summary>
		/// Pairs each parameter in the description, group by group, with the argument at the same
		/// flat index. It returns null when the counts differ. For example, with 3 arguments and
		/// two groups of 2 parameters each, the fourth parameter hits j = 3 &gt;= 3, so
		/// problemIndex is 3 and probelmParam is that parameter. With groups of 1 and 1, the loop
		/// ends at j = 2, which is not 3, so the result is null and problemIndex stays -1.
		/// </summary>
		public static PpInstructionArgumentData[] GetPpInstructionArgumentDatas(RsInstructionArgumentCollection InstructionArguments, RsInstructionDescription InstDec,
			int instructionType, bool isActionInstruction, out int problemIndex, out RsInstructionParameter probelmParam)
		{
			problemIndex = -1;
			probelmParam = null;
			PpInstructionArgumentData[] list = new PpInstructionArgumentData[InstructionArguments.Count];
			int j = 0;
			for (int i = 0; i < InstDec.InstructionParameterGroups.Count; i++)
			{
				RsInstructionParameterGroup group = InstDec.InstructionParameterGroups[i];
				for (int k = 0; k < group.InstructionParameters.Count; k++)
				{
					RsInstructionParameter param = group.InstructionParameters[k];
					if (j >= list.Length)
					{
						problemIndex = j;
						probelmParam = param;
						return null;
					}

					// Each entry records its group size and its position k inside the group,
					// alongside the flat index j.
					list[j] = new PpInstructionArgumentData(instructionType, isActionInstruction, j, param.Name, param.DataType,
						param.Optional, param.SyncReferencedData, param.AccessMode, param.Dimensions, group.InstructionParameters.Count, k, InstructionArguments[j].Enabled, InstructionArguments[j].Value, param.PointType);
					j++;
				}
			}

			if (j == list.Length)
				return list;
			else
				return null;
		}

		/// <summary>
		/// Builds the Definition for a type on first request and caches it in the matching field.
		/// Later calls return the cached object even if a different task is passed. Types other
		/// than the six listed give null.
		/// </summary>
		public Definition GetDefinitionByInstructionType(RsTask task, int InstructionType)
		{
			switch (InstructionType)
			{
				case (int)PpInstructionType.Air:

					if (Air == null)
						return Air = new Definition(task, Name, InstructionType);

					return Air;
				case (int)PpInstructionType.Approach:

					if (Approach == null)
						return Approach = new Definition(task, Name, InstructionType);

					return Approach;
				case (int)PpInstructionType.Depart:
					if (Depart == null)
						return Depart = new Definition(task, Name, InstructionType);

					return Depart;

				case (int)PpInstructionType.ProcStart:
					if (Start == null)
						return Start = new Definition(task, Name, InstructionType);

					return Start;
				case (int)PpInstructionType.ProcVia:
					if (Via == null)
						return Via = new Definition(task, Name, InstructionType);

					return Via;
				case (int)PpInstructionType.ProcEnd:
					if (End == null)
						return End = new Definition(task, Name, InstructionType);

					return End;
			}
			return null;
		}

		/// <summary>
		/// Rebuilds a single-template process definition from the first process template's joint,
		/// linear and circular instruction templates. A template type that is absent gets an empty
		/// name and a null template. Any exception, including an empty ProcessTemplates list, makes
		/// it return null.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinition CreateCopy(DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinition ProcessDefinition)
		{
			try
			{
				string AirTemplateName = string.Empty;
				string DirectTemplateName = string.Empty;
				string PathTemplateName = string.Empty;

				DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessTemplate existingProcessTemplate = ProcessDefinition.ProcessTemplates[0];

				DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate AirTemplate = existingProcessTemplate.GetTemplate(DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Joint);

				if (AirTemplate != null)
				{
					AirTemplate = CreateRsInstructionTemplateCopy(AirTemplate);
					AirTemplateName = AirTemplate.Name;
				}

				DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate DirectTemplate = existingProcessTemplate.GetTemplate(DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear);

				if (DirectTemplate != null)
				{
					DirectTemplate = CreateRsInstructionTemplateCopy(DirectTemplate);
					DirectTemplateName = DirectTemplate.Name;
				}

				DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate PathTemplate = existingProcessTemplate.GetTemplate(DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Circular);

				if (PathTemplate != null)
				{
					PathTemplate = CreateRsInstructionTemplateCopy(PathTemplate);
					PathTemplateName = PathTemplate.Name;
				}

				DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinition newProcessDefinition = new DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinition(AirTemplateName, DirectTemplateName, PathTemplateName);

				DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessTemplate newNewProcessTemplate = new DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessTemplate(AirTemplate, DirectTemplate, PathTemplate);
				// The active motion type and the name are carried over; the copied instruction
				// templates keep their source names.
				newNewProcessTemplate.ActiveMotionType = existingProcessTemplate.ActiveMotionType;
				newNewProcessTemplate.Name = existingProcessTemplate.Name;
				newProcessDefinition.ProcessTemplates.Add(newNewProcessTemplate);

				return newProcessDefinition;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Copies the name and each argument's name, value and enabled flag into new objects, so
		/// the copy's argument list is separate from the source's.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate CreateRsInstructionTemplateCopy(DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate template)
		{
			DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate ret = new DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate();
			ret.Name = template.Name;

			for (int i = 0; i < template.InstructionArguments.Count; i++)
			{
				DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionArgument argument = template.InstructionArguments[i];
				DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionArgument newArgument = new DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionArgument(argument.Name, argument.Value);
				newArgument.Enabled = argument.Enabled;
				ret.InstructionArguments.Add(newArgument);
			}

			return ret;
		}
	}

	/// <summary>
	/// One instruction in a process template: which task template it comes from, its motion type,
	/// the arguments kept from that template, and a tool orientation.
	/// </summary>
	public class PpInstructionTemplate : IComparable
	{
		public string DefinitionName;
		public string TemplateName;
		public string InstructionName { get; set; }
		public PpInstructionType InstructionType { get; set; } = PpInstructionType.Air;
		public MotionType MotionType;
		public bool Enabled = true;
		public List<PpInstructionArgument> EnabledInstructionArguments = new List<PpInstructionArgument>();
		public ToolPosition ToolPosition = new ToolPosition();
		/// <summary>
		/// Updated by InstructionTemplateValid; the task-aware constructor can only leave it false.
		/// </summary>
		private bool _Valid = false;

		public PpInstructionTemplate()
		{
			DefinitionName = "Move";
			TemplateName = "Default";
			this.MotionType = MotionType.Linear;
			InstructionName = "MoveL";
		}

		/// <summary>
		/// Sets InstructionName to empty; it is filled only when Init or UpdateDefinition finds the
		/// task template.
		/// </summary>
		public PpInstructionTemplate(PpInstructionType InstructionType, string DefinitionName, string TemplateName, MotionType MotionType)
		{
			this.InstructionType = InstructionType;
			this.DefinitionName = DefinitionName;
			this.TemplateName = TemplateName;
			this.MotionType = MotionType;
			InstructionName = "";
			this.ToolPosition = new ToolPosition(InstructionType);
		}

		/// <summary>
		/// Loads arguments from the task at construction time. Any exception is swallowed, and then
		/// InstructionName and ToolPosition may keep their defaults.
		/// </summary>
		public PpInstructionTemplate(RsTask Task, PpInstructionType InstructionType, string DefinitionName, string TemplateName, MotionType MotionType)
		{
			_Valid = false;
			try
			{
				this.InstructionType = InstructionType;
				this.DefinitionName = DefinitionName;
				this.TemplateName = TemplateName;
				this.MotionType = MotionType;
				UpdateDefinition(Task, this);
				this.ToolPosition = new ToolPosition(InstructionType);
			}
			catch (Exception)
			{
				_Valid = false;
			}
		}

		/// <summary>
		/// Valid means the task can resolve this instruction to an RsInstructionTemplate at the
		/// time of the call.
		/// </summary>
		public bool InstructionTemplateValid(RsTask Task)
		{
			RsInstructionTemplate rit = ArcHelperFunctions.GetRsInstructionTemplate(Task, this);
			_Valid = (rit != null);
			return _Valid;
		}

		/// <summary>
		/// Goes through the type-based constructor, so the ToolPosition built there is then
		/// replaced by a copy of this one; the argument list gets fresh objects.
		/// </summary>
		public PpInstructionTemplate Copy()
		{
			PpInstructionTemplate copy = new PpInstructionTemplate(this.InstructionType, DefinitionName, TemplateName, MotionType);
			copy.Enabled = this.Enabled;
			copy.InstructionName = this.InstructionName;

			for (int i = 0; i < this.EnabledInstructionArguments.Count; i++)
			{
				copy.EnabledInstructionArguments.Add(this.EnabledInstructionArguments[i].Copy());
			}

			copy.ToolPosition = this.ToolPosition.Copy();

			return copy;
		}

		public void Init(RsTask Task)
		{
			UpdateDefinition(Task, this);
		}

		public PpInstructionArgument GetArgumentByName(string ArgumentName)
		{
			foreach (PpInstructionArgument item in this.EnabledInstructionArguments)
			{
				if (item.Name == ArgumentName)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Matches on both Name and Value through PpInstructionArgument.Equals.
		/// </summary>
		public bool HasEqualArgument(PpInstructionArgument InstructionArgument)
		{
			foreach (PpInstructionArgument item in this.EnabledInstructionArguments)
			{
				if (item.Equals(InstructionArgument) == true)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Removes only the first equal argument. Returning right after Remove keeps the foreach
		/// from advancing over a list that has just changed, which would throw.
		/// </summary>
		public void RemoveEqualArgument(PpInstructionArgument InstructionArgument)
		{
			foreach (PpInstructionArgument item in this.EnabledInstructionArguments)
			{
				if (item.Equals(InstructionArgument) == true)
				{
					this.EnabledInstructionArguments.Remove(item);
					return;
				}
			}
		}

		/// <summary>
		/// Rebuilds the instruction's argument list from the task's RsInstructionTemplate and takes
		/// the instruction name from its parameters. When no template is found it returns early,
		/// and the existing arguments are left as they are.
		/// </summary>
		private static void UpdateDefinition(RsTask Task, PpInstructionTemplate InstructionTemplate)
		{
			RsInstructionTemplate instructionTemplate = ArcHelperFunctions.GetRsInstructionTemplate(Task, InstructionTemplate);

			if (instructionTemplate == null)
				return;

			InstructionTemplate.EnabledInstructionArguments.Clear();
			PpInstructionParameters instructionParameters = ArcHelperFunctions.GetInstructionParameters(instructionTemplate, true);
			InstructionTemplate.InstructionName = instructionParameters.InstructionName;

			foreach (RsInstructionArgument argument in instructionTemplate.InstructionArguments)
			{
				// An argument is kept only if it is a known parameter, is enabled and is not the
				// sync id argument.
				if (instructionParameters.ContainsArgument(argument.Name, true) && (argument.Enabled == true) && (instructionParameters.IsSyncIdArgument(argument.Name) == false))
				{
					// An empty value is first filled with the task's first data name of the
					// parameter's type. This also writes that value back onto the task template's
					// argument.
					if (argument.Value.Length == 0)
					{
						RsInstructionParameter param = instructionParameters.GetInstructionParameter(argument.Name);
						argument.Value = Task.GetFirstDataNameByDataType(null, null, param.DataType, true, param.SyncReferencedData);

						// If the task has no such data and the parameter is sync-referenced, a
						// declaration is created from the supported generic-data list document,
						// added to the task under an undo step, and its name is used as the value.
						if (argument.Value.Length == 0 && param.SyncReferencedData)
						{
							var genDataTemplCollection = ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName);
							if (genDataTemplCollection != null && genDataTemplCollection.GetGenDataByDataType(param.DataType) != null)
							{
								var genDataTpl = genDataTemplCollection.GetGenDataByDataType(param.DataType);
								// GetValidRapidName derives a usable name from the template's
								// name, and the declaration is created only if that name is valid
								// within the task's scope.
								var genDataName = Task.GetValidRapidName("", genDataTpl.Name);
								if (Task.IsValidRapidNameInTaskScope(genDataName))
								{
									var newGenData = new DRAVEVIO.Robotics.RobotStudio.Stations.RsGenericDataDeclaration(genDataName, param.DataType);

									if (genDataTpl.Expression != string.Empty)
										newGenData.InitialExpression = genDataTpl.Expression;

									newGenData.StorageType = genDataTpl.StorageType;
									newGenData.Synchronize = true;
									newGenData.ModuleName = genDataTpl.ModuleName;
									newGenData.SetSyncToModuleSetting(genDataTpl.SyncSetting);

									ArcHelperFunctions.WithUndo(("Created Generic Data " + genDataName), () =>
									{
										Task.DataDeclarations.Add(newGenData);
									});

									argument.Value = genDataName;
								}
							}
						}
					}
					// An argument whose value is still empty after these steps is kept with the
					// empty value.
					InstructionTemplate.EnabledInstructionArguments.Add(new PpInstructionArgument(argument.Name, argument.Value));
				}
			}
		}

		public override string ToString()
		{
			// Templates named "default", in any letter case, show only the instruction name;
			// others are shown as "Definition. Template. Instruction".
			if (TemplateName.ToLower() == "default")
				return InstructionName;
			else
				return (DefinitionName + ". " + TemplateName + ". " + InstructionName);
		}

		/// <summary>
		/// Sorts by the same text as ToString, except that default templates use an "AAAAA" prefix
		/// in place of definition and template, so they group together. Any other argument type
		/// throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is PpInstructionTemplate)
			{
				PpInstructionTemplate instObj = (PpInstructionTemplate)obj;
				string compareToString = string.Empty;

				if (instObj.TemplateName.ToLower() == "default")
				{
					compareToString = "AAAAA" + instObj.InstructionName;
				}
				else
				{
					compareToString = instObj.DefinitionName + ". " + instObj.TemplateName + ". " + instObj.InstructionName;
				}

				string thisString = string.Empty;

				if (TemplateName.ToLower() == "default")
				{
					thisString = "AAAAA" + InstructionName;
				}
				else
				{
					thisString = DefinitionName + ". " + TemplateName + ". " + InstructionName;
				}

				return thisString.CompareTo(compareToString);
			}

			else
				throw new ArgumentException("object is not a PpInstructionTemplate");
		}

		public bool Valid
		{
			get { return _Valid; }
		}

		public string FullName
		{
			get { return DefinitionName + "." + TemplateName + "." + InstructionName; }
		}
	}

	/// <summary>
	/// A name and value pair for one instruction argument.
	/// </summary>
	public class PpInstructionArgument
	{
		public string Name { get; set; } = String.Empty;
		public string Value { get; set; } = string.Empty;

		public ObservableCollection<string> Values { get; set; }

		public PpInstructionArgument()
		{ }

		public PpInstructionArgument(string Name, string Value)
		{
			this.Name = Name;
			this.Value = Value;
		}

		public PpInstructionArgument Copy()
		{
			return new PpInstructionArgument(this.Name, this.Value);
		}

		/// <summary>
		/// This overloads object.Equals rather than overriding it, so List.Remove and Contains
		/// still compare by reference.
		/// </summary>
		public bool Equals(PpInstructionArgument Object)
		{
			return (this.Name == Object.Name && this.Value == Object.Value);
		}
	}

	/// <summary>
	/// A list of generic-data templates, with lookups by RAPID data type.
	/// </summary>
	[Serializable]
	public class PpGenericDataTemplateCollection
	{
		public List<PpGenericDataTemplate> List = new List<PpGenericDataTemplate>();

		public PpGenericDataTemplateCollection()
		{ }

		/// <summary>
		/// Returns the first entry with the data type, or null.
		/// </summary>
		public PpGenericDataTemplate GetGenDataByDataType(string DataType)
		{
			foreach (PpGenericDataTemplate item in this.List)
			{
				if (item.DataType == DataType)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Returns the distinct data types in the order they are first seen.
		/// </summary>
		public List<string> GetDataTypesAsList()
		{
			List<string> typeList = new List<string>();
			foreach (PpGenericDataTemplate item in this.List)
			{
				if (typeList.Contains(item.DataType) == false)
					typeList.Add(item.DataType);
			}
			return typeList;
		}

		public bool ContainsDataType(string DataType)
		{
			foreach (var item in List)
			{
				if (item.DataType == DataType)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A snapshot of one generic-data declaration: storage type, data type, name, initial
	/// expression, module and sync setting.
	/// </summary>
	[Serializable]
	public class PpGenericDataTemplate : IComparable
	{
		public RapidStorageType StorageType;

		public string DataType;

		public string Name;

		public string Expression;

		public SyncToModuleSetting SyncSetting;

		/// <summary>
		/// 0 for scalar data; otherwise only the first dimension is stored.
		/// </summary>
		public int ArrayLength = 0;

		public string ModuleName = "Module1";

		public PpGenericDataTemplate()
		{ }

		public PpGenericDataTemplate(RsGenericDataDeclaration GenericDataDeclaration)
		{
			this.StorageType = GenericDataDeclaration.StorageType;
			this.DataType = GenericDataDeclaration.DataType;
			this.Name = GenericDataDeclaration.Name;
			this.Expression = GenericDataDeclaration.InitialExpression;
			this.ModuleName = GenericDataDeclaration.ModuleName;
			this.SyncSetting = GenericDataDeclaration.GetSyncToModuleSetting();

			// For a declaration with dimensions {4, 2}, ArrayLength becomes 4.
			var dimensions = GenericDataDeclaration.GetDimensions();
			if (dimensions.Length > 0)
				this.ArrayLength = dimensions[0];
		}

		public PpGenericDataTemplate(RapidStorageType StorageType, string DataType, string Name, SyncToModuleSetting SyncSetting, string ModuleName, string Expression)
		{
			this.StorageType = StorageType;
			this.DataType = DataType;
			this.Name = Name;
			this.Expression = Expression;
			this.ModuleName = ModuleName;
			this.SyncSetting = SyncSetting;
		}

		/// <summary>
		/// Orders by Name using string.CompareTo, which is culture-sensitive; any other argument
		/// type throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is PpGenericDataTemplate)
			{
				PpGenericDataTemplate GenDataDesc = (PpGenericDataTemplate)obj;
				return (this.Name.CompareTo(GenDataDesc.Name));
			}

			throw new System.ArgumentException("Object is not a PpGenericDataDescription");
		}
	}
}
