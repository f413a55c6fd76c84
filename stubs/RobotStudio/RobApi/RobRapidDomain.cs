// Stand-in for the RobotStudio host: the RAPID side of a controller connection (execution state and tasks).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public partial class RobRapidDomain
    {
        private readonly RobControllerConnection _conn;
        private readonly List<Action<RobControllerConnection, RobControllerExecutionState>> _executionSubscribers = new List<Action<RobControllerConnection, RobControllerExecutionState>>();
        private RobControllerExecutionState _executionState = RobControllerExecutionState.Stopped;

        internal RobRapidDomain(RobControllerConnection conn)
        {
            _conn = conn;
        }

        /// <summary>The tasks of the controller as the task panel lists them.</summary>
        public List<RobTaskPanelInfo> Tasks { get; } = new List<RobTaskPanelInfo>();

        /// <summary>The loaded modules as "task/module".</summary>
        public List<string> Modules { get; } = new List<string>();

        public Task<RobTaskPanelInfo> GetTaskState(string taskName) => Task.FromResult(Tasks.Find(t => t.Name == taskName));

        /// <summary>Unloads the module; fails when the task has no such module.</summary>
        public Task DeleteModule(string taskName, string moduleName)
        {
            if (!Modules.Remove(taskName + "/" + moduleName))
                throw new InvalidOperationException("No module " + moduleName + " in " + taskName);
            return Task.CompletedTask;
        }

        public Task<RobControllerExecutionState> GetControllerExecutionState()
        {
            return Task.FromResult(_executionState);
        }

        /// <summary>Sets the execution state; a change is raised to the subscribers.</summary>
        internal void SetControllerExecutionState(RobControllerExecutionState state)
        {
            if (state == _executionState)
                return;
            _executionState = state;
            foreach (var callback in _executionSubscribers.ToArray())
                callback(_conn, state);
        }

        public Task<uint> SubscribeOnControllerExecutionState(Action<RobControllerConnection, RobControllerExecutionState> callback)
        {
            return Task.FromResult(_conn.AddSubscription(_executionSubscribers, callback));
        }

        /// <summary>The attributes of the loaded modules by "task/module" (None when not set).</summary>
        public Dictionary<string, RobModuleAttributes> ModuleAttributes { get; } = new Dictionary<string, RobModuleAttributes>();

        /// <summary>The RAPID symbols by URL.</summary>
        public Dictionary<string, RobSymbol> Symbols { get; } = new Dictionary<string, RobSymbol>();

        /// <summary>The modules loaded in the task (from Modules).</summary>
        public Task<RobModuleInfo[]> GetModules(string taskName) =>
            Task.FromResult(Modules.FindAll(m => m.StartsWith(taskName + "/")).ConvertAll(m => m.Substring(taskName.Length + 1))
                .ConvertAll(n => new RobModuleInfo(n, GetModuleAttributes(taskName, n).Result)).ToArray());

        public Task<RobModuleAttributes> GetModuleAttributes(string taskName, string moduleName) =>
            Task.FromResult(ModuleAttributes.TryGetValue(taskName + "/" + moduleName, out RobModuleAttributes a) ? a : RobModuleAttributes.None);

        public Task<RobSymbol> GetSymbol(string url) => Task.FromResult(Symbols.TryGetValue(url, out RobSymbol s) ? s : null);

        public Task<RobTaskPanelInfo[]> GetTaskPanel()
        {
            return Task.FromResult(Tasks.ToArray());
        }
    }

    public enum RobTaskSelectionState
    {
        Deselected,
        Selected
    }

    public enum RobControllerExecutionState
    {
        Undefined,
        Stopped,
        Running
    }
}
