/*
 * Gathers helper types used by the user interface and path generation code. Definition resolves a
 * process definition and a template in an RsTask to the move instruction template they select,
 * records whether that lookup succeeded and, for one constructor, which point and work-object
 * parameters the instruction carries. ExtendedFileDialog and its open and save subclasses drive
 * the Win32 common file dialog directly: ShowDialog temporarily redirects the current-user
 * registry hive to supply a custom places bar, then calls GetOpenFileName or GetSaveFileName with
 * HookProc, which resizes the dialog, embeds optional controls and raises events; afterwards it
 * parses the returned buffer and restores the registry. ProgressPane and ThreadedProgressPane keep
 * static state for a single status-bar progress indicator, and the threaded one animates a marquee
 * from its own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Math;

using DRAVEVIO.Robotics.ProcessPac;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    #region Some Definition class
    /// <summary>
    /// Sortable descriptor naming one process definition, one template inside it and the
    /// instruction name that template yields for a motion type; Valid reports whether the lookup
    /// chain through the task found every piece. The public fields can be set directly, but Valid
    /// is only ever established by the constructors that take an RsTask.
    /// </summary>
    public class Definition : IComparable
    {
        public string DefinitionName;
        public string TemplateName;
        public MotionType MotionType;
        public string InstructionName;
        /// <summary>
        /// Set only by the task-based constructors; it stays false with the parameterless
        /// constructor, so such instances always report Valid as false.
        /// </summary>
        private bool _Valid;
        /// <summary>
        /// HasCircPoint, HasToPoint, HasViaPoint, HasToJointPos, PointCount and HasWorkObject are
        /// filled only by UpdatePublicData, which runs only from the seven-argument constructor
        /// after validation succeeds; every other constructor leaves them false or zero.
        /// </summary>
        public bool HasCircPoint;
        public bool HasToPoint;
        public bool HasViaPoint;
        public bool HasToJointPos;
        /// <summary>
        /// Counts every point-typed parameter across all parameter groups, so an instruction with
        /// one to point and one circular point yields 2.
        /// </summary>
        public int PointCount;
        public bool HasWorkObject;

        /// <summary>
        /// Fills in default names without consulting any task, so the instance is never Valid and
        /// InstructionName starts empty.
        /// </summary>
        public Definition()
        {
            DefinitionName = "Move";
            TemplateName = "Default";
            MotionType = MotionType.Robot;
            InstructionName = "";
        }

        /// <summary>
        /// Resolves the definition, then the template, then the instruction template for the
        /// caller-supplied motion type, stopping at the first lookup that returns null, which
        /// leaves Valid false. Only when IsValidInstruction accepts the instruction's argument
        /// types does it mark the definition valid and scan its parameters into the public flags.
        /// Any exception is logged as a warning with the task name and the partly filled FullName,
        /// and Valid is forced to false.
        /// </summary>
        public Definition(RsTask Task, string DefinitionName, string TemplateName, MotionType MotionType, bool NeedRobTarget, bool NeedJointTarget, bool IsRobot)
        {
            _Valid = false;
            try
            {
                this.DefinitionName = DefinitionName;
                this.TemplateName = TemplateName;
                var process = Task.GetRsProcessDefinition(this.DefinitionName);
                if (process != null)
                {
                    var template = Task.GetRsProcessTemplate(process, this.TemplateName);
                    if (template != null)
                    {
                        this.MotionType = MotionType;
                        // Unlike pvCheckDefinitionTemplateValid, the motion type here comes from
                        // the argument, not from the template's active motion type.
                        var instTmpl = template.GetTemplate(this.MotionType);
                        if (instTmpl != null)
                        {
                            // InstructionName is kept even if the argument check below rejects the
                            // instruction, so FullName and ToString still show it for an invalid
                            // definition.
                            InstructionName = instTmpl.Name;
                            if (IsValidInstruction(Task, instTmpl, NeedRobTarget, NeedJointTarget, IsRobot) == true)
                            {
                                _Valid = true;
                                UpdatePublicData(Task, instTmpl);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, Task.Name + " " + this.FullName, ex.Message);
                _Valid = false;
            }
        }

        /// <summary>
        /// Builds the definition and template names from a base process name and an
        /// instruction-type code, then validates them against the task using the template's active
        /// motion type. Each recognised code selects a numbered suffix and a template name; for
        /// example, base "Seam" with code 32 gives definition "Seam_2" and template "_ProcStart".
        /// Any unrecognised code falls back to the same "_0" and "_Air" pair as code 1. Exceptions
        /// are logged as errors without the task name and leave Valid false.
        /// </summary>
        public Definition(RsTask Task, string PpProcessName, int InstructionType)
        {
            DefinitionName = PpProcessName;
            switch (InstructionType)
            {
                case 1:
                    {
                        DefinitionName = DefinitionName + "_0";
                        TemplateName = "_Air";
                        break;
                    }
                case 8:
                    {
                        DefinitionName = DefinitionName + "_1";
                        TemplateName = "_Approach";
                        break;
                    }
                case 32:
                    {
                        DefinitionName = DefinitionName + "_2";
                        TemplateName = "_ProcStart";
                        break;
                    }
                case 64:
                    {
                        DefinitionName = DefinitionName + "_3";
                        TemplateName = "_ProcVia";
                        break;
                    }
                case 128:
                    {
                        DefinitionName = DefinitionName + "_4";
                        TemplateName = "_ProcEnd";
                        break;
                    }
                case 16:
                    {
                        DefinitionName = DefinitionName + "_5";
                        TemplateName = "_Depart";
                        break;
                    }
                default:
                    {
                        DefinitionName = DefinitionName + "_0";
                        TemplateName = "_Air";
                        break;
                    }
            }
            _Valid = false;
            try
            {
                _Valid = pvCheckDefinitionTemplateValid(Task);
            }
            catch (System.Exception ex1)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex1.Message);
            }
        }

        /// <summary>
        /// Takes the names as given and validates them the same way as the instruction-type
        /// constructor, but logs failures as warnings tagged with the task name and FullName. No
        /// argument-type check is made here, so any instruction template that resolves counts as
        /// valid.
        /// </summary>
        public Definition(RsTask Task, string DefinitionName, string TemplateName)
        {
            this.DefinitionName = DefinitionName;
            this.TemplateName = TemplateName;
            _Valid = false;
            try
            {
                _Valid = pvCheckDefinitionTemplateValid(Task);
            }
            catch (System.Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, Task.Name + " " + this.FullName, ex.Message);
                _Valid = false;
            }
        }

        /// <summary>
        /// Walks the definition, then the template, then the instruction template for the
        /// template's active motion type, returning false at the first null. On the way it
        /// overwrites MotionType and InstructionName, so an early failure leaves those fields
        /// holding whatever they held before.
        /// </summary>
        private bool pvCheckDefinitionTemplateValid(RsTask Task)
        {
            var process = Task.GetRsProcessDefinition(DefinitionName);
            if (process == null)
            {
                return false;
            }
            var template = Task.GetRsProcessTemplate(process, this.TemplateName);
            if (template == null)
            {
                return false;
            }
            MotionType = template.ActiveMotionType;
            var instTmpl = template.GetTemplate(MotionType);
            if (instTmpl == null)
            {
                return false;
            }
            InstructionName = instTmpl.Name;
            return true;
        }
            
        /// <summary>
        /// Default templates display only the instruction name. Others show all three parts
        /// separated by a period and a space, e.g. "Seam_2. _ProcStart. InstA", whereas FullName
        /// gives "Seam_2._ProcStart.InstA".
        /// </summary>
        public override string ToString()
        {
            // The default check ignores case, so "Default" and "DEFAULT" are treated the same.
            if (TemplateName.ToLower() == "default")
            {
                return InstructionName;
            }
            else
            {
                return DefinitionName + ". " + TemplateName + ". " + InstructionName;
            }
        }

        /// <summary>
        /// Orders definitions by the same key that ToString displays, except that default-template
        /// entries get an "AAAAA" prefix before their instruction name. They are therefore compared
        /// as a group against the dotted three-part keys of the others rather than by bare
        /// instruction name. The result compares this instance's key with the other's, which gives
        /// ascending order in a sort; anything that is not a Definition, including null, throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Definition)
            {
                Definition obj1 = (Definition)(obj);
                string name1 = string.Empty;
                if (obj1.TemplateName.ToLower() == "default")
                {
                    name1 = "AAAAA" + obj1.InstructionName;
                }
                else
                {
                    name1 = obj1.DefinitionName + ". " + obj1.TemplateName + ". " + obj1.InstructionName;
                }
                string name2 = string.Empty;
                if (this.TemplateName.ToLower() == "default")
                {
                    name2 = "AAAAA" + this.InstructionName;
                }
                else
                {
                    name2 = this.DefinitionName + ". " + this.TemplateName + ". " + this.InstructionName;
                }
                return name2.CompareTo(name1);
            }
            throw new ArgumentException("object is not a Definition");
        }

        /// <summary>
        /// Returns the result the constructor computed; it is not re-evaluated if the public name
        /// fields are changed later.
        /// </summary>
        public bool Valid
        {
            get
            {
                return _Valid;
            }
        }
        /// <summary>
        /// Joins the three names with bare periods; it is used in log messages, where a missing
        /// part shows as empty text.
        /// </summary>
        public string FullName
        {
            get
            {
                return this.DefinitionName + "." + this.TemplateName + "." + this.InstructionName;
            }
        }

        /// <summary>
        /// update public data of automatic generation piece path
        /// </summary>
        /// <param name="Task">current task</param>
        /// <param name="InstTmpl">automatic generation instruction template</param>
        private void UpdatePublicData(RsTask Task, RsInstructionTemplate InstTmpl)
        {
            // Looks up the instruction description by the template's name. Only move instruction
            // descriptions are scanned, so for any other description every flag keeps its default.
            RsInstructionDescription instDescript = Task.InstructionDescriptions[InstTmpl.Name];
            if (instDescript is RsMoveInstructionDescription)
            {
                RsMoveInstructionDescription MoveDescription = (RsMoveInstructionDescription)instDescript;
                for (int i = 0; i < MoveDescription.InstructionParameterGroups.Count; i++)
                {
                    for (int j = 0; j < MoveDescription.InstructionParameterGroups[i].InstructionParameters.Count; j++)
                    {
                        var instpar = MoveDescription.InstructionParameterGroups[i].InstructionParameters[j];
                        // A parameter with a point type counts only as a point, even if its data
                        // type is also wobjdata; only parameters without a point type are checked
                        // for a work object, ignoring case.
                        if (instpar.PointType != RsPointType.None)
                        {
                            // Point types other than the four listed fall through without being
                            // counted.
                            switch (instpar.PointType)
                            {
                                case RsPointType.Circular:
                                    {
                                        PointCount++;
                                        HasCircPoint = true;
                                        break;
                                    }
                                case RsPointType.Via:
                                    {
                                        PointCount++;
                                        HasViaPoint = true;
                                        break;
                                    }
                                case RsPointType.To:
                                    {
                                        PointCount++;
                                        HasToPoint = true;
                                        break;
                                    }
                                case RsPointType.ToJoint:
                                    {
                                        PointCount++;
                                        HasToJointPos = true;
                                        break;
                                    }
                            }
                        }
                        else if (instpar.DataType.ToLower() == "wobjdata")
                        {
                            HasWorkObject = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check instruction is valid or not
        /// </summary>
        /// <param name="Task">current task</param>
        /// <param name="InstTmpl">automatic generation instruction template</param>
        /// <param name="NeedRobTarget">the instruction need contain robtarget data or not</param>
        /// <param name="NeedJointTarget">the instruction need contain jointtarget data or not</param>
        /// <param name="IsRobot">the instruction is used to robot's motion or not</param>
        /// <returns>true: instruction is valid, false: instruction is invalid</returns>
        private bool IsValidInstruction(RsTask Task, RsInstructionTemplate InstTmpl, bool NeedRobTarget, bool NeedJointTarget, bool IsRobot)
        {           
            // Checks only the arguments the template actually uses, looking each one up by name in
            // the instruction description and matching its data type regardless of case. A
            // requested robtarget or jointtarget type must appear among them. Tool data acts as a
            // robot marker in both directions: a robot instruction must carry tooldata and a
            // non-robot one must not, so IsRobot false with a tooldata argument is rejected. A
            // missing description returns false.
            bool HasRobotTarget = false;
            bool HasJointTarget = false;
            bool HasToolData = false;
            RsInstructionDescription instDescript = Task.InstructionDescriptions[InstTmpl.Name];
            if (instDescript != null)
            {
                for (int i = 0; i < InstTmpl.InstructionArguments.Count; i++)
                {
                    var instpar = instDescript.FindInstructionParameter(InstTmpl.InstructionArguments[i].Name);
                    if (instpar.DataType.ToLower() == "robtarget")
                    {
                        HasRobotTarget = true;
                    }
                    else if (instpar.DataType.ToLower() == "jointtarget")
                    {
                        HasJointTarget = true;
                    }
                    else if (instpar.DataType.ToLower() == "tooldata")
                    {
                        HasToolData = true;
                    }
                }
                if (NeedRobTarget && (!HasRobotTarget))
                {
                    return false;
                }
                if (NeedJointTarget && (!HasJointTarget))
                {
                    return false;
                }
                if ((IsRobot && (!HasToolData)) || ((!IsRobot) && HasToolData))
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    #endregion

    #region ExtendedFileDialog
    /// <summary>
    /// Base for <see cref="ExtendedOpenFileDialog"/> and <see cref="ExtendedSaveFileDialog"/> classes.
    /// </summary>
    public abstract class ExtendedFileDialog
    {
        #region Publics

        /// <summary>
        /// Default c'tor.
        /// </summary>
        /// <param name="openFileDialog">Whether to open or save a file.</param>
        public ExtendedFileDialog(bool openFileDialog)
        {
            // Every dialog starts resizable, Explorer-style, hooked through HookProc and without
            // the read-only checkbox; subclasses add their own bits to m_options afterwards.
            // FilterIndex starts at 1 because the Win32 filter index is 1-based.
            m_options = OFN_ENABLESIZING | OFN_EXPLORER | OFN_ENABLEHOOK | OFN_HIDEREADONLY;
            m_openFileDialog = openFileDialog;
            m_filterIndex = 1;
        }

        /// <summary>
        /// Display the file dialog. The RobotStudio main window is the parent.
        /// </summary>
        /// <returns></returns>
        public DialogResult ShowDialog()
        {
            return ShowDialog(UIEnvironment.MainWindow.Handle);
        }

        /// <summary>
        /// Display the file dialog.
        /// </summary>
        /// <param name="win32Window">Parent window.</param>
        /// <returns></returns>
        public DialogResult ShowDialog(System.Windows.Forms.IWin32Window win32Window)
        {
            return ShowDialog(win32Window.Handle);
        }

        /// <summary>
        /// Display the file dialog.
        /// </summary>
        /// <param name="hWndOwner">Parent window.</param>
        /// <returns></returns>
        public DialogResult ShowDialog(IntPtr hWndOwner)
        {
            // The places-bar registry override is set up before the dialog reads its settings, and
            // RestorePlaces below undoes it after the dialog closes; the two calls bracket the
            // whole dialog.
            InitPlaces();

            Win32.OPENFILENAME openfilename = new Win32.OPENFILENAME();

            // The path buffer lives in unmanaged memory for the length of the modal call: 4096
            // UTF-16 characters, i.e. 8192 bytes. nMaxFile below is given in characters to match.
            m_fileStringBuf = Marshal.AllocCoTaskMem(FILE_BUFFER_CHARS * sizeof(char));

            bool result;
            // Only the first preset file name seeds the buffer, with an explicit terminating NUL;
            // with no preset the first character is zeroed so the dialog sees an empty string.
            if (m_fileNames != null && m_fileNames.Length > 0)
            {
                string str = m_fileNames[0];
                str += '\0';
                Marshal.Copy(str.ToCharArray(), 0, m_fileStringBuf, str.Length);
            }
            else
            {
                Marshal.WriteInt16(m_fileStringBuf, 0);
            }

            openfilename.lStructSize = Marshal.SizeOf(typeof(Win32.OPENFILENAME));
            openfilename.hwndOwner = hWndOwner;
            openfilename.hInstance = Win32.GetModuleHandle(null);
            // Callers write the filter with '|' separators; it is converted here to the
            // NUL-separated, double-NUL-terminated form the API expects.
            openfilename.lpstrFilter = MakeFilterString(m_filter);
            openfilename.nFilterIndex = m_filterIndex;
            openfilename.lpstrFile = m_fileStringBuf;
            openfilename.nMaxFile = FILE_BUFFER_CHARS;
            openfilename.lpstrInitialDir = m_initialDir;
            openfilename.lpstrTitle = m_title;
            openfilename.lpstrDefExt = m_defaultExt;
            openfilename.Flags = m_options;
            // A new delegate wrapping HookProc is created for each call, and the dialog invokes it
            // for its messages until the modal call returns.
            openfilename.lpfnHook = new Win32.FileDlgHookProc(HookProc);
            openfilename.FlagsEx = 0x01000000;

            // Both calls are modal and return false on cancel or error, which this method reports
            // as Cancel.
            if (m_openFileDialog)
            {
                result = Win32.GetOpenFileName(openfilename);
            }
            else
            {
                result = Win32.GetSaveFileName(openfilename);
            }

            if (result)
            {
                // Results are parsed only on success, so after a cancel the file names are those
                // held before the call or left by the last selection-change notification.
                UpdateFileNames(m_fileStringBuf, true);
            }

            Marshal.FreeCoTaskMem(m_fileStringBuf);
            m_fileStringBuf = IntPtr.Zero;
            // The filter index is read back from the structure into FilterIndex after the call.
            m_filterIndex = openfilename.nFilterIndex;

            RestorePlaces();

            // Clearing the dialog handle makes HookProc treat the next dialog as new and repeat
            // its one-time layout.
            m_hWndDialog = IntPtr.Zero;

            if (!result)
            {
                return DialogResult.Cancel;
            }
            return DialogResult.OK;
        }

        #region Properties

        /// <summary>
        /// Control that is embedded at the bottom of the file dialog.
        /// </summary>
        public System.Windows.Forms.Control BottomExtension
        {
            set { m_bottomExtension = value; }
            get { return m_bottomExtension; }
        }

        /// <summary>
        /// Control that is embedded at the right of the file dialog.
        /// </summary>
        public System.Windows.Forms.Control RightExtension
        {
            set { m_rightExtension = value; }
            get { return m_rightExtension; }
        }

        /// <summary>
        /// Default extension.
        /// </summary>
        public string DefaultExt
        {
            set { m_defaultExt = value; }
            get { return m_defaultExt; }
        }

        /// <summary>
        /// File filter. c.f. Win32 doc of <see href="http://msdn.microsoft.com/library/default.asp?url=/library/en-us/comdlg32/html/394b94bd-2a2d-490c-984d-41519a8efb8f.asp">OPENFILENAME structure</see> for more details.
        /// </summary>
        public string Filter
        {
            set { m_filter = value; }
            get { return m_filter; }
        }

        /// <summary>
        /// Index of the selected filter (1-based).
        /// </summary>
        public int FilterIndex
        {
            set { m_filterIndex = value; }
            get { return m_filterIndex; }
        }

        /// <summary>
        /// The selected file.
        /// </summary>
        public string FileName
        {
            // Setting a single name replaces any multi-selection; null clears the selection.
            set
            {
                if (value == null)
                {
                    m_fileNames = null;
                }
                else
                {
                    m_fileNames = new string[1] { value };
                }
            }
            // Returns an empty string rather than null when nothing is selected, whereas FileNames
            // can return null.
            get
            {
                if (m_fileNames == null)
                {
                    return "";
                }
                if (m_fileNames.Length == 0)
                {
                    return "";
                }
                return m_fileNames[0];
            }
        }

        /// <summary>
        /// The selected files.
        /// </summary>
        public string[] FileNames
        {
            set
            {
                m_fileNames = value;
            }
            get
            {
                return m_fileNames;
            }
        }

        /// <summary>
        /// Initial directory.
        /// </summary>
        public string InitialDirectory
        {
            set { m_initialDir = value; }
            get { return m_initialDir; }
        }

        /// <summary>
        /// Dialog title.
        /// </summary>
        public string Title
        {
            set { m_title = value; }
            get { return m_title; }
        }

        /// <summary>
        /// Icons to place in the "Places bar".
        /// </summary>
        public FileDialogPlace[] Places
        {
            set
            {
                // At most five places are accepted; a longer array throws before anything is
                // stored.
                if (value.Length > 5)
                {
                    throw new ArgumentException();
                }
                m_places = value;
            }
            get
            {
                return m_places;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the file dialog is closed via the OK button.
        /// </summary>
        public event EventHandler FileOk;

        /// <summary>
        /// Raised when the file selection is changed.
        /// </summary>
        public event EventHandler FileNameChanged;

        /// <summary>
        /// Raised when the filter index is changed.
        /// </summary>
        public event EventHandler FilterIndexChanged;

        #endregion

        #endregion

        #region Privates

        /// <summary>
        /// Copies the whole unmanaged buffer into a managed array and rebuilds m_fileNames from it.
        /// Without multi-select, the text up to the first NUL is the single result; when folder
        /// mode has set m_bRemoveFileSpec, the last backslash and what follows are removed, so
        /// "C:\data\proj\proj" becomes "C:\data\proj". With multi-select the text goes to
        /// GetMultiSelectFiles, which splits on NULs for the final dialog result and on quotes for
        /// selection-change text.
        /// </summary>
        private void UpdateFileNames(IntPtr fileStringBuf, bool nullSeparated)
        {
            char[] charBuffer = new char[FILE_BUFFER_CHARS];
            Marshal.Copy(fileStringBuf, charBuffer, 0, FILE_BUFFER_CHARS);

            if ((m_options & OFN_ALLOWMULTISELECT) == 0)
            {
                string sFileName = GetCharBufString(charBuffer);
                if (m_bRemoveFileSpec)
                {
                    sFileName = sFileName.Substring(0, sFileName.LastIndexOf('\\'));
                }
                m_fileNames = new string[1] { sFileName };
            }
            else
            {
                m_fileNames = GetMultiSelectFiles(charBuffer, nullSeparated);
            }
        }

        /// <summary>
        /// The internal window procedure.
        /// </summary>
        /// <param name="hWnd">Window handle.</param>
        /// <param name="msg">Message.</param>
        /// <param name="wparam">Optional parameters.</param>
        /// <param name="lParam">Optional parameters.</param>
        /// <returns></returns>
        protected IntPtr HookProc(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lParam)
        {
            // The first message after a dialog opens performs a one-time layout. The hook window
            // is a child, so its parent is the real dialog, and that handle is cached. The window
            // grows by the right control's width and the bottom control's height, and the
            // extension controls are reparented into the added space.
            if (m_hWndDialog == IntPtr.Zero)
            {
                m_hWndDialog = Win32.GetParent(hWnd);

                Win32.RECT clientRect = new Win32.RECT(0, 0, 0, 0);
                Win32.GetClientRect(m_hWndDialog, ref clientRect);
                int client_width = clientRect.right - clientRect.left;
                int client_height = clientRect.bottom - clientRect.top;
                int FUDGE = 15;

                if (m_rightExtension != null || m_bottomExtension != null)
                {
                    Win32.RECT windowRect = new Win32.RECT(0, 0, 0, 0);
                    Win32.GetWindowRect(m_hWndDialog, ref windowRect);

                    int extra_width = (m_rightExtension != null) ? m_rightExtension.Width : 0;
                    int extra_height = (m_bottomExtension != null) ? m_bottomExtension.Height : 0;

                    // A right control taller than the enlarged client area forces extra height.
                    // E.g. with client height 400, no bottom control and a right control 450 high:
                    // 450 > 400 + 0 - 15, so extra_height becomes 450 + 15 - 400 = 65, and the
                    // control is later sized to 465 - 15 - 1 = 449.
                    if (m_rightExtension != null && m_rightExtension.Height > client_height + extra_height - FUDGE)
                    {
                        extra_height = m_rightExtension.Height + FUDGE - client_height;
                    }

                    // Only the size changes here; SWP_NOMOVE keeps the position, which the
                    // CDN_INITDONE handling sets later.
                    Win32.SetWindowPos(m_hWndDialog, IntPtr.Zero,
                                        0, 0, (windowRect.right - windowRect.left) + extra_width, (windowRect.bottom - windowRect.top) + extra_height,
                                        SWP_NOMOVE);

                    // client_height now describes the enlarged dialog so the right control can be
                    // stretched to fit it, while clientRect still holds the original bounds that
                    // mark where the added strips start.
                    client_height += extra_height;
                }

                if (m_rightExtension != null)
                {
                    Win32.SetParent(m_rightExtension.Handle, m_hWndDialog);
                    m_rightExtension.Location = new System.Drawing.Point(clientRect.right, 0);
                    m_rightExtension.Height = client_height - FUDGE - 1;
                }
                if (m_bottomExtension != null)
                {
                    // The bottom control starts 100 pixels in from the left edge and ends FUDGE
                    // pixels short of the original right edge.
                    int startPos = 100;
                    Win32.SetParent(m_bottomExtension.Handle, m_hWndDialog);
                    m_bottomExtension.Location = new System.Drawing.Point(startPos, clientRect.bottom);
                    m_bottomExtension.Width = client_width - FUDGE - startPos;
                }

                // The dialog item ctl1 is resized to its current client size plus 20 pixels of
                // height, without moving or redrawing it; if the item is absent nothing changes.
                IntPtr listView = Win32.GetDlgItem(m_hWndDialog, ctl1);
                if (listView != IntPtr.Zero)
                {
                    Win32.RECT listClientRect = new Win32.RECT(0, 0, 0, 0);
                    Win32.GetClientRect(listView, ref listClientRect);
                    Win32.SetWindowPos(listView, IntPtr.Zero,
                                        0, 0, listClientRect.right, listClientRect.bottom + 20,
                                        SWP_NOMOVE | SWP_NOZORDER | SWP_NOREDRAW | SWP_NOACTIVATE | SWP_NOCOPYBITS | SWP_NOOWNERZORDER);
                }
            }

            // Notifications are decoded from the OFNOTIFY structure that lParam points to; all
            // other messages pass through untouched.
            if (msg == WM_NOTIFY)
            {
                Win32.OFNOTIFY notify = (Win32.OFNOTIFY)Marshal.PtrToStructure(lParam, typeof(Win32.OFNOTIFY));

                if (notify.hdr_code == CDN_INITDONE)
                {
                    Win32.RECT rect;
                    rect = new Win32.RECT();
                    Win32.GetWindowRect(m_hWndDialog, ref rect);
                    System.Drawing.Rectangle workarea = Screen.GetWorkingArea(System.Windows.Forms.Control.MousePosition);
                    // Centres the dialog horizontally and places it one third of the way down the
                    // working area of the screen under the mouse. E.g. a 1920x1040 work area at
                    // the origin and a 600x400 dialog give left (1920-600)/2 = 660 and top
                    // (1040-400)/3 = 213.
                    int left = workarea.X + (workarea.Width - rect.right + rect.left) / 2;
                    int top  = workarea.Y + (workarea.Height - rect.bottom + rect.top)/3;
                    Win32.SetWindowPos(m_hWndDialog, IntPtr.Zero,
                        left, top, 0, 0,
                        SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
                    // In folder mode the stc3 item's text is set to "Folder:" and the file-type
                    // label and combo are hidden.
                    if (acceptDirectory)
                    {
                        char[] chars = "Folder:\0".ToCharArray();
                        IntPtr buf = Marshal.AllocCoTaskMem(256);
                        Marshal.Copy(chars, 0, buf, chars.Length);
                        Win32.SendMessage(m_hWndDialog, CDM_SETCONTROLTEXT, (IntPtr)stc3, buf);
                        Win32.SendMessage(m_hWndDialog, CDM_HIDECONTROL, (IntPtr)stc2 /* file type label */, (IntPtr)0);
                        Win32.SendMessage(m_hWndDialog, CDM_HIDECONTROL, (IntPtr)cmb1 /* file type combo */, (IntPtr)0);
                    }
                }
                else if (notify.hdr_code == CDN_FILEOK)
                {
                    if (FileOk != null)
                    {
                        FileOk(this, EventArgs.Empty);
                    }
                }
                else if (notify.hdr_code == CDN_SELCHANGE)
                {
                    // The path is fetched only when something is subscribed. m_fileNames is
                    // updated before the event, so handlers read the new selection through
                    // FileName or FileNames. The message is told a size of 1000 characters, which
                    // fits inside the 4096-character buffer.
                    if (FileNameChanged != null)
                    {
                        IntPtr fileStringBuf = Marshal.AllocCoTaskMem(FILE_BUFFER_CHARS * sizeof(char));
                        IntPtr retVal = Win32.SendMessage(m_hWndDialog, CDM_GETFILEPATH, (IntPtr)CDM_BUFFER_CHARS, fileStringBuf);
                        if (retVal != IntPtr.Zero)
                        {
                            UpdateFileNames(fileStringBuf, false);
                            Marshal.FreeCoTaskMem(fileStringBuf);

                            FileNameChanged(this, EventArgs.Empty);
                        }
                    }
                }
                else if (notify.hdr_code == CDN_TYPECHANGE)
                {
                    if (FilterIndexChanged != null)
                    {
                        // The current filter index is read from the OPENFILENAME the notification
                        // points to, and is stored before the event is raised so FilterIndex is
                        // already current inside handlers.
                        Win32.OPENFILENAME openfilename = (Win32.OPENFILENAME)Marshal.PtrToStructure(notify.lpOFN, typeof(Win32.OPENFILENAME));
                        m_filterIndex = openfilename.nFilterIndex;
                        FilterIndexChanged(this, EventArgs.Empty);
                    }
                }
                else if ((notify.hdr_code == CDN_FOLDERCHANGE) && acceptDirectory)
                {
                    // In folder mode, after each folder change the last segment of the new folder
                    // path is compared, ignoring case, with the text in the file-name box; e.g.
                    // folder C:\data\proj and text "PROJ" match. On a non-empty match the dialog
                    // is closed as if OK were pressed by posting WM_COMMAND with IDOK, and
                    // m_bRemoveFileSpec tells UpdateFileNames to cut that final name from the
                    // returned path.
                    IntPtr fileStringBuf = Marshal.AllocCoTaskMem(FILE_BUFFER_CHARS * sizeof(char));
                    IntPtr retVal = Win32.SendMessage(m_hWndDialog, CDM_GETFOLDERPATH, (IntPtr)CDM_BUFFER_CHARS, fileStringBuf);
                    char[] charBuffer = new char[FILE_BUFFER_CHARS];
                    Marshal.Copy(fileStringBuf, charBuffer, 0, FILE_BUFFER_CHARS);
                    string folderName = GetCharBufString(charBuffer);
                    folderName = folderName.Substring(folderName.LastIndexOf('\\') + 1);

                    retVal = Win32.SendMessage(m_hWndDialog, CDM_GETSPEC, (IntPtr)CDM_BUFFER_CHARS, fileStringBuf);
                    Marshal.Copy(fileStringBuf, charBuffer, 0, FILE_BUFFER_CHARS);
                    string fileName = GetCharBufString(charBuffer);
                    if ((fileName != String.Empty) && (fileName.ToUpper() == folderName.ToUpper()))
                    {
                        m_bRemoveFileSpec = true;
                        Win32.PostMessage(m_hWndDialog, WM_COMMAND, (IntPtr)IDOK, (IntPtr)0);
                    }
                    Marshal.FreeCoTaskMem(fileStringBuf);
                }
            }

            // Returning zero leaves every message to the dialog's default processing.
            return (IntPtr)0;
        }

        /// <summary>
        /// Converts "Text|*.txt" (10 characters) into the 12-character string "Text\0*.txt\0\0".
        /// Each '|' becomes a NUL, and the two extra slots end the list with a double NUL. A null
        /// filter stays null.
        /// </summary>
        private static string MakeFilterString(string s)
        {
            if (s == null)
            {
                return null;
            }
            int length = s.Length;
            char[] filter = new char[length + 2];
            s.CopyTo(0, filter, 0, length);
            for (int i = 0; i < length; i++)
            {
                if (filter[i] == '|')
                {
                    filter[i] = '\0';
                }
            }
            filter[length + 1] = '\0';
            return new string(filter);
        }

        private string[] GetMultiSelectFiles(char[] charBuffer, bool nullSeparated)
        {
            /**
             *  The FileNames are stuffed in the buffer as directory followed by null
             *  separated list of files, with another null at the end as a list
             *  terminator.
             */
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            // For the final dialog result, each NUL-terminated run is taken as one entry until an
            // empty run is reached; e.g. "C:\dir\0a.txt\0b.txt\0\0" yields C:\dir, a.txt and
            // b.txt.
            if (nullSeparated)
            {
                int p = 0;
                while (p < charBuffer.Length)
                {
                    if (charBuffer[p] == 0)
                    {
                        break;
                    }
                    int q = p;
                    while (charBuffer[q] != 0)
                    {
                        q++;
                    }
                    String file = new String(charBuffer, p, q - p);
                    list.Add(file);
                    p = q + 1;
                }
            }
            else
            {  // Otherwise, FILENAME is just a simple string
                // Split() is not brilliant with the separator being a string so I am using chars
                // The problem with chars is that it always treats them as whitespace - ok in this instance
                string[] files = GetCharBufString(charBuffer).Split("\"".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Splitting on quotes leaves blank gaps between the quoted names, and the trim
                // check discards them.
                foreach (string file in files)
                {
                    if (file.Trim().Length > 0)
                        list.Add(file);
                }
            }

            /**
             *  If list has only one entry, it can either be
             *
             *   (a) a full path to the selected file in the case of
             *       single selection, or
             *
             *   (b) the path to the current directory in the case of
             *       multiple selection where no files were selected.
             *
             * If list has more than one file, it is a list of selected
             * files with the first entry being the path to the current
             * directory.
             */


            if (list.Count == 0)
            {
                return new string[] { };
            }
            if (list.Count == 1)
            {
                return new String[] { (String)list[0] };
            }

            // With two or more entries the first is the directory and each following name is
            // joined to it, so the example above returns C:\dir\a.txt and C:\dir\b.txt. A lone
            // entry is returned as it stands, and an empty list gives an empty array.
            string[] fileNames = new String[list.Count - 1];
            String dir = (String)list[0];
            for (int i = 0; i < (list.Count - 1); i++)
            {
                String file = (String)list[i + 1];
                fileNames[i] = Path.Combine(dir, file);
            }

            return fileNames;
        }

        /// <summary>
        /// Reads up to the first NUL or to the end of the array, so a buffer without a terminator
        /// yields all of it.
        /// </summary>
        private string GetCharBufString(char[] buf)
        {
            int len = 0;
            while (len < buf.Length && buf[len] != 0)
                len++;
            return new String(buf, 0, len);
        }

        /// <summary>
        /// Points this process's HKEY_CURRENT_USER at a scratch key under the application's
        /// configured registry location, then writes Placesbar policy values there, so the dialog
        /// shows these places while the user's own settings stay untouched. Nothing happens when no
        /// places were given.
        /// </summary>
        private void InitPlaces()
        {
            if (m_places == null)
            {
                return;
            }

            // Duplicate HKCU to a temp hive
            IntPtr hKey0 = new System.IntPtr(0);
            IntPtr HKEY_CURRENT_USER = new System.IntPtr(unchecked((int)0x80000001));
            Win32.RegCreateKey(HKEY_CURRENT_USER, @"Software\" + AppConfiguration.RelativeLocation + @"\ABB_Robotics_FileDialog", ref hKey0);
            // From here until RestorePlaces, every HKEY_CURRENT_USER access in this process
            // resolves to the scratch key.
            Win32.RegOverridePredefKey(HKEY_CURRENT_USER, hKey0);

            // Now create the actual keys
            IntPtr hKey = IntPtr.Zero;
            Win32.RegCreateKey(hKey0, @"Software\Microsoft\Windows\CurrentVersion\Policies\ComDlg32\Placesbar", ref hKey);

            // j counts only the values actually written, so the names stay consecutive: with
            // places {missing folder, csidl place}, the csidl place is written as Place0.
            int j = 0;
            for (int i = 0; i < m_places.Length; i++)
            {
                string path = m_places[i].m_path;

                if (path != null)
                {
                    if (Directory.Exists(path))
                    {
                        // Existing paths are written as text whose byte count is two per
                        // character; csidl places below are written as a 4-byte integer.
                        Win32.RegSetValueEx(hKey, "Place" + j.ToString(), 0, 1, path, path.Length * 2);
                        j++;
                    }
                    else
                    {
                        // A missing folder is skipped with a trace message, and the dialog still
                        // opens.
                        System.Diagnostics.Trace.WriteLine("FileDialogEx - Places path does not exist: " + path);
                    }
                }
                else
                {
                    int[] arr = new int[] { m_places[i].m_csidl };
                    Win32.RegSetValueEx(hKey, "Place" + j.ToString(), 0, 4, arr, 4);
                    j++;
                }
            }

            Win32.RegCloseKey(hKey);
            Win32.RegCloseKey(hKey0);
        }

        /// <summary>
        /// Removes the HKEY_CURRENT_USER override and deletes the scratch key tree. Any failure is
        /// swallowed, so this step never throws out of ShowDialog.
        /// </summary>
        private void RestorePlaces()
        {
            if (m_places == null)
            {
                return;
            }

            IntPtr HKEY_CURRENT_USER = new System.IntPtr(unchecked((int)0x80000001));
            try
            {
                Win32.RegOverridePredefKey(HKEY_CURRENT_USER, IntPtr.Zero);
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + AppConfiguration.RelativeLocation + @"\ABB_Robotics_FileDialog");
            }
            catch
            {
            }
        }

        /// <summary>
        /// OFN_ values are bits combined in m_options; the CDN_ values are the negative
        /// notification codes compared against hdr_code in HookProc.
        /// </summary>
        protected const int OFN_READONLY = 0x00000001;
        protected const int OFN_OVERWRITEPROMPT = 0x00000002;
        protected const int OFN_HIDEREADONLY = 0x00000004;
        protected const int OFN_ALLOWMULTISELECT = 0x00000200;
        protected const int OFN_PATHMUSTEXIST = 0x00000800;
        protected const int OFN_ENABLEHOOK = 0x00000020;
        protected const int OFN_EXPLORER = 0x00080000;
        protected const int OFN_ENABLESIZING = 0x00800000;
        protected const int CDN_FIRST = ((0 - 601));
        protected const int CDN_INITDONE = ((0 - 601));
        protected const int CDN_SELCHANGE = ((0 - 602));
        protected const int CDN_FOLDERCHANGE = ((0 - 603));
        protected const int CDN_FILEOK = ((0 - 606));
        protected const int CDN_TYPECHANGE = ((0 - 607));

        /// <summary>
        /// Dialog item identifiers that HookProc uses to resize, relabel or hide items of the
        /// common dialog.
        /// </summary>
        protected const int ctl1 = 1184;
        protected const int stc2 = 1089;
        protected const int stc3 = 1090;
        protected const int cmb1 = 1136;

        /// <summary>
        /// Size of the unmanaged name buffers in characters; CDM_BUFFER_CHARS is the smaller size
        /// passed to the CDM_ messages that fill those same buffers.
        /// </summary>
        private const int FILE_BUFFER_CHARS = 4096;
        private const int CDM_BUFFER_CHARS = 1000;

        private const int WM_NOTIFY = 0x004E;
        private const int WM_COMMAND = 0x0111;
        private const int IDOK = 1;

        private const uint CDM_GETSPEC = 0x0464;
        private const uint CDM_GETFILEPATH = 0x0465;
        private const uint CDM_GETFOLDERPATH = 0x0466;
        private const uint CDM_SETCONTROLTEXT = 0x0468;
        private const uint CDM_HIDECONTROL = 0x0469;

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOREDRAW = 0x0008;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_NOCOPYBITS = 0x0100;
        private const uint SWP_NOOWNERZORDER = 0x0200;

        /// <summary>
        /// Protected so the sealed subclasses can toggle their own flags; the whole value becomes
        /// OPENFILENAME.Flags on each ShowDialog.
        /// </summary>
        protected int m_options;

        private IntPtr m_fileStringBuf;

        private string m_initialDir;
        private string m_title;
        private string m_filter;
        private int m_filterIndex;
        /// <summary>
        /// Set by the first hook call and cleared after ShowDialog returns; zero means the one-time
        /// layout has not yet run.
        /// </summary>
        private IntPtr m_hWndDialog;
        private string m_defaultExt;

        private System.Windows.Forms.Control m_bottomExtension;
        private System.Windows.Forms.Control m_rightExtension;
        private FileDialogPlace[] m_places;
        private string[] m_fileNames;

        private bool m_openFileDialog;
        /// <summary>
        /// Folder mode, switched on through ExtendedSaveFileDialog.AcceptDirectory and read in
        /// HookProc.
        /// </summary>
        protected bool acceptDirectory = false;
        /// <summary>
        /// Set in HookProc when a folder change matches the typed name, and read by UpdateFileNames
        /// to cut the last path segment.
        /// </summary>
        private bool m_bRemoveFileSpec = false;
        #endregion
    }
    #endregion

    #region ExtendedOpenFileDialog
    /// <summary>
    /// Allows the choice of a bottom and right control to be
    /// embedded in the file dialog.
    /// </summary>
    public sealed class ExtendedOpenFileDialog : ExtendedFileDialog
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ExtendedOpenFileDialog()
            : base(true)
        {
            // Open dialogs also require the typed path to exist.
            m_options |= OFN_PATHMUSTEXIST;
        }

        /// <summary>
        /// Whether user can select multiple files.
        /// </summary>
        public bool MultiSelect
        {
            // Clears the multi-select bit and sets it again only when the value is true, leaving
            // the other flags untouched; the bit also switches UpdateFileNames to parsing several
            // names.
            set { m_options = (m_options & (~OFN_ALLOWMULTISELECT)) | (value ? OFN_ALLOWMULTISELECT : 0); }
            get { return (m_options & OFN_ALLOWMULTISELECT) != 0; }
        }
    }
    #endregion

    #region ExtendedSaveFileDialog
    /// <summary>
    /// Allows the choice of a bottom and right control to be
    /// embedded in the file dialog.
    /// </summary>
    public sealed class ExtendedSaveFileDialog : ExtendedFileDialog
    {
        /// <summary>
        /// Default c'tor.
        /// </summary>
        public ExtendedSaveFileDialog()
            : base(false)
        {
        }

        /// <summary>
        /// Whether user is prompted before overwriting an existing file.
        /// </summary>
        public bool OverwritePrompt
        {
            // Sets or clears only the overwrite-prompt bit, leaving the other flags as they are.
            set { m_options = (value ? m_options | OFN_OVERWRITEPROMPT : m_options & (~OFN_OVERWRITEPROMPT)); }
            get { return (m_options & OFN_OVERWRITEPROMPT) != 0; }
        }

        /// <summary>
        /// Whether user is choose Directory
        /// </summary>
        public bool AcceptDirectory
        {
            // Only HookProc's folder handling reads this flag, which is declared on the base
            // class.
            set { acceptDirectory = value; }
            get { return acceptDirectory; }
        }
    }
    #endregion

    #region FileDialogPlace
    /// <summary>
    /// Encapsulates information about one of the "Places" to display in the file dialog
    /// "Places bar". Note that on WinXP, each icon is a 48x48 icon, but what is being
    /// displayed is a 32x32 icon in the centre of that icon with a hole around it.
    /// </summary>
    /// 
    public class FileDialogPlace
    {
        /// <summary>
        /// Constructs a place for a specific path (must exist)
        /// </summary>
        /// <param name="path">Path to show in the "Places bar"</param>
        public FileDialogPlace(string path)
        {
            // Whether the path exists is checked only when the dialog is shown, and InitPlaces
            // skips it then if it is missing.
            m_path = path;
        }

        /// <summary>
        /// Constructs a place for an environment specific folder (uses path if folder exists, csidl if not)
        /// </summary>
        /// <param name="specialFolder">Specific folder to be used in the "Places bar"</param>
        public FileDialogPlace(System.Environment.SpecialFolder specialFolder)
        {
            // Falls back to the enum value as a csidl when the resolved folder does not exist;
            // m_path is then cleared so InitPlaces writes the numeric form.
            m_path = System.Environment.GetFolderPath(specialFolder);
            if (!Directory.Exists(m_path))
            {
                m_csidl = (int)specialFolder;
                m_path = null;
            }
        }

        /// <summary>
        /// Constructs a place for a shell "Place" indicated by specific csidl.
        /// </summary>
        /// <param name="csidl">CSIDL of the "Place" to show in the "Places bar"</param>
        public FileDialogPlace(int csidl)
        {
            // m_path stays null, so InitPlaces writes the numeric form for this place.
            m_csidl = csidl;
        }

        /// <summary>
        /// InitPlaces uses m_path when it is non-null and otherwise m_csidl.
        /// </summary>
        internal string m_path;
        internal int m_csidl;
    }
    #endregion

    #region ProgressPane
    /// <summary>
    /// Static, single-instance status-bar progress indicator: SetupProgressBar inserts the pane,
    /// OnProgress updates it and the taskbar, and RemoveProgressBar takes it down. Because all
    /// state is static, only one such bar exists at a time, and progress updates made before setup
    /// or after removal are ignored.
    /// </summary>
    public class ProgressPane
    {
        /// <summary>
        /// Adds a progress bar to the status bar.
        /// Can only be used when a progress bar has not already been added.
        /// </summary>
        /// <param name="text">Optional text preceding the actual progress bar.</param>
        public static void SetupProgressBar(string text, bool marquee = false)
        {
            // A second setup while a pane is shown is ignored, including its text and marquee
            // setting.
            if (m_progressPane != null)
            {
                return;
            }

            ProgressBar progressBar = new ProgressBar();
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;

            if (marquee == true)
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            m_progressPane = new StatusBarPane(progressBar);
            m_progressPane.Width = 200;
            m_progressPane.ShowBorder = false;
            // Resetting to 0 means a first OnProgress(0) is skipped as unchanged.
            m_curProgress = 0;
            // Index 0 puts the pane first among the status bar panes.
            UIEnvironment.StatusBar.Panes.Insert(0, m_progressPane);
            m_progressText = text;

            if (!string.IsNullOrEmpty(text))
            {
                UIEnvironment.StatusBar.Text = text;
            }

            // The taskbar indicator is only started in percentage mode; a marquee bar does not
            // touch it.
            if (!marquee)
            {
                TaskBar.SetProgressState(TaskBar.TaskbarProgressBarStatus.Normal);
                TaskBar.SetProgressValue(0, 100);
            }
        }

        /// <summary>
        /// Removed progress bar (if any) from status bar.
        /// </summary>
        public static void RemoveProgressBar()
        {
            // The status text is cleared only if a text was set, and the taskbar indicator is
            // reset even when no pane exists.
            if (!string.IsNullOrEmpty(m_progressText))
            {
                UIEnvironment.StatusBar.Text = "";
            }
            if (m_progressPane != null)
            {
                UIEnvironment.StatusBar.Panes.Remove(m_progressPane);
            }
            m_progressPane = null;
            TaskBar.SetProgressState(TaskBar.TaskbarProgressBarStatus.NoProgress);
        }

        /// <summary>
        /// Set the text on the status bar.
        /// </summary>
        /// <param name="text"></param>
        public static void SetText(string text)
        {
            // Also replaces the label that OnAbsoluteProgress puts before the percentage.
            m_progressText = text;
            UIEnvironment.StatusBar.Text = m_progressText;
        }

        /// <summary>
        /// Add specified percentage for progress bar.
        /// </summary>
        /// <param name="progress">Progress in percent.</param>
        public static void OnProgress(double progress)
        {
            // Expects a fraction, not a percentage: 0.456 becomes 45 after truncation, and 1.2
            // would give 120, which is capped at 100.
            int n = (int)(progress * 100);
            if (n > 100)
            {
                n = 100;
            }
            OnAbsoluteProgress(n);
        }

        /// <summary>
        /// Update the progress indicator.
        /// </summary>
        /// <param name="n">New percentage progress</param>
        private static void OnAbsoluteProgress(int n)
        {
            // Unchanged values return early, so a repeated value does not repaint the main window.
            if (m_progressPane == null || n == m_curProgress)
            {
                return;
            }
            m_curProgress = n;

            //update the text
            if (!string.IsNullOrEmpty(m_progressText))
            {
                // E.g. the text "Export" at 45 shows "Export: 45%".
                UIEnvironment.StatusBar.Text = m_progressText + ": " + n.ToString() + "%";
            }

            //update progress bar
            ProgressBar bar = m_progressPane.Control as ProgressBar;
            // The pane's control is the ProgressBar created in SetupProgressBar.
            bar.Value = n;

            //force updating...
            uint f = RDW_UPDATENOW | RDW_ALLCHILDREN;
            // Forces an immediate repaint of the main window and all its children, so the new
            // value is drawn even while the calling code keeps the UI thread busy.
            Win32.RedrawWindow(UIEnvironment.MainWindow.Handle, IntPtr.Zero, IntPtr.Zero, f);
            TaskBar.SetProgressValue(m_curProgress, 100);
            Win32.MSG msg = new Win32.MSG();
            // Peeks at the thread's message queue without removing any message, since the remove
            // flags are 0.
            Win32.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 0);
        }

        private const uint RDW_ALLCHILDREN = 0x0080;
        private const uint RDW_UPDATENOW = 0x0100;

        /// <summary>
        /// Non-null only between SetupProgressBar and RemoveProgressBar; the other methods use it
        /// as their guard.
        /// </summary>
        static StatusBarPane m_progressPane;
        static int m_curProgress;
        static string m_progressText;
    }
    #endregion

    /// <summary>
    /// A blank panel reserves a slot in the status bar, and a borderless top-most form holding a
    /// marquee bar is laid over it; the form is owned by a background thread that runs its own
    /// message loop. StartProgressBar and StopProgressBar are used in pairs, and the
    /// ManualResetEvent lets Stop wait until the form has been created.
    /// </summary>
    public class ThreadedProgressPane
    {
        /// <summary>
        /// Adds an indeterminate progress bar to the status bar.
        /// It doesn't work to animate the marquee while the application blocks by some long running operation.
        /// Instead, the marquee is animated by a separate thread with message queue/loop so that it keeps animating...
        /// </summary>
        public static void StartProgressBar()
        {
            // Has to add the marquee into a panel (which becomes the StatusBarPane control),
            // since it doesn't display well otherwise within the RobotStudio status bar...

            if (_pane != null)
            {
                // Starting again without stopping is ignored.
                return;
            }

            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;

            _pane = new StatusBarPane(panel);
            _pane.Width = 200;
            _pane.ShowBorder = false;
            UIEnvironment.StatusBar.Panes.Insert(0, _pane);

            // The form (marquee) covers the screen area of the panel.
            Rectangle rect = new Rectangle(panel.PointToScreen(new Point(0, 0)), panel.Size);

            // The event is reset before the thread starts, so StopProgressBar blocks until this
            // form has been shown. It is set again after the message loop ends with _form cleared,
            // so a later wait finds no form to close.
            _formReady.Reset();
            Thread thread = new Thread(() =>
            {
                _form = new Form();
                _form.FormBorderStyle = FormBorderStyle.None;
                _form.StartPosition = FormStartPosition.Manual;
                _form.ShowInTaskbar = false;
                _form.TopMost = true;
                _form.Controls.Add(new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee });
                _form.Show();
                _form.Bounds = rect;
                _formReady.Set();
                // Application.Run pumps messages for the form on this thread and returns once the
                // form closes.
                Application.Run(_form);
                _form = null;
                _formReady.Set();
            });

            // As a background thread it does not keep the process alive on its own.
            thread.IsBackground = true;
            thread.Start();
        }

        public static void StopProgressBar()
        {
            try
            {
                if (_pane == null)
                {
                    return;
                }
                // Waits until the form exists or a previous run has finished before closing it; a
                // call without a prior start has already returned at the null pane check.
                _formReady.WaitOne();
                Form form = _form;
                if (form != null)
                {
                    // Close runs on the form's own thread via BeginInvoke, which ends its message
                    // loop; this method does not wait for that to happen.
                    form.BeginInvoke(() => { form.Close(); });
                }
                UIEnvironment.StatusBar.Panes.Remove(_pane);
                _pane = null;
            }
            catch
            {
                // If anything fails, the pane is still removed and cleared so a later start can
                // add a new one.
                UIEnvironment.StatusBar.Panes.Remove(_pane);
                _pane = null;
            }
        }

        static StatusBarPane _pane;
        static Form _form;
        /// <summary>
        /// Starts unset; it is signalled once the form is shown and again when the form thread's
        /// loop ends.
        /// </summary>
        static readonly ManualResetEvent _formReady = new ManualResetEvent(false);
    }

    /// <summary>
    /// Base for file dialog controls: Text and Enabled forward directly to the wrapped
    /// CommonFileDialogControl, which code in this assembly assigns to control before either
    /// property is used.
    /// </summary>
    public abstract class DialogControl
    {
        internal Microsoft.WindowsAPICodePack.Dialogs.Controls.CommonFileDialogControl control;

        public string Text
        {
            get { return control.Text; }
            set { control.Text = value; }
        }
        public bool Enabled
        {
            get { return control.Enabled; }
            set { control.Enabled = value; }
        }

        protected DialogControl()
        {
        }
    }
}
