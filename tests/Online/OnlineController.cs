using System;
using System.Net;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;

namespace RobotStudioArc.Tests.Online
{
    /// <summary>
    /// A station whose virtual controller is linked by a transfer relation to a real (stand-in) controller
    /// connected in the host, with task T_ROB1 (robot ROB_1, track TRACK_1) and the arc IO signals.
    /// Removes what it added to the host's controller manager when disposed.
    /// </summary>
    internal sealed class OnlineController : IDisposable
    {
        public readonly Station Station = new Station { Name = "Station" };
        public readonly RsIrc5Controller Virtual = new RsIrc5Controller("IRC5_Sim");
        public readonly RobControllerConnection Real;
        public readonly ControllerObjectReference RealReference;
        public readonly TransferRelation Relation;

        public OnlineController(bool virtualIsFirstEndPoint = true, bool realConnected = true)
        {
            var task = new RsTask("T_ROB1") { Mechanism = new Mechanism(MechanismType.Robot, 6) { Name = "IRB" } };
            Virtual.Tasks.Add(task);
            Station.Irc5Controllers.Add(Virtual);
            Station.ActiveTask = task;
            task.GetTaskContext().RobControllerConnection = new RobControllerConnection(
                new RobControllerInfo { Name = "IRC5_Sim", ControllerName = "IRC5_Sim", SystemId = Virtual.SystemId, Type = RobCtrlType.Virtual }, new Version(6, 8, 0));
            Project.ActiveProject = Station;

            var realId = Guid.NewGuid();
            Real = new RobControllerConnection(new RobControllerInfo
            {
                Name = "IRC5_Cell", ControllerName = "IRC5_Cell", SystemId = realId.ToString("B").ToUpperInvariant(),
                IPAddress = IPAddress.Loopback.ToString(), Type = RobCtrlType.Real
            }, new Version(6, 8, 0)) { IsConnected = realConnected };
            Real.Rapid.Tasks.Add(new RobTaskPanelInfo("T_ROB1", true, RobTaskSelectionState.Selected));
            Real.Rapid.Tasks.Add(new RobTaskPanelInfo("T_BACK", false, RobTaskSelectionState.Selected));
            Real.Motion.AddMechUnit("T_ROB1", "ROB_1", RobMechUnitType.Robot, 6);
            Real.Motion.AddMechUnit("T_ROB1", "TRACK_1", RobMechUnitType.Track, 1);
            Real.IO.AddSignal("soR1GasOn", RobIOSignalType.DigitalOutput);
            Real.IO.AddSignal("soR1WeldOn", RobIOSignalType.DigitalOutput);
            Real.IO.AddSignal("siR1ArcEst", RobIOSignalType.DigitalInput);
            RealReference = new ControllerObjectReference(realId, ControllerType.RealController, Real);
            ControllerManager.AddControllerReference(RealReference);

            var virtualEnd = new TransferEndPointReference(Virtual.SystemId, "IRC5_Sim (Station)");
            var realEnd = new TransferEndPointReference(Real.ControllerInfo.SystemId, "IRC5_Cell (" + Real.ControllerInfo.IPAddress + ")");
            Relation = virtualIsFirstEndPoint ? new TransferRelation("Cell", virtualEnd, realEnd) : new TransferRelation("Cell", realEnd, virtualEnd);
            ControllerManager.Relations.Add(Relation);
        }

        public void Dispose()
        {
            ControllerManager.Relations.Remove(Relation);
            ControllerManager.RemoveControllerReference(RealReference);
        }
    }
}
