using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudioArc.Online;
using RobotStudio.Services.RobApi;
using Xunit;

namespace RobotStudioArc.Tests.Online
{
    public class InformationStreamTests
    {
        private static readonly RobIOSignalValue High = new RobIOSignalValue { IsDigital = true, DigitalValue = 1 };

        private static PpInformationStream Streaming(OnlineController cell, List<bool> status)
        {
            var stream = new PpInformationStream(cell.Station, cell.Real);
            stream.StreamingStatus += (r, s) => status.Add(s);
            Assert.True(stream.InitializeStreaming().Result);
            return stream;
        }

        private static void Pulse(OnlineController cell, string signal) =>
            cell.Real.IO.TryWriteIOSignal(signal, RobIOSignalWriteMode.Pulse, High, new RobIOSignalWriteArguments { PulseNo = 1 }).Wait();

        private static void FeedRobot(OnlineController cell, uint time, double value)
        {
            for (var axis = 0; axis < 6; axis++)
                cell.Real.InfoStream.FeedMotion(time, "ROB_1", RobInfoStreamMocSignalType.RobotJointSpeedObject, axis, value + axis);
        }

        [Fact]
        public void Defines_a_channel_per_robot_signal_and_axis_the_track_and_each_stream_IO()
        {
            using (var cell = new OnlineController())
            {
                var stream = Streaming(cell, new List<bool>());
                var channels = stream._AllSubscriptions.ChannelList.Values.ToList();

                Assert.Equal(new[] { "ROB_1", "TRACK_1" }, stream._AllSubscriptions.MechUnits.Select(m => m.MechUnitName));
                Assert.Equal(13, channels.Count);
                Assert.Equal(7, channels.Count(c => c.RobInfoStreamSignalType == PpRobInfoStreamSignalType.MocSignalType && c.MocSignalType == RobInfoStreamMocSignalType.RobotJointSpeedObject));
                Assert.Equal(3, channels.Count(c => c.RobInfoStreamSignalType == PpRobInfoStreamSignalType.EioSignalType));
                Assert.Single(cell.Station.Documents, d => d.Name == "RC_IRC5_Cell_Subscriptions.xml");
                stream.DisconnectInfoStream().Wait();
            }
        }

        [Fact]
        public void Records_the_robot_axes_and_IO_events_it_receives()
        {
            using (var cell = new OnlineController())
            {
                var status = new List<bool>();
                var stream = Streaming(cell, status);
                var moved = new List<StreamTimeStampMechUnit>();
                var ioEvents = new List<StreamTimeStampIoEvent>();
                var segments = new List<string>();
                stream.MoveMechanism += (id, e) => moved.Add(e);
                stream.IoChange += (io, e) => ioEvents.Add(e);
                stream.DisplayItem += (r, item) => segments.Add(item.Result);
                stream.TryStartInfostream().Wait();

                FeedRobot(cell, 1000, 10);
                FeedRobot(cell, 1024, 20);
                cell.Real.IO.TryWriteIOSignal("siR1ArcEst", RobIOSignalWriteMode.Body, High, new RobIOSignalWriteArguments()).Wait();
                cell.Real.InfoStream.FeedMotion(1040, "ROB_1", RobInfoStreamMocSignalType.MotorAccSpeedObject, 1, "1/2/3/4/p20/MainModule");
                FeedRobot(cell, 1048, 30);
                stream.Stop().Wait();
                FeedRobot(cell, 1072, 40);

                var recorded = stream.StoredResults.MechUnitStreamDataList.Select(p => p.MechUnitStreamDataList.Single()).ToList();
                Assert.Equal(new[] { true, false }, status);
                Assert.Equal(new uint[] { 24, 48 }, recorded.Select(p => p.TimeStamp));
                Assert.Equal(new double[] { 30, 31, 32, 33, 34, 35 }, recorded[1].AxesValues);
                Assert.Equal(new[] { false, true }, recorded.Select(p => p.ProcessOn));
                Assert.Equal(2, moved.Count);
                Assert.Equal(1.0, ioEvents.Single().Value);
                Assert.Equal(24u, ioEvents.Single().TimeStamp);
                Assert.Equal("1 : p20 : MainModule", segments.Single());
                stream.DisconnectInfoStream().Wait();
            }
        }

        [Fact]
        public void Keeps_each_track_sample_with_its_robot_sample_once_the_log_is_full()
        {
            using (var cell = new OnlineController())
            {
                var stream = Streaming(cell, new List<bool>());
                stream.StoredResults.LogfileLength = 0.048;   // a log of two 24 ms samples: the buffer drops its oldest entries
                stream.TryStartInfostream().Wait();

                FeedRobot(cell, 1000, 0);
                for (uint batch = 1024; batch < 1216; batch += 96)
                {
                    // the stream delivers a batch of samples per mechanical unit
                    for (uint time = batch; time < batch + 96; time += 24)
                        FeedRobot(cell, time, time);
                    for (uint time = batch; time < batch + 96; time += 24)
                        cell.Real.InfoStream.FeedMotion(time, "TRACK_1", RobInfoStreamMocSignalType.RobotJointSpeedObject, 0, (double)time);
                }
                stream.Stop().Wait();

                Assert.Equal(new uint[] { 120, 144, 168, 192 }, stream.StoredResults.MechUnitStreamDataList.Select(p => p.TimeStamp));
                Assert.All(stream.StoredResults.MechUnitStreamDataList, p => Assert.Equal(new[] { "ROB_1", "TRACK_1" }, p.MechUnitStreamDataList.Select(m => m.MechUnitName)));
                stream.DisconnectInfoStream().Wait();
            }
        }

        [Fact]
        public void Streams_while_the_controller_executes_when_asked_to()
        {
            using (var cell = new OnlineController())
            {
                var status = new List<bool>();
                var executing = new List<bool>();
                var stream = Streaming(cell, status);
                stream.ControllerExecutionStateChange += (r, e) => executing.Add(e);
                stream.RunDuringExecution = true;
                // the cell's default soCtrl* outputs are cross-connected to its system inputs; the RC control pulses them
                foreach (var input in new[] { ("soCtrlMotorsOn", RobSystemInput.MotorsOn), ("soCtrlStart", RobSystemInput.Start), ("soCtrlStop", RobSystemInput.Stop) })
                {
                    cell.Real.IO.AddSignal(input.Item1, RobIOSignalType.DigitalOutput);
                    cell.Real.IO.SystemInputs[input.Item1] = input.Item2;
                }

                Pulse(cell, "soCtrlMotorsOn");
                Pulse(cell, "soCtrlStart");
                var startedWhileRunning = cell.Real.InfoStream.IsStarted;
                Pulse(cell, "soCtrlStop");

                Assert.True(startedWhileRunning);
                Assert.False(cell.Real.InfoStream.IsStarted);
                Assert.Equal(new[] { true, false }, status);
                Assert.Equal(new[] { true, false }, executing);
                stream.DisconnectInfoStream().Wait();
            }
        }
    }
}
