/*
 * Finds robot controllers by system id or IP address through network scans, connects to virtual
 * ones, and reads RAPID tasks, modules, data and I/O signals from them. Most members are static
 * helpers that take a Controller. When the controller, task or data is missing, or a call throws,
 * they return null, an empty collection, Matrix4.Identity or false, and some log the error through
 * Helper instead of rethrowing. Work-object and tool lookups search a task's modules for a named
 * RAPID record and turn its poses into Matrix4 frames, and SetWobjFrame writes frames back the
 * other way. Instance members pass station actions on to ArcStation.Instance and raise
 * RefreshPathBrowser when ControllerManager reports a controller added or removed, once
 * SubscribeToControllerEvents has been called.
 */
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.Services.RobApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Task = DRAVEVIO.Robotics.Controllers.RapidDomain.Task;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Mixes stateless static helpers with a small instance surface whose only own state is the
    /// RefreshPathBrowser event.
    /// </summary>
    public class ControllerOperation
    {
        /// <summary>
        /// Static cache of controllers keyed by system id; Unload disposes every entry and then
        /// clears it, so anything stored here is owned by this class.
        /// </summary>
        private static readonly Dictionary<Guid, Controller> controllerList = new Dictionary<Guid, Controller>();
        /// <summary>
        /// Shared by all static lookups and replaced by a new NetworkScanner on every call, so it
        /// only ever holds the scanner from the most recent scan.
        /// </summary>
        private static NetworkScanner scanner;
        public delegate void RefreshBrowserEventHandler();
        /// <summary>
        /// Starts with an empty delegate so ControllerManager_ControllerChanged can raise it
        /// without a null check, even when nothing has subscribed.
        /// </summary>
        public event RefreshBrowserEventHandler RefreshPathBrowser = delegate { };
        /// <summary>
        /// Scans for the controller with this system id and connects standalone only when it is
        /// virtual; a real controller, no match or any logged exception yields null. Each call
        /// opens a new connection, which the caller then owns.
        /// </summary>
        public static Controller GetController(Guid SystemID)
        {
            Controller controller = null;
            try
            {
                scanner = new NetworkScanner();
                if (scanner.TryFind(SystemID, out ControllerInfo controllerInfoCol))
                {
                    if (controllerInfoCol.IsVirtual)
                    {
                        controller = Controller.Connect(controllerInfoCol, ConnectionType.Standalone, true);
                    }

                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            return controller;
        }
        /// <summary>
        /// Reports whether any RobotWare option description contains systemOption, for example
        /// "Arc" matches "Arc Welding". An option that has sub-options is judged only by its
        /// sub-options' descriptions, not its own. A null controller returns true, so a missing
        /// controller counts as complete.
        /// </summary>
        public static bool CheckControllerComplete(Controller con, string systemOption)
        {
            if (con == null)
                return true;
            for (int i = 0; i < con.RobotWare.Options.Count; i++)
            {
                RobotWareOption ro = con.RobotWare.Options[i];
                if (ro.SubOptions.Count > 0)
                {
                    for (int j = 0; j < ro.SubOptions.Count; j++)
                    {
                        if (IsOption(ro.SubOptions[j].Description, systemOption))
                            return true;
                    }
                }
                else
                {
                    if (IsOption(ro.Description, systemOption))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Case-sensitive substring test: an empty OptionName matches every description, and a null
        /// description throws.
        /// </summary>
        public static bool IsOption(string OptionDescription, string OptionName)
        {
            if (OptionDescription.Contains(OptionName))
                return true;
            return false;
        }
        /// <summary>
        /// Searches only real controllers and returns the first whose IP address equals ipAddress;
        /// no match or a logged exception gives null.
        /// </summary>
        public static ControllerInfo GetControllerInfo(IPAddress ipAddress)
        {
            ControllerInfo controllerInfo = null;
            try
            {
                scanner = new NetworkScanner();
                controllerInfo = scanner.GetControllers(NetworkScannerSearchCriterias.Real).ToList().FirstOrDefault(c => c.IPAddress.Equals(ipAddress));
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
            return controllerInfo;

        }
        /// <summary>
        /// On a logged exception the empty list created before the scan is returned, so callers
        /// never receive null.
        /// </summary>
        public static List<ControllerInfo> GetControllerList()
        {
            List<ControllerInfo> controllerInfo = new List<ControllerInfo>();
            try
            {
                scanner = new NetworkScanner();
                controllerInfo = scanner.GetControllers(NetworkScannerSearchCriterias.Real).ToList();
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }

            return controllerInfo;

        }
        /// <summary>
        /// Virtual-controller overload that compares the Guids' string forms ignoring case. It
        /// returns null when the scan finds no virtual controllers, none matches, or it throws;
        /// errors here go to Helper.ErrorLog rather than OutputLog.
        /// </summary>
        public static ControllerInfo GetControllerInfo(Guid systemId)
        {
            try
            {
                scanner = new NetworkScanner();
                ControllerInfo[] controllerInfo = scanner.GetControllers(NetworkScannerSearchCriterias.Virtual);
                if (controllerInfo.Length > 0)
                {
                    ControllerInfo c = controllerInfo.ToList().FirstOrDefault(ci => string.Equals(ci.SystemId.ToString(), systemId.ToString(), StringComparison.InvariantCultureIgnoreCase));
                    if (c != null)
                        return c;
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            return null;

        }
        /// <summary>
        /// Builds the list from ControllerManager's references and skips the station controller
        /// unless includeStnCtrl is true. Each reference goes through GetController, so only
        /// virtual controllers end up connected and others are left out. Every call opens fresh
        /// connections.
        /// </summary>
        public static List<Controller> GetControllers(bool includeStnCtrl)
        {
            List<Controller> con = new List<Controller>();
            foreach (ControllerObjectReference cor in ControllerManager.ControllerReferences)
            {
                if (includeStnCtrl || !ControllerManager.IsStationController(cor.SystemId))
                {
                    Controller uc = GetController(cor.SystemId);
                    if (uc != null)
                        con.Add(uc);
                }
            }
            return con;
        }
        /// <summary>
        /// A null controller, or a lookup that throws (logged), gives null instead of an exception.
        /// </summary>
        public static Task GetTask(Controller con, string taskName)
        {
            if (con == null)
                return null;
            try
            {
                return con.Rapid.GetTask(taskName);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
                return null;
            }
        }
        /// <summary>
        /// Linear search by exact, case-sensitive name that returns the first match or null.
        /// </summary>
        public static Signal ContainsSignal(SignalCollection sc, string sigName)
        {
            foreach (Signal s in sc)
            {
                if (s.Name == sigName)
                {
                    return s;
                }
            }
            return null;
        }
        /// <summary>
        /// These three instance methods only pass the call on to the ArcStation singleton.
        /// </summary>
        public void RemoveController(string controllerId)
        {
            ArcStation.Instance.RemoveController(controllerId);
        }
        public void AddController(RsIrc5Controller controller)
        {
            ArcStation.Instance.AddController(controller);
        }
        public void SetDefaultActiveTask()
        {
            ArcStation.Instance.SetDefaultActiveTask();
        }
        /// <summary>
        /// Copies matching signals into a new collection. IOFilterTypes.All keeps every signal of
        /// the six listed types. Any other filter keeps a signal only when the filter sets no bits
        /// outside that signal's kind-and-direction pair. For example, Digital|Input keeps only
        /// digital inputs, Input keeps all three input kinds, and Digital keeps digital inputs and
        /// outputs. Other signal types are never added.
        /// </summary>
        public static SignalCollection GetSignals(SignalCollection sc, IOFilterTypes filter)
        {
            SignalCollection sigCol = new SignalCollection();
            foreach (Signal sg in sc)
            {
                switch (sg.Type)
                {
                    case SignalType.DigitalInput:
                        if (filter == IOFilterTypes.All)
                            sigCol.Add(sg);
                        else
                        {
                            // Passes only when every bit of filter lies within Digital|Input, so
                            // any filter naming Output, Analog or Group leaves this signal out.
                            if ((filter & (IOFilterTypes.Digital | IOFilterTypes.Input)) == filter)
                                sigCol.Add(sg);
                        }
                        break;
                    case SignalType.DigitalOutput:
                        if (filter == IOFilterTypes.All)
                            sigCol.Add(sg);
                        else
                        {
                            if ((filter & (IOFilterTypes.Digital | IOFilterTypes.Output)) == filter)
                                sigCol.Add(sg);
                        }
                        break;
                    case SignalType.AnalogInput:
                        if (filter == IOFilterTypes.All)
                            sigCol.Add(sg);
                        else
                        {
                            if ((filter & (IOFilterTypes.Analog | IOFilterTypes.Input)) == filter)
                                sigCol.Add(sg);
                        }
                        break;
                    case SignalType.AnalogOutput:
                        if (filter == IOFilterTypes.All)
                            sigCol.Add(sg);
                        else
                        {
                            if ((filter & (IOFilterTypes.Analog | IOFilterTypes.Output)) == filter)
                                sigCol.Add(sg);
                        }
                        break;
                    case SignalType.GroupInput:
                        if (filter == IOFilterTypes.All)
                            sigCol.Add(sg);
                        else
                        {
                            if ((filter & (IOFilterTypes.Group | IOFilterTypes.Input)) == filter)
                                sigCol.Add(sg);
                        }
                        break;
                    case SignalType.GroupOutput:
                        if (filter == IOFilterTypes.All)
                            sigCol.Add(sg);
                        else
                        {
                            if ((filter & (IOFilterTypes.Group | IOFilterTypes.Output)) == filter)
                                sigCol.Add(sg);
                        }
                        break;

                }
            }
            return sigCol;
        }
        /// <summary>
        /// Null controller gives null; otherwise returns every task of the controller's RAPID
        /// domain.
        /// </summary>
        public static Task[] GetTasksFromControll(Controller con)
        {
            if (con == null)
                return null;
            return con.Rapid.GetTasks();
        }
        /// <summary>
        /// Needs a non-empty task name and an existing task, or returns null; a missing module is
        /// left to Task.GetModule to handle.
        /// </summary>
        public static Module GetModule(Controller con, string taskName, string moduleName)
        {
            if (con == null || string.IsNullOrEmpty(taskName))
                return null;
            Task tk = GetTask(con, taskName);
            if (tk == null)
                return null;
            return tk.GetModule(moduleName);
        }
        /// <summary>
        /// Has no null check, so a null module throws.
        /// </summary>
        public static Routine[] GetRoutines(Module mod)
        {
            return mod.GetRoutines();
        }

        public void LoadControllers()
        {
            ArcStation.Instance.LoadControllers();
        }

        /// <summary>
        /// Both events share one handler, so adds and removals are handled alike. Subscribing twice
        /// attaches the handler twice, and each change would then raise RefreshPathBrowser twice.
        /// </summary>
        public void SubscribeToControllerEvents()
        {
            ControllerManager.ControllerAdded += new ControllerReferenceChangedEventHandler(ControllerManager_ControllerChanged);
            ControllerManager.ControllerRemoved += new ControllerReferenceChangedEventHandler(ControllerManager_ControllerChanged);
        }

        /// <summary>
        /// Ignores which controller changed; any add or remove triggers a full refresh through the
        /// event.
        /// </summary>
        private void ControllerManager_ControllerChanged(object sender, ControllerReferenceChangedEventArgs e)
        {

            // refresh path browser
            RefreshPathBrowser();
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        public void UnsubscribeControllerEvents()
        {
            try
            {
                ControllerManager.ControllerAdded -= new ControllerReferenceChangedEventHandler(ControllerManager_ControllerChanged);
                ControllerManager.ControllerRemoved -= new ControllerReferenceChangedEventHandler(ControllerManager_ControllerChanged);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Collects data names of one type into a Hashtable keyed by the lower-cased name, with the
        /// original spelling as the value, so names that differ only in case appear once.
        /// Controller names are added before station names, so the first spelling wins. For
        /// example, controller "pHome" and station "PHOME" leave one entry, "phome" mapped to
        /// "pHome". Type names are compared ignoring case.
        /// </summary>
        public static Hashtable GetDataNamesByTypeName(RsTask task, string DataTypeName, bool SearchController, bool SearchStation)
        {
            Hashtable names = new Hashtable();
            if (SearchController)
            {
                string[] ctrllst = GetDataNamesByDataType(task, DataTypeName);
                if (ctrllst.Length > 0)
                {
                    for (int i = 0; i < ctrllst.Length; i++)
                    {
                        if (!names.ContainsKey(ctrllst[i].ToLower()))
                            names.Add(ctrllst[i].ToLower(), ctrllst[i]);
                    }
                }
            }
            if (SearchStation)
            {
                // robtarget and jointtarget are matched by the kind of station object; any other
                // type name is compared with each generic declaration's DataType string.
                if (DataTypeName.ToLower() == "robtarget")
                {
                    for (int i = 0; i < task.Targets.Count; i++)
                    {
                        if (!names.ContainsKey(task.Targets[i].Name.ToLower()))
                            names.Add(task.Targets[i].Name.ToLower(), task.Targets[i].Name);
                    }
                }
                else if (DataTypeName.ToLower() == "jointtarget")
                {
                    // Declarations are fetched by the RsJointTarget type, so each one can be cast
                    // directly.
                    RsDataDeclaration[] rdLst = task.FindDataDeclarationsByType(typeof(RsJointTarget));
                    foreach (RsDataDeclaration rd in rdLst)
                    {
                        RsJointTarget tg = (RsJointTarget)rd;
                        if (!names.ContainsKey(tg.Name.ToLower()))
                            names.Add(tg.Name.ToLower(), tg.Name);
                    }
                }
                else
                {
                    RsDataDeclaration[] rdLst = task.FindDataDeclarationsByType(typeof(RsGenericDataDeclaration));
                    foreach (RsGenericDataDeclaration rd in rdLst)
                    {
                        if (rd.DataType.ToLower() == DataTypeName.ToLower() && !names.ContainsKey(rd.Name.ToLower()))
                            names.Add(rd.Name.ToLower(), rd.Name);
                    }
                }
            }
            return names;
        }
        /// <summary>
        /// Finds the RAPID task named like Station.ActiveStation.ActiveTask on the active virtual
        /// controller and gets its names through Helper. A missing task or any exception gives an
        /// empty array.
        /// </summary>
        public static string[] GetDataNamesByDataType(RsTask tk, string DataTypeName)
        {
            string[] names = new string[0];
            Task tkRapid = pvFindTaskByName(Station.ActiveStation.ActiveTask.Name);
            if (tkRapid != null)
            {
                try
                {
                    names = Helper.GetDataNamesByDataType(tkRapid, DataTypeName);
                }
                catch (Exception) {; }
            }
            return names;
        }
        /// <summary>
        /// Exact, case-sensitive name match over the tasks of
        /// ArcStation.Instance.ActiveController's virtual controller; returns null when nothing
        /// matches.
        /// </summary>
        private static Task pvFindTaskByName(string TaskName)
        {
            Task[] tks = ArcStation.Instance.ActiveController.VirtualController.Rapid.GetTasks();
            for (int i = 0; i < tks.Length; i++)
            {
                if (tks[i].Name == TaskName)
                    return tks[i];
            }
            return null;
        }
        /// <summary>
        /// Walks the modules in order, keeping only the one named moduleName (ignoring case) when
        /// given, and returns the first wobjdata record named Name. Any exception while reading a
        /// module is swallowed so the next one is tried, and data of another type is skipped. On
        /// failure wd stays WobjData.Empty and the method returns false.
        /// </summary>
        public static bool GetWobjFromCtrl(Controller con, Task task, string moduleName, string Name, out WobjData wd)
        {
            wd = WobjData.Empty;
            if (con == null || task == null)
                return false;
            foreach (Module m in task.GetModules())
            {
                try
                {
                    if (!string.IsNullOrEmpty(moduleName))
                    {
                        if (m.Name.ToLower() != moduleName.ToLower())
                            continue;
                    }
                    RapidData rd = m.GetRapidData(Name);
                    if (rd.RapidType.ToLower() == "wobjdata")
                    {
                        wd = (WobjData)rd.Value;
                        return true;
                    }
                }
                catch (Exception) {; }
            }
            return false;
        }      
        /// <summary>
        /// The work object's user frame as a Matrix4, or Identity when no matching wobjdata is
        /// found.
        /// </summary>
        public static Matrix4 GetWobjUserFrame(Controller con, Task task, string Name)
        {
            WobjData wd;
            if (!GetWobjFromCtrl(con, task, null, Name, out wd))
                return Matrix4.Identity;
            return MathHelper.GetFrameFromPose(wd.Uframe);
        }
        /// <summary>
        /// The work object's object frame as a Matrix4, or Identity when no matching wobjdata is
        /// found.
        /// </summary>
        public static Matrix4 GetWobjObjectFrame(Controller con, Task task, string Name)
        {
            WobjData wd;
            if (!GetWobjFromCtrl(con, task, null, Name, out wd))
                return Matrix4.Identity;
            return MathHelper.GetFrameFromPose(wd.Oframe);
        }
        /// <summary>
        /// Multiplies the user frame by the object frame. When the work object is missing, both
        /// lookups return Identity, so the product is Identity too. Each call searches the modules
        /// twice.
        /// </summary>
        public static Matrix4 GetWobjGlobalFrame(Controller con, Task task, string Name)
        {
            if (con == null || task == null)
                return Matrix4.Identity;
            Matrix4 wUFrame = GetWobjUserFrame(con, task, Name);
            Matrix4 wOFrame = GetWobjObjectFrame(con, task, Name);
            return wUFrame.Multiply(wOFrame);
        }
        /// <summary>
        /// Writes both frames into every wobjdata named wobjName in the task's modules, not just
        /// the first one found. Each Matrix4 becomes a Pose: the translation is narrowed to float
        /// and the rotation comes from the matrix quaternion. The type check here is
        /// case-sensitive. Exceptions from writing Value are not caught and reach the caller.
        /// </summary>
        public static void SetWobjFrame(Controller con, Task task, string wobjName, Matrix4 uFrame, Matrix4 oFrame)
        {
            if (con == null || task == null)
                return;
            foreach (Module m in task.GetModules())
            {
                RapidData rdContext = null;
                try
                {
                    // A failed lookup is treated as "not in this module" and ignored, so the loop
                    // goes on to the next module.
                    rdContext = m.GetRapidData(wobjName);
                }
                catch { }
                if (rdContext != null)
                {
                    if (rdContext.RapidType == "wobjdata")
                    {
                        WobjData wd = (WobjData)rdContext.Value;
                        Pose uFramePose = new Pose
                        {
                            Trans = new Pos() { X = (float)uFrame.Translation.x, Y = (float)uFrame.Translation.y, Z = (float)uFrame.Translation.z },
                            Rot = new Orient() { Q1 = uFrame.Quaternion.q1, Q2 = uFrame.Quaternion.q2, Q3 = uFrame.Quaternion.q3, Q4 = uFrame.Quaternion.q4 },
                        };
                        Pose oFramePose = new Pose
                        {
                            Trans = new Pos() { X = (float)oFrame.Translation.x, Y = (float)oFrame.Translation.y, Z = (float)oFrame.Translation.z },
                            Rot = new Orient() { Q1 = oFrame.Quaternion.q1, Q2 = oFrame.Quaternion.q2, Q3 = oFrame.Quaternion.q3, Q4 = oFrame.Quaternion.q4 },
                        };
                        wd.Uframe = uFramePose;
                        wd.Oframe = oFramePose;
                        // The edited record only reaches the controller through this assignment of
                        // the whole value.
                        rdContext.Value = wd;
                    }
                }
            }
        }
        /// <summary>
        /// Same module search as GetWobjFromCtrl, but for tooldata, and here the type comparison is
        /// case-sensitive.
        /// </summary>
        public static bool GetToolDataFromCtrl(Controller con, Task task, string moduleName, string tdName, out ToolData td)
        {
            td = ToolData.Empty;
            if (con == null || task == null)
                return false;
            foreach (Module m in task.GetModules())
            {
                try
                {
                    if (!string.IsNullOrEmpty(moduleName))
                    {
                        if (m.Name.ToLower() != moduleName.ToLower())
                            continue;
                    }
                    RapidData rd = m.GetRapidData(tdName);
                    if (rd.RapidType == "tooldata")
                    {
                        td = (ToolData)rd.Value;
                        return true;
                    }
                }
                catch (Exception) {; }
            }
            return false;
        }
        /// <summary>
        /// The tool's tframe as a Matrix4, or Identity when no matching tooldata is found.
        /// </summary>
        public static Matrix4 GetToolFrameFromCtrl(Controller con, Task task, string Name)
        {
            ToolData td;
            if (!GetToolDataFromCtrl(con, task, null, Name, out td))
                return Matrix4.Identity;
            return MathHelper.GetFrameFromPose(td.Tframe);
        }
        /// <summary>
        /// Gathers data named rapidName from every module of every task, so one name declared in
        /// several places gives several entries; a null controller gives an empty list.
        /// </summary>
        public static List<RapidData> GetRapid(Controller con, string rapidName)
        {
            List<RapidData> rapidList = new List<RapidData>();
            if (con == null)
                return rapidList;
            foreach (Task task in con.Rapid.GetTasks())
            {
                List<RapidData> taskrap = GetRapid(task, rapidName);
                rapidList.AddRange((IEnumerable<RapidData>)taskrap);
            }
            return rapidList;
        }
        /// <summary>
        /// Per-task part; a null task gives an empty list, and modules whose lookup throws are
        /// skipped.
        /// </summary>
        public static List<RapidData> GetRapid(Task tk, string rapidName)
        {
            List<RapidData> rapidList = new List<RapidData>();
            if (tk == null)
                return rapidList;
            foreach (Module mod in tk.GetModules())
            {
                try
                {
                    RapidData rd = mod.GetRapidData(rapidName);
                    if (rd != null)
                    {
                        rapidList.Add(rd);
                    }
                }
                catch (Exception) {; }
            }
            return rapidList;
        }
        /// <summary>
        /// con is not null-checked; the resulting exception is caught and logged, and null is
        /// returned.
        /// </summary>
        public static Signal GetSignalFromController(Controller con, string sigName)
        {
            try
            {
                return con.IOSystem.GetSignal(sigName);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
                return null;
            }
        }
        /// <summary>
        /// Leaves filtering to the IO system's own GetSignals. A null controller or a logged
        /// exception returns null, whereas the static GetSignals always returns a collection.
        /// </summary>
        public static SignalCollection GetSignalsFromController(Controller con, IOFilterTypes ioFilterType)
        {
            try
            {
                if (con != null)
                {
                    return con.IOSystem.GetSignals(ioFilterType);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
                return null;
            }
        }
        /// <summary>
        /// Requests mastership only in Auto mode. In any other mode, for a null controller, or on
        /// failure (logged as a warning), it returns null, so callers must handle null. The caller
        /// owns any Mastership returned.
        /// </summary>
        public static Mastership RequestMasterShip(Controller con)
        {
            try
            {
                if (con == null)
                    return null;
                Mastership ms = null;
                if ((con.OperatingMode == ControllerOperatingMode.Auto))
                {
                    ms = Mastership.Request(con);
                }
                return ms;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, "RequestMaterShip error " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns true only when the controller ends up in Auto. If it is not there already, it
        /// attaches a VirtualPanel, asks for Auto, and checks the mode again. GeneralException and
        /// TimeoutException messages are added to the log, while other exceptions are logged
        /// without details. The panel is disposed in finally on every path.
        /// </summary>
        public static bool ForceControllerToAutoMode(Controller con)
        {
            if (con == null)
                return false;
            bool forceMode = false;
            if (con.OperatingMode == ControllerOperatingMode.Auto)
            {
                forceMode = true;
                Helper.OutputLog(LogMessageSeverity.Information, string.Format("Controller is already in auto mode", con.SystemName));
            }
            else
            {
                VirtualPanel vp = null;
                try
                {
                    Helper.OutputLog(LogMessageSeverity.Information, string.Format("Forcing Controller to auto mode", con.SystemName));
                    vp = VirtualPanel.Attach(con);
                    // Waits up to five seconds for the mode change.
                    vp.ChangeMode(ControllerOperatingMode.Auto, new TimeSpan(0, 0, 5));
                    if (con.OperatingMode == ControllerOperatingMode.Auto)
                    {
                        forceMode = true;
                        Helper.OutputLog(LogMessageSeverity.Information, string.Format("Controller is already in auto mode", con.SystemName));
                    }
                    else
                    {
                        Helper.OutputLog(LogMessageSeverity.Error, string.Format("Unable to force controller to auto mode", con.SystemName));
                    }
                }
                catch (GeneralException gex)
                {
                    Helper.OutputLog(LogMessageSeverity.Error, string.Format("Unable to force controller to auto mode", con.SystemName) + ":" + gex.Message);
                }
                catch (TimeoutException tex)
                {
                    Helper.OutputLog(LogMessageSeverity.Error, string.Format("Unable to force controller to auto mode", con.SystemName) + ":" + tex.Message);
                }
                catch
                {
                    Helper.OutputLog(LogMessageSeverity.Error, string.Format("Unable to force controller to auto mode", con.SystemName));
                }
                finally
                {
                    if (vp != null)
                        vp.Dispose();
                }
            }
            return forceMode;
        }
        /// <summary>
        /// Disposes each cached controller and then clears the cache; an exception stops the loop
        /// before Clear and is logged.
        /// </summary>
        public static void Unload()
        {
            try
            {
                foreach (Controller controller in controllerList.Values)
                {
                    controller.Dispose();
                }
                controllerList.Clear();
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Fetches the Info XML only when the connection has a controller and reports itself
        /// connected; otherwise, or on a logged error, it returns an empty string.
        /// </summary>
        private static async Task<string> GetControllerInfoXml(RobControllerConnection controllerConnection)
        {
            try
            {
                if (controllerConnection.Controller != null && controllerConnection.IsConnected)
                {
                    return await controllerConnection.Controller.GetControllerInfoXml(RobControllerInfoType.Info);
                }
            }
            catch (Exception e)
            {
                Helper.ErrorLog(e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the text of the first SerialNo element under the XML root. It returns null when
        /// the XML is empty, has no such element, or fails to parse (logged).
        /// </summary>
        public static async Task<string> GetSystemSerialIdAsync(RobControllerConnection controllerConnection)
        {
            try
            {
                string contInfo = await GetControllerInfoXml(controllerConnection);
                if (string.IsNullOrEmpty(contInfo))
                    return null;

                XElement xmlDocRoot = XDocument.Parse(contInfo).Root;
                // Elements searches only direct children of the root, not deeper descendants.
                return xmlDocRoot?.Elements("SerialNo").Select(e => e.Value).FirstOrDefault();
            }
            catch (Exception e)
            {
                Helper.ErrorLog(e);
            }
            return null;
        }
    }
}
