// The example host: plays RobotStudio's part for the add-in, on the host stand-in. It builds a small station,
// opens it, starts the add-in (AddinMain), prints the ribbon, then acts on the lines typed on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using RobotStudio.Services.RobApi;

namespace ArcHost
{
    internal static class Program
    {
        private const string Help = "type: a command id | select NAME | show | set CONTROL VALUE | click CONTROL | wait MS | quit";
        private static readonly BlockingCollection<string> Input = new BlockingCollection<string>();
        private static readonly Dictionary<ToolWindow, Form> Frames = new Dictionary<ToolWindow, Form>();
        private static readonly HashSet<Form> Dialogs = new HashSet<Form>();
        private static Station _station;
        private static int _logShown, _waitUntil;

        [STAThread]
        private static void Main()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // the host's options that the add-in reads
            Options.SetValue("RobotStudio", "Graphics.FrameSize.Current", 0.1);
            Options.SetValue("RobotStudio", "Simulator.FullSpeed", false);
            Options.SetValue("RobotStudio", "Simulator.Speed", 1.0);
            Options.SetValue("RobotStudio", "Simulator.Resolution", 1.0);
            Options.SetValue("RobotStudio", "Mechanism.JumpToAnimationSpeed", 1.0);

            Project.ActiveProject = _station = BuildStation();
            // the station's 3D view, and a VR headset plugged in
            UIEnvironment.Windows.Add(new DocumentWindow("GraphicView", new DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl(), _station.Name));
            global::RobotStudio.API.Internal.VrEnvironment.HeadsetPresent = true;
            // the station's virtual controller runs a RobotWare system with the arc welding options
            foreach (ControllerInfo info in new NetworkScanner().GetControllers(NetworkScannerSearchCriterias.Virtual))
            {
                Controller virtualController = Controller.Connect(info, ConnectionType.Standalone, true);
                virtualController.RobotWare.Options.Add(new RobotWareOption("633-4 Arc"));
                virtualController.RobotWare.Options.Add(new RobotWareOption("657-1 SmarTac"));
            }
            Console.WriteLine("station " + _station.Name + " opened; starting the add-in");
            Try(ArcWeldingAddin.AddinMain);
            PrintLog();
            PrintRibbon();
            SyncWindows();
            Console.WriteLine(Help);

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    Input.Add(line);
                Input.CompleteAdding();
            }) { IsBackground = true }.Start();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => Console.WriteLine("  failed: " + Describe(e.Exception));
            Schedule();
            Application.Run();
        }

        /// <summary>The host's message loop takes one typed line per tick; the next tick is set first, so that it also runs inside a modal dialog's loop.</summary>
        private static void Schedule()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                timer.Dispose();
                Schedule();
                Try(Tick);
            };
            timer.Start();
        }

        /// <summary>IRC5_1 with motion task T_ROB1 running the arc welding system (its data, instructions and process definitions),
        /// its robot, tWeldGun, wobj0, a box workpiece with a weld markup on its top, Path_10 of four moves along it and Path_20.</summary>
        private static Station BuildStation()
        {
            var station = new Station { Name = "ArcStation" };
            var controller = new RsIrc5Controller("IRC5_1");
            station.Irc5Controllers.Add(controller);
            var robot = new Mechanism(MechanismType.Robot, 6) { Name = "IRB1600" };
            station.GraphicComponents.Add(robot);
            var task = new RsTask("T_ROB1") { Mechanism = robot };
            controller.Tasks.Add(task);
            var tool = new RsToolData { Name = "tWeldGun", ModuleName = "Module1" };
            var wobj = new RsWorkObject { Name = "wobj0", ModuleName = "BASE" };
            task.DataDeclarations.Add(tool);
            task.DataDeclarations.Add(wobj);
            task.ActiveTool = tool;
            task.ActiveWorkObject = wobj;
            foreach (string data in new[] { "v100 speeddata BASE", "v1000 speeddata BASE", "z1 zonedata BASE", "fine zonedata BASE", "peSearch1 pose Module1" })
                task.DataDeclarations.Add(new RsGenericDataDeclaration(data.Split(' ')[0], data.Split(' ')[1]) { ModuleName = data.Split(' ')[2] });
            // the system's instructions: "Name datatype [point type]" per parameter, \ before an optional one
            const string move = "Speed speeddata,Zone zonedata,Tool tooldata,\\WObj wobjdata";
            Describe(task, new RsMoveInstructionDescription("MoveJ") { MotionType = MotionType.Joint }, "ToPoint robtarget To," + move);
            Describe(task, new RsMoveInstructionDescription("MoveL") { MotionType = MotionType.Linear }, "ToPoint robtarget To," + move);
            Describe(task, new RsMoveInstructionDescription("ArcL") { MotionType = MotionType.Linear }, "ToPoint robtarget To,\\SeamName string," + move);
            Describe(task, new RsMoveInstructionDescription("SearchL") { MotionType = MotionType.Linear }, "ToPoint robtarget To,SearchPoint robtarget Via,\\Wire switch," + move);
            Describe(task, new RsActionInstructionDescription("PDispOff"), "");
            Describe(task, new RsActionInstructionDescription("PDispSet"), "DispFrame pose");
            AddProcess(task, "Move", "Default", "MoveJ", "MoveL");
            AddProcess(task, "ArcL", "Default", "ArcL");
            AddProcess(task, "Search_1D", "Default", "MoveJ");
            AddProcess(task, "Search_1D", "SearchL", "SearchL");

            var part = new Part { Name = "Workpiece" };
            part.Bodies.Add(Body.CreateSolidBox(new Matrix4(new Vector3(0.8, -0.2, 0.2)), new Vector3(0.4, 0.4, 0.1)));
            station.GraphicComponents.Add(part);
            var markup = new Part { Name = "Weld_1" };
            markup.Bodies.Add(Body.CreatePolyLine(new[] { new Vector3(0.85, 0.2, 0.3), new Vector3(1.15, 0.2, 0.3) }));
            station.GraphicComponents.Add(markup);

            var path = new RsPathProcedure("Path_10") { ModuleName = "Module1" };
            task.PathProcedures.Add(path);
            for (int i = 0; i < 4; i++)
            {
                var robTarget = new RsRobTarget { Name = "Target_" + (i + 1) * 10, ModuleName = "Module1" };
                robTarget.Frame.Matrix = new Matrix4(new Vector3(0.85 + 0.1 * i, 0, 0.3), new Vector3(0, System.Math.PI, 0));
                task.DataDeclarations.Add(robTarget);
                task.Targets.Add(new RsTarget(wobj, robTarget));
                path.Instructions.Add(new RsMoveInstruction(task, "Move", "Default", i == 0 ? MotionType.Joint : MotionType.Linear, "wobj0", robTarget.Name, "tWeldGun"));
            }
            var path20 = new RsPathProcedure("Path_20") { ModuleName = "Module1" };
            task.PathProcedures.Add(path20);
            path20.Instructions.Add(new RsMoveInstruction(task, "Move", "Default", MotionType.Joint, "wobj0", "Target_40", "tWeldGun"));
            task.GetTaskContext().RobControllerConnection = new RobControllerConnection(new RobControllerInfo { Name = "IRC5_1", Type = RobCtrlType.Virtual }, new Version(6, 13, 0));
            station.ActiveTask = task;
            task.ActivePathProcedure = path;
            return station;
        }

        /// <summary>Adds the instruction's description to the task; an action instruction gets its one template.</summary>
        private static void Describe(RsTask task, RsInstructionDescription description, string parameters)
        {
            foreach (string[] w in parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(' ')))
            {
                var group = new RsInstructionParameterGroup();
                group.InstructionParameters.Add(new RsInstructionParameter(w[0].TrimStart('\\'), w[1])
                    { Optional = w[0][0] == '\\', PointType = w.Length > 2 ? (RsPointType)Enum.Parse(typeof(RsPointType), w[2]) : RsPointType.None });
                description.InstructionParameterGroups.Add(group);
            }
            task.InstructionDescriptions.Add(description);
            if (description is RsActionInstructionDescription)
                description.InstructionTemplates.Add(Template(task, description.Name));
        }

        /// <summary>An instruction template of the described instruction, with the system's default data; its optional arguments off but WObj.</summary>
        private static RsInstructionTemplate Template(RsTask task, string name)
        {
            RsInstructionDescription d = task.InstructionDescriptions[name];
            var t = new RsInstructionTemplate(name, (d as RsMoveInstructionDescription)?.MotionType ?? MotionType.Joint);
            foreach (RsInstructionParameter p in d.InstructionParameterGroups.SelectMany(g => g.InstructionParameters))
                t.InstructionArguments.Add(new RsInstructionArgument(p.Name, p.DataType == "speeddata" ? "v100" : p.DataType == "zonedata" ? "z1" : p.DataType == "tooldata" ? "tool0" : p.DataType == "wobjdata" ? "wobj0" : "")
                    { Optional = p.Optional, Enabled = !p.Optional || p.Name == "WObj" });
            return t;
        }

        /// <summary>Adds a process template of the instructions to the process definition (added if the task has none of that name).</summary>
        private static void AddProcess(RsTask task, string definition, string template, params string[] instructions)
        {
            var d = task.ProcessDefinitions[definition];
            if (d == null)
                task.ProcessDefinitions.Add(d = new RsProcessDefinition(definition));
            var t = new RsProcessTemplate(template);
            foreach (string instruction in instructions)
                t.InstructionTemplates.Add(Template(task, instruction));
            d.ProcessTemplates.Add(t);
        }

        private static void Tick()
        {
            if (Environment.TickCount - _waitUntil < 0)
                return;
            SyncWindows();
            if (!Input.TryTake(out string line))
            {
                if (Input.IsCompleted)
                    Quit();
                return;
            }
            Console.WriteLine("> " + line);
            string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return;
            string rest = line.Trim().Substring(w[0].Length).Trim();
            switch (w[0])
            {
                case "quit": Quit(); break;
                case "show": PrintStation(); PrintLog(); break;
                case "select": Try(() => Select(rest)); break;
                case "set" when w.Length > 1: Try(() => Set(w[1], w.Length > 2 ? w[2] : "")); break;
                case "click" when w.Length > 1: Try(() => Click(rest)); break;
                case "wait" when w.Length > 1: _waitUntil = Environment.TickCount + int.Parse(w[1]); break;
                default: Try(() => Command(line.Trim())); break;
            }
            SyncWindows();
        }

        private static void Quit()
        {
            Console.WriteLine("bye");
            Console.Out.Flush();
            Environment.Exit(0);
        }

        /// <summary>Clicks a command as a user would: the host updates it first; a disabled one says why.</summary>
        private static void Command(string id)
        {
            switch (CommandBarControl.FromID(id))
            {
                case CommandBarButton button:
                    if (!button.Update().Enabled)
                    {
                        Console.WriteLine("  " + id + " is disabled: " + (DisableReason(id) ?? "(no reason given)"));
                        return;
                    }
                    button.Execute();
                    Console.WriteLine("  " + id + " executed" + (button.Update().Checked ? " (checked)" : ""));
                    break;
                case CommandBarComboBox combo:
                    Console.WriteLine("  " + id + ": " + string.Join(" | ", combo.Items) + "; selected: " + combo.SelectedItem + " (set " + id + " ITEM selects)");
                    break;
                case CommandBarPopup popup:
                    (popup as CommandBarGalleryPopup)?.RaiseUpdateContent();
                    Console.WriteLine("  " + id + ": " + string.Join(" ", Ids(popup)));
                    break;
                default:
                    Console.WriteLine("  no command " + id + "; " + Help);
                    break;
            }
        }

        /// <summary>The reason the add-in gave for disabling the command in its last update (it keeps them by id).</summary>
        private static string DisableReason(string id)
        {
            var reasons = typeof(TabArcWeldingPP).GetField("CmdId2DisableReason", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as IDictionary<string, string>;
            return reasons != null && reasons.TryGetValue(id, out string reason) && !string.IsNullOrEmpty(reason) ? reason : null;
        }

        private static void Select(string name)
        {
            // by name, or an instruction by its RAPID text's start (e.g. "MoveL Target_20"); targets and instructions before their data and templates
            ProjectObject found = All(_station).Where(o => o.Name == name || o is RsInstruction && o.DisplayName.StartsWith(name + ","))
                .OrderBy(o => o is RsDataDeclaration || o is RsInstructionTemplate).FirstOrDefault();
            if (found == null)
            {
                Console.WriteLine("  no station object " + name);
                return;
            }
            Console.WriteLine("  selecting " + found.GetType().Name + " " + found.Name);
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(found);
        }

        private static IEnumerable<ProjectObject> All(ProjectObject o) => new[] { o }.Concat(o.Children.SelectMany(All));

        private static void Set(string name, string value)
        {
            if (CommandBarControl.FromID(name) is CommandBarComboBox ribbonCombo)
            {
                ribbonCombo.SelectedIndex = ribbonCombo.Items.FindIndex(i => i.Text == value);
                Console.WriteLine("  " + name + " = " + ribbonCombo.SelectedItem);
                return;
            }
            Control c = Find(name);
            switch (c)
            {
                case null: Console.WriteLine("  no control " + name + " in the windows shown"); return;
                case ComboBox combo:
                    int index = combo.FindStringExact(value);
                    if (index < 0 && combo.DropDownStyle != ComboBoxStyle.DropDownList) combo.Text = value;
                    else combo.SelectedIndex = index >= 0 ? index : int.Parse(value);
                    break;
                case CheckBox check: check.Checked = value == "1" || bool.Parse(value); break;
                case RadioButton radio: radio.Checked = true; break;
                case NumericUpDown number: number.Value = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                case ListBox list: list.SelectedIndex = list.FindStringExact(value); break;
                default: c.Text = value; Leave(c); break;
            }
            Console.WriteLine("  " + name + " = " + Describe(c));
        }

        private static void Click(string name)
        {
            Control c = Find(name);
            if (c == null)
                Console.WriteLine("  no control " + name + " in the windows shown");
            else if (!c.Enabled)
                Console.WriteLine("  " + name + " is disabled");
            else
            {
                // Control.OnClick dispatches to the control's own override (a dialog button also sets the dialog's result)
                Raise(c, "OnClick", EventArgs.Empty);
                Console.WriteLine("  clicked " + name);
            }
        }

        /// <summary>Leaves the control as a user does: Leave, Validating, and Validated unless the typed text is refused.</summary>
        private static void Leave(Control c)
        {
            var validating = new System.ComponentModel.CancelEventArgs();
            Raise(c, "OnLeave", EventArgs.Empty);
            Raise(c, "OnValidating", validating);
            if (!validating.Cancel)
                Raise(c, "OnValidated", EventArgs.Empty);
        }

        private static void Raise(Control c, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

        /// <summary>A control of the shown tool windows or open dialogs, by name, or a button by its text.</summary>
        private static Control Find(string name)
        {
            var shown = Frames.Values.Where(f => f.Visible).Concat(Dialogs.Where(d => d.Visible)).SelectMany(f => Descendants(f)).ToList();
            return shown.FirstOrDefault(c => c.Name == name) ?? shown.FirstOrDefault(c => c is ButtonBase && c.Text.Replace("&", "") == name);
        }

        private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

        /// <summary>Shows the visible tool windows' controls in host frames, and announces new modal dialogs.</summary>
        private static void SyncWindows()
        {
            foreach (ToolWindow w in UIEnvironment.Windows.OfType<ToolWindow>().ToList())
            {
                Frames.TryGetValue(w, out Form frame);
                if (w.Visible && w.Control != null && (frame == null || frame.Tag != w.Control || !frame.Visible))
                {
                    if (frame == null)
                    {
                        Frames[w] = frame = new Form { ShowInTaskbar = false, Size = new System.Drawing.Size(420, 640) };
                        frame.FormClosing += (s, e) =>
                        {
                            if (e.CloseReason == CloseReason.UserClosing)
                            {
                                e.Cancel = true;
                                ((Form)s).Hide();
                                w.Visible = false;
                            }
                        };
                    }
                    frame.Controls.Clear();
                    frame.Tag = w.Control;
                    frame.Text = w.Caption;
                    Console.WriteLine("  window " + w.Id + " '" + w.Caption + "' shows " + w.Control.GetType().Name);
                    Try(() =>
                    {
                        frame.Controls.Add(w.Control);
                        w.Control.Dock = DockStyle.Fill;
                        frame.Show();
                    });
                    PrintControls(w.Control);
                }
                else if (frame != null && frame.Visible && !(w.Visible && w.Control != null))
                {
                    frame.Hide();
                    Console.WriteLine("  window " + w.Id + " hidden");
                }
            }
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && Dialogs.Add(f)).ToList())
            {
                string text = dialog.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(dialog) as string).FirstOrDefault(s => !string.IsNullOrEmpty(s) && s != dialog.Text);
                Console.WriteLine("  dialog '" + dialog.Text + "'" + (text != null ? ": " + text.Replace("\n", " ") : ""));
                PrintControls(dialog);
            }
        }

        private static void PrintControls(Control root)
        {
            var named = Descendants(root).Where(c => c is ButtonBase || c is TextBoxBase || c is ListControl || c is NumericUpDown).Select(c => (string.IsNullOrEmpty(c.Name) ? c.Text : c.Name) + "=" + Describe(c));
            Console.WriteLine("    controls: " + string.Join(", ", named));
        }

        private static string Describe(Control c)
        {
            switch (c)
            {
                case ComboBox combo: return "'" + combo.Text + "' of [" + string.Join("|", combo.Items.Cast<object>()) + "]";
                case CheckBox check: return check.Checked.ToString();
                case ButtonBase button: return "[" + button.Text.Replace("&", "") + (button.Enabled ? "]" : "](disabled)");
                case NumericUpDown number: return number.Value.ToString(CultureInfo.InvariantCulture);
                default: return "'" + c.Text + "'";
            }
        }

        private static void PrintRibbon()
        {
            foreach (RibbonTab tab in UIEnvironment.RibbonTabs)
            {
                Console.WriteLine("tab " + tab.Id + " '" + tab.Caption + "'" + (tab.Visible ? "" : " (hidden)"));
                foreach (RibbonGroup group in tab.Groups)
                    Console.WriteLine("  group " + group.Id + " '" + group.Caption + "': " + string.Join(" ", group.Controls.Select(Id)));
            }
            foreach (Type type in new[] { typeof(RsTask), typeof(RsPathProcedure), typeof(RsMoveInstruction), typeof(Part) })
                Console.WriteLine("context menu of " + type.Name + ": " + string.Join(" ", UIEnvironment.GetContextMenu(type).Controls.Select(Id)));
        }

        private static string Id(CommandBarControl c)
        {
            if (c is CommandBarPopup popup)
                return c.Id + "[" + string.Join(" ", Ids(popup)) + "]";
            return c == null ? "(null)" : c is CommandBarSeparator ? "|" : c.Id;
        }

        private static IEnumerable<string> Ids(CommandBarPopup popup)
            => popup.Controls.Concat((popup as CommandBarGalleryPopup)?.GalleryControls ?? new CommandBarControlCollection()).Select(Id);

        private static void PrintStation()
        {
            foreach (RsIrc5Controller controller in _station.Irc5Controllers)
            {
                Console.WriteLine("controller " + controller.Name);
                foreach (RsTask task in controller.Tasks)
                {
                    Console.WriteLine("  task " + task.Name + (task == _station.ActiveTask ? " (active)" : "") + " tool " + task.ActiveTool?.Name + " wobj " + task.ActiveWorkObject?.Name);
                    var modules = task.PathProcedures.Select(p => p.ModuleName).Concat(task.DataDeclarations.Select(d => d.ModuleName)).Where(m => m != "").Distinct();
                    foreach (string module in modules)
                    {
                        Console.WriteLine("    module " + module);
                        foreach (RsPathProcedure path in task.PathProcedures.Where(p => p.ModuleName == module))
                        {
                            Console.WriteLine("      path " + path.Name + (path == task.ActivePathProcedure ? " (active)" : ""));
                            foreach (RsInstruction instruction in path.Instructions)
                                Console.WriteLine("        " + instruction.DisplayName);
                        }
                    }
                    foreach (RsTarget target in task.Targets)
                        Console.WriteLine("    target " + target.Name + " at " + target.Transform.GlobalMatrix.Translation);
                }
            }
            foreach (GraphicComponent component in _station.GraphicComponents)
                Console.WriteLine("component " + component.GetType().Name + " " + component.Name);
            foreach (ProjectDocument document in _station.Documents)
                Console.WriteLine("document " + document.Name);
            Console.WriteLine("selected: " + string.Join(", ", Selection.SelectedObjects.Select(o => o.Name)));
        }

        private static void PrintLog()
        {
            for (; _logShown < Logger.Messages.Count; _logShown++)
            {
                LogMessage m = Logger.Messages[_logShown];
                Console.WriteLine("log " + m.Severity + ": " + m.Text + (m is ExceptionLogMessage e && e.Exception != null ? " -- " + Describe(e.Exception) : ""));
            }
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("  failed: " + Describe(ex));
            }
        }

        /// <summary>The innermost exception, with the method it came from.</summary>
        private static string Describe(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            MethodBase at = new System.Diagnostics.StackTrace(ex).GetFrames()?.FirstOrDefault()?.GetMethod();
            return ex.GetType().Name + ": " + ex.Message + (at != null ? " (in " + at.DeclaringType?.Name + "." + at.Name + ")" : "");
        }
    }
}
