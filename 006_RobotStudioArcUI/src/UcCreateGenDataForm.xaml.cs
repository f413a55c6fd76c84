/*
 * Drives a panel that either creates a new generic data declaration in a robot task or changes
 * where an existing one is stored. The ShowProperties flag, set in the constructor, picks between
 * edit mode and create mode. Refresh runs on each selection change and reads the first selected
 * object. It fills the layout in one of three ways: the properties of a selected declaration, a
 * copy form seeded from that declaration, or a new-object form seeded from a template looked up by
 * the selected type's name. The create/apply handler reads the combo boxes back by index and wraps
 * each change in an undo step before refreshing the tree node.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    using System;
    using DRAVEVIO.Robotics.ProcessPac;
    using DRAVEVIO.Robotics.RobotStudio;
    using DRAVEVIO.Robotics.RobotStudio.Stations;
    using DRAVEVIO.Robotics.RobotStudioArc.Business;
    using DRAVEVIO.Robotics.RobotStudioArc.Common;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using global::RobotStudio.API.Internal;

    public partial class ucCreateGenDataForm : UserControl
    {
        // Service code
        /////////////////////////////////////////////////////////////////////////////////////////////
        // Properties
        private bool _ShowProperties;

        // Private fields
        private RsGenericDataDeclaration _SelectedGenericData;
        /// <summary>
        /// Refresh fills this field and _SelectedGenericData by casting the same first selected
        /// object, and the no-selection branch clears both; the click and mouse-leave handlers test
        /// _SelectedGenericData first.
        /// </summary>
        private ArcGenericData _SelectedGenericDataType;
        /// <summary>
        /// The last module list built by UpdateModuleDropDownControl; each call replaces it, and
        /// the list is also handed to a combo box as its ItemsSource.
        /// </summary>
        private List<string> _ModuleNames = new List<string>();
        /// <summary>
        /// Height given to the no-selection placeholder, starting at 100; each branch that shows a
        /// selection records the height of the groups it showed, so an empty selection keeps the
        /// size of the last layout.
        /// </summary>
        private double grNoSelectionnHeight = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="ucCreateGenDataForm"/> class.
        /// </summary>
        /// <param name="ShowProperties"></param>
        public ucCreateGenDataForm(bool ShowProperties = false)
        {
            // InitializeComponent must run first because the ShowProperties setter and Refresh
            // both touch the named controls it creates.
            this.InitializeComponent();
            this.ShowProperties = ShowProperties;

            // Refresh is asynchronous and is not awaited, so everything after its first unfinished
            // await (the module list load) runs after the constructor has returned.
            this.Refresh();

            // Every add or remove in the selection triggers a full Refresh of the form.
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
            // The selection handlers are detached again only in the Unloaded handler.
            Unloaded += new RoutedEventHandler(this.UcCreateGenDataForm_Unloaded);
        }

        /// <summary>
        /// size in pixels required by this content
        /// </summary>
        public double InitialFormWidth
        {
            // Scales the XAML minimum width by the DPI factor; for example, a MinWidth of 300 with
            // a factor of 1.5 gives 450 pixels.
            get { return this.MinWidth * AppSettings.DpiScaleFactor(); }
        }

        /// <summary>
        /// size in pixels required by this content
        /// </summary>
        public double InitialFormHeight
        {
            get { return this.MinHeight * AppSettings.DpiScaleFactor(); }
        }

        private void UcCreateGenDataForm_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing also empties the list that may still be bound as a combo box
                // ItemsSource, since the field holds that same list.
                _ModuleNames?.Clear();

                _SelectedGenericData = null;
                _SelectedGenericDataType = null;

                // Detaching here stops the selection events from reaching this control after it
                // leaves the visual tree; any exception during cleanup is swallowed by the empty
                // catch.
                Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
                Selection.SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches the layout between edit mode (property panel shown, button reads Apply) and
        /// create mode (data panel and new-object group shown, button reads Create). It only sets
        /// visibility and captions; Refresh must run afterwards to fill the content.
        /// </summary>
        public bool ShowProperties
        {
            get { return this._ShowProperties; }
            set
            {
                this._ShowProperties = value;

                if (this._ShowProperties)
                {
                    m_spShowProp.Visibility = Visibility.Visible;
                    m_spShowData.Visibility = Visibility.Collapsed;
                    m_grNewObject.Visibility = Visibility.Collapsed;
                    m_CreateApply.Content = "Apply";
                }
                else
                {
                    m_spShowProp.Visibility = Visibility.Collapsed;
                    m_spShowData.Visibility = Visibility.Visible;
                    m_grNewObject.Visibility = Visibility.Visible;
                    m_CreateApply.Content = "Create";

                }
            }
        }

        /// <summary>
        /// Only one of three branches runs. If the first selected object is a declaration, the form
        /// shows its properties or a copy form. If it is an ArcGenericData whose ArcObjectType is
        /// "GenericDataType" and the form is in create mode, a template-based form is shown.
        /// Otherwise the placeholder is shown and both selection fields are cleared.
        /// </summary>
        private async Task Refresh()
        {
            _SelectedGenericData = Selection.SelectedObjects.FirstOrDefault() as RsGenericDataDeclaration;
            _SelectedGenericDataType = Selection.SelectedObjects.FirstOrDefault() as ArcGenericData;

            if (_SelectedGenericData != null)
            {
                m_grNoSelectionn.Visibility = Visibility.Collapsed;
                m_CreateApply.Visibility = Visibility.Visible;
                m_grSelectedObject.Visibility = Visibility.Visible;

                // The owning task supplies the module list, the controller data names and the
                // name-validity checks used below.
                RsTask Task = _SelectedGenericData.GetInternalParentOfType<RsTask>();

                SyncToModuleSetting syncToModuleSetting =_SelectedGenericData.GetSyncToModuleSetting();

                if (ShowProperties)
                {
                    m_grNewObject.Visibility = Visibility.Collapsed;

                    SetStorageType(_SelectedGenericData.StorageType, m_StorageTypeProp);

                    await UpdateModuleDropDownControl(Task, _SelectedGenericData.ModuleName, syncToModuleSetting, m_ModuleNameProp);

                    // Only the selected-object group is visible in this mode, so its height alone
                    // sets the placeholder height.
                    grNoSelectionnHeight = m_grSelectedObject.ActualHeight;

                    // Properties can only be changed if the data is NOT present in the Controller
                    if (Task.GetControllerDataNamesByDataType(_SelectedGenericData.DataType).Contains(_SelectedGenericData.Name))
                    {
                        m_Close.ToolTip = "Data present in the Controller, can NOT be modified";
                        m_CreateApply.Visibility = Visibility.Hidden;
                        m_ModuleNameProp.IsEnabled = false;
                        m_StorageTypeProp.IsEnabled = false;
                    }
                    else
                    {
                        m_Close.ToolTip = "Close form";
                        m_CreateApply.Visibility = Visibility.Visible;
                        m_ModuleNameProp.IsEnabled = true;
                        m_StorageTypeProp.IsEnabled = true;
                    }
                }
                else
                {
                    m_Close.ToolTip = "Close form";
                    m_CreateApply.Visibility = Visibility.Visible;
                    m_grNewObject.Visibility = Visibility.Visible;
                    m_grNewObject.Header = "Copy Object";

                    m_ModuleName.Content = _SelectedGenericData.ModuleName;
                    m_DataType.Content = _SelectedGenericData.DataType;
                    SetStorageType(_SelectedGenericData.StorageType, m_NewStorageTypeProp);
                    await UpdateModuleDropDownControl(Task, _SelectedGenericData.ModuleName, syncToModuleSetting, m_NewModuleNameProp);
                    // Proposes the selected name as the copy's name; if that name is already
                    // invalid in the task scope, GetNewDataName strips its trailing digits and
                    // asks the task for a valid name instead.
                    m_NewName.Text = GetNewDataName(Task, _SelectedGenericData.Name, "default");

                    grNoSelectionnHeight = m_grSelectedObject.ActualHeight + m_grNewObject.ActualHeight;
                }

                string Dimensions = GetDimensionsString(_SelectedGenericData);
                // Shows the declaration as text, for example "wd{3,4} := [...]" for a 3-by-4 array
                // named wd.
                m_Value.Content = _SelectedGenericData.Name + Dimensions + " := " + _SelectedGenericData.InitialExpression;

            }
            else if ((!ShowProperties) && (_SelectedGenericDataType != null) && (_SelectedGenericDataType.ArcObjectType == "GenericDataType"))
            {
                m_Close.ToolTip = "Close form";
                m_CreateApply.Visibility = Visibility.Visible;
                m_grNoSelectionn.Visibility = Visibility.Collapsed;
                m_CreateApply.Visibility = Visibility.Visible;
                m_grSelectedObject.Visibility = Visibility.Visible;
                m_grNewObject.Visibility = Visibility.Visible;
                m_grNewObject.Header = "New Object";

                // Looks up the template whose data type matches the selected node's Name in the
                // supported generic data list document; its module, storage, sync setting, name
                // and expression seed the form.
                PpGenericDataTemplateCollection GenericDataCollection = ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName);
                PpGenericDataTemplate template = GenericDataCollection.GetGenDataByDataType(_SelectedGenericDataType.Name);

                m_ModuleName.Content = template.ModuleName;
                m_DataType.Content = template.DataType;
                SetStorageType(template.StorageType, m_NewStorageTypeProp);

                RsTask Task = this._SelectedGenericDataType.GetInternalParentOfType<RsTask>();

                await UpdateModuleDropDownControl(Task, template.ModuleName, template.SyncSetting, m_NewModuleNameProp);
                string DefaultName = string.Empty;
                // Only the name part of the split is used. A template name "wd3" gives "wd", while
                // "wd" has no digits, so it comes back unchanged and becomes "wd1" below; an
                // all-digit name gives "Default_".
                SplitObjectNameIntoNameAndNumber("Default", template.Name, out DefaultName);
                if (DefaultName == template.Name)
                {
                    DefaultName += "1";
                }
                m_NewName.Text = GetNewDataName(Task, DefaultName, "default");

                m_Value.Content = template.Name + " := " + template.Expression;

                grNoSelectionnHeight = m_grSelectedObject.ActualHeight + this.m_grNewObject.ActualHeight;
            }
            else
            {
                m_Close.ToolTip = "Close form";
                m_grNoSelectionn.Visibility = Visibility.Visible;
                m_CreateApply.Visibility = Visibility.Hidden;

                _SelectedGenericData = null;
                _SelectedGenericDataType = null;

                m_grSelectedObject.Visibility = Visibility.Collapsed;
                m_grNewObject.Visibility = Visibility.Collapsed;
                // Keeps the placeholder at the height of the last shown layout, or at 100 if no
                // selection was shown yet.
                m_grNoSelectionn.Height = grNoSelectionnHeight;
            }
        }

        /// <summary>
        /// Builds a brace suffix from up to three dimensions; for example, [3,4] gives "{3,4}". An
        /// undimensioned declaration, or one with more than three dimensions, gives an empty
        /// string.
        /// </summary>
        private string GetDimensionsString(RsGenericDataDeclaration GenericDataDeclaration)
        {
            string Dimensions = string.Empty;
            int[] DimArray = GenericDataDeclaration.GetDimensions();
            if (DimArray.Length > 0)
            {
                if (DimArray.Length == 1)
                    Dimensions = "{" + DimArray[0].ToString() + "}";
                else if (DimArray.Length == 2)
                    Dimensions = "{" + DimArray[0].ToString() + "," + DimArray[1].ToString() + "}";
                else if (DimArray.Length == 3)
                    Dimensions = "{" + DimArray[0].ToString() + "," + DimArray[1].ToString() + "," + DimArray[2].ToString() + "}";
            }
            return Dimensions;
        }

        /// <summary>
        /// Returns NewName unchanged when the task accepts it as a valid name in its scope.
        /// Otherwise it removes any trailing digits (an all-digit or empty name falls back to
        /// DefaultName plus "_") and passes the stem to task.GetValidRapidName.
        /// </summary>
        private string GetNewDataName(RsTask task, string NewName, string DefaultName)
        {
            string GenericDataDeclarationName = NewName;

            if (!task.IsValidRapidNameInTaskScope(NewName))
            {
                string Name = string.Empty;
                SplitObjectNameIntoNameAndNumber(DefaultName, NewName, out Name);
                GenericDataDeclarationName = task.GetValidRapidName(Name, "", 1);
            }
            return GenericDataDeclarationName;
        }

        /// <summary>
        /// Builds the module list with three labelled entries first, then the task's modules in
        /// sorted order. Modules Zeta and Alpha with ModuleName MainModule give "Program Module
        /// [MainModule]", "Process Module [...]", "Calibration Module [...]", "Alpha", "Zeta".
        /// Indexes 0 to 2 must stay in step with GetSelectedSyncModuleSetting. The method always
        /// returns true.
        /// </summary>
        private async Task<bool> UpdateModuleDropDownControl(RsTask Task, string ModuleName, SyncToModuleSetting SyncToModuleSetting, ComboBox combo)
        {
            // A blank or whitespace-only module name is shown as Module1, the same default used
            // when reading the combo back.
            if (ModuleName.Trim().Length == 0)
                ModuleName = "Module1";

            _ModuleNames = await Task.GetModuleNames(false, true, true);
            string CalibrationModuleName = Task.GetCalibrationDataModuleName();
            string ProcessDataModuleName = Task.GetProcessDataModuleName();

            _ModuleNames.Sort();
            // The inserts go in at index 0 in reverse order, so the final order is Program,
            // Process, Calibration.
            _ModuleNames.Insert(0, "Calibration Module [" + CalibrationModuleName + "]");
            _ModuleNames.Insert(0, "Process Module [" + ProcessDataModuleName + "]");
            _ModuleNames.Insert(0, "Program Module [" + ModuleName + "]");
            combo.ItemsSource = _ModuleNames;

            // Check the SelectedIndex
            if (SyncToModuleSetting == SyncToModuleSetting.ProgramModule)
                combo.SelectedIndex = 0;
            else if (SyncToModuleSetting == SyncToModuleSetting.ProcDataModule)
                combo.SelectedIndex = 1;
            else if (SyncToModuleSetting == SyncToModuleSetting.CalibDataModule)
                combo.SelectedIndex = 2;
            // e.g. the ModuleName is the name of the calibration or process data module
            else if (ModuleName.ToLower() == CalibrationModuleName.ToLower())
                combo.SelectedIndex = 2;
            else if (ModuleName.ToLower() == ProcessDataModuleName.ToLower())
                combo.SelectedIndex = 1;
            else
            {
                bool Found = false;
                // The loop compares against every entry, including the three labelled ones, but a
                // plain module name matches only entries from index 3 onward, because the labelled
                // entries carry a prefix and brackets.
                for (int i = 0; i < _ModuleNames.Count; i++)
                {
                    if (ModuleName.ToLower() == _ModuleNames[i].ToLower())
                    {
                        combo.SelectedIndex = i;
                        Found = true;
                        break;
                    }
                }
                // With no match, the name is written as the combo's text instead of a selected
                // item, and SelectedIndex is left as it was.
                if (!Found)
                {
                    // User has sync setting = SyncToModuleSetting.ManualName
                    combo.Text = ModuleName;
                }
            }
            return true;
        }

        /// <summary>
        /// Maps the combo selection back to a sync setting: index 0 is Program, 1 is Process data
        /// and 2 is Calibration data, each with the name taken from inside the brackets. Any other
        /// index, including -1 for typed text, gives DefinedModule with the raw combo text as the
        /// module name.
        /// </summary>
        private SyncToModuleSetting GetSelectedSyncModuleSetting(ComboBox combo, out string ModuleName)
        {
            SyncToModuleSetting syncToModuleSetting = SyncToModuleSetting.DefinedModule;
            ModuleName = "Module1";
            if (combo.SelectedIndex == 0)
            {
                syncToModuleSetting = SyncToModuleSetting.ProgramModule;
                ModuleName = ExtractModuleName(combo.Text);
            }
            else if (combo.SelectedIndex == 1)
            {
                syncToModuleSetting = SyncToModuleSetting.ProcDataModule;
                ModuleName = ExtractModuleName(combo.Text);
            }
            else if (combo.SelectedIndex == 2)
            {
                syncToModuleSetting = SyncToModuleSetting.CalibDataModule;
                ModuleName = ExtractModuleName(combo.Text);
            }
            else
            {
                syncToModuleSetting = SyncToModuleSetting.DefinedModule;
                ModuleName = combo.Text;
            }
            return syncToModuleSetting;
        }

        /// <summary>
        /// Returns the text between the only '[' and the only ']'; for example, "Process Module
        /// [ProcData]" gives "ProcData". Text with no brackets, with extra brackets, or with empty
        /// or blank brackets gives Module1.
        /// </summary>
        private string ExtractModuleName(string InfoText)
        {

            string ModuleName = "Module1";
            // Extracting module name from the string
            string[] FirstSplit = InfoText.Split('[');
            if (FirstSplit.Length == 2)
            {
                string[] SecondSplit = FirstSplit[1].Split(']');
                if (SecondSplit.Length == 2)
                {
                    ModuleName = SecondSplit[0];
                }
            }
            if (ModuleName.Trim().Length == 0)
                ModuleName = "Module1";
            return ModuleName;
        }

        /// <summary>
        /// The four items are added only while the combo is empty, so later calls just move the
        /// selection. Their order must match the index mapping in GetSelectedStorageType; a storage
        /// type outside these four leaves SelectedIndex unchanged.
        /// </summary>
        private void SetStorageType(RapidStorageType StorageType, ComboBox combo)
        {
            if (combo.Items.Count == 0)
            {
                combo.Items.Clear();
                combo.Items.Add(RapidStorageType.AutomaticStorage);
                combo.Items.Add(RapidStorageType.GlobalOrLocal);
                combo.Items.Add(RapidStorageType.Local);
                combo.Items.Add(RapidStorageType.Global);
            }
            switch (StorageType)
            {
                case RapidStorageType.AutomaticStorage:
                    combo.SelectedIndex = 0;
                    break;
                case RapidStorageType.GlobalOrLocal:
                    combo.SelectedIndex = 1;
                    break;
                case RapidStorageType.Local:
                    combo.SelectedIndex = 2;
                    break;
                case RapidStorageType.Global:
                    combo.SelectedIndex = 3;
                    break;
            }
        }

        /// <summary>
        /// Inverse of SetStorageType; an index with no case, such as -1 when nothing is selected,
        /// falls back to AutomaticStorage.
        /// </summary>
        private RapidStorageType GetSelectedStorageType(ComboBox combo)
        {
            RapidStorageType rapidStorageType = RapidStorageType.AutomaticStorage;
            switch (combo.SelectedIndex)
            {

                case 0:
                    rapidStorageType = RapidStorageType.AutomaticStorage;
                    break;
                case 1:
                    rapidStorageType = RapidStorageType.GlobalOrLocal;
                    break;
                case 2:
                    rapidStorageType = RapidStorageType.Local;
                    break;
                case 3:
                    rapidStorageType = RapidStorageType.Global;
                    break;
            }
            return rapidStorageType;
        }

        // GUI code
        /////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Handles the ObjectRemoved event of the selection.
        /// </summary>
        /// <param name = "sender">The source of the event.</param>
        /// <param name = "e">The <see cref = "DRAVEVIO.Robotics.RobotStudio.SelectionEventArgs"/> instance containing the event data.</param>
        private void SelectedObjects_ObjectRemoved(object sender, DRAVEVIO.Robotics.RobotStudio.SelectionEventArgs e)
        {
            // Removing an object can leave an empty selection, which sends Refresh to its
            // placeholder branch.
            this.Refresh();
        }

        /// <summary>
        /// Handles the ObjectAdded event of the selection.
        /// </summary>
        /// <param name = "sender">The source of the event.</param>
        /// <param name = "e">The <see cref = "DRAVEVIO.Robotics.RobotStudio.SelectionEventArgs"/> instance containing the event data.</param>
        private void SelectedObjects_ObjectAdded(object sender, DRAVEVIO.Robotics.RobotStudio.SelectionEventArgs e)
        {
            this.Refresh();
        }

        private void m_ModuleNameProp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Edit mode writes changed properties back to the selected declaration. Create mode adds a
        /// new declaration, copied from the selected one or built from the template of the selected
        /// type. An invalid name in create mode makes the handler return without any message.
        /// </summary>
        private void m_CreateApply_Click(object sender, RoutedEventArgs e)
        {
            if (ShowProperties)
            {
                if (_SelectedGenericData != null)
                {
                    RsTask Task = _SelectedGenericData.GetInternalParentOfType<RsTask>();
                    string ModuleName = string.Empty;
                    SyncToModuleSetting syncToModuleSetting = GetSelectedSyncModuleSetting(m_ModuleNameProp, out ModuleName);
                    RapidStorageType StorageType = GetSelectedStorageType(m_StorageTypeProp);
                    // The current sync setting is read fresh from the declaration so the
                    // comparison below sees its real state rather than what the form showed.
                    SyncToModuleSetting Setting = this._SelectedGenericData.GetSyncToModuleSetting();
                    // if any changes - update object
                    if (syncToModuleSetting != Setting ||
                        ModuleName != this._SelectedGenericData.ModuleName ||
                        StorageType != this._SelectedGenericData.StorageType)
                    {
                        // update properties with undo so user can move back and forward in Undo/Redo stack.
                        ArcHelperFunctions.WithUndo("Updated: " + _SelectedGenericData.DataType, () =>
                        {
                            UpdateGenericDataProperties(_SelectedGenericData, syncToModuleSetting, ModuleName, StorageType);
                        });
                        // notify tree view that data has updated - new content in _SelectedGenericData
                        NodeGenericDataRoot.Instance.RefreshTreeNode(Task, _SelectedGenericData.DataType);
                    }
                }
            }
            else
            {
                // Create a New Generic Data
                if (_SelectedGenericData != null)
                {
                    RsTask Task = _SelectedGenericData.GetInternalParentOfType<RsTask>();
                    string GenericDataDeclarationName = m_NewName.Text;
                    // The name is checked again here because the mouse-leave check only runs when
                    // the pointer leaves the name box and may be stale.
                    if (Task.IsValidRapidNameInTaskScope(GenericDataDeclarationName))
                    {
                        string ModuleName = string.Empty;
                        SyncToModuleSetting syncToModuleSetting = GetSelectedSyncModuleSetting(m_NewModuleNameProp, out ModuleName);

                        RsGenericDataDeclaration GenericDataDeclaration = null;
                        // The copy keeps the source's dimensions, data type and initial
                        // expression; module, sync setting and storage come from the form.
                        int[] DimArray = _SelectedGenericData.GetDimensions();
                        if (DimArray.Length > 0)
                        {
                            GenericDataDeclaration = new RsGenericDataDeclaration(GenericDataDeclarationName, _SelectedGenericData.DataType, DimArray);
                        }
                        else
                        {
                            GenericDataDeclaration = new RsGenericDataDeclaration(GenericDataDeclarationName, _SelectedGenericData.DataType);
                        }
                        GenericDataDeclaration.SetSyncToModuleSetting(syncToModuleSetting);
                        GenericDataDeclaration.StorageType = GetSelectedStorageType(m_NewStorageTypeProp);
                        GenericDataDeclaration.InitialExpression = _SelectedGenericData.InitialExpression; // Use initial expression from the existing Generic Data
                        GenericDataDeclaration.ModuleName = ModuleName;
                        // update project with new generic data, with undo so user can move back and forward in Undo/Redo stack.
                        ArcHelperFunctions.WithUndo("Created: " + _SelectedGenericData.DataType + "  " + GenericDataDeclarationName, () =>
                        {
                            Task.DataDeclarations.Add(GenericDataDeclaration);
                        });

                        // Called with the name that was just added, so when that name is now taken
                        // the box shows a fresh proposal for the next create.
                        m_NewName.Text = GetNewDataName(Task, GenericDataDeclarationName, "default");

                        NodeGenericDataRoot.Instance.RefreshTreeNode(Task, _SelectedGenericData.DataType);
                    }
                }
                else
                {
                    if (_SelectedGenericDataType != null)
                    {
                        RsTask Task = _SelectedGenericDataType.GetInternalParentOfType<RsTask>();
                        string GenericDataDeclarationName = m_NewName.Text;
                        if (!Task.IsValidRapidNameInTaskScope(GenericDataDeclarationName))
                            return;

                        PpGenericDataTemplateCollection GenericDataCollection = ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName);
                        PpGenericDataTemplate template = GenericDataCollection.GetGenDataByDataType(_SelectedGenericDataType.Name);

                        string ModuleName = string.Empty;
                        SyncToModuleSetting syncToModuleSetting = GetSelectedSyncModuleSetting(m_NewModuleNameProp, out ModuleName);

                        RsGenericDataDeclaration GenericDataDeclaration = null;
                        // Template-based data is always created without dimensions, so the
                        // undimensioned constructor below is the one that runs.
                        int[] DimArray = new int[0];
                        if (DimArray.Length > 0)
                        {
                            GenericDataDeclaration = new RsGenericDataDeclaration(GenericDataDeclarationName, template.DataType, DimArray);
                        }
                        else
                        {
                            GenericDataDeclaration = new RsGenericDataDeclaration(GenericDataDeclarationName, template.DataType);
                        }
                        GenericDataDeclaration.SetSyncToModuleSetting(syncToModuleSetting);
                        GenericDataDeclaration.StorageType = GetSelectedStorageType(m_NewStorageTypeProp);
                        GenericDataDeclaration.InitialExpression = template.Expression; // Use initial expression from the template
                        GenericDataDeclaration.ModuleName = ModuleName;
                        // update project with new generic data, with undo so user can move back and forward in Undo/Redo stack.
                        ArcHelperFunctions.WithUndo("Created: " + template.DataType + "  " + GenericDataDeclarationName, () =>
                        {
                            Task.DataDeclarations.Add(GenericDataDeclaration);
                        });

                        // As in the copy branch, the name box is refilled so repeated clicks can
                        // create further objects.
                        m_NewName.Text = GetNewDataName(Task, GenericDataDeclarationName, "default");

                        NodeGenericDataRoot.Instance.RefreshTreeNode(Task, template.DataType);
                    }
                }
            }
        }


        /// <summary>
        /// Applies the three editable properties in the order sync setting, module name, storage
        /// type; the caller runs this inside an undo step.
        /// </summary>
        private void UpdateGenericDataProperties(RsGenericDataDeclaration GenericDataDeclaration, SyncToModuleSetting SyncToModuleSetting, string ModuleName, RapidStorageType StorageType)
        {
            GenericDataDeclaration.SetSyncToModuleSetting(SyncToModuleSetting);
            GenericDataDeclaration.ModuleName = ModuleName;
            GenericDataDeclaration.StorageType = StorageType;
        }


        private void m_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through the UI manager, which hosts this control in its right-side tool
            // window.
            UIManager.Instance.CloseRightTWControl();
        }

        /// <summary>
        /// Enables the button only for a name the task accepts. This runs only when an existing
        /// declaration is selected, so in the template case the button keeps its current state.
        /// </summary>
        private void m_NewName_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_SelectedGenericData != null)
            {
                RsTask Task = _SelectedGenericData.GetInternalParentOfType<RsTask>();
                string GenericDataDeclarationName = m_NewName.Text;
                if (Task.IsValidRapidNameInTaskScope(GenericDataDeclarationName))
                {
                    m_CreateApply.IsEnabled = true;
                }
                else
                {
                    m_CreateApply.IsEnabled = false;
                }
            }
        }

        // Split Name in two parts -> Name + Number e.g. mlColor12 -> mlColor and 12
        private int SplitObjectNameIntoNameAndNumber(string DefaultName, string objectName, out string name)
        {
            char UnderScore = '_';
            int number = 0;
            name = string.Empty;

            int length = objectName.Length;

            // step 1 - extract digits in the back
            if (length > 0)
            {
                int index = length - 1;
                char search = objectName[index];
                int shift = 1;
                // po holds the place value of the next digit, 10 to the power of the digits
                // already read: 1 for the last digit, then 10, then 100.
                int po = 1;
                while (index >= 0 && search >= '0' && search <= '9')
                {
                    number = number + po * (search - '0');
                    po = (int)Math.Pow(10, shift);
                    ++shift;
                    --index;
                    // The guard stops objectName[-1] from being read once every character has
                    // turned out to be a digit.
                    if (index >= 0)
                    {
                        search = objectName[index];
                    }
                }
                // step 2 - extract the name
                if (index >= 0)
                {
                    // index now points at the last non-digit character, so index + 1 is the length
                    // of the name part.
                    name = objectName.Substring(0, index + 1);
                }
                else
                {
                    name = DefaultName;
                    name += UnderScore.ToString();
               }
            }
            else
            {
                name = DefaultName;
                name += UnderScore.ToString();
            }
            return number; // finally, return the result
        }

        /////////////////////////////////////////////////////////////////////////////////////////////
    }
}
