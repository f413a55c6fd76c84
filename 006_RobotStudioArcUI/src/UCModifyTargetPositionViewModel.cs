/*
 * Lets the user move the selected RsTargets by a translation, previewing the result with indicator
 * tools before committing it. Whenever the selection is rebuilt, one TargetPositions entry is
 * created per selected target, holding the target, its own indicator tool and a pending global
 * pose. When the user edits PosXYZ or offset (millimetres), the values are converted to metres and
 * applied as an offset in the chosen frame to every entry's pending pose, and the indicators are
 * redrawn. UpdateOffsetAndPosValues then refreshes the displayed numbers from the first entry
 * only. The apply command copies the pending poses into the targets, and reset returns the preview
 * to zero offset.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class UCModifyTargetPositionViewModel : ViewBase
    {
        /// <summary>
        /// Preview state for one selected target; TempToolPosition is a global matrix, taken from
        /// and written back to the target's GlobalMatrix.
        /// </summary>
        public class TargetPositions : ViewBase
        {
            private RsTarget _target;
            /// <summary>
            /// Pending global pose that SavePosition copies into the target; it differs from the
            /// target's pose until applied.
            /// </summary>
            private Matrix4 _tempToolPosition;
            private IndicatorTool _tempTool;
            public RsTarget RsTarget
            {
                get
                {
                    return _target;
                }
                set
                {
                    _target = value;
                    NotifyPropertyChanged("RsTarget");
                }
            }
            public IndicatorTool TempTool
            {
                get
                {
                    return _tempTool;
                }
                set
                {
                    _tempTool = value;
                    NotifyPropertyChanged("TempTool");
                }
            }
            public Matrix4 TempToolPosition
            {
                get
                {
                    return _tempToolPosition;
                }
                set
                {
                    _tempToolPosition = value;
                    NotifyPropertyChanged("TempToolPosition");
                }
            }
        }
        /// <summary>
        /// One entry per selected RsTarget; edits move all entries, but the displayed numbers come
        /// only from the first. Clear, Add and Remove on this List raise no change notification;
        /// only assigning LstTargetProp does.
        /// </summary>
        private List<TargetPositions> _lstTargetPosHelper = new List<TargetPositions>();
        /// <summary>
        /// Exactly three elements (x, y, z in millimetres), indexed directly by
        /// UpdatePositionValues and the change handlers, so the count must stay at three.
        /// </summary>
        private ObservableCollection<double> _posXYZ = new ObservableCollection<double> { 0, 0, 0 };
        /// <summary>
        /// Offset of the pending pose from the target's stored pose, in millimetres in the selected
        /// frame; also always three elements.
        /// </summary>
        private ObservableCollection<double> _offset = new ObservableCollection<double> { 0, 0, 0 };
        private IList<PosFrames> _lstPositionFrames;
        private PosFrames _selectedPosFrame;
        private bool _isEnabled = true;
        private string _selectedTarget = "";
        private ICommand _posapplyCommand;
        private ICommand _posresetCommand;
        /// <summary>
        /// Captured once when the view model is built and used by the change handlers and
        /// GetUpdatedPosition methods, whereas UpdateOffsetAndPosValues reads Station.ActiveStation
        /// again.
        /// </summary>
        Station stn = Station.ActiveStation;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        public string SelectedTarget
        {
            get
            {
                return _selectedTarget;
            }
            set
            {
                _selectedTarget = value;
                NotifyPropertyChanged("SelectedTarget");
            }
        }
       
        /// <summary>
        /// Changing the frame only re-expresses the displayed position and offset in the new frame;
        /// the pending poses and indicators are not moved.
        /// </summary>
        public PosFrames SelectedPosFrame
        {
            get
            {
                return _selectedPosFrame;
            }
            set
            {
                // The field is stored before recomputing, because UpdateOffsetAndPosValues
                // switches on SelectedPosFrame.
                _selectedPosFrame = value;
                UpdateOffsetAndPosValues();
                NotifyPropertyChanged("SelectedPosFrame");
            }
        }
        public List<TargetPositions> LstTargetProp
        {
            get { return _lstTargetPosHelper; }
            set { _lstTargetPosHelper = value; NotifyPropertyChanged("LstTargetProp"); }
        }
        public ObservableCollection<double> PosXYZ
        {
            get { return _posXYZ; }
            set { _posXYZ = value; NotifyPropertyChanged("PosXYZ"); }
        }
        /// <summary>
        /// The lowercase name is also the string passed to NotifyPropertyChanged, so a binding must
        /// use "offset".
        /// </summary>
        public ObservableCollection<double> offset
        {
            get { return _offset; }
            set { _offset = value; NotifyPropertyChanged("offset"); }
        }
        public IList<PosFrames> LstPositionFrames
        {
            get { return _lstPositionFrames; }
            set
            {
                _lstPositionFrames = value;
                NotifyPropertyChanged("LstPositionFrames");
            }
        }
        /// <summary>
        /// Created on first access and reused afterwards; the same lazy pattern is used for
        /// PosResetCommand.
        /// </summary>
        public ICommand PosApplyCommand
        {
            get
            {
                if (_posapplyCommand == null)
                {
                    _posapplyCommand = new RelayCommand(SavePosition);
                }
                return _posapplyCommand;
            }
        }
        public ICommand PosResetCommand
        {
            get
            {
                if (_posresetCommand == null)
                {
                    _posresetCommand = new RelayCommand(ResetPosition);
                }
                return _posresetCommand;
            }
        }
        /// <summary>
        /// On a new instance no handlers are attached yet, so the removal does nothing; the order
        /// then guarantees exactly one subscription per selection event.
        /// </summary>
        public UCModifyTargetPositionViewModel()
        {
            UnSubscribeEvents();
            Initialize();
            SubscribeEvents();
        }
        /// <summary>
        /// Resets the displayed values and the frame list, then rebuilds the entries from the
        /// current selection; called by the constructor and by SelectedObjects_ObjectAdded.
        /// </summary>
        internal void Initialize()
        {
            SetDefaultValues();
            ActivateSelectedInstruction();
        }
        private void SetDefaultValues()
        {
            // UpdatePositionValues re-attaches the collection handlers at its end, so this first
            // call is also what subscribes PositionXYZ_CollectionChanged and Offset_Changed.
            UpdatePositionValues(0, 0, 0, 0, 0, 0);
            // Assigned through the field, so no LstPositionFrames notification is raised here.
            _lstPositionFrames = Enum.GetValues(typeof(PosFrames)).Cast<PosFrames>().ToList();

        }
        private void ActivateSelectedInstruction()
        {
            try
            {
                var targs = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                LstTargetProp.Clear();
                foreach (var targ in targs)
                {
                    // Each target gets its own indicator so every pending pose can be drawn at the
                    // same time.
                    IndicatorTool temptool = new IndicatorTool(Station.ActiveStation, "ArcTempIndicator", AppSettings.IndicatorSize);
                    LstTargetProp.Add(new TargetPositions
                    {
                        RsTarget = targ,
                        TempTool = temptool,
                        TempToolPosition = targ.Transform.GlobalMatrix
                    });
                }
                // Multi-selection disables the editor and shows a label instead of a target name.
                if (Selection.SelectedObjects.OfType<RsTarget>().Count() > 1)
                {
                    IsEnabled = false;
                    SelectedTarget = "Multiple Selection";
                }
                else
                {
                    IsEnabled = true;
                    // With no targets selected, the null-conditionals make the label null rather
                    // than throwing.
                    SelectedTarget = (LstTargetProp?.FirstOrDefault()?.RsTarget?.Name);
                }

                // Shows the first target's global translation with zero offset, e.g. a translation
                // of (0.5, 0.25, 1.0) m displays 500, 250, 1000, after which the indicators are
                // drawn at each target's current pose.
                SetDefaultPositionWorld();
                ModifyToolPosition(0, 0, 0);

            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }
        /// <summary>
        /// For the first entry, expresses both the target's stored pose (temptrans) and its pending
        /// pose (mat) in the selected frame; the offset is their translation difference, and the
        /// displayed position is stored translation plus offset, which equals the pending
        /// translation. Example: stored x 0.2 m, pending x 0.25 m gives offset 0.05, so the display
        /// shows 250 and 50. With an empty list nothing is updated.
        /// </summary>
        private void UpdateOffsetAndPosValues()
        {
            Station stn = Station.ActiveStation;
            var selectedTarget = LstTargetProp.FirstOrDefault();
            Matrix4 temptrans = new Matrix4();
            Vector3 temppoffset = new Vector3();
            Matrix4 mat = new Matrix4();
            if (selectedTarget != null)
            {
                switch (SelectedPosFrame)
                {
                    case PosFrames.World:
                        temptrans = selectedTarget.RsTarget.Transform.GetRelativeTransform(stn.Transform);
                        mat = GetMatrixInReference(selectedTarget.TempToolPosition, selectedTarget.RsTarget, stn.Transform);
                        temppoffset = mat.Translation - temptrans.Translation;
                        break;
                    case PosFrames.WorkObject:
                        temptrans = selectedTarget.RsTarget.Transform.GetRelativeTransform(selectedTarget.RsTarget.WorkObject.ObjectFrame);
                        mat = GetMatrixInReference(selectedTarget.TempToolPosition, selectedTarget.RsTarget, selectedTarget.RsTarget.WorkObject.ObjectFrame);
                        temppoffset = mat.Translation - temptrans.Translation;
                        break;
                    case PosFrames.Local:
                        // The target's own transform is the reference here, so the offset is
                        // measured along the target's own axes.
                        temptrans = selectedTarget.RsTarget.Transform.GetRelativeTransform(selectedTarget.RsTarget.Transform);
                        mat = GetMatrixInReference(selectedTarget.TempToolPosition, selectedTarget.RsTarget, selectedTarget.RsTarget.Transform);
                        temppoffset = mat.Translation - temptrans.Translation;
                        break;
                    case PosFrames.UCS:
                        temptrans = selectedTarget.RsTarget.Transform.GetRelativeTransform(stn.UCS);
                        mat = GetMatrixInReference(selectedTarget.TempToolPosition, selectedTarget.RsTarget, stn.UCS);
                        temppoffset = mat.Translation - temptrans.Translation;
                        break;
                }
                UpdatePositionValues(temptrans.Translation.x + temppoffset.x, temptrans.Translation.y + temppoffset.y, temptrans.Translation.z + temppoffset.z, temppoffset.x, temppoffset.y, 
                     temppoffset.z);
            }
        }

        private void SetDefaultPositionWorld()
        {
            // Nothing is shown when no targets are selected.
            if (LstTargetProp.Count > 0)
            {
                var x=LstTargetProp.FirstOrDefault()
                .RsTarget.Transform.GlobalMatrix.Translation.x;
                var y=LstTargetProp.FirstOrDefault()
                .RsTarget.Transform.GlobalMatrix.Translation.y;
                var z=LstTargetProp.FirstOrDefault()
                .RsTarget.Transform.GlobalMatrix.Translation.z;
                UpdatePositionValues(x, y, z, 0, 0, 0);
            }
        }
        internal void SubscribeEvents()
        {
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
        }
        /// <summary>
        /// While the position panel is open, drops the entry for a deselected target and clears its
        /// indicator graphics, then refreshes the label and enabled state.
        /// </summary>
        private void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            RsTarget tar = e.SelectionObject as RsTarget;
            if (tar != null && UCPropertiesTargetViewModel.ispositionopen)
            {
                var removedTarget = LstTargetProp
                  .FirstOrDefault(x => x.RsTarget == tar);
                if (removedTarget != null)
                {
                    removedTarget.TempTool.Clear();
                    LstTargetProp.Remove(removedTarget);
                }

            }

            if (Selection.SelectedObjects.OfType<RsTarget>().Count() > 1)
            {
                IsEnabled = false;
                SelectedTarget = "Multiple Selection";
            }
            else
            {
                IsEnabled = true;
                SelectedTarget = (LstTargetProp?.FirstOrDefault()?.RsTarget.Name);
            }
            // Checked last so that, once no targets remain, this label overrides the null name set
            // just above.
            if (!Selection.SelectedObjects.OfType<RsTarget>().Any())
            {
                SelectedTarget = "No Target Selection";
                return;
            }           
        }

        internal void UnSubscribeEvents()
        {
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
        }

        /// <summary>
        /// Converts metres to millimetres rounded to two decimals, e.g. 0.123456 m becomes 123.46.
        /// The handlers are detached first because each indexed write raises CollectionChanged,
        /// which would otherwise re-enter the handlers and move the preview mid-update.
        /// </summary>
        private void UpdatePositionValues(double x, double y, double z, double offx, double offy, double offz)
        {
            PosXYZ.CollectionChanged -= PositionXYZ_CollectionChanged;
            offset.CollectionChanged -= Offset_Changed;
            PosXYZ[0] = System.Math.Round(x * 1000, 2);
            PosXYZ[1] = System.Math.Round(y * 1000, 2);
            PosXYZ[2] = System.Math.Round(z * 1000, 2);
            offset[0] = System.Math.Round(offx * 1000, 2);
            offset[1] = System.Math.Round(offy * 1000, 2);
            offset[2] = System.Math.Round(offz * 1000, 2);
            PosXYZ.CollectionChanged += PositionXYZ_CollectionChanged;
            offset.CollectionChanged += Offset_Changed;
        }

        /// <summary>
        /// Runs for a user edit of any one offset element. It sends all three values, converted
        /// from mm to m, as the offset, e.g. [10, 0, 0] becomes (0.01, 0, 0). It then rewrites the
        /// display from the resulting pending pose.
        /// </summary>
        private void Offset_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            ModifyToolPosition(System.Math.Round(offset[0], 2) / 1000, System.Math.Round(offset[1], 2) / 1000, System.Math.Round(offset[2], 2) / 1000);
            UpdateOffsetAndPosValues();
        }

        /// <summary>
        /// Treats the edited values as an absolute position in the selected frame and subtracts the
        /// first target's stored frame-relative translation to get the offset. Example: stored
        /// world x 0.2 m and a typed 300 gives an offset of 0.1 m.
        /// </summary>
        private void PositionXYZ_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Matrix4 temptrans = new Matrix4();

            if (LstTargetProp.Count > 0) { 
                switch (SelectedPosFrame)
                {
                    case PosFrames.World:
                        temptrans = LstTargetProp.FirstOrDefault().RsTarget.Transform.GetRelativeTransform(stn.Transform);
                        break;
                    case PosFrames.WorkObject:
                        temptrans = LstTargetProp.FirstOrDefault().RsTarget.Transform.GetRelativeTransform(LstTargetProp?.FirstOrDefault()?.RsTarget.WorkObject.ObjectFrame);
                        break;
                    case PosFrames.Local:
                        temptrans = LstTargetProp.FirstOrDefault().RsTarget.Transform.GetRelativeTransform(LstTargetProp?.FirstOrDefault()?.RsTarget.Transform);
                        break;
                    case PosFrames.UCS:
                        temptrans = LstTargetProp.FirstOrDefault().RsTarget.Transform.GetRelativeTransform(stn.UCS);
                        break;
                }
                // The same offset is applied to every entry, each relative to its own stored pose.
                ModifyToolPosition(System.Math.Round(PosXYZ[0], 2) / 1000 - temptrans.Translation.x,
                    System.Math.Round(PosXYZ[1], 2) / 1000 - temptrans.Translation.y,
                    System.Math.Round(PosXYZ[2], 2) / 1000 - temptrans.Translation.z);
                UpdateOffsetAndPosValues();
            }
        }
        /// <summary>
        /// Any frame other than World, WorkObject or Local falls through to the UCS branch.
        /// </summary>
        public void ModifyToolPosition(double offsetx, double offsety, double offsetz)
        {
            if (SelectedPosFrame == PosFrames.World)
            {
                ShowTempToolPosWorld(offsetx, offsety, offsetz);
            }
            else if (SelectedPosFrame == PosFrames.WorkObject)
            {
                ShowTempToolPosWorkObject(offsetx, offsety, offsetz);
            }
            else if (SelectedPosFrame == PosFrames.Local)
            {
                ShowTempToolPosLocal(offsetx, offsety, offsetz);
            }
            else
            {
                ShowTempToolPosUCS(offsetx, offsety, offsetz);
            }
        }
        /// <summary>
        /// Recomputes every entry's pending pose from its stored pose plus the offset, so offsets
        /// never accumulate, then redraws the view once after the loop.
        /// </summary>
        private void ShowTempToolPosWorld(double offsetx, double offsety, double offsetz)
        {
            
            foreach (var item in LstTargetProp)
            {
                item.TempToolPosition = GetUpdatedPositionWorld(item, offsetx, offsety, offsetz);
                item.TempTool.Show(item.TempToolPosition, ReachabilityState.Reachable,"",false);
            }
            GraphicControl.ActiveGraphicControl.Update();
        }
        private void ShowTempToolPosWorkObject(double offsetx, double offsety, double offsetz)
        {
            
            foreach (var item in LstTargetProp)
            {
                item.TempToolPosition = GetUpdatedPositionWorkObject(item, offsetx, offsety, offsetz);
                item.TempTool.Show(item.TempToolPosition, ReachabilityState.Reachable, "", false);
            }
            GraphicControl.ActiveGraphicControl.Update();
        }
        private void ShowTempToolPosLocal(double offsetx, double offsety, double offsetz)
        {
            
            foreach (var item in LstTargetProp)
            {
                item.TempToolPosition = GetUpdatedPositionLocal(item, offsetx, offsety, offsetz);
                item.TempTool.Show(item.TempToolPosition, ReachabilityState.Reachable, "", false);
            }
            GraphicControl.ActiveGraphicControl.Update();
        }
        private void ShowTempToolPosUCS(double offsetx, double offsety, double offsetz)
        {
            
            foreach (var item in LstTargetProp)
            {
                item.TempToolPosition = GetUpdatedPositionUCS(item, offsetx, offsety, offsetz);
                item.TempTool.Show(item.TempToolPosition, ReachabilityState.Reachable, "", false);
            }
            GraphicControl.ActiveGraphicControl.Update();
        }
        /// <summary>
        /// After copying, stored and pending poses match, so the refreshed display shows a zero
        /// offset.
        /// </summary>
        private void SavePosition(object obj)
        {
            foreach (var item in LstTargetProp)
            {
                item.RsTarget.Transform.GlobalMatrix = item.TempToolPosition;

            }
            UpdateOffsetAndPosValues();
        }
        /// <summary>
        /// Rebuilds the target's pose in the world frame with the offset added to its translation
        /// and its ZYX Euler rotation copied unchanged. The result is mapped back to global by
        /// premultiplying the frame's global matrix, so only position changes.
        /// </summary>
        private Matrix4 GetUpdatedPositionWorld(TargetPositions tgt, double offsetx, double offsety, double offsetz)
        {
            Vector3 tempoffset = new Vector3(offsetx, offsety, offsetz);
            Matrix4 matrixrel = tgt.RsTarget.Transform.GetRelativeTransform(stn.Transform);
            Vector3 EulLocal = matrixrel.EulerZYX;
            Matrix4 MatRel = Matrix4.Identity;
            MatRel.Translation = matrixrel.Translation + tempoffset;
            MatRel.EulerZYX = EulLocal;
            return stn.Transform.GlobalMatrix * MatRel;
        }
        /// <summary>
        /// Same construction as the world case, using the target's work object frame as the
        /// reference.
        /// </summary>
        private Matrix4 GetUpdatedPositionWorkObject(TargetPositions tgt, double offsetx, double offsety, double offsetz)
        {
            Vector3 tempoffset = new Vector3(offsetx, offsety, offsetz);
            Matrix4 matrixrel = tgt.RsTarget.Transform.GetRelativeTransform(tgt.RsTarget.WorkObject.ObjectFrame);
            Vector3 EulLocal = matrixrel.EulerZYX;
            Matrix4 MatRel = Matrix4.Identity;
            MatRel.Translation = matrixrel.Translation + tempoffset;
            MatRel.EulerZYX = EulLocal;
            return tgt.RsTarget.WorkObject.ObjectFrame.GlobalMatrix * MatRel;
        }
        /// <summary>
        /// Uses the target's own transform as the reference, so the offset is applied along the
        /// target's axes.
        /// </summary>
        private Matrix4 GetUpdatedPositionLocal(TargetPositions tgt, double offsetx, double offsety, double offsetz)
        {
            Vector3 tempoffset = new Vector3(offsetx, offsety, offsetz);
            Matrix4 matrixrel = tgt.RsTarget.Transform.GetRelativeTransform(tgt.RsTarget.Transform);
            Vector3 EulLocal = matrixrel.EulerZYX;
            Matrix4 MatRel = Matrix4.Identity;
            MatRel.Translation = matrixrel.Translation + tempoffset;
            MatRel.EulerZYX = EulLocal;
            return tgt.RsTarget.Transform.GlobalMatrix * MatRel;
        }
        /// <summary>
        /// Same construction as the world case, using the station's UCS as the reference.
        /// </summary>
        private Matrix4 GetUpdatedPositionUCS(TargetPositions tgt, double offsetx, double offsety, double offsetz)
        {
            Vector3 tempoffset = new Vector3(offsetx, offsety, offsetz);
            Matrix4 matrixrel = tgt.RsTarget.Transform.GetRelativeTransform(stn.UCS);
            Vector3 EulLocal = matrixrel.EulerZYX;
            Matrix4 MatRel = Matrix4.Identity;
            MatRel.Translation = matrixrel.Translation + tempoffset;
            MatRel.EulerZYX = EulLocal;
            return stn.UCS.GlobalMatrix * MatRel;
        }
        /// <summary>
        /// Expresses a global matrix in CurrentTransform's frame by premultiplying with the inverse
        /// of that frame's global matrix; a null transform leaves the matrix global.
        /// </summary>
        private Matrix4 GetMatrixInReference(Matrix4 mat,RsTarget rstarget, Transform CurrentTransform)
        {
            Matrix4 MatReference = (CurrentTransform == null) ? Matrix4.Identity : CurrentTransform.GlobalMatrix.Inverse();
            return MatReference * mat;
        }
        /// <summary>
        /// Only while the position panel is open and at least one target is selected does this tear
        /// down and rebuild all entries. ClearUI detaches the selection handlers, so
        /// SubscribeEvents must follow Initialize to keep receiving events.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            if (UCPropertiesTargetViewModel.ispositionopen)
            {
                var targs = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                if (targs.Count > 0)
                {
                    ClearUI();
                    Initialize();
                    SubscribeEvents();
                }
                if (targs.Count > 1)
                {
                    IsEnabled = false;
                    SelectedTarget = "Multiple Selection";
                }
                else
                {
                    IsEnabled = true;
                    SelectedTarget = (LstTargetProp?.FirstOrDefault()?.RsTarget.Name);
                }
            }
        }
        /// <summary>
        /// Removes every indicator's graphics before discarding the entries and detaches the
        /// selection handlers; callers must resubscribe to resume tracking.
        /// </summary>
        public void ClearUI()
        {
            foreach (var temp in LstTargetProp)
            {
                temp.TempTool.Clear();
            }
            LstTargetProp.Clear();
            UnSubscribeEvents();
        }
        /// <summary>
        /// Moves the preview back to each target's stored pose; the targets themselves are not
        /// changed.
        /// </summary>
        private void ResetPosition(object obj)
        {
           ModifyToolPosition(0,0,0);
           UpdateOffsetAndPosValues();
        }
    }
}
