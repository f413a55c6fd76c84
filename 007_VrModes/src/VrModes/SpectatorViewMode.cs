/*
 * Lets a VR user place and steer a spectator camera that drives a flat, non-stereo 3D view, and
 * mirrors the user's headset and hand controllers into that view as an avatar. SpectatorData holds
 * the shared static state: the camera's look-at frame, the grab handle position, the view distance
 * and the temporary graphics for the camera marker and the avatar. SpectatorViewMode registers two
 * toggle commands, builds a menu pane on Activate and, on each Update, draws or moves the avatar,
 * reacts to toggle and distance changes, places the camera on a trigger press and drags it while
 * the right grip is held near the handle. When the camera is placed or a drag ends, SetFlyTo moves
 * the flat view's camera to the new frame.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using IO = System.IO;
namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    /// <summary>
    /// Static, so every SpectatorViewMode instance and each per-frame call read and write one
    /// shared camera and avatar state.
    /// </summary>
    public static class SpectatorData
    {
        #region Variables
        /// <summary>
        /// Camera marker graphics (arrow, end sphere, circle) drawn by DisplayCamera; emptied and
        /// refilled on each redraw.
        /// </summary>
        public static List<TemporaryGraphic> CameraTempGraphic = new List<TemporaryGraphic>();
        /// <summary>
        /// Avatar pieces in the order InitAvatar adds them: glasses, head, body, left controller,
        /// right controller; UpdateAvatar only moves them when all five exist.
        /// </summary>
        public static List<TemporaryGraphic> AvatarTempGraphic = new List<TemporaryGraphic>();
        /// <summary>
        /// Countdown that limits avatar refreshes in UpdateAvatar to one every 20 calls.
        /// </summary>
        private static int _Delay = 0;
        /// <summary>
        /// Flipped by the Demo Mode command and shown as that command's checked state.
        /// </summary>
        public static bool DemoModeActive = false;
        #endregion Variables

        #region _ActivateSpectView
        /// <summary>
        /// Set by the Spectator View command; gates avatar drawing, camera placement and grabbing.
        /// </summary>
        public static bool _ActivateSpectView = false;
        #endregion _ActivateSpectView

        #region _LookAtFrame
        /// <summary>
        /// Camera pose: the arrow starts at its origin and runs along its z axis for ViewDistance
        /// metres, and SetFlyTo uses the same two points.
        /// </summary>
        public static Matrix4 _LookAtFrame = DRAVEVIO.Robotics.Math.Matrix4.Identity;
        #endregion _LookAtFrame

        #region _LookAtFrameRelativeController
        /// <summary>
        /// The camera frame expressed in the right pointer's frame at the moment a grab starts, so
        /// the camera follows the controller rigidly while dragged.
        /// </summary>
        public static Matrix4 _LookAtFrameRelativeController = DRAVEVIO.Robotics.Math.Matrix4.Identity;
        #endregion _LookAtFrameRelativeController

        #region _ArrowEnd
        /// <summary>
        /// World position of the camera frame's origin, written by DisplayCamera; the right pointer
        /// must be within 0.2 m of it to start a grab.
        /// </summary>
        public static Vector3 _ArrowEnd = default(Vector3);
        #endregion _ArrowEnd

        #region _AdjustArrowPosition
        /// <summary>
        /// True while a grab is in progress; once the grip condition stops holding, the next update
        /// calls SetFlyTo once and resets it.
        /// </summary>
        public static bool _AdjustArrowPosition = false;
        #endregion _AdjustArrowPosition

        #region ViewDistance
        /// <summary>
        /// Camera distance in metres; Activate and later distance changes replace it with the
        /// selected menu value, so this 2 only holds until then.
        /// </summary>
        public static double ViewDistance = 2;
        #endregion ViewDistance

        #region UpdateCameraLocation(VrUpdateArgs args)
        /// <summary>
        /// Advances the grab-and-drag of the camera marker: with the right grip held, the left grip
        /// not, and the pointer within 0.2 m of the handle, the first frame records the camera
        /// relative to the controller and later frames move the camera with it and redraw it. Any
        /// other case ends a grab. UpdateAvatar calls this, so it acts on the shared state before
        /// SpectatorViewMode.Update's own grab check in the same frame.
        /// </summary>
        public static void UpdateCameraLocation(VrUpdateArgs args)
        {
            Matrix4 ControllerPosition = args.Right.Controller.PointerTransform;
            ControllerPosition.CleanRigid();

            if (_ActivateSpectView && 
                args.Left.IsPressed(VrHandControllerButton.PrimaryHandTrigger) == false && 
                args.Right.IsPressed(VrHandControllerButton.PrimaryHandTrigger) == true)
            {
                // Example: a pointer 0.15 m from the handle starts or continues a grab; at 0.25 m
                // it falls through and ends any grab.
                if (ControllerPosition.Translation.Distance(_ArrowEnd) < 0.2)
                {
                    if (!_AdjustArrowPosition)
                    {
                        _AdjustArrowPosition = true;
                        // Inverse(controller) × camera gives the camera in controller coordinates;
                        // multiplying the current controller pose back in on later frames keeps
                        // that same offset.
                        _LookAtFrameRelativeController = ControllerPosition.Inverse().
                            Multiply(_LookAtFrame);
                        return;
                    }
                    else
                    {
                        _LookAtFrame = ControllerPosition.Multiply(_LookAtFrameRelativeController);
                        DisplayCamera(_LookAtFrame, ViewDistance, out _ArrowEnd);
                        return;
                    }
                }
            }
            
            // Reached whenever no grab step ran this frame; a grab that was running has just
            // ended, so the flat view moves once to the final camera pose.
            if (_AdjustArrowPosition)
            {
                SetFlyTo(_LookAtFrame, ViewDistance);
            }
            _AdjustArrowPosition = false;
        }
        #endregion UpdateCameraLocation(VrUpdateArgs args)

        #region DisplayCamera(Matrix4 LookAtFrame, double ViewDistance, out Vector3 ArrowEnd)
        /// <summary>
        /// Redraws the camera marker from scratch: an arrow from the frame origin along its z axis
        /// of length ViewDistance, a sphere at the far end and a circle at the origin whose radius
        /// is ViewDistance × tan 15°, e.g. 2 m gives about 0.54 m. The origin is returned through
        /// ArrowEnd as the grab handle.
        /// </summary>
        public static void DisplayCamera(Matrix4 LookAtFrame, double ViewDistance, out Vector3 ArrowEnd)
        {
            double ViewDistance2 = ViewDistance * System.Math.Tan(15 * System.Math.PI / 180);

            // Old marker graphics are deleted first so only one marker is shown.
            ClearCameraTempGraphic();
            TemporaryGraphicCollection CameraTempGraphicCollection = ProcessPacHelper.GetTemporaryGraphicCollection(true);

            // Arrow
            ArrowEnd = LookAtFrame.MultiplyPoint(new Vector3(0, 0, 0));
            CameraTempGraphic.Add(CameraTempGraphicCollection.DrawArrow(ArrowEnd,
                LookAtFrame.MultiplyPoint(new Vector3(0, 0, ViewDistance)), 0.1, 6f, 
                System.Drawing.Color.FromArgb(127,System.Drawing.Color.Blue)));

            // View Screen
            CameraTempGraphic.Add(CameraTempGraphicCollection.DrawSphere(
                LookAtFrame.MultiplyPoint(new Vector3(0, 0, ViewDistance)), 0.05,
                System.Drawing.Color.FromArgb(127, System.Drawing.Color.Blue)));

            // View Circle
            CameraTempGraphic.Add(CameraTempGraphicCollection.DrawCircle(LookAtFrame, ViewDistance2,
                4, System.Drawing.Color.Blue));
        }
        #endregion DisplayCamera(Matrix4 LookAtFrame, double ViewDistance, out Vector3 ArrowEnd)

        #region SetFlyTo(Matrix4 LookAtFrame, double ViewDistance)
        /// <summary>
        /// Moves the camera of the first window whose graphic control can take focus and is not in
        /// stereo, so it sits at the frame origin looking toward the point ViewDistance along the
        /// frame's z axis. Later matching windows are left unchanged, and nothing happens if none
        /// match.
        /// </summary>
        public static void SetFlyTo(Matrix4 LookAtFrame, double ViewDistance)
        {
            foreach (Window window in UIEnvironment.Windows)
            {
                if (window.Control is GraphicControl)
                {
                    GraphicControl gc = (GraphicControl)window.Control;
                    if (gc.CanFocus && gc.StereoMode == GraphicStereoMode.OFF)
                    {
                        gc.FlyTo(LookAtFrame.Translation, LookAtFrame.MultiplyPoint(
                            new Vector3(0, 0, ViewDistance)), 0.5f);
                        return;
                    }
                }
            }
        }
        #endregion SetFlyTo(Matrix4 LookAtFrame, double ViewDistance)

        #region UpdateAvatar(VrUpdateArgs args)
        /// <summary>
        /// Called every Update while spectator view is on and the avatar list is not empty: first
        /// advances the camera grab, then, once every 20 calls, moves the avatar pieces to the
        /// current headset and controller poses. Example: after _Delay is set to 20, the next 19
        /// calls count it down to 1 and return early, and the 20th reaches 0 and refreshes.
        /// </summary>
        public static void UpdateAvatar(VrUpdateArgs args)
        {
            UpdateCameraLocation(args);

            _Delay -= 1;
            if (_Delay > 0)
            {
                return;
            }

            ProcessPacHelper.GetNormalGraphicControlTempGraphicCollection();
            // Pieces are moved only when the flat view window is open and all five were created;
            // if a mesh failed to load the list is shorter and the avatar stays where it was first
            // drawn.
            if (ProcessPacHelper.NormalGraphicControlWindowOpen() == true &&
                 (AvatarTempGraphic.Count == 5))
            {
                Matrix4 HeadPosition = args.Right.Controller.Session.Headset.Transform;
                HeadPosition.CleanRigid();

                Matrix4 BottomOfHead = HeadPosition;
                // Offset in the head's own frame: 0.2 m along its negative y and 0.1 m along its
                // z, the same point InitAvatar uses for the body.
                BottomOfHead.TranslateLocal(0, -0.2, 0.1);

                AvatarTempGraphic[0].Matrix = HeadPosition;
                AvatarTempGraphic[1].Matrix = HeadPosition;
                AvatarTempGraphic[2].Matrix = CalcBodyPosition(BottomOfHead);
                AvatarTempGraphic[3].Matrix = CalcControllerPosition(args.Left.Controller.Transform);
                AvatarTempGraphic[4].Matrix = CalcControllerPosition(args.Right.Controller.Transform);
            }
            // Reset after every refresh attempt, including when the window is closed.
            _Delay = 20;
        }

        /// <summary>
        /// Turns a tracked controller pose by a quarter turn about its own z axis and then about
        /// its own y axis, both through its own position, so the drawn controller keeps the tracked
        /// location with a re-oriented frame.
        /// </summary>
        public static Matrix4 CalcControllerPosition(Matrix4 ControllerPosition)
        {
            ControllerPosition.CleanRigid();
            ControllerPosition.Rotate(ControllerPosition.Translation,
                new Vector3(ControllerPosition.z), System.Math.PI / 2);
            ControllerPosition.Rotate(ControllerPosition.Translation,
                new Vector3(ControllerPosition.y), System.Math.PI / 2);

            return ControllerPosition;
        }

        /// <summary>
        /// Builds an upright body pose under the head: the point 10 m ahead along the head's z axis
        /// is brought back to head height in world z, so the body follows the head's heading but
        /// not its tilt. The frame is built from a point 0.15 m below the head toward that point,
        /// then shifted by -0.1 m in local x and -0.15 m in local y.
        /// </summary>
        public static Matrix4 CalcBodyPosition(Matrix4 BottomOfHead)
        {
            Vector3 LookAtPoint = BottomOfHead.Translation.
                                Add((new Vector3(BottomOfHead.z)).Multiply(10));
            LookAtPoint.z = BottomOfHead.Translation.z;

            Matrix4 BodyPosition = DRAVEVIO.Robotics.Math.Matrix4.FromTwoPointXZ(
                BottomOfHead.Translation.Subtract(new Vector3(0, 0, 0.15)), LookAtPoint,
                BottomOfHead.Translation);
            BodyPosition.TranslateLocal(-0.1, -0.15, 0);
            return BodyPosition;
        }
        #endregion UpdateAvatar(VrUpdateArgs args)

        #region ClearAvatarTempGraphic()
        /// <summary>
        /// Deletes each avatar graphic, skipping null entries, and empties the list so Update draws
        /// a new avatar the next time spectator view is on; exceptions are swallowed.
        /// </summary>
        public static void ClearAvatarTempGraphic()
        {
            try
            {
                if (AvatarTempGraphic != null)
                {
                    foreach (DRAVEVIO.Robotics.RobotStudio.Stations.Forms.TemporaryGraphic Item in 
                        AvatarTempGraphic)
                    {
                        Item?.Delete();
                    }
                    AvatarTempGraphic.Clear();
                }
            }
            catch { }
        }
        #endregion ClearAvatarTempGraphic()

        #region ClearCameraTempGraphic()
        /// <summary>
        /// Same clean-up for the camera marker; called by DisplayCamera before each redraw and by
        /// Update when spectator view is turned off.
        /// </summary>
        public static void ClearCameraTempGraphic()
        {
            try
            {
                if (CameraTempGraphic != null)
                {
                    foreach (TemporaryGraphic Item in CameraTempGraphic)
                    {
                        Item.Delete();
                    }
                    CameraTempGraphic.Clear();
                }
            }
            catch { }
        }
        #endregion ClearCameraTempGraphic()

    }
    /// <summary>
    /// VR update handler for the spectator mode; camera and avatar state lives in SpectatorData,
    /// while this class keeps the menu pane and the last seen toggle and distance values used to
    /// detect changes between frames.
    /// </summary>
    internal class SpectatorViewMode : VrUpdateHandler
    {
        #region Variables
        private VrMenuPane _pane;
        /// <summary>
        /// Distance options in metres shown by the menu selector and parsed by GetViewDistance.
        /// </summary>
        private List<string> _ViewDistance = new List<string>
        {   "0.2", "0.5", "1", "2", "3", "4", "5", "7.5", "10"};
        /// <summary>
        /// Static, so the chosen distance is kept across instances; index 4 selects "3".
        /// </summary>
        private static int _ViewDistanceIndex = 4;
        /// <summary>
        /// Compared with _ViewDistanceIndex in Update to detect a menu change.
        /// </summary>
        private int _ViewDistanceIndexLast = 4;
        /// <summary>
        /// Last seen spectator toggle, compared each Update to detect a change of the command's
        /// flag.
        /// </summary>
        private bool _ActivateSpectViewLast = false;
        #endregion Variables

        #region SpectatorViewMode()
        /// <summary>
        /// Runs once before the type is first used, registering the two toggle commands whose IDs
        /// the menu pane's command buttons refer to; each click flips a SpectatorData flag and the
        /// update handlers show that flag as the checked state.
        /// </summary>
        static SpectatorViewMode()
        {
            CommandBarButton spectViewButton = new CommandBarButton("VrAWPP2ActivateSpectView");
            spectViewButton.Caption = "Spectator View";
            spectViewButton.ExecuteCommand += ActivateSpectViewExecute;
            spectViewButton.UpdateCommandUI += ActivateSpectViewUpdate;
            UIEnvironment.CommandBarControls.Add(spectViewButton);

            CommandBarButton demoModeButton = new CommandBarButton("VrAWPP2ActivateDemoMode");
            demoModeButton.Caption = "Demo Mode";
            demoModeButton.ExecuteCommand += ActivateDemoModeExecute;
            demoModeButton.UpdateCommandUI += ActivateDemoModeUpdate;
            UIEnvironment.CommandBarControls.Add(demoModeButton);
        }
        #endregion SpectatorViewMode()

        #region ActivateSpectViewUpdate(object sender, UpdateCommandUIEventArgs e)
        private static void ActivateSpectViewUpdate(object sender,
            DRAVEVIO.Robotics.RobotStudio.Environment.UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = SpectatorData._ActivateSpectView;
        }
        #endregion ActivateSpectViewUpdate(object sender, UpdateCommandUIEventArgs e)

        #region ActivateSpectViewExecute(object sender, ExecuteCommandEventArgs e)
        private static void ActivateSpectViewExecute(object sender,
            DRAVEVIO.Robotics.RobotStudio.Environment.ExecuteCommandEventArgs e)
        {
            SpectatorData._ActivateSpectView = !SpectatorData._ActivateSpectView;
        }
        #endregion ActivateSpectViewExecute(object sender, ExecuteCommandEventArgs e)

        #region ActivateDemoModeUpdate(object sender, UpdateCommandUIEventArgs e)
        private static void ActivateDemoModeUpdate(object sender,
            DRAVEVIO.Robotics.RobotStudio.Environment.UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = SpectatorData.DemoModeActive;
        }
        #endregion ActivateDemoModeUpdate(object sender, UpdateCommandUIEventArgs e)

        #region ActivateDemoModeExecute(object sender, ExecuteCommandEventArgs e)
        private static void ActivateDemoModeExecute(object sender,
            DRAVEVIO.Robotics.RobotStudio.Environment.ExecuteCommandEventArgs e)
        {
            SpectatorData.DemoModeActive = !SpectatorData.DemoModeActive;
        }
        #endregion ActivateDemoModeExecute(object sender, ExecuteCommandEventArgs e)

        #region Activate()
        /// <summary>
        /// Starts the mode with no grab in progress, rebuilds the menu pane and loads ViewDistance
        /// from the selected menu entry.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            SpectatorData._AdjustArrowPosition = false;
            
            PopulateRightAttachedPane(base.Session);
            // Forcing the last value to differ makes the next Update call SpectatorView with the
            // current toggle, even when spectator view was already on.
            _ActivateSpectViewLast = !SpectatorData._ActivateSpectView;

            SpectatorData.ViewDistance = GetViewDistance();
        }
        #endregion Activate()

        #region Deactivate()
        /// <summary>
        /// Hides the tip, removes the pane and then deactivates the base handler; an exception from
        /// any step is swallowed and the steps after it do not run.
        /// </summary>
        public override void Deactivate()
        {
            try
            {
                base.Session.UserInterface.HideTip();
                VrTools.RemoveMenuPaneItems(this._pane);
                base.Session.UserInterface.Panes.Remove(this._pane);
                this._pane = null;
                base.Deactivate();
            }
            catch { }
        }
        #endregion Deactivate()

        #region PopulateRightAttachedPane(VrSession session)
        /// <summary>
        /// Creates the pane on first use and empties it on later calls, then fills it with the tip,
        /// a header, the distance selector and the two command buttons.
        /// </summary>
        private void PopulateRightAttachedPane(VrSession session)
        {
            if (_pane == null)
            {
                _pane = VrTools.GetInterfaceMenuPane(session, false, 0.18, 0.1);
            }
            else
            {
                VrTools.RemoveMenuPaneItems(this._pane);
            }

            base.Session.UserInterface.ShowTip(
                    "Spectator camera interface \r\n" + 
                    "Press trigger to set \r\n" + 
                    "Press grip to move", this._pane, false);

            // Add header
            _pane.Items.Add(new VrMenuHeader("Distance to Camera (m)"));
            // Add View Distance Selector
            _pane.Items.Add(new VrMenuSelector(_ViewDistance[_ViewDistanceIndex], this._ViewDistance, delegate (string s)
            {
                // The selector callback only stores the index; Update sees it differ from
                // _ViewDistanceIndexLast and applies the new distance there.
                _ViewDistanceIndex = _ViewDistance.IndexOf(s);
            }));
            // Synced here so rebuilding the pane is not taken as a distance change.
            _ViewDistanceIndexLast = _ViewDistanceIndex;

            // Add empty menu line
            _pane.Items.Add(new VrMenuNewLine());
            // Add View Spectator 
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2ActivateSpectView"));
            // Add empty menu line
            _pane.Items.Add(new VrMenuNewLine());
            // Add Activate demo mode 
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2ActivateDemoMode"));
        }
        #endregion PopulateRightAttachedPane(VrSession session)

        #region Update(VrUpdateArgs args)
        /// <summary>
        /// Per-frame driver, in order: draw or refresh the avatar, apply a spectator toggle change,
        /// apply a distance change, then either place the camera on a trigger press or drag it with
        /// the right grip. Placement and each drag step return early, so the closing block only
        /// runs when neither happened.
        /// </summary>
        public override void Update(VrUpdateArgs args)
        {
            // InitAvatar is retried every frame while the avatar list is empty, e.g. until the
            // flat view's graphic collection becomes available.
            if (SpectatorData._ActivateSpectView && SpectatorData.AvatarTempGraphic.Count == 0)
            {
                // Draw avatar
                InitAvatar(args);
            }
            else if (SpectatorData._ActivateSpectView)
            {
                // Update position of avatar
                SpectatorData.UpdateAvatar(args);
            }

            Matrix4 ControllerPosition = args.Right.Controller.PointerTransform;
            ControllerPosition.CleanRigid();

            if (SpectatorData._ActivateSpectView != _ActivateSpectViewLast)
            {
                _ActivateSpectViewLast = SpectatorData._ActivateSpectView;
                SpectatorView(SpectatorData._ActivateSpectView);
                // Turning spectator view off deletes both the avatar and the camera marker;
                // turning it on again redraws the avatar on the next frame because its list is
                // empty.
                if (!SpectatorData._ActivateSpectView)
                {
                    SpectatorData.ClearAvatarTempGraphic();
                    SpectatorData.ClearCameraTempGraphic();
                }
            }

            if (_ViewDistanceIndexLast != _ViewDistanceIndex)
            {
                _ViewDistanceIndexLast = _ViewDistanceIndex;
                SpectatorData.ViewDistance = GetViewDistance();
                // Only an already drawn marker is redrawn and flown to; with no camera placed yet,
                // the new distance waits for the next trigger press.
                if (SpectatorData.CameraTempGraphic.Count > 0 && SpectatorData._ActivateSpectView)
                {
                    SpectatorData.DisplayCamera(SpectatorData._LookAtFrame, 
                        SpectatorData.ViewDistance, out SpectatorData._ArrowEnd);
                    SpectatorData.SetFlyTo(SpectatorData._LookAtFrame, 
                        SpectatorData.ViewDistance);
                }
            }

            // A trigger press places the camera at the pointer, aimed at a point 0.15 m above the
            // headset along world z, with the arrow ViewDistance long. Example: a distance of 3
            // gives a far point 3 m from the pointer along that direction.
            if (SpectatorData._ActivateSpectView && args.PrimaryTriggerDownEvent)
            {
                Vector3 ArrowStart = ControllerPosition.Translation;
                Vector3 LookAtPoint = base.Session.Headset.Transform.Translation.
                    Add(new Vector3(0, 0, 0.15)) - ArrowStart;
                Vector3 LookAtDirection = LookAtPoint.Normalized();

                Vector3 ArrowEnd = ArrowStart.Add(LookAtDirection.Multiply(
                    SpectatorData.ViewDistance));

                // CalcLookAtFrame receives the pointer point first, so the frame's origin, and
                // with it the grab handle, lands at the pointer.
                SpectatorData._LookAtFrame = CalcLookAtFrame(ArrowStart, ArrowEnd);

                SpectatorData.DisplayCamera(SpectatorData._LookAtFrame,
                    SpectatorData.ViewDistance, out SpectatorData._ArrowEnd);
                SpectatorData.SetFlyTo(SpectatorData._LookAtFrame, SpectatorData.ViewDistance);
                return;
            }
            else if (
                SpectatorData._ActivateSpectView &&
                 args.Left.IsPressed(VrHandControllerButton.PrimaryHandTrigger) == false &&
                  args.Right.IsPressed(VrHandControllerButton.PrimaryHandTrigger) == true)
            {
                Vector3 RightController = ControllerPosition.Translation;
                // Same grab rule as SpectatorData.UpdateCameraLocation: within 0.2 m of the
                // handle, with only the right grip held.
                if (RightController.Distance(SpectatorData._ArrowEnd) < 0.2)
                {
                    if (!SpectatorData._AdjustArrowPosition)
                    {
                        SpectatorData._AdjustArrowPosition = true;
                        SpectatorData._LookAtFrameRelativeController = ControllerPosition.Inverse().
                            Multiply(SpectatorData._LookAtFrame);
                        return;
                    }
                    else
                    {
                        SpectatorData._LookAtFrame = ControllerPosition.Multiply(
                            SpectatorData._LookAtFrameRelativeController);
                        SpectatorData.DisplayCamera(SpectatorData._LookAtFrame,
                            SpectatorData.ViewDistance, out SpectatorData._ArrowEnd);
                        return;
                    }
                }
            }

            // Reached when no placement or drag step ran this frame: a grab that was running has
            // ended, so the flat view flies once to the final pose.
            if (SpectatorData._AdjustArrowPosition)
            {
                SpectatorData.SetFlyTo(SpectatorData._LookAtFrame, SpectatorData.ViewDistance);
            }
            SpectatorData._AdjustArrowPosition = false;
        }
        #endregion Update(VrUpdateArgs args)

        #region InitAvatar(VrUpdateArgs args)
        // Drawing avatar of the head and hand controllers that is presented in 2D view
        private void InitAvatar(VrUpdateArgs args)
        {
            DRAVEVIO.Robotics.RobotStudio.Stations.Forms.TemporaryGraphicCollection
                NormalGraphicControlTempGraphicCollection = ProcessPacHelper.
                GetNormalGraphicControlTempGraphicCollection();
            // Builds the avatar pieces in the order UpdateAvatar indexes them; each mesh that
            // fails to load is skipped, leaving fewer entries, while the body box is always added.
            if (NormalGraphicControlTempGraphicCollection != null && 
                SpectatorData.AvatarTempGraphic.Count == 0)
            {
                Matrix4 HeadPosition = base.Session.Headset.Transform;
                HeadPosition.CleanRigid();
                Matrix4 BottomOfHead = HeadPosition;
                // Same head-local offset that UpdateAvatar uses for the body point.
                BottomOfHead.TranslateLocal(0, -0.2, 0.1);

                // Draw VR glasses
                Mesh VRglasses = LoadRobotStudioModelMesh("VRglasses.rsgfx", 100, Color.Blue);
                if (VRglasses != null)
                {
                    SpectatorData.AvatarTempGraphic.Add(NormalGraphicControlTempGraphicCollection.
                        DrawMesh(BottomOfHead, VRglasses, false));
                }

                // Draw head avatar
                Mesh HeadAvatar = LoadModelMesh("AvatarHead.rsgfx", 100, Color.Gray);
                if (HeadAvatar != null)
                {
                    SpectatorData.AvatarTempGraphic.Add(NormalGraphicControlTempGraphicCollection.
                        DrawMesh(HeadPosition, HeadAvatar, false));
                }

                // Draw body
                Matrix4 Body2 = SpectatorData.CalcBodyPosition(BottomOfHead);
                // The body is a half-transparent box of 0.15 × 0.3 × 0.15 m at the pose from
                // CalcBodyPosition.
                SpectatorData.AvatarTempGraphic.Add(NormalGraphicControlTempGraphicCollection.
                    DrawBox(Body2, new Vector3(0.15, 0.3, 0.15), Color.FromArgb(100, Color.Blue)));

                // Draw left hand controller
                Matrix4 LeftHandController = SpectatorData.
                    CalcControllerPosition(args.Left.Controller.Transform);
                Mesh OculusRiftSLeft = LoadRobotStudioModelMesh("OculusRiftSLeft.rsgfx", 100, 
                    Color.Black);
                if (OculusRiftSLeft != null)
                {
                    SpectatorData.AvatarTempGraphic.Add(NormalGraphicControlTempGraphicCollection.
                        DrawMesh(LeftHandController, OculusRiftSLeft, false));
                }

                // Draw right hand controller
                Matrix4 RightHandController = SpectatorData.
                    CalcControllerPosition(args.Right.Controller.Transform);
                Mesh OculusRiftSRight = LoadRobotStudioModelMesh("OculusRiftSRight.rsgfx", 100,
                    Color.Black);
                if (OculusRiftSRight != null)
                {
                    SpectatorData.AvatarTempGraphic.Add(NormalGraphicControlTempGraphicCollection.
                        DrawMesh(RightHandController, OculusRiftSRight, false));
                }
            }
        }

        // Read mesh model from the file
        private Mesh LoadModelMesh(string FileName, int Alpha, Color Color)
        {
            string DirectoryPath = FileName;
            try
            {
                // Looks in a Models folder two directory levels above the executing assembly, e.g.
                // an assembly in X\bin gives X\Models\AvatarHead.rsgfx. The colour gets the given
                // alpha and is applied to the shape; any exception returns null, which callers
                // skip.
                DirectoryPath = IO.Path.Combine(IO.Path.GetDirectoryName(
                    IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + 
                    @"\Models\", FileName);
                DRAVEVIO.Robotics.RobotStudio.Stations.Mesh Model = DRAVEVIO.Robotics.RobotStudio.Stations.
                    Mesh.Load(DirectoryPath);
                DRAVEVIO.Robotics.RobotStudio.Stations.Material Material = new
                    DRAVEVIO.Robotics.RobotStudio.Stations.Material(Color.FromArgb(Alpha, Color));
                Model.Shape.SetEffect(-1, (GfxMaterialFilter)268304383, Material);
                return Model;
            }
            catch { }
            return null;
        }

        // Read mesh model from robot studio system directory
        private Mesh LoadRobotStudioModelMesh(string FileName, int Alpha, Color Color)
        {
            string DirectoryPath = FileName;
            try
            {
                // Same loading as LoadModelMesh, but from Graphics\Models under the API data
                // directory.
                DirectoryPath = IO.Path.Combine(ApiConfiguration.DataDirectory, "Graphics", 
                    "Models", FileName);
                DRAVEVIO.Robotics.RobotStudio.Stations.Mesh Model = DRAVEVIO.Robotics.RobotStudio.Stations.
                    Mesh.Load(DirectoryPath);
                DRAVEVIO.Robotics.RobotStudio.Stations.Material Material = new
                    DRAVEVIO.Robotics.RobotStudio.Stations.Material(Color.FromArgb(Alpha, Color));
                Model.Shape.SetEffect(-1, (GfxMaterialFilter)268304383, Material);
                return Model;
            }
            catch { }
            return null;
        }
        #endregion InitAvatar
        // Calculate frame seen from tip of arrow towards origo of arrow (the camera)
        private Matrix4 CalcLookAtFrame(Vector3 ArrowEnd, Vector3 ArrowStart)
        {
            // Builds a frame at the first argument with an axis toward the second, using world Z
            // as the reference up unless that axis is almost vertical, where world Y avoids a
            // degenerate plane.
            Vector3 z = ArrowStart.Subtract(ArrowEnd).Normalized();
            Vector3 up = new Vector3(0, 0, 1);
            if (z.AlmostEquals(up) || z.AlmostEquals(-up))
            {
                up = new Vector3(0, 1, 0);
            }
            Matrix4 matrix = Matrix4.FromTwoPointXZ(ArrowEnd, ArrowEnd.Add(z), ArrowEnd.Add(up));
            // Rebuilds the frame at the same origin from the first frame's y and x axes, which
            // sets the orientation the camera marker and SetFlyTo use.
            return Matrix4.FromTwoPointXZ(matrix.Translation, matrix.Translation.Add(new Vector3(matrix.y)), matrix.Translation.Add(new Vector3(matrix.x)));
        }

        #region GetViewDistance
        private double GetViewDistance()
        {
            double ViewDistance = 0;
            // Parses with the invariant culture so "7.5" reads as 7.5 under any locale; 2 is
            // returned if parsing fails.
            if (double.TryParse(_ViewDistance[_ViewDistanceIndex], NumberStyles.Float,
                CultureInfo.InvariantCulture, out ViewDistance))
            {
                return ViewDistance;
            }
            return 2;
        }
        #endregion GetViewDistance

        #region SpectatorView(bool Activate)
        // Find the FlatView if exist (multiple FlatView tabs not allowed)
        // Hide all other FlatView and restore after detach VR
        private void SpectatorView(bool Activate)
        {
            // With Activate true, brings forward graphic windows that cannot take focus and are
            // not in stereo; with false, brings forward those in a stereo mode. Each match is made
            // the active tab, shown and focused.
            foreach (Window window in UIEnvironment.Windows)
            {
                if (window.Control is GraphicControl)
                {
                    GraphicControl gc = (GraphicControl)window.Control;
                    var stereoMode = gc.StereoMode;
                    if ((!gc.CanFocus && Activate == true && stereoMode == GraphicStereoMode.OFF) ||
                        (Activate == false && stereoMode != GraphicStereoMode.OFF))
                    {
                        if (window.ActiveTab == false)
                        {
                            window.ActiveTab = true;
                        }

                        gc.Visible = true;
                        gc.BringToFront();
                        gc.Focus();
                    }
                }
            }
        }
        #endregion SpectatorView(bool Activate)

    }
}
