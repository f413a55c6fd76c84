/*
 * Wraps Windows API Code Pack dialogs behind a WinForms-style API that returns DialogResult. A
 * shared base drives open and save file dialogs. A project-open dialog picks starting folders and
 * filters from ProjectFileTypes flags and records the folder used per file kind. A folder picker
 * and a task dialog follow; the task dialog can be hidden for good and answers with a default when
 * hidden. A taskbar progress helper becomes a no-op on platforms that lack support.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Taskbar;


namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public abstract class ShellFileDialog
    {
        /// <summary>
        /// Set by each subclass constructor; every property and method below forwards to it.
        /// </summary>
        protected CommonFileDialog _cfd;

        public string Title
        {
            get { return _cfd.Title; }
            set { _cfd.Title = value; }
        }

        public string DefaultExt
        {
            get { return _cfd.DefaultExtension; }
            set { _cfd.DefaultExtension = value; }
        }

        public string InitialDirectory
        {
            get { return _cfd.InitialDirectory; }
            set { _cfd.InitialDirectory = value; }
        }

        public string DefaultFileName
        {
            set { _cfd.DefaultFileName = value; }
        }

        public string FileName
        {
            get { return _cfd.FileName; }
        }

        public int FilterIndex
        {
            get { return _cfd.SelectedFileTypeIndex; }
        }

        /// <summary>
        /// Clears the old filters, then reads the string as description|pattern pairs. For example,
        /// "Text|*.txt|All|*.*" gives two filters. A trailing unpaired element is dropped, so
        /// "A|*.a|B" gives one.
        /// </summary>
        public void SetFilter(string filters)
        {
            _cfd.Filters.Clear();
            string[] flts = filters.Split('|');
            // The bound Length - 1 stops an odd final element from being read as a description
            // without a pattern.
            for (int i = 0; i < flts.Length - 1; i += 2)
            {
                _cfd.Filters.Add(new CommonFileDialogFilter(flts[i], flts[i + 1]) { ShowExtensions = false });
            }
        }

        /// <summary>
        /// Each element must already be one "description|pattern" pair; joining with '|' rebuilds
        /// the flat form. An empty array joins to "", which splits into one element and adds no
        /// filter.
        /// </summary>
        public void SetFilter(params string[] filters)
        {
            SetFilter(string.Join("|", filters));
        }

        /// <summary>
        /// Skips null or empty paths and folders that do not exist. Any exception while checking or
        /// adding one place is swallowed, so a bad path never stops the rest.
        /// </summary>
        public void SetPlaces(params string[] places)
        {
            foreach (string path in places)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        if (Directory.Exists(path))
                        {
                            _cfd.AddPlace(path, FileDialogAddPlaceLocation.Top);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Reads the wrapper's control field, so the wrapper's constructor must have set it.
        /// </summary>
        public void AddControl(DialogControl control)
        {
            _cfd.Controls.Add(control.control);
        }

        public void AddControls(IEnumerable<DialogControl> controls)
        {
            foreach (var c in controls)
            {
                _cfd.Controls.Add(c.control);
            }
        }

        public event EventHandler FilterIndexChanged;

        public event EventHandler FileNameChanged;

        private void OnFileNameChanged(object sender, EventArgs e)
        {
            if (FileNameChanged != null)
            {
                FileNameChanged(this, EventArgs.Empty);
            }
        }

        private void OnFilterIndexChanged(object sender, EventArgs e)
        {
            if (FilterIndexChanged != null)
            {
                FilterIndexChanged(this, EventArgs.Empty);
            }
        }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            return ShowDialog(UIEnvironment.MainWindow);
        }

        /// <summary>
        /// Hooks the file-type and selection events only if someone has subscribed before the call.
        /// Handlers added while the dialog is open are not forwarded. Both hooks are removed after
        /// it closes, so showing the dialog again does not forward each event twice.
        /// </summary>
        public virtual System.Windows.Forms.DialogResult ShowDialog(IWin32Window wnd)
        {
            if (FilterIndexChanged != null)
            {
                _cfd.FileTypeChanged += OnFilterIndexChanged;
            }
            if (FileNameChanged != null)
            {
                _cfd.SelectionChanged += OnFileNameChanged;
            }
            // Modal on the owner window's handle; the forwarding handlers re-raise with this
            // wrapper as sender and empty args.
            CommonFileDialogResult r = _cfd.ShowDialog(wnd.Handle);
            if (FilterIndexChanged != null)
            {
                _cfd.FileTypeChanged -= OnFilterIndexChanged;
            }
            if (FileNameChanged != null)
            {
                _cfd.SelectionChanged -= OnFileNameChanged;
            }
            // Converts between the two result enums by numeric value.
            return (System.Windows.Forms.DialogResult)r;
        }
    }

    public class ShellOpenFileDialog : ShellFileDialog
    {
        public ShellOpenFileDialog()
        {
            _cfd = new CommonOpenFileDialog();
            // The dialog only accepts files that exist and that are real file-system items.
            _cfd.EnsureFileExists = true;
            _cfd.AllowNonFileSystemItems = false;
        }

        public bool MultiSelect
        {
            get
            {
                return ((CommonOpenFileDialog)_cfd).Multiselect;
            }
            set
            {
                ((CommonOpenFileDialog)_cfd).Multiselect = value;
            }
        }

        /// <summary>
        /// Read after the dialog closes, when MultiSelect is on; with it off, use FileName.
        /// </summary>
        public IEnumerable<string> FileNames
        {
            get { return ((CommonOpenFileDialog)_cfd).FileNames; }
        }

        public IEnumerable<string> GetCurrentSelection()
        {
            return ((CommonOpenFileDialog)_cfd).GetCurrentSelection();
        }
    }

    public class ShellOpenProjectDialog : ShellOpenFileDialog
    {
        ProjectFileTypes _types;

        /// <summary>
        /// Picks the starting folder and shortcuts from the first flag found, checked in the order
        /// station, library, RAPID module. With none of these flags, only the user project folder
        /// is added as a shortcut. Filters are then added for every flag set, and the preview pane
        /// is on for station, library and Pack &amp; Go files.
        /// </summary>
        public ShellOpenProjectDialog(ProjectFileTypes types)
        {
            _types = types;
            List<string> filters = new List<string>();

            bool hasPreview = false;
            if ((types & ProjectFileTypes.rsstn) != 0)
            {
                hasPreview = true;
                // The last folder used for this kind, with the user stations folder as fallback;
                // the override below updates it.
                InitialDirectory = AppConfiguration.GetLastUsedPath("Station", AppConfiguration.UserStationsDirectory);
                SetPlaces(AppConfiguration.UserStationsDirectory, AppConfiguration.UserProjectDirectory);
            }
            else if ((types & ProjectFileTypes.rslib) != 0)
            {
                hasPreview = true;
                InitialDirectory = AppConfiguration.GetLastUsedPath("LibraryFiles", AppConfiguration.DRAVEVIOLibraryDirectory);
                SetPlaces(AppConfiguration.DRAVEVIOLibraryDirectory, AppConfiguration.UserLibraryDirectory, AppConfiguration.UserProjectDirectory);
            }
            else if ((types & ProjectFileTypes.mod) != 0)
            {
                InitialDirectory = AppConfiguration.GetLastUsedPath("Program", AppConfiguration.UserRAPIDDirectory);
                SetPlaces(new string[] { AppConfiguration.UserRAPIDDirectory, AppConfiguration.UserProjectDirectory });
            }
            else
            {
                SetPlaces(AppConfiguration.UserProjectDirectory);
            }

            if ((types & ProjectFileTypes.rspag) != 0)
            {
                filters.Add("Pack & Go files (*.rspag, *.zip)|*.rspag;*.zip");
                hasPreview = true;
            }
            if ((types & ProjectFileTypes.rsstn) != 0)
            {
                filters.Add("Station files (*.rsstn)|*.rsstn");
            }
            if ((types & ProjectFileTypes.rslib) != 0)
            {
                filters.Add("Library files (*.rslib)|*.rslib");
            }
            if ((types & ProjectFileTypes.rsxml) != 0)
            {
                filters.Add("Component XML files (*.rsxml)|*.rsxml");
            }
            if ((types & ProjectFileTypes.mod) != 0)
            {
                filters.Add("RAPID Modules (*.mod, *.sys)|*.mod;*.sys");
            }
            if ((types & ProjectFileTypes.cfg) != 0)
            {
                filters.Add("Configuration files (*.cfg)|*.cfg");
            }

            // With two or more filters, an entry that combines all their patterns goes first. For
            // Station plus Library it reads "All supported file types (*.rsstn, *.rslib)" with
            // pattern "*.rsstn;*.rslib". Pack & Go adds both *.rspag and *.zip.
            if (filters.Count > 1)
            {
                string[] all = filters.SelectMany(f => f.Split('|')[1].Split(';')).ToArray();
                string allFilter = string.Format("{0} ({1})|{2}", "All supported file types", string.Join(", ", all), string.Join(";", all));
                filters.Insert(0, allFilter);
            }

            // With no matching flags the list is empty and the dialog gets no filters.
            SetFilter(filters.ToArray());
            if (hasPreview)
            {
                ((CommonOpenFileDialog)_cfd).ShowPreviewPane = true;
            }
        }

        /// <summary>
        /// Adds a "Load Geometry" check box seeded from the caller's value and shows the dialog
        /// through the override below. It writes the box state back whatever the result, so Cancel
        /// also returns the state the user left.
        /// </summary>
        public DialogResult ShowDialog(System.Windows.Forms.IWin32Window wnd, ref bool loadGeometry)
        {
            var loadGeometryCb = new DialogCheckBox("Load Geometry", loadGeometry);
            AddControl(loadGeometryCb);
            DialogResult r = ShowDialog(wnd);
            loadGeometry = loadGeometryCb.Checked;
            return r;
        }

        /// <summary>
        /// Also reached through the base ShowDialog() because the method is virtual. On OK it
        /// stores the folder of the chosen file, or of the first file when multiselect is on, as
        /// the last used path for that file kind.
        /// </summary>
        override public DialogResult ShowDialog(System.Windows.Forms.IWin32Window wnd)
        {
            DialogResult r = base.ShowDialog(wnd);
            if (r == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = MultiSelect ? FileNames.FirstOrDefault() : FileName;
                if (!string.IsNullOrEmpty(filePath))
                {
                    // Lower-cased so ".RSSTN" maps the same as ".rsstn". Extensions not listed,
                    // such as .rspag, .zip or .rsxml, record nothing.
                    string ext = Path.GetExtension(filePath).ToLowerInvariant();
                    switch (ext)
                    {
                        case ".rsstn":
                            AppConfiguration.SetLastUsedPath("Station", Path.GetDirectoryName(filePath));
                            break;
                        case ".rslib":
                        // ".rslb" shares the library key with ".rslib".
                        case ".rslb":
                            AppConfiguration.SetLastUsedPath("LibraryFiles", Path.GetDirectoryName(filePath));
                            break;
                        case ".mod":
                        case ".sys":
                            AppConfiguration.SetLastUsedPath("Program", Path.GetDirectoryName(filePath));
                            break;
                        case ".cfg":
                            AppConfiguration.SetLastUsedPath("Configuration", Path.GetDirectoryName(filePath));
                            break;
                        default:
                            break;
                    }
                }
            }
            return r;
        }
    }

    public class ShellSaveFileDialog : ShellFileDialog
    {
        public ShellSaveFileDialog()
        {
            _cfd = new CommonSaveFileDialog();
            // Unlike the open dialog, existence is not enforced, so a new file name can be
            // entered.
            _cfd.AllowNonFileSystemItems = false;
        }

        /// <summary>
        /// Write-only; forwards to the save dialog's overwrite confirmation.
        /// </summary>
        public bool OverwritePrompt
        {
            set { ((CommonSaveFileDialog)_cfd).OverwritePrompt = value; }
        }
    }

    public class ShellFolderBrowser
    {
        private CommonOpenFileDialog _cfd;
        public ShellFolderBrowser()
        {
            _cfd = new CommonOpenFileDialog();
            // Switches the open dialog to choose folders, and it accepts only paths that exist.
            _cfd.IsFolderPicker = true;
            _cfd.EnsurePathExists = true;
        }

        public string Title
        {
            set
            {
                _cfd.Title = value;
            }
        }

        /// <summary>
        /// Setting gives the starting folder. Getting returns the folder picked, read from
        /// FileName, so a value set here is not read back before the dialog has run.
        /// </summary>
        public string SelectedPath
        {
            get
            {
                return _cfd.FileName;
            }
            set
            {
                _cfd.InitialDirectory = value;
            }
        }

        /// <summary>
        /// Unlike ShellFileDialog.SetPlaces there is no empty check; Directory.Exists returns false
        /// for null or empty paths, so they are skipped anyway.
        /// </summary>
        public void SetPlaces(params string[] places)
        {
            foreach (string path in places)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        _cfd.AddPlace(path, FileDialogAddPlaceLocation.Top);
                    }
                }
                catch { }
            }
        }

        public DialogResult ShowDialog()
        {
            return ShowDialog(UIEnvironment.MainWindow);
        }

        public DialogResult ShowDialog(System.Windows.Forms.IWin32Window wnd)
        {
            return (DialogResult)_cfd.ShowDialog(wnd.Handle);
        }
    }

    public class ShellTaskDialog
    {
        /// <summary>
        /// Shared by all instances and created on first use; it is only used to derive an Id from
        /// the message text.
        /// </summary>
        private static SHA1 _sha1;
        /// <summary>
        /// Filled by AddCommandLink and added to the TaskDialog at each Show.
        /// </summary>
        private List<TaskDialogCommandLink> _cmdLinks = new List<TaskDialogCommandLink>();
        /// <summary>
        /// Set only by ShowHideableMessage; when true, a hidden dialog writes its message to the
        /// log in place of showing it.
        /// </summary>
        private bool _outputIfHidden;

        /// <summary>
        /// Defaults: the application name as caption, a single OK button, and the dialog can be
        /// hidden.
        /// </summary>
        public ShellTaskDialog()
        {
            WindowCaption = AppConfiguration.ApplicationName;
            Buttons = MessageBoxButtons.OK;
            CanHide = true;
        }

        public string Id
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string WindowCaption
        {
            get;
            set;
        }

        public string MessageCaption
        {
            get;
            set;
        }

        public MessageBoxButtons Buttons
        {
            get;
            set;
        }

        public MessageBoxIcon Icon
        {
            get;
            set;
        }

        public bool CanHide
        {
            get;
            set;
        }

        public DialogResult? DefaultResult
        {
            get;
            set;
        }

        /// <summary>
        /// Id of the command link the user clicked, or null if none was clicked.
        /// </summary>
        public string SelectedCommandLink
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds a dialog that cannot be hidden, so the footer check box never appears and it
        /// always shows.
        /// </summary>
        public static DialogResult ShowMessage(string msg, string caption, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            ShellTaskDialog td = new ShellTaskDialog { Message = msg, MessageCaption = caption, Icon = icon, CanHide = false };
            td.Buttons = buttons;
            return td.Show();
        }

        public static DialogResult ShowMessage(string msg, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return ShowMessage(msg, null, buttons, icon);
        }

        public static void ShowErrorMessage(string msg)
        {
            ShowMessage(msg, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowInfoMessage(string msg)
        {
            ShowMessage(msg, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult ShowQuestionYesNo(string msg)
        {
            return ShowMessage(msg, MessageBoxButtons.YesNo, MessageBoxIcon.None);
        }

        /// <summary>
        /// A hideable dialog stored under the given id. Once hidden it returns defaultResult, or
        /// the default that Show picks, and it logs the message only if showOutputIfHidden is true.
        /// </summary>
        public static DialogResult ShowHideableMessage(string msg, string caption, MessageBoxButtons buttons, string id, MessageBoxIcon icon = MessageBoxIcon.None, bool showOutputIfHidden=false, DialogResult? defaultResult = null)
        {
            ShellTaskDialog td = new ShellTaskDialog { Message = msg, MessageCaption = caption, Icon = icon, CanHide = true, Id = id };
            td.Buttons = buttons;
            td._outputIfHidden = showOutputIfHidden;
            td.DefaultResult = defaultResult;
            return td.Show();
        }

        public void AddCommandLink(string id, string caption, string text)
        {
            // The control name is prefixed; the caller's bare id is what ends up in
            // SelectedCommandLink.
            TaskDialogCommandLink cl = new TaskDialogCommandLink("cmdlink_" + id, caption);
            cl.Instruction = text;
            // Clicking records the link and closes the dialog that sent the event.
            cl.Click += (s, e) =>
            {
                SelectedCommandLink = id;
                ((TaskDialog)s).Close();
            };
            _cmdLinks.Add(cl);
        }

        public DialogResult Show()
        {
            TaskDialog td = new TaskDialog();
            td.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            if (!string.IsNullOrEmpty(MessageCaption))
            {
                td.InstructionText = MessageCaption;
            }
            td.Caption = WindowCaption;
            foreach (var cl in _cmdLinks)
            {
                td.Controls.Add(cl);
            }
            // Cancelable is set only where a Cancel button exists, plus the default case, which
            // shows just Cancel.
            switch (Buttons)
            {
                case MessageBoxButtons.OK:
                    td.StandardButtons = TaskDialogStandardButtons.Ok;
                    break;
                case MessageBoxButtons.OKCancel:
                    td.Cancelable = true;
                    td.StandardButtons = TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    td.StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    td.Cancelable = true;
                    td.StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No | TaskDialogStandardButtons.Cancel;
                    break;
                default:
                    td.Cancelable = true;
                    td.StandardButtons = TaskDialogStandardButtons.Cancel;
                    break;
            }

            // Answer given when the dialog is hidden. For example, a hidden Yes/No question with
            // no DefaultResult returns No, and a hidden OK message returns OK.
            DialogResult defaultResult = DefaultResult ?? (Buttons == MessageBoxButtons.YesNo || Buttons == MessageBoxButtons.YesNoCancel ? DialogResult.No : DialogResult.OK);

            // Checked before Text and owner are set, so a hidden dialog is never shown. IsHidden
            // also fills Id when it is null, which the save step below depends on.
            if (IsHidden())
            {
                if (_outputIfHidden)
                {
                    // Warning maps to a warning; None, Question and Information map to
                    // information; any other icon, such as Error, maps to error.
                    Logger.AddMessage(new LogMessage(Message, Icon == MessageBoxIcon.Warning ? LogMessageSeverity.Warning : (Icon == MessageBoxIcon.None || Icon == MessageBoxIcon.Question || Icon == MessageBoxIcon.Information ? LogMessageSeverity.Information : LogMessageSeverity.Error)));
                }
                return defaultResult;
            }
            td.Text = Message;
            td.OwnerWindowHandle = UIEnvironment.MainWindow.Handle;
            if (CanHide)
            {
                // The check box appears only for hideable dialogs; its state is read after Show.
                td.FooterCheckBoxText = "Don't show this message again";
                td.FooterCheckBoxChecked = false;
            }
            switch (Icon)
            {
                case MessageBoxIcon.Question:
                    // Question is shown with no icon, the same as None.
                    td.Icon = TaskDialogStandardIcon.None;
                    break;
                case MessageBoxIcon.None:
                    td.Icon = TaskDialogStandardIcon.None;
                    break;
                case MessageBoxIcon.Information:
                    td.Icon = TaskDialogStandardIcon.Information;
                    break;
                case MessageBoxIcon.Warning:
                    td.Icon = TaskDialogStandardIcon.Warning;
                    break;
                case MessageBoxIcon.Error:
                    td.Icon = TaskDialogStandardIcon.Error;
                    break;
                default:
                    // An icon outside the mapped values throws before the dialog is shown.
                    throw new NotSupportedException();
            }
            TaskDialogResult dr = td.Show();
            DialogResult result;
            switch(dr)
            {
                case TaskDialogResult.Ok:
                    result = DialogResult.OK;
                    break;
                case TaskDialogResult.Cancel:
                    result = DialogResult.Cancel;
                    break;
                case TaskDialogResult.Yes:
                    result = DialogResult.Yes;
                    break;
                case TaskDialogResult.No:
                    result = DialogResult.No;
                    break;
                default:
                    // Any result other than the four mapped ones throws, so the dialog is not
                    // disposed on that path.
                    throw new NotSupportedException();
            }
            // Hiding is stored only when the box was ticked and the answer was not Cancel, so
            // cancelling never suppresses the dialog for later.
            if (CanHide && td.FooterCheckBoxChecked.Value && result != DialogResult.Cancel)
            {
                Options.SetValue("RobotStudio", "HiddenDialog." + Id, true);
            }
            td.Dispose();

            return result;
        }

        /// <summary>
        /// Always false when CanHide is off. With no Id, the Id becomes the base64 SHA-1 of the
        /// message in the system default encoding, so identical texts share one hidden flag. A flag
        /// that was never stored counts as not hidden.
        /// </summary>
        private bool IsHidden()
        {
            if(!CanHide)
            {
                return false;
            }
            if (Id == null)
            {
                if (_sha1 == null)
                {
                    _sha1 = SHA1.Create();
                }
                var contentBytes = Encoding.Default.GetBytes(Message);
                var hashBytes = _sha1.ComputeHash(contentBytes);
                Id = Convert.ToBase64String(hashBytes);
            }
            // Same option key as the one Show writes: section "RobotStudio", name "HiddenDialog."
            // plus Id.
            var hiddenObj = Options.GetValue("RobotStudio", "HiddenDialog." + Id);
            if (hiddenObj == null)
            {
                return false;
            }
            return (bool)hiddenObj;
        }
    }

    public static class TaskBar
    {
        /// <summary>
        /// The numbers match the library's own status enum, because SetProgressState converts
        /// between them by value.
        /// </summary>
        public enum TaskbarProgressBarStatus
        {
            NoProgress = 0,
            Indeterminate = 1,
            Normal = 2,
            Error = 4,
            Paused = 8
        }

        /// <summary>
        /// Support is checked once and cached; where the taskbar is unsupported, both setters
        /// return without doing anything.
        /// </summary>
        static TaskBar()
        {
            _isAvailable = TaskbarManager.IsPlatformSupported;
        }

        public static void SetProgressValue(int currentValue, int maximumValue)
        {
            if (!_isAvailable)
            {
                return;
            }
            // Passes the values straight through; this code does no range check.
            TaskbarManager.Instance.SetProgressValue(currentValue, maximumValue);
        }

        public static void SetProgressState(TaskbarProgressBarStatus state)
        {
            if (!_isAvailable)
            {
                return;
            }
            TaskbarManager.Instance.SetProgressState((Microsoft.WindowsAPICodePack.Taskbar.TaskbarProgressBarStatus)state);
        }


        private static bool _isAvailable;
    }
}
