// Stand-in for the RobotStudio host: the simulator. Rule here: a started simulation runs the active configuration's
// active tasks with no motion engine, so it goes Running -> Completed at once, raising StateChanged each time.
using System;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum SimulationState
    {
        Stopped,
        Running,
        RunningRapid,
        Paused,
        Completed
    }

    public static partial class Simulator
    {
        private static SimulationState _state = SimulationState.Stopped;

        public static SimulationState State
        {
            get => _state;
            private set
            {
                if (_state == value)
                    return;
                _state = value;
                StateChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static event EventHandler StateChanged;

        public static SimulationConfiguration ActiveConfiguration { get; set; } = new SimulationConfiguration();
        public static double Resolution { get; set; } = 0.024;
        public static bool FullSpeed { get; set; }
        public static double SimulationSpeed { get; set; } = 1.0;
        public static bool RecordingEnabled { get; set; }

        public static Task StartAsync()
        {
            Start(RecordingEnabled);
            return Task.CompletedTask;
        }

        public static Task StopAsync()
        {
            Stop();
            return Task.CompletedTask;
        }

        public static async Task WaitForState(SimulationState state)
        {
            while (State != state)
                await Task.Delay(10);
        }

        internal static void Start(bool record)
        {
            RecordingEnabled = record;
            State = SimulationState.Running;
            State = SimulationState.Completed;
        }

        internal static void Stop() => State = SimulationState.Stopped;
    }
}
