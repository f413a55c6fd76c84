/*
 * Stores a ControllerInterfaceIOs as an XML project document inside a station under a given name,
 * and reads it back. Saving first removes the first existing document with that name.
 * Get_RC_SubscriptionsDocName builds that document name from a controller's name.
 * IoPresentInController checks a controller for a signal by exact name and type, and
 * ControllerInterfaceIOs.ValidateSystemIOs relies on it.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public static class OnLineHelperTools
{
	public static void SaveIOSubscriptionsProjectDocument(Station Stn, ControllerInterfaceIOs Subscriptions, string DocumentName)
	{
		try
		{
			// The old document is removed before serializing, so if serialization then fails it is
			// gone and nothing replaces it; the exception is only logged.
			RemoveProjectDocument(Stn, DocumentName);
			var stream = new MemoryStream();
			var xmlSerializer = new XmlSerializer(typeof(ControllerInterfaceIOs));
			xmlSerializer.Serialize(stream, Subscriptions);
			var projectDocument = new ProjectDocument(DocumentName, stream.ToArray());
			Stn.Documents.Add(projectDocument);
		}
		catch (Exception ex)
		{
			Logger.AddMessage(new LogMessage("SaveIOSubscriptionsProjectDocument " + ex.Message));
		}
	}

	public static ControllerInterfaceIOs LoadIOSubscriptionsProjectDocument(Station Stn, string DocumentName)
	{
		ControllerInterfaceIOs Subscriptions = null;
		try
		{
			// Only the first document with a matching name is deserialized. Any failure, such as
			// malformed XML, is swallowed, and the result is null both then and when no document
			// matches.
			foreach (ProjectDocument item in Stn.Documents)
			{
				if (item.Name != DocumentName)
				{
					continue;
				}
				var stream = new MemoryStream(item.GetData());
				var xmlSerializer = new XmlSerializer(typeof(ControllerInterfaceIOs));
				Subscriptions = (ControllerInterfaceIOs)xmlSerializer.Deserialize(stream);
				break;
			}
		}
		catch
		{
		}
		return Subscriptions;
	}

	private static void RemoveProjectDocument(Station Stn, string DocumentName)
	{
		try
		{
			ProjectDocument doc = null;
			foreach (ProjectDocument item in Stn.Documents)
			{
				if (item.Name != DocumentName)
				{
					continue;
				}
				doc = item;
				break;
			}
			if (doc != null)
			{
				Stn.Documents.Remove(doc);
			}
		}
		catch (Exception ex)
		{
			Logger.AddMessage(new LogMessage("RemoveProjectDocument " + ex.Message));
		}
	}

	/// <summary>
	/// For a controller named R1 the result is "RC_R1_Subscriptions.xml".
	/// </summary>
	public static string Get_RC_SubscriptionsDocName(RobControllerConnection Controller)
	{
		return "RC_" + Controller.ControllerInfo.Name + "_Subscriptions.xml";
	}

	public static async Task<bool> IoPresentInController(RobControllerConnection conn, string IoPointName, RobIOSignalType IoType)
	{
		var result = false;
		// An empty name returns false without querying the controller.
		if (IoPointName.Length == 0)
		{
			return result;
		}
		// The search matches by substring, so searching "soCtrlStart" also returns
		// "soCtrlStartCont". The loop below accepts only an exact name and type match.
		var srchProp = new RobIOSignalSearchProperties
		{
			Method = RobIOSignalSearchMethod.Contains
		};
		srchProp.Name = IoPointName;
		var ios = await conn.IO.SearchIOSignals(srchProp);
		if (ios != null && ios.Length > 0)
		{
			for (var i = 0; i < ios.Length; i++)
			{
				if (ios[i].Name == IoPointName && ios[i].Type == IoType)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}
}
