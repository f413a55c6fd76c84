/*
 * Connects a robot controller's information stream to the station. It finds the mechanical units
 * of the selected motion tasks and the configured IO signals, defines stream channels for their
 * axes, motion signals and IO, and turns incoming samples into events and stored results.
 * InitializeStreaming must run first: it fills _AllSubscriptions, and its ChannelList maps each
 * channel id back to a mech unit or IO entry, which the ProtoBuf callback reads for every sample.
 * TryStartInfostream and Stop start and halt the flow, either called directly or from the
 * execution-state handler when RunDuringExecution is set. DisconnectInfoStream releases the
 * subscriptions, the stream and the status tool window.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
  public class PpInformationStream
  {
    /// <summary>
    /// Passed unchanged as the first argument of each MoveMechanism event; it stays empty unless a
    /// caller sets it.
    /// </summary>
    public string VirtualControllerSystemId { get; set; } = string.Empty;

    public delegate void ControllerExecutionEventHandler(object r, bool Executing);

    public delegate void IoChangeEventHandler(StreamIO r, StreamTimeStampIoEvent Result);

    public delegate void PathItemEventHandler(string VirtualControllerSystemId, StreamTimeStampMechUnit e);

    public delegate void StreamDisplayItemEventHandler(object r, StreamDisplayItem DisplayItem);

    public delegate void StreamIoDisplayItemEventHandler(object r, StreamIoDisplayItem IoDisplayItem);

    public delegate void StreamingStatusEventHandler(object r, bool Status);

    /// <summary>
    /// Raised from the ProtoBuf callback with a copy of a finished axis sample. This happens for
    /// every track sample, and for robot or positioner points once their axis data is valid.
    /// </summary>
    public event PathItemEventHandler MoveMechanism;

    /// <summary>
    /// Raised with true after TryStartInfostream starts the stream, and with false from Stop.
    /// </summary>
    public event StreamingStatusEventHandler StreamingStatus;

    /// <summary>
    /// Raised for each IO sample that yields valid data, with copies of the signal and its
    /// time-stamped event.
    /// </summary>
    public event IoChangeEventHandler IoChange;

    /// <summary>
    /// Raised on every controller execution state change; the flag is true only when the state is
    /// Running.
    /// </summary>
    public event ControllerExecutionEventHandler ControllerExecutionStateChange;

    /// <summary>
    /// Raised for six-field segment data and for fine point signals equal to 1, with the mech unit
    /// subscription as sender.
    /// </summary>
    public event StreamDisplayItemEventHandler DisplayItem;

    /// <summary>
    /// Raised when a process-on signal changes, with the text Proc ON or Proc OFF.
    /// </summary>
    public event StreamIoDisplayItemEventHandler IoDisplayItem;

    /// <summary>
    /// When true, the execution state handler starts the stream on Running and stops it on any
    /// other state; when false, streaming follows direct calls only.
    /// </summary>
    public bool RunDuringExecution { get; set; }

    /// <summary>
    /// Set from the controller version check in InitializeStreaming; selects the ProtoBuf protocol
    /// and callback instead of the string callback.
    /// </summary>
    private bool _UseProtoBuf;
    /// <summary>
    /// Ids returned by the mode, mastership and execution state subscriptions; DisconnectInfoStream
    /// releases them.
    /// </summary>
    private List<uint> _ContSubscriptions = new List<uint>();
    private List<uint> _TaskSubscriptions = new List<uint>();
    /// <summary>
    /// Connection used for the controller calls; it is null after DisconnectInfoStream or when the
    /// parameterless constructor is used, and most methods assume it is set.
    /// </summary>
    private RobControllerConnection _RealController;
    /// <summary>
    /// Holds the IO configuration, the discovered mech units, the channel id map and the process-on
    /// states; rebuilt by InitializeStreaming and read by the callbacks.
    /// </summary>
    public StreamSubscriptions _AllSubscriptions { get; } = new StreamSubscriptions();

    /// <summary>
    /// True once a start has gone through; cleared when a start fails and by Stop.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Set on each start so that the first motion sample afterwards becomes time zero; until then
    /// samples are stamped 0.
    /// </summary>
    private bool _ResetTimeOnFirstData;
    /// <summary>
    /// Controller time stamp of that first motion sample; later sample times are measured from it.
    /// </summary>
    private uint _startTime;
    /// <summary>
    /// Defaults for the rate and latency passed to each DefineMoc call; InitializeStreaming
    /// replaces them with the values in the IO subscription settings.
    /// </summary>
    private int _StreamRate = 2;
    private int _StreamLatency = 10;

    /// <summary>
    /// Samples and events collected by the callback; cleared on every start attempt.
    /// </summary>
    public StreamControllerResults StoredResults = new StreamControllerResults();

    /// <summary>
    /// uint.MaxValue marks that no stream callback is subscribed yet. InitInfoStream subscribes
    /// only while it holds this value, so a repeated initialization adds no second callback.
    /// </summary>
    private uint _cookie = uint.MaxValue;
    private uint _endOfSlice = uint.MaxValue;

    /// <summary>
    /// Shared with the TPControl created in ActivateTpuMessagesWindow and updated by the mastership
    /// handler; its Id and name also identify and label the tool window.
    /// </summary>
    private ControllerStatusInfo _ControllerStatusInfo = new ControllerStatusInfo();
    /// <summary>
    /// Status control and its hosting tool window; created in ActivateTpuMessagesWindow and torn
    /// down by Remove_TpToolWindow.
    /// </summary>
    private TPControl _TpControl;
    private ToolWindow _TpToolWindow;

    public PpInformationStream()
    {
    }

    /// <summary>
    /// Captures the connection and builds the status info from its name and type, which later
    /// identify and label the status tool window.
    /// </summary>
    public PpInformationStream(Station stn, RobControllerConnection RealController)
    {
      _RealController = RealController;
      _ControllerStatusInfo = new ControllerStatusInfo(_RealController.ControllerInfo.Name, _RealController.ControllerInfo.Type);
    }

    /// <summary>
    /// Disconnect the controller
    /// </summary>
    public async System.Threading.Tasks.Task DisconnectInfoStream()
    {
      // Tears down in reverse order of setup. First the status window goes, then the event
      // subscriptions. After that the stream is stopped, its definitions are cleared and it is
      // disconnected. Any exception ends the sequence silently.
      try
      {
        Remove_TpToolWindow();
        if (_RealController is object)
        {
          await _RealController.TryUnsubscribe(_TaskSubscriptions);
          _TaskSubscriptions.Clear();
          await _RealController.TryUnsubscribe(_ContSubscriptions);
          _ContSubscriptions.Clear();
          if (_RealController.InfoStream is object)
          {
            _RealController.InfoStream.Stop().Wait();
            _RealController.InfoStream.UndefineAll().Wait();
            _RealController.InfoStream.Disconnect().Wait();
          }
        }

        _RealController = null;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Get the virtual or real RobControllerConnection
    /// </summary>
    /// <returns></returns>
    public RobControllerConnection GetRealRobControllerConnection()
    {
      return _RealController;
    }

    /// <summary>
    /// Get the controller execution state
    /// </summary>
    /// <returns>RobControllerExecutionState</returns>
    public async System.Threading.Tasks.Task<RobControllerExecutionState> GetControllerExecutionState()
    {
      // Undefined is returned when there is no connection.
      var exState = RobControllerExecutionState.Undefined;
      if (_RealController is object)
      {
        exState = await _RealController.Rapid.GetControllerExecutionState();
      }

      return exState;
    }

    /// <summary>
    /// Initialize the streaming.
    /// </summary>
    /// <returns>true</returns>
    public async System.Threading.Tasks.Task<bool> InitializeStreaming()
    {
      // Returns false without doing anything when no station is active. Otherwise the result is
      // that of InitInfoStream, and the status window is shown either way.
      var initOK = false;

      // is there an active station
      if (Station.ActiveStation is object)
      {
        var stn = Station.ActiveStation;
        // Is the controller 6.4 and above
        _UseProtoBuf = _RealController.CheckVersion(6, 4, 0);

        // get the controllers IOs and MechUnits
        var subscriptionDocName = OnLineHelperTools.Get_RC_SubscriptionsDocName(_RealController);
        // The IO subscription document is named per controller. When none is stored, a default set
        // is created and saved, so the next initialization loads it.
        _AllSubscriptions.IO = OnLineHelperTools.LoadIOSubscriptionsProjectDocument(stn, subscriptionDocName);
        if (_AllSubscriptions.IO is null)
        {
          _AllSubscriptions.IO = new ControllerInterfaceIOs();
          _AllSubscriptions.IO.CreateDefault();
          OnLineHelperTools.SaveIOSubscriptionsProjectDocument(stn, _AllSubscriptions.IO, subscriptionDocName);
        }

        // Rate and latency come from the document settings and are used by every channel that
        // InitInfoStream defines later.
        _StreamRate = _AllSubscriptions.IO.Settings.Rate;
        _StreamLatency = _AllSubscriptions.IO.Settings.Latency;

        //check the IOs
        await ValidateIoPoints();

        // Mech units must be known before InitInfoStream, which defines channels for each entry in
        // this list; the IO validity from the previous step decides which signals get channels.
        _AllSubscriptions.MechUnits = await GetControllerMechUnit();

        // Initialize the infostream
        initOK = await InitInfoStream();

        // The subscription ids go into _ContSubscriptions so that DisconnectInfoStream can release
        // them.
        if (initOK)
        {
          // subscribe events

          // watch auto mode
          _ContSubscriptions.Add(await _RealController.Controller.SubscribeOnModeChange(OnOperatingModeChange));

          // watch mastership changes
          _ContSubscriptions.AddRange(await _RealController.Mastership.Subscribe(new[] { RobMastershipResource.Rapid }, OnMastershipChange));

          // watch Execution state
          _ContSubscriptions.Add(await _RealController.Rapid.SubscribeOnControllerExecutionState(OnExecutionStateChange));
        }

        // show the controller status window
        await ActivateTpuMessagesWindow();
      }

      return initOK;
    }

    /// <summary>
    /// Marks each configured IO entry valid when a controller signal has exactly the same name,
    /// using case-sensitive comparison. A configured name the controller lacks stays in the list
    /// but is marked invalid, and InitInfoStream gives it no channel. Always returns true.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> ValidateIoPoints()
    {
      var searchSignalProps = new RobIOSignalSearchProperties() { Method = RobIOSignalSearchMethod.Any };
      // All controller signals are fetched once, so the name checks below need no further
      // controller calls.
      var controllerSigs = await _RealController.IO.SearchIOSignals(searchSignalProps);

      var signalList = new List<string>();
      for (int i = 0; i < controllerSigs.Length; i++)
        signalList.Add(controllerSigs[i].Name);

      for (int i = 0; i < _AllSubscriptions.IO.StreamIOs.Count; i++)
      {
        _AllSubscriptions.IO.StreamIOs[i].IsValid = signalList.Contains(_AllSubscriptions.IO.StreamIOs[i].Name);
      }

      return true;
    }

    // events

    private void OnOperatingModeChange(RobControllerOperatingMode state)
    {
      // Mirrors auto mode into the status control when one exists; any mode other than Auto clears
      // the flag.
      if (state == RobControllerOperatingMode.Auto)
      {
        if (_TpControl is object)
          _TpControl.ControllerInAuto = true;
      }
      else
      {
        if (_TpControl is object)
          _TpControl.ControllerInAuto = false;
      }
    }

    /// <summary>
    /// For a real controller whose mastership is not released, the Rapid info is built straight
    /// from the event arguments. When mastership is released, or on a virtual controller, the
    /// current Rapid mastership is queried instead, but only while connected. Exceptions are logged
    /// and leave the status unchanged.
    /// </summary>
    private async void OnMastershipChange(RobMastershipResource resource, RobMastershipStatus status, uint uid, bool heldByMe)
    {
      RobMastershipInfo mastershipInfoRapid = null;
      try
      {
        if (status != RobMastershipStatus.Released & (_RealController.ControllerInfo.Type == RobCtrlType.Real))
        {
          if (resource == RobMastershipResource.Rapid)
          {
            mastershipInfoRapid = RobMastershipInfo.FromStatus(_RealController, status, heldByMe);
          }
        }
        else
        {
          if (_RealController.IsConnected)
          {
            mastershipInfoRapid = await _RealController.Mastership.GetInfo(RobMastershipResource.Rapid);
          }
        }
      }
      catch (Exception ex)
      {
        DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex, false);
      }

      // Only HeldByMe is copied into the shared status info; when no info was obtained, the
      // previous value stays.
      if (mastershipInfoRapid is object)
      {
        _ControllerStatusInfo.MastershipRapid_HeldByMe = mastershipInfoRapid.HeldByMe;
      }
    }

    /// <summary>
    /// Walks every stored sample that has segment data, asks the controller to resolve that data
    /// and keeps the target name parsed from the reply. Samples without segment data keep their
    /// current ToTargetName. Lookups are awaited one after another, so the time grows with the
    /// number of such samples. Always returns true.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> UpdateTargetName()
    {
      foreach (var tsstrl in StoredResults.MechUnitStreamDataList)
      {
        foreach (var tsms in tsstrl.MechUnitStreamDataList)
        {
          if (tsms.NewSegmentData.Length > 0)
          {
            var segmentChange = await RobInfoStreamHelper.GetSegmentEventData(_RealController, tsms.NewSegmentData);
            tsms.ToTargetName = GetTargetNameFromSegmentChange(segmentChange);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Takes the third '|' field and cuts it at the first comma or backslash. For example, "a|b|
    /// pTarget10,x" gives "pTarget10". Fewer than three fields give an empty string.
    /// </summary>
    private string GetTargetNameFromSegmentChange(string SegmentChange)
    {
      string[] parts;
      parts = SegmentChange.Split('|');
      if (parts.Length < 3)
        return string.Empty;

      var targetParts = parts[2].Split(',', '\\');
      return targetParts[0].Trim();
    }

    /// <summary>
    /// The start or stop attempt is awaited before listeners are told, so
    /// ControllerExecutionStateChange runs after the stream has been switched.
    /// </summary>
    private async void OnExecutionStateChange(RobControllerConnection conn, RobControllerExecutionState state)
    {
      bool executing = state == RobControllerExecutionState.Running;
      if (RunDuringExecution)
      {
        if (state == RobControllerExecutionState.Running)
          await TryStartInfostream();
        else
          await Stop();
      }

      if(ControllerExecutionStateChange is object)
      ControllerExecutionStateChange(conn, executing);
    }

    /// <summary>
    /// _started is set before the calls and cleared by either catch, so it shows whether Start
    /// returned without error. The ProtoBuf protocol is set before Start. Because of
    /// ConfigureAwait(false), the rest of the method, including the StreamingStatus event, may run
    /// off the calling thread.
    /// </summary>
    public async System.Threading.Tasks.Task TryStartInfostream()
    {
      try
      {
        _started = true;

        if (_UseProtoBuf)
          await _RealController.InfoStream.SetProtocol(RobInfoStreamProtocol.ProtoBuf).ConfigureAwait(false);

        await _RealController.InfoStream.Start().ConfigureAwait(false);
      }
      catch (RobApiException ex) when (ex.RobHResult == RobApiHResult.NoTaskSelectedInEditor)
      {
        _started = false;
      }
      catch (Exception)
      {
        _started = false;
      }

      // Runs whether or not the start succeeded. Stored results are dropped, the time origin is
      // re-armed and each mech unit's task data is reset, so a new run begins from empty results.
      StoredResults.Clear();
      _ResetTimeOnFirstData = true;
      for (int i = 0; i < _AllSubscriptions.MechUnits.Count; i++)
        _AllSubscriptions.MechUnits[i].InitTaskData();

      if (_started)
        StreamingStatus(this, _started);
    }

    public async System.Threading.Tasks.Task Stop()
    {
      // Does nothing when the connection has no info stream; otherwise it stops the stream and
      // reports false.
      if (_RealController.InfoStream is object)
      {
        await _RealController.InfoStream.Stop();
        _started = false;
        StreamingStatus(this, _started);
      }
    }

    // logic to handle the stream

    private async System.Threading.Tasks.Task<List<StreamMechUnitSubscription>> GetControllerMechUnit()
    {
      // Builds the subscription list from the task panel. For each selected motion task, the first
      // Robot unit comes first, followed by any Staticpos or Track units of the same task; units
      // of other types are skipped. For example, a selected task with a robot, a track and a unit
      // of another type gives two entries, robot then track. A task without a Robot unit still
      // contributes its Staticpos and Track units.
      var infoStreams = new List<StreamMechUnitSubscription>();
      var tasks = await _RealController.Rapid.GetTaskPanel();
      for (var i = 0; i < tasks.Length; i++)
      {
        var task = tasks[i];

        // Non-motion tasks, and motion tasks that are not selected in the panel, get no
        // subscriptions.
        if (!(task.IsMotionTask && task.State == RobTaskSelectionState.Selected))
          continue;

        {
          // find the tip mech unit
          var tcpMechUnitName = await GetTcpMechUnitName(_RealController, task.Name);

          // if we found a TCP mech unit, add it to the subscription
          if (tcpMechUnitName != string.Empty)
          {
            var taskInfoStream = new StreamMechUnitSubscription(task.Name, tcpMechUnitName, RobMechUnitType.Robot);

            // The axis count decides how many joint channels InitInfoStream defines for this unit.
            var axesNo = await _RealController.Motion.GetNoOfAxes(tcpMechUnitName);
            taskInfoStream.NumberofRobotAxes = axesNo;

            infoStreams.Add(taskInfoStream);
          }

          // process all mechunits that are not the TCP
          var mechUnits = await _RealController.Motion.GetMechUnits(task.Name);
          for (int j = 0; j < mechUnits.Length; j++)
          {
            var mechUnitName = mechUnits[j];
            if (mechUnitName != tcpMechUnitName)
            {
              var mechUnitType = await _RealController.Motion.GetMechUnitType(mechUnitName);
              if (mechUnitType == RobMechUnitType.Staticpos)
              {
                var taskInfoStream = new StreamMechUnitSubscription(task.Name, mechUnitName, RobMechUnitType.Staticpos);

                var axesNo = await _RealController.Motion.GetNoOfAxes(mechUnitName);
                taskInfoStream.NumberofRobotAxes = axesNo;

                infoStreams.Add(taskInfoStream);
              }
              else if (mechUnitType == RobMechUnitType.Track)
              {
                var taskInfoStream = new StreamMechUnitSubscription(task.Name, mechUnitName, RobMechUnitType.Track);

                var axesNo = await _RealController.Motion.GetNoOfAxes(mechUnitName);
                taskInfoStream.NumberofRobotAxes = axesNo;

                infoStreams.Add(taskInfoStream);
              }
            }
          }
        }
      }

      return infoStreams;
    }

    /// <summary>
    /// Returns the name of the first unit of type Robot in the task, or an empty string when there
    /// is none; unit types are fetched one at a time until a match is found.
    /// </summary>
    private async System.Threading.Tasks.Task<string> GetTcpMechUnitName(RobControllerConnection Controller, string TaskName)
    {
      var RetVal = string.Empty;

      var mechUnits = await _RealController.Motion.GetMechUnits(TaskName);
      for (int j = 0; j < mechUnits.Length; j++)
      {
        var mechUnitName = mechUnits[j];
        if (await _RealController.Motion.GetMechUnitType(mechUnitName) == RobMechUnitType.Robot)
        {
          RetVal = mechUnitName;
          break;
        }
      }

      return RetVal;
    }

    /// <summary>
    /// Clears all earlier channel definitions, on the controller and locally. It then defines
    /// channels for each mech unit and each valid IO signal, and records every returned id in
    /// ChannelList with the indices the callback uses to find its target. An exception stops the
    /// remaining definitions, and the method still returns true.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> InitInfoStream()
    {
      try
      {
        _RealController.InfoStream.UndefineAll().Wait();
        _AllSubscriptions.ChannelList.Clear();
        _AllSubscriptions.ProcessOnStateList.Clear();

        for (int i = 0; i < _AllSubscriptions.MechUnits.Count; i++)
        {
          //Add the new subscription.
          var infoStreamData = _AllSubscriptions.MechUnits[i];
          // A robot gets three unit-level signals with object index 1, then one joint channel per
          // axis. A 6-axis robot therefore gets 3 + 6 = 9 channels. Its task is registered for
          // process-on tracking.
          if (infoStreamData.MechUnitType == RobMechUnitType.Robot)
          {
            var id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.MotorAccSpeedObject, infoStreamData.MechUnitName, 1, _StreamRate, _StreamLatency);
            _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, 0, RobInfoStreamMocSignalType.MotorAccSpeedObject));

            id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.TCPVelocityInCurrentWobj, infoStreamData.MechUnitName, 1, _StreamRate, _StreamLatency);
            _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, 0, RobInfoStreamMocSignalType.TCPVelocityInCurrentWobj));

            id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.FinePointSignal, infoStreamData.MechUnitName, 1, _StreamRate, _StreamLatency);
            _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, 0, RobInfoStreamMocSignalType.FinePointSignal));

            for (int j = 0; j < infoStreamData.NumberofRobotAxes; j++)
            {
              id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.RobotJointSpeedObject, infoStreamData.MechUnitName, j, _StreamRate, _StreamLatency);
              _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, j, RobInfoStreamMocSignalType.RobotJointSpeedObject));
            }

            _AllSubscriptions.ProcessOnStateList.AddTask(infoStreamData.TaskName);
          }
          else if (infoStreamData.MechUnitType == RobMechUnitType.Staticpos)
          {
            var id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.RobotJointSpeedObject, infoStreamData.MechUnitName, 0, _StreamRate, _StreamLatency);
            // Each axis j gets its own joint channel recorded with object index j, so the callback
            // can gather all axes that share a time stamp.
            for (int j = 0; j < infoStreamData.NumberofRobotAxes; j++)
            {
              id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.RobotJointSpeedObject, infoStreamData.MechUnitName, j, _StreamRate, _StreamLatency);
              _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, j, RobInfoStreamMocSignalType.RobotJointSpeedObject));
            }
          }
          else if (infoStreamData.MechUnitType == RobMechUnitType.Track)
          {
            // A track gets a single joint channel for axis 0, and the callback emits each of its
            // samples directly.
            var id = await _RealController.InfoStream.DefineMoc(0, RobInfoStreamMocSignalType.RobotJointSpeedObject, infoStreamData.MechUnitName, 0, _StreamRate, _StreamLatency);
            _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, 0, RobInfoStreamMocSignalType.RobotJointSpeedObject));
          }
        }

        if (_AllSubscriptions.IO.StreamIOs.Count > 0)
        {
          for (int i = 0; i < _AllSubscriptions.IO.StreamIOs.Count; i++)
          {
            var strIO = _AllSubscriptions.IO.StreamIOs[i];
            if (strIO.IsValid)
            {
              // Digital and analog inputs and outputs are defined with the matching stream type;
              // other signal types and invalid entries get no channel. The descriptor keeps the
              // entry's index in StreamIOs.
              if (strIO.Type == RobIOSignalType.DigitalInput || strIO.Type == RobIOSignalType.DigitalOutput)
              {
                var id = await _RealController.InfoStream.DefineEio(strIO.Name, RobInfoStreamEioSigType.Digital, 0);
                _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, RobInfoStreamEioSigType.Digital));
              }
              else if (strIO.Type == RobIOSignalType.AnalogInput || strIO.Type == RobIOSignalType.AnalogOutput)
              {
                var id = await _RealController.InfoStream.DefineEio(strIO.Name, RobInfoStreamEioSigType.Analog, 0);
                _AllSubscriptions.ChannelList.Add(id, new StreamChannelDescriptor(i, RobInfoStreamEioSigType.Analog));
              }
            }
          }
        }

        // This check keeps the callback from being subscribed twice. On a virtual controller, the
        // stream is also connected after subscribing.
        if (_cookie == uint.MaxValue)
        {
          if (_UseProtoBuf)
          {
            _cookie = await _RealController.InfoStream.Subscribe(CallbackProtoBuf).ConfigureAwait(false);
            if (_RealController.ControllerInfo.Type == RobCtrlType.Virtual)
            {
              await _RealController.InfoStream.Connect(100);
            }
          }
          else
          {
            _cookie = await _RealController.InfoStream.Subscribe(CallbackString);
            if (_RealController.ControllerInfo.Type == RobCtrlType.Virtual)
              await _RealController.InfoStream.Connect(100);
          }
        }
      }
      catch
      {
      }

      return true;
    }

    private void CallbackString(IEnumerable<IRobInfoStreamData> datavals)
    {
      // Registered instead of CallbackProtoBuf when _UseProtoBuf is false; it returns at once
      // after the connection has been cleared.
      if (_RealController is null)
        return;

      foreach (var dataval in datavals)
      {
        if (dataval is object)
        {
          if (_AllSubscriptions.ChannelList.ContainsKey(dataval.Channel))
          {
            var channelDes = _AllSubscriptions.ChannelList[dataval.Channel];
            var infoStreamData = _AllSubscriptions.MechUnits[channelDes.TaskIndex];
          }
        }
      }
    }

    /// <summary>
    /// Dispatches each sample by its channel descriptor. Motion samples update the mech unit at the
    /// descriptor's ItemIndex, and IO samples update the StreamIOs entry at that index. Samples on
    /// unknown channels are ignored. An exception abandons the rest of the batch after logging.
    /// </summary>
    private void CallbackProtoBuf(IEnumerable<IRobInfoStreamData> datavals)
    {
      try
      {
        foreach (var dataval in datavals)
        {
          if (dataval is object)
          {
            if (_AllSubscriptions.ChannelList.ContainsKey(dataval.Channel))
            {
              // A channel of uint.MaxValue ends processing of the whole batch, not only this
              // sample.
              if (dataval.Channel == uint.MaxValue)
                return;

              var channelDes = _AllSubscriptions.ChannelList[dataval.Channel];

              // reset the start time, after motion is defined the time resets
              if (_ResetTimeOnFirstData)
              {
                if (channelDes.RobInfoStreamSignalType == PpRobInfoStreamSignalType.MocSIgnalType)
                {
                  _ResetTimeOnFirstData = false;
                  _startTime = dataval.TimeStamp;
                }
              }

              // Time is measured from the first motion sample after a start, and IO samples that
              // arrive before it are stamped 0. For example, a first motion stamp of 5000 and a
              // later IO stamp of 5040 give currTime 40.
              var currTime = _ResetTimeOnFirstData ? 0U : dataval.TimeStamp - _startTime;

              if (channelDes.RobInfoStreamSignalType == PpRobInfoStreamSignalType.MocSIgnalType)
              {
                var StreamMechUnit = _AllSubscriptions.MechUnits[channelDes.ItemIndex];
                if (channelDes.MocSignalType == RobInfoStreamMocSignalType.RobotJointSpeedObject)
                {
                  // Joint samples arrive one axis per channel. A new time stamp starts a new
                  // point, and samples with the same stamp add axes to it until the data is valid;
                  // then a copy is raised, stored, and the buffer is replaced. For example, with 6
                  // axes at t=20, the first sample starts the point and the next five fill it.
                  var newPoint = false;
                  if (StreamMechUnit.TimeStamp != currTime)
                  {
                    StreamMechUnit.TimeStamp = currTime;
                    newPoint = true;
                  }

                  // A track has a single axis, so each of its samples is emitted and stored at
                  // once and the buffer is replaced.
                  if (StreamMechUnit.MechUnitType == RobMechUnitType.Track)
                  {
                    StreamMechUnit.InitActiveAxesStream(channelDes.ItemIndex, dataval.Channel, currTime, dataval.ObjValue.ToString());
                    MoveMechanism?.Invoke(VirtualControllerSystemId, StreamMechUnit.ActiveRobAxes.Copy());
                    StoredResults.AddInfoStreamMocObject(StreamMechUnit.GetStreamTimeStampMechUnitCopy(true));
                    StreamMechUnit.ActiveRobAxes = new StreamTimeStampMechUnit();
                  }

                  if (newPoint)
                  {
                    StreamMechUnit.InitActiveAxesStream(channelDes.ItemIndex, dataval.Channel, currTime, dataval.ObjValue.ToString(), channelDes.ObjectIndex);
                  }
                  else if (StreamMechUnit.ActiveRobAxes.Initialized)
                  {
                    StreamMechUnit.ActiveRobAxes.AddAxisValue(channelDes.ObjectIndex, currTime, dataval.ObjValue.ToString());
                    if (StreamMechUnit.ActiveRobAxes.DataValid)
                    {
                      if (StreamMechUnit.MechUnitType == RobMechUnitType.Robot)
                      {
                        // Robots carry the current process-on state of their task, as last set by
                        // a process-on IO signal.
                        StreamMechUnit.ProcessOn = _AllSubscriptions.ProcessOnStateList.GetProcesState(StreamMechUnit.TaskName);
                      }

                      MoveMechanism?.Invoke(VirtualControllerSystemId, StreamMechUnit.ActiveRobAxes.Copy());
                      StoredResults.AddInfoStreamMocObject(StreamMechUnit.GetStreamTimeStampMechUnitCopy(true));
                      StreamMechUnit.ActiveRobAxes = new StreamTimeStampMechUnit();
                    }
                  }
                }
                else if (channelDes.MocSignalType == RobInfoStreamMocSignalType.MotorAccSpeedObject)
                {
                  // Segment data is '/'-separated, and only six-field values are used. The display
                  // text is the segment count plus the fifth and sixth fields; for example, count
                  // 3 and "a/b/c/d/e/f" give "3 : e : f".
                  var segmentData = dataval.ObjValue.ToString();
                  var segmentSplit = segmentData.Split('/');
                  if (segmentSplit.Length == 6)
                  {
                    StreamMechUnit.IncrementSegmentCount(segmentData);

                    var displayItem = new StreamDisplayItem(StreamMechUnit.TaskName, currTime, RobInfoStreamMocSignalType.MotorAccSpeedObject, StreamMechUnit.SegmentCount.ToString() + " : " + segmentSplit[4] + " : " + segmentSplit[5], segmentData);
                    DisplayItem?.Invoke(StreamMechUnit, displayItem);
                  }
                }
                else if (channelDes.MocSignalType == RobInfoStreamMocSignalType.TCPVelocityInCurrentWobj)
                {
                  double speed = 0;
                  if (Double.TryParse(dataval.ObjValue.ToString(), out speed))
                  {
                    // The parsed value is stored multiplied by 1000, so 0.25 becomes 250; values
                    // that do not parse leave the previous speed in place.
                    StreamMechUnit.TCPSpeedInCurrentWobj = speed * 1000.0;
                  }
                }
                else if (channelDes.MocSignalType == RobInfoStreamMocSignalType.FinePointSignal)
                {
                  // Converted with the invariant culture. When the unit's fine point signal reads
                  // 1 after SetFinePointSignal, a FinePoint event is stored and shown.
                  var FineSig = System.Convert.ToInt32(dataval.ObjValue, System.Globalization.CultureInfo.InvariantCulture);
                  StreamMechUnit.SetFinePointSignal(FineSig);
                  if (StreamMechUnit.FinePointSignal == 1)
                  {
                    var sdi = new StreamDisplayItem(StreamMechUnit.TaskName, currTime, RobInfoStreamMocSignalType.FinePointSignal, "FinePoint", string.Empty);
                    StoredResults.AddEventStreamData(sdi);
                    DisplayItem?.Invoke(StreamMechUnit, sdi);
                  }
                }
              }
              else if (channelDes.RobInfoStreamSignalType == PpRobInfoStreamSignalType.EioSignalType)
              {
                var signal = _AllSubscriptions.IO.StreamIOs[channelDes.ItemIndex];
                var streamEvent = new StreamTimeStampIoEvent(signal, currTime, dataval.ObjValue.ToString());

                // IO samples that do not yield valid data are dropped. Listeners get copies of the
                // signal and event, while the original event goes to StoredResults.
                if (streamEvent.DataValid)
                {
                  StoredResults.AddEventStreamData(streamEvent);

                  IoChange?.Invoke(signal.Copy(), streamEvent.Copy());

                  // A process-on signal sets its task's state to on exactly when the value is 1.0,
                  // and robots in that task pick this up on their next completed point.
                  if (signal.ProcessOnSignal)
                  {
                    _AllSubscriptions.ProcessOnStateList.SetProcesState(signal.TaskName, streamEvent.Value == 1.0);
                    var IoDescription = streamEvent.Value == 1.0 ? "Proc ON" : "Proc OFF";
                    IoDisplayItem?.Invoke(signal, new StreamIoDisplayItem(signal.TaskName, currTime, IoDescription));
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.AddMessage(new LogMessage("CallbackProtoBuf: " + ex.Message));
      }
    }

    /// <summary>
    /// Create and show the controller status tool window
    /// </summary>
    /// <returns>true</returns>
    private async System.Threading.Tasks.Task<bool> ActivateTpuMessagesWindow()
    {
      // Requires a connected controller. The window is tabbed next to a bottom-docked Output or
      // ControllerStatus window when one exists, and otherwise docked at the bottom. HideOnClose
      // keeps the window alive when the user closes it. Without a connection, any existing window
      // is closed instead.
      if ((_RealController is object) && _RealController.IsConnected)
      {
        _TpControl = new TPControl(_RealController, _ControllerStatusInfo, true);
        _TpToolWindow = new ToolWindow(_ControllerStatusInfo.Id, _TpControl, _ControllerStatusInfo.ControllerType.ToString() + " " + _ControllerStatusInfo.SystemName);

        _TpToolWindow.CloseButtonBehavior = CloseButtonBehavior.HideOnClose;
        _TpToolWindow.Closed += _TpToolWindow_VisibleChanged;

        var DockedWindow = GetWindowDockedAtTheBottom();
        if (DockedWindow is object)
        {
          UIEnvironment.Windows.AddTabbed(_TpToolWindow, DockedWindow);
        }
        else
        {
          UIEnvironment.Windows.AddDocked(_TpToolWindow, DockStyle.Bottom);
        }

        // The control is initialized after the window is placed, and its tab is brought forward
        // only if the window is visible.
        await _TpControl.Init();

        if (_TpToolWindow.Visible)
        {
          _TpToolWindow.ActiveTab = true;
        }
      }
      else
      {
        _TpToolWindow?.Close();
      }

      return true;
    }

    private void _TpToolWindow_VisibleChanged(object sender, EventArgs e)
    {
    }

    private void Remove_TpToolWindow()
    {
      // Does nothing when no window was created. Otherwise it unhooks both handlers before
      // removing the window from the environment, then disposes the status control.
      if (_TpToolWindow is object)
      {
        _TpToolWindow.VisibleChanged -= _TpToolWindow_VisibleChanged;
        _TpToolWindow.Closed -= _TpToolWindow_VisibleChanged;
        if (UIEnvironment.Windows.Contains(_TpToolWindow))
        {
          UIEnvironment.Windows.Remove(_TpToolWindow);
        }

        if (_TpControl is object)
        {
          _TpControl.Dispose();
        }

        _TpControl = null;
      }
    }

    /// <summary>
    /// Get the dockedwindow at the bottom of the screen
    /// </summary>
    /// <returns>ToolWindow</returns>
    private ToolWindow GetWindowDockedAtTheBottom()
    {
      // Scans for tool windows with id Output or ControllerStatus and stops at the first docked
      // one. If none is docked, the last match is returned even though it is undocked; with no
      // match, the result is null. An exception during the scan returns whatever was found so far.
      ToolWindow RetVal = null;
      try
      {
        for (int i = 0; i < UIEnvironment.Windows.Count; i++)
        {
          if (UIEnvironment.Windows[i] is ToolWindow &
              (UIEnvironment.Windows[i].Id.ToString() == "Output" |
              UIEnvironment.Windows[i].Id.ToString() == "ControllerStatus"))
          {
            RetVal = (ToolWindow)UIEnvironment.Windows[i];
            if (RetVal.Docked)
              break;
          }
        }
      }
      catch
      {
      }

      return RetVal;
    }
  }
}
