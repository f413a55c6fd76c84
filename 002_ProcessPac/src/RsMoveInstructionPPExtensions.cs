/*
 * Extension methods that let process-path code read and change move instructions in a robot
 * program model. Each instruction's process role (air move, approach, process start/via/end,
 * depart) is stored as an integer attribute on the target its to-point resolves to, so reads and
 * writes go instruction → parent path → parent task → matching target. Neighbouring instructions,
 * synchronisation task lists, seam names and prior mechanical-unit activations are found by
 * scanning the parent path's instruction list around the instruction's own index. Target-function
 * helpers parse Offs/RelTool expressions in the to-point argument and build or refresh offset
 * targets from a base target.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using global::RobotStudio.API.Internal;


namespace DRAVEVIO.Robotics.ProcessPac
{

	/// <summary>
	/// Stateless helpers; the only shared piece is the attribute key below, which the getters and
	/// setters of the instruction type must agree on.
	/// </summary>
	public static class RsMoveInstructionPPExtensions
	{
		/// <summary>
		/// Attribute key under which the PpInstructionType is stored as an int on an RsTarget;
		/// changing it makes existing stored types unreadable, so they fall back to Air.
		/// </summary>
		const string cKeyInstructionType = "ppInstructionType";

		#region GetRobTargets

		/// <summary>
		/// Shows or hides the instruction and its targets together. With a to-robtarget, the to
		/// target plus any circular and via targets are switched; without one, the joint target is
		/// switched instead.
		/// </summary>
		public static void SetInstructionVisibility(this RsMoveInstruction instr, bool Visible)
		{
			instr.Visible = Visible;
			if (instr.HasToRobTarget())
			{
				instr.GetToTarget().Visible = Visible;

				RsTarget CirTarget = instr.GetCirTarget();
				if (CirTarget != null) CirTarget.Visible = Visible;

				RsTarget ViaTarget = instr.GetViaTarget();
				if (ViaTarget != null) ViaTarget.Visible = Visible;
			}
			else
			{
				instr.GetToJointTarget().Visible = Visible;
			}
		}
		#endregion

		#region Get & Set InstructionType


		/// <summary>
		/// Resolves the to-robtarget to the first target in the task for the instruction's work
		/// object and reads the stored type. A missing robtarget or work object gives Air; an
		/// instruction not in a path inside a task throws from GetTask.
		/// </summary>
		public static PpInstructionType GetInstructionType(this RsMoveInstruction instr)
		{
			RsTask Task = instr.GetTask(true);
			RsRobTarget ToRobTarget = instr.GetToRobTarget();
			RsWorkObject WorkObject = instr.GetWorkObject();

			if (ToRobTarget == null || WorkObject == null)
			{
				return PpInstructionType.Air;
			}

			// If no target matches, ToTarget is null; ReadIntAttribute then catches the resulting
			// exception and returns the Air default.
			RsTarget ToTarget = Task.FindTargets(WorkObject, ToRobTarget).FirstOrDefault();

			PpInstructionType InstrType = (PpInstructionType)ReadIntAttribute(ToTarget, cKeyInstructionType, (int)PpInstructionType.Air);

			return InstrType;
		}

		/// <summary>
		/// Mirror of GetInstructionType: silently does nothing when the robtarget or work object is
		/// missing, and WriteIntAttribute swallows the failure when no matching target exists.
		/// </summary>
		public static void SetInstructionType(this RsMoveInstruction instr, PpInstructionType InstructionType)
		{
			RsTask Task = instr.GetTask(true);
			RsRobTarget ToRobTarget = instr.GetToRobTarget();
			RsWorkObject WorkObject = instr.GetWorkObject();

			if (ToRobTarget == null || WorkObject == null)
			{
				return;
			}

			RsTarget ToTarget = Task.FindTargets(WorkObject, ToRobTarget).FirstOrDefault();

			WriteIntAttribute(ToTarget, cKeyInstructionType, (int)InstructionType);
		}


		/// <summary>
		/// Returns None when there is no earlier move instruction, Air when it has no robtarget or
		/// work object, otherwise its stored type (Air if unset).
		/// </summary>
		public static PpInstructionType GetInstructionTypePrior(this RsMoveInstruction instr)
		{
			PpInstructionType PriorInstructionType = PpInstructionType.None;

			RsMoveInstruction PriorMoveInstruction = instr.GetPriorMoveInstruction();
			if (PriorMoveInstruction != null)
			{
				RsTask Task = PriorMoveInstruction.GetTask(true);
				RsRobTarget ToRobTarget = PriorMoveInstruction.GetToRobTarget();
				RsWorkObject WorkObject = PriorMoveInstruction.GetWorkObject();

				if (ToRobTarget == null || WorkObject == null)
				{
					PriorInstructionType = PpInstructionType.Air;
				}
				else
				{
					RsTarget ToTarget = Task.FindTargets(WorkObject, ToRobTarget).FirstOrDefault();
					PriorInstructionType = (PpInstructionType)ReadIntAttribute(ToTarget, cKeyInstructionType, (int)PpInstructionType.Air);
				}
			}
			return PriorInstructionType;
		}

		/// <summary>
		/// Same rules as GetInstructionTypePrior, applied to the following move instruction.
		/// </summary>
		public static PpInstructionType GetInstructionTypeNext(this RsMoveInstruction instr)
		{
			PpInstructionType NextInstructionType = PpInstructionType.None;

			RsMoveInstruction NextMoveInstruction = instr.GetNextMoveInstruction();
			if (NextMoveInstruction != null)
			{
				RsTask Task = NextMoveInstruction.GetTask(true);
				RsRobTarget ToRobTarget = NextMoveInstruction.GetToRobTarget();
				RsWorkObject WorkObject = NextMoveInstruction.GetWorkObject();

				if (ToRobTarget == null || WorkObject == null)
				{
					NextInstructionType = PpInstructionType.Air;
				}
				else
				{
					RsTarget ToTarget = Task.FindTargets(WorkObject, ToRobTarget).FirstOrDefault();
					NextInstructionType = (PpInstructionType)ReadIntAttribute(ToTarget, cKeyInstructionType, (int)PpInstructionType.Air);
				}
			}
			return NextInstructionType;
		}


		/// <summary>
		/// True only for ProcStart, ProcVia and ProcEnd; Approach, Depart, Air and any other value
		/// count as outside the process path.
		/// </summary>
		public static bool IsProcessPath(this RsMoveInstruction instr)
		{
			bool bIsProcessPath = false;

			switch (instr.GetInstructionType())
			{
				case PpInstructionType.ProcStart:
				case PpInstructionType.ProcVia:
				case PpInstructionType.ProcEnd:
					bIsProcessPath = true;
					break;
				default:
					bIsProcessPath = false;
					break;
			}
			return bIsProcessPath;
		}

		#endregion

		/// <summary>
		/// Never throws: a null instruction or any exception from the lookup both give false.
		/// </summary>
		public static bool HasToRobTarget( this RsMoveInstruction instr )
		{
			if ( instr == null )
			{
				return false;
			}

			try
			{
				return instr.GetToRobTarget() != null;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Returns true as soon as the status differs, the configuration text differs, or any joint
		/// value differs by more than 0.001. Example: stored joint 10.0005 versus new 10.0 differs
		/// by 0.0005, so it does not trigger an update.
		/// </summary>
		public static bool ConfigurationAndOrStatusNeedToBeUpdated( this RsMoveInstruction instr,
													ConfigurationData NewConfigData, ConfigurationStatus NewStatus )
		{
			bool NeedUpdate = false;

			RsRobTarget ToRob = instr.GetToRobTarget();

			if ( ToRob != null )
			{
				if ( ToRob.ConfigurationStatus != NewStatus || ToRob.ConfigurationData.ToString() != NewConfigData.ToString() )
				{
					return true;
				}

				// Joint values are compared only when both arrays have the same non-zero length;
				// otherwise the text and status checks alone decide.
				double[] CurrJV = ToRob.ConfigurationData.GetJointValues();
				double[] NewJV = NewConfigData.GetJointValues();
				if (CurrJV.Length > 0 && (CurrJV.Length == NewJV.Length) )
				{
					for( int iIdx = 0; iIdx < NewJV.Length; iIdx++)
					{
						if( System.Math.Abs(CurrJV[iIdx] - NewJV[iIdx]) > 0.001)
						{
							return true;
						}
					}
				}							
			}
			return NeedUpdate;
		}

		/// <summary>
		/// Gives NotInitialized when the instruction has no to-robtarget.
		/// </summary>
		public static ConfigurationStatus GetToRobTargetConfigurationStatus( this RsMoveInstruction instr )
		{
			ConfigurationStatus cs = ConfigurationStatus.NotInitialized;

			RsRobTarget ToRob = instr.GetToRobTarget();

			if ( ToRob != null )
			{
				cs = ToRob.ConfigurationStatus;
			}
			return cs;
		}


		/// <summary>
		/// Colour for the reachability display, all with alpha 150: white for unknown, red for
		/// unreachable, yellow for nearly reachable, and yellow or green for reachable. The
		/// alpha-175 starting value is replaced in every branch because the default case covers the
		/// rest.
		/// </summary>
		public static Color GetToRobTargetConfigurationColor( this RsMoveInstruction instr )
		{
			 Color color = Color.FromArgb( 175, Color.White );

			 switch( instr.Reachable )
			 {
				case ReachabilityState.Unknown : 
					color = Color.FromArgb( 150, Color.White );
					break;
				case ReachabilityState.Unreachable:
					color = Color.FromArgb( 150, Color.Red );
					break;
				case ReachabilityState.Reachable:
					color = Color.FromArgb( 150, Color.Yellow );
					RsRobTarget ToRob = instr.GetToRobTarget();
					// Green is reserved for reachable targets whose configuration status is
					// RobotConfiguration; other reachable targets stay yellow.
					if ( ToRob != null && ToRob.ConfigurationStatus == ConfigurationStatus.RobotConfiguration)
					{
						color = Color.FromArgb( 150, Color.Green );
					}
					break;
				case ReachabilityState.NearlyReachable:
					color = Color.FromArgb( 150, Color.Yellow );
					break;
				default:
					color = Color.FromArgb( 150, Color.White );
					break;
			 }
			return color;
		}

		/// <summary>
		/// Case-insensitive name match among the arguments of the given data type; returns the
		/// first match or null.
		/// </summary>
		public static RsInstructionArgument GetArgumentsByDataTypeAndName (this RsMoveInstruction instr, string dataType, string ArgumentName )
		{
			RsInstructionArgument FoundArgument = null;
			foreach( RsInstructionArgument instrArg in instr.GetArgumentsByDataType( dataType))
			{
				if( instrArg.Name.ToLower() == ArgumentName.ToLower())
				{
					FoundArgument = instrArg;
					break;
				}
			}

			return FoundArgument;
		}

		/// <summary>
		/// List order follows the motion: circular gives circle point then to target; linear and
		/// other types give via then to target. Null targets are skipped, so the list may be empty.
		/// </summary>
		public static List <RsTarget> GetAllTargets ( this RsMoveInstruction instr)
		{
			List <RsTarget> Targets = new List<RsTarget>();

			switch ( instr.GetMotionType())
			{
				case MotionType.Joint:
					RsTarget ToJt = instr.GetToTarget();
					if ( ToJt != null) Targets.Add( ToJt);
					break;
				case MotionType.Circular:
					RsTarget CirTarget = instr.GetCirTarget();
					if (CirTarget != null) Targets.Add(CirTarget);
					RsTarget ToTgt = instr.GetToTarget();
					if (ToTgt != null) Targets.Add(ToTgt);
					break;
				default:
					RsTarget ViaTarget = instr.GetViaTarget();
					if (ViaTarget != null) Targets.Add(ViaTarget);
					RsTarget AnotherTarget = instr.GetToTarget();
					if (AnotherTarget != null) Targets.Add(AnotherTarget);
					break;
			}

			return Targets;
		}

		/// <summary>
		/// Same target order as the overload above, with MotionTypes kept parallel: each added
		/// target adds one entry at the same index, and every non-joint, non-circular type is
		/// recorded as Linear.
		/// </summary>
		public static List<RsTarget> GetAllTargets( this RsMoveInstruction instr, out List<MotionType> MotionTypes )
		{
			List<RsTarget> Targets = new List<RsTarget>();

			RsTask Task = instr.GetTask( true );
			MotionType CurrentMotionType = instr.GetMotionType();
			MotionTypes = new List<MotionType>();

			switch( CurrentMotionType )
			{
				case MotionType.Joint:
					RsTarget ToJt = instr.GetToTarget();
					if( ToJt != null )
					{
						Targets.Add( ToJt );
						MotionTypes.Add( MotionType.Joint );
					}
					break;
				case MotionType.Circular:
					RsTarget CirTarget = instr.GetCirTarget();
					RsTarget ToTgt = instr.GetToTarget();
					if( CirTarget != null )
					{
						Targets.Add( CirTarget );
						MotionTypes.Add( MotionType.Circular );
					}
					if( ToTgt != null )
					{
						Targets.Add( ToTgt );
						MotionTypes.Add( MotionType.Circular );
					}
					break;
				default:
					RsTarget ViaTarget = instr.GetViaTarget();
					RsTarget AnotherTarget = instr.GetToTarget();
					if( ViaTarget != null )
					{
						Targets.Add( ViaTarget );
						MotionTypes.Add( MotionType.Linear );
					}
					if( AnotherTarget != null )
					{
						Targets.Add( AnotherTarget );
						MotionTypes.Add( MotionType.Linear );
					}
					break;
			}

			return Targets;
		}

		/// <summary>
		/// Resolves the via robtarget to the first target in the task for the instruction's work
		/// object; null when there is no via robtarget or work object.
		/// </summary>
		public static RsTarget GetViaTarget( this RsMoveInstruction instr )
		{
			RsTask Task = instr.GetTask( true );
			RsRobTarget ViaRobTarget = instr.GetViaRobTarget();
			RsWorkObject WorkObject = instr.GetWorkObject();
			if( ViaRobTarget == null || WorkObject == null )
			{
				return null;
			}
			RsTarget ViaTarget = Task.FindTargets( WorkObject, ViaRobTarget ).FirstOrDefault();


			return ViaTarget;
		}

		/// <summary>
		/// Walks instruction → RsPathProcedure → RsTask. With throwOnFail true, a missing parent
		/// throws InvalidOperationException; with false, the method returns null instead.
		/// </summary>
		static RsTask GetTask( this RsMoveInstruction instr, bool throwOnFail )
		{
			RsPathProcedure ParentPath = instr.Parent as RsPathProcedure;
			if( ParentPath == null && throwOnFail )
				throw new InvalidOperationException( "Instruction is not added to a path" );

			RsTask TaskParent = ParentPath?.Parent as RsTask;
			if( TaskParent == null && throwOnFail )
				throw new InvalidOperationException( "Path is not added to a task" );

			return TaskParent;
		}

		/// <summary>
		/// Uses the move-instruction index within the parent path; the index of the prior
		/// instruction is returned by the path but not used here.
		/// </summary>
		public static RsMoveInstruction GetPriorMoveInstruction( this RsMoveInstruction instr )
		{
			int InstrPathIdx = instr.GetPathMoveInstructionIndex();
			int PriorIdx = 0;
			return instr.GetInternalParentOfType<RsPathProcedure>().GetPriorMoveInstruction( InstrPathIdx, out PriorIdx );
		}

		public static RsMoveInstruction GetNextMoveInstruction( this RsMoveInstruction instr )
		{
			int InstrPathIdx = instr.GetPathMoveInstructionIndex();
			return instr.GetInternalParentOfType<RsPathProcedure>().GetNextMoveInstruction( InstrPathIdx );
		}

		#region Path
		/// <summary>
		/// Delegates to the parent path with this instruction's move index; the last argument is
		/// always passed as true.
		/// </summary>
		public static RsMoveInstruction[] GetProcessPath( this RsMoveInstruction instr, bool IncludeApproach, bool IncludeDepart )
		{
			int InstrPathIdx = instr.GetPathMoveInstructionIndex();
			return instr.GetInternalParentOfType<RsPathProcedure>().GetProcessPath( InstrPathIdx, IncludeApproach, IncludeDepart, true );
		}

		public static int GetPathMoveInstructionIndex( this RsMoveInstruction instr )
		{
			return instr.GetInternalParentOfType<RsPathProcedure>().GetPathMoveInstructionIndex( instr );
		}

		public static int GetPathMoveInstructionIndex( this RsMoveInstruction instr, out bool IsFirstMoveInstruction )
		{
			return instr.GetInternalParentOfType<RsPathProcedure>().GetPathMoveInstructionIndex( instr, out IsFirstMoveInstruction );
		}

		public static int GetPathFirstMoveInstructionIndex( this RsMoveInstruction instr )
		{
			return instr.GetInternalParentOfType<RsPathProcedure>().GetPathFirstMoveInstructionIndex();
		}
		#endregion


		#region MotionType

		/// <summary>
		/// Throws if the instruction has no process template, because GetProcessTemplate's result
		/// is used directly.
		/// </summary>
		public static bool HasTemplate( this RsMoveInstruction instr, MotionType MotionType )
		{
			return (instr.GetProcessTemplate().GetTemplate( MotionType ) != null);
		}

		/// <summary>
		/// Leaves the instruction unchanged when the process template has no template for the
		/// requested motion type.
		/// </summary>
		public static void SetMotionType( this RsMoveInstruction instr, MotionType NewMotionType )
		{
			if( HasTemplate( instr, NewMotionType ) )
			{
				RsInstructionTemplate InstrTemplate = GetNewMotionType( instr, NewMotionType );
				instr.SetInstructionTemplate( InstrTemplate );
			}
		}

		/// <summary>
		/// Copies argument state onto the template for the new motion type by matching argument
		/// names. Enabled arguments carry their value over, disabled ones stay disabled, and
		/// arguments absent from the new template are dropped. Any exception yields null.
		/// </summary>
		static RsInstructionTemplate GetNewMotionType( RsMoveInstruction instr, MotionType NewType )
		{
			RsInstructionTemplate FoundTemplate = new RsInstructionTemplate();
			try
			{
				FoundTemplate = instr.GetProcessTemplate().GetTemplate( NewType );
				if( FoundTemplate != null )
				{
					for( int i = 0; i < instr.InstructionArguments.Count; i++ )
					{
						RsInstructionArgument InstArg = instr.InstructionArguments[i];
						RsInstructionArgument NewArg = FoundTemplate.InstructionArguments[InstArg.Name];
						if( NewArg != null )
						{
							if( InstArg.Enabled )
							{
								NewArg.Enabled = true;
								NewArg.Value = InstArg.Value;
							}
							else
							{
								NewArg.Enabled = false;
							}
						}
					}
				}
				else
				{
					FoundTemplate = null;
				}
			}
			catch
			{
				FoundTemplate = null;
			}

			return FoundTemplate;
		}
		#endregion

		#region VirtualRobotInformation

		/// <summary>
		/// Builds a multi-line text: optional header line, the preceding action instruction if
		/// there is one, then "(index) instruction tool wobj". Example: empty header, index 3, tool
		/// "tool1", wobj "wobj2" gives "(3) " + instruction text + " tool1 wobj2".
		/// </summary>
		public static string GetVrInformationString( this RsMoveInstruction instr, string Header )
		{
			string VRIstruction = Header;

			// The newline is added only for a non-empty header, so an empty header adds no blank
			// first line.
			if( VRIstruction.Length > 0 )
			{
				VRIstruction += Environment.NewLine;
			}

			RsPathProcedure PathParent = instr.GetInternalParentOfType<RsPathProcedure>();
			int iIdx = PathParent.GetPathMoveInstructionIndex( instr );

			// add previous action instructions
			if( iIdx > 0 && PathParent.Instructions[iIdx - 1].TypeDisplayName == "RsActionInstruction" )
			{
				RsActionInstruction ActInst = (RsActionInstruction)PathParent.Instructions[iIdx - 1]; 
				VRIstruction += ActInst?.ToString() + Environment.NewLine;
			}

			// add instruction and tooldata, wobjdata
			string arguments = " ";

			RsInstructionArgument ToolArg = instr.GetToolArgument();
			if( ToolArg != null && ToolArg.Enabled)
			{
				arguments += ToolArg.Value;
			}
		
			RsInstructionArgument WobjArg = instr.GetWObjArgument();
			if( WobjArg != null && WobjArg.Enabled)
			{
				arguments += " " + WobjArg.Value;
			}

			VRIstruction += "(" + iIdx.ToString() + ") " + instr.ToString() + arguments;


			return VRIstruction;
		}

		#endregion VirtualRobotInformation

		#region Seam/SeamName

		/// <summary>
		/// Reads the string argument named seamname. A RAPID string literal has its quotes removed
		/// and IsRapidString set; any other value, such as a variable name, is returned as is.
		/// Empty when there is no such argument.
		/// </summary>
		public static string GetSeamName( this RsMoveInstruction instr, out bool IsRapidString )
		{
			string sSeamName = string.Empty;
			IsRapidString = false;

			RsInstructionArgument SAArg = instr.GetArgumentsByDataTypeAndName( "string", "seamname" );
			if( SAArg != null )
			{
				if( StringHelper.IsRapidString( SAArg.Value ) )
				{
					sSeamName = StringHelper.RemoveDoubleQuotes( SAArg.Value );
					IsRapidString = true;
				}
				else
				{
					sSeamName = SAArg.Value;
				}
			}
			return sSeamName;
		}

		/// <summary>
		/// An empty name is ignored. Otherwise the argument is enabled if needed and written as a
		/// RAPID string literal, the inverse of GetSeamName.
		/// </summary>
		public static void SetSeamName( this RsMoveInstruction instr, string SeamName )
		{
			if( SeamName.Length > 0 )
			{
				RsInstructionArgument SAArg = instr.GetArgumentsByDataTypeAndName( "string", "seamname" );
				if( SAArg != null )
				{
					if( SAArg.Enabled == false )
					{
						SAArg.Enabled = true;
					}
					SAArg.Value = StringHelper.RapidStringValue( SeamName );
				}
			}
		}
		/// <summary>
		/// No effect when no argument matches the data type and name.
		/// </summary>
		public static void SetInstructionArgument( this RsMoveInstruction instr, string DataType, string ArgumentName, bool Enabled, string Value )
		{
			RsInstructionArgument SAArg = instr.GetArgumentsByDataTypeAndName( DataType, ArgumentName );
			if( SAArg != null )
			{
				SAArg.Enabled = Enabled;
				SAArg.Value = Value;
			}
		}

		#endregion SeamName

		/// <summary>
		/// Finds the tasks-list name governing this instruction and returns the task names it
		/// holds. With an enabled integer ID argument, the search runs backwards to the nearest
		/// SyncMoveOn; without an enabled ID, it runs forwards to the nearest WaitSyncTask. An
		/// enabled but non-integer ID gives an empty list.
		/// </summary>
		public static async Task<List<string>> GetSyncTasksList( this RsMoveInstruction instr)
		{
			List<string> SyncIdentList = new List<string>(); 

			string TaskListName = string.Empty;

			RsPathProcedure PathParent = (instr.Parent as RsPathProcedure);
			// Instructions not placed directly in a path return an empty list.
			if ( PathParent == null ) return SyncIdentList;

			int iPathIndex = instr.GetPathInstructionIndex();
			
			RsInstructionArgument SyncID = instr.InstructionArguments["ID"];
			if (SyncID != null && SyncID.Enabled == true )
			{
				int SyncInstrID = 0;
				if (int.TryParse(SyncID.Value, out SyncInstrID) )
				{
					for (int i = iPathIndex; i >= 0; i--)
					{
						if (PathParent.Instructions[i] is RsActionInstruction)
						{
							RsActionInstruction ActionInstr = (RsActionInstruction)PathParent.Instructions[i];
							if (ActionInstr.Name.ToLower() == "syncmoveon")
							{
								RsInstructionArgument TaskListArg = ActionInstr.InstructionArguments["TaskList"];
								if (TaskListArg == null)
								{
									// The first action with the matching name ends the search even
									// when it has no TaskList argument; earlier actions are not
									// considered.
									break;
								}
								TaskListName = TaskListArg.Value;
								break;
							}
						}		
					}
				}
			}
			else
			{
				for (int i = iPathIndex; i < PathParent.Instructions.Count; i++)
				{
					if (PathParent.Instructions[i] is RsActionInstruction)
					{
						RsActionInstruction ActionInstr = (RsActionInstruction)PathParent.Instructions[i];
						if (ActionInstr.Name.ToLower() == "waitsynctask")
						{
							RsInstructionArgument TaskListArg = ActionInstr.InstructionArguments["TaskList"];
							if (TaskListArg == null)
							{
								break;
							}
							TaskListName = TaskListArg.Value;
							break;
						}
					}	
				}
			}

			if ( TaskListName.Length > 0)
			{ 
				RsTask ParentTask = instr.GetInternalParentOfType<RsTask>();
				// The local declaration is tried first; controller data is awaited only when the
				// task has no matching "tasks" declaration.
				RsGenericDataDeclaration RsGenericDataDeclaration = ParentTask.FindGenericDataDeclarationsByTypeAndName("tasks", TaskListName);
				if (RsGenericDataDeclaration == null)
				{
					RsGenericDataDeclaration = await ParentTask.GetControllerDataByNameAndDataType("tasks", TaskListName);
				}
				// Only arrays with a first dimension above 1 are parsed; otherwise the result
				// stays empty.
				if (RsGenericDataDeclaration != null && RsGenericDataDeclaration.GetDimensions()[0] > 1)
				{
					// Each comma-separated part yields a name only if it holds exactly one quoted
					// string. Example: [["T_ROB1"],["T_ROB2"]] splits into [["T_ROB1"] and
					// ["T_ROB2"]], each splitting on quotes into three pieces whose middle piece
					// is the name.
					string[] TaskNames = RsGenericDataDeclaration.InitialExpression.Split(',');
					foreach(string TaskName in TaskNames)
					{
						string[] NameSplitValues = TaskName.Split('\"');
						if( NameSplitValues.Length == 3)
						{
							SyncIdentList.Add( NameSplitValues[1]);
						}
					}
				}
			}

			return SyncIdentList;
		}
		/// <summary>
		/// Uses the same backward or forward search as GetSyncTasksList, but returns the found
		/// action's SyncID argument value. ID receives the parsed integer, or stays -1 when there
		/// is no enabled integer ID; empty string when no matching action is found.
		/// </summary>
		public static string GetSyncIdentName(this RsMoveInstruction instr, out int ID)
		{
			ID = -1;

			RsPathProcedure PathParent = (instr.Parent as RsPathProcedure);
			int iPathIndex = instr.GetPathInstructionIndex();

			RsInstructionArgument SyncID = instr.InstructionArguments["ID"];
			if (SyncID != null && SyncID.Enabled == true)
			{
				int SyncInstrID = 0;
				if (int.TryParse(SyncID.Value, out SyncInstrID))
				{
					ID = SyncInstrID;
					for (int i = iPathIndex; i >= 0; i--)
					{
						if (PathParent.Instructions[i] is RsActionInstruction)
						{
							RsActionInstruction ActionInstr = (RsActionInstruction)PathParent.Instructions[i];
							if (ActionInstr.Name.ToLower() == "syncmoveon")
							{
								return ActionInstr.InstructionArguments["SyncID"].Value;
							}
						}
					}
				}
			}
			else
			{
				for (int i = iPathIndex; i < PathParent.Instructions.Count; i++)
				{
					if (PathParent.Instructions[i] is RsActionInstruction)
					{
						RsActionInstruction ActionInstr = (RsActionInstruction)PathParent.Instructions[i];
						if (ActionInstr.Name.ToLower() == "waitsynctask")
						{
							return ActionInstr.InstructionArguments["SyncID"].Value;
						}
					}
				}
			}
			return string.Empty;
		}


		#region TargetFunction
		/// <summary>
		/// Returns the function properties already attached to the to target, or null when the
		/// target has none.
		/// </summary>
		public static RsTargetFunction GetToTargetEmbeddedFunction( this RsMoveInstruction instr )
		{
			RsTargetFunction TargetFunction = null;
			RsTarget TargetWithFuncProps = instr.GetToTarget();
			if( TargetWithFuncProps != null )
			{
				if( TargetWithFuncProps.HasRsTargetFunctionProperties() )
				{
					TargetFunction = TargetWithFuncProps.GetRsTargetFunctionProperties();
				}
			}
			return TargetFunction;
		}

		/// <summary>
		/// Parses the to-point text as a target function call. The first parameter is taken as the
		/// target name, which is looked up among the task's targets for the instruction's work
		/// object. The result holds the function name, the full parameter text and the base
		/// target's unique id; null when not a function or the target is not found.
		/// </summary>
		public static RsTargetFunction GetToTargetFunction( this RsMoveInstruction instr )
		{
			RsTargetFunction TargetFunction = null;
			string TargetName = string.Empty;
			string FunctionName = string.Empty;

			RsInstructionArgument ToPointArg = instr.GetToPointArgument();

			RsTask ParentTask = instr.GetInternalParentOfType<RsTask>();

			if( ToPointArg != null && IsTgtNameEmbedInFunction( ToPointArg.Value, out FunctionName ) )
			{
				string Params;

				TargetName = GetTgtNameFromFunction( ToPointArg.Value, FunctionName, out Params );
				if( FunctionName != string.Empty && TargetName != string.Empty )
				{
					RsTarget[] Targets = ParentTask.FindTargetsByWorkObject( instr.GetWorkObject() );

					for( int i = 0; i < Targets.Length; i++ )
					{
						if( Targets[i].Name == TargetName )
						{
							RsTarget FoundTarget = Targets[i];
							TargetFunction = new RsTargetFunction( FunctionName, Params, FoundTarget.UniqueId );
							break;
						}
					}
				}
			}
			return TargetFunction;
		}

		/// <summary>
		/// Attaches a RelTool function relating the to target to Reference; nothing happens when
		/// there is no to target.
		/// </summary>
		public static void AddRelToolFunction( this RsMoveInstruction instr, RsTarget Reference, bool changedApproach = false )
		{
			RsTarget SelectedTarget = instr.GetToTarget();
			if( SelectedTarget == null )
			{
				return;
			}
			RsTargetRelToolFunction rtTargetFunc = new RsTargetRelToolFunction( Reference, SelectedTarget, changedApproach );

			SelectedTarget.SetRsTargetFunctionProperties( rtTargetFunc );
		}

		/// <summary>
		/// Replaces the rotation with the reference's while keeping the translation, but only when
		/// some Euler angle differs by more than 1e-3, so near-equal frames are left untouched.
		/// </summary>
		public static void UpdateOrientationToReference( this RsMoveInstruction instr, RsTarget reference )
		{
			RsTarget selTarget = instr.GetToTarget();
			if( selTarget == null )
				return;
			if( System.Math.Abs( selTarget.RobTarget.Frame.RX - reference.RobTarget.Frame.RX ) > 1e-3 ||
					System.Math.Abs( selTarget.RobTarget.Frame.RY - reference.RobTarget.Frame.RY ) > 1e-3 ||
					System.Math.Abs( selTarget.RobTarget.Frame.RZ - reference.RobTarget.Frame.RZ ) > 1e-3 )
			{
				selTarget.RobTarget.Frame.Matrix = new Matrix4( selTarget.RobTarget.Frame.Translation, reference.RobTarget.Frame.Matrix.Quaternion );
			}
		}

		/// <summary>
		/// Unlike UpdateOrientationToReference, the orientation is always overwritten before the
		/// Offs function is attached.
		/// </summary>
		public static void AddOffsFunction( this RsMoveInstruction instr, RsTarget reference, bool changedApproach = false )
		{
			RsTarget selTarget = instr.GetToTarget();
			if( selTarget == null )
			{
				return;
			}
			// set the target orientation to the reference
			selTarget.RobTarget.Frame.Matrix = new Matrix4( selTarget.RobTarget.Frame.Translation, reference.RobTarget.Frame.Matrix.Quaternion );
			RsTargetOffsFunction offsTargetFunc = new RsTargetOffsFunction( reference, selTarget, changedApproach );
			selTarget.SetRsTargetFunctionProperties( offsTargetFunc );
		}

		/// <summary>
		/// Turns a function-based to-point into a real target. It finds the base target by unique
		/// id, copies it, and applies the Offs translation or the RelTool matrix to the copy. It
		/// then points the to-point argument at the copy and stores the function on it. Names other
		/// than Offs and RelTool, or invalid functions, leave everything unchanged.
		/// </summary>
		public static void ConvertTargetFunctionToTarget( this RsMoveInstruction instr, RsTargetFunction TargetFunction )
		{
			RsTarget[] Targets = instr.GetInternalParentOfType<RsTask>().FindTargetsByWorkObject( instr.GetWorkObject() );
			RsTarget FoundTarget = null;
			for( int i = 0; i < Targets.Length; i++ )
			{
				if( Targets[i].UniqueId == TargetFunction.TargetUniqueId )
				{
					FoundTarget = Targets[i];
					break;
				}
			}
			if( FoundTarget != null )
			{
				RsInstructionArgument ToPointArg = instr.GetToPointArgument();
				if( ToPointArg != null )
				{
					RsTarget AdaptedRsTarget = null;
					if( TargetFunction.Name == "Offs" )
					{
						RsTargetOffsFunction OffsFunction = new RsTargetOffsFunction( TargetFunction );
						if( OffsFunction.Valid )
						{
							AdaptedRsTarget = FoundTarget.CreateCopy( "of" );
							Vector3 offset = OffsFunction.GetOffset( true );
							// Offs shifts only the translation of the copy; its orientation stays
							// that of the base target.
							AdaptedRsTarget.RobTarget.Frame.Translation = AdaptedRsTarget.RobTarget.Frame.Translation.Add( offset );
						}
					}
					else if( TargetFunction.Name == "RelTool" )
					{
						RsTargetRelToolFunction RelToolFunction = new RsTargetRelToolFunction( TargetFunction );
						if( RelToolFunction.Valid )
						{
							AdaptedRsTarget = FoundTarget.CreateCopy( "rt" );
							Matrix4 offset = RelToolFunction.GetOffset( true );
							// RelTool post-multiplies the base global matrix by the offset, so the
							// offset is applied in the base target's own frame.
							AdaptedRsTarget.Transform.GlobalMatrix = FoundTarget.Transform.GlobalMatrix.Multiply( offset );
						}
					}
					if( AdaptedRsTarget != null )
					{
						ToPointArg.Value = AdaptedRsTarget.Name;
						AdaptedRsTarget.SetRsTargetFunctionProperties( TargetFunction );
						// The copy takes a role outside the process: a base ProcStart becomes
						// Approach, a base ProcEnd becomes Depart, and anything else becomes Air.
						PpInstructionType ppInstructionType = FoundTarget.GetInstructionType();
						if( ppInstructionType == PpInstructionType.ProcStart )
						{
							AdaptedRsTarget.SetInstructionType( PpInstructionType.Approach );
						}
						else if( ppInstructionType == PpInstructionType.ProcEnd )
						{
							AdaptedRsTarget.SetInstructionType( PpInstructionType.Depart );
						}
						else
						{
							AdaptedRsTarget.SetInstructionType( PpInstructionType.Air );
						}
					}
				}
			}
		}

		/// <summary>
		/// Recomputes the existing to target from its base target, found by unique id, so that
		/// edits to the base propagate. The frame and external axes are reset from the base before
		/// the offset is applied. The function properties are reattached even when the offset is
		/// invalid, in which case the target is left as a plain copy of the base.
		/// </summary>
		public static void UpdateTargetFromEmbededFunction( this RsMoveInstruction instr, RsTargetFunction TargetFunction )
		{
			RsTarget[] Targets = instr.GetInternalParentOfType<RsTask>().FindTargetsByWorkObject( instr.GetWorkObject() );
			RsTarget BaseTarget = null;
			for( int i = 0; i < Targets.Length; i++ )
			{
				if( Targets[i].UniqueId == TargetFunction.TargetUniqueId )
				{
					BaseTarget = Targets[i];
					break;
				}
			}
			if( BaseTarget != null )
			{
				RsTarget AdaptedRsTarget = instr.GetToTarget();
				if( AdaptedRsTarget != null )
				{
					// copy orientation from function base target
					AdaptedRsTarget.RobTarget.Frame.GlobalMatrix = BaseTarget.RobTarget.Frame.GlobalMatrix;
					AdaptedRsTarget.RobTarget.SetExternalAxes( BaseTarget.RobTarget.GetExternalAxes( false ), false );

					if( TargetFunction.Name == "Offs" )
					{
						RsTargetOffsFunction OffsFunction = new RsTargetOffsFunction( TargetFunction );
						if( OffsFunction.Valid )
						{
							Vector3 offset = OffsFunction.GetOffset( true );
							AdaptedRsTarget.RobTarget.Frame.Translation = BaseTarget.RobTarget.Frame.Translation.Add( offset );
						}
					}
					else if( TargetFunction.Name == "RelTool" )
					{
						RsTargetRelToolFunction RelToolFunction = new RsTargetRelToolFunction( TargetFunction );
						if( RelToolFunction.Valid )
						{
							Matrix4 offset = RelToolFunction.GetOffset( true );
							AdaptedRsTarget.Transform.GlobalMatrix = BaseTarget.Transform.GlobalMatrix.Multiply( offset );
						}
					}

					AdaptedRsTarget.SetRsTargetFunctionProperties( TargetFunction );
				}
			}
		}

		/// <summary>
		/// Matching is by substring anywhere in the lower-cased text and is checked in the order
		/// reltool, offs, calcrobt, so the first hit decides the name.
		/// </summary>
		static bool IsTgtNameEmbedInFunction( string funcNameWithPara, out string functionName )
		{
			functionName = "";
			if( funcNameWithPara.ToLower().Contains( "reltool" ) )
			{
				functionName = "RelTool";
				return true;
			}
			else if( funcNameWithPara.ToLower().Contains( "offs" ) )
			{
				functionName = "Offs";
				return true;
			}
			else if( funcNameWithPara.ToLower().Contains( "calcrobt" ) )
			{
				functionName = "calcrobt";
				return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the text from the first '(' found at index 1 or later up to, but not including,
		/// the last character. Example: "Offs(p10,0,0,50)" has length 16 and '(' at 4, so
		/// Substring(5, 10) gives "p10,0,0,50", and the method returns "p10". Without a '(' both
		/// outputs are empty.
		/// </summary>
		public static string GetTgtNameFromFunction( string funcNameWithPara, string functionName, out string FunctionText )
		{
			string sFuncName = funcNameWithPara.Trim();
			int iIdxFuncName = sFuncName.ToLower().IndexOf( functionName );
			int iLen = functionName.Length;
			int iIdxFirstBrack = sFuncName.IndexOf( "(", 1 );
			if( iIdxFirstBrack < 0 )
			{
				FunctionText = string.Empty;
				return string.Empty;
			}
			int iIdxLastBrack = sFuncName.IndexOf( ")", iIdxFirstBrack );

			FunctionText = sFuncName.Substring( iIdxFirstBrack + 1, sFuncName.Length - 2 - iIdxFirstBrack ).Trim();

			string[] ArgPara = FunctionText.Split( ',' ); // assuming first parameter is the target
			return ArgPara[0].Trim();
		}

		#endregion TargetFunction


		#region Mech Unit

		/// <summary>
		/// Collects the MechUnit values of ActUnit… action instructions placed before this
		/// instruction in its path. Values are distinct and kept in first-seen order; the list is
		/// empty for the first instruction.
		/// </summary>
		public static List<string> GetPriorReferencedMechUnitNames( this RsMoveInstruction instr )
		{
			List<string> MechUnitNames = new List<string>();

			RsPathProcedure ParentPath = instr.GetInternalParentOfType<RsPathProcedure>();

			int iIndex = instr.GetPathInstructionIndex();
			if( iIndex > 0 )
			{
				for( int i = 0; i < iIndex; i++ )
				{
					if( ParentPath.Instructions[i] is DRAVEVIO.Robotics.RobotStudio.Stations.RsActionInstruction )
					{
						DRAVEVIO.Robotics.RobotStudio.Stations.RsActionInstruction ActInstr = (DRAVEVIO.Robotics.RobotStudio.Stations.RsActionInstruction)ParentPath.Instructions[i];
						if( ActInstr.Name.ToLower().StartsWith( "actunit" ) )
						{
							RsInstructionArgument MechUnit = ActInstr.InstructionArguments["MechUnit"];
							if( MechUnit != null && !MechUnitNames.Contains( MechUnit.Value ) )
							{
								MechUnitNames.Add( MechUnit.Value );
							}
						}
					}
				}
			}

			return MechUnitNames;
		}

		#endregion Mech Unit


		#region Attributable
		/// <summary>
		/// Writes the int attribute only when it is missing or holds a different value, so
		/// unchanged values cause no write. All exceptions, including a null object, are swallowed.
		/// </summary>
		public static void WriteIntAttribute( this ProjectObject Obj, string Key, int value )
		{
			try
			{
				if( Obj.Attributes.ContainsAttributeKey( Key ) )
				{
					if( value != ReadIntAttribute( Obj, Key ) )
					{
						Obj.Attributes.Add( Key, value );
					}
				}
				else
				{
					Obj.Attributes.Add( Key, value );
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Returns Default when the key is missing, the object is null, or the stored value cannot
		/// be cast to int.
		/// </summary>
		public static int ReadIntAttribute( this ProjectObject Obj, string Key, int Default )
		{
			try
			{
				if( Obj.Attributes.ContainsAttributeKey( Key ) )
				{
					return (int)Obj.Attributes[Key];
				}
				return Default;
			}
			catch
			{
				return Default;
			}
		}

		/// <summary>
		/// Same as the overload above with 0 as the fallback; WriteIntAttribute uses it for its
		/// change check.
		/// </summary>
		public static int ReadIntAttribute( ProjectObject Obj, string Key )
		{
			try
			{
				if( Obj.Attributes.ContainsAttributeKey( Key ) )
				{
					return (int)Obj.Attributes[Key];
				}
				return 0;
			}
			catch
			{
				return 0;
			}
		}
		#endregion
	}




}
