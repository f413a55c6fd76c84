/*
 * Static helpers for the arc and VR tooling. They wrap station edits in undo steps, animate the
 * active robot, and track where needed, toward a requested pose. They also build the process-path
 * instructions (approach, process, inserted and depart points) from process templates, and swap or
 * repair instruction templates. Template collections are stored as XML in station documents.
 * Before a path is synchronized, the helpers prepare it by activating the mechanical units it
 * needs and hiding everything else. They also compute surface normals by ray casting and
 * gravity-oriented external-axis values for positioner targets. The class holds no state of its
 * own; everything is read from and written to the station, its tasks, the selection and the undo
 * context.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIOInternal.ElementCommands;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics.VR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Every member is static, and no static fields are declared, so callers share nothing except
    /// the station objects passed in or reached through Station.ActiveStation, Project.UndoContext
    /// and Selection.
    /// </summary>
    public static class ArcHelperFunctions
    {
        /// <summary>
        /// Opens a named undo step, runs the edit and always ends the step in the finally block. If
        /// the edit throws, the step is rolled back and the exception is swallowed, so callers
        /// cannot tell success from failure by the return. They have to inspect the station
        /// afterwards if that matters.
        /// </summary>
        public static void WithUndo(string name, Action operation)
        {
            // The step must be opened before the edit runs so that every change made inside the
            // operation is recorded under this name.
            Project.UndoContext.BeginUndoStep(name);
            try
            {
                operation();
            }
            catch
            {
                // Cancel the undo and prevent the exception from propagating further
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                // "No matter what, take responsibility to end the undo
                // [because an invalid undoContext could be disastrous for the entire program]
                // if we're unsuccessful, but you could alternatively handle the failure in this
                // finally block"
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Same contract as WithUndo, except that the step is opened with AppendToUndoStep instead
        /// of BeginUndoStep. The rollback on exception and the unconditional EndUndoStep are the
        /// same.
        /// </summary>
        public static void WithUndoAppend(string name, Action operation)
        {
            Project.UndoContext.AppendToUndoStep(name);
            try
            {
                operation();
            }
            catch
            {
                // Cancel the undo and prevent the exception from propagating further
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                // "No matter what, take responsibility to end the undo
                // [because an invalid undoContext could be disastrous for the entire program]
                // if we're unsuccessful, but you could alternatively handle the failure in this
                // finally block"
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Overload that passes forceAppend through to AppendToUndoStep. Everything else matches
        /// the two-argument version.
        /// </summary>
        public static void WithUndoAppend(string name, Action operation, bool forceAppend)
        {
            Project.UndoContext.AppendToUndoStep(name, forceAppend);
            try
            {
                operation();
            }
            catch
            {
                // Cancel the undo and prevent the exception from propagating further
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                // "No matter what, take responsibility to end the undo
                // [because an invalid undoContext could be disastrous for the entire program]
                // if we're unsuccessful, but you could alternatively handle the failure in this
                // finally block"
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Moves the task's mechanism so the active tool reaches NewPos, with four fallbacks in
        /// order. First reachability plus inverse kinematics. Then configuration enumeration on a
        /// temporary target. Then a shift of any prismatic track joints by the gap between the
        /// current and wanted tool position, followed by a second configuration search. Finally an
        /// animated joint move. Returns true only when joint values were found and the robot
        /// animation finished. Any exception is logged and yields false.
        /// </summary>
        public static async Task<bool> MoveActiveMechanismToPosition (RsTask Task, Matrix4 NewPos)
        {
            var success = false;
            try
            {
                var mech = Task.Mechanism;
                // Captured before anything moves; it is the start point for the final robot
                // interpolation even when the track has been moved in between.
                var jvStart = mech.GetJointValues();
                var init = mech.Transform.GlobalMatrix;
                // Inverting the mechanism base's global matrix and left-multiplying NewPos
                // expresses the wanted pose in the base frame. That base-relative pose is what
                // CanReachAsync receives together with the tool frame matrix.
                init = init.Inverse();
                var posLocal = init * NewPos;
                var isreachable = await mech.CanReachAsync(posLocal, Task.ActiveTool.Frame.Matrix);
                double[] jvTo = null;
                if (isreachable)
                {
                    // The base-relative pose is computed again in the same way for the inverse
                    // kinematics call.
                    var curpos = mech.Transform.GlobalMatrix;
                    var curLocal = curpos.Inverse();
                    var posFromLocal = curLocal * NewPos;
                    // A null result means no solution, which sends control into the fallback block
                    // below.
                    jvTo = await mech.CalculateInverseKinematicsAsync(posFromLocal, Task.ActiveTool.Frame.Matrix, false);
                }

                // Fallback path: reachable-by-configuration search, optionally after moving a
                // track.
                if(jvTo==null)
                {
                    RsTarget test = null;
                    // GetAllConfigurationsAsync needs a target object, so a temporary one is
                    // created at NewPos in its own undo step. It is removed again near the end of
                    // this block.
                    WithUndo("Add TestTarget", () =>
                    {
                        test = AddTestTarget(Task, NewPos);
                    });
                    // Enumerates every arm configuration that reaches the test target with the
                    // active tool.
                    var configs = await mech.GetAllConfigurationsAsync(test, Task.ActiveTool, true);
                    if (configs != null)
                    {
                        if (configs.Length > 0)
                        {
                            var configNow = GetConfigurationFromActiveMoveInstruction(mech);
                            // The selection helper receives all configurations, the mechanism's
                            // current configuration and the configuration of the selected move
                            // instruction, if any. It decides which configuration is listed first.
                            var selTools = new PpConfigurationSelectionTools(configs, mech.GetConfiguration(), configNow, "NoTarget", true);
                            var lst = selTools.GetSolutionList();
                            // The first entry of ConfigurationDatas supplies the joint values. Its
                            // order is decided inside PpConfigurationSelectionTools.
                            jvTo = selTools.ConfigurationDatas[0].ConfigurationData.GetJointValues();
                        }
                    }

                    // Returns the mechanism carrying the robot, or null when there is none; only
                    // then is the track move attempted.
                    Mechanism Track = mech.GetTrackAndOffset(out var offset);
                    if(jvTo == null && Track!=null)
                    {

                        // TrackMove is the world-space gap between the wanted position and the
                        // current tool centre point. Example: tool at (1.0, 0, 0.5) and NewPos at
                        // (1.8, 0, 0.5) give (0.8, 0, 0).
                        Vector3 PosChange = NewPos.Translation;
                        var moveLocal = Task.ActiveTool.Frame.GlobalMatrix;
                        Vector3 TrackMove = PosChange.Subtract(moveLocal.Translation);
                        var JointTypes = Track.GetJointTypes();
                        var jvStartT = Track.GetJointValues();
                        // Starts as a copy of the current track values so that non-prismatic
                        // joints keep their present values.
                        double[] jvToT = Track.GetJointValues();
                        // Lower and upper limits for every track joint, used to clamp each new
                        // prismatic value.
                        Track.GetJointLimits(jvToT, out double[] RotLower, out double[] RotUpper);
                        for (int t = 0; t < JointTypes.Length; t++)
                        {
                            // Only linear joints are shifted; rotational track joints stay as they
                            // are.
                            if (JointTypes[t] == JointType.Prismatic)
                            {
                                // The joint's global frame is the track's global matrix times the
                                // joint transform. Its z column is taken as the direction that
                                // joint travels, and it decides which world component of TrackMove
                                // applies.
                                Matrix4 trackGlobal = Track.Transform.GlobalMatrix;
                                Matrix4 jointTransGlobal = trackGlobal.Multiply(Track.GetJointTransform(t));
                                jointTransGlobal.Clean();
                                Vector3 axis3 = new Vector3(jointTransGlobal.z);
                                // Adds the matching TrackMove component to the present value and
                                // clamps it to the joint limits.
                                jvToT[t] = GetUpdatedJointValue(axis3, jvStartT[t], RotLower[t], RotUpper[t], TrackMove);
                            }

                        }

                        //Find the max distance
                        var dist = jvStartT.Zip(jvToT, (i, t) => System.Math.Abs(t - i)).Max();
                        // The animation callback receives an interpolation parameter t. Each frame
                        // sets interpolated track values and blocks with Wait until they are
                        // applied. Duration is the largest joint change divided by 4π, times 1.2.
                        // Example: a 0.8 change gives 0.8 / 12.566 × 1.2 ≈ 0.076.
                        await ApiServices.Graphics.Animation.Animate((t) =>
                        {
                            Track.SetJointValuesAsync(InterpolateArray(jvStartT, jvToT, t), false).Wait();
                        }, (dist / (4 * System.Math.PI) * 1.2), "VR Gantry Joint Move");

                        // Configurations are searched again from the new track position, with the
                        // same first-entry selection as before.
                        configs = await mech.GetAllConfigurationsAsync(test, Task.ActiveTool, true);
                        if (configs != null)
                        {
                            if (configs.Length > 0)
                            {
                                var configNow = GetConfigurationFromActiveMoveInstruction(mech);
                                var selTools = new PpConfigurationSelectionTools(configs, mech.GetConfiguration(), configNow, "NoTarget", true);
                                var lst = selTools.GetSolutionList();
                                jvTo = selTools.ConfigurationDatas[0].ConfigurationData.GetJointValues();
                            }
                        }
                    }
                    // The temporary target is removed in its own undo step whether or not joint
                    // values were found.
                    WithUndo("Remove TestTarget", () =>
                    {
                        RemoveTestTarget(Task, test);
                    });
                }

                // Robot joints are animated from jvStart to the chosen values. Example: a largest
                // change of π/2 gives (π/2) / (4π) × 1.2 = 0.15 as the duration.
                if (jvTo != null)
                {
                    var dist2 = jvStart.Zip(jvTo, (i, t) => System.Math.Abs(t - i)).Max();

                    await ApiServices.Graphics.Animation.Animate((t) =>
                    {
                        mech.SetJointValuesAsync(InterpolateArray(jvStart, jvTo, t), false).Wait();
                    }, (dist2 / (4 * System.Math.PI) * 1.2), "VR Robot Joint Move");
                    // Set only after the robot animation has been awaited, so a failure inside the
                    // animation leaves the result false.
                    success = true;
                }
            }
            catch (Exception e)
            {
                // Every failure inside the method ends here; the message is logged and false is
                // returned.
                Logger.AddMessage(new LogMessage("MoveActiveMechanismToPosition Error " + e.Message));
            }

            return success;
        }

        /// <summary>
        /// Linear blend per element: the result is the initial values at t = 0 and the target
        /// values at t = 1. Example: [0, 2] towards [4, 2] at t = 0.25 gives [1, 2]. Arrays of
        /// different length throw ArgumentException before anything is computed.
        /// </summary>
        private static double[] InterpolateArray(double[] initialValues, double[] targetValues, double t)
        {
            if (initialValues.Length != targetValues.Length)
                throw new ArgumentException("Non-matching array lengths.");

            var interpolatedValues = new double[initialValues.Length];
            for (int i = 0; i < interpolatedValues.Length; ++i)
            {
                interpolatedValues[i] = (1 - t) * initialValues[i] + t * targetValues[i];
            }
            return interpolatedValues;
        }

        /// <summary>
        /// Starts from the mechanism's current configuration and replaces it with the configuration
        /// of the to-target robtarget. That replacement only happens when exactly one object is
        /// selected, that object is a move instruction, and the instruction has a robtarget.
        /// </summary>
        private static ConfigurationData GetConfigurationFromActiveMoveInstruction(Mechanism mech)
        {
            var config = mech.GetConfiguration();
            var obj = Selection.SelectedObjects.SingleSelectedObject;
            if (obj != null)
            {
                // The type is tested by its display name string before the cast. The cast itself
                // would throw on any other type.
                if (obj.TypeDisplayName == "RsMoveInstruction")
                {
                    var mv = (RsMoveInstruction)obj;
                    if (mv.HasToRobTarget())
                    {
                        config = mv.GetToTarget().RobTarget.ConfigurationData;
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Picks the world axis that AxisDirection lies along and shifts the joint by that
        /// component of Translation. An axis within 0.1 of either +X or −X adds Translation.x; the
        /// same rule applies for Y and Z. Only one component is ever added, because each match
        /// restarts from PresentValue and later matches override earlier ones. An axis matching
        /// none leaves the value unchanged. Example: axis (0, −1, 0), present 2.0, Translation
        /// (0.3, −0.5, 0), limits 0..5 give 1.5.
        /// </summary>
        private static double GetUpdatedJointValue(Vector3 AxisDirection, double PresentValue, double Min, double Max, Vector3 Translation)
        {
            var NewValue = PresentValue;
            double ang1 = AxisDirection.Angle(new Vector3(1, 0, 0));
            double ang2 = AxisDirection.Angle(new Vector3(-1, 0, 0));
            // The opposite direction is accepted too, and the component is still added with a
            // positive sign, regardless of which way the joint axis points.
            if (ang1 < 0.1 || ang2 < 0.1)
            {
                NewValue = PresentValue + Translation.x;
            }
            
            ang1 = AxisDirection.Angle(new Vector3(0, 1, 0));
            ang2 = AxisDirection.Angle(new Vector3(0, -1, 0));
            if (ang1 < 0.1 || ang2 < 0.1)
            {
                NewValue = PresentValue + Translation.y;
            }

            ang1 = AxisDirection.Angle(new Vector3(0, 0, 1));
            ang2 = AxisDirection.Angle(new Vector3(0, 0, -1));
            if (ang1 < 0.1 || ang2 < 0.1)
            {
                NewValue = PresentValue + Translation.z;
            }

            // The result is clamped to the joint limits. Example: present 4.8 plus 0.5 is 5.3,
            // which becomes the upper limit 5.
            if (NewValue > Max)
                NewValue = Max;
            else if (NewValue < Min)
            {
                NewValue = Min;
            }
            return NewValue;
        }

        /// <summary>
        /// Creates a robtarget with a unique name built from the "pVrTest" prefix and adds it to
        /// the task's data declarations. It then wraps the robtarget in a target on the work object
        /// found as "wobj0" in module scope, places it at TestPosition and adds it to the task's
        /// targets. RemoveTestTarget undoes both additions.
        /// </summary>
        private static RsTarget AddTestTarget(RsTask Task, Matrix4 TestPosition)
        {
            var rd = new RsRobTarget();
            rd.Name = Task.GetValidRapidName("pVrTest", "_", 10);
            Task.DataDeclarations.Add(rd);

            // The lookup result is cast with as, so a declaration of another type is passed on as
            // null.
            var Target3 = new RsTarget(Task.FindDataDeclarationFromModuleScope("wobj0", "") as RsWorkObject, rd);
            Target3.Transform.GlobalMatrix = TestPosition;
            Task.Targets.Add(Target3);
            return Target3;
        }

        /// <summary>
        /// The target is removed first and then the robtarget declaration it refers to, the reverse
        /// of the order in which they were added.
        /// </summary>
        private static void RemoveTestTarget(RsTask Task, RsTarget targetTest)
        {
            var rtgt = targetTest.RobTarget;
            Task.Targets.Remove(targetTest);
            Task.DataDeclarations.Remove(rtgt);
        }

        /// <summary>
        /// Returns the named marker part from the station, rebuilding it when its stored size
        /// differs from IndicatorSize. A missing part is created in gray and added in an undo step.
        /// A found part whose IndicatorSize attribute differs is removed and recreated at the new
        /// size. The size check is an exact double comparison; a part without the attribute reads
        /// 0, so it is rebuilt for any nonzero size.
        /// </summary>
        public static Part GetTempToolObjec(Station Stn, string TempToolName, double IndicatorSize)
        {
            Part ToolIndic = null;

            double TempToolSize;
            // The part name match is case-insensitive, and the stored size comes from the part's
            // IndicatorSize attribute.
            ToolIndic = FindPartTempTool(Stn, TempToolName, out TempToolSize);

            if (ToolIndic == null)
            {
                // The part is built outside the undo step; only its insertion into the station is
                // recorded.
                ToolIndic = CreateTempTool(TempToolName, IndicatorSize, System.Drawing.Color.Gray);
                WithUndo("TempTool Created", () =>
                {
                    AddTempToolToStation(Stn, ToolIndic, IndicatorSize);
                });
            }
            else
            {
                if ((ToolIndic != null) && TempToolSize != IndicatorSize)
                {
                    // Removal and re-creation use two separate undo steps.
                    WithUndo("Remove TempTool", () =>
                    {
                        Stn.GraphicComponents.Remove(ToolIndic);
                    });
                    ToolIndic = CreateTempTool(TempToolName, IndicatorSize, System.Drawing.Color.Gray);
                    WithUndo("TempTool Created", () =>
                    {
                        AddTempToolToStation(Stn, ToolIndic, IndicatorSize);
                    });

                }
            }

            return ToolIndic;
        }

        /// <summary>
        /// Writes the size attribute before the part joins the station, so that FindPartTempTool
        /// can compare sizes later.
        /// </summary>
        public static void AddTempToolToStation(Station Stn, Part ToolIndicator, double IndicatorSize)
        {
            ArcHelperFunctions.WriteDouble(ToolIndicator, "IndicatorSize", IndicatorSize);
            Stn.GraphicComponents.Add(ToolIndicator);
        }

        /// <summary>
        /// Builds a part from three solid bodies sharing one color: a cone, a cylinder and a box,
        /// each scaled from ObjectSize. Example with ObjectSize 0.1: cone arguments 0.1/64 ≈ 0.0016
        /// and 0.1/8 = 0.0125; cylinder arguments 0.00625 and 0.075 (three quarters of the size);
        /// box extents 0.05 × 0.0125 × 0.0125. The part is created at the origin and is not added
        /// to any station here.
        /// </summary>
        public static Part CreateTempTool(string Name, double ObjectSize, System.Drawing.Color Color)
        {
            var Disk = new Part();
            Disk.Name = Name;
            var GP = new Matrix4[3];
            var position = new Matrix4(new Vector3(0, 0, 0));
            // The three body frames are filled in through the ref parameters from the origin
            // frame.
            CalcToolObjPositions(position, ref GP[0], ref GP[1], ref GP[2], ObjectSize);
            var ConeBody = Body.CreateSolidCone(GP[0], ObjectSize / 64, ObjectSize / 8);
            var CylineBody = Body.CreateSolidCylinder(GP[1], ObjectSize / 16, ObjectSize - ((ObjectSize / 4)));
            var BoxBody = Body.CreateSolidBox(GP[2], new Vector3(ObjectSize / 2, ObjectSize / 8, ObjectSize / 8));
            ConeBody.Color = Color;
            CylineBody.Color = Color;
            BoxBody.Color = Color;
            Disk.Bodies.Add(ConeBody);
            Disk.Bodies.Add(CylineBody);
            Disk.Bodies.Add(BoxBody);
            Disk.Visible = true;
            Disk.Color = Color;
            return Disk;
        }

        /// <summary>
        /// Computes the frames for the cone (m1), cylinder (m2) and box (m3). m1 is Position moved
        /// by −ObjSize/8 along its own z. m2 is Position with y and z negated, then moved
        /// +ObjSize/8 along that reversed z. m3 starts from m2 and moves three quarters of ObjSize
        /// along m2's z, then −ObjSize/16 along its y and −ObjSize/16 along its x.
        /// </summary>
        private static void CalcToolObjPositions(Matrix4 Position, ref Matrix4 m1, ref Matrix4 m2, ref Matrix4 m3, double ObjSize)
        {
            m1 = Position;
            m1.TranslateLocal(new Vector3(0, 0, -ObjSize / 8));

            m2 = Position;
            // Negating y and z keeps x and turns the frame half a turn about x, so the frame stays
            // right-handed while z points the other way.
            m2.y = Reverse(Position.y);
            m2.z = Reverse(Position.z);
            m2.TranslateLocal(new Vector3(0, 0, ObjSize / 8));
            m3 = m2;
            m3.TranslateLocal(new Vector3(0, 0, ObjSize - ((ObjSize / 4))));
            m3.TranslateLocal(new Vector3(0, -ObjSize / 16, 0));
            m3.TranslateLocal(new Vector3(-ObjSize / 16, 0, 0));
        }

        /// <summary>
        /// Negates the direction part of a 4-vector and keeps w, so a column read from a matrix
        /// keeps its homogeneous component.
        /// </summary>
        private static Vector4 Reverse(Vector4 v)
        {
            return new Vector4(-v.x, -v.y, -v.z, v.w);
        }

        /// <summary>
        /// Linear scan over the station's parts. The first name that matches, ignoring case, wins.
        /// Its IndicatorSize attribute is read, and 0 is returned when the attribute is absent.
        /// With no match the part is null and the size 0.
        /// </summary>
        public static Part FindPartTempTool(Station Stn, string PartName, out double IndicatorSize)
        {
            IndicatorSize = 0;
            Part Result = null;
            foreach (Part p in Stn.FindGraphicComponentsByType(typeof(Part)))
            {
                if (p.Name.ToLower() == PartName.ToLower())
                {
                    Result = p;
                    IndicatorSize = ArcHelperFunctions.ReadDouble(Result, "IndicatorSize");
                    break;
                }
            }
            return Result;
        }

        /// <summary>
        /// Writes only when the key is missing or the stored value differs. Attributes.Add is used
        /// for both creating and replacing the value. Any exception is swallowed, so a failed write
        /// is silent.
        /// </summary>
        public static void WriteDouble(ProjectObject Obj, string Key, double value)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // The comparison reads through ReadDouble, so a value stored with another type
                    // reads as 0 and is then overwritten.
                    var val = ArcHelperFunctions.ReadDouble(Obj, Key);
                    if (value != val)
                    {
                        Obj.Attributes.Add(Key, value);
                    }
                }
                else
                {
                    Obj.Attributes.Add(Key, value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the stored double, or 0 when the key is absent or the cast fails. An unboxing
        /// cast to double succeeds only for a boxed double; a boxed int or float throws
        /// InvalidCastException, which the catch maps to 0.
        /// </summary>
        public static double ReadDouble(ProjectObject Obj, string Key)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    return (double)Obj.Attributes[Key];
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same lookup as the two-argument overload, but Default replaces 0 both for a missing key
        /// and for a failed cast.
        /// </summary>
        public static double ReadDouble(ProjectObject Obj, string Key, double Default)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    return (double)Obj.Attributes[Key];
                }
                return Default;
            }
            catch (Exception)
            {
                return Default;
            }
        }

        /// <summary>
        /// Picks the nearest object in the VR session and updates the pick preview. A picked move
        /// instruction is returned unless the pick landed close to the previous instruction's
        /// target, in which case that previous instruction is returned. Errors are logged and the
        /// value picked so far is returned.
        /// </summary>
        public static RsMoveInstruction GetPickedMoveInstruction(VrSession session, VrPicker Picker, VrPickPreview PickPreview)
        {
            var MvInstruction = default(RsMoveInstruction);
            try
            {
                var pickData = Picker.PickNearest(session);

                //select instruction
                PickPreview.Update(session, pickData);
                MvInstruction = pickData.selectedObject as RsMoveInstruction;
                if (MvInstruction != null)
                {
                    bool IsPathInst = false;
                    // The out flag tells whether the picked instruction belongs to a path. The
                    // snapping rule below applies only when it does not.
                    var Index = MvInstruction.GetPathMoveInstructionIndex(out IsPathInst);
                    var First = MvInstruction.GetPathFirstMoveInstructionIndex();
                    if (!IsPathInst)
                    {
                        var PthInst = MvInstruction.GetPriorMoveInstruction();
                        bool isPP = false;
                        PthInst.GetPathMoveInstructionIndex(out isPP);
                        var snapPos = pickData.snapPos;
                        // Both positions come from the instructions' to-targets, either robtarget
                        // or joint target.
                        var contLocation = GetGlobalToPointLocation(MvInstruction);
                        var contLocationP = GetGlobalToPointLocation(PthInst);
                        var dist1 = snapPos.Distance(contLocationP.Translation);
                        var dist2 = contLocation.Translation.Distance(contLocationP.Translation);
                        // Ratio is the snap point's distance from the previous target divided by
                        // the segment length. Example: a segment of 100 with the snap 15 from the
                        // previous target gives 0.15, so the previous instruction is chosen. At 30
                        // the ratio is 0.3, and the previous instruction is chosen only when it is
                        // itself a path instruction. A zero-length segment yields infinity or NaN,
                        // both of which fail the comparisons.
                        var Ratio = dist1 / dist2;

                        // A previous instruction that belongs to a path gets the wider 0.5 capture
                        // band; others need to be within 0.2.
                        if (isPP && Ratio < 0.5)
                        {
                            return PthInst;
                        }
                        else if (Ratio < 0.2)
                        {
                            return PthInst;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.AddMessage(new LogMessage("GetPickedMoveInstruction Error " + e.Message));
            }
            return MvInstruction;
        }

        /// <summary>
        /// Returns the global pose of the instruction's end point: the robtarget's target transform
        /// when there is one, otherwise the joint target's global matrix.
        /// </summary>
        public static Matrix4 GetGlobalToPointLocation(RsMoveInstruction MoveInstruction)
        {
            if (MoveInstruction.HasToRobTarget())
            {
                return MoveInstruction.GetToTarget().Transform.GlobalMatrix;
            }

            return MoveInstruction.GetToJointTarget().GetGlobalMatrix();
        }

        /// <summary>
        /// The out value is always the instruction that follows CurrentMvInstruction, and it is set
        /// before any picking. When there is none, false is returned without picking. Otherwise the
        /// nearest object is picked and the preview updated, and true is returned only if the pick
        /// is that same next instruction. Errors are logged and return false.
        /// </summary>
        public static bool GetNextMoveInstruction(VrSession session, VrPicker Picker, VrPickPreview PickPreview, RsMoveInstruction CurrentMvInstruction, out RsMoveInstruction NextMvInstruction)
        {
            var MvInstruction = default(RsMoveInstruction);
            NextMvInstruction = CurrentMvInstruction.GetNextMoveInstruction();
            if (NextMvInstruction == null)
            {
                return false;
            }

            var FoundNextMvInstruction = false;
            try
            {
                var pickData = Picker.PickNearest(session);

                //select instruction
                PickPreview.Update(session, pickData);
                MvInstruction = pickData.selectedObject as RsMoveInstruction;
                if (MvInstruction != null)
                {
                    if (MvInstruction == NextMvInstruction)
                    {
                        FoundNextMvInstruction = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.AddMessage(new LogMessage("GetNextMoveInstruction Error " + e.Message));
            }

            return FoundNextMvInstruction;

        }

        /// <summary>
        /// Builds a frame at Translation from the two points offset by zv and xv. It is then turned
        /// a quarter turn about its y axis and a half turn about the z axis that results from the
        /// first turn. The y column is read before the first rotation and the z column after it, so
        /// the order of these two lines matters.
        /// </summary>
        public static Matrix4 CreateMatrixFrom_ZX_vect(Vector3 Translation, Vector3 xv, Vector3 zv)
        {
            var MatX = Matrix4.FromTwoPointXZ(Translation, Translation.Add(zv), Translation.Add(xv));

            MatX.Rotate(Translation, new Vector3(MatX.y), System.Math.PI / 2);
            MatX.Rotate(Translation, new Vector3(MatX.z), System.Math.PI); //Flip Y
            return MatX;
        }

        /// <summary>
        /// Creates a process-path procedure whose module name is "m" plus the procedure name, and
        /// adds it to the task. With GetValidPathName the name is first made unique by
        /// GetValidRapidName. A non-empty MechUnitName appends an ActUnit action instruction when
        /// the task offers that instruction. An empty MechUnitName skips it; a null one throws on
        /// Length.
        /// </summary>
        public static RsPathProcedure CreateProcessPath(RsTask Task, string PathName, bool GetValidPathName, string MechUnitName)
        {
            string name = PathName;
            if (GetValidPathName)
                name = Task.GetValidRapidName(PathName, "_", 1);

            var ActProc = new RsPathProcedure(name);

            ActProc.ModuleName = "m" + ActProc.Name;
            ActProc.SetPathProcedureType(PpPathProcedureType.ProcessPath);
            Task.PathProcedures.Add(ActProc);

            if (MechUnitName.Length > 0)
            {
                var actUnit = CreateActUnitInstruction(Task, MechUnitName);
                if (actUnit != null)
                    ActProc.Instructions.Add(actUnit);
            }

            return ActProc;
        }

        /// <summary>
        /// Looks up the "ActUnit" action description and builds an instruction from its first
        /// template. Its first argument is set to MechUnitName. Returns null when the description
        /// is missing or has no templates.
        /// </summary>
        private static RsActionInstruction CreateActUnitInstruction(RsTask Task, string MechUnitName)
        {
            RsActionInstruction aInstr = null;
            var actUnitDesc = Task.GetRsActionInstructionDescription("ActUnit");
            if (actUnitDesc != null)
            {
                if (actUnitDesc.InstructionTemplates.Count > 0)
                {
                    var templActUnit = actUnitDesc.InstructionTemplates[0];
                    aInstr = new RsActionInstruction(Task, actUnitDesc.Name, templActUnit.Name);
                    aInstr.InstructionArguments[0].Value = MechUnitName;
                }
            }
            return aInstr;
        }

        /// <summary>
        /// This Function does not allow for adding arm joint values, it is for positioners and Track movements only.
        /// </summary>
        /// <param name="InstructionTemplate"></param>
        /// <param name="MotionType"></param>
        /// <param name="Path"></param>
        /// <param name="InstBefore"></param>
        /// <param name="SpeedDataName"></param>
        /// <param name="ZoneDataName"></param>
        /// <param name="TargetName"></param>
        /// <returns></returns>
        public static RsMoveInstruction CreateNewInstructionAfter(PpAirInstructionTemplate InstructionTemplate, MotionType MotionType, RsPathProcedure Path, RsInstruction InstBefore, string SpeedDataName, string ZoneDataName, string TargetName)
        {
            // Two ways to build the instruction. A template marked absolute-joint creates a joint
            // target from the current joints. Any other template creates a robtarget at the
            // current tool pose. In both cases Speed and Zone are set when present, and the
            // instruction is then placed in the path. The flag set in the robtarget branch is what
            // later triggers SetReferenceFrameToInvertOfTarget, so that step runs only for
            // robtarget-based instructions.
            bool AbsJointInstruction = false;
            var Task = Path.Parent as RsTask;
            if (Task == null)
            {
                // The path's direct parent must be an RsTask, or the method throws.
                throw new InvalidOperationException();
            }

            var WObj = Task.ActiveWorkObject;
            var extAx = new ExternalAxisValues();
            RsMoveInstruction MvInstr = null;

            if (InstructionTemplate.IsAbsJointInstruction)
            {
                // The true flag is passed to GetPresentExternalAxes only in the joint-target
                // branch; the robtarget branch passes false.
                extAx = MoveToHelper.GetPresentExternalAxes(Task, true);
                RsJointTarget JoinTgt = CreateJointTarget(Task, extAx, TargetName);
                MvInstr = new RsMoveInstruction(Task, InstructionTemplate.DefinitionName, InstructionTemplate.TemplateName, JoinTgt.Name);
                // Tool and WObj are filled only when the template has arguments with those names;
                // WObj is also switched on.
                if (MvInstr.InstructionArguments.TryGetInstructionArgument("Tool", out RsInstructionArgument Arg))
                {
                    Arg.Value = Task.ActiveTool.Name;
                }

                if (MvInstr.InstructionArguments.TryGetInstructionArgument("WObj", out Arg))
                {
                    Arg.Value = WObj.Name;
                    Arg.Enabled = true;
                }
            }
            else
            {
                extAx = MoveToHelper.GetPresentExternalAxes(Task, false);
                var TcpGlobal = Task.ActiveTool.Frame.GlobalMatrix;
                // The target sits at the active tool's current global pose. Its reference frame
                // comes from GetAirMoveReferenceFrame, and it is tagged as a ProcVia instruction
                // type.
                RsTarget Tgt = CreateRsTarget(Task, TcpGlobal, TcpGlobal.GetAirMoveReferenceFrame(), extAx, WObj, PpInstructionType.ProcVia, TargetName);

                // The robtarget takes the mechanism's current configuration, so the new point
                // keeps the arm's present configuration.
                Tgt.RobTarget.ConfigurationData = Task.Mechanism.GetConfiguration();
                MvInstr = new RsMoveInstruction(Task, InstructionTemplate.DefinitionName, InstructionTemplate.TemplateName, MotionType, WObj.Name, Tgt.RobTarget.Name, Task.ActiveTool.Name);
                AbsJointInstruction = true;
            }

            // Speed and Zone take the given data names only when the template defines those
            // arguments; otherwise they are left as created.
            if (MvInstr.InstructionArguments.TryGetInstructionArgument("Speed", out RsInstructionArgument Argm))
            {
                Argm.Value = SpeedDataName;
            }

            if (MvInstr.InstructionArguments.TryGetInstructionArgument("Zone", out Argm))
            {
                Argm.Value = ZoneDataName;
            }

            // With no anchor and a non-empty path, the instruction goes to index 0. With no anchor
            // and an empty path it is simply added. Otherwise it is added with InstBefore as the
            // anchor.
            if ((InstBefore == null) && (Path.Instructions.Count > 0))
            {
                Path.Instructions.Insert(0, MvInstr);
            }
            else if (InstBefore == null)
            {
                Path.Instructions.Add(MvInstr);
            }
            else
            {
                Path.Instructions.Add(MvInstr, InstBefore);
            }

            if (AbsJointInstruction)
            {
                MvInstr.GetToTarget().SetReferenceFrameToInvertOfTarget();
            }

            return MvInstr;
        }

        /// <summary>
        /// Reads the process-template collection from the station document named by AppSettings for
        /// this task and returns the template with the given name. The document is deserialized
        /// again on every call. Returns null when the document is missing.
        /// </summary>
        public static PpPathProcessTemplate GetPathProcessTemplate(RsTask Task, string PathProcessName)
        {
            PpPathProcessCollection PpPPC = LoadProcessPathsCollectionProjectDocument(
                Task.GetInternalParentOfType<Station>(),
                AppSettings.GetPathProcessListDocName(Task));
            if (PpPPC == null)
                return null;
            return PpPPC.GetProcessPath(PathProcessName);
        }

        /// <summary>
        /// Same as the task overload, but the document name comes from the station's active task.
        /// </summary>
        public static PpPathProcessTemplate GetPathProcessTemplate(Station Stn, string PathProcessName)
        {
            RsTask task = Stn.ActiveTask;
            PpPathProcessCollection PpPPC = LoadProcessPathsCollectionProjectDocument(
                Stn,
                AppSettings.GetPathProcessListDocName(task));
            if (PpPPC == null)
                return null;
            return PpPPC.GetProcessPath(PathProcessName);
        }

        /// <summary>
        /// Turns every section with generated process points into instructions on the active path,
        /// chaining each section after the previous one. With a selected instruction, its own path
        /// is used instead and insertion starts after it. Tool position and the optional start and
        /// end inserted points are applied before instructions are created. Only the first section
        /// gets start and end markup. Exceptions go to Helper.ErrorLog, and the last instruction
        /// created so far (possibly null) is returned.
        /// </summary>
        public static RsMoveInstruction CreateProcessPathsAfter(RsInstruction SelectedInstruction, PpProcessPathSectionList ProcessPathList, PpPathProcessTemplate ProcessTemplate, Vector3 TargetOffset, Vector3 TargetOrientXYS, Vector3 X_VectInWorld, bool SetTargetXToX_VectInWorld, ElementNameServices NameServices)
        {
            var Task = Station.ActiveStation?.ActiveTask;
            var activePath = Task?.ActivePathProcedure;

            // No active station, task or path means nothing is created and null is returned.
            if (activePath == null)
            {
                return null;
            }

            RsMoveInstruction LastMoveInstruction = null;

            try
            {
                if (SelectedInstruction != null)
                {
                    activePath = SelectedInstruction.GetInternalParentOfType<RsPathProcedure>();
                    RsTask task = activePath.GetInternalParentOfType<RsTask>();
                }
                RsInstruction Inst = SelectedInstruction;
                for (int I = 0; I < ProcessPathList.GetProcessPathSectionCount; ++I)
                {
                    var PpSect = ProcessPathList.GetProcessPathSection(I);
                    if (PpSect.ProcessPointsGenerated())
                    {
                        // Applies the offset and orientation to every point of the section before
                        // any instruction is built from it.
                        PpSect.ProcessPoints.SetTargetToolPosition(TargetOffset, TargetOrientXYS, X_VectInWorld, SetTargetXToX_VectInWorld);
                        //This will be 180 degree turned around depending on tool orientation, just correct for that
                        var ext = TargetOrientXYS.x < 0 ? -1 : 1;
                        var OffsetExt = TargetOffset.y < 0 ? -1 : 1;
                        // The 0.001 threshold treats smaller distances as "no inserted start
                        // point", so the start tool position is only recomputed when one will be
                        // created.
                        if (ProcessTemplate.Parameters.DistanceFromStartForInsertedPoint > 0.001)
                        {
                            var DefPos = ProcessTemplate.GetDefinition(PpInstructionType.ProcStart, false).ToolPosition;
                            var ofs = new Vector3(DefPos.Offset.x, DefPos.Offset.y * OffsetExt, DefPos.Offset.z);
                            // The z component is taken from TargetOrientXYS, not from the template
                            // definition.
                            var lead = new Vector3(DefPos.Orientation.x * ext, DefPos.Orientation.y, TargetOrientXYS.z);
                            PpSect.ProcessPoints.SetStartTargetToolPosition(ofs, lead, X_VectInWorld, SetTargetXToX_VectInWorld);
                        }

                        if (ProcessTemplate.Parameters.DistanceToEndForInsertedPoint > 0.001)
                        {
                            var DefPos = ProcessTemplate.GetDefinition(PpInstructionType.ProcEnd, false).ToolPosition;
                            var ofs = new Vector3(DefPos.Offset.x, DefPos.Offset.y * OffsetExt, DefPos.Offset.z);
                            var lead = new Vector3(DefPos.Orientation.x * ext, DefPos.Orientation.y, TargetOrientXYS.z);
                            PpSect.ProcessPoints.SetEndTargetToolPosition(ofs, lead, X_VectInWorld, SetTargetXToX_VectInWorld);
                        }

                        // Each section is inserted after the previous section's last instruction,
                        // so sections appear in list order.
                        LastMoveInstruction = CreateProcessPathAfter(activePath, Inst, PpSect, ProcessTemplate, NameServices);
                        // Only for the first section: the index range runs from just after the
                        // anchor (or 0 when there is none) to the section's last instruction. The
                        // ProcStart and ProcEnd instructions found in that range are attached to
                        // the section's wire-part markup.
                        if ((I == 0) && (LastMoveInstruction != null))
                        {
                            int StartPntIndx = 0;
                            int EndIndx = activePath.Instructions.Count - 1;
                            if (Inst != null)
                            {
                                StartPntIndx = Inst.GetPathInstructionIndex() + 1;
                            }
                            EndIndx = LastMoveInstruction.GetPathInstructionIndex();
                            RsMoveInstruction StartInstruction, EndInstruction;
                            GetProcessStartEndInstruction(activePath, StartPntIndx, EndIndx, out StartInstruction, out EndInstruction);
                            PpSect.AddMarkupDetailsToWirePart(StartInstruction, EndInstruction);
                        }
                        Inst = LastMoveInstruction;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.ErrorLog(e);
            }

            return LastMoveInstruction;
        }

        /// <summary>
        /// Builds one section's instructions in order after InstBefore. Linear points each become a
        /// linear instruction. Circular points are consumed in pairs: the first is kept as the via
        /// point, and the second creates a circular instruction through it. The first point may get
        /// an approach instruction, and the section ends with an intermediate or final depart.
        /// Extra points can be inserted just before ProcEnd and just after ProcStart. Returns the
        /// last created instruction (the depart when one was made), or null when the template is
        /// null.
        /// </summary>
        public static RsMoveInstruction CreateProcessPathAfter(RsPathProcedure selectedProcedure, RsInstruction InstBefore, PpProcessPathSection ProcessPathSection, PpPathProcessTemplate ProcesPathTempl, ElementNameServices NameServices)
        {
            RsInstruction CInstBefore = InstBefore;
            RsMoveInstruction lastMoveInstr = null;
            var task = Station.ActiveStation.ActiveTask;
            var Path = selectedProcedure;
            var WObj = task.ActiveWorkObject;
            // The same external-axis values, read once here, go to every target of the section.
            var extAx = MoveToHelper.GetPresentExternalAxes(task, false);

            if (ProcesPathTempl == null)
                return null;

            PpProcessPoint proPointBefore = null;
            PpProcessPoint ViaPointTarget = null;
            var SeamName = ProcessPathSection.SeamName;
            for (int I = 0; I < ProcessPathSection.ProcessPoints.List.Count; ++I)
            {
                // A world-space copy of each point is taken, and the variable keeps the last point
                // after the loop, where it anchors the depart.
                proPointBefore = ProcessPathSection.ProcessPoints.GetProcessPointCopyInWorld(I);
                if (proPointBefore.MotionType == MotionType.Linear)
                {
                    RsMoveInstruction SmoothCorrInstr = null;
                    if (I == 0)
                    {
                        // An approach is only considered for the first point. Later sections
                        // (Index > 0) get an intermediate approach when its offset is longer than
                        // 0.001. The first section gets a full approach when the template's
                        // approach is enabled.
                        PpInstructionTemplate procTemplateApproach = ProcesPathTempl.GetDefinition(PpInstructionType.Approach, false);
                        if (ProcessPathSection.Index > 0)
                        {
                            if(ProcesPathTempl.Parameters.IntermediateOffsetApproach.Length() > 0.001)
                            {
                                // The approach template is copied before its motion type is
                                // changed, so the shared template definition stays untouched.
                                var ProcessTemplApproach = procTemplateApproach.Copy();
                                ProcessTemplApproach.MotionType = ProcesPathTempl.Parameters.MotionTypeIntermediateApproach;

                                // The approach target is offset from the point by the intermediate
                                // approach offset on the section's process side.
                                SmoothCorrInstr = AddLinInstruction(Path,
                                        proPointBefore.GetAppDepTargetFrame(ProcesPathTempl.Parameters.IntermediateOffsetApproach, ProcessPathSection.ProcessSide), proPointBefore.GetAppDepRCS(), extAx,
                                        WObj, task.ActiveTool.Name, ProcessTemplApproach, PpInstructionType.Approach, CInstBefore, SeamName, NameServices.UpdateTargetName(""));
                            
                                SmoothCorrInstr.Visible = true;
                                CInstBefore = SmoothCorrInstr;
                            }
                        }

                        if ((ProcessPathSection.Index == 0) && (procTemplateApproach.Enabled))
                        {
                            SmoothCorrInstr = AddLinInstruction(Path,
                                    proPointBefore.GetAppDepTargetFrame(procTemplateApproach.ToolPosition.Offset, ProcessPathSection.ProcessSide), proPointBefore.GetAppDepRCS(), extAx,
                                    WObj, task.ActiveTool.Name, procTemplateApproach, PpInstructionType.Approach, CInstBefore, SeamName, NameServices.UpdateTargetName(""));

                            SmoothCorrInstr.Visible = true;
                            CInstBefore = SmoothCorrInstr;
                        }
                    }

                    // Before a ProcEnd point, an extra point lying DistanceToEndForInsertedPoint
                    // earlier along the section is inserted. Its template comes from that point's
                    // own instruction type.
                    if ((proPointBefore.InstructionType == PpInstructionType.ProcEnd) && (ProcesPathTempl.Parameters.DistanceToEndForInsertedPoint > 0.001))
                    {
                        var intermedPnt = ProcessPathSection.ProcessPoints.GetProcessViaPointCopyInWorldBefore(I, ProcesPathTempl.Parameters.DistanceToEndForInsertedPoint);
                        if (intermedPnt != null)
                        {
                            var ProcessTempl = ProcesPathTempl.GetDefinition(intermedPnt.InstructionType, true);

                            lastMoveInstr = AddLinInstruction(Path,
                                    intermedPnt.GetTargetFrame(), intermedPnt.ReferenceFrame, extAx,
                                    WObj, task.ActiveTool.Name, ProcessTempl, intermedPnt.InstructionType, CInstBefore, SeamName, NameServices.UpdateTargetName(""));

                            CInstBefore = lastMoveInstr;
                        }
                    }

                    PpInstructionTemplate ProcessTemplate = ProcesPathTempl.GetDefinition(proPointBefore.InstructionType, true);

                    lastMoveInstr = AddLinInstruction(Path,
                            proPointBefore.GetTargetFrame(), proPointBefore.ReferenceFrame, extAx,
                            WObj, task.ActiveTool.Name, ProcessTemplate, proPointBefore.InstructionType, CInstBefore, SeamName, NameServices.UpdateTargetName(""));
                    // Links the approach instruction to the first process point's target through a
                    // RelTool function.
                    if (SmoothCorrInstr != null)
                    {
                        SmoothCorrInstr.AddRelToolFunction(lastMoveInstr.GetToTarget(), false);
                    }

                    // After a ProcStart point, an extra point lying
                    // DistanceFromStartForInsertedPoint further along is added after the start
                    // instruction.
                    if (proPointBefore.InstructionType == PpInstructionType.ProcStart && ProcesPathTempl.Parameters.DistanceFromStartForInsertedPoint > 0.001)
                    {
                        var intermedPnt = ProcessPathSection.ProcessPoints.GetProcessViaPointCopyInWorldAfter(I, ProcesPathTempl.Parameters.DistanceFromStartForInsertedPoint);
                        if (intermedPnt != null)
                        {
                            CInstBefore = lastMoveInstr;
                            var ProcessTempl = ProcesPathTempl.GetDefinition(intermedPnt.InstructionType, true);

                            lastMoveInstr = AddLinInstruction(Path,
                                    intermedPnt.GetTargetFrame(), intermedPnt.ReferenceFrame, extAx,
                                    WObj, task.ActiveTool.Name, ProcessTempl, intermedPnt.InstructionType, CInstBefore, SeamName, NameServices.UpdateTargetName(""));
                        }
                    }

                    CInstBefore = lastMoveInstr;
                }
                else if ((proPointBefore.MotionType == MotionType.Circular) && (ViaPointTarget == null))
                {
                    ViaPointTarget = proPointBefore;
                }
                else if ((proPointBefore.MotionType == MotionType.Circular) && (ViaPointTarget != null))
                {
                    var CircTemplate = ProcesPathTempl.GetDefinition(proPointBefore.InstructionType, true);
                    lastMoveInstr = AddCircInstruction(Path,
                            ViaPointTarget.GetTargetFrame(), ViaPointTarget.ReferenceFrame,
                            proPointBefore.GetTargetFrame(), proPointBefore.ReferenceFrame,
                            extAx, WObj, task.ActiveTool.Name, CircTemplate, proPointBefore.InstructionType, CInstBefore,
                            NameServices);

                    CInstBefore = lastMoveInstr;
                    // Clearing the via point lets the next circular point start a new pair.
                    ViaPointTarget = null;
                }

                // Runs for every point, so the most recent instruction is set visible even when
                // this point created nothing.
                if (lastMoveInstr != null)
                {
                    lastMoveInstr.Visible = true;
                }

            }

            // The depart definition is read once; an intermediate depart uses a copy of it with
            // the intermediate motion type.
            PpInstructionTemplate ProcessTemplateRet = ProcesPathTempl.GetDefinition(PpInstructionType.Depart, false);
            RsMoveInstruction SmoothCorrInstrRet = null;
            // A section that is not the last gets an intermediate depart, and only when its offset
            // is longer than 0.001. The last section gets the template's own depart when that is
            // enabled.
            if (!ProcessPathSection.LastItem)
            {
                //Add Intermediate point //Depart
                if (ProcesPathTempl.Parameters.IntermediateOffsetDepart.Length() > 0.001)
                {
                    var ProcessTemplRet = ProcessTemplateRet.Copy();
                    ProcessTemplRet.MotionType = ProcesPathTempl.Parameters.MotionTypeIntermediateDepart;
                    // Without any point there is no place to depart from, so no depart is created.
                    if (proPointBefore != null)
                    {
                        SmoothCorrInstrRet = AddLinInstruction(Path,
                                proPointBefore.GetAppDepTargetFrame(ProcesPathTempl.Parameters.IntermediateOffsetDepart, ProcessPathSection.ProcessSide), proPointBefore.GetAppDepRCS(), extAx,
                                WObj, task.ActiveTool.Name, ProcessTemplRet, PpInstructionType.Depart, CInstBefore, SeamName, NameServices.UpdateTargetName(""));
                    }
                }
            }
            else if (ProcessPathSection.LastItem && ProcessTemplateRet.Enabled)
            {
                if (proPointBefore != null)
                {
                    SmoothCorrInstrRet = AddLinInstruction(Path,
                            proPointBefore.GetAppDepTargetFrame(ProcessTemplateRet.ToolPosition.Offset, ProcessPathSection.ProcessSide), proPointBefore.GetAppDepRCS(), extAx,
                            WObj, task.ActiveTool.Name, ProcessTemplateRet, PpInstructionType.Depart, CInstBefore, SeamName, NameServices.UpdateTargetName(""));
                }
            }

            // Links the depart instruction to the last process instruction's target through a
            // RelTool function. It then becomes the return value, so the next section is chained
            // after the depart.
            if (SmoothCorrInstrRet != null)
            {
                SmoothCorrInstrRet.AddRelToolFunction(lastMoveInstr.GetToTarget(), false);
                SmoothCorrInstrRet.Visible = true;
                lastMoveInstr = SmoothCorrInstrRet;
            }
            Path.Visible = true;
            return lastMoveInstr;
        }

        /// <summary>
        /// Scans path instructions from firstIndex to lastIndex inclusive. Later matches overwrite
        /// earlier ones, so the last ProcStart and the last ProcEnd in range are returned. Example:
        /// range 3..7 with ProcStart at 4 and 6 gives the one at 6. Either output stays null when
        /// no match is found.
        /// </summary>
        public static void GetProcessStartEndInstruction(RsPathProcedure path, int firstIndex, int lastIndex, out RsMoveInstruction firstInst, out RsMoveInstruction lastInst)
        {
            firstInst = null;
            lastInst = null;
            RsMoveInstruction mvInstr;
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                mvInstr = path.Instructions[i] as RsMoveInstruction;
                if (mvInstr != null)
                {
                    if (mvInstr.GetInstructionType() == PpInstructionType.ProcStart)
                    {
                        firstInst = mvInstr;
                    }
                    else if (mvInstr.GetInstructionType() == PpInstructionType.ProcEnd)
                    {
                        lastInst = mvInstr;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the first argument of data type zonedata to "fine".
        /// </summary>
        private static void ChangeZoneDataToFine(RsMoveInstruction mi)
        {
            var zones = mi.GetArgumentsByDataType("zonedata");
            var firstOrDefault = zones.FirstOrDefault();
            firstOrDefault.Value = "fine";
        }

        /// <summary>
        /// Creates a robtarget-based move instruction from a process template, but only after
        /// confirming the template resolves for the task. A missing template is logged and returns
        /// null. The target takes the mechanism's current configuration, and the instruction is
        /// added at the end of the path or after the anchor. Arguments are then configured in this
        /// priority: template-defined arguments are switched on with the template value; to-point,
        /// work object and tool are switched on; a non-empty SeamName fills a "seamname" argument,
        /// quoted by StringHelper.RapidStringValue; every other argument is switched off.
        /// </summary>
        private static RsMoveInstruction AddLinInstruction(RsPathProcedure Path,
            Matrix4 TargetFrame, Matrix4 RCS, ExternalAxisValues ExtAx,
            RsWorkObject WObj, string ToolName, PpInstructionTemplate NewInstDef, PpInstructionType InstructionType, RsInstruction InstBefore, string SeamName, string DefaultTargetName = "")
        {
            var TargetTask = (Path.Parent as RsTask);
            var InstructionTemplate = GetRsInstructionTemplate(TargetTask, NewInstDef.DefinitionName, NewInstDef.TemplateName, NewInstDef.MotionType);
            if (InstructionTemplate == null)
            {
                Logger.AddMessage(new LogMessage("AddLinInstruction template: " + NewInstDef.DefinitionName + " " + NewInstDef.TemplateName + " Missing"));
                return null;
            }

            RsTarget Tgt = CreateRsTarget(TargetTask, TargetFrame, RCS, ExtAx, WObj, InstructionType, DefaultTargetName);
            // Without this, the robtarget would carry whatever configuration the new target was
            // created with, rather than the arm's present one.
            Tgt.RobTarget.ConfigurationData = TargetTask.Mechanism.GetConfiguration();

            var MoveLInstr = new RsMoveInstruction(TargetTask, NewInstDef.DefinitionName, NewInstDef.TemplateName, NewInstDef.MotionType,
                WObj.Name,
                Tgt.Name,
                ToolName);

            if (InstBefore == null)
            {
                Path.Instructions.Add(MoveLInstr);
            }
            else
            {
                Path.Instructions.Add(MoveLInstr, InstBefore);
            }

            var wobjArg = MoveLInstr.GetWObjArgument();
            var toolArg = MoveLInstr.GetToolArgument();
            var toPointArgument = MoveLInstr.GetToPointArgument();

            // The order of the checks means a template value for seamname takes precedence over
            // SeamName.
            foreach (RsInstructionArgument Arg in MoveLInstr.InstructionArguments)
            {
                var InstructionDefArg = NewInstDef.GetArgumentByName(Arg.Name);
                if (InstructionDefArg != null)
                {
                    Arg.Enabled = true;
                    Arg.Value = InstructionDefArg.Value;
                }
                else if (Arg.Name == toPointArgument.Name || Arg.Name == wobjArg.Name || Arg.Name == toolArg.Name)
                {
                    Arg.Enabled = true;
                }
                else if (SeamName.Length > 0 && Arg.Name.ToLower() == "seamname")
                {
                    Arg.Value = StringHelper.RapidStringValue(SeamName, true);
                    Arg.Enabled = true;
                }
                else
                {
                    Arg.Enabled = false;
                }
            }

            return MoveLInstr;
        }

        /// <summary>
        /// Circular counterpart of AddLinInstruction. It creates both the circle-point and the
        /// to-point targets, with names from NameServices. The argument rules are the same, with
        /// the circle point added to the switched-on set. There is no seam name handling and no
        /// configuration is copied.
        /// </summary>
        private static RsMoveInstruction AddCircInstruction(RsPathProcedure Path,
            Matrix4 CircTargetFrame, Matrix4 CircRCS, Matrix4 TargetFrame, Matrix4 RCS, ExternalAxisValues ExtAx,
            RsWorkObject WObj, string ToolName, PpInstructionTemplate NewInstructionTemplate, PpInstructionType InstructionType, RsInstruction InstBefore, ElementNameServices NameServices)
        {
            var TargetTask = (Path.Parent as RsTask);
            var InstructionTemplate = GetRsInstructionTemplate(TargetTask, NewInstructionTemplate.DefinitionName, NewInstructionTemplate.TemplateName, NewInstructionTemplate.MotionType);
            if (InstructionTemplate == null)
            {
                Logger.AddMessage(new LogMessage("AddCircInstruction template: " + NewInstructionTemplate.DefinitionName + " " + NewInstructionTemplate.TemplateName + " Missing"));
                return null;
            }

            RsTarget CircTgt = CreateRsTarget(TargetTask, CircTargetFrame, CircRCS, ExtAx, WObj, InstructionType, NameServices.UpdateTargetName(""));
            RsTarget Tgt = CreateRsTarget(TargetTask, TargetFrame, RCS, ExtAx, WObj, InstructionType, NameServices.UpdateTargetName(""));

            var MoveCircInstr = new RsMoveInstruction(TargetTask, NewInstructionTemplate.DefinitionName, NewInstructionTemplate.TemplateName,
                WObj.Name,
                CircTgt.Name,
                Tgt.Name,
                ToolName);

            if (InstBefore == null)
            {
                Path.Instructions.Add(MoveCircInstr);
            }
            else
            {
                Path.Instructions.Add(MoveCircInstr, InstBefore);
            }

            var wobjArg = MoveCircInstr.GetWObjArgument();
            var toolArg = MoveCircInstr.GetToolArgument();
            var cirPointArgument = MoveCircInstr.GetCirPointArgument();
            var toPointArgument = MoveCircInstr.GetToPointArgument();

            foreach (RsInstructionArgument Arg in MoveCircInstr.InstructionArguments)
            {
                PpInstructionArgument InstructionDefArg = NewInstructionTemplate.GetArgumentByName(Arg.Name);
                if (InstructionDefArg != null)
                {
                    Arg.Enabled = true;
                    Arg.Value = InstructionDefArg.Value;
                }
                else if (Arg.Name == cirPointArgument.Name || Arg.Name == toPointArgument.Name || Arg.Name == wobjArg.Name || Arg.Name == toolArg.Name)
                {
                    Arg.Enabled = true;
                }
                else
                {
                    Arg.Enabled = false;
                }
            }

            return MoveCircInstr;
        }

        /// <summary>
        /// Creates a search instruction plus a second target, TestPoint, which has TargetFrame's
        /// orientation but sits at SearchStart. TestPoint's name is written into the template's
        /// via-point argument. With InsertAtIndex0 and a non-empty path, the instruction goes to
        /// the front; otherwise it is appended or placed after InstBefore. The main target carries
        /// the tool geometry properties and the gas-cup flag.
        /// </summary>
        public static RsMoveInstruction AddSearchInstruction(RsPathProcedure Path,
            Matrix4 TargetFrame, Matrix4 RCS, Vector3 SearchStart, ExternalAxisValues ExtAx,
            RsWorkObject WObj, string ToolName, PpSearchInstructionTemplate SearchTemplate,RsInstruction InstBefore,
            bool InsertAtIndex0, string SearchName, string PrePDispValue,  ProcessPacToolGeometryProperties ToolGeometryProperties,
            ElementNameServices NameServices)
        {
            var TargetTask = (Path.Parent as RsTask);
            var InstructionTemplate = GetRsInstructionTemplate(TargetTask, SearchTemplate.DefinitionName, SearchTemplate.TemplateName, SearchTemplate.MotionType);
            if (InstructionTemplate == null)
            {
                Logger.AddMessage(new LogMessage("AddSearchInstruction template: " + SearchTemplate.DefinitionName + " " + SearchTemplate.TemplateName + " Missing"));
                return null;
            }

            var Tgt = CreateRsTarget(TargetTask, TargetFrame, RCS, ExtAx, WObj, PpInstructionType.Search, NameServices.UpdateTargetName(""));
            Tgt.SetGeometryProperties(ToolGeometryProperties);
            Tgt.SetIsGasCupSearch(ToolGeometryProperties.GasCupSearchActive);
            // TargetFrame's translation is replaced after the main target has been created, so
            // only TestPoint gets the start position.
            TargetFrame.Translation = SearchStart;
            RsTarget TestPoint = CreateRsTarget(TargetTask, TargetFrame, RCS, ExtAx, WObj, PpInstructionType.Search, NameServices.UpdateTargetName(""));
            
            Tgt.RobTarget.ConfigurationData = TargetTask.Mechanism.GetConfiguration();
            var MoveSearchInstr = new RsMoveInstruction(TargetTask, SearchTemplate.DefinitionName, SearchTemplate.TemplateName, SearchTemplate.MotionType, WObj.Name, Tgt.Name, ToolName);

            if (InsertAtIndex0 && Path.Instructions.Count > 0)
            {
                Path.Instructions.Insert(0, MoveSearchInstr);
            }
            else if (InstBefore == null)
            {
                Path.Instructions.Add(MoveSearchInstr);
            }
            else
            {
                Path.Instructions.Add(MoveSearchInstr, InstBefore);
            }

            var wobjArg = MoveSearchInstr.GetWObjArgument();
            var toolArg = MoveSearchInstr.GetToolArgument();
            var toPointArgument = MoveSearchInstr.GetToPointArgument();

            foreach (RsInstructionArgument Arg in MoveSearchInstr.InstructionArguments)
            {
                var argItem = SearchTemplate.GetArgumentByName(Arg.Name);

                // Argument rules in order. To-point, work object and tool are switched on. The via
                // point gets TestPoint. "wire" is on only for a normal search that is not a
                // gas-cup search. "prepdisp" and "searchname" are on only when their value is
                // non-empty, and the search name is quoted.
                if (Arg.Name == toPointArgument.Name || Arg.Name == wobjArg.Name || Arg.Name == toolArg.Name)
                {
                    Arg.Enabled = true;
                }
                else if (Arg.Name == SearchTemplate.ViaPointArgName)
                {
                    Arg.Value = TestPoint.Name;
                    Arg.Enabled = true;
                }
                else if (Arg.Name.ToLower() == "wire")
                {
                    Arg.Enabled = SearchTemplate.SearchType == PpSearchType.Normal && !SearchTemplate.IsGasCupSearch;
                }
                else if (Arg.Name.ToLower() == "prepdisp")
                {
                    Arg.Value = PrePDispValue;
                    Arg.Enabled = PrePDispValue.Length > 0;
                }
                else if (Arg.Name.ToLower() == "searchname")
                {
                    Arg.Value = StringHelper.RapidStringValue(SearchName, true);
                    Arg.Enabled = SearchName.Length > 0;
                }
                else
                {
                    if (argItem != null)
                    {
                        // Speed and Result are always switched on when the template lists them,
                        // and their current values are kept.
                        if (argItem.Name == "Speed" || argItem.Name == "Result")
                        {
                            Arg.Enabled = true;
                            continue;
                        }
                    }

                    // Any other argument follows the template's Enabled flag. An empty template
                    // value leaves the instruction's own value in place.
                    if (argItem != null && argItem.Enabled)
                    {
                        Arg.Enabled = true;
                        if (argItem.Value.Length > 0)
                        {
                            Arg.Value = argItem.Value;
                        }
                    }
                    else
                    {
                        Arg.Enabled = false;
                    }
                }
            }

            return MoveSearchInstr;
        }

        /// <summary>
        /// Creates a robtarget with a unique "p"-prefixed name at frame with the given external
        /// axes, declares it, and adds a matching target on wobj. Only the robtarget is returned.
        /// </summary>
        private static RsRobTarget CreateRobTargetAndTarget(Matrix4 frame, ExternalAxisValues extAx, RsTask task, RsWorkObject wobj)
        {
            RsRobTarget rd = new RsRobTarget();
            rd.Frame.GlobalMatrix = frame;
            rd.Name = task.GetValidRapidName("p", "_", 10);
            rd.SetExternalAxes(extAx, false);
            task.DataDeclarations.Add(rd);

            var Target3 = new RsTarget(wobj, rd);
            Target3.Transform.GlobalMatrix = frame;
            task.Targets.Add(Target3);
            return rd;
        }

        /// <summary>
        /// Declares a joint target named TargetName as given, with no uniqueness check, and fills
        /// it from the mechanism's current joints and the given external axes.
        /// </summary>
        private static RsJointTarget CreateJointTarget(RsTask task, ExternalAxisValues extAx, string TargetName)
        {
            RsJointTarget jd = new RsJointTarget();
            jd.Name = TargetName;
            task.DataDeclarations.Add(jd);

            var jvs = new double[6];

            // For a multi-axis robot the value at index 2 is left out. Example: values [a, b, c,
            // d, e, f, g] become [a, b, d, e, f, g]. The mechanism therefore has to report at
            // least seven values. This branch also uses the SetRobotAxes overload that takes the
            // mechanism.
            if (task.Mechanism.MultiAxisRobot == true)
            {
                var values = task.Mechanism.GetJointValues();
                jvs[0] = values[0];
                jvs[1] = values[1];
                jvs[2] = values[3];
                jvs[3] = values[4];
                jvs[4] = values[5];
                jvs[5] = values[6];
                RobotAxisValues Raxes = new RobotAxisValues(jvs);
                jd.SetRobotAxes(Raxes, task.Mechanism, true);
            }
            else
            {
                // Otherwise all current joint values are passed; the six-element array created
                // above is replaced.
                jvs = task.Mechanism.GetJointValues();
                RobotAxisValues Raxes = new RobotAxisValues(jvs);
                jd.SetRobotAxes(Raxes, true);
            }

            jd.SetExternalAxes(extAx, false);

            return jd;
        }

        /// <summary>
        /// Creates a robtarget and its target through ElementCommandServices.CreateTarget on wobj.
        /// The target name is ObjectName when non-empty; otherwise GetValidRapidName with the
        /// prefix "p", which gives unique names like "p_…". The reference frame is set before the
        /// target's own transform, and the target is tagged with the instruction type, given the
        /// external axes and made visible.
        /// </summary>
        private static RsTarget CreateRsTarget(RsTask task, Matrix4 Frame, Matrix4 RCS, ExternalAxisValues extAx, RsWorkObject wobj, PpInstructionType InstructionType, string ObjectName = "")
        {
            RsRobTarget rd = new RsRobTarget();
            string targetName = ObjectName.Length > 0 ? ObjectName : task.GetValidRapidName("p", "_", 10);
            RsTarget Tgt = ElementCommandServices.CreateTarget(wobj, rd, targetName);
            Tgt.ReferenceFrame.GlobalMatrix = RCS;
            Tgt.Transform.GlobalMatrix = Frame;
            Tgt.SetInstructionType(InstructionType);
            Tgt.RobTarget.SetExternalAxes(extAx, false);
            Tgt.Visible = true;
            return Tgt;
        }

        /// <summary>
        /// Does nothing when the task has no tool of that name. Otherwise the tool is activated,
        /// and tool visibility is updated with it as the only listed tool.
        /// </summary>
        public static void SetActiveToolByName(RsTask task, string ToolName)
        {
            var tool = task.GetToolByName(ToolName);
            if (tool == null)
            {
                return;
            }

            var ToolNames = new List<string>();
            ToolNames.Add(ToolName);
            ShowToolMechanismsInList(task, ToolNames, true);
        }

        /// <summary>
        /// For every tool data declaration, makes ToolNames[0] the active tool when
        /// ActivateFirstTool is set, and sets visibility for every tool except tool0. With a
        /// non-empty list, process tools are visible only if listed; all other tools are visible.
        /// An attached tool mechanism whose first tool frame lies within 0.001 of the tool data's
        /// frame translation copies that tool's visibility.
        /// </summary>
        public static void ShowToolMechanismsInList(RsTask Task, List<string> ToolNames, bool ActivateFirstTool)
        {
            List<Mechanism> AttachedToolMechanisms = GetAttachedToolMechanisms(Task);

            foreach (RsDataDeclaration DataDecl in Task.FindDataDeclarationsByType(typeof(RsToolData)))
            {
                RsToolData TD = (RsToolData)DataDecl;
                if (ActivateFirstTool && ToolNames.Count > 0)
                {
                    if ((TD.Name == ToolNames[0]) && (!Task.ActiveTool.Equals(TD)))
                    {
                        Task.ActiveTool = TD;
                    }
                }

                // tool0 is compared case-insensitively and is left untouched, along with any
                // mechanism matched to it.
                if (TD.Name.ToLower() != "tool0")
                {
                    if (ToolNames.Count > 0 && TD.IsProcessTool())
                    {
                        TD.Visible = ToolNames.Contains(TD.Name);
                    }
                    else
                    {
                        TD.Visible = true;
                    }

                    foreach (Mechanism AttachedMech in AttachedToolMechanisms)
                    {
                        ToolDataInfo[] tdInfo = AttachedMech.GetToolDataInfo();
                        if (tdInfo.Length > 0)
                        {
                            var translation = tdInfo[0].GetFrame().Transform.Translation;
                            translation = translation.Subtract(TD.Frame.Translation);
                            // Positions are matched on translation only, with a 0.001 tolerance;
                            // orientation is not compared.
                            if (translation.Length() <= 0.001)
                            {
                                AttachedMech.Visible = TD.Visible;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Lists each tool mechanism attached to the task's robot that carries tool data, without
        /// duplicates, by scanning all station attachments.
        /// </summary>
        private static List<Mechanism> GetAttachedToolMechanisms(RsTask task)
        {
            var AttachedToolMechanisms = new List<Mechanism>();
            var Stn = task.GetInternalParentOfType<Station>();
            var AttachmentsList = Stn.Attachments;

            foreach (Attachment AttachedObject in AttachmentsList)
            {
                Mechanism AttachedMech = null;
                bool IsAttachedToTaskMech = IsToolAtachedToTaskMech(AttachedObject, task, out AttachedMech);

                if (IsAttachedToTaskMech && AttachedMech != null && AttachedMech.GetToolDataInfo().Length != 0)
                {
                    if (!AttachedToolMechanisms.Contains(AttachedMech))
                    {
                        AttachedToolMechanisms.Add(AttachedMech);
                    }
                }
            }

            return AttachedToolMechanisms;
        }

        /// <summary>
        /// True only when the attachment's parent is a part inside a mechanism whose name equals
        /// the task mechanism's name, and its child is a tool-type mechanism. Type checks compare
        /// display-name strings. Any exception, such as a missing parent, yields false.
        /// </summary>
        private static bool IsToolAtachedToTaskMech(Attachment AttachedObject, RsTask Task, out Mechanism ToolMech)
        {
            bool result = false;
            ToolMech = null;
            try
            {
                ProjectObject AttachmentChild = AttachedObject.AttachmentChild;
                ProjectObject AttachmentParent = AttachedObject.AttachmentParent;

                if ((AttachmentParent.TypeDisplayName == "Part") && (AttachmentParent.Parent.TypeDisplayName == "Mechanism")
                    && (AttachmentParent.Parent.Name == Task.Mechanism.Name) && (AttachmentChild.TypeDisplayName == "Mechanism"))
                {
                    Mechanism AttMech = (Mechanism)AttachmentChild;
                    if (AttMech.MechanismType == MechanismType.Tool)
                    {
                        ToolMech = AttMech;
                        result = true;
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Deserializes the first station document whose name matches exactly (case-sensitive) into
        /// a PpPathProcessCollection. Returns null when none matches. Deserialization errors are
        /// not caught here and reach the caller.
        /// </summary>
        public static PpPathProcessCollection LoadProcessPathsCollectionProjectDocument(Station Stn, string DocumentName)
        {
            PpPathProcessCollection PPC = null;
            foreach (ProjectDocument Doc in Stn.Documents)
            {
                if (Doc.Name == DocumentName)
                {
                    var WriteStream = new MemoryStream(Doc.GetData());
                    var Serializer = new XmlSerializer(typeof(PpPathProcessCollection));
                    PPC = (PpPathProcessCollection)Serializer.Deserialize(WriteStream);
                    break;
                }
            }
            return PPC;
        }

        /// <summary>
        /// Replaces the named document: the old one is removed first, the collection is serialized
        /// to XML in memory, and a new document is added. Because removal happens before
        /// serialization, an exception while serializing leaves the station without that document;
        /// the error is only logged.
        /// </summary>
        public static void SaveProcessPathsCollectionProjectDocument(Station Stn, PpPathProcessCollection Process, string DocumentName)
        {
            try
            {
                RemoveProjectDocument(Stn, DocumentName);

                using (var WriteStream = new MemoryStream())
                {
                    var Serializer = new XmlSerializer(typeof(PpPathProcessCollection));
                    Serializer.Serialize(WriteStream, Process);

                    ProjectDocument Doc = new ProjectDocument(DocumentName, WriteStream.ToArray());
                    Stn.Documents.Add(Doc);
                }
            }
            catch (Exception e)
            {
                Logger.AddMessage(new LogMessage("Saved AwppProcessPaths " + e.Message));
            }
        }

        /// <summary>
        /// Removes only the first document with that exact name; errors are logged.
        /// </summary>
        private static void RemoveProjectDocument(Station Stn, string DocumentName)
        {
            try
            {
                ProjectDocument doc = null;
                foreach (ProjectDocument Doc in Stn.Documents)
                {
                    if (Doc.Name == DocumentName)
                    {
                        doc = Doc;
                        break;
                    }
                }

                if (doc != null)
                {
                    Stn.Documents.Remove(doc);
                }
            }
            catch (Exception e)
            {
                Logger.AddMessage(new LogMessage("RemoveProjectDocument " + e.Message));
            }
        }

        //Saves to xml
        public static void SaveProcessPathTemplate(PpPathProcessTemplate process, string fileName)
        {
            using (var file = new StreamWriter(fileName))
            {
                var Serializer = new XmlSerializer(typeof(PpPathProcessTemplate));
                Serializer.Serialize(file, process);
                file.Flush();
            }
        }

        /// <summary>
        /// Load, modify, save: the template is appended without any duplicate-name check. Nothing
        /// happens when the document is missing.
        /// </summary>
        public static void AddProcessPathTemplate(Station stn, PpPathProcessTemplate process, string documentName)
        {
            PpPathProcessCollection templateCollection = LoadProcessPathsCollectionProjectDocument(stn, documentName);
            if (templateCollection == null)
                return;
            templateCollection.Templates.Add(process);
            SaveProcessPathsCollectionProjectDocument(stn, templateCollection, documentName);
        }

        /// <summary>
        /// Removes the template whose name matches process.Name, as returned by GetProcessPath, and
        /// writes the collection back.
        /// </summary>
        public static void RemoveProcessPathTemplate(Station stn, PpPathProcessTemplate process, string documentName)
        {
            PpPathProcessCollection templateCollection = LoadProcessPathsCollectionProjectDocument(stn, documentName);
            if (templateCollection == null)
                return;
            templateCollection.Templates.Remove(templateCollection.GetProcessPath(process.Name));
            SaveProcessPathsCollectionProjectDocument(stn, templateCollection, documentName);
        }

        /// <summary>
        /// Unlike the add and remove helpers, the loaded collection is used without a null check,
        /// so the document must exist.
        /// </summary>
        public static PpPathProcessTemplate GetPpPathProcessTemplate(Station stn, string documentName, string processName)
        {
            PpPathProcessCollection templateCollection = LoadProcessPathsCollectionProjectDocument(stn, documentName);
            return templateCollection.GetProcessPath(processName);
        }

        /// <summary>
        /// Replaces a linear move instruction with one built from NewInstDef. The work object,
        /// to-point and tool values are kept. Template-defined arguments take the template values.
        /// An ID argument that starts enabled keeps the old instruction's ID. Everything else,
        /// apart from point, work object and tool, is switched off. The new instruction is inserted
        /// with the old one as anchor and only then is the old one removed.
        /// </summary>
        public static void UpdatedLinProcInstruction(RsMoveInstruction MvInst, PpInstructionTemplate NewInstDef)
        {
            var Path = MvInst.GetInternalParentOfType<RsPathProcedure>();
            var Task = Path.GetInternalParentOfType<RsTask>();
            var WObjArg = MvInst.GetWObjArgument();
            var ToolArg = MvInst.GetToolArgument();
            var ToPointArg = MvInst.GetToPointArgument();

            var MoveL2 = new RsMoveInstruction(Task, NewInstDef.DefinitionName, NewInstDef.TemplateName, MotionType.Linear,
                WObjArg.Value,
                ToPointArg.Value,
                ToolArg.Value);

            foreach (RsInstructionArgument Arg in MoveL2.InstructionArguments)
            {
                var InstructionDefArg = NewInstDef.GetArgumentByName(Arg.Name);
                if (InstructionDefArg != null)
                {
                    Arg.Enabled = true;
                    Arg.Value = InstructionDefArg.Value;
                }
                else if (Arg.Enabled && Arg.Name == "ID")
                {
                    Arg.Enabled = true;
                    Arg.Value = MvInst.InstructionArguments["ID"].Value;
                }
                else if (Arg.Name != ToPointArg.Name && Arg.Name != WObjArg.Name && Arg.Name != ToolArg.Name)
                {
                    Arg.Enabled = false;
                }
            }

            // Inserting before removing keeps the old instruction available as the anchor for the
            // position.
            Path.Instructions.Add(MoveL2, MvInst);
            Path.Instructions.Remove(MvInst);
        }

        /// <summary>
        /// Circular counterpart of UpdatedLinProcInstruction. It also carries over the circle-point
        /// value and leaves the circle-point argument enabled.
        /// </summary>
        public static void UpdatedCircProcInstruction(RsMoveInstruction MvInst, PpInstructionTemplate NewInstDef)
        {
            var Path = MvInst.GetInternalParentOfType<RsPathProcedure>();
            var Task = Path.GetInternalParentOfType<RsTask>();

            var WObjArg = MvInst.GetWObjArgument();
            var ToolArg = MvInst.GetToolArgument();
            var CircPointArg = MvInst.GetCirPointArgument();
            var ToPointArg = MvInst.GetToPointArgument();

            var MoveL = new RsMoveInstruction(Task, NewInstDef.DefinitionName, NewInstDef.TemplateName, WObjArg.Value, CircPointArg.Value, ToPointArg.Value, ToolArg.Value);
            foreach (RsInstructionArgument Arg in MoveL.InstructionArguments)
            {
                var InstructionDefArg = NewInstDef.GetArgumentByName(Arg.Name);
                if (InstructionDefArg != null)
                {
                    Arg.Enabled = true;
                    Arg.Value = InstructionDefArg.Value;
                }
                else if (Arg.Enabled && Arg.Name == "ID")
                {
                    Arg.Enabled = true;
                    Arg.Value = MvInst.InstructionArguments["ID"].Value;
                }
                else if (Arg.Name != CircPointArg.Name && Arg.Name != ToPointArg.Name && Arg.Name != WObjArg.Name && Arg.Name != ToolArg.Name)
                {
                    Arg.Enabled = false;
                }
            }

            Path.Instructions.Add(MoveL, MvInst);
            Path.Instructions.Remove(MvInst);
        }

        /// <summary>
        /// Rebuilds the instruction with the same process definition and template names but a new
        /// motion type, and replaces it in the path. Does nothing when the process template has no
        /// template for that motion type. Tooldata parameters always copy their value. Other
        /// non-system arguments keep the old value when they were enabled and are switched off
        /// otherwise. System arguments keep what the constructor set.
        /// </summary>
        public static void ModifyInstructionMotionType(RsMoveInstruction MvInst, MotionType NewMotionType)
        {
            var Path = MvInst.GetInternalParentOfType<RsPathProcedure>();
            var Task = Path.GetInternalParentOfType<RsTask>();
            var WObjArg = MvInst.GetWObjArgument();
            var ToolArg = MvInst.GetToolArgument();
            var ToPointArg = MvInst.GetToPointArgument();
            var NewInstDef = MvInst.GetProcessTemplate().GetTemplate(NewMotionType);
            if (NewInstDef == null)
            {
                return;
            }

            var MoveLinTemp = new RsMoveInstruction(Task,
                    MvInst.ProcessDefinitionName,
                    MvInst.ProcessTemplateName,
                    NewMotionType,
                    WObjArg.Value,
                    ToPointArg.Value,
                    ToolArg.Value);

            // The false flag keeps system parameters in the list, so tooldata can be matched
            // below.
            var instrParams = ArcHelperFunctions.GetInstructionParameters(NewInstDef, false);

            //Fix up Parameters
            foreach (RsInstructionArgument ArgNew in MoveLinTemp.InstructionArguments)
            {
                var instrParmDef = instrParams.GetInstructionParameter(ArgNew.Name);

                if (MvInst.InstructionArguments.Contains(ArgNew.Name) && instrParmDef != null)
                {
                    RsInstructionArgument ArgOld = MvInst.InstructionArguments[ArgNew.Name];
                    if (instrParmDef.DataType.ToLower() == "tooldata")
                    {
                        ArgNew.Enabled = true;
                        ArgNew.Value = ArgOld.Value;
                    }

                    if (ArgOld.Enabled && !instrParams.IsSystemParamType(instrParmDef))
                    {
                        ArgNew.Enabled = true;
                        ArgNew.Value = ArgOld.Value;
                    }
                    else if (!instrParams.IsSystemParamType(instrParmDef))
                    {
                        ArgNew.Enabled = false;
                    }
                }
            }

            // The Tool argument is copied and enabled explicitly, so it is carried over even when
            // the parameter loop skipped it.
            MoveLinTemp.InstructionArguments["Tool"].Value = MvInst.InstructionArguments["Tool"].Value;
            MoveLinTemp.InstructionArguments["Tool"].Enabled = true;
            Path.Instructions.Add(MoveLinTemp, MvInst);
            Path.Instructions.Remove(MvInst);
        }

        /// <summary>
        /// The instruction's grandparent must be an RsTask, or the cast throws. A fresh declaration
        /// dictionary is passed for InstructionData to fill.
        /// </summary>
        public static void ChangeType(RsMoveInstruction Inst, MotionType motionType)
        {
            var declarations = new Dictionary<string, RsDataDeclaration>();
            InstructionData instructionData = new InstructionData(Inst, (RsTask)Inst.Parent.Parent, ref declarations);
            instructionData.ChangeMotionType(motionType);
        }

        /// <summary>
        /// Snapshots the arguments before the template swap, because SetInstructionTemplate
        /// replaces the argument set. Afterwards values and Enabled flags are copied back by name.
        /// Arguments that the new template lacks are dropped. Returns the old circle-point value,
        /// or "" when there was none, so the caller can still find that target.
        /// </summary>
        public static string ChangeMotionType(RsMoveInstruction moveInstruction, MotionType motionType)
        {
            var arguments = moveInstruction.InstructionArguments.ToArray();

            var circPointArg = moveInstruction.GetCirPointArgument();
            var instructionTemplate = moveInstruction.GetProcessTemplate().GetTemplate(motionType);
            moveInstruction.SetInstructionTemplate(instructionTemplate);

            var instruction = moveInstruction;
            foreach (var arg in arguments)
            {
                RsInstructionArgument instructionArgument;
                if (instruction.InstructionArguments.TryGetInstructionArgument(arg.Name, out instructionArgument))
                {
                    instructionArgument.Value = arg.Value;
                    instructionArgument.Enabled = arg.Enabled;
                }
            }

            if (circPointArg == null)
            {
                return "";
            }

            return circPointArg.Value;
        }

        /// <summary>
        /// Describes one move-template choice from a process definition. The first constructor is
        /// for templates with linear and joint variants and records the active motion type. The
        /// second is for joint-only templates and records whether the to-point is a joint target,
        /// with the motion type fixed to Joint.
        /// </summary>
        public class PpAirInstructionTemplate
        {
            public string DefinitionName;
            public string TemplateName;
            public bool IncludesLinear;
            public bool IncludesJoint;
            public bool IsAbsJointInstruction;
            public MotionType ActiveMotionType { get; set; }

            public PpAirInstructionTemplate(string DefinitionName, string TemplateName, bool IncludesLinear, bool IncludesJoint, MotionType ActiveMotionType)
            {
                this.DefinitionName = DefinitionName;
                this.TemplateName = TemplateName;
                this.IncludesLinear = IncludesLinear;
                this.IncludesJoint = IncludesJoint;
                this.IsAbsJointInstruction = false;
                this.ActiveMotionType = ActiveMotionType;
            }

            public PpAirInstructionTemplate(string DefinitionName, string TemplateName, bool IncludesLinear, bool IncludesJoint, bool IsAbsJointInstruction)
            {
                this.DefinitionName = DefinitionName;
                this.TemplateName = TemplateName;
                this.IncludesLinear = IncludesLinear;
                this.IncludesJoint = IncludesJoint;
                this.IsAbsJointInstruction = IsAbsJointInstruction;
                this.ActiveMotionType = MotionType.Joint;
            }

            public override string ToString()
            {
                return ToString(false);
            }
            /// <summary>
            /// Example with definition name "Air": in VR form "Air J" for an absolute-joint
            /// template and "Air L/J" otherwise; in the other form "Air : JointTarget" or "Air :
            /// RobTarget".
            /// </summary>
            public string ToString(bool VR)
            {
                if (VR)
                {
                    string AbsJointStr = this.IsAbsJointInstruction ? "J" : "L/J";
                    return this.DefinitionName + " " + AbsJointStr;
                }
                else
                {
                    string AbsJointStr = this.IsAbsJointInstruction ? "JointTarget" : "RobTarget";
                    return this.DefinitionName + " : " + AbsJointStr;
                }
            }
        }

        /// <summary>
        /// Finds the process definition by name, then the first process template with the
        /// template's name, and returns its variant for the motion type. Returns null when any step
        /// does not match.
        /// </summary>
        public static RsInstructionTemplate GetRsInstructionTemplate(RsTask Task, PpInstructionTemplate Template)
        {
            RsInstructionTemplate RsTempl = null;
            var IstrcDefn = Task.ProcessDefinitions[Template.DefinitionName];
            if (IstrcDefn == null)
            {
                return null;
            }

            foreach (RsProcessTemplate Templ in IstrcDefn.ProcessTemplates)
            {
                if (Templ.Name == Template.TemplateName)
                {
                    RsTempl = Templ.GetTemplate(Template.MotionType);
                    break;
                }
            }
            return RsTempl;
        }

        /// <summary>
        /// Same lookup with the three keys passed separately; used to check that a template
        /// resolves before an instruction is built.
        /// </summary>
        public static RsInstructionTemplate GetRsInstructionTemplate(RsTask Task, string DefinitionName, string TemplateName, MotionType MotionType)
        {
            RsInstructionTemplate RsTempl = null;
            var IstrcDefn = Task.ProcessDefinitions[DefinitionName];
            if (IstrcDefn == null)
            {
                return null;
            }

            foreach (RsProcessTemplate Templ in IstrcDefn.ProcessTemplates)
            {
                if (Templ.Name == TemplateName)
                {
                    RsTempl = Templ.GetTemplate(MotionType);
                    break;
                }
            }
            return RsTempl;
        }

        /// <summary>
        /// Returns every parameter of the template's instruction description, each stored with its
        /// group index and position in the group. System-type parameters are left out only when
        /// ExcludeSystemParams is true. A missing description gives an empty result that still
        /// carries the template name.
        /// </summary>
        public static PpInstructionParameters GetInstructionParameters(RsInstructionTemplate InstructionTemplate, bool ExcludeSystemParams)
        {
            PpInstructionParameters Result = new PpInstructionParameters(InstructionTemplate.Name);
            var Desc = InstructionTemplate.GetInternalParentOfType<RsTask>().InstructionDescriptions[InstructionTemplate.Name];
            if (Desc == null)
            {
                return Result;
            }

            for (int I = 0; I < Desc.InstructionParameterGroups.Count; ++I)
            {
                for (int J = 0; J < Desc.InstructionParameterGroups[I].InstructionParameters.Count; ++J)
                {
                    RsInstructionParameter IP = Desc.InstructionParameterGroups[I].InstructionParameters[J];

                    if (!IsSystemParamType(IP) || !ExcludeSystemParams)
                    {
                        Result.InstructionParameters.Add(new PpInstructionParameter(IP, I, J));
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// tooldata, wobjdata, jointtarget and robtarget count as system types, compared
        /// case-insensitively.
        /// </summary>
        private static bool IsSystemParamType(RsInstructionParameter InstructionParameter)
        {
            string IPTypeLower = InstructionParameter.DataType.ToLower();

            if (IPTypeLower == "tooldata" || IPTypeLower == "wobjdata" || IPTypeLower == "jointtarget" || IPTypeLower == "robtarget")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the active station only, with an exact name match.
        /// </summary>
        public static bool StnDocumentPresent(string DocumentName)
        {
            Station stn = Station.ActiveStation;
            foreach (ProjectDocument Doc in stn.Documents)
            {
                if (Doc.Name == DocumentName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern as LoadProcessPathsCollectionProjectDocument, but for the generic data
        /// collection and always on the active station.
        /// </summary>
        public static PpGenericDataTemplateCollection LoadGenericDataCollectionProjectDocument(string DocumentName)
        {
            Station stn = Station.ActiveStation;
            PpGenericDataTemplateCollection GC = null;
            foreach (ProjectDocument Doc in stn.Documents)
            {
                if (Doc.Name == DocumentName)
                {
                    var WriteStream = new MemoryStream(Doc.GetData());
                    var Serializer = new XmlSerializer(typeof(PpGenericDataTemplateCollection));
                    GC = (PpGenericDataTemplateCollection)Serializer.Deserialize(WriteStream);
                    break;
                }
            }
            return GC;
        }

        //Sync functionality
        public static void UpdateSyncReferences(RsPathProcedure Path)
        {
            RsTask Task = Path.GetInternalParentOfType<RsTask>();

            foreach (var PathProcedure in Task.PathProcedures)
            {
                PathProcedure.SetSynchronizeFlag(false);
            }

            Path.Synchronize = true;
            var Declarations = new Dictionary<string, RsInstructionParameter>();

            foreach (RsInstruction Instrc in Path.Instructions)
            {
                if (Instrc.TypeDisplayName == "RsMoveInstruction")
                {
                    RsMoveInstruction MvInstr = (RsMoveInstruction)Instrc;
                    // Templates are repaired first so that GetSyncableData can resolve the
                    // instruction's template and read its parameters.
                    ValidateInstructionTemplate(MvInstr);
                    GetSyncableData(MvInstr, ref Declarations);
                }
            }

            foreach (var item in Declarations)
            {
                RsInstructionParameter InstrcParam = item.Value;
                RsDataDeclaration ExisitDataReclaration = Task.FindDataDeclarationFromModuleScope(item.Key, "");

                if (ExisitDataReclaration != null)
                {
                    if (ExisitDataReclaration.TypeDisplayName == "RsGenericDataDeclaration")
                    {
                        ExisitDataReclaration.ModuleName = "ProcessData";
                    }
                    else
                    {
                        switch (ExisitDataReclaration.DataType.ToLower())
                        {
                            case "tooldata":
                                ExisitDataReclaration.ModuleName = "CalibData";
                                break;
                            case "wobjdata":
                                ExisitDataReclaration.ModuleName = "CalibData";
                                break;
                            case "jointtarget":
                                ExisitDataReclaration.ModuleName = Path.ModuleName;
                                break;
                            case "robtarget":
                                ExisitDataReclaration.ModuleName = Path.ModuleName;
                                break;
                            default:
                                ExisitDataReclaration.ModuleName = Path.ModuleName;
                                break;
                        }
                    }
                    ExisitDataReclaration.Synchronize = true;
                    ExisitDataReclaration.Local = false;
                }
            }
        }

        /// <summary>
        /// Adds each argument value to declarations for the system parameters first and then the
        /// syncable ones (via and to targets). Only enabled arguments with a non-empty value count,
        /// and the first parameter seen for a given name is kept. Any exception, such as an
        /// argument the instruction lacks, silently ends the scan for this instruction.
        /// </summary>
        private static void GetSyncableData(RsMoveInstruction MvInstr, ref Dictionary<string, RsInstructionParameter> declarations)
        {
            try
            {
                var motType = MvInstr.GetMotionType();
                var instTemplate = MvInstr.GetProcessTemplate().GetTemplate(motType);
                if (instTemplate == null)
                {
                    return;
                }

                var InstrctParams = GetInstructionParameters(instTemplate, false);

                foreach (RsInstructionParameter InstrParm in InstrctParams.GetSystemParamType())
                {
                    var arg = MvInstr.InstructionArguments[InstrParm.Name];
                    if (arg.Enabled)
                    {
                        if (arg.Value.Length > 0 && !declarations.ContainsKey(arg.Value))
                        {
                            declarations.Add(arg.Value, InstrParm);
                        }
                    }
                }

                //Get Via and To target
                foreach (RsInstructionParameter InstrParm in InstrctParams.GetSyncableParamType())
                {
                    var arg = MvInstr.InstructionArguments[InstrParm.Name];
                    if (arg.Enabled)
                    {
                        if (arg.Value.Length > 0 && !declarations.ContainsKey(arg.Value))
                        {
                            declarations.Add(arg.Value, InstrParm);
                        }
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// When the instruction's process definition no longer exists in the task, a template whose
        /// description name equals the instruction's name is searched for across all definitions
        /// and applied. All errors are swallowed.
        /// </summary>
        public static void ValidateInstructionTemplate(RsMoveInstruction MvInstr)
        {
            try
            {
                var Task = MvInstr.GetInternalParentOfType<RsTask>();
                if (Task.ProcessDefinitions[MvInstr.ProcessDefinitionName] == null)
                {//Instruction Definition is missing;
                    RsInstructionTemplate newTempl = GetInstructionTemplateByInstructionName(Task, MvInstr.Name);
                    if (newTempl != null)
                    {
                        ReapplyInstructionTemplate(MvInstr, newTempl);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same snapshot-and-restore of argument values and Enabled flags as ChangeMotionType,
        /// without a return value.
        /// </summary>
        public static void ReapplyInstructionTemplate(RsMoveInstruction moveInstruction, RsInstructionTemplate instructionTemplate)
        {
            var arguments = moveInstruction.InstructionArguments.ToArray();
            moveInstruction.SetInstructionTemplate(instructionTemplate);

            var instruction = moveInstruction;
            foreach (var arg in arguments)
            {
                RsInstructionArgument instructionArgument;
                if (instruction.InstructionArguments.TryGetInstructionArgument(arg.Name, out instructionArgument))
                {
                    instructionArgument.Value = arg.Value;
                    instructionArgument.Enabled = arg.Enabled;
                }
            }
        }

        /// <summary>
        /// Checks each process template's Joint, Linear and Circular variants in that order. The
        /// break leaves only the inner loop, so a match in a later process definition replaces one
        /// found earlier. Within a definition, the first matching template and motion type is kept.
        /// Returns null when nothing matches.
        /// </summary>
        private static RsInstructionTemplate GetInstructionTemplateByInstructionName(RsTask Task, string InstructionName)
        {
            RsInstructionTemplate RsTempl = null;

            //find matching instruction template
            foreach (RsProcessDefinition IstrcDefn in Task.ProcessDefinitions)
            {
                for (int I = 0; I < IstrcDefn.ProcessTemplates.Count; ++I)
                {
                    RsProcessTemplate Templ = IstrcDefn.ProcessTemplates[I];

                    var InstTempl = Templ.GetTemplate(MotionType.Joint);
                    if (CheckIfMatch(Task, InstTempl, InstructionName))
                    {
                        RsTempl = InstTempl;
                        break;
                    }

                    InstTempl = Templ.GetTemplate(MotionType.Linear);
                    if (CheckIfMatch(Task, InstTempl, InstructionName))
                    {
                        RsTempl = InstTempl;
                        break;
                    }

                    InstTempl = Templ.GetTemplate(MotionType.Circular);
                    if (CheckIfMatch(Task, InstTempl, InstructionName))
                    {
                        RsTempl = InstTempl;
                        break;
                    }
                }
            }

            return RsTempl;
        }

        /// <summary>
        /// False for a null template or a missing description; otherwise true when the
        /// description's name equals InstructionName exactly.
        /// </summary>
        private static bool CheckIfMatch(RsTask Task, RsInstructionTemplate instTempl, string InstructionName)
        {
            if (instTempl == null)
            {
                return false;
            }

            RsInstructionDescription rsDesc = Task.InstructionDescriptions[instTempl.Name];
            if (rsDesc == null)
            {
                return false;
            }

            if (rsDesc.Name == InstructionName) return true;

            return false;
        }

        /// <summary>
        /// Makes Path the task's active path. All deactivatable mechanical units are switched off,
        /// and only those the path needs are switched on again. Tools, work objects, targets and
        /// unit names are collected along the way, and everything in the task not on the keep list
        /// is then hidden. The last move instruction is returned (null for an empty path); errors
        /// are swallowed.
        /// </summary>
        public static RsMoveInstruction SetPathActive(RsPathProcedure Path, out List<string> UsedToolNames)
        {
            RsMoveInstruction lastMvInstr = null;
            UsedToolNames = new List<string>();

            try
            {
                var WorkNames = new List<string>();
                var TargetsNames = new List<string>();
                var MechUnit = new List<string>();
                bool ShowItem = true;
                RsTask task = Path.GetInternalParentOfType<RsTask>();
                task.ActivePathProcedure = Path;
                // Deactivating everything first means units not referenced by this path stay off
                // after the reactivation step below.
                DeactivateAllExtAxes(task);
                // The last instruction's tool is added first, so if this list is passed to
                // ShowToolMechanismsInList with activation, that tool becomes the active one.
                lastMvInstr = Path.GetLastMoveInstruction();

                if (lastMvInstr != null)
                {
                    //activate the last instruction tool
                    var toolArg = lastMvInstr.GetToolArgument();
                    if (toolArg != null && !UsedToolNames.Contains(toolArg.Value))
                    {
                        UsedToolNames.Add(toolArg.Value);
                    }

                    var wobj = lastMvInstr.GetWorkObject();
                    if (wobj != null)
                    {
                        // The active work object follows the path's last move instruction.
                        if (!task.ActiveWorkObject.Equals(wobj))
                        {
                            task.ActiveWorkObject = wobj;
                        }
                    }
                }

                if (Path.Instructions.Count > 0)
                {
                    for (int i = 0; i < Path.Instructions.Count; i++)
                    {
                        if (Path.Instructions[i] is RsMoveInstruction)
                        {
                            var mvInstr = (RsMoveInstruction)Path.Instructions[i];
                            mvInstr.Visible = ShowItem;
                            var toolArg = mvInstr.GetToolArgument();
                            if (toolArg != null && !UsedToolNames.Contains(toolArg.Value))
                            {
                                UsedToolNames.Add(toolArg.Value);
                            }

                            // A disabled tool argument is switched back on, so every move
                            // instruction ends up with an explicit tool.
                            if (toolArg != null && !toolArg.Enabled)
                            {
                                toolArg.Enabled = true;
                            }

                            var wobj = mvInstr.GetWorkObject();
                            if (wobj != null)
                            {
                                // A work object moved by a mechanical unit, and not user-frame
                                // programmed, makes that unit required.
                                if (!wobj.UserFrameProgrammed && wobj.UserFrameMechanicalUnit.Length > 0)
                                {
                                    if (!MechUnit.Contains(wobj.UserFrameMechanicalUnit))
                                    {
                                        MechUnit.Add(wobj.UserFrameMechanicalUnit);
                                    }
                                }

                                if (!WorkNames.Contains(wobj.Name))
                                {
                                    WorkNames.Add(wobj.Name);
                                }
                            }

                            var motType = mvInstr.GetMotionType();
                            if (motType == MotionType.Joint)
                            {
                                RsTarget ToTgt = mvInstr.GetToTarget();
                                RsJointTarget JointToTgt = mvInstr.GetToJointTarget();

                                // A joint move shows its robtarget, or else its joint target. When
                                // it has neither, its target function is converted into a real
                                // target.
                                if (ToTgt != null)
                                {
                                    if (ToTgt != null)
                                    {
                                        ToTgt.Visible = ShowItem;

                                        if (!TargetsNames.Contains(ToTgt.Name))
                                        {
                                            TargetsNames.Add(ToTgt.Name);
                                        }
                                    }
                                }
                                else if (JointToTgt != null)
                                {
                                    if (JointToTgt != null)
                                    {
                                        JointToTgt.Visible = ShowItem;

                                        if (!TargetsNames.Contains(JointToTgt.Name))
                                        {
                                            TargetsNames.Add(JointToTgt.Name);
                                        }
                                    }
                                }
                                else
                                {
                                    var funct = mvInstr.GetToTargetFunction();
                                    if (funct != null)
                                    {
                                        mvInstr.ConvertTargetFunctionToTarget(funct);
                                    }
                                }
                            }
                            else if (motType == MotionType.Circular)
                            {
                                var CircToTgt = mvInstr.GetToTarget();
                                if (CircToTgt != null)
                                {
                                    CircToTgt.Visible = ShowItem;
                                    if (!TargetsNames.Contains(CircToTgt.Name))
                                    {
                                        TargetsNames.Add(CircToTgt.Name);
                                    }
                                }

                                CircToTgt = mvInstr.GetCirTarget();
                                if (CircToTgt != null)
                                {
                                    CircToTgt.Visible = ShowItem;
                                    if (!TargetsNames.Contains(CircToTgt.Name))
                                    {
                                        TargetsNames.Add(CircToTgt.Name);
                                    }
                                }
                            }
                            else
                            {
                                RsTarget ToTgt = mvInstr.GetToTarget();
                                if (ToTgt != null)
                                {
                                    ToTgt.Visible = ShowItem;
                                    if (!TargetsNames.Contains(ToTgt.Name))
                                    {
                                        TargetsNames.Add(ToTgt.Name);
                                    }
                                }
                                else
                                {
                                    var funct = mvInstr.GetToTargetFunction();
                                    if (funct != null)
                                    {
                                        mvInstr.ConvertTargetFunctionToTarget(funct);
                                    }
                                }

                                ToTgt = mvInstr.GetViaTarget();
                                if (ToTgt != null)
                                {
                                    ToTgt.Visible = ShowItem;
                                    if (!TargetsNames.Contains(ToTgt.Name))
                                    {
                                        TargetsNames.Add(ToTgt.Name);
                                    }
                                }
                            }
                            mvInstr.Visible = ShowItem;
                        }
                        else if (Path.Instructions[i] is RsActionInstruction)
                        {
                            var ActionInstruct = (RsActionInstruction)Path.Instructions[i];
                            // Action instructions whose name starts with "actunit" (ignoring case)
                            // make their MechUnit argument's unit required.
                            if (ActionInstruct.Name.ToLower().StartsWith("actunit"))
                            {
                                var arg = ActionInstruct.InstructionArguments["MechUnit"];
                                if (arg != null)
                                {
                                    if (!MechUnit.Contains(arg.Value))
                                    {
                                        MechUnit.Add(arg.Value);
                                    }
                                }
                            }
                        }
                    }
                }
                else //empty path
                {
                    // An empty path falls back to the active work object's unit and the active
                    // tool.
                    var wobj = task.ActiveWorkObject;
                    if (!wobj.UserFrameProgrammed && wobj.UserFrameMechanicalUnit.Length > 0)
                    {
                        if (!MechUnit.Contains(wobj.UserFrameMechanicalUnit))
                        {
                            MechUnit.Add(wobj.UserFrameMechanicalUnit);
                        }
                    }

                    var toool = task.ActiveTool;
                    if ((toool != null) && !UsedToolNames.Contains(toool.Name))
                    {
                        UsedToolNames.Add(toool.Name);
                    }
                }

                if (MechUnit.Count > 0)
                {
                    for (int i = 0; i < MechUnit.Count; ++i)
                    {
                        // Units are also searched in the controller's other motion tasks. A name
                        // that is not found gives null, and the next access throws into the outer
                        // catch.
                        RsMechanicalUnit MchnUnit = GetMechUnitByName(task, MechUnit[i], true);
                        if (MchnUnit.DeactivationAllowed)
                        {
                            if (MchnUnit.ActivationMode == MechanicalUnitActivationMode.Deactivated)
                            {
                                MchnUnit.ActivationMode = MechanicalUnitActivationMode.Active;
                                if (MchnUnit.ActivationMode != MechanicalUnitActivationMode.Active)
                                {
                                    // Setting ActivationMode may not take effect; the mode is read
                                    // back and a failure is logged.
                                    Logger.AddMessage(new LogMessage("MechUnit " + MchnUnit + " could not be activated"));
                                }
                            }
                        }
                    }
                }
                // Runs after activation so that positioners indexed here are the ones just
                // switched on.
                IndexIfRequired(Path);
                Path.Visible = ShowItem;
                // The path's name and those of its work objects go on the keep list so that the
                // hiding step leaves them visible.
                if (!TargetsNames.Contains(Path.Name))
                {
                    TargetsNames.Add(Path.Name);
                }

                Path.ShowName = ShowItem;

                foreach (string WName in WorkNames)
                {
                    var workObjByName = task.GetWorkObjectByName(WName);
                    if (workObjByName != null)
                    {
                        workObjByName.Visible = true;
                        if (!TargetsNames.Contains(workObjByName.Name))
                        {
                            TargetsNames.Add(workObjByName.Name);
                        }
                    }
                }

                // Hides every work object, path, target and joint target whose name is not on the
                // list, keeping the active work object visible.
                HideAllPathAndTargetsInTaskNotInList(task, true, TargetsNames);
            }
            catch
            {
            }

            return lastMvInstr;
        }

        /// <summary>
        /// Synchronizes Path and the procedures it calls to the virtual controller, showing a
        /// progress bar. Sync references are updated in one appended undo step. The procedures to
        /// send are the task's synchronized procedures that have a module. Partdata declarations
        /// flagged the same way are sent along with them. SynchronizeAsync fills syncResult, which
        /// is returned after a 100 ms pause and removal of the progress bar.
        /// </summary>
        public static async Task<List<SyncLogMessage>> SyncronizePath(RsPathProcedure Path, string UndoName)
        {
            
            ProgressPane.SetupProgressBar("Sync", false);
            RsTask task = Path.GetInternalParentOfType<RsTask>();
            var procedureList = new List<RsPathProcedure>();
            procedureList.Add(Path);
            var PathCalls = Path.GetPathCallInstruction();
            if (PathCalls.Count > 0)
            {
                procedureList.AddRange(PathCalls);
            }

            List<SyncLogMessage> syncResult = new List<SyncLogMessage>();
            ArcHelperFunctions.WithUndoAppend(UndoName, () =>
            {
                Helper.UpdateSyncReferences(task, procedureList);
            });

            // Names are sent as "module/procedure", for example "mPath1/Path1".
            string[] procedureNames = task.PathProcedures
                .Where(p => p.Synchronize && p.ModuleName.Length > 0)
                .Select(p => string.Format("{0}/{1}", p.ModuleName, p.Name)).ToArray();

            string[] dataDecl = task.DataDeclarations
                .Where(d => d.Synchronize && d.ModuleName.Length > 0 && d.DataType.ToLower() == "partdata")
                .Select(d => string.Format("{0}/{1}", d.ModuleName, d.Name)).ToArray();

            ProgressPane.SetText("Synchronize: " + task.Name);
            Logger.AddMessage(new LogMessage("Synchronizing: " + task.Name + TaskListDisplayString(procedureNames.ToList())));
            await task.SynchronizeAsync(procedureNames, dataDecl, SyncDirection.ToVirtualController, syncResult, SyncProgress);

            await Task.Delay(100);

            ProgressPane.RemoveProgressBar();
            return syncResult;
        }

        /// <summary>
        /// Example: ["m1/P1", "m1/P2"] becomes "  [m1/P1]  [m1/P2]".
        /// </summary>
        private static string TaskListDisplayString(List<string> taskList)
        {
            string result = string.Empty;
            foreach (var item in taskList)
	        {
                result += "  [" + item + "]";
	        }
            return result;
	    }

        /// <summary>
        /// Callback passed to SynchronizeAsync; it forwards each progress value to the progress
        /// pane.
        /// </summary>
        private static void SyncProgress(double progress)
        {
            ProgressPane.OnProgress(progress);
        }

        /// <summary>
        /// For each move instruction in Path and its called procedures whose to-target carries
        /// target-function properties, the referenced target is found by unique id within the
        /// instruction's work object. For an "Offs" or "RelTool" function, the offset is recomputed
        /// from that target to this one, and the to-point argument is set to the function text. The
        /// properties are removed afterwards in every case, including when the reference target is
        /// not found.
        /// </summary>
        public static void ConvertTargetToFunction(RsPathProcedure Path)
        {
            var procedureList = new List<RsPathProcedure>();
            procedureList.Add(Path);
            var PathCalls = Path.GetPathCallInstruction();
            if (PathCalls.Count > 0)
            {
                procedureList.AddRange(PathCalls);
            }

            foreach (RsPathProcedure path in procedureList)
            {
                if (path.Instructions.Count > 0)
                {
                    bool HasFunction = false;
                    RsTask Task = path.GetInternalParentOfType<RsTask>();
                    for (int i = 0; i < path.Instructions.Count; i++)
                    {
                        if (path.Instructions[i] is RsMoveInstruction)
                        {
                            RsMoveInstruction mvInstr = (RsMoveInstruction)path.Instructions[i];
                            RsTarget ToTgt = mvInstr.GetToTarget();
                            if (ToTgt != null)
                            {
                                if (ToTgt.HasRsTargetFunctionProperties())
                                {
                                    var funct = ToTgt.GetRsTargetFunctionProperties();
                                    if (funct != null)
                                    {
                                        var arg = mvInstr.GetToPointArgument();
                                        var target = Task.FindTargetByUniqueId(mvInstr.GetWorkObject(), funct.TargetUniqueId);
                                        if (arg != null && target != null)
                                        {
                                            if (funct.Name == "Offs")
                                            {
                                                var Offset = new RsTargetOffsFunction(funct);
                                                if (Offset.Valid)
                                                {
                                                    Offset.UpdateOffset(target.RobTarget, ToTgt.RobTarget);
                                                    arg.Value = Offset.GetFunctionAsString();
                                                    HasFunction = true;
                                                }
                                            }
                                            else if(funct.Name == "RelTool")
                                            {
                                                var Offset = new RsTargetRelToolFunction(funct);
                                                if (Offset.Valid)
                                                {
                                                    Offset.UpdateOffset(target.RobTarget, ToTgt.RobTarget);
                                                    arg.Value = Offset.GetFunctionAsString();
                                                    HasFunction = true;
                                                }
                                            }
                                        }
                                    }
                                    ToTgt.RemoveRsTargetFunctionProperties();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides work objects, targets, joint targets and paths in every task of every controller
        /// of the station; no work object is kept visible.
        /// </summary>
        public static void HideAllPathAndTargetsInStation(Station stn)
        {
            var taskList = stn.Irc5Controllers.SelectMany(t => t.Tasks).ToList();
            foreach (var task in taskList)
            {
                HideAllPathAndTargetsInTask(task, false);
            }
        }

        /// <summary>
        /// Does nothing for a null task. Otherwise everything of those four kinds is hidden. With
        /// ActiveWorkObjectVisible, the active work object is made visible instead. Visibility is
        /// only set on objects whose current state differs.
        /// </summary>
        public static void HideAllPathAndTargetsInTask(RsTask task, Boolean ActiveWorkObjectVisible)
        {
            if (task == null) return;

            foreach (RsDataDeclaration DataDecl in task.FindDataDeclarationsByType(typeof(RsWorkObject)))
            {
                RsWorkObject WObj = (RsWorkObject)DataDecl;
                if (ActiveWorkObjectVisible && task.ActiveWorkObject.Equals(WObj))
                {
                    if (!WObj.Visible)
                    {
                        WObj.Visible = true;
                    }
                }
                else if (WObj.Visible)
                {
                    WObj.Visible = false;
                }
            }

            foreach (var target in task.Targets.Where(f => f.Visible))
            {
                target.Visible = false;
            }

            foreach (RsDataDeclaration DataDecl in task.FindDataDeclarationsByType(typeof(RsJointTarget)))
            {
                RsJointTarget JT = (RsJointTarget)DataDecl;
                if (JT.Visible)
                {
                    JT.Visible = false;
                }
            }

            foreach (var Procedure in task.PathProcedures.Where(x => x.Visible))
            {
                Procedure.Visible = false;
            }
        }

        /// <summary>
        /// Same as HideAllPathAndTargetsInTask, but any object whose name is in Excludeditems keeps
        /// its current visibility. Matching is by name only.
        /// </summary>
        public static void HideAllPathAndTargetsInTaskNotInList(RsTask task, Boolean ActiveWorkObjectVisible, List<string> Excludeditems)
        {
            if (task == null) return;

            foreach (RsDataDeclaration DataDecl in task.FindDataDeclarationsByType(typeof(RsWorkObject)))
            {
                RsWorkObject WObj = (RsWorkObject)DataDecl;
                if (ActiveWorkObjectVisible && task.ActiveWorkObject.Equals(WObj))
                {
                    if (!WObj.Visible)
                    {
                        WObj.Visible = true;
                    }
                }
                else if ((!Excludeditems.Contains(WObj.Name)) && WObj.Visible)
                {
                    WObj.Visible = false;
                }
            }

            foreach (var PathDecl in task.PathProcedures.Where(x => x.Visible))
            {
                if (!Excludeditems.Contains(PathDecl.Name))
                {
                    PathDecl.Visible = false;
                }
            }

            foreach (var target in task.Targets.Where(f => f.Visible))
            {
                if (!Excludeditems.Contains(target.Name))
                {
                    target.Visible = false;
                }
            }

            foreach (RsDataDeclaration DataDecl in task.FindDataDeclarationsByType(typeof(RsJointTarget)))
            {
                RsJointTarget JT = (RsJointTarget)DataDecl;
                if (JT.Visible && !Excludeditems.Contains(JT.Name))
                {
                    JT.Visible = false;
                }
            }
        }

        /// <summary>
        /// For each active unit that allows deactivation and has fewer active joints than its
        /// mechanism, the first joint may be moved to a fixed value. IRBP with three joints: first
        /// active joint 3 gives π, 2 gives 0. IRBT with five joints: 4 gives π, 2 gives 0. Other
        /// cases keep the current value. Example: IRBP joints [0.2, …] with active joints [3] set
        /// the first joint to π and start the move.
        /// </summary>
        private static void IndexIfRequired(RsPathProcedure Path)
        {
            if (Path == null) return;
            foreach (RsMechanicalUnit unit in MechanismHelper.GetMechanicalUnitsOfMode(Path.GetInternalParentOfType<RsTask>(), MechanicalUnitActivationMode.Active))
            {
                int[] activeJoints = unit.GetActiveJoints();
                int[] Joints = unit.Mechanism.GetActiveJoints();
                if (unit.DeactivationAllowed && activeJoints.Length != Joints.Length)
                {
                    double[] jvArray = unit.Mechanism.GetJointValues();
                    double jvPI = jvArray[0];

                    if (unit.MechanicalUnitType == MechanicalUnitType.IRBP)
                    {
                        if (Joints.Length == 3)
                        {
                            if (activeJoints[0] == 3)
                            { //Full Range
                                jvPI = System.Math.PI;
                            }
                            else if (activeJoints[0] == 2)
                            { //Full Range
                                jvPI = 0;
                            }
                        }
                    }
                    else if (unit.MechanicalUnitType == MechanicalUnitType.IRBT)
                    {
                        if (Joints.Length == 5)
                        {
                            if (activeJoints[0] == 4)
                            { //Full Range
                                jvPI = System.Math.PI;
                            }
                            else if (activeJoints[0] == 2)
                            { //Full Range
                                jvPI = 0;
                            }
                        }
                    }

                    if (jvPI != jvArray[0])
                    {
                        jvArray[0] = jvPI;
                        // The returned task is not awaited, so this method continues while the
                        // animation runs on its own.
                        CommandMoveAndForget(unit.Mechanism, jvArray);
                    }
                }
            }
        }

        /// <summary>
        /// Animates the mechanism from its current joints to targetValues with a duration argument
        /// of 1.0, highlighting it while it moves. Exceptions are swallowed, and in that case the
        /// highlight may stay on.
        /// </summary>
        private static async Task CommandMoveAndForget(Mechanism mech, double[] targetValues)
        {
            double[] initialValues;

            try
            { //try move to target                
                initialValues = mech.GetJointValues();
                mech.Highlight(true, mech.Color);

                await ApiServices.Graphics.Animation.Animate(delegate (double t)
                {
                    mech.SetJointValuesAsync(InterpolateArray(initialValues, targetValues, t), false).Wait();
                }, 1.0, "Positioner Index");

                mech.Highlight(false, mech.Color);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the selection and selects the instruction; null just clears it. Errors are
        /// swallowed.
        /// </summary>
        public static void SetAsSelectedObject(RsMoveInstruction SelectedInstruction)
        {
            try
            {
                Selection.SelectedObjects.Clear();
                if (SelectedInstruction != null)
                {
                    Selection.SelectedObjects.Add(SelectedInstruction);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same behavior for any instruction type.
        /// </summary>
        public static void SetAsSelectedObject(RsInstruction SelectedInstruction)
        {
            try
            {
                Selection.SelectedObjects.Clear();
                if (SelectedInstruction != null)
                {
                    Selection.SelectedObjects.Add(SelectedInstruction);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches off every unit of the task that allows deactivation and is currently active,
        /// and logs a unit whose mode does not change.
        /// </summary>
        public static void DeactivateAllExtAxes(RsTask task)
        {
            IEnumerable<RsMechanicalUnit> mechUnits = RsIrc5Controller.FindMechanicalUnitsByTask(task);
            foreach (RsMechanicalUnit unit in mechUnits)
            {
                if (unit.DeactivationAllowed)
                {
                    if (unit.ActivationMode == MechanicalUnitActivationMode.Active)
                    {
                        unit.ActivationMode = MechanicalUnitActivationMode.Deactivated;
                        if (unit.ActivationMode != MechanicalUnitActivationMode.Deactivated)
                        {
                            Logger.AddMessage(new LogMessage("MechUnit " + unit + " could not be Deactived"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks in the task's own mechanical units first. With SearchAllTasks, it then tries the
        /// other motion tasks of the same controller in order. Returns null when no name matches
        /// exactly.
        /// </summary>
        public static RsMechanicalUnit GetMechUnitByName(RsTask task, string MechUnitName, bool SearchAllTasks = false)
        {
            IEnumerable<RsMechanicalUnit> mechUnits = RsIrc5Controller.FindMechanicalUnitsByTask(task);
            foreach (RsMechanicalUnit unit in mechUnits)
            {
                if (unit.Name == MechUnitName)
                {
                    return unit;
                }
            }

            if (SearchAllTasks)
            {
                var controller = task.GetInternalParentOfType<RsIrc5Controller>();
                foreach (RsTask Task in controller.Tasks)
                {
                    if (!Task.Equals(task) && Task.IsMotionTask)
                    {
                        mechUnits = RsIrc5Controller.FindMechanicalUnitsByTask(Task);
                        foreach (RsMechanicalUnit unit in mechUnits)
                        {
                            if (unit.Name == MechUnitName)
                            {
                                return unit;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #region "Surface Alignment"
        /// <summary>
        /// Casts a short ray near PointOnWire to find the nearest part surface and its normal. The
        /// ray lies in a frame built from PathTangent and PointerVector. Example with ProcessSide
        /// 1: the ray starts at (0, 0.0001, 0.004) and aims at (0, 0.001, −0.002) in that frame, so
        /// it runs mostly down the frame's z with a slight drift along y. With no hit the result is
        /// false and the outputs keep their initial values.
        /// </summary>
        public static Boolean GetBasePlateNormal(Station stn, List<string> ExcluedPartList, Vector3 PointOnWire, Vector3 PointerVector, Vector3 PathTangent, double ProcessSide, out Vector3 PointOnSurface, out Vector3 NormalVector)
        {
            Boolean result = false;
            // Until a hit is found, NormalVector holds PointOnWire and PointOnSurface holds
            // PointerVector.
            NormalVector = PointOnWire;
            PointOnSurface = PointerVector;
            try
            {
                var distance = PointerVector.Length();
                var TestMatrix = Matrix4.FromTwoPointXZ(PointOnWire, PointOnWire.Add(PathTangent), PointOnWire.Add(PointerVector));
                var NearBy = new Vector3(0, 0.0001 * ProcessSide, 0.004);
                var Test2 = new Vector3(0, 0.001 * ProcessSide, -0.002);
                var Test3 = Test2.Subtract(NearBy); Test3.Normalize();
                Vector3 ClosestPointOnPlane;
                Vector3 SurfaceVectNormal;
                Part PossiblePart;
                if (FindNormalOnClosestPart(stn, ExcluedPartList, TestMatrix.MultiplyPoint(NearBy), TestMatrix.MultiplyPoint(Test2), out ClosestPointOnPlane, out SurfaceVectNormal, out PossiblePart))
                {
                    PointOnSurface = ClosestPointOnPlane;
                    NormalVector = SurfaceVectNormal;
                    result = true;
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Casts the ray against every visible part with geometry whose name is not excluded, and
        /// keeps the hit closest to Start. The normal is then taken at that point on the chosen
        /// part. FoundPart starts as a new Part, and the normal lookup runs only when it has
        /// geometry, so when nothing is hit the result is false. Intersection errors on a single
        /// part are skipped.
        /// </summary>
        private static Boolean FindNormalOnClosestPart(Station Stn, List<string> ExcluedPartList, Vector3 Start, Vector3 End, out Vector3 HitPoint, out Vector3 HitNormal, out Part FoundPart)
        {
            System.Boolean result = false;
            FoundPart = new Part();

            var closestPnt2 = double.MaxValue;
            var Direction = End.Subtract(Start).Normalized();
            var closestPnt = Start;
            Vector3 ClosestPointOnPlane;

            DRAVEVIO.Robotics.RobotStudio.Stations.Face ClosestFaceOnPlane;

            HitNormal = Start;
            HitPoint = Start;

            foreach (Part item in Stn.FindGraphicComponentsByType(typeof(Part)))
            {
                if (item.HasGeometry && item.Visible && !ExcluedPartList.Contains(item.Name))
                {
                    try
                    {
                        if (item.IntersectRay(Start, Direction, out ClosestPointOnPlane, out ClosestFaceOnPlane))
                        {
                            if (Start.Distance(ClosestPointOnPlane) < closestPnt2)
                            {
                                closestPnt2 = Start.Distance(ClosestPointOnPlane);
                                FoundPart = item;
                                closestPnt = ClosestPointOnPlane;
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            DRAVEVIO.Robotics.RobotStudio.Stations.Face Face;
            if (FoundPart.HasGeometry)
            {
                result = FoundPart.TryGetNormalToSurface(closestPnt, out HitPoint, out HitNormal, out Face);
            }

            return result;
        }

        /// <summary>
        /// Writes gravity-aligned external-axis values into targets whose work object is moved by a
        /// mechanical unit. The unit comes from the first such target in the task's own units. Two
        /// logical axes mean tilt and rotation, one means a single axis; any other count skips that
        /// target. Angles are in degrees and are unwrapped against the previous target so
        /// consecutive values differ by at most 180. Errors are logged as "Error.". An empty list
        /// throws before the try.
        /// </summary>
        public static void SetTargetsToGravityPosition(List<RsTarget> tgts, int gravityVector = 4)
        {
            RsTarget Tgt;
            RsTask task = tgts[0].GetInternalParentOfType<RsTask>();
            var Controller = task.GetControllerConnection();
            try
            {
                Vector3 PosChange = new Vector3();
                Matrix4 moveLocal;
                Matrix4 baseLocal;

                RsMechanicalUnit mechUnit = null;
                Boolean ProcessTool = false;
                Boolean InitValuesSet = false;
                int[] activeJoints = null;
                double TargetJvValue = 0;
                var TargetPlValue = 0.0;
                var PreviousJvValue = 0.0;
                var PreviousPlValue = 0.0;

                for (int T = 0; T < tgts.Count; ++T)
                {
                    Tgt = tgts[T];
                    if (Tgt.WorkObject != null)
                    {
                        if (!Tgt.WorkObject.UserFrameProgrammed)
                        { //programed in the WObj

                            // Until a usable unit is found, each target retries the setup; a
                            // skipped target leaves InitValuesSet false.
                            if (!InitValuesSet)
                            {
                                mechUnit = GetMechUnitByName(task, Tgt.WorkObject.UserFrameMechanicalUnit);

                                if (mechUnit != null)
                                {
                                    activeJoints = mechUnit.GetLogicalAxis();
                                    if (activeJoints.Length == 2)
                                    { //Process Tool other combinations not implemented.
                                        ProcessTool = true;
                                    }
                                    else if (activeJoints.Length == 1)
                                    {
                                        var jvalues = mechUnit.Mechanism.GetJointValues();
                                        var jndex = mechUnit.GetActiveJoints()[0] - 1;
                                        // The unit's first active joint number is 1-based, hence
                                        // the minus one. Its current radian value becomes the
                                        // starting degree value, for example π/2 gives 90.
                                        PreviousJvValue = 180 * (jvalues[jndex] / (System.Math.PI));
                                        ProcessTool = false;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    InitValuesSet = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }


                            moveLocal = Tgt.Transform.Matrix;
                            // The target's frame is taken relative to the work object's object
                            // frame, and gravityVector picks a column of it: 0 and 1 are ±x, 2 and
                            // 3 are ±y, 4 and 5 are ±z. Any other value skips the target.
                            baseLocal = Tgt.WorkObject.ObjectFrame.Matrix * moveLocal;
                            //Select the Z or X vector, note that typically the tool Z is not the gravity vector 
                            //but all parallel linear axes are perpendicular to gravity
                            if (gravityVector == 0)
                            {
                                PosChange = new Vector3(baseLocal.x);
                            }
                            else if (gravityVector == 1)
                            {
                                PosChange = new Vector3(baseLocal.x);
                                PosChange = -1 * PosChange;
                            }
                            else if (gravityVector == 2)
                            {
                                PosChange = new Vector3(baseLocal.y);
                            }
                            else if (gravityVector == 3)
                            {
                                PosChange = new Vector3(baseLocal.y);
                                PosChange = -1 * PosChange;
                            }
                            else if (gravityVector == 4)
                            {
                                PosChange = new Vector3(baseLocal.z);
                            }
                            else if (gravityVector == 5)
                            {
                                PosChange = new Vector3(baseLocal.z);
                                PosChange = -1 * PosChange;
                            }
                            else
                            {
                                continue;
                            }

                            TargetJvValue = 0;
                            TargetPlValue = 0;

                            //Calc ABC values
                            if (ProcessTool)
                            {
                                // The sign of the unit's first joint chooses between two
                                // equivalent solutions. Example with first joint ≥ 0 and PosChange
                                // (0, −1, 0): the tilt is acos(0) = 90 and the rotation is
                                // atan2(0, 1) = 0.
                                if (mechUnit.Mechanism.GetJointValues()[0] >= 0)
                                {
                                    TargetJvValue = System.Math.Acos(-PosChange.z) * (180 / System.Math.PI);
                                    TargetPlValue = System.Math.Atan2(-PosChange.x, -PosChange.y) * (180 / System.Math.PI);
                                }
                                else
                                {
                                    TargetJvValue = -System.Math.Acos(-PosChange.z) * (180 / System.Math.PI);
                                    TargetPlValue = System.Math.Atan2(PosChange.x, PosChange.y) * (180 / System.Math.PI);
                                }
                            }
                            else
                            {//single axis
                                // Example: PosChange (−1, 0, 0) gives atan2(0, 1) = 0, and (0, 1,
                                // 0) gives 90.
                                TargetJvValue = System.Math.Atan2(PosChange.y, -PosChange.x) * (180 / System.Math.PI);
                            }

                            // Shifts by whole turns until the value lies within 180 of the
                            // previous one. Example: previous 170 and computed −175 differ by
                            // −345, so 360 is added to give 185.
                            if ((TargetJvValue - PreviousJvValue) > 180)
                            {
                                for (; TargetJvValue - PreviousJvValue > 180; TargetJvValue -= 360) ;
                            }
                            else if (TargetJvValue - PreviousJvValue < -180)
                            {
                                for (; TargetJvValue - PreviousJvValue < -180; TargetJvValue += 360) ;
                            }

                            if ((TargetPlValue - PreviousPlValue) > 180)
                            {
                                for (; TargetPlValue - PreviousPlValue > 180; TargetPlValue -= 360) ;
                            }
                            else if (TargetPlValue - PreviousPlValue < -180)
                            {
                                for (; TargetPlValue - PreviousPlValue < -180; TargetPlValue += 360) ;
                            }

                            var Axis = Tgt.RobTarget.GetExternalAxes(false);
                            if (ProcessTool)
                            {
                                // Logical axis numbers 7 to 12 map to Eax_a to Eax_f. Any other
                                // number leaves the external axes unchanged.
                                if (activeJoints[0] == 7)
                                {
                                    Axis.Eax_a = TargetJvValue;
                                }
                                else if (activeJoints[0] == 8)
                                {
                                    Axis.Eax_b = TargetJvValue;
                                }
                                else if (activeJoints[0] == 9)
                                {
                                    Axis.Eax_c = TargetJvValue;
                                }
                                else if (activeJoints[0] == 10)
                                {
                                    Axis.Eax_d = TargetJvValue;
                                }
                                else if (activeJoints[0] == 11)
                                {
                                    Axis.Eax_e = TargetJvValue;
                                }
                                else if (activeJoints[0] == 12)
                                {
                                    Axis.Eax_f = TargetJvValue;
                                }

                                if (activeJoints[1] == 7)
                                {
                                    Axis.Eax_a = TargetPlValue;
                                }
                                else if (activeJoints[1] == 8)
                                {
                                    Axis.Eax_b = TargetPlValue;
                                }
                                else if (activeJoints[1] == 9)
                                {
                                    Axis.Eax_c = TargetPlValue;
                                }
                                else if (activeJoints[1] == 10)
                                {
                                    Axis.Eax_d = TargetPlValue;
                                }
                                else if (activeJoints[1] == 11)
                                {
                                    Axis.Eax_e = TargetPlValue;
                                }
                                else if (activeJoints[1] == 12)
                                {
                                    Axis.Eax_f = TargetPlValue;
                                }
                            }
                            else
                            {
                                if (activeJoints[0] == 7)
                                {
                                    Axis.Eax_a = TargetJvValue;
                                }
                                else if (activeJoints[0] == 8)
                                {
                                    Axis.Eax_b = TargetJvValue;
                                }
                                else if (activeJoints[0] == 9)
                                {
                                    Axis.Eax_c = TargetJvValue;
                                }
                                else if (activeJoints[0] == 10)
                                {
                                    Axis.Eax_d = TargetJvValue;
                                }
                                else if (activeJoints[0] == 11)
                                {
                                    Axis.Eax_e = TargetJvValue;
                                }
                                else if (activeJoints[0] == 12)
                                {
                                    Axis.Eax_f = TargetJvValue;
                                }
                            }

                            Tgt.RobTarget.SetExternalAxes(Axis, false);
                            // The values just written become the reference for unwrapping the next
                            // target.
                            PreviousJvValue = TargetJvValue;
                            PreviousPlValue = TargetPlValue;
                        }
                    }
                }
            }
            catch
            {
                Logger.AddMessage("Error.");
            }
        }

        /// <summary>
        /// Builds a frame from z1 and xv, then builds a second frame from that frame's own z and x
        /// columns placed in the same argument positions, and returns the second frame.
        /// </summary>
        public static Matrix4 SpinAroundZVtoXV(Vector3 translation, Vector3 z1, Vector3 xv)
        {
            var lookAt = Matrix4.FromTwoPointXZ(translation, translation.Add(z1), translation.Add(xv));
            return Matrix4.FromTwoPointXZ(translation, translation.Add(new Vector3(lookAt.z)), translation.Add(new Vector3(lookAt.x)));
        }

        /// <summary>
        /// Returns the global transform of the last joint of the unit that moves the target's work
        /// object, at the joint values stored in the target. IRBP units instead take their base
        /// frame rotated about its own z by the first external-axis value. Identity is returned
        /// when the work object is user-frame programmed, no unit is found, or the joint transform
        /// cannot be computed.
        /// </summary>
        public static Matrix4 GetExternalAxesLastjointTransform(RsTarget tgt)
        {
            var JvTrans = default(Matrix4);
            JvTrans = Matrix4.Identity;
            if (tgt.WorkObject != null)
            {
                if (!tgt.WorkObject.UserFrameProgrammed)
                { //programed in the WObj
                    RsMechanicalUnit mechUnit = GetMechUnitByName(tgt.GetInternalParentOfType<RsTask>(), tgt.WorkObject.UserFrameMechanicalUnit);
                    if (mechUnit != null)
                    {
                        var activeJoints = mechUnit.GetLogicalAxis();
                        var TargetJvValues = mechUnit.Mechanism.GetJointValues();
                        var ExnAxes = tgt.RobTarget.GetExternalAxes(true);
                        // External-axis values are read with the true flag and then picked out in
                        // the unit's logical-axis order.
                        var ExnAxesArray = ExnAxes.GetAxisValues(activeJoints);
                        var MechUnitJntTrn = Matrix4.Identity;
                        if (mechUnit.MechanicalUnitType == MechanicalUnitType.IRBP)
                        {
                            var Track = mechUnit.BaseFrame.GlobalMatrix;
                            Track.Rotate(Track.Translation, new Vector3(Track.z), ExnAxesArray[0]);
                            JvTrans = Track;
                        }
                        else if (mechUnit.Mechanism.GetJointTransform(TargetJvValues.Length - 1, ExnAxesArray, ref MechUnitJntTrn))
                        {
                            JvTrans = mechUnit.Mechanism.Transform.GlobalMatrix.Multiply(MechUnitJntTrn);
                        }
                    }
                }
            }
            return JvTrans;
        }
        #endregion

        /// <summary>
        /// Lists the move templates offered for air moves. Definitions whose name contains "Ext"
        /// (case-sensitive) are skipped. Templates with both joint and linear variants, and
        /// templates with only a joint variant, are listed. Templates with only a linear variant
        /// are not listed.
        /// </summary>
        public static List<PpAirInstructionTemplate> GetAirInstructionTemplates(RsTask task)
        {
            var Result = new List<PpAirInstructionTemplate>();
            foreach (RsProcessDefinition ProcDef in task.ProcessDefinitions)
            {
                if (ProcDef.Name.Contains("Ext"))
                {
                    continue;
                }

                foreach (RsProcessTemplate Templ in ProcDef.ProcessTemplates)
                {
                    var JointTempl = Templ.GetTemplate(MotionType.Joint);
                    var LinearTempl = Templ.GetTemplate(MotionType.Linear);
                    if (JointTempl != null && LinearTempl != null)
                    {
                        // A definition with no active template gets its first template made active
                        // in an undo step, so the next line can read its motion type.
                        if (ProcDef.ActiveProcessTemplate == null)
                        {
                            WithUndo("Set ActiveProcessTemplate: " + ProcDef.Name, () =>
                            {
                                ProcDef.ActiveProcessTemplate = ProcDef.ProcessTemplates[0];
                            });
                        }

                        // The motion type recorded comes from the definition's active template,
                        // not from Templ itself.
                        Result.Add(new PpAirInstructionTemplate(ProcDef.Name, Templ.Name, true, true, ProcDef.ActiveProcessTemplate.ActiveMotionType));
                    }
                    else if (JointTempl != null)
                    {
                        Result.Add(new PpAirInstructionTemplate(ProcDef.Name, Templ.Name, false, true, IsAbsJointMoveInstruction(task, JointTempl.Name)));
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// True when the task's description for that instruction is a move description and any
        /// parameter is the to-point with data type jointtarget (case-insensitive).
        /// </summary>
        private static bool IsAbsJointMoveInstruction(RsTask task, string MoveInstructionName)
        {
            if (!task.InstructionDescriptions.Contains(MoveInstructionName))
            {
                return false;
            }

            bool Result = false;
            RsInstructionDescription Desc = task.InstructionDescriptions[MoveInstructionName];
            if (Desc.TypeDisplayName == "RsMoveInstructionDescription")
            {
                foreach (RsInstructionParameterGroup ParamGroup in Desc.InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter Param in ParamGroup.InstructionParameters)
                    {
                        if (Param.PointType == RsPointType.ToPoint && Param.DataType.ToLower() == "jointtarget")
                        {
                            Result = true;
                            break;
                        }
                    }

                    if (Result)
                    {
                        break;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Sets one argument value on the Joint, Linear and Circular variants of the selected
        /// template in a single undo step. If the definition name is not found, the resulting
        /// exception is caught by WithUndo and the step rolled back.
        /// </summary>
        public static void UpdateActiveTemplateArgument(RsTask task, PpAirInstructionTemplate selTempl, string ArgumentName, string ArgumentValue)
        {
            var procDef = task.ProcessDefinitions[selTempl.DefinitionName];
            WithUndo("Update Argument: " + ArgumentName + ":" + ArgumentValue, () =>
            {
                SetInstructiondArgumentAllMotionTypes(procDef, selTempl.TemplateName, ArgumentName, ArgumentValue);
            });
        }

        /// <summary>
        /// Same operation for a search template selection.
        /// </summary>
        public static void UpdateActiveTemplateArgument(RsTask task, PpSearchInstructionTemplate selTempl, string ArgumentName, string ArgumentValue)
        {
            var procDef = task.ProcessDefinitions[selTempl.DefinitionName];
            WithUndo("Update Argument: " + ArgumentName + ":" + ArgumentValue, () =>
            {
                SetInstructiondArgumentAllMotionTypes(procDef, selTempl.TemplateName, ArgumentName, ArgumentValue);
            });
        }

        /// <summary>
        /// Only the first template with a matching name is changed; variants that do not have the
        /// argument are skipped.
        /// </summary>
        private static void SetInstructiondArgumentAllMotionTypes(RsProcessDefinition procDef, string TemplateName, string ArgumentName, string ArgumentValue)
        {
            foreach (RsProcessTemplate Templ in procDef.ProcessTemplates)
            {
                if (Templ.Name == TemplateName)
                {
                    var InstTempl = Templ.GetTemplate(MotionType.Joint);
                    if (InstTempl != null && InstTempl.InstructionArguments.Contains(ArgumentName))
                    {
                        InstTempl.InstructionArguments[ArgumentName].Value = ArgumentValue;
                    }

                    InstTempl = Templ.GetTemplate(MotionType.Linear);
                    if (InstTempl != null && InstTempl.InstructionArguments.Contains(ArgumentName))
                    {
                        InstTempl.InstructionArguments[ArgumentName].Value = ArgumentValue;
                    }

                    InstTempl = Templ.GetTemplate(MotionType.Circular);
                    if (InstTempl != null && InstTempl.InstructionArguments.Contains(ArgumentName))
                    {
                        InstTempl.InstructionArguments[ArgumentName].Value = ArgumentValue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Makes the definition, template and motion type active only when a template of that name
        /// has a variant for that motion type; otherwise nothing changes.
        /// </summary>
        public static void SetToActiveProcessDefinition(RsProcessDefinition processDefinition, string TemplateName, MotionType MotionType)
        {
            RsTask task = processDefinition.GetInternalParentOfType<RsTask>();
            foreach (RsProcessTemplate Templ in processDefinition.ProcessTemplates)
            {
                if (Templ.Name == TemplateName && Templ.GetTemplate(MotionType) != null)
                {
                    task.ActiveProcessDefinition = processDefinition;
                    task.ActiveProcessDefinition.ActiveProcessTemplate = Templ;
                    task.ActiveProcessDefinition.ActiveProcessTemplate.ActiveMotionType = MotionType;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the argument from the first same-named template that has a variant for the
        /// motion type, or null when none does.
        /// </summary>
        public static RsInstructionArgument GetInstructionArgument(RsProcessDefinition procDef, string TemplateName, MotionType MotionType, string ArgumentName)
        {
            RsInstructionArgument Result = null;
            foreach (RsProcessTemplate Templ in procDef.ProcessTemplates)
            {
                if (Templ.Name == TemplateName)
                {
                    var InstTempl = Templ.GetTemplate(MotionType);
                    if (InstTempl != null)
                    {
                        Result = InstTempl.InstructionArguments[ArgumentName];
                        break;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Looks up the active task's instruction description by name and returns the first
        /// template of the action description. A missing description gives null through the
        /// null-conditional. A description of any other type makes the explicit cast throw
        /// InvalidCastException.
        /// </summary>
        public static RsInstructionTemplate GetRsInstructionTemplate(string instructionType)
        {
            RsInstructionDescription Desc;
            Station.ActiveStation.ActiveTask.InstructionDescriptions.TryGetInstructionDescription(instructionType, out Desc);
            return ((RsActionInstructionDescription)Desc)?.InstructionTemplates[0];
        }
    }        
}
