/*
 * Finds the connected real controller paired with a virtual controller through the controller
 * manager's transfer relations. Each relation has two endpoints. The endpoint whose id equals the
 * virtual system id and whose display name starts with its system name is identified, and the
 * opposite endpoint is resolved to a live real-controller connection. The first relation that
 * yields a connection is returned through the out parameter.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public static class OnlineHelper
{
	public static RobControllerConnection GetMatchingRealRobControllerConnection(ControllerID virtControllerID, out TransferRelation ActiveTransferRelation)
	{
		ActiveTransferRelation = null;
		RobControllerConnection robControllerConnection = null;
		foreach (var transferRelation in ControllerManager.Relations)
		{
			// StartsWith means the endpoint display name only has to begin with the system name,
			// not equal it.
			if (virtControllerID.SystemId == transferRelation.FirstEndPoint.Id && transferRelation.FirstEndPoint.DisplayName.StartsWith(virtControllerID.SystemName))
			{
				robControllerConnection = GetRealRobControllerConnection(transferRelation.SecondEndPoint);
			}
			else if (virtControllerID.SystemId == transferRelation.SecondEndPoint.Id && transferRelation.SecondEndPoint.DisplayName.StartsWith(virtControllerID.SystemName))
			{
				robControllerConnection = GetRealRobControllerConnection(transferRelation.FirstEndPoint);
			}
			// A relation whose other end has no connected real controller does not stop the
			// search; later relations are still tried.
			if (robControllerConnection != null)
			{
				ActiveTransferRelation = transferRelation;
				break;
			}
		}
		return robControllerConnection;
	}

	private static RobControllerConnection GetRealRobControllerConnection(TransferEndPointReference TransferPointReference)
	{
		RobControllerConnection robControllerConnection = null;
		if (ControllerManager.ControllerReferences.Count > 0)
		{
			foreach (ControllerObjectReference controllerObjectReference in ControllerManager.ControllerReferences)
			{
				if (controllerObjectReference.ControllerType != ControllerType.RealController)
				{
					continue;
				}
				// Format "B" gives the braced GUID text, upper-cased so it can be compared as a
				// plain string with the endpoint id.
				var id = controllerObjectReference.SystemId.ToString("B").ToUpperInvariant();
				var rc = controllerObjectReference.RobControllerConnection;
				if (rc == null || !rc.IsConnected)
				{
					continue;
				}
				new ControllerID(id, rc.ControllerInfo.Name, rc.ControllerInfo.IPAddress, false);
				if (!(id == TransferPointReference.Id) || !TransferPointReference.DisplayName.StartsWith(rc.ControllerInfo.Name))
				{
					continue;
				}
				robControllerConnection = rc;
				break;
			}
		}
		return robControllerConnection;
	}
}
