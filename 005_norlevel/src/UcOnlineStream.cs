/*
 * Hosts a WPF panel that pairs the active station's virtual controller with a real controller
 * found through a transfer relation, streams motion, IO and segment data from that real
 * controller, and replays it on the station's mechanisms. UpdateSelectedController builds the
 * PpInformationStream, InitStreaming hooks its five events, and DisconnectInfoStream unhooks the
 * same five. Stream events arrive through handlers that hand the work to the UI dispatcher, where
 * live samples move mechanisms and mirror IO values onto station signals. When streaming stops,
 * the stored samples and events are written one per line, and selecting a line poses the
 * mechanisms at that sample. _BlockUpdate and _BlockAnimation keep the checkbox and selection
 * handlers from re-entering while awaited work runs.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.Math;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Controller;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    public partial class UcOnlineStream : UserControl
    {
        /// <summary>
        /// Created only by UpdateSelectedController, and only when a real controller and a relation
        /// are both found; null otherwise, and every handler checks it before use.
        /// </summary>
        private PpInformationStream _Stream;
        /// <summary>
        /// Set while a checkbox handler awaits the stream, so that checkbox changes made in code,
        /// and clicks during the await, return early instead of starting or stopping the stream
        /// again.
        /// </summary>
        private bool _BlockUpdate;
        /// <summary>
        /// Time stamp of the last process signal that went to 1; zero means no start has been seen
        /// since streaming began, so no duration is printed.
        /// </summary>
        private uint _LastProcessStart;
        private int _PresentIndex;
        /// <summary>
        /// True while the result lists are being rebuilt or a selected pose is being applied; the
        /// selection handlers ignore changes while it is set, including those caused by AppendText.
        /// </summary>
        private bool _BlockAnimation = false;
        private StreamDisplayItem _LastSegmentData;
        private RsTarget _ActiveToPoint;
        private RsToolData _ActiveTool;
        /// <summary>
        /// Temporary graphics drawn in the station; they are deleted whenever the stream
        /// disconnects, starts or stops, or the controller begins executing.
        /// </summary>
        private readonly List<DRAVEVIO.Robotics.RobotStudio.Stations.Forms.TemporaryGraphic> _TempGraphicList = new List<DRAVEVIO.Robotics.RobotStudio.Stations.Forms.TemporaryGraphic>();
        /// <summary>
        /// Maps station IO signal names to their signals so that streamed IO changes can be copied
        /// onto the station; rebuilt on each controller lookup.
        /// </summary>
        private Dictionary<string, IOSignal> _StationIOs = new Dictionary<string, IOSignal>();

        public UcOnlineStream()
        {
            // The stream is looked up during construction, but Start and Stop stay disabled until
            // InitStreaming succeeds.
            this.InitializeComponent();
            this.UpdateSelectedController();
            this.m_Start.IsEnabled = false;
            this.m_Stop.IsEnabled = false;
            // ControllerManager events are static, so DeactivateControl must remove these handlers
            // or the manager keeps this control alive and keeps calling it.
            ControllerManager.ControllerAdded += new ControllerReferenceChangedEventHandler(this.ControllerManager_ControllerAdded);
            ControllerManager.ControllerRemoved += new ControllerReferenceChangedEventHandler(this.ControllerManager_ControllerRemoved);
        }

        private async void ControllerManager_ControllerRemoved(object sender, ControllerReferenceChangedEventArgs e)
        {
            // A removed controller may be the one the stream uses, so the stream is torn down and
            // the lookup rerun; streaming is set up again only if a relation is still found.
            this.DisconnectInfoStream();
            this.UpdateSelectedController();
            this.m_Start.IsEnabled = false;
            this.m_Stop.IsEnabled = false;
            if (!this.ValidRelationsFound)
                return;
            await this.InitStreaming();
        }

        private void ControllerManager_ControllerAdded(
          object sender,
          ControllerReferenceChangedEventArgs e)
        {
        }

        public void DeactivateControl()
        {
            // Removal works because delegates built from the same instance and method compare
            // equal to the ones added in the constructor.
            ControllerManager.ControllerAdded -= new ControllerReferenceChangedEventHandler(this.ControllerManager_ControllerAdded);
            ControllerManager.ControllerRemoved -= new ControllerReferenceChangedEventHandler(this.ControllerManager_ControllerRemoved);
            this.DisconnectInfoStream();
        }

        /// <summary>
        /// Clears the station graphics and the active target and tool even when no stream exists;
        /// the stream part is skipped when _Stream is null.
        /// </summary>
        private void DisconnectInfoStream()
        {
            this.ClearTempGraphicList();
            this._ActiveToPoint = null;
            this._ActiveTool = null;
            if (this._Stream == null)
                return;
            this._Stream._AllSubscriptions.Clear();
            // Removes the same five handlers InitStreaming adds, so a later InitStreaming on a new
            // stream does not leave this control attached to the old one.
            this._Stream.MoveMechanism -= new PpInformationStream.PathItemEventHandler(this._Stream_MoveMechanism);
            this._Stream.StreamingStatus -= new PpInformationStream.StreamingStatusEventHandler(this._Stream_StreamingStatus);
            this._Stream.IoChange -= new PpInformationStream.IoChangeEventHandler(this._Stream_IoChange);
            this._Stream.ControllerExecutionStateChange -= new PpInformationStream.ControllerExecutionEventHandler(this._Stream_ControllerExecutionStateChange);
            this._Stream.DisplayItem -= new PpInformationStream.StreamDisplayItemEventHandler(this._Stream_DisplayItem);
            this._Stream.DisconnectInfoStream();
        }

        public void ClearTempGraphicList()
        {
            // Any exception from Delete is swallowed; when one is thrown, the remaining graphics
            // are not deleted and the list keeps all of its entries.
            try
            {
                foreach (DRAVEVIO.Robotics.RobotStudio.Stations.Forms.TemporaryGraphic temporaryGraphic in this._TempGraphicList)
                    temporaryGraphic.Delete();
                this._TempGraphicList.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// True exactly when UpdateSelectedController found both a real controller and a relation
        /// and built a stream.
        /// </summary>
        public bool ValidRelationsFound => this._Stream != null;

        /// <summary>
        /// Returns false and leaves the UI as it is when there is no stream. Otherwise the monitor
        /// and tab controls stay disabled while the stream initializes; on success the handlers are
        /// attached and a summary of the subscriptions is written to the motion box; on failure
        /// DeactivateInterface writes the connection message.
        /// </summary>
        public async Task<bool> InitStreaming()
        {
            bool result = false;
            if (this._Stream != null)
            {
                this.m_grMonitor.IsEnabled = false;
                this.m_TabControl.IsEnabled = false;
                result = await this._Stream.InitializeStreaming();
                if (result)
                {
                    this._Stream.MoveMechanism += new PpInformationStream.PathItemEventHandler(this._Stream_MoveMechanism);
                    this._Stream.StreamingStatus += new PpInformationStream.StreamingStatusEventHandler(this._Stream_StreamingStatus);
                    this._Stream.IoChange += new PpInformationStream.IoChangeEventHandler(this._Stream_IoChange);
                    this._Stream.ControllerExecutionStateChange += new PpInformationStream.ControllerExecutionEventHandler(this._Stream_ControllerExecutionStateChange);
                    this._Stream.DisplayItem += new PpInformationStream.StreamDisplayItemEventHandler(this._Stream_DisplayItem);
                    this.m_Motion.AppendText("Mechanism Subscriptions:\r");
                    foreach (StreamMechUnitSubscription mechUnit in this._Stream._AllSubscriptions.MechUnits)
                        this.m_Motion.AppendText(mechUnit.ToString() + "\r");
                    this.m_Motion.AppendText("IO Subscriptions:\r");
                    // Only IO subscriptions marked valid are listed, although all of them stay in
                    // the subscription set.
                    foreach (StreamIO streamIo in this._Stream._AllSubscriptions.IO.StreamIOs)
                    {
                        if (streamIo.IsValid)
                            this.m_Motion.AppendText(streamIo.ToString() + "\r");
                    }
                    this.m_Motion.AppendText("Logging Rate: " + this._Stream._AllSubscriptions.IO.Settings.Rate.ToString() + "\r");
                    this.m_Motion.AppendText("Logging Latency: " + this._Stream._AllSubscriptions.IO.Settings.Latency.ToString() + "\r");
                    // Start is enabled and Stop disabled here; StreamStreamingStatus switches them
                    // once the stream reports that it has started.
                    this.m_Start.IsEnabled = true;
                    this.m_Stop.IsEnabled = false;
                    this.m_StreamDuringExecution.IsEnabled = true;
                    this.m_grMonitor.IsEnabled = true;
                    this.m_TabControl.IsEnabled = true;
                }
                else
                    this.DeactivateInterface();
            }
            return result;
        }

        private void _Stream_ControllerExecutionStateChange(object r, bool Executing)
        {
            // The stream may raise this event off the UI thread, so the work is queued on the
            // dispatcher before any control is touched.
            this.Dispatcher.BeginInvoke((Delegate)new Action(async () => await this.StreamControllerExecutionStateChange(r, Executing)));
        }

        private async Task StreamControllerExecutionStateChange(object r, bool Executing)
        {
            // When the controller starts executing, the active target and its graphics are
            // dropped. When it stops, UpdateStopState runs only if stream-during-execution is
            // explicitly unchecked; a null IsChecked does nothing.
            if (Executing)
            {
                this._ActiveToPoint = null;
                this.ClearTempGraphicList();
            }
            else if (this.m_StreamDuringExecution.IsChecked.HasValue && !this.m_StreamDuringExecution.IsChecked.Value)
                await this.UpdateStopState();
        }

        /// <summary>
        /// Disables the monitor controls and explains in the motion box that no relation to a real
        /// controller was found.
        /// </summary>
        public void DeactivateInterface()
        {
            this.m_StreamDuringExecution.IsEnabled = false;
            this.m_grMonitor.IsEnabled = false;
            this.m_TabControl.IsEnabled = false;
            this.m_Motion.AppendText("Not able to connect\r");
            this.m_Motion.AppendText("to a real controller.\r");
            this.m_Motion.AppendText("Relation not found.\r");
            this.m_Motion.AppendText("Create a relation.\r");
        }

        private void UpdateSelectedController()
        {
            // Both text boxes are emptied and _Stream is reset first, so an early return below
            // leaves the panel with no stream and ValidRelationsFound false.
            this.m_Events.Document.Blocks.Clear();
            this.m_Motion.Document.Blocks.Clear();
            this.m_Motion.AppendText("Setting up Streaming\r");
            this._Stream = null;
            Station activeStation = Station.ActiveStation;
            if (activeStation == null)
                return;
            RapidTaskContext taskContext = activeStation.ActiveTask.GetTaskContext();
            this._StationIOs.Clear();
            // Signal names must be unique, since Dictionary.Add throws on a repeated key.
            IOSignalCollection ioSignals = activeStation.IOSignals;
            if (ioSignals.Count > 0)
            {
                for (int index = 0; index < ioSignals.Count; ++index)
                    this._StationIOs.Add(ioSignals[index].Name, ioSignals[index]);
            }
            RobControllerConnection virtualConnection = taskContext?.RobControllerConnection;
            if (virtualConnection == null)
                return;
            string systemId = virtualConnection.ControllerInfo.SystemId;
            // Identifies the virtual controller by system id, name and IP address; OnlineHelper
            // uses it to find the real connection and the relation that link to it.
            ControllerID vc = new ControllerID(systemId, virtualConnection.ControllerInfo.Name, virtualConnection.ControllerInfo.IPAddress, true);
            TransferRelation relation;
            RobControllerConnection realConnection = OnlineHelper.GetMatchingRealRobControllerConnection(vc, out relation);
            if (realConnection == null || relation == null)
                return;
            this.m_Motion.AppendText("Relation: " + relation.Name + "\r");
            this.m_Motion.AppendText("VC: " + vc.ToString() + "\r");
            this.m_Motion.AppendText("RC: " + realConnection.ControllerInfo.Name + " (" + realConnection.ControllerInfo.IPAddress + ")\r");
            this._Stream = new PpInformationStream(activeStation, realConnection);
            // The virtual system id is kept so that replay can find the station's RsIrc5Controller
            // through GetIrc5ControllerFromSystemId.
            this._Stream.VirtualControllerSystemId = systemId;
        }

        private async void m_Start_Click(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockUpdate)
                return;
            await this._Stream.TryStartInfostream();
        }

        private async void m_Stop_Click(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockUpdate)
                return;
            await this._Stream.Stop();
        }

        private async void m_StreamContinuously_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockUpdate)
                return;
            // The flag is held across the await so that clicks and checkbox changes made meanwhile
            // return at the guard instead of issuing a second Stop.
            this._BlockUpdate = true;
            await this._Stream.Stop();
            this._BlockUpdate = false;
        }

        private async void m_StreamContinuously_Checked(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockUpdate)
                return;
            this._BlockUpdate = true;
            // Continuous streaming and stream-during-execution are mutually exclusive; unchecking
            // the other box while _BlockUpdate is set makes its Unchecked handler return without
            // stopping the stream.
            if (this.m_StreamDuringExecution.IsChecked.Value)
                this.m_StreamDuringExecution.IsChecked = new bool?(false);
            await this._Stream.TryStartInfostream();
            this._BlockUpdate = false;
        }

        private async void m_StreamDuringExecution_Checked(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockUpdate)
                return;
            this._BlockUpdate = true;
            // The stream is told to run during execution, but it is started now only if the
            // controller is currently stopped.
            this._Stream.RunDuringExecution = this.m_StreamDuringExecution.IsChecked.Value;
            if (await this._Stream.GetControllerExecutionState() == RobControllerExecutionState.Stopped)
            {
                await this._Stream.TryStartInfostream();
            }
            this._BlockUpdate = false;
        }

        private async void m_StreamDuringExecution_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockUpdate)
                return;
            this._BlockUpdate = true;
            // Clears the run-during-execution setting and stops the stream at once only when the
            // controller is stopped.
            this._Stream.RunDuringExecution = this.m_StreamDuringExecution.IsChecked.Value;
            if (await this._Stream.GetControllerExecutionState() == RobControllerExecutionState.Stopped)
                await this._Stream.Stop();
            this._BlockUpdate = false;
        }

        private async void m_Motion_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockAnimation)
                return;
            this._BlockAnimation = true;
            int charOffsetToFirstContent;
            // Moving back int.MinValue lines stops at the first line and reports the negative
            // number of lines actually moved, so negating it gives the zero-based line of the
            // caret. For example, a caret on the fourth line gives -3, so resultIndex is 3. Each
            // stored sample was written as one line, so the line index is also the sample index.
            this.m_Motion.Selection.Start.GetLineStartPosition(int.MinValue, out charOffsetToFirstContent);
            int resultIndex = -charOffsetToFirstContent;
            if (resultIndex < 0)
                resultIndex = 0;
            StreamTimeStampController resultListItem = this._Stream.StoredResults.GetResultListItem(resultIndex);
            if (resultListItem != null)
            {
                // Non-robot units are positioned first, and robots in a second pass.
                foreach (StreamTimeStampMechUnit mechUnitStreamData in resultListItem.MechUnitStreamDataList)
                {
                    if (mechUnitStreamData.MechUnitType != RobMechUnitType.Robot)
                        await this.MoveMechanism(this._Stream.VirtualControllerSystemId, mechUnitStreamData);
                }
                foreach (StreamTimeStampMechUnit mechUnitStreamData in resultListItem.MechUnitStreamDataList)
                {
                    if (mechUnitStreamData.MechUnitType == RobMechUnitType.Robot)
                    try
                    {
                        // Any failure in lookup, joint mapping or motion for a robot is swallowed,
                        // so one bad sample does not stop the other units from being posed.
                        RsTask task = this.GetIrc5ControllerFromSystemId(this._Stream.VirtualControllerSystemId).Tasks[mechUnitStreamData.TaskName];
                        double[] jointValues = task.Mechanism.GetJointValues();
                        if (task.Mechanism.MultiAxisRobot)
                        {
                            // A multi-axis robot receives six streamed axes into joints 0, 1, 3,
                            // 4, 5 and 6; joint 2 keeps its current value read from
                            // GetJointValues. For example, streamed axis index 2 goes to joint
                            // index 3.
                            jointValues[0] = mechUnitStreamData.AxesValues[0];
                            jointValues[1] = mechUnitStreamData.AxesValues[1];
                            jointValues[3] = mechUnitStreamData.AxesValues[2];
                            jointValues[4] = mechUnitStreamData.AxesValues[3];
                            jointValues[5] = mechUnitStreamData.AxesValues[4];
                            jointValues[6] = mechUnitStreamData.AxesValues[5];
                        }
                        else
                        {
                            int[] activeJoints = task.Mechanism.GetActiveJoints();
                            for (int index = 0; index < jointValues.Length; ++index)
                                jointValues[index] = mechUnitStreamData.AxesValues[activeJoints[index] - 1];
                        }
                        // The threshold is pi/180, one degree in radians; a change of at least
                        // that on any joint is animated, and smaller changes are set directly and
                        // redrawn.
                        if (UcOnlineStream.IsLargeMove(task.Mechanism, jointValues, 0.017453292519943295))
                        {
                            await MoveToHelper.AnimateRobotJointMoveRS(task.Mechanism, jointValues, 10, false);
                        }
                        else
                        {
                            task.Mechanism.SetJointValues(jointValues, false);
                            GraphicControl.ActiveGraphicControl.Update();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            this._BlockAnimation = false;
        }

        /// <summary>
        /// Works like m_Motion_SelectionChanged, but the selected line is an event, so its time
        /// stamp is used to find the motion sample to apply.
        /// </summary>
        private async void m_Events_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (this._Stream == null || this._BlockAnimation)
                return;
            this._BlockAnimation = true;
            int charOffsetToFirstContent;
            this.m_Events.Selection.Start.GetLineStartPosition(int.MinValue, out charOffsetToFirstContent);
            int resultIndex = -charOffsetToFirstContent;
            if (resultIndex < 0)
                resultIndex = 0;
            if (resultIndex >= 0 && resultIndex < this._Stream.StoredResults.EventStreamDataList.Count)
            {
                // An event line holds either a display item or an IO event; both carry a time
                // stamp, and for any other type the time stamp stays zero.
                StreamDisplayItem eventStreamData1 = this._Stream.StoredResults.EventStreamDataList[resultIndex] as StreamDisplayItem;
                StreamTimeStampIoEvent eventStreamData2 = this._Stream.StoredResults.EventStreamDataList[resultIndex] as StreamTimeStampIoEvent;
                uint timeStamp = 0;
                if (eventStreamData1 != null)
                {
                    timeStamp = eventStreamData1.TimeStamp;
                    Logger.AddMessage(new LogMessage("Line: " + resultIndex.ToString() + " TimeStamp: " + eventStreamData1.TimeStamp.ToString(), LogMessageSeverity.Information));
                }
                else if (eventStreamData2 != null)
                {
                    timeStamp = eventStreamData2.TimeStamp;
                    Logger.AddMessage(new LogMessage("Line: " + resultIndex.ToString() + " TimeStamp: " + eventStreamData2.TimeStamp.ToString(), LogMessageSeverity.Information));
                }
                // Looks up the stored controller sample for the chosen time stamp, so the
                // mechanisms show the pose they had when the event occurred.
                StreamTimeStampController controllerTimeStamp = this._Stream.StoredResults.GetStreamTimeStampController(timeStamp);
                foreach (StreamTimeStampMechUnit mechUnitStreamData in controllerTimeStamp.MechUnitStreamDataList)
                {
                    if (mechUnitStreamData.MechUnitType != RobMechUnitType.Robot)
                    {
                        await this.MoveMechanism(this._Stream.VirtualControllerSystemId, mechUnitStreamData);
                        // Each non-robot unit is redrawn right after it moves.
                        GraphicControl.ActiveGraphicControl.Update();
                    }
                }
                foreach (StreamTimeStampMechUnit mechUnitStreamData in controllerTimeStamp.MechUnitStreamDataList)
                {
                    if (mechUnitStreamData.MechUnitType == RobMechUnitType.Robot)
                    try
                    {
                        RsTask task = this.GetIrc5ControllerFromSystemId(this._Stream.VirtualControllerSystemId).Tasks[mechUnitStreamData.TaskName];
                        double[] jointValues = task.Mechanism.GetJointValues();
                        if (task.Mechanism.MultiAxisRobot)
                        {
                            jointValues[0] = mechUnitStreamData.AxesValues[0];
                            jointValues[1] = mechUnitStreamData.AxesValues[1];
                            jointValues[3] = mechUnitStreamData.AxesValues[2];
                            jointValues[4] = mechUnitStreamData.AxesValues[3];
                            jointValues[5] = mechUnitStreamData.AxesValues[4];
                            jointValues[6] = mechUnitStreamData.AxesValues[5];
                        }
                        else
                        {
                            int[] activeJoints = task.Mechanism.GetActiveJoints();
                            for (int index = 0; index < jointValues.Length; ++index)
                                jointValues[index] = mechUnitStreamData.AxesValues[activeJoints[index] - 1];
                        }
                        if (UcOnlineStream.IsLargeMove(task.Mechanism, jointValues, 0.017453292519943295))
                        {
                            await MoveToHelper.AnimateRobotJointMoveRS(task.Mechanism, jointValues, 10, false);
                        }
                        else
                        {
                            task.Mechanism.SetJointValues(jointValues, false);
                            GraphicControl.ActiveGraphicControl.Update();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            this._BlockAnimation = false;
        }

        /// <summary>
        /// Pairs current and target joint values, takes the largest absolute difference and
        /// compares it with LargeAngle. Zip stops at the shorter array, and two empty arrays make
        /// Max throw, which the callers' catch blocks absorb. For example, current {0, 0.5} and
        /// target {0.01, 0.52} give a largest difference of 0.02, which is at least one degree
        /// (about 0.01745), so the move counts as large.
        /// </summary>
        private static bool IsLargeMove(Mechanism Mech, double[] jvTo, double LargeAngle) => Enumerable.Zip<double, double, double>(Mech.GetJointValues(), jvTo, (from, to) => System.Math.Abs(to - from)).Max() >= LargeAngle;

        /// <summary>
        /// Hands display items to the UI thread, as the other stream handlers do.
        /// </summary>
        private void _Stream_DisplayItem(object r, StreamDisplayItem DisplayItem) => this.Dispatcher.BeginInvoke((Delegate)new Action(() => this.StreamDisplayItem(r, DisplayItem)));

        private void StreamDisplayItem(object r, StreamDisplayItem DisplayItem)
        {
            // Only segment-coordinate items are kept; the label shows the last one received.
            if (DisplayItem.InfoStreamMocSignalType != InfoStreamMocSignalType.SegCoordinates)
                return;
            this._LastSegmentData = DisplayItem;
            this.m_TargetName.Content = (object)DisplayItem.ToString();
        }

        private void _Stream_StreamingStatus(object r, bool Status) => this.Dispatcher.BeginInvoke((Delegate)new Action(async () => await this.StreamStreamingStatus(r, Status)));

        private async Task StreamStreamingStatus(object r, bool Status)
        {
            // Graphics are cleared on every status change, start or stop.
            this.ClearTempGraphicList();
            if (Status)
            {
                this.m_Start.IsEnabled = false;
                this.m_StreamDuringExecution.IsEnabled = false;
                // Selection handling is blocked from the moment streaming starts, so clicks in the
                // live output do not pose mechanisms until the stored results are loaded.
                this._BlockAnimation = true;
                this._LastProcessStart = 0U;
                this.m_Motion.Document.Blocks.Clear();
                this.m_Motion.AppendText("Streaming Started\r");
                this.m_Events.Document.Blocks.Clear();
                this.m_Stop.IsEnabled = true;
            }
            else
            {
                // On stop, both boxes are rebuilt from the stored results, one line per sample and
                // one line per event, keeping line numbers aligned with list indexes for the
                // selection handlers.
                Logger.AddMessage(new LogMessage("Streaming Stopped, reading in data: " + this._Stream.StoredResults.MechUnitStreamDataList.Count.ToString(), LogMessageSeverity.Information));
                this._BlockAnimation = true;
                this.m_Start.IsEnabled = false;
                this.m_StreamDuringExecution.IsEnabled = false;
                this.m_Stop.IsEnabled = false;
                this.m_Motion.Document.Blocks.Clear();
                this.m_Motion.Document.PageWidth = 1000.0;
                // ResetTimeStamp and UpdateTargetName run before the lines are built, so the text
                // is produced after the stored results have been prepared.
                this._Stream.StoredResults.ResetTimeStamp();
                int waitCount = 0;
                await this._Stream.UpdateTargetName();
                foreach (StreamTimeStampController controllerTimeStamp in this._Stream.StoredResults.MechUnitStreamDataList)
                {
                    string line = string.Empty;
                    foreach (StreamTimeStampMechUnit mechUnitStreamData in controllerTimeStamp.MechUnitStreamDataList)
                    {
                        string separator = line.Length > 0 ? " | " : "";
                        // The first unit in a sample is formatted with ToString(true) and the rest
                        // with ToString(false), joined by " | ", so a line reads like "first |
                        // second".
                        line = line + separator + mechUnitStreamData.ToString(line.Length == 0);
                    }
                    this.m_Motion.AppendText(line + "\r");
                    ++waitCount;
                    // Every 101 lines the loop yields for a millisecond so the dispatcher can
                    // render and stay responsive during a long load.
                    if (waitCount > 100)
                    {
                        await Task.Delay(1);
                        waitCount = 0;
                    }
                }
                this.m_Events.Document.Blocks.Clear();
                foreach (object obj in this._Stream.StoredResults.EventStreamDataList)
                {
                    this.m_Events.AppendText(obj.ToString() + "\r");
                    ++waitCount;
                    // The counter carries over from the motion loop; events yield for 5 ms after
                    // every 11 lines.
                    if (waitCount > 10)
                    {
                        await Task.Delay(5);
                        waitCount = 0;
                    }
                }
                // Selection replay is allowed again only after both lists are complete, so indexes
                // always match stored entries.
                this._BlockAnimation = false;
                Logger.AddMessage(new LogMessage("Streaming data load complete", LogMessageSeverity.Information));
                this.m_Start.IsEnabled = true;
                this.m_StreamDuringExecution.IsEnabled = true;
                await this.UpdateStopState();
            }
        }

        /// <summary>
        /// Flies the view in the first window whose graphic control can take focus and is in
        /// monographic mode, over 0.3 time units, and then stops; if no window matches, nothing
        /// happens.
        /// </summary>
        public static void SetFlyTo(Vector3 LookAt, Vector3 LookFrom)
        {
            foreach (DRAVEVIO.Robotics.RobotStudio.Environment.Window window in UIEnvironment.Windows)
            {
                if (window.Control is GraphicControl)
                {
                    GraphicControl control = (GraphicControl)window.Control;
                    GraphicStereoMode stereoMode = control.StereoMode;
                    if (((System.Windows.Forms.Control)control).CanFocus && stereoMode == GraphicStereoMode.MonographicMode)
                    {
                        control.FlyTo(LookAt, LookFrom, 0.3f);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the X and Y angles between the active tool frame and the target's reference frame
        /// in whole degrees; _ActiveTool must be set whenever _ActiveToPoint is. Without a target
        /// both labels show "-".
        /// </summary>
        private void UpdateOrientDisplay()
        {
            if (this._ActiveToPoint != null)
            {
                Matrix4 toolMatrix = this._ActiveTool.Frame.GlobalMatrix;
                Matrix4 targetReferenceMatrix = this._ActiveToPoint.ReferenceFrame.GlobalMatrix;
                Vector3 angleXys = toolMatrix.GetAngleXYS(targetReferenceMatrix);
                this.m_Orient_x.Content = (object)Globals.RadToDeg(angleXys.x).ToString("0");
                this.m_Orient_y.Content = (object)Globals.RadToDeg(angleXys.y).ToString("0");
            }
            else
            {
                this.m_Orient_x.Content = (object)"-";
                this.m_Orient_y.Content = (object)"-";
            }
        }

        /// <summary>
        /// Takes the third '|' field and returns its text up to the first ',' or '\'; for example,
        /// "a|b|T10,x" gives "T10". With fewer than three fields the result is empty.
        /// </summary>
        private string GetTargetNameFromSegmentChange(string SegmentChange)
        {
            string[] parts = SegmentChange.Split('|');
            return parts.Length < 3 ? string.Empty : parts[2].Split(new char[2]
            {
        ',',
        '\\'
            }).First<string>();
        }

        private void _Stream_IoChange(
          StreamIO r,
          StreamTimeStampIoEvent Result)
        {
            this.Dispatcher.BeginInvoke((Delegate)new Action(() => this.StreamIoChange(r, Result)));
        }

        private void StreamIoChange(StreamIO r, StreamTimeStampIoEvent Result)
        {
            // A streamed signal is copied onto the station signal it maps to, if one with that
            // name exists; other signals are only listed when they are process signals.
            if (this._StationIOs.ContainsKey(r.MapToStationIO))
                this._StationIOs[r.MapToStationIO].Value = Result.Value;
            if (!r.ProcessOnSignal)
                return;
            string duration = string.Empty;
            // A value of 1 marks a process start. Any other value reports the time since the last
            // start, divided by 1000 and printed with three decimals; for example, a start at
            // 12000 and an end at 14500 print " : 2.500".
            if (Result.Value == 1.0)
            {
                this._LastProcessStart = Result.TimeStamp;
            }
            else if (this._LastProcessStart > 0U)
            {
                double seconds = (double)(Result.TimeStamp - this._LastProcessStart) / 1000.0;
                duration = " : " + seconds.ToString("0.000");
            }
            string line = Result.GetTimeStampAsString() + " : " + r.TaskName + " : " + r.Name + " : " + Result.Value.ToString() + duration;
            this.m_Motion.AppendText(line + "\r");
        }

        private void _Stream_MoveMechanism(
          string VirtualControllerSystemId,
          StreamTimeStampMechUnit e)
        {
            // Live motion samples are queued on the UI thread, where mechanisms and graphics can
            // be changed.
            this.Dispatcher.BeginInvoke((Delegate)new Action(async () => await this.MoveMechanism(VirtualControllerSystemId, e)));
        }

        /// <summary>
        /// Applies one streamed sample to the matching station mechanism. Robots take joint values,
        /// with axes mapped as needed, and are redrawn. External axes and manipulators are matched
        /// by unit name within the task. Other unit types are ignored, and any exception is
        /// swallowed.
        /// </summary>
        private async Task MoveMechanism(
          string VirtualControllerSystemId,
          StreamTimeStampMechUnit e)
        {
            RsIrc5Controller controllerFromSystemId = this.GetIrc5ControllerFromSystemId(VirtualControllerSystemId);
            if (controllerFromSystemId == null)
                return;
            try
            {
                RsTask task = controllerFromSystemId.Tasks[e.TaskName];
                if (e.MechUnitType == RobMechUnitType.Robot)
                {
                    double[] jointValues = task.Mechanism.GetJointValues();
                    if (task.Mechanism.MultiAxisRobot)
                    {
                        jointValues[0] = e.AxesValues[0];
                        jointValues[1] = e.AxesValues[1];
                        jointValues[3] = e.AxesValues[2];
                        jointValues[4] = e.AxesValues[3];
                        jointValues[5] = e.AxesValues[4];
                        jointValues[6] = e.AxesValues[5];
                        await task.Mechanism.SetJointValuesAsync(jointValues, false);
                    }
                    else if (e.AxesValues.Length != jointValues.Length)
                    {
                        int[] activeJoints = task.Mechanism.GetActiveJoints();
                        for (int index = 0; index < jointValues.Length; ++index)
                            jointValues[index] = e.AxesValues[activeJoints[index] - 1];
                        await task.Mechanism.SetJointValuesAsync(jointValues, false);
                    }
                    else
                        await task.Mechanism.SetJointValuesAsync(e.AxesValues, false);
                    // The orientation labels are refreshed only when a target is active, since the
                    // angles need the robot's new pose.
                    if (this._ActiveToPoint != null)
                        this.UpdateOrientDisplay();
                    GraphicControl.ActiveGraphicControl.Update();
                    // The short delay after each robot pose gives the graphics time to render
                    // between consecutive samples.
                    await Task.Delay(TimeSpan.FromMilliseconds(5.0));
                }
                else if (e.MechUnitType == RobMechUnitType.External || e.MechUnitType == RobMechUnitType.Manipulator)
                {
                    RsMechanicalUnit[] unitsByTask = RsIrc5Controller.FindMechanicalUnitsByTask(task);
                    for (int index = 0; index < unitsByTask.Length; ++index)
                    {
                        if (unitsByTask[index].Name == e.MechUnitName)
                        {
                            double[] jointValues = unitsByTask[index].Mechanism.GetJointValues();
                            // When a unit's mechanism has as many joints as the sample has axes,
                            // the values are set directly; otherwise GetMechanismJointIndex gives,
                            // for each streamed axis, the zero-based mechanism joint it drives,
                            // and the other joints keep their current values.
                            if (jointValues.Length == e.AxesValues.Length)
                            {
                                unitsByTask[index].Mechanism.SetJointValues(e.AxesValues, false);
                                break;
                            }
                            int[] mechanismJointIndex = unitsByTask[index].GetMechanismJointIndex();
                            for (int axis = 0; axis < e.AxesValues.Length; ++axis)
                                jointValues[mechanismJointIndex[axis]] = e.AxesValues[axis];
                            unitsByTask[index].Mechanism.SetJointValues(jointValues, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches the active station's controllers in order and returns the first one with this
        /// system id, or null when none match; an active station is assumed.
        /// </summary>
        private RsIrc5Controller GetIrc5ControllerFromSystemId(
          string SystemId)
        {
            Station activeStation = Station.ActiveStation;
            for (int index = 0; index < activeStation.Irc5Controllers.Count; ++index)
            {
                if (activeStation.Irc5Controllers[index].SystemId == SystemId)
                    return activeStation.Irc5Controllers[index];
            }
            return null;
        }
    }
}
