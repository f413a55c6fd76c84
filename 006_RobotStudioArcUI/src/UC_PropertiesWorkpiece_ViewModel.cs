/*
 * Backs a workpiece properties panel for arc welding. It collects the markup parts under a
 * selected graphic component group and measures their wire lengths. It draws a preview weld path
 * with Start and End text and labels, computes cycle time and overall length, saves weld and
 * sequence settings as a "WeldParamInfo" attribute, and exports them to CSV. The order of
 * MarkupDetails drives the path build, which fills LstMarkupDistances; the time and length totals
 * then read that list. Snapshot fields taken at load or save decide whether Apply is enabled, and
 * DeactivateControl must run on close to detach the event handlers.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using Cursor = System.Windows.Input.Cursor;
using MessageBox = System.Windows.MessageBox;
using RibbonImages = DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.RibbonImages;
using Size = System.Drawing.Size;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Each property setter calls the inherited NotifyPropertyChanged with the property name as a
    /// literal string, so renaming a property also means changing that string.
    /// </summary>
    public class UCPropertiesWorkpieceViewModel : ViewBase
    {
        /// <summary>
        /// SelectedGC must be set before Initialize because InitializeValues reads its parent.
        /// SubscribeEvents runs after Initialize because it attaches to the MarkupDetails items and
        /// WeldingParameters that Initialize creates; subscribing earlier would attach to objects
        /// that are then replaced.
        /// </summary>
        public UCPropertiesWorkpieceViewModel(GraphicComponentGroup selectedGc)
        {
            SelectedGC = selectedGc;
            Initialize();
            SubscribeEvents();
        }

        #region variables

        /// <summary>
        /// Unrounded running total in millimetres: GetBodyMarkupLength scales edge lengths by 1000
        /// before adding them here, and the getter rounds on read.
        /// </summary>
        private double _markUpLength;

        private GraphicComponentGroup _selectedGc;
        /// <summary>
        /// Ordered markup parts; this order is the weld sequence used by BuildPathNSymbol and is
        /// changed by MoveUp, MoveDown and Reverse.
        /// </summary>
        private ObservableCollection<MarkupPair> markupDetails = new ObservableCollection<MarkupPair>();
        /// <summary>
        /// Snapshot of each markup's UIWeldSpeed text, taken at the last load or save and compared
        /// by position in ValidateMarkUpWeldSpeeds.
        /// </summary>
        private ObservableCollection<string> _tempMarkupDetails = new ObservableCollection<string>();
        /// <summary>
        /// Travel distances of the join wires between consecutive markups. BuildPathNSymbol appends
        /// them and ResetGraphics clears them; time and length scale them by 1000.
        /// </summary>
        private List<double> lstMarkupDistances = new List<double>();
        private PathGeneratorArcPP _pathGenerator = new PathGeneratorArcPP();
        private ArcController _selectedArcController;
        /// <summary>
        /// Caches a generated display name per wire unique id so a wire keeps its name across
        /// rebuilds; together with _nextEdgeNumber, numbering keeps counting up when another group
        /// is loaded.
        /// </summary>
        private Dictionary<string, string> _edgeNames = new Dictionary<string, string>();
        private int _nextEdgeNumber = 1;

        private RsPathProcedure _pathProcedure;
        private double _selectedSpeed;

        /// <summary>
        /// Edge display name mapped to wire unique id, rebuilt on every path build for the edge
        /// list shown in the UI.
        /// </summary>
        private Dictionary<string, string> _edges = new Dictionary<string, string>();
        /// <summary>
        /// Start and End text graphics drawn in the 3D view; kept so ClearTemporaryGraphics can
        /// delete them before the next build.
        /// </summary>
        private readonly List<TemporaryGraphic> _temporaryGraphics = new List<TemporaryGraphic>();
        private ObservableCollection<MarkupPair> _selectedMarkups = new ObservableCollection<MarkupPair>();
        private ImageSource _image;
        private WeldParameters _weldParameters;
        private SequenceParameters _sequenceParameters;
        private double _cycleTime;
        /// <summary>
        /// GCG when the selected group sits directly under the station, otherwise MarkupGCG; this
        /// decides where attributes are read from and written to.
        /// </summary>
        private GCGType _selectedGcgType;
        /// <summary>
        /// Top-level group under the station that owns the selection; the WeldParamInfo attribute
        /// is kept on it when a nested markup group is selected.
        /// </summary>
        private GraphicComponentGroup _workpiece;
        private MarkupPair _selectedSequenceItem;

        /// <summary>
        /// These five strings hold the UI text of the welding parameters as last loaded or saved;
        /// ValidateApply compares the live values against them.
        /// </summary>
        private string _tempTransportSpeed = string.Empty;

        private string _tempWireSize = string.Empty;

        private string _tempEfficiency = string.Empty;

        private string _tempStartTime = string.Empty;

        private string _tempEndTime = string.Empty;

        public TempWireList TempWireList;

        /// <summary>
        /// These four flags record reorder, reverse and corner actions since the last save so Apply
        /// is enabled even when no text field changed; Reset clears them.
        /// </summary>
        private bool _isMoveUpPressed = false;

        private bool _isMoveDownPressed = false;

        private bool _isReversePressed = false;

        private bool _isCornercheckPressed = false;

        #endregion variables

        #region properties

        public GraphicComponentGroup SelectedGC
        {
            get => _selectedGc;
            set
            {
                _selectedGc = value;
                NotifyPropertyChanged("SelectedGC");
            }
        }

        public WeldParameters WeldingParameters
        {
            get => _weldParameters;
            set
            {
                _weldParameters = value;
                NotifyPropertyChanged("WeldingParameters");
            }
        }

        public SequenceParameters SequenceParameters
        {
            get => _sequenceParameters;
            set
            {
                _sequenceParameters = value;
                NotifyPropertyChanged("SequenceParameters");
            }
        }

        /// <summary>
        /// Rounds to one decimal on read, e.g. a stored 123.456 reads as 123.5. Because += goes
        /// through this getter, each accumulation step starts from the rounded running total.
        /// </summary>
        public double OverallMarkUpLength
        {
            get => System.Math.Round(_markUpLength, 1);
            set
            {
                _markUpLength = value;
                NotifyPropertyChanged("OverallMarkUpLength");
            }
        }

        public ObservableCollection<MarkupPair> MarkupDetails
        {
            get => markupDetails;
            set
            {
                markupDetails = value;
                NotifyPropertyChanged("MarkupDetails");
            }
        }

        public ObservableCollection<MarkupPair> SelectedMarkups
        {
            get => _selectedMarkups;
            set
            {
                _selectedMarkups = value;
                NotifyPropertyChanged("SelectedMarkups");
            }
        }

        public List<double> LstMarkupDistances
        {
            get => lstMarkupDistances;
            set
            {
                lstMarkupDistances = value;
                NotifyPropertyChanged("LstMarkupDistances");
            }
        }

        /// <summary>
        /// Rounded to one decimal on read, like OverallMarkUpLength.
        /// </summary>
        public double CycleTime
        {
            get => System.Math.Round(_cycleTime, 1);
            set
            {
                _cycleTime = value;
                NotifyPropertyChanged("CycleTime");
            }
        }

        public ArcController SelectedArcController
        {
            get => _selectedArcController;
            set
            {
                _selectedArcController = value;
                NotifyPropertyChanged("SelectedArcController");
            }
        }

        public RsPathProcedure PathProcedure
        {
            get => _pathProcedure;
            set
            {
                _pathProcedure = value;
                NotifyPropertyChanged("PathProcedure");
            }
        }


        /// <summary>
        /// Setter raises no change notification; the value is only assigned in InitializeValues
        /// before binding reads it.
        /// </summary>
        public ImageSource Image
        {
            get => _image;
            set => _image = value;
        }

        public Dictionary<string, string> Edges
        {
            get => _edges;
            set
            {
                _edges = value;
                NotifyPropertyChanged("Edges");
            }
        }

        public MarkupPair SelectedSequenceItem
        {
            get { return _selectedSequenceItem; }
            set
            {
                _selectedSequenceItem = value;
                NotifyPropertyChanged("SelectedSequenceItem");
            }
        }

        #endregion properties

        #region private methods

        /// <summary>
        /// CanExecute predicate of ApplyCommand. It returns false when any markup speed or welding
        /// field is blank. It also returns false when every value matches its snapshot and no
        /// reorder, reverse or corner action is pending. Any other state returns true.
        /// </summary>
        private bool ValidateApply()
        {
            if (MarkupDetails.Any(x => string.IsNullOrEmpty(x.UIWeldSpeed)) ||
                string.IsNullOrEmpty(WeldingParameters.UITransportSpeed) ||
                string.IsNullOrEmpty(WeldingParameters.UIEfficiency) ||
                string.IsNullOrEmpty(WeldingParameters.UIStartTime) ||
                string.IsNullOrEmpty(WeldingParameters.UIEndTime) ||
                string.IsNullOrEmpty(WeldingParameters.UIWireSize)) return false;
            if (ValidateMarkUpWeldSpeeds() &&
                WeldingParameters.UITransportSpeed == _tempTransportSpeed &&
                WeldingParameters.UIEfficiency== _tempEfficiency &&
                WeldingParameters.UIStartTime == _tempStartTime &&
                WeldingParameters.UIEndTime == _tempEndTime &&
                WeldingParameters.UIWireSize == _tempWireSize &&
                !_isReversePressed && !_isMoveUpPressed && !_isMoveDownPressed && !_isCornercheckPressed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares live speeds with the snapshot position by position and returns true only when
        /// all snapshot entries match. An empty snapshot returns false, so ValidateApply then
        /// treats the speeds as changed. A reordered list compares different items at each index.
        /// </summary>
        private bool ValidateMarkUpWeldSpeeds()
        {
            var speedEqaulFlag = false;
            for (int i = 0; i < _tempMarkupDetails.Count; i++)
            {
                if (MarkupDetails[i].UIWeldSpeed == _tempMarkupDetails[i])
                {
                    speedEqaulFlag = true;
                }
                else
                {
                    speedEqaulFlag = false;
                    break;
                }
            }
            return speedEqaulFlag;
        }

        /// <summary>
        /// Marks a corner change and rebuilds the preview; BuildPathNSymbol reads
        /// SequenceParameters.IsCornerChanged to decide whether to reverse the first markup's path.
        /// Failures are only logged.
        /// </summary>
        private void CornerChanged()
        {
            try
            {
                _isCornercheckPressed = true;
                CreateTemporaryPath();
                UpdateCycleTimeAndLength();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
            
        }

        /// <summary>
        /// Assigning a new reversed collection, rather than reordering in place, raises the
        /// MarkupDetails change notification; the items are the same objects, so their event
        /// subscriptions stay valid.
        /// </summary>
        private void ReverseCheckedChanged(object obj)
        {
            _isReversePressed = true;
            MarkupDetails = new ObservableCollection<MarkupPair>(MarkupDetails.Reverse());
            CreateTemporaryPath();
            UpdateCycleTimeAndLength();
        }

        /// <summary>
        /// Clears only the generator preview and edge names; unlike ResetGraphics it leaves the
        /// distances and text graphics in place.
        /// </summary>
        private void UpdateEdgeList()
        {
            _pathGenerator.ClearPreview();
            Edges.Clear();
        }

        /// <summary>
        /// Draws the Start and End text only when the generator has both a first and a last
        /// segment, at the start point of the first and the end point of the last.
        /// </summary>
        private void AddStartAndEndSymnol()
        {
            if (_pathGenerator?.FirstSegment != null)
            {
                if (_pathGenerator?.LastSegment != null)
                {
                    CreateSymbol(_pathGenerator.FirstSegment.GlobalNominalStartPoint, "Start");
                    CreateSymbol(_pathGenerator.LastSegment.GlobalNominalEndPoint, "End");
                }
            }
        }

        /// <summary>
        /// Draws the text through the shared temporary graphic collection and keeps the returned
        /// graphic so ClearTemporaryGraphics can delete it.
        /// </summary>
        private void CreateSymbol(DRAVEVIO.Robotics.Math.Vector3 globalNominalStartPoint, string symbol)
        {
            var tempGraphicCollection = ProcessPac.ProcessPacHelper.GetTemporaryGraphicCollection();
            _temporaryGraphics?.Add(tempGraphicCollection.DrawText(globalNominalStartPoint, symbol));
        }

        /// <summary>
        /// Order matters. InitializeValues creates fresh collections and finds the workpiece.
        /// CalculateMarkupLength fills MarkupDetails, and RestoreFromAttributes then merges stored
        /// speeds and order into it. BuildPathNSymbol uses that final order to fill
        /// LstMarkupDistances, which UpdateCycleTimeAndLength needs.
        /// </summary>
        private void Initialize()
        {
            InitializeValues();
            CalculateMarkupLength();
            RestoreFromAttributes();
            BuildPathNSymbol();
            UpdateCycleTimeAndLength();
        }

        /// <summary>
        /// Per-item handlers attach only to the items in MarkupDetails at call time, so any code
        /// that swaps in different items must unsubscribe first and subscribe afterwards, as
        /// ResetValues and SelectedObjects_ObjectAdded do.
        /// </summary>
        private void SubscribeEvents()
        {
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
            foreach (var mp in MarkupDetails)
            {
                mp.MarkupPairModified += Mp_MarkupPairModified;
                mp.ShowLabelModified += Mp_ShowLabelModified;
            }

            WeldingParameters.WeldingParamModified += WeldingParameters_Modified;
            SelectedMarkups.CollectionChanged += SelectedMarkup_CollectionChanged;
        }

        /// <summary>
        /// Rebuilds labels from scratch on every change: all labels are removed, then one is added
        /// for each selected markup whose unique id still resolves to a station object.
        /// </summary>
        private void SelectedMarkup_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ShowLabelManager.Instance.RemoveAllLabel();
            foreach (var markup in SelectedMarkups)
            {
                var objMarkup = StationHelper.GetObjectFromUniqueId(markup.UniqueID)?.FirstOrDefault();
                if (objMarkup != null)
                    ShowLabelManager.Instance.AddLabel(objMarkup);
            }
        }

        /// <summary>
        /// Adds or removes the label of the one markup whose IsShowLabel changed; markups that no
        /// longer resolve are ignored.
        /// </summary>
        private void Mp_ShowLabelModified(object sender, EventArgs e)
        {
            var source = sender as MarkupPair;
            var obj = StationHelper.GetObjectFromUniqueId(source?.UniqueID)?.FirstOrDefault();
            if (obj != null)
            {
                if (source != null && source.IsShowLabel)
                {
                    ShowLabelManager.Instance.AddLabel(obj);
                }
                else
                    ShowLabelManager.Instance.RemoveLabel(obj);
            }
        }

        private void UnSubscribeEvents()
        {
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
            ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
            foreach (var mp in MarkupDetails)
            {
                mp.MarkupPairModified -= Mp_MarkupPairModified;
                mp.ShowLabelModified -= Mp_ShowLabelModified;
            }

            WeldingParameters.WeldingParamModified -= WeldingParameters_Modified;
            SelectedMarkups.CollectionChanged -= SelectedMarkup_CollectionChanged;
        }

        /// <summary>
        /// Public teardown. Selection and ProjectObject events are static sources, so without this
        /// call their handlers keep this view model reachable and still reacting. It also deletes
        /// the preview graphics, the temporary wire list and the labels.
        /// </summary>
        public void DeactivateControl()
        {
            UnSubscribeEvents();
            ResetGraphics();
            RemoveTempWire();
            RemoveLabels();
        }

        private void RemoveLabels()
        {
            foreach (var pair in MarkupDetails)
            {
                var obj = StationHelper.GetObjectFromUniqueId(pair.UniqueID)?.FirstOrDefault();
                ShowLabelManager.Instance.RemoveLabel(obj);
            }
        }

        /// <summary>
        /// Any welding parameter edit recomputes time and length without rebuilding the path.
        /// </summary>
        private void WeldingParameters_Modified(object source, EventArgs args)
        {
            UpdateCycleTimeAndLength();
        }

        private void Mp_MarkupPairModified(object source, EventArgs args)
        {
            UpdateCycleTimeAndLength();            
        }

        /// <summary>
        /// Only a Moved change of the selected group itself triggers a rebuild; time and length are
        /// not recomputed here.
        /// </summary>
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (e.ChangeType == ProjectObjectChangeType.Moved)
            {
                var changedObject = e.ChangedObject;
                if (changedObject != null && changedObject.UniqueId == SelectedGC.UniqueId)
                {
                    CreateTemporaryPath();
                }
            }
        }

        private void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
        }

        /// <summary>
        /// Switches to a new workpiece only when exactly one graphic component is selected and its
        /// TypeDisplayName is "Group". Old graphics and handlers are torn down before MarkupDetails
        /// is replaced, then the full Initialize and SubscribeEvents sequence runs for the new
        /// group.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {            
            var selectedGCList = Selection.SelectedObjects.OfType<GraphicComponent>().ToList();
            if (selectedGCList.Count == 1)
            {
                if (selectedGCList.FirstOrDefault()?.TypeDisplayName == "Group")
                {
                    ResetGraphics();
                    RemoveTempWire();
                    UnSubscribeEvents();
                    MarkupDetails = new ObservableCollection<MarkupPair>();
                    SelectedGC = selectedGCList.FirstOrDefault() as GraphicComponentGroup;
                    Initialize();
                    SubscribeEvents();
                }
            }
        }

        /// <summary>
        /// Walks MarkupDetails in order, resolving each markup's Part and appending its wires; only
        /// wires added for the current markup are processed. Wires of the first markup go straight
        /// to the generator, and the generator is reversed after each one if the corner option is
        /// set. When j is above zero and the count check holds, a join wire is built between the
        /// wire's start and end segments and its travel distance recorded; then the wire is
        /// appended via the end segment, or the start segment if that returns null.
        /// </summary>
        private void BuildPathNSymbol()
        {
            // Wait cursor is restored after the try block; because the catch swallows exceptions,
            // the restore is reached on failure too.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                List<Wire> lstWire = new List<Wire>();
                for (var j = 0; j < MarkupDetails.Count; j++)
                {
                    var part = StationHelper.GetObjectFromUniqueId(MarkupDetails[j].UniqueID)?.FirstOrDefault() as Part;                    
                    var firstNewWire = lstWire.Count;
                    AddWireCollection(part, ref lstWire);
                    foreach (var wire in lstWire.Skip(firstNewWire))
                    {
                        if (wire != null)
                        {                           
                            var edge = GetEdgeName(wire);
                            if (j > 0 && lstWire.Count > j - 1)
                            {                                
                                var startSegment = _pathGenerator.GetStartSegment(wire, edge);
                                var endSegment = _pathGenerator.GetEndSegment(wire, edge);
                                // Skipping here also skips AddToEdgeList, so such a wire gets no
                                // entry in Edges.
                                if (startSegment == null || endSegment == null) continue; 
                                var jointWire = _pathGenerator.CreateWireToJoinEdge(startSegment, endSegment, edge);                                
                                if (jointWire != null)
                                {                                    
                                    // Join wires are named by markup index and edge, e.g.
                                    // "Join2_W5" for markup 2 and edge W5.
                                    HandleWire(jointWire, "Join" + j + "_" + edge);
                                    LstMarkupDistances.Add(_pathGenerator.GetTravelDistance(startSegment, endSegment));
                                }                                    
                                if (_pathGenerator.AddWireEdge(wire, endSegment, edge) == null)
                                    _pathGenerator.AddWireEdge(wire, startSegment, edge);
                            }
                            else
                            {                                
                                HandleWire(wire, edge);
                                if (SequenceParameters.IsCornerChanged)
                                    _pathGenerator.Reverse();
                            }
                            AddToEdgeList(edge, wire.UniqueId);
                        }                        
                    }                    
                }
                UpdateGraphics();                
                // All labels are cleared and one is added for every markup, so label state
                // reflects the full list after each build.
                ShowLabelManager.Instance.RemoveAllLabel();
                foreach (var pair in MarkupDetails)
                {
                    var obj = StationHelper.GetObjectFromUniqueId(pair.UniqueID)?.FirstOrDefault();
                    ShowLabelManager.Instance.AddLabel(obj, new LabelSpec());
                }
            }
            catch (Exception ex)
            {
                // On any failure the partial preview and text graphics are removed so no
                // half-built path stays visible.
                ClearTemporaryGraphics();
                _pathGenerator.ClearPreview();
                ApplicationLogger.LogException(ex);
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Moves the given markup one place later, e.g. with three items the one at index 1 is
        /// removed and reinserted at index 2. At the last index the method returns before
        /// rebuilding. SelectedSequenceItem is set last so the moved item stays selected after the
        /// rebuild.
        /// </summary>
        private void MoveDown(object obj)
        {
            _isMoveDownPressed = true;
            var mp = obj as MarkupPair;
            var pair = MarkupDetails?.FirstOrDefault(x => mp != null && x.UniqueID == mp.UniqueID);
            if (pair != null)
            {
                var index = MarkupDetails.IndexOf(pair);
                if (index >= MarkupDetails.Count - 1)
                    return;
                MarkupDetails.RemoveAt(index);
                MarkupDetails.Insert(index + 1, pair);
            }
            CreateTemporaryPath();
            UpdateCycleTimeAndLength();
            SelectedSequenceItem = mp;
        }

        /// <summary>
        /// Callers must still call UpdateCycleTimeAndLength, since this only redraws the path and
        /// refills LstMarkupDistances.
        /// </summary>
        private void CreateTemporaryPath()
        {
            ResetGraphics();
            BuildPathNSymbol();
        }

        /// <summary>
        /// Everything the build accumulates is cleared here; without clearing LstMarkupDistances,
        /// each rebuild would add the join distances again and inflate time and length.
        /// </summary>
        public void ResetGraphics()
        {
            Edges?.Clear();
            _pathGenerator.Clear();
            _pathGenerator.GetMatrices().Clear();
            LstMarkupDistances.Clear();
            ClearTemporaryGraphics();
        }

        /// <summary>
        /// Mirror of MoveDown: moves the markup one place earlier and returns without rebuilding
        /// when it is already first.
        /// </summary>
        private void MoveUp(object obj)
        {
            _isMoveUpPressed = true;
            var mp = obj as MarkupPair;
            var pair = MarkupDetails?.FirstOrDefault(x => mp != null && x.UniqueID == mp.UniqueID);
            if (pair != null)  { 
                var index = MarkupDetails.IndexOf(pair);
                if (index <= 0)
                    return;
                MarkupDetails.RemoveAt(index);
                MarkupDetails.Insert(index - 1, pair);
            }
            CreateTemporaryPath();
            UpdateCycleTimeAndLength();
            SelectedSequenceItem = mp;
        }

        /// <summary>
        /// Both totals read LstMarkupDistances, so this must run after the path build has filled
        /// it.
        /// </summary>
        private void UpdateCycleTimeAndLength()
        {
            CycleTime = CalculateTimeFromSpeed();
            CalculateOverallLength();
        }

        /// <summary>
        /// Discards unapplied edits. Flags are cleared and parameters reloaded from the stored
        /// attribute, which replaces MarkupDetails and WeldingParameters; handlers are detached
        /// before and reattached after, then the preview and totals are rebuilt.
        /// </summary>
        private void ResetValues()
        {
            UnSubscribeEvents();
            Reset();
            RestoreFromAttributes();
            SubscribeEvents();
            CreateTemporaryPath();
            UpdateCycleTimeAndLength();
        }

        private void Reset()
        {
            _isCornercheckPressed = false;
            _isMoveDownPressed = false;
            _isMoveUpPressed = false;
            _isReversePressed = false;
        }

        /// <summary>
        /// Sums markup lengths plus join distances scaled by 1000. For example, markups of 120.0
        /// and 80.5 with one join of 0.05 give 120.0 + 80.5 + 50 = 250.5.
        /// </summary>
        private void CalculateOverallLength()
        {
            OverallMarkUpLength = 0;

            foreach (var pair in MarkupDetails)
            {
                OverallMarkUpLength += pair.MarkupLength;
            }

            foreach (var markupDistance in LstMarkupDistances)
            {
                OverallMarkUpLength += markupDistance * 1000;
            }
        }

        private void ClearTemporaryGraphics()
        {
            foreach (var tempGraphic in _temporaryGraphics)
            {
                tempGraphic.Delete();
            }
            _temporaryGraphics.Clear();
        }

        /// <summary>
        /// Also nulls the public field, so later readers must allow for null.
        /// </summary>
        private void RemoveTempWire()
        {
            TempWireList?.Clear();
            TempWireList = null;
        }

        private void UpdateGraphics()
        {
            RefreshCollection();
            _pathGenerator.UpdateGraphics();
            AddStartAndEndSymnol();
        }

        /// <summary>
        /// Queued through the dispatcher so the edge list view refresh runs on the UI thread after
        /// the current work, whatever thread built the path.
        /// </summary>
        private void RefreshCollection()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CollectionViewSource.GetDefaultView(Edges)?.Refresh();
            }));
        }

        /// <summary>
        /// Ignores null wires, such as a failed join.
        /// </summary>
        private void HandleWire(Wire wire, string wirePrefix)
        {
            if (wire == null) return;
            _pathGenerator.AddWireEdge(wire, wirePrefix);
        }
        /// <summary>
        /// The first unique id stored for a name is kept; later wires with the same name are not
        /// added.
        /// </summary>
        private void AddToEdgeList(string name, string uniqueId)
        {
            if (!Edges.ContainsKey(name))
                Edges.Add(name, uniqueId);
        }

        /// <summary>
        /// Names are generated once per wire unique id from a running counter: the first new wire
        /// becomes "W1", or "W1 (From Curve)" when its parent is a Body, and the next one "W2".
        /// Cached names are returned unchanged on later builds.
        /// </summary>
        private string GetEdgeName(Wire wire)
        {
            string wireName;
            if (!_edgeNames.TryGetValue(wire.UniqueId, out wireName))
            {
                if (wire.Parent is Body)
                {
                    wireName = string.Format("{0}{1} ({2})", "W", _nextEdgeNumber,
                    "From Curve");
                }
                else
                {
                    wireName = string.Format("{0}{1}", "W", _nextEdgeNumber);
                }
                _edgeNames.Add(wire.UniqueId, wireName);
                _nextEdgeNumber++;
            }

            return wireName;
        }

        /// <summary>
        /// Appends every wire of every body of the part, in body order.
        /// </summary>
        private void AddWireCollection(Part part, ref List<Wire> wireCollection)
        {
            foreach (var item in part.Bodies)
            {
                foreach (var body in ((Body)item).Wires)
                {
                    wireCollection.Add(body);                    
                }
            }           
        }

        /// <summary>
        /// A cancelled dialog ends the export with nothing written. Write failures of either
        /// exception type are logged through the same error log and not rethrown.
        /// </summary>
        private void ExportWeldData()
        {
            var save = new SaveFileDialog
            {
                Filter = "Comma Separated Values (*.csv)|*.csv",
                RestoreDirectory = false
            };

            if (save.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                var csvContent = new StringBuilder();
                csvContent = BuildWeldParam(ref csvContent);
                // only export as CSV file
                var destinationFilePath = save.FileName;
                File.WriteAllText(destinationFilePath, csvContent.ToString());
                Helper.OutputLog(LogMessageSeverity.Information, ResManager.GetString("EXPORT_MESSAGE") + destinationFilePath);

            }
            catch (IOException ex)
            {
                Helper.ErrorLog(ex);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Layout: a blank line, a parameter table with units, a blank line, the workpiece name, a
        /// blank line, then one row per markup in the current sequence order. The numeric
        /// properties are written, not the UI text fields.
        /// </summary>
        private StringBuilder BuildWeldParam(ref StringBuilder csvContent)
        {
            csvContent.AppendLine();

            csvContent.AppendLine("Parameters" + "," + "Values" + "," + "Unit");
            csvContent.AppendLine(WeldParamType.TransportSpeed + "," + WeldingParameters.TransportSpeed + "," + "mm/s");
            csvContent.AppendLine(WeldParamType.WireSize + "," + WeldingParameters.WireSize + "," + "m");
            csvContent.AppendLine(WeldParamType.Efficiency + "," + WeldingParameters.Efficiency + "," + "%");
            csvContent.AppendLine(WeldParamType.StartTime + "," + WeldingParameters.StartTime + "," + "s");
            csvContent.AppendLine(WeldParamType.EndTime + "," + WeldingParameters.EndTime + "," + "s");

            csvContent.AppendLine();
            csvContent.AppendLine("Workpiece" + "," + SelectedGC.DisplayName);
            csvContent.AppendLine();

            csvContent.AppendLine("Name" + "," + "Length(mm)" + "," + "Process Speed(mm/s)" + "," + "Segment Count");

            foreach (var pairs in MarkupDetails)
            {
                csvContent.AppendLine(pairs.Name + "," + pairs.MarkupLength + "," + pairs.WeldSpeed
                    + "," + pairs.SegmentCount);
            }

            return csvContent;
        }

        /// <summary>
        /// Converts the ribbon bitmap through its HBitmap into a WPF image source. Fresh parameter
        /// objects and collections are created, so state from a previously loaded group is dropped.
        /// A group directly under the station is its own workpiece; any other parent is treated as
        /// a markup group whose workpiece is found by walking up the tree.
        /// </summary>
        private void InitializeValues()
        {
            Image = Imaging.CreateBitmapSourceFromHBitmap(
                RibbonImages.RsMoveInstructionL.GetHbitmap(),
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromWidthAndHeight(RibbonImages.RsMoveInstructionL.Width, RibbonImages.RsMoveInstructionL.Height));

            SequenceParameters = new SequenceParameters(false);
            WeldingParameters = new WeldParameters();
            TempWireList = new TempWireList();
            MarkupDetails = new ObservableCollection<MarkupPair>();
            _selectedGcgType = GCGType.MarkupGCG;
            if (SelectedGC.Parent is Station)
            {
                _selectedGcgType = GCGType.GCG;
            }
            else if (SelectedGC.Parent is GraphicComponentGroup)
            {
                _selectedGcgType = GCGType.MarkupGCG;
            }

            _workpiece = _selectedGcgType == GCGType.MarkupGCG ? FindWorkpiece(SelectedGC) : SelectedGC;
        }

        /// <summary>
        /// Reads the attribute from the workpiece for a markup group, else from the selected group.
        /// A non-empty attribute loads welding parameters, stored markup settings and order, and
        /// sequence parameters, snapshotting each for ValidateApply. Current markups absent from
        /// the stored list, per Contains, are appended at the end. A present but empty attribute
        /// changes nothing. A missing attribute applies defaults of speed 10 and wire feed 100 and
        /// writes them at once, outside any undo step.
        /// </summary>
        private void RestoreFromAttributes()
        {
            var gcg = StationHelper.GetObjectFromUniqueId(_selectedGcgType == GCGType.MarkupGCG && _workpiece != null ? _workpiece.UniqueId : SelectedGC.UniqueId).FirstOrDefault() as GraphicComponent;

            if (gcg != null && gcg.Attributes.ContainsAttributeKey("WeldParamInfo"))
            {
                var str = gcg.Attributes["WeldParamInfo"].ToString();
                if (!string.IsNullOrEmpty(str))
                {
                    WeldingParameters = WeldParamXmlHelper.ReadFromAttribute(str);
                    SaveWeldParameters(WeldingParameters);
                    var mpDetails = WeldParamXmlHelper.ReadFromAttributeMarkupSpecific(str, MarkupDetails);
                    if (mpDetails != null)
                    {
                        foreach (var markupPair in MarkupDetails)
                        {
                            if (!mpDetails.Contains(markupPair))
                            {
                                mpDetails.Add(markupPair);
                            }
                        }
                    }
                    MarkupDetails = mpDetails;
                    SaveMarkUpsWeldSpeed(MarkupDetails);
                    SequenceParameters = WeldParamXmlHelper.ReadFromAttributeSequenceParameters(str);
                    return;
                }
            }
            else
            {
                SequenceParameters = new SequenceParameters(false);
                WeldingParameters = new WeldParameters();
                foreach (var mp in MarkupDetails)
                {
                    mp.WeldSpeed = 10.0d;
                    mp.UIWeldSpeed = mp.WeldSpeed.ToString();
                    mp.Wirefeed = 100.0d;
                }
                SaveToAttributes();
            }
        }

        /// <summary>
        /// Snapshot of the UI text used by ValidateApply to detect edits.
        /// </summary>
        private void SaveWeldParameters(WeldParameters weldParameters)
        {
            _tempEfficiency =  weldParameters.UIEfficiency;
            _tempEndTime = weldParameters.UIEndTime;
            _tempStartTime = weldParameters.UIStartTime;
            _tempWireSize = weldParameters.UIWireSize;
            _tempTransportSpeed = weldParameters.UITransportSpeed;
        }

        /// <summary>
        /// Replaces the speed snapshot so its positions line up with the current MarkupDetails
        /// order.
        /// </summary>
        private void SaveMarkUpsWeldSpeed(ObservableCollection<MarkupPair> markupPairs)
        {
            _tempMarkupDetails.Clear();
            foreach (var markupPair in markupPairs)
            {
                _tempMarkupDetails.Add(markupPair.UIWeldSpeed);
            }
        }
        
        /// <summary>
        /// Recurses up through parent groups to the group directly under the station; e.g. Station
        /// &gt; A &gt; B &gt; C with C selected returns A. A group whose parent is neither is
        /// returned as is.
        /// </summary>
        private GraphicComponentGroup FindWorkpiece(GraphicComponentGroup selectedGc)
        {
            switch (selectedGc.Parent)
            {
                case Station _:
                    return selectedGc;
                case GraphicComponentGroup _:
                    selectedGc = FindWorkpiece(selectedGc.Parent as GraphicComponentGroup);
                    return selectedGc;
            }
            return selectedGc;
        }

        /// <summary>
        /// Two modes. By default it clears MarkupDetails and the length, then adds a MarkupPair for
        /// each Part child and for Parts one level inside GraphicComponent children, returning an
        /// empty list. With isWorkpieceSelected it walks the whole workpiece into a separate list
        /// without touching MarkupDetails. Entries not currently shown take the speed and wire feed
        /// stored in the attribute. On error it logs and returns an empty list.
        /// </summary>
        private List<MarkupPair> CalculateMarkupLength(bool isWorkpieceSelected = false)
        {
            try
            {
                var tempMarkupList = new List<MarkupPair>();
                
                if (!isWorkpieceSelected)
                {
                    SetDefaultValues();
                    foreach (ProjectObject child in SelectedGC.Children)
                    {
                        switch (child)
                        {
                            // Part is matched before GraphicComponent, so a Part child is measured
                            // directly instead of having its children searched.
                            case Part _:
                                CalculateForPartAndBody(child);
                                break;
                            case GraphicComponent _:
                                CreateMarkupData(child, tempMarkupList);
                                break;
                        }
                    }

                    return tempMarkupList;
                }

                tempMarkupList = new List<MarkupPair>();

                foreach (ProjectObject child in _workpiece.Children)
                {
                    switch (child)
                    {
                        case Part _:
                            CalculateForPartAndBody(child, true, tempMarkupList);
                            break;
                        case GraphicComponent _:
                            tempMarkupList = CreateMarkupData(child, tempMarkupList, true);
                            break;
                    }
                }

                if (_workpiece.Attributes.ContainsAttributeKey("WeldParamInfo"))
                {
                    var strWeldAttribute =_workpiece?.Attributes["WeldParamInfo"].ToString();
                    var previousMarkupDetails = new ObservableCollection<MarkupPair>(tempMarkupList);
                    if (!string.IsNullOrEmpty(strWeldAttribute))
                    {
                        var localMarkupDetails = WeldParamXmlHelper.ReadFromAttributeMarkupSpecific(strWeldAttribute, previousMarkupDetails);
                        foreach (var mp in tempMarkupList)
                        {
                            if (MarkupDetails.All(x=>x.UniqueID != mp.UniqueID))
                            {
                                var matchMarkupPair = localMarkupDetails.FirstOrDefault(x => x.UniqueID == mp.UniqueID);
                                if (matchMarkupPair != null)
                                {
                                    mp.WeldSpeed = matchMarkupPair.WeldSpeed;
                                    mp.Wirefeed = matchMarkupPair.Wirefeed;
                                }
                            }                          
                        }
                    }
                }
                return tempMarkupList;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, "Exception occurred: " + ex.Message);
            }
            return new List<MarkupPair>();
        }

        /// <summary>
        /// Only Parts one level below the component are measured; deeper nesting is not searched.
        /// Returns null in the default mode and the filled list in workpiece mode.
        /// </summary>
        private List<MarkupPair> CreateMarkupData(ProjectObject child, List<MarkupPair> tempMarkupList, bool isWorkpieceSelected = false)
        {
            foreach (ProjectObject item in ((GraphicComponent)child).Children)
            {
                if (item is Part)
                {
                    Part part = item as Part;
                    if (!isWorkpieceSelected)
                    {
                        CalculateForPartAndBody(part);
                    }
                    else
                    {
                        CalculateForPartAndBody(part, true, tempMarkupList);
                    }
                }
            }

            return !isWorkpieceSelected ? null : tempMarkupList;
        }

        private void SetDefaultValues()
        {
            OverallMarkUpLength = 0;
            MarkupDetails.Clear();
        }

        /// <summary>
        /// Sums the lengths of all bodies of the part; only parts with a positive total become
        /// markups, built with the constant arguments 100 and 10. In default mode the markup goes
        /// into MarkupDetails with its label flag; in workpiece mode it goes into the passed list.
        /// Non-parts and zero-length parts return null.
        /// </summary>
        private List<MarkupPair> CalculateForPartAndBody(ProjectObject child, bool isWorkpieceSelected = false, List<MarkupPair> tempMarkupList = null)
        {
            double bodyLength = 0;
            if (child is Part)
            {
                Part part = child as Part;
                foreach (DRAVEVIO.Robotics.RobotStudio.Stations.Body body in part.Bodies)
                {
                    bodyLength += GetBodyMarkupLength(body, isWorkpieceSelected);
                }
                if (bodyLength > 0 && !isWorkpieceSelected)
                {
                    var obj = StationHelper.GetObjectFromUniqueId(part.UniqueId)?.FirstOrDefault();
                    MarkupDetails.Add(new MarkupPair(obj?.Name, bodyLength, 100, 10, part.UniqueId, part.Bodies.Count)
                    { IsShowLabel = UIHelperFunctions.IsMarkupLabelShown(part) });
                }

                else if (bodyLength > 0)
                {
                    tempMarkupList?.Add(new MarkupPair(StationHelper.GetObjectFromUniqueId(part.UniqueId)
                        ?.FirstOrDefault()?.Name, bodyLength, 100, 10, part.UniqueId, part.Bodies.Count));
                    return tempMarkupList;
                }
            }

            return null;
        }        

        /// <summary>
        /// Adds each coedge's edge length times 1000 over all wires and returns the sum rounded to
        /// one decimal, e.g. edges of 0.0123 and 0.0456 give 57.9. In default mode the unrounded
        /// sum is also added to OverallMarkUpLength. Bodies without wires return 0.
        /// </summary>
        private double GetBodyMarkupLength(DRAVEVIO.Robotics.RobotStudio.Stations.Body body, bool isWorkpieceSelected = false)
        {
            double bodyLength = 0;
            if (body != null && body.Wires.Count > 0)
            {
                foreach (Wire wire in body.Wires)
                {
                    foreach (Coedge coedge in wire.Coedges)
                    {
                        bodyLength += (coedge.Edge.Length * 1000);
                    }                    
                }
                if (!isWorkpieceSelected)
                {                    
                    OverallMarkUpLength += bodyLength;
                }         
            }
            return System.Math.Round(bodyLength, 1);
        }

        /// <summary>
        /// Wraps the save in one undo step named after the group; a failure rolls the step back and
        /// logs, and the step is ended in every case.
        /// </summary>
        private void SaveAsAttributesWithUndo()
        {
            try
            {
                PPUndo.UndoStepStart(SelectedGC.Name + " - Properties", false);
                SaveToAttributes();
            }
            catch (Exception ex)
            {
                PPUndo.UndoStepRollback();
                Helper.ErrorLog(ex);
            }
            finally
            {
                PPUndo.UndoStepEnd();
            }
        }

        /// <summary>
        /// A markup group merges its edited subset into the full workpiece list and stores it on
        /// the workpiece; a top-level group stores MarkupDetails on itself. The old attribute is
        /// removed before the new one is added. On success the snapshots are retaken and the flags
        /// cleared, so ValidateApply returns false until the next edit. If the target object does
        /// not resolve, nothing is written and the snapshots stay.
        /// </summary>
        private void SaveToAttributes()
        {
            var strAt = WeldParamXmlHelper.AddWeldParamAsAttributes(_selectedGcgType == GCGType.MarkupGCG ? UpdateWorkpiece(CalculateMarkupLength(true)) : MarkupDetails, WeldingParameters, SelectedGC, SequenceParameters);
            var obj = StationHelper.GetObjectFromUniqueId(_selectedGcgType == GCGType.MarkupGCG ? _workpiece.UniqueId : SelectedGC.UniqueId)?.FirstOrDefault();
            if (obj != null)
            {
                if (obj.Attributes.ContainsAttributeKey("WeldParamInfo"))
                    obj.Attributes.Remove("WeldParamInfo");
                obj.Attributes.Add("WeldParamInfo", strAt);
                SaveMarkUpsWeldSpeed(MarkupDetails);
                SaveWeldParameters(WeldingParameters);
                Reset();
                Helper.OutputLog(LogMessageSeverity.Information, 
                    SelectedGC.Name + " "+ ResManager.GetString("PROPERTY_UPDATED_MSG"));
            }
            
        }

        /// <summary>
        /// Removes each shown markup from the full list and remembers the smallest index where one
        /// was removed, then inserts the shown markups there in their current order. Example: full
        /// [A,B,C,D], shown [C,B]: C at 2 leaves [A,B,D]; B at 1 leaves [A,D]; insertion at 1 gives
        /// [A,C,B,D]. With no matches the block goes to the front.
        /// </summary>
        private ObservableCollection<MarkupPair> UpdateWorkpiece(List<MarkupPair> listMP)
        {
            var firstOccurrence = true;
            var indexFirstOccurrence = 0;
            foreach (var mp in MarkupDetails)
            {
                var index = listMP.FindIndex(x => x.UniqueID == mp.UniqueID);
                if (index >= 0)
                {
                    listMP.RemoveAt(index);
                    if (firstOccurrence || index < indexFirstOccurrence)
                    {
                        firstOccurrence = false;
                        indexFirstOccurrence = index;
                    }
                }
            }
            listMP.InsertRange(indexFirstOccurrence, MarkupDetails);
            return new ObservableCollection<MarkupPair>(listMP);
        }

        /// <summary>
        /// Weld time is length over speed per markup, with speeds of zero or less treated as 1.
        /// Start and end times are added, then join distances times 1000 over transport speed when
        /// that speed is positive. Example: 100 at 10 and 50 at 5 give 20; start 1 and end 2 give
        /// 23; a 0.1 join at 50 adds 2 for 25. An exception is logged and the partial sum returned.
        /// </summary>
        private double CalculateTimeFromSpeed()
        {
            double time = 0;
            try
            {                
                foreach (var pairs in MarkupDetails)
                {
                    var markupTime = System.Math.Abs(System.Math.Abs(pairs.WeldSpeed)) <= 0 ? pairs.MarkupLength / 1.0d : pairs.MarkupLength / pairs.WeldSpeed;
                    time += markupTime;
                }

                time += (WeldingParameters.StartTime + WeldingParameters.EndTime);

                if (WeldingParameters.TransportSpeed > 0)
                {
                    foreach (var markupDistance in LstMarkupDistances)
                    {
                        time += markupDistance * 1000 / WeldingParameters.TransportSpeed;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            return time;
        }

        #endregion private methods

        #region Commands

        private ICommand _moveDownCommand;
        private ICommand _moveUpCommand;
        private ICommand _reverseCheckedChangedCommand;
        private ICommand _cornerChangeCommand;
        /// <summary>
        /// Built once on first access; ValidateApply is its CanExecute predicate, so Apply is only
        /// available when something changed and no field is blank.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                if (_applyCommand is null)
                {
                    _applyCommand = new RelayCommand(
                        param => SaveAsAttributesWithUndo(),
                        param => ValidateApply()
                    );
                }
                return _applyCommand;
            }
        }
        /// <summary>
        /// Has no CanExecute predicate, so Reset is always available.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (_resetCommand is null)
                {
                    _resetCommand = new RelayCommand(
                        param => ResetValues()
                    );
                }
                return _resetCommand;
            }
        }

        private ICommand _applyCommand;

        private ICommand _resetCommand;

        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand is null)
                {
                    _exportCommand = new RelayCommand(
                        param => ExportWeldData()
                    );
                }
                return _exportCommand;
            }
        }

        private ICommand _exportCommand;
        /// <summary>
        /// The command parameter is expected to be the MarkupPair to move; the same holds for
        /// MoveUpCommand.
        /// </summary>
        public ICommand MoveDownCommand
        {
            get
            {
                if (_moveDownCommand is null)
                {
                    _moveDownCommand = new RelayCommand(MoveDown);
                }
                return _moveDownCommand;
            }
        }

        public ICommand MoveUpCommand
        {
            get
            {
                if (_moveUpCommand is null)
                {
                    _moveUpCommand = new RelayCommand(MoveUp);
                }
                return _moveUpCommand;
            }
        }

        /// <summary>
        /// The command parameter is passed through but ReverseCheckedChanged does not use it.
        /// </summary>
        public ICommand ReverseCheckedChangedCommand
        {
            get
            {
                if (_reverseCheckedChangedCommand is null)
                {
                    _reverseCheckedChangedCommand = new RelayCommand(ReverseCheckedChanged);
                }
                return _reverseCheckedChangedCommand;
            }
        }

        /// <summary>
        /// The parameter is ignored; the corner state itself comes from
        /// SequenceParameters.IsCornerChanged.
        /// </summary>
        public ICommand CornerChangeCommand
        {
            get
            {
                if (_cornerChangeCommand is null)
                {
                    _cornerChangeCommand = new RelayCommand(
                        param => CornerChanged()
                    );
                }
                return _cornerChangeCommand;
            }
        }
        #endregion Commands
    }
}
