/*
 * Drives a target-orientation panel. For each selected RsTarget it keeps a TargetPropAngles entry
 * with a preview indicator and poses that preview from either the XYS angles or the World Euler
 * angles, then writes the preview poses back to the targets on apply. Selection events rebuild or
 * trim the entries. Edits to either angle collection are rounded and redrawn. Three toggles switch
 * between this orientation view, a position view model and an external-axis view model. A rebuild
 * runs ClearUI, Initialize and SubscribeEvents in that order.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.VR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    using Math = System.Math;
    public class UCPropertiesTargetViewModel : ViewBase
    {
        #region Variables
        private ICommand _applyCommand;
        private ICommand _clearCommand;
        private Frames _selectedFrame = Frames.XYS;
        /// <summary>
        /// One entry per selected target. ActivateSelectedInstruction rebuilds it and the
        /// selection-removed handler trims it.
        /// </summary>
        private List<TargetPropAngles> _lstTargetPropHelper = new List<TargetPropAngles>();
        private List<string> _selectedTargetNames;
        IList<Frames> _lstFrames;
        /// <summary>
        /// Degrees, indices 0..2 holding the x, y and z EulerZYX components taken from the first
        /// target's global matrix.
        /// </summary>
        private ObservableCollection<double> _worldAngleXYZ = new ObservableCollection<double>() { 0, 0, 0 };
        /// <summary>
        /// Degrees, indices 0..2 taken from the first target's GetAngleXYS result.
        /// </summary>
        private ObservableCollection<double> _xysAngles = new ObservableCollection<double>() { 0, 0, 0 };
        UCModifyTargetPositionViewModel _modifytargetposvm;
        UCModifyExternalAxisViewModel _modifytargetextaxis;
        bool _selectedorient = false;
        /// <summary>
        /// Static, so the position toggle is shared by every instance of this view model.
        /// </summary>
        private static bool _selectedpos = false;
        /// <summary>
        /// Static and set together with _selectedpos. The selection-added handler reads it to skip
        /// rebuilding while the position view is open.
        /// </summary>
        internal static bool ispositionopen = false;
        bool _selectedExtAxis = false;
        #endregion


        public UCPropertiesTargetViewModel()
        {
            UnSubscribeEvents();
            Initialize();
            SubscribeEvents();
            // The child view models are created after Initialize, which does not use them.
            _modifytargetposvm = new UCModifyTargetPositionViewModel();
            _modifytargetextaxis = new UCModifyExternalAxisViewModel();
        }

        public List<string> SelectedTargetNames
        {
            get { return _selectedTargetNames; }
            set
            {
                _selectedTargetNames = value;
                NotifyPropertyChanged(nameof(SelectedTargetNames));
            }
        }
        public UCModifyExternalAxisViewModel ModifyTargetExtAxes
        {
            get { return _modifytargetextaxis; }
            set
            {
                _modifytargetextaxis = value;
                NotifyPropertyChanged(nameof(ModifyTargetExtAxes));
            }
        }
        public UCModifyTargetPositionViewModel ModifyTargetPosVM
        {
            get { return _modifytargetposvm; }
            set
            {
                _modifytargetposvm = value;
                NotifyPropertyChanged(nameof(ModifyTargetPosVM));
            }
        }

        public Frames SelectedFrame
        {
            get { return _selectedFrame; }
            set
            {
                _selectedFrame = value;
                NotifyPropertyChanged(nameof(SelectedFrame));
                // Changing the frame redraws every preview from the other angle set; for example,
                // World builds each pose from the target's position plus WorldAngleXYZ.
                ModifyToolAngle();
            }
        }

        public bool SelectedPos
        {
            get { return _selectedpos; }
            set
            {
                _selectedpos = value;
                ispositionopen = value;
                NotifyPropertyChanged(nameof(SelectedPos));
                // On true the handler switches orientation off; on false nothing else happens.
                OnPositionSelection(value);
            }
        }

        public bool SelectedOrient
        {
            get { return _selectedorient; }
            set
            {
                _selectedorient = value;
                NotifyPropertyChanged(nameof(SelectedOrient));
                OnOrientationSelection(value);
            }
        }

        public bool SelectedExtAxis
        {
            get { return _selectedExtAxis; }
            set
            {
                _selectedExtAxis = value;
                NotifyPropertyChanged(nameof(SelectedExtAxis));

                OnExtAxisSelection( value);
            }
        }

        /// <summary>
        /// Turning the external-axis view on removes the previews of both this view model and the
        /// position view model, then switches position and orientation off. A false value does
        /// nothing.
        /// </summary>
        private void OnExtAxisSelection(bool val)
        {
            if (val == true)
            {
                if (LstTargetProp.Count > 0)
                {
                    foreach (var target in LstTargetProp)
                    {
                        target.TempTool.Clear();
                    }
                }
                if (ModifyTargetPosVM.LstTargetProp.Count > 0)
                {
                    foreach (var target in ModifyTargetPosVM.LstTargetProp)
                    {
                        target.TempTool.Clear();
                    }

                }
                SelectedPos = false;
                SelectedOrient = false;
            }
        }

        /// <summary>
        /// On true, removes this view's previews and rebuilds the position view model when at least
        /// one target is selected, then switches orientation off.
        /// </summary>
        private void OnPositionSelection(bool val)
        {
            if (val)
            {
                if (LstTargetProp.Count > 0)
                {
                    foreach (var target in LstTargetProp)
                    {
                        target.TempTool.Clear();
                    }
                }
                if (Selection.SelectedObjects.OfType<RsTarget>().ToList().Count() > 0)
                {
                    ModifyTargetPosVM.UnSubscribeEvents();
                    ModifyTargetPosVM.ClearUI();
                    ModifyTargetPosVM.Initialize();
                    ModifyTargetPosVM.SubscribeEvents();
                }
                SelectedOrient = false;
            }
        }

        /// <summary>
        /// On true, removes the position view model's previews and rebuilds this view model if a
        /// target is selected, then switches position off.
        /// </summary>
        private void OnOrientationSelection(bool val)
        {
            if (val == true)
            {
                if (ModifyTargetPosVM.LstTargetProp.Count > 0)
                {
                    foreach (var target in ModifyTargetPosVM.LstTargetProp)
                    {
                        target.TempTool.Clear();
                    }

                }
                if (Selection.SelectedObjects.OfType<RsTarget>().ToList().Count() > 0)
                {
                    UnSubscribeEvents();
                    ClearUI();
                    Initialize();
                    SubscribeEvents();
                }
                SelectedPos = false;
            }
        }
        
        public IList<Frames> LstFrames
        {
            get { return _lstFrames; }
            set
            {
                _lstFrames = value;
                NotifyPropertyChanged(nameof(LstFrames));
            }
        }

        public List<TargetPropAngles> LstTargetProp
        {
            get
            {
                return _lstTargetPropHelper;
            }
            set
            {
                _lstTargetPropHelper = value;
                NotifyPropertyChanged(nameof(LstTargetProp));
            }
        }

        public ObservableCollection<double> WorldAngleXYZ
        {
            get
            {
                return _worldAngleXYZ;
            }
            set
            {
                _worldAngleXYZ = value;
                NotifyPropertyChanged(nameof(WorldAngleXYZ));
            }
        }

        public ObservableCollection<double> XYSAngles
        {
            get
            {
                return _xysAngles;
            }
            set
            {
                _xysAngles = value;
                NotifyPropertyChanged(nameof(XYSAngles));
            }
        }

        #region Command
        public ICommand ApplyCommand
        {
            get
            {
                // Created on first read and reused after that.
                if (_applyCommand == null)
                    _applyCommand = new RelayCommand(SaveAngle);
                return _applyCommand;
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                if (_clearCommand == null)
                    _clearCommand = new RelayCommand(ClearAngle);
                return _clearCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()
        {
            // The defaults zero the XYS angles first, so they stay zero when no target is
            // selected.
            SetDefaultValues();
            ActivateSelectedInstruction();

        }

        /// <summary>
        /// Set Default Values
        /// </summary>
        private void SetDefaultValues()
        {
            // Zeroes the XYS angles without a redraw; the World angles are not touched here.
            UpdateValues(0, 0, 0, Frames.XYS, false);
            // Assigned to the field directly, so no property-change notification is raised.
            _lstFrames = Enum.GetValues(typeof(Frames)).Cast<Frames>().ToList();
        }

        /// <summary>
        /// Update Values
        /// </summary>
        private void UpdateValues(double x, double y, double z, Frames frameType, bool isUpdateGraphics)
        {
            // Rounded to one decimal with Math.Round's default to-even midpoint rule: 12.25
            // becomes 12.2 and 30.04 becomes 30.0.
            x = Math.Round(x, 1);
            y = Math.Round(y, 1);
            z = Math.Round(z, 1);

            switch (frameType)
            {
                case Frames.XYS:
                    // With isUpdateGraphics true the handlers stay attached, so each of the three
                    // writes raises CollectionChanged and a redraw.
                    if (isUpdateGraphics)
                    {
                        XYSAngles[0] = x;
                        XYSAngles[1] = y;
                        XYSAngles[2] = z;
                    }
                    else
                    {
                        // Both handlers are detached so these writes do not redraw the previews.
                        // They are attached again afterwards.
                        XYSAngles.CollectionChanged -= AngleXYZ_CollectionChanged;
                        WorldAngleXYZ.CollectionChanged -= AngleXYZ_CollectionChanged;
                       
                        XYSAngles[0] = x;
                        XYSAngles[1] = y;
                        XYSAngles[2] = z;

                        WorldAngleXYZ.CollectionChanged += AngleXYZ_CollectionChanged;
                        XYSAngles.CollectionChanged += AngleXYZ_CollectionChanged;
                    }

                    break;
                case Frames.World:
                    if (isUpdateGraphics)
                    {
                        WorldAngleXYZ[0] = x;
                        WorldAngleXYZ[1] = y;
                        WorldAngleXYZ[2] = z;
                    }
                    else
                    {
                        XYSAngles.CollectionChanged -= AngleXYZ_CollectionChanged;
                        WorldAngleXYZ.CollectionChanged -= AngleXYZ_CollectionChanged;

                        WorldAngleXYZ[0] = x;
                        WorldAngleXYZ[1] = y;
                        WorldAngleXYZ[2] = z;
                        WorldAngleXYZ.CollectionChanged += AngleXYZ_CollectionChanged;
                        XYSAngles.CollectionChanged += AngleXYZ_CollectionChanged;
                    }

                    break;
                // Frame values other than XYS and World leave both angle sets unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Activate Selected Instruction
        /// </summary>
        private void ActivateSelectedInstruction()
        {
            try
            {
                var selectedObjs = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                // Every caller of Initialize either runs ClearUI first or starts with an empty
                // list, so previews are already removed before entries are dropped here.
                LstTargetProp.Clear();
                // The XYS defaults come straight from the selection. The World defaults read the
                // list, so they must run after the loop fills it.
                SetDefaultXYSAngles(selectedObjs);

                foreach (var target in selectedObjs)
                {
                    // One indicator per target, left at identity until a preview pass computes its
                    // pose.
                    var tempTool = new IndicatorTool(Station.ActiveStation, "ArcTempIndicator", AppSettings.IndicatorSize);
                    LstTargetProp.Add(new TargetPropAngles { RsTarget = target, TempTool = tempTool, TempToolPosition = Matrix4.Identity });
                }

                SetDefaultWorldAngles();
                // Starts drawing the previews for the active frame without waiting for them to
                // finish.
                ModifyToolAngle();
                SelectedTargetNames = LstTargetProp.Select(x=>x.RsTarget.Name).ToList();
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the list may then be partly filled.
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Set Default World Angles
        /// </summary>
        private void SetDefaultWorldAngles()
        {
            // An empty list leaves the World angles unchanged.
            if (LstTargetProp.Count > 0)
            {
                // Uses only the first target and converts its EulerZYX radians to degrees, so π/2
                // becomes 90.
                var xAngle = Globals.RadToDeg(LstTargetProp.FirstOrDefault().RsTarget.Transform.GlobalMatrix.EulerZYX.x);
                var yAngle = Globals.RadToDeg(LstTargetProp.FirstOrDefault().RsTarget.Transform.GlobalMatrix.EulerZYX.y);
                var zAngle = Globals.RadToDeg(LstTargetProp.FirstOrDefault().RsTarget.Transform.GlobalMatrix.EulerZYX.z);

                UpdateValues(xAngle, yAngle, zAngle, Frames.World, false);
            }
        }

        /// <summary>
        /// Set Default XYS Angles
        /// </summary>
        private void SetDefaultXYSAngles(List<RsTarget> selectedObjs)
        {
            // With no selected target, the XYS angles keep their current values.
            var target = selectedObjs.FirstOrDefault();

            if(target !=null)
            {
               
                 var xysAngles = target.GetAngleXYS();

                var x = Globals.RadToDeg(xysAngles.x);
                var y = Globals.RadToDeg(xysAngles.y);
                var z = Globals.RadToDeg(xysAngles.z);

                UpdateValues(x, y, z, Frames.XYS, false);
            }
        }

        /// <summary>
        /// Get Process Target
        /// </summary>
        private RsTarget GetFirstProcessTarget(List<RsTarget> targets)
        {
            // Returns the first target for which Helper.IsProcessTargets is true, or null if there
            // is none.
            return targets.FirstOrDefault(target => Helper.IsProcessTargets(target));
        }

        /// <summary>
        /// Modify Tool Angle
        /// </summary>
        private void ModifyToolAngle()
        {
            // The async methods are started without awaiting, so this returns before the previews
            // are drawn.
            if (SelectedFrame == Frames.World)
            {
                ShowTempToolWorld();

            }
            else
            {
                ShowTempToolsXYS();

            }
        }

        private async Task ShowTempToolsXYS()
        {
            // Poses are computed and indicators shown on thread-pool threads, one parallel
            // iteration per target. The graphic control is refreshed once after all of them
            // finish.
            await Task.Run(() =>
            {
                Parallel.ForEach(LstTargetProp, tar =>
                {
                    // Every target gets the same XYS angles, each applied relative to that
                    // target's own reference frame.
                    tar.TempToolPosition = CalcualteXYSPosition(tar.RsTarget, OrientZyx());
                    tar.TempTool.Show(tar.TempToolPosition, ReachabilityState.Reachable, "", false);
                });
            });
            GraphicControl.ActiveGraphicControl.Update();
        }
        private async Task ShowTempToolWorld()
        {
            await Task.Run(() =>
            {
                Parallel.ForEach(LstTargetProp, tar =>
                {
                    tar.TempToolPosition = GetUpdatedPosition(tar);
                    tar.TempTool.Show(tar.TempToolPosition, ReachabilityState.Reachable, "", false);
                });
            });
            GraphicControl.ActiveGraphicControl.Update();
        }


        private Vector3 OrientZyx()
        {
            return new Vector3
            {
                x = Helper.ToRadians(XYSAngles[0]),
                y = Helper.ToRadians(XYSAngles[1]),
                z = Helper.ToRadians(XYSAngles[2])
            };
        }
        private Matrix4 CalcualteXYSPosition(RsTarget tgt,  Vector3 refVect)
        {
            // Passes the reference frame's global matrix and the radian angles to SetAngleXYS on
            // the target's global matrix. Its return value becomes the preview pose.
            var refMatrix = tgt.ReferenceFrame.GlobalMatrix;
            return tgt.Transform.GlobalMatrix.SetAngleXYS(refMatrix, refVect); 
        }

        private void SaveAngle(object obj)
        {
            // Writes each stored preview pose into its target. Entries start at Matrix4.Identity
            // and get a real pose only when a preview pass for them completes.
            foreach (var tar in LstTargetProp)
            {
                tar.RsTarget.Transform.GlobalMatrix = tar.TempToolPosition;
            }
        }

        /// <summary>
        /// Clear Angle
        /// </summary>
        private void ClearAngle(object obj)
        {
            // Resets both angle sets from the first entry's target. UpdateValues runs with
            // isUpdateGraphics false here, so the redraw is requested explicitly.
            SetDefaultXYSAngles(LstTargetProp.Select(x => x.RsTarget).ToList());
            SetDefaultWorldAngles();
            ModifyToolAngle();
        }

        /// <summary>
        /// Subscribe Events
        /// </summary>
        private void SubscribeEvents()
        {
            // Selection is a shared source, so this instance stays attached until
            // UnSubscribeEvents or ClearUI runs.
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
            WorldAngleXYZ.CollectionChanged += AngleXYZ_CollectionChanged;

            XYSAngles.CollectionChanged += AngleXYZ_CollectionChanged;
        }

        /// <summary>
        /// Angle X, Y, Z Collection Changed (Event Handler)
        /// </summary>
        private void AngleXYZ_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detached because each rounded write below raises CollectionChanged again and would
            // re-enter this method.
            WorldAngleXYZ.CollectionChanged -= AngleXYZ_CollectionChanged;
            XYSAngles.CollectionChanged -= AngleXYZ_CollectionChanged;

            // Both collections are rounded whichever one raised the event; a typed 45.67 becomes
            // 45.7.
            XYSAngles[0] = Math.Round(XYSAngles[0], 1);
            XYSAngles[1] = Math.Round(XYSAngles[1], 1);
            XYSAngles[2] = Math.Round(XYSAngles[2], 1);

            WorldAngleXYZ[0] = Math.Round(WorldAngleXYZ[0], 1);
            WorldAngleXYZ[1] = Math.Round(WorldAngleXYZ[1], 1);
            WorldAngleXYZ[2] = Math.Round(WorldAngleXYZ[2], 1);

            WorldAngleXYZ.CollectionChanged += AngleXYZ_CollectionChanged;
            XYSAngles.CollectionChanged += AngleXYZ_CollectionChanged;
            // Redraws the previews for the active frame with the rounded values.
            ModifyToolAngle();
        }

        /// <summary>
        /// Selected Objects Removed From Selection (Event Handler)
        /// </summary>
        private void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            if (e.SelectionObject is RsTarget tar)
            {
              
                // If the removed target has no entry, removed is null: Clear is skipped and
                // List.Remove(null) removes nothing.
                var removed = LstTargetProp.FirstOrDefault(x => x.RsTarget == tar);
                removed?.TempTool.Clear();
                LstTargetProp.Remove(removed);
                SelectedTargetNames = LstTargetProp.Select(x => x.RsTarget.Name).ToList();
            }

            // When no target is left selected, all entries are dropped and the name list becomes
            // empty.
            if(!Selection.SelectedObjects.OfType<RsTarget>().Any())
            {
                LstTargetProp.Clear();
                SelectedTargetNames = LstTargetProp?.Select(x => x.RsTarget.Name).ToList();
            }
            

        }

        /// <summary>
        /// Selected New Objects To Selection (Event Handler)
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            // Rebuilds every entry when any target is selected, unless the shared position flag or
            // the external-axis toggle is set. ClearUI unsubscribes, so the following
            // SubscribeEvents attaches the handlers again.
            if ( !ispositionopen && !SelectedExtAxis && Selection.SelectedObjects.OfType<RsTarget>().ToList().Count() > 0)
                 {
                ClearUI();            
                Initialize();
                SubscribeEvents();
            }
            
        }

        /// <summary>
        /// Unsubscribe Events
        /// </summary>
        private void UnSubscribeEvents()
        {
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
            WorldAngleXYZ.CollectionChanged -= AngleXYZ_CollectionChanged;

            XYSAngles.CollectionChanged -= AngleXYZ_CollectionChanged;
        }

        #region Get World Cordinates

        /// <summary>
        /// Get Updated Position
        /// </summary>
        private Matrix4 GetUpdatedPosition(TargetPropAngles tgt)
        {
            // The orientation comes from the World angles in radians and the position from the
            // target. A target at (100, 0, 50) with World angles (0, 90, 0) gets a pose at (100,
            // 0, 50) with y = π/2.
            Vector3 orient = new Vector3();
            orient.x = Helper.ToRadians(WorldAngleXYZ[0]);
            orient.y = Helper.ToRadians(WorldAngleXYZ[1]);
            orient.z = Helper.ToRadians(WorldAngleXYZ[2]);
            GetTargetPosition(tgt, out double x, out double y, out double z);
            return new Matrix4(new Vector3(x, y, z), orient);
        }

        /// <summary>
        /// Get Target Position
        /// </summary>
        private void GetTargetPosition(TargetPropAngles tgt, out double x, out double y, out double z)
        {
            // Translation part of the target's global matrix.
            x = tgt.RsTarget.Transform.GlobalMatrix.t.x;
            y = tgt.RsTarget.Transform.GlobalMatrix.t.y;
            z = tgt.RsTarget.Transform.GlobalMatrix.t.z;
        }

        #endregion
        public void DeactivateControl()
        {
            // Tears down the child view models and this one, then resets all three toggles.
            // Setting them false runs their handlers, which act only on true.
            ModifyTargetPosVM.ClearUI();
            ModifyTargetExtAxes.UnSubscribeEvents();
            ClearUI();
            ModifyTargetExtAxes.LockTCP = false;
            SelectedPos = false;
            SelectedOrient = false;
            SelectedExtAxis = false;
            UIEnvironment.HideNotificationArea();
        }

        public void ClearUI()
        {
            // Removes each preview from the graphics before dropping the entries, then detaches
            // all handlers. SubscribeEvents must run again before selection changes or angle edits
            // are handled.
            foreach (var tar in LstTargetProp)
            {
                tar.TempTool.Clear();
            }
            LstTargetProp.Clear();

            UnSubscribeEvents();
        }
        #endregion
    }
}
