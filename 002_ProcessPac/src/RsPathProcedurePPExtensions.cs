/*
 * Extension methods for path procedures. They store process metadata on the procedure as object
 * attributes: the procedure type, the part component and a markup group (both the group object and
 * its unique id). They also walk a procedure's instruction list by index to find move
 * instructions, which are recognized by comparing each entry's TypeDisplayName with the move
 * instruction type name. GetProcessPath builds a process segment from a start move through vias to
 * an end move, using GetPriorMoveInstruction, GetPathFromExecutedInstruction and
 * GetNextMoveInstruction to add approach and depart moves. GetPathCallInstruction gathers called
 * procedures, and GetSyncTasksList uses that list to turn task list data names into task names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace DRAVEVIO.Robotics.ProcessPac
{
	public static class RsPathProcedurePPExtensions
	{
		/// <summary>
		/// Attribute key for the procedure type. SetPathProcedureType writes it as an int, but
		/// CheckProcedureType also accepts a string stored under it.
		/// </summary>
		const string cKeyPathProcedureType = "ppKeyPathType";
		public static PpPathProcedureType GetPathProcedureType(this RsPathProcedure path)
		{
			return RsPathProcedurePPExtensions.CheckProcedureType(path);
		}
		/// <summary>
		/// Picks a branch by the runtime type of the stored value: an int is cast to the enum
		/// unless it is -1, and a string is parsed by enum name. A missing key, any other value
		/// type, an empty string, -1 or any exception all give ServicePath, so callers never see an
		/// exception from here.
		/// </summary>
		public static PpPathProcedureType CheckProcedureType(RsPathProcedure pathProc)
		{
			try {
				if(pathProc.Attributes.ContainsAttributeKey(RsPathProcedurePPExtensions.cKeyPathProcedureType))
				{
					switch(pathProc.Attributes[RsPathProcedurePPExtensions.cKeyPathProcedureType])
					{
						case int KeyPathType:
							int iType = ObjAttributes.ReadInt(pathProc, cKeyPathProcedureType);
							if(iType != -1)
								return (PpPathProcedureType)iType;
							break;
				
						case string KeyPathTypeText:
							string s = ObjAttributes.ReadString(pathProc,  cKeyPathProcedureType);
							if(!string.IsNullOrEmpty(s))
								return (PpPathProcedureType)Enum.Parse(typeof(PpPathProcedureType), s);
							break;
						default:
							break;
					}
				}				
			} catch (Exception){
				return PpPathProcedureType.ServicePath;
			}	
			return PpPathProcedureType.ServicePath;
		}		
		
		
		
		
		/// <summary>
		/// Always stores the numeric enum value, so later reads take the int branch of
		/// CheckProcedureType.
		/// </summary>
		public static void SetPathProcedureType(this RsPathProcedure path, PpPathProcedureType ProcedureType)
		{
			ObjAttributes.WriteInt(path, cKeyPathProcedureType, (int)ProcedureType);
		}
		
		const string cKeyPartComponent = "ppKeyPartComponent";

		public static string GetPartComponent(this RsPathProcedure path)
		{
			return ObjAttributes.ReadString(path,  cKeyPartComponent);
		}

		public static void SetPartComponent(this RsPathProcedure path, string partComponent)
		{
			ObjAttributes.WriteString(path, cKeyPartComponent, partComponent);
		}
		
		const string cKeyMarkUpGroup = "ppKeyMarkUpGroup";
		public static void SetMarkUpGroupInfo(this RsPathProcedure path, GraphicComponentGroup gc)
		{
			ObjAttributes.WriteGCG(path, cKeyMarkUpGroup, gc);
		}
		
		public static GraphicComponentGroup GetMarkUpGroupInfo(this RsPathProcedure path)
		{
			return ObjAttributes.ReadGCG(path, cKeyMarkUpGroup);
		}
		
		const string cKeyMarkUpGroupUniqueId = "ppKeyMarkUpGroupUniqueId";
		/// <summary>
		/// Stores only the group's UniqueId, unlike SetMarkUpGroupInfo, which stores the group
		/// itself; GetMarkupGroup resolves this id back to a group.
		/// </summary>
		public static void SetMarkUpGroupUniqueId(this RsPathProcedure path, GraphicComponentGroup gc)
		{
			var Id = gc.UniqueId;
			ObjAttributes.WriteString(path, cKeyMarkUpGroupUniqueId, Id);
		}
		/// <summary>
		/// The empty default passed to the read is what GetMarkupGroup treats as meaning no group
		/// is linked.
		/// </summary>
		public static string GetMarkUpGroupUniqueId(this RsPathProcedure path)
		{
			return ObjAttributes.ReadString(path, cKeyMarkUpGroupUniqueId, string.Empty);
		}
		
		/// <summary>
		/// Searches the owning station two levels deep. Among the top-level components whose
		/// TypeDisplayName is "Group", it checks their direct children that are also groups and
		/// returns the first whose UniqueId matches the stored id. Groups at the top level itself,
		/// or deeper than the second level, are never matched. Returns null when no id is stored or
		/// nothing matches.
		/// </summary>
		public static GraphicComponentGroup GetMarkupGroup(this RsPathProcedure path)
		{
			GraphicComponentGroup gcgReturn = null;
			var Id = path.GetMarkUpGroupUniqueId();
			if(Id == string.Empty)
				return gcgReturn;
			var Stn = path.GetInternalParentOfType<Station>();
			foreach(var gc in Stn.GraphicComponents){
				if(gc.TypeDisplayName == "Group")
				{
					var gcgS = (GraphicComponentGroup)gc;
					foreach(var p in gcgS.Children)
					{
						if(p.TypeDisplayName == "Group")
						{
							var gcg = (GraphicComponentGroup)p;	
							if(Id == gcg.UniqueId)
							{
								gcgReturn = gcg;
								// This break leaves only the inner loop; the check after it stops
								// the outer loop once a match is set.
								break;
							}					
						}
					}
				}
				if(gcgReturn != null)
					break;			
			}
			return gcgReturn;
		}
		
		/// <summary>
		/// Compares the procedure that owns the instruction with this one. Any exception from the
		/// parent lookup or from Equals gives false.
		/// </summary>
		public static bool IsChild(this RsPathProcedure p, RsInstruction Instruction)
		{
			bool bReturn = false;
			try{
				var parentPath = Instruction.GetInternalParentOfType<RsPathProcedure>();
				bReturn = p.Equals(parentPath);		
			}catch{}			
			return bReturn;
		}
		
		/// <summary>
		/// Returns the position of instr in the full instruction list, so non-move instructions
		/// count too. Returns -1 when path is null or instr is not in it.
		/// </summary>
		public static int GetPathInstructionIndex(this RsPathProcedure path, RsInstruction instr)
		{
			var iReturn = -1;
			if(path != null)
			{
				for(int i = 0; i < path.Instructions.Count; i++)
				{
					if(path.Instructions[i].Equals(instr))
					{
						iReturn = i;
						break;
					}
				}			
			}	
			return iReturn;
		}
		
		/// <summary>
		/// Same as GetPathInstructionIndex, but it only compares entries whose TypeDisplayName is
		/// the move instruction type name; the returned index still counts every instruction.
		/// </summary>
		public static int GetPathMoveInstructionIndex(this RsPathProcedure path, RsMoveInstruction instr)
		{
			var iReturn = -1;
			if(path != null)
			{
				for(int i = 0; i < path.Instructions.Count; i++)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						if(((RsMoveInstruction)path.Instructions[i]).Equals(instr))
						{
							iReturn = i;
							break;
						}
					}
				}			
			}	
			return iReturn;
		}
		
		/// <summary>
		/// Also reports whether instr is the first move in the path. The flag starts true and is
		/// cleared by each earlier move that does not match. If instr is not found, the flag ends
		/// false when the path has any move, and true when it has none. Unlike the overload above,
		/// path must not be null.
		/// </summary>
		public static int GetPathMoveInstructionIndex(this RsPathProcedure path, RsMoveInstruction instr, out bool IsFirstMoveInstruction)
		{
			var iReturn = -1;
			IsFirstMoveInstruction = true;
			for(int i = 0; i < path.Instructions.Count; i++)
			{
				if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
				{
                    if (((RsMoveInstruction)path.Instructions[i]).Equals(instr))
                    {
                        iReturn = i;
                        break;
                    }
                    else{
                    	IsFirstMoveInstruction = false;
                    }                    
				}
			}		
			return iReturn;
		}
		
		/// <summary>
		/// Index of the first move instruction in the list, or -1 when there is none.
		/// </summary>
		public static int GetPathFirstMoveInstructionIndex(this RsPathProcedure path)
		{
			var iReturn = -1;
			for(int i = 0; i < path.Instructions.Count; i++)
			{
				if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
				{
					iReturn = i;
					break;
				}
			}					
			return iReturn;
		}
		
		/// <summary>
		/// Prüft ob eine Lead In - Sequenz vorhanden ist. Wird eine ApproachInstruction gefunden,
		/// prüft die Methode ob ein StartInstruction vorhanden ist. Ist ein StratInstruction vorhanden, wird der 
		/// ein validen Path-Array zurück gegeben. 
		/// </summary>
		/// <returns>The process path.</returns>
		/// <param name="path">Path.</param>
		/// <param name="StartIndex">StartIndex.</param>
		public static RsMoveInstruction[] GetProcessPath(this RsPathProcedure path, int StartIndex, bool IncludeApproach, bool IncludeDepart, bool StartWithExecutedOrJoint)
		{
			// The instruction at StartIndex must be a move instruction, or the cast throws. A
			// ProcStart there is used directly, and a ProcVia or ProcEnd starts a backward search
			// for the nearest ProcStart. Any other type leaves bStartPathFound false, and the
			// result is an empty array.
			bool bStartPathFound = false;	
			int foundIndex = StartIndex;		
			var currentMoveInstruction = (RsMoveInstruction)path.Instructions[foundIndex];
			var instructionType = currentMoveInstruction.GetInstructionType();
			if(instructionType == PpInstructionType.ProcStart)
			{
				bStartPathFound = true;
			}else if(instructionType == PpInstructionType.ProcVia || instructionType == PpInstructionType.ProcEnd)
			{
				// The backward scan includes StartIndex itself. When a ProcStart is found,
				// currentMoveInstruction holds it, and it becomes the first process move added
				// below.
				for(int i = StartIndex; i >= 0; i--)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						currentMoveInstruction = (RsMoveInstruction)path.Instructions[i];
						if(currentMoveInstruction.GetInstructionType() == PpInstructionType.ProcStart)
						{
							bStartPathFound = true;
							foundIndex = i;	
							break;
						}
					}
				}
			}
			
			List<RsMoveInstruction> lstRetrunMoveInstructions = new List<RsMoveInstruction>();
			// The approach is the move just before the start. With StartWithExecutedOrJoint, every
			// move from the last MovedTo or joint move up to that prior move is taken, whatever
			// its type. Otherwise the prior move is added only if its type is Approach.
			if(IncludeApproach && bStartPathFound)
			{
				var approachFoundIndex = 0;
				var approachInstr = path.GetPriorMoveInstruction(foundIndex, out approachFoundIndex);
				
				if(approachInstr != null)
				{
					if(StartWithExecutedOrJoint){
						var Instructions = path.GetPathFromExecutedInstruction(approachFoundIndex);
						if(Instructions.Length > 0)
						{
							for(int j = 0; j < Instructions.Length; j++)
							{
								lstRetrunMoveInstructions.Add(Instructions[j]);
							}
						}							
					}else{
						var approachInstructionType = approachInstr.GetInstructionType();
						if( approachInstructionType == PpInstructionType.Approach)
						{
							lstRetrunMoveInstructions.Add(approachInstr);							
						}					
					}					
				}					
			}			
					
			// Needs at least one instruction after the start. A ProcStart that is the last
			// instruction returns only the approach moves already collected, if any.
			if(bStartPathFound && path.Instructions.Count > foundIndex + 1)
			{
				lstRetrunMoveInstructions.Add(currentMoveInstruction);
				// Non-move instructions are skipped. Example: for [Approach, ProcStart, ProcVia,
				// action, ProcEnd, Depart] with StartIndex 2 and approach and depart included
				// (StartWithExecutedOrJoint false), the start is found at 1 and the Approach at 0.
				// The scan then adds 2, skips 3, and adds 4 and the Depart at 5, giving five
				// moves. If no ProcEnd is reached, the start and vias collected so far are
				// returned.
				for(int i = foundIndex + 1; i < path.Instructions.Count; i++)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						currentMoveInstruction = (RsMoveInstruction)path.Instructions[i];
						instructionType = currentMoveInstruction.GetInstructionType();
						if(instructionType == PpInstructionType.ProcVia)
						{
							lstRetrunMoveInstructions.Add(currentMoveInstruction);							
						}else 
							if(instructionType == PpInstructionType.ProcEnd){							
								lstRetrunMoveInstructions.Add(currentMoveInstruction);	
								// The depart is the next move after the end, and it is added only
								// if its type is Depart.
								if(IncludeDepart)
								{
									var departInstr = path.GetNextMoveInstruction(i);
									if(departInstr != null)	
									{
										if(departInstr.GetInstructionType() == PpInstructionType.Depart)
										{
											lstRetrunMoveInstructions.Add(departInstr);
										}
									}
								}		
								break;						
							}							
						else{
							// Any other move type inside the segment discards everything
							// collected, the approach moves included, so an interrupted sequence
							// returns an empty array.
							lstRetrunMoveInstructions.Clear();
							break;
						}
					}
				}	
			}	
			return lstRetrunMoveInstructions.ToArray();
		}
		
		/// <summary>
		/// Liefert eine Liste mit MoveInstructions ab der letzten angefahrenen (MovedTo) oder Joint-Instruktion
		/// bis einschließlich StartIndex.
		/// </summary>
		/// <returns>RsMoveInstruction[]</returns>
		/// <param name="path">RsPathProcedure</param>
		/// <param name="StartIndex">Integer</param>
		public static RsMoveInstruction[] GetPathFromExecutedInstruction(this RsPathProcedure path, int StartIndex)
		{
			var LstInstructions = new List<RsMoveInstruction>();
            // Stays 0 when no earlier move qualifies, so the result then starts at the beginning
            // of the path. A negative StartIndex gives an empty array.
            int foundIndex = 0;
			if(StartIndex >= 0)
			{
				
				// Scans backwards from StartIndex, inclusive, for the nearest move whose target
				// configuration status is MovedTo or whose motion type is Joint. If StartIndex
				// itself qualifies, only that move is returned.
				for(int i = StartIndex; i >= 0; i--)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						var currentMoveInstruction = (RsMoveInstruction)path.Instructions[i];						
						if(currentMoveInstruction.GetToRobTargetConfigurationStatus() == ConfigurationStatus.MovedTo )
						{
							foundIndex = i;
							break;
						}else{
							if(currentMoveInstruction.GetMotionType() == MotionType.Joint)
							{
								foundIndex = i;
								break;
							}
							
						}
					}					
				}	
				
				// Collects moves in forward order from the found index through StartIndex.
				// Example: moves at 0 (Joint), 1 and 2, none MovedTo, with StartIndex 2, give [0,
				// 1, 2].
				for(int i = foundIndex; i <= StartIndex; i++)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						var currentMoveInstruction = (RsMoveInstruction)path.Instructions[i];
						LstInstructions.Add(currentMoveInstruction);
					}							
				}	
			}
			
			return LstInstructions.ToArray();
		}		
		
		/// <summary>
		/// Looks strictly before StartIndex. FoundIndex stays equal to StartIndex, and null is
		/// returned, when no move precedes it or StartIndex is 0 or less.
		/// </summary>
		public static RsMoveInstruction GetPriorMoveInstruction(this RsPathProcedure path, int StartIndex, out int FoundIndex)
		{
			FoundIndex = StartIndex;
			RsMoveInstruction miPrevMove = null;
			if(StartIndex > 0)
			{
				for(int i = StartIndex - 1; i >= 0; i--)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						FoundIndex = i;
						miPrevMove = (RsMoveInstruction)path.Instructions[i];
						break;
					}
				}
			}
			return miPrevMove;
		}
		
		/// <summary>
		/// First move strictly after StartIndex, or null when none follows.
		/// </summary>
		public static RsMoveInstruction GetNextMoveInstruction(this RsPathProcedure path, int StartIndex)
		{
			RsMoveInstruction miRet = null;
			if(StartIndex + 1 < path.Instructions.Count)
			{
				for(int i = StartIndex + 1; i < path.Instructions.Count; i++)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						miRet = (RsMoveInstruction)path.Instructions[i];
						break;
					}
				}
			}
			return miRet;
		}
		
		/// <summary>
		/// First move in the path, or null for an empty path or one without moves.
		/// </summary>
		public static RsMoveInstruction GetFirstMoveInstruction(this RsPathProcedure path)
		{
			RsMoveInstruction miRet = null;
			if(path.Instructions.Count > 0)
			{
				for(int i = 0; i < path.Instructions.Count; i++)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						miRet = (RsMoveInstruction)path.Instructions[i];
						break;
					}
				}
			}
			return miRet;
		}
		
		/// <summary>
		/// Scans from the end, so it returns the last move, or null when there is none.
		/// </summary>
		public static RsMoveInstruction GetLastMoveInstruction(this RsPathProcedure path)
		{
			RsMoveInstruction miRet = null;
			if(path.Instructions.Count > 0)
			{
				for(int i = path.Instructions.Count - 1; i >= 0; i--)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						miRet = (RsMoveInstruction)path.Instructions[i];
						break;
					}
				}
			}
			return miRet;
		}
		
		/// <summary>
		/// Starts with the task's active tool and work object names. Each move whose tool or wobj
		/// argument differs from "tool0" or "wobj0" overrides the matching name, so the last such
		/// move in the list wins.
		/// </summary>
		public static void GetUsedToolAndWObjNames(this RsPathProcedure Path, out string ToolName, out string WorkObjectName)
		{
			var Task = Path.GetInternalParentOfType <RsTask>();
			ToolName = Task.ActiveTool.Name;
			WorkObjectName = Task.ActiveWorkObject.Name;
			
			// If no move has a to-point argument, the active names are returned unchanged.
			if(Path.Instructions.OfType<RsMoveInstruction>().Count(mi => mi.GetToPointArgument() != null) == 0)
				return;
			for(int i=0; i<Path.Instructions.Count; i++)
			{
				if(Path.Instructions[i] is RsMoveInstruction){
					var mi = (DRAVEVIO.Robotics.RobotStudio.Stations.RsMoveInstruction)Path.Instructions[i];
					var argument = mi.GetToolArgument();
					if(argument.Value != "tool0"){
						ToolName = argument.Value;
					}
					var argumentw = mi.GetWObjArgument();
					if(argumentw.Value != "wobj0"){
						WorkObjectName = argumentw.Value;
					}					
				}
			}
		}	
		
		/// <summary>
		/// Collects the procedures called from this path, looked up by name in the task's module
		/// scope, without duplicates. Each newly added callee gets one further scan by
		/// GetPathCallInstructionNextLevel, so the result covers calls up to two levels deep;
		/// callees found at the second level are not scanned further.
		/// </summary>
		public static List<RsPathProcedure> GetPathCallInstruction(this RsPathProcedure path)
		{
			var LstPaths = new List<RsPathProcedure>();
			
			var task = path.GetInternalParentOfType<RsTask>();
			
			for(int i = 0; i < path.Instructions.Count; i++)
			{
				var instr = path.Instructions[i];
				if(instr.TypeDisplayName == typeof(RsPathCallInstruction).Name)
				{
					var currentPathProcedure = (RsPathCallInstruction)instr;					
					//Pfad holen von dem eine Instruction ausgeführt wird
					var execPath = task.FindPathProcedureFromModuleScope(currentPathProcedure.Name, "");
					if(execPath != null)
					{
						if(!LstPaths.Contains(execPath))
						{
							LstPaths.Add(execPath);	
							GetPathCallInstructionNextLevel(task, LstPaths);
						}	
					}			
				}
			}						
			
			return LstPaths;
		}
		
		/// <summary>
		/// Scans only the last entry of result, which the caller has just added, and appends its
		/// callees that are not listed yet.
		/// </summary>
		private static void GetPathCallInstructionNextLevel(RsTask task, List<RsPathProcedure> result)
		{
			RsPathProcedure path = result.Last();
			for(int i = 0; i < path.Instructions.Count; i++)
			{
				var instr = path.Instructions[i];
				if(instr.TypeDisplayName == typeof(RsPathCallInstruction).Name)
				{
					var currentPathProcedure = (RsPathCallInstruction)instr;					
					//Pfad holen von dem eine Instruction ausgeführt wird
					var execPath = task.FindPathProcedureFromModuleScope(currentPathProcedure.Name, "");
					if(execPath != null)
					{
						if(!result.Contains(execPath))
						{
							result.Add(execPath);	
						}	
					}			
				}
			}						
		}
		
		/// <summary>
		/// Two modes, chosen by ID. For ID &gt;= 0, matching starts after a SyncMoveOn action (name
		/// compared after lowercasing) whose SyncID equals SyncIdentName; the first later move with
		/// an enabled ID argument that parses to ID is returned. For a negative ID, moves are
		/// scanned until a matching WaitSyncTask. Each move without an enabled ID argument becomes
		/// the candidate, and each move with one resets it to null, so the result is the last move
		/// before that action if it carries no ID. Without such an action, the result reflects the
		/// last move in the path.
		/// </summary>
		public static RsMoveInstruction GetMultiMoveMoveInstruction(this RsPathProcedure path, string SyncIdentName, int ID)
		{
			RsMoveInstruction miRet = null;
			if(ID >= 0)
			{
				bool bStartCount = false;
				for(int i = 0; i < path.Instructions.Count; i++)
				{
					if(bStartCount && path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						var instructionArgumentID = ((RsMoveInstruction)path.Instructions[i]).InstructionArguments["ID"];
						if(instructionArgumentID != null && instructionArgumentID.Enabled)
						{
							int foundID = 0;
							if(int.TryParse(instructionArgumentID.Value, out foundID) && foundID == ID){
								if(!(path.Instructions[i] is RsMoveInstruction))
								{
									return null;
								}
								return (RsMoveInstruction)path.Instructions[i];
							}
						}
						
					}else if(!bStartCount && path.Instructions[i].TypeDisplayName == typeof(RsActionInstruction).Name){
						var actionInstruction = (RsActionInstruction)path.Instructions[i];
						if(actionInstruction.Name.ToLower() == "syncmoveon" && ((RsInstruction)actionInstruction).InstructionArguments["SyncID"].Value == SyncIdentName)
						{
							bStartCount = true;
						}				
					}				
				}			
			}else{
				for(int i = 0; i < path.Instructions.Count; i++)
				{
					if(path.Instructions[i].TypeDisplayName == typeof(RsMoveInstruction).Name)
					{
						var moveInstruction = (RsMoveInstruction)path.Instructions[i];
						var argumentID = moveInstruction.InstructionArguments["ID"];
						if(argumentID != null && argumentID.Enabled)
						{
							miRet = null;
						}else{
							miRet = (RsMoveInstruction)path.Instructions[i];	
						}						
					}else if(path.Instructions[i].TypeDisplayName == typeof(RsActionInstruction).Name){
						var actionInstruction = (RsActionInstruction)path.Instructions[i];
						if(actionInstruction.Name.ToLower() == "waitsynctask" && actionInstruction.InstructionArguments["SyncID"].Value == SyncIdentName)
						{
							return miRet;
						}				
					}	
				}
			}
			return miRet;
		}		
		
		/// <summary>
		/// Gathers the distinct TaskList argument values of SyncMoveOn and WaitSyncTask actions in
		/// the path and, when requested, in its called procedures. It looks up each value as
		/// "tasks" data, first among the task's declarations and then, asynchronously, from the
		/// controller. Returns distinct task names, or an empty list for a null path.
		/// </summary>
		public static async Task<List<string>> GetSyncTasksList(this RsPathProcedure path, bool IncludeProcCalls)
        {
            List<String> result = new List<String>();
            List<String> taskListDataNames = new List<String>();
            if (path == null)
                return result;
            List<RsPathProcedure> paths = new List<RsPathProcedure>();
            paths.Add(path);
            if (IncludeProcCalls)
            {
                var paths2 = path.GetPathCallInstruction();
                if (paths2.Count > 0)
                    paths.AddRange(paths2);
            }
            for (int j = 0; j < paths.Count; j++)
            {
                for (int i = 0; i < paths[j].Instructions.Count; i++)
                {
                    if (paths[j].Instructions[i] is RsActionInstruction)
                    {
                        RsActionInstruction rai = (RsActionInstruction)paths[j].Instructions[i];
                        if (rai.Name.ToLower() == "syncmoveon" || rai.Name.ToLower() == "waitsynctask")
                        {
                            RsInstructionArgument taskList = rai.InstructionArguments["TaskList"];
                            if (taskList != null && !taskListDataNames.Contains(taskList.Value))
                                taskListDataNames.Add(taskList.Value);
                        }
                    }
                }
            }
            if (taskListDataNames.Count > 0)
            {
                RsTask task = path.GetInternalParentOfType<RsTask>();
                for (int i = 0; i < taskListDataNames.Count; i++)
                {
                    string taskName = taskListDataNames[i];
                    var taskListData = task.FindGenericDataDeclarationsByTypeAndName("tasks", taskName);
                    if(taskListData == null)
                    	taskListData = await task.GetControllerDataByNameAndDataType("tasks", taskName);
                    if (taskListData != null)
                    {
                        // Only array data whose first dimension is above 1 is read; a
                        // single-element array or unresolved data adds nothing.
                        if (taskListData.GetDimensions()[0] > 1)
                        {
                            var tasksList = taskListData.InitialExpression.Split(new char[] { ',' });
                            foreach (var item in tasksList) 
                            {
                            	// Each comma-separated piece is split on double quotes, and a
                            	// piece giving exactly three parts contributes its middle part.
                            	// Example: [["A"],["B"]] splits into [["A"] and ["B"]], which give
                            	// A and B.
                            	var tasksListName = item.Split(new char[]{'\"'});
                            	if(tasksListName.Length == 3)
                        		{
                            		if (!result.Contains(tasksListName[1]))
                            		    result.Add(tasksListName[1]);
    							}                           
                            }                            
                        }
                    }
                }
            }
            return result;
        }		
	}
}
