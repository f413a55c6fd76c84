/*
 * Wraps the Windows API Code Pack common file dialogs behind WinForms-style classes that return
 * DialogResult. Each DialogControl subclass creates one Code Pack control in its constructor, and
 * ShellFileDialog.AddControl places that inner control into the dialog. ShellFileDialog forwards
 * its properties to a CommonFileDialog that each derived constructor creates. It parses
 * pipe-separated filter strings, and it hooks its change events only for the duration of the modal
 * call. ShellOpenProjectDialog builds filters, starting folders and places from ProjectFileTypes
 * flags, and stores the folder of the chosen file after OK. ShellFolderBrowser is a separate
 * folder picker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DRAVEVIO.Robotics.RobotStudio.Environment;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public abstract class DialogControl
    {
        /// <summary>
        /// Set by each subclass constructor. DialogControl has no constructor of its own, so Text
        /// and Enabled only work once a subclass has assigned this.
        /// </summary>
        internal CommonFileDialogControl control;

        public string Text
        {
            get
            {
                return control.Text;
            }
            set
            {
                control.Text = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return control.Enabled;
            }
            set
            {
                control.Enabled = value;
            }
        }
    }

    public class DialogLabel : DialogControl
    {
        public DialogLabel(string text)
        {
            control = new CommonFileDialogLabel();
            Text = text;
        }
    }

    public class DialogTextBox : DialogControl
    {
        public DialogTextBox(string text)
        {
            control = new CommonFileDialogTextBox();
            Text = text;
        }
    }

    public class DialogGroupBox : DialogControl
    {
        public DialogGroupBox()
        {
            control = new CommonFileDialogGroupBox();
        }

        public DialogGroupBox(string text)
        {
            control = new CommonFileDialogGroupBox();
            Text = text;
        }
    }

    public class DialogComboBox : DialogControl
    {
        public DialogComboBox()
        {
            control = new CommonFileDialogComboBox();
        }
    }

    public class DialogCheckBox : DialogControl
    {
        /// <summary>
        /// Parameterless event, raised from the wrapped checkbox's own CheckedChanged.
        /// </summary>
        public event Action CheckedChanged;

        public bool Checked
        {
            get
            {
                // The cast holds because the constructor always stores a CommonFileDialogCheckBox
                // in control.
                return ((CommonFileDialogCheckBox)control).IsChecked;
            }
            set
            {
                ((CommonFileDialogCheckBox)control).IsChecked = value;
            }
        }

        public DialogCheckBox(string text, bool check)
        {
            var cb = new CommonFileDialogCheckBox();
            // The handler is attached before Checked is set below. Any change raised during
            // construction finds no subscribers, because none can exist until the constructor
            // returns.
            cb.CheckedChanged += (s, e) =>
            {
                if (CheckedChanged != null)
                    CheckedChanged();
            };
            control = cb;
            Text = text;
            Checked = check;
        }
    }

    public class DialogRadioButtonList : DialogControl
    {
        public int SelectedIndex
        {
            get
            {
                return ((CommonFileDialogRadioButtonList)control).SelectedIndex;
            }
            set
            {
                ((CommonFileDialogRadioButtonList)control).SelectedIndex = value;
            }
        }

        /// <summary>
        /// Adds one radio item per string, in the order given; SelectedIndex indexes into that
        /// order.
        /// </summary>
        public DialogRadioButtonList(params string[] items)
        {
            var l = new CommonFileDialogRadioButtonList();
            foreach (string item in items)
                l.Items.Add(new CommonFileDialogRadioButtonListItem(item));
            control = l;
        }
    }

    public abstract class ShellFileDialog
    {
        /// <summary>
        /// Assigned by each derived constructor; the base class never creates it, so every property
        /// and method here needs a subclass to have set it first.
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
            get
            {
                return _cfd.FileName;
            }
        }

        public int FilterIndex
        {
            get
            {
                return _cfd.SelectedFileTypeIndex;
            }
        }

        /// <summary>
        /// Existing filters are cleared, then tokens are taken in pairs. Example: "Text
        /// (*.txt)|*.txt|All (*.*)|*.*" gives two filters, (Text, *.txt) and (All, *.*). An odd
        /// trailing token is dropped because the loop stops at Length - 1. ShowExtensions is false,
        /// so only the display name is shown.
        /// </summary>
        public void SetFilter(string filters)
        {
            _cfd.Filters.Clear();
            string[] tokens = filters.Split('|');
            for (int i = 0; i < tokens.Length - 1; i += 2)
                _cfd.Filters.Add(new CommonFileDialogFilter(tokens[i], tokens[i + 1]) { ShowExtensions = false });
        }

        /// <summary>
        /// Each argument is expected to be a "name|pattern" pair; joining them with '|' produces
        /// the single-string format parsed above.
        /// </summary>
        public void SetFilter(params string[] filters)
        {
            SetFilter(String.Join("|", filters));
        }

        /// <summary>
        /// Null or empty entries and folders that do not exist are skipped. Exceptions raised while
        /// adding a place are ignored, so one bad place does not stop the rest.
        /// </summary>
        public void SetPlaces(params string[] places)
        {
            foreach (string place in places)
            {
                if (String.IsNullOrEmpty(place)) continue;
                try
                {
                    if (Directory.Exists(place)) _cfd.AddPlace(place, FileDialogAddPlaceLocation.Top);
                }
                catch
                {
                    // ignore;
                }
            }
        }

        public event EventHandler FilterIndexChanged;
        public event EventHandler FileNameChanged;

        /// <summary>
        /// Raises the event again with this wrapper as sender and empty arguments, instead of the
        /// Code Pack dialog and its own arguments.
        /// </summary>
        private void OnFileNameChanged(object sender, EventArgs e)
        {
            if (FileNameChanged != null)
                FileNameChanged(this, EventArgs.Empty);
        }

        private void OnFilterIndexChanged(object sender, EventArgs e)
        {
            if (FilterIndexChanged != null)
                FilterIndexChanged(this, EventArgs.Empty);
        }

        public void AddControl(DialogControl control)
        {
            _cfd.Controls.Add(control.control);
        }

        public void AddControls(IEnumerable<DialogControl> controls)
        {
            foreach (var control in controls)
                _cfd.Controls.Add(control.control);
        }

        /// <summary>
        /// Uses the application's main window from UIEnvironment as the owner.
        /// </summary>
        public DialogResult ShowDialog()
        {
            return ShowDialog(UIEnvironment.MainWindow);
        }

        /// <summary>
        /// Handlers are attached only when someone is listening at call time and are removed after
        /// the modal call returns, so repeated calls do not stack handlers. The final cast relies
        /// on CommonFileDialogResult and DialogResult sharing numeric values.
        /// </summary>
        public virtual DialogResult ShowDialog(IWin32Window wnd)
        {
            if (FilterIndexChanged != null)
                _cfd.FileTypeChanged += OnFilterIndexChanged;
            if (FileNameChanged != null)
                _cfd.SelectionChanged += OnFileNameChanged;

            var result = _cfd.ShowDialog(wnd.Handle);

            if (FilterIndexChanged != null)
                _cfd.FileTypeChanged -= OnFilterIndexChanged;
            if (FileNameChanged != null)
                _cfd.SelectionChanged -= OnFileNameChanged;

            return (DialogResult)result;
        }
    }

    /// <summary>
    /// Only existing file-system files can be picked.
    /// </summary>
    public class ShellOpenFileDialog : ShellFileDialog
    {
        public ShellOpenFileDialog()
        {
            _cfd = new CommonOpenFileDialog();
            _cfd.EnsureFileExists = true;
            _cfd.AllowNonFileSystemItems = false;
        }

        public bool MultiSelect
        {
            get { return ((CommonOpenFileDialog)_cfd).Multiselect; }
            set { ((CommonOpenFileDialog)_cfd).Multiselect = value; }
        }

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
        /// The starting folder and places come from the first matching flag in the order rsstn,
        /// rslib, mod; otherwise only the user project folder is added as a place. The preview pane
        /// is enabled for rsstn, rslib or rspag. Filters are added in a fixed order whatever the
        /// flag order. Example: rsstn | mod gives the Station and RAPID filters plus a first entry
        /// "All supported file types (*.rsstn, *.mod, *.sys)|*.rsstn;*.mod;*.sys".
        /// </summary>
        public ShellOpenProjectDialog(ProjectFileTypes types)
        {
            _types = types;

            var filters = new List<string>();
            bool hasPreview = false;

            if ((types & ProjectFileTypes.rsstn) != 0)
            {
                hasPreview = true;
                // The "Station", "LibraryFiles" and "Program" keys must match those written in the
                // ShowDialog override, so the next dialog opens in the last folder used.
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
                SetPlaces(AppConfiguration.UserRAPIDDirectory, AppConfiguration.UserProjectDirectory);
            }
            else
            {
                SetPlaces(AppConfiguration.UserProjectDirectory);
            }

            // The lambda captures hasPreview, so asking for the rspag filter also turns the
            // preview pane on.
            Func<ProjectFileTypes, string> makefilter = type =>
            {
                switch (type)
                {
                    case ProjectFileTypes.rspag:
                        hasPreview = true;
                        return "Pack & Go files (*.rspag, *.zip)|*.rspag;*.zip";
                    case ProjectFileTypes.rsstn:
                        return "Station files (*.rsstn)|*.rsstn";
                    case ProjectFileTypes.rslib:
                        return "Library files (*.rslib)|*.rslib";
                    case ProjectFileTypes.rsxml:
                        return "Component XML files (*.rsxml)|*.rsxml";
                    case ProjectFileTypes.mod:
                        return "RAPID Modules (*.mod, *.sys)|*.mod;*.sys";
                    case ProjectFileTypes.cfg:
                        return "Configuration files (*.cfg)|*.cfg";
                    default:
                        return null;
                }
            };

            if ((types & ProjectFileTypes.rspag) != 0) filters.Add(makefilter(ProjectFileTypes.rspag));
            if ((types & ProjectFileTypes.rsstn) != 0) filters.Add(makefilter(ProjectFileTypes.rsstn));
            if ((types & ProjectFileTypes.rslib) != 0) filters.Add(makefilter(ProjectFileTypes.rslib));
            if ((types & ProjectFileTypes.rsxml) != 0) filters.Add(makefilter(ProjectFileTypes.rsxml));
            if ((types & ProjectFileTypes.mod) != 0) filters.Add(makefilter(ProjectFileTypes.mod));
            if ((types & ProjectFileTypes.cfg) != 0) filters.Add(makefilter(ProjectFileTypes.cfg));
            // The combined entry is only added when there are at least two filters; it takes the
            // pattern half of each filter and splits multi-pattern entries on ';'.
            if (filters.Count > 1)
            {
                string allMounts = String.Format("All supported file types ({0})|{1}",
                        String.Join(", ", filters.SelectMany(f => f.Split('|')[1].Split(';')).ToArray()),
                        String.Join(";", filters.SelectMany(f => f.Split('|')[1].Split(';')).ToArray()));
                filters.Insert(0, allMounts);
            }

            SetFilter(filters.ToArray());

            if (hasPreview)
                ((CommonOpenFileDialog)_cfd).ShowPreviewPane = true;
        }

        /// <summary>
        /// The checkbox starts from the caller's value, and its state is copied back whether or not
        /// the user pressed OK. The inner ShowDialog call is virtual and reaches the override
        /// below, so the last-used path is still recorded.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window wnd, ref bool loadGeometry)
        {
            var checkbox = new DialogCheckBox("Load Geometry", loadGeometry);
            AddControl(checkbox);

            var result = ShowDialog(wnd);

            loadGeometry = checkbox.Checked;

            return result;
        }

        /// <summary>
        /// After OK, the first selected file (or FileName when MultiSelect is off) decides by
        /// extension, compared case-insensitively, which last-used folder key is updated.
        /// Extensions not listed, such as .rspag or .rsxml, update nothing.
        /// </summary>
        public override DialogResult ShowDialog(IWin32Window wnd)
        {
            var result = base.ShowDialog(wnd);

            if (result == DialogResult.OK)
            {
                string fileName = MultiSelect ? FileNames.FirstOrDefault() : FileName;
                if (!String.IsNullOrEmpty(fileName))
                {
                    switch (Path.GetExtension(fileName).ToLowerInvariant())
                    {
                        case ".rsstn":
                            AppConfiguration.SetLastUsedPath("Station", Path.GetDirectoryName(fileName));
                            break;
                        case ".rslib":
                        case ".rslb":
                            AppConfiguration.SetLastUsedPath("LibraryFiles", Path.GetDirectoryName(fileName));
                            break;
                        case ".mod":
                        case ".sys":
                            AppConfiguration.SetLastUsedPath("Program", Path.GetDirectoryName(fileName));
                            break;
                        case ".cfg":
                            AppConfiguration.SetLastUsedPath("Configuration", Path.GetDirectoryName(fileName));
                            break;
                    }
                }
            }

            return result;
        }
    }

    public class ShellSaveFileDialog : ShellFileDialog
    {
        public ShellSaveFileDialog()
        {
            _cfd = new CommonSaveFileDialog();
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

    /// <summary>
    /// Stands apart from ShellFileDialog and owns its own open dialog set to folder-picker mode, in
    /// which the chosen path must exist.
    /// </summary>
    public class ShellFolderBrowser
    {
        CommonOpenFileDialog _cfd;

        public ShellFolderBrowser()
        {
            _cfd = new CommonOpenFileDialog();
            _cfd.IsFolderPicker = true;
            _cfd.EnsurePathExists = true;
        }

        public string Title
        {
            set { _cfd.Title = value; }
        }

        /// <summary>
        /// Setting and getting use different properties: the setter only chooses the starting
        /// folder, and the getter returns the folder picked in the dialog.
        /// </summary>
        public string SelectedPath
        {
            get { return _cfd.FileName; }
            set { _cfd.InitialDirectory = value; }
        }

        /// <summary>
        /// Unlike ShellFileDialog.SetPlaces there is no null or empty check, but Directory.Exists
        /// returns false for such values, so they are skipped the same way.
        /// </summary>
        public void SetPlaces(params string[] places)
        {
            foreach (string place in places)
            {
                try
                {
                    if (Directory.Exists(place)) _cfd.AddPlace(place, FileDialogAddPlaceLocation.Top);
                }
                catch
                {
                    // ignore;
                }
            }
        }

        public DialogResult ShowDialog()
        {
            return ShowDialog(UIEnvironment.MainWindow);
        }

        /// <summary>
        /// Returns the Code Pack result cast to DialogResult, the same cast used in
        /// ShellFileDialog.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window wnd)
        {
            return (DialogResult)_cfd.ShowDialog(wnd.Handle);
        }
    }
}
