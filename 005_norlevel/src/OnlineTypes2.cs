using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RobotStudio.Services.RobApi;
using System.IO;
using DRAVEVIO.Robotics.RobotStudio;
#if !RS6
using RobotStudio.Services.Rapid;
#else
using DRAVEVIO.Robotics.RobotStudio.Rapid;
#endif

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    public class StreamSubscriptions
    {
        public List<StreamMechUnitSubscription> MechUnits = new List<StreamMechUnitSubscription>();
        public ControllerInterfaceIOs IO = new ControllerInterfaceIOs();
        public Dictionary<uint, StreamChannelDescriptor> ChannelList = new Dictionary<uint, StreamChannelDescriptor>();
        public StreamProcessOnStateList ProcessOnStateList = new StreamProcessOnStateList();

        public StreamSubscriptions()
        { }

        public void Clear()
        {
            ChannelList.Clear();
            MechUnits.Clear();
            IO.Clear();

        }
    }

    public class StreamMechUnitSubscription
    {
        public string TaskName { get;} = string.Empty;  
        public RobMechUnitType MechUnitType { get; set; } = RobMechUnitType.Tcp;
        public string MechUnitName { get;} = string.Empty;
        public int NumberofRobotAxes { get; set; } = 6;

        public double TCPSpeedInCurrentWobj { get; set; }
        public bool ProcessOn { get; set; }
        public uint TimeStamp { get; set; }


        public StreamTimeStampMechUnit ActiveRobAxes = new StreamTimeStampMechUnit();

        public string NewSegmentData { get; set; } = string.Empty;
        private int _FinePointSignal;
        private int _FinePointSignalLast;
        private int _SegmentCount;

        public StreamMechUnitSubscription() { }
        public StreamMechUnitSubscription(string TaskName, string MechUnitName, RobMechUnitType MechUnitType)
        {

            this.TaskName = TaskName;
            this.MechUnitName = MechUnitName;
            this.MechUnitType = MechUnitType;
        }

        public void InitTaskData()
        {
            _FinePointSignal = 0;
            _FinePointSignalLast = 0;
            _SegmentCount = 0;

            TCPSpeedInCurrentWobj = 0.0;
        }

        public StreamTimeStampMechUnit GetStreamTimeStampMechUnitCopy(bool ClearNewSegmentData)
        {
            ActiveRobAxes.TCPSpeedInCurrentWobj = TCPSpeedInCurrentWobj;
            ActiveRobAxes.SegmentCount = SegmentCount;
            ActiveRobAxes.ProcessOn = ProcessOn;
            ActiveRobAxes.NewSegmentData = NewSegmentData;
            if (ClearNewSegmentData)
                NewSegmentData = string.Empty;
            return ActiveRobAxes.Copy();

        }

        public void InitActiveAxesStream(int InfoStreamIndex, uint Channel, uint TimeStamp, string InfoStreamValue)
        {
            ActiveRobAxes = new StreamTimeStampMechUnit(InfoStreamIndex, Channel, TimeStamp, InfoStreamValue, NumberofRobotAxes);
            ActiveRobAxes.TaskName = TaskName;
            ActiveRobAxes.MechUnitType = MechUnitType;
            ActiveRobAxes.MechUnitName = MechUnitName;
        }

        public void InitActiveAxesStream(int InfoStreamIndex, uint Channel, uint TimeStamp, string InfoStreamValue, int AxisIndex)
        {
            ActiveRobAxes = new StreamTimeStampMechUnit(InfoStreamIndex, Channel, TimeStamp, InfoStreamValue, NumberofRobotAxes, AxisIndex);
            ActiveRobAxes.TaskName = TaskName;
            ActiveRobAxes.MechUnitType = MechUnitType;
            ActiveRobAxes.MechUnitName = MechUnitName;
        }
        public bool HasTcpRobot
        {
            get { return MechUnitType == RobMechUnitType.Tcp; }
        }

        public void SetFinePointSignal(int FinePointSignal)
        {
            _FinePointSignal = FinePointSignal;
        }

        public int FinePointSignal
        {
            get
            {
                int _fineip;
                if (_FinePointSignal == 1 && _FinePointSignalLast == 0)
                    _fineip = 1;
                else
                    _fineip = 0;
                _FinePointSignalLast = _FinePointSignal;

                return _fineip;
            }
        }

        public void IncrementSegmentCount(string NewSegmentData)
        {
            this.NewSegmentData = NewSegmentData;
            _SegmentCount = _SegmentCount + 1;
        }

        public int SegmentCount
        {
            get { return _SegmentCount; }
        }

        public override string ToString()
        {
            return TaskName + "   Mech: " + MechUnitName;
        }
    }

    public class StreamTimeStampIoEvent
    {
        public string TaskName { get; set; } = "T_ROB1";
        public uint TimeStamp;
        public string Name { get; set; } = "";
        public RobIOSignalType Type { get; set; } = RobIOSignalType.Unknown;
        public bool ProcessOnSignal { get; set; }
        public double Value;
        private bool _Valid;

        public StreamTimeStampIoEvent() { }
        public StreamTimeStampIoEvent(StreamIO IoSubscription, uint TimeStamp, string InfoStreamValue)
        {
            this.TaskName = IoSubscription.TaskName;
            this.Name = IoSubscription.Name;
            this.Type = IoSubscription.Type;
            this.ProcessOnSignal = IoSubscription.ProcessOnSignal;

            this.TimeStamp = TimeStamp;

            double RspData;

            if (double.TryParse(InfoStreamValue, out RspData))
            {
                Value = RspData;
                _Valid = true;
            }
        }
        public StreamTimeStampIoEvent(string TaskName, string Name, RobIOSignalType Type, bool ProcessOnSignal, uint TimeStamp, double Value)
        {
            this.TaskName = TaskName;
            this.Name = Name;
            this.Type = Type;
            this.ProcessOnSignal = ProcessOnSignal;
            this.TimeStamp = TimeStamp;
            this.Value = Value;
            _Valid = true;
        }
        public string GetTimeStampAsString()
        {
            return (TimeStamp / 1000.0).ToString("000.000");
        }
        public bool DataValid
        {
            get { return _Valid; }
        }

        public StreamTimeStampIoEvent Copy()
        {
            return new StreamTimeStampIoEvent(TaskName, Name, Type, ProcessOnSignal, TimeStamp, Value);

        }

        public void ResetTimeStamp(uint IntialTimeStamp)
        {
            if (IntialTimeStamp > TimeStamp)
                TimeStamp = 0;
            else
                TimeStamp -= IntialTimeStamp;
        }

        public override string ToString()
        {
            return GetTimeStampAsString() + " " + TaskName + " " + Type.ToString() + " " + Name + " : " + Value.ToString();
        }
    }

    public class StreamProcessOnStateList
    {
        private Dictionary<string, bool> ProcessOnStates = new Dictionary<string, bool>();

        public StreamProcessOnStateList() { }

        public void Clear()
        {
            ProcessOnStates.Clear();
        }
        public void AddTask(string TaskName)
        {
            if (!ProcessOnStates.ContainsKey(TaskName))
                ProcessOnStates.Add(TaskName, false);
        }
        public void SetProcesState(string TaskName, bool ProcessOn)
        {
            if (ProcessOnStates.ContainsKey(TaskName))
                ProcessOnStates[TaskName] = ProcessOn;
        }

        public bool GetProcesState(string TaskName)
        {
            return (ProcessOnStates.ContainsKey(TaskName) && ProcessOnStates[TaskName]);
        }
    }

    public class StreamDisplayItem
    {

        public string TaskName { get; set; } = "T_ROB1";
        public uint TimeStamp { get; set; }
        public string Result { get; } = string.Empty;
        public string SegmentData { get; } = string.Empty;
        public RobInfoStreamMocSignalType InfoStreamMocSignalType { get; } = RobInfoStreamMocSignalType.CurrentSegment;

        public StreamDisplayItem() { }
        public StreamDisplayItem(string TaskName, uint TimeStamp, RobInfoStreamMocSignalType InfoStreamMocSignalType, string Result, string SegmentData)
        {
            this.TaskName = TaskName;
            this.TimeStamp = TimeStamp;
            this.InfoStreamMocSignalType = InfoStreamMocSignalType;
            this.Result = Result;
            this.SegmentData = SegmentData;
        }

        public void ResetTimeStamp(uint IntialTimeStamp)
        {
            if (IntialTimeStamp > TimeStamp)
                TimeStamp = 0;
            else
                TimeStamp -= IntialTimeStamp;
        }

        public string GetTimeStampAsString()
        {
            return (TimeStamp / 1000.0).ToString("000.000");
        }
        public override string ToString()
        {
            return GetTimeStampAsString() + " " + TaskName + "  " + Result;
        }
    }

    public class StreamIoDisplayItem
    {
        public string TaskName { get; set; } = "T_ROB1";
        public uint TimeStamp { get; set; }
        public string Result { get; } = string.Empty;

        public StreamIoDisplayItem() { }
        public StreamIoDisplayItem(string TaskName, uint TimeStamp, string Result)
        {
            this.TaskName = TaskName;
            this.TimeStamp = TimeStamp;
            this.Result = Result;
        }

        public void ResetTimeStamp(uint IntialTimeStamp)
        {
            if (IntialTimeStamp > TimeStamp)
                TimeStamp = 0;
            else
                TimeStamp -= IntialTimeStamp;
        }

        public string GetTimeStampAsString()
        {
            return (TimeStamp / 1000.0).ToString("000.000");
        }
        public override string ToString()
        {
            return GetTimeStampAsString() + " " + TaskName + "  " + Result;
        }

    }
    public class StreamControllerResults
    {
        private Dictionary<uint, int> TimeStampToIndex = new Dictionary<uint, int>();
        public List<StreamTimeStampController> MechUnitStreamDataList = new List<StreamTimeStampController>();
        public List<object> EventStreamDataList = new List<object>();
        public int BufferSize { get; set; } = 1000;
        public double LogfileLength { get; set; } = 120;

        public StreamControllerResults() { }

        public void Clear()
        {
            TimeStampToIndex.Clear();
            MechUnitStreamDataList.Clear();
            EventStreamDataList.Clear();

        }
        public void AddInfoStreamMocObject(StreamTimeStampMechUnit InfoStreamMoc)
        {
            if (TimeStampToIndex.ContainsKey(InfoStreamMoc.TimeStamp))
            {
                MechUnitStreamDataList[TimeStampToIndex[InfoStreamMoc.TimeStamp]].MechUnitStreamDataList.Add(InfoStreamMoc);
                return;
            }
            if (MechUnitStreamDataList.Count == 3)
            {
                BufferSize = (int)(LogfileLength / ((MechUnitStreamDataList[2].TimeStamp - MechUnitStreamDataList[1].TimeStamp) / 1000.0));
            }
            else if (MechUnitStreamDataList.Count >= BufferSize)
            {
                TimeStampToIndex.Remove(MechUnitStreamDataList[0].TimeStamp);
                MechUnitStreamDataList.RemoveAt(0);
                foreach (uint Key in TimeStampToIndex.Keys.ToList())
                    TimeStampToIndex[Key]--;
            }
            TimeStampToIndex.Add(InfoStreamMoc.TimeStamp, MechUnitStreamDataList.Count);
            MechUnitStreamDataList.Add(new StreamTimeStampController(InfoStreamMoc.TimeStamp, InfoStreamMoc));

        }

        public void AddEventStreamData(object DataObject)
        {
            if (EventStreamDataList.Count >= BufferSize)
                EventStreamDataList.RemoveAt(0);

            EventStreamDataList.Add(DataObject);
        }
        public void ResetTimeStamp()
        {
            if (EventStreamDataList.Count == 0 || MechUnitStreamDataList.Count == 0)
                return;

            uint LastTimeStamp = Constants.ZERO;
            int ClearUpToThisIndex = -1;

            if (MechUnitStreamDataList[Constants.ZERO].TimeStamp > GetEventTimeStampForIndex(Constants.ZERO))
            {
                LastTimeStamp = MechUnitStreamDataList[Constants.ZERO].TimeStamp;
                for (int i = Constants.ZERO; i < EventStreamDataList.Count; i++)
                {
                    if (GetEventTimeStampForIndex(i) >= LastTimeStamp)
                    {
                        ClearUpToThisIndex = i;
                        break;
                    }

                }
                if (ClearUpToThisIndex > Constants.ZERO)
                    EventStreamDataList.RemoveRange(0, ClearUpToThisIndex);
            }


            if (ClearUpToThisIndex > Constants.ZERO)
            {
                for (int i = Constants.ZERO; i < MechUnitStreamDataList.Count; i++)
                    MechUnitStreamDataList[i].ResetTimeStamp(LastTimeStamp);

                for (int i = Constants.ZERO; i < EventStreamDataList.Count; i++)
                {
                    StreamDisplayItem StreamDisplayItemObject = EventStreamDataList[i] as StreamDisplayItem;
                    StreamTimeStampIoEvent StreamTimeStampIoEventObject = EventStreamDataList[i] as StreamTimeStampIoEvent;
                    if (StreamDisplayItemObject != null)
                        StreamDisplayItemObject.ResetTimeStamp(LastTimeStamp);
                    else if (StreamTimeStampIoEventObject != null)
                        StreamTimeStampIoEventObject.ResetTimeStamp(LastTimeStamp);

                }

            }


        }
        private uint GetEventTimeStampForIndex(int Index)
        {
            uint Result = 0;
            StreamDisplayItem StreamDisplayItemObject = EventStreamDataList[Index] as StreamDisplayItem;
            StreamTimeStampIoEvent StreamTimeStampIoEventObject = EventStreamDataList[Index] as StreamTimeStampIoEvent;
            if (StreamDisplayItemObject != null)
                Result = StreamDisplayItemObject.TimeStamp;
            else if (StreamTimeStampIoEventObject != null)
                Result = StreamTimeStampIoEventObject.TimeStamp;
            return Result;
        }
        public StreamTimeStampController GetResultListItem(int ItemIndex)
        {
            if (ItemIndex >= MechUnitStreamDataList.Count || ItemIndex < 0)
                return null;
            else
                return MechUnitStreamDataList[ItemIndex];
        }
        public StreamTimeStampController GetStreamTimeStampController(uint TimeStamp)
        {
            StreamTimeStampController Result = null;
            for (int i = Constants.ZERO; i < MechUnitStreamDataList.Count; i++)
            {
                if (MechUnitStreamDataList[i].TimeStamp == TimeStamp)
                {
                    Result = MechUnitStreamDataList[i];
                    break;
                }
                else if (MechUnitStreamDataList[i].TimeStamp > TimeStamp && i >= Constants.ONE)
                {
                    Result = GetInterpolatedTimeStamp(TimeStamp, MechUnitStreamDataList[i], MechUnitStreamDataList[i - 1]);
                    break;
                }
                else if (MechUnitStreamDataList[i].TimeStamp > TimeStamp)
                {
                    Result = MechUnitStreamDataList[i];
                    break;
                }

            }
            return Result;
        }
        private StreamTimeStampController GetInterpolatedTimeStamp(uint NewTimeStamp, StreamTimeStampController TimeStamp, StreamTimeStampController TimeStampLast)
        {
            StreamTimeStampController Result = new StreamTimeStampController();
            foreach (StreamTimeStampMechUnit Item in TimeStamp.MechUnitStreamDataList)
            {
                StreamTimeStampMechUnit LastItem = TimeStampLast.GetTimeStampMechUnitByName(Item.TaskName, Item.MechUnitName);
                if (LastItem != null)
                    Result.MechUnitStreamDataList.Add(Item.InterpolatedCopy(NewTimeStamp, LastItem));
            }

            return Result;
        }

    }
    public class StreamTimeStampController
    {
        public uint TimeStamp { get; set; }
        public List<StreamTimeStampMechUnit> MechUnitStreamDataList = new List<StreamTimeStampMechUnit>();

        public StreamTimeStampController() { }

        public StreamTimeStampController(uint TimeStamp, StreamTimeStampMechUnit MechUnitStreamData)
        {
            this.TimeStamp = TimeStamp;
            this.MechUnitStreamDataList.Add(MechUnitStreamData);
        }
        public StreamTimeStampMechUnit GetTimeStampMechUnitByName(string TaskName, string MechUnitName)
        {
            StreamTimeStampMechUnit Result = null;
            foreach (StreamTimeStampMechUnit RodAxes in MechUnitStreamDataList)
            {
                if (RodAxes.TaskName == TaskName && RodAxes.MechUnitName == MechUnitName)
                {
                    Result = RodAxes;
                    break;
                }
            }
            return Result;

        }


        public void ResetTimeStamp(uint IntialTimeStamp)
        {
            if (IntialTimeStamp > TimeStamp)
                TimeStamp = 0;
            else
                TimeStamp -= IntialTimeStamp;

            foreach (StreamTimeStampMechUnit Item in MechUnitStreamDataList)
            {
                Item.ResetTimeStamp(IntialTimeStamp);
            }

        }

    }

    public class StreamTimeStampMechUnit
    {
        public uint StreamAxis1;
        public uint TimeStamp;
        public int InfoStreamIndex { get; }

        public double TCPSpeedInCurrentWobj { get; set; }
        public int SegmentCount { get; set; }
        public bool ProcessOn { get; set; }

        public double[] AxesValues = new double[6];

        private int _NumberOfAxes = 6;
        private int _Flag;

        public string TaskName { get; set; } = string.Empty;
        public RobMechUnitType MechUnitType { get; set; } = RobMechUnitType.Tcp;
        public string MechUnitName { get; set; } = string.Empty;
        public string NewSegmentData { get; set; } = string.Empty;
        public string ToTargetName { get; set; } = string.Empty;

        public StreamTimeStampMechUnit()
        {
            InfoStreamIndex = 0;
            _NumberOfAxes = 6;
        }

        public bool Initialized
        {
            get
            { return _Flag > 0; }

        }
        public StreamTimeStampMechUnit(int InfoStreamIndex, int NumberOfAxes, bool SetDataValid)
        {
            this.InfoStreamIndex = InfoStreamIndex;
            _NumberOfAxes = NumberOfAxes;
            AxesValues = new double[_NumberOfAxes];
            if (SetDataValid)
                _Flag = (1 << _NumberOfAxes) - 1;

        }
        public StreamTimeStampMechUnit(int InfoStreamIndex, uint Stream, uint TimeStamp, string InfoStreamValue, int NumberOfAxes)
        {
            this.InfoStreamIndex = InfoStreamIndex;
            StreamAxis1 = Stream;
            _NumberOfAxes = NumberOfAxes;
            AxesValues = new double[_NumberOfAxes];
            this.TimeStamp = TimeStamp;

            double RspData;

            if (double.TryParse(InfoStreamValue, out RspData))
            {
                AxesValues[Constants.ZERO] = RspData;
                _Flag = Constants.ONE;
            }
        }

        public StreamTimeStampMechUnit(int InfoStreamIndex, uint Stream, uint TimeStamp, string InfoStreamValue, int NumberOfAxes, int AxisIndex)
        {
            this.InfoStreamIndex = InfoStreamIndex;
            StreamAxis1 = Stream;
            _NumberOfAxes = NumberOfAxes;
            AxesValues = new double[_NumberOfAxes];
            this.TimeStamp = TimeStamp;
            double RspData;

            if (double.TryParse(InfoStreamValue, out RspData))
            {
                AxesValues[AxisIndex] = RspData;
                int bitmask = 1 << AxisIndex;
                _Flag = Constants.ZERO;
                _Flag |= bitmask;
            }
        }
        public bool AddAxisValue(int AxisIndex, uint TimeStamp, string InfoStreamValue)
        {
            bool Result = false;
            if (TimeStamp == this.TimeStamp)
            {
                double RspData;
                if (double.TryParse(InfoStreamValue, out RspData))
                {
                    AxesValues[AxisIndex] = RspData;
                    int bitmask = 1 << AxisIndex;
                    _Flag |= bitmask;
                }
            }

            return Result;

        }

        public void ResetTimeStamp(uint IntialTimeStamp)
        {
            if (IntialTimeStamp > TimeStamp)
                TimeStamp = 0;
            else
                TimeStamp -= IntialTimeStamp;

        }
        public bool DataValid
        {
            get
            {
                // All axes are valid.
                int FullValue = ((1 << _NumberOfAxes) - 1);
                return _Flag == FullValue;
            }

        }
        public StreamTimeStampMechUnit Copy()
        {
            StreamTimeStampMechUnit Result = new StreamTimeStampMechUnit(InfoStreamIndex, _NumberOfAxes, true);
            Result.StreamAxis1 = StreamAxis1;
            Result.TimeStamp = TimeStamp;
            Result.AxesValues = (double[])AxesValues.Clone();
            Result.TCPSpeedInCurrentWobj = TCPSpeedInCurrentWobj;
            Result.TaskName = TaskName;
            Result.MechUnitType = MechUnitType;
            Result.MechUnitName = MechUnitName;
            Result.SegmentCount = SegmentCount;
            Result.ProcessOn = ProcessOn;
            Result.NewSegmentData = NewSegmentData;
            Result.ToTargetName = ToTargetName;

            return Result;
        }

        public StreamTimeStampMechUnit InterpolatedCopy(uint NewTimeStamp, StreamTimeStampMechUnit RobAxesLast)
        {
            StreamTimeStampMechUnit Result = this.Copy();
            Result.TimeStamp = NewTimeStamp;
            double TimeDiffFromLastSample = NewTimeStamp - RobAxesLast.TimeStamp;
            double TimeDiffBetweenSamples = TimeStamp - RobAxesLast.TimeStamp;
            double Factor = TimeDiffFromLastSample / TimeDiffBetweenSamples;
            for (int i = 0; i < AxesValues.Length; i++)
            {
                Result.AxesValues[i] = System.Math.Round(Factor * (AxesValues[i] - RobAxesLast.AxesValues[i]) + RobAxesLast.AxesValues[i], 6);
            }
            return Result;
        }

        public override string ToString()
        {
            return ToString(true);
        }
        public string ToString(bool IncludeTimeStamp)
        {
            double TimeInSeconds = TimeStamp / 1000.0;
            string _IncludeTimeStamp = IncludeTimeStamp ? TimeInSeconds.ToString("0.000") : string.Empty;
            string _ProcessOn = ProcessOn ? " *" : string.Empty;
            string _ToTargetName = (ToTargetName.Length > 0) ? " " + ToTargetName : string.Empty;
            // Check Mech unit type
            if (MechUnitType == RobMechUnitType.Tcp)
            {
                return _IncludeTimeStamp + "   " + MechUnitName + "   " + SegmentCount.ToString() + "   " + TCPSpeedInCurrentWobj.ToString("0.0") + _ProcessOn + _ToTargetName;
            }
            return _IncludeTimeStamp + "  " + MechUnitName;

        }
    }

    public class StreamChannelDescriptor
    {
        public RobInfoStreamMocSignalType MocSignalType { get; } = RobInfoStreamMocSignalType.WorldAcceleration;
        public RobInfoStreamEioSigType EioSignalType { get; } = RobInfoStreamEioSigType.DigitalInput;
        public RobInfoStreamEventType GenericSignalType { get; } = RobInfoStreamEventType.DebugLog;
        public PpRobInfoStreamSignalType RobInfoStreamSignalType { get; }
        public string StreamType { get; } = string.Empty;
        public int TaskIndex { get; }
        public int ItemIndex { get; }
        public int ObjectIndex { get; }

        public StreamChannelDescriptor(int TaskIndex, string StreamType, int ObjectIndex)
        {
            this.TaskIndex = TaskIndex;
            this.StreamType = StreamType;
            this.ObjectIndex = ObjectIndex;
        }
        public StreamChannelDescriptor(int ItemIndex, int ObjectIndex, RobInfoStreamMocSignalType MocSignalType)
        {
            this.ItemIndex = ItemIndex;
            this.ObjectIndex = ObjectIndex;
            this.MocSignalType = MocSignalType;
            RobInfoStreamSignalType = PpRobInfoStreamSignalType.MocSignalType;
        }
        public StreamChannelDescriptor(int ItemIndex, RobInfoStreamEioSigType EioSignalType)
        {
            this.ItemIndex = ItemIndex;
            this.ObjectIndex = Constants.ZERO;
            this.EioSignalType = EioSignalType;
            RobInfoStreamSignalType = PpRobInfoStreamSignalType.EioSignalType;
        }
        public StreamChannelDescriptor(int ItemIndex, RobInfoStreamEventType GenericEventType)
        {
            this.ItemIndex = ItemIndex;
            this.ObjectIndex = Constants.ZERO;
            this.GenericSignalType = GenericEventType;
            RobInfoStreamSignalType = PpRobInfoStreamSignalType.GenericSignalType;
        }
    }
    public class ControllerID
    {
        private bool _IsStationVC = false;
        private string _SystemId = string.Empty;
        private string _SystemName = string.Empty;
        private string _IPAddress = string.Empty;

        public ControllerID()
        {

        }

        public ControllerID(string SystemId, string SystemName, string IPAddress, bool IsStationVC)
        {
            this._SystemId = SystemId;
            this._SystemName = SystemName;
            this._IPAddress = IPAddress;
            this._IsStationVC = IsStationVC;
        }
        public ControllerID Copy()
        {
            return new ControllerID(this._SystemId, this._SystemName, this._IPAddress, this._IsStationVC);
        }

        public bool Compare(ControllerID Id)
        {
            return (Id.SystemId == this._SystemId);


        }
        public string SystemId
        {
            get { return _SystemId; }
        }

        public string SystemName
        {
            get { return _SystemName; }
        }

        public override string ToString()
        {
            if (_IsStationVC)
                return _SystemName + " (Station VC)";
            else
                return _SystemName + " (" + _IPAddress + ")";

        }


    }
}
