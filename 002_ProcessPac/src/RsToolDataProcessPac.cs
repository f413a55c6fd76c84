/*
 * Stores ProcessPac tool settings as attributes on an RsToolData object and works with tool
 * geometry that depends on the search mode. The geometry settings are turned into an XML string
 * with XmlSerializer and written under one attribute key. Reading them deserializes that string
 * and falls back to a new default instance when the key is missing or reading throws. The
 * process-tool flag is a separate boolean attribute. ProcessPacToolGeometryProperties keeps its
 * data in public fields that XmlSerializer round-trips. Its GasCupSearchActive switch chooses
 * which clearance and which gas-cup point the "Active" getters and setters use.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// Extensions to access data exposed by the ProcessPac component.
    /// </summary>
    public static class RsToolDataPPExtensions
    {
		/// <summary>
		/// Attribute key for the serialized geometry; GetGeometryProperties and
		/// SetGeometryProperties must use the same string or stored data is not found.
		/// </summary>
		private const string cKeyToolProperties = "ppToolProperties";
		private const string cKeyIsProcessTool = "ppIsProcessTool";

		/// <summary>
		/// A new default instance is built on every call, so the fallback object is never shared
		/// between callers. A stored but empty attribute yields null, not this default.
		/// </summary>
		public static ProcessPacToolGeometryProperties GetGeometryProperties(this RsToolData ToolData)
		{
			ProcessPacToolGeometryProperties toolProperties = new ProcessPacToolGeometryProperties();
			return ReadGeometryPropertiesAttribute(ToolData, cKeyToolProperties, toolProperties);
		}

		/// <summary>
		/// When serialization throws, SerializeToolProperties returns an empty string and nothing
		/// is written, so any geometry already stored on the tool stays as it was.
		/// </summary>
		public static void SetGeometryProperties(this RsToolData ToolData, ProcessPacToolGeometryProperties ToolGeometryProperties)
		{
			string serializedToolProperties = SerializeToolProperties(ToolGeometryProperties);
			if (serializedToolProperties.Length > 0)
			{
				ObjAttributes.WriteString(ToolData, cKeyToolProperties, serializedToolProperties);
			}
		}

		public static bool IsProcessTool(this RsToolData ToolData)
		{
			return ObjAttributes.ReadBool(ToolData, cKeyIsProcessTool, false);
		}

		public static void SetIsProcessTool(this RsToolData ToolData, bool Value)
		{
			ObjAttributes.WriteBool(ToolData, cKeyIsProcessTool, Value);
		}

		#region private methods
		/// <summary>
		/// Every exception is swallowed and gives an empty string, which SetGeometryProperties
		/// reads as "do not write".
		/// </summary>
		private static string SerializeToolProperties(ProcessPacToolGeometryProperties ToolGeometryProperties)
		{
			string data = string.Empty;
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProcessPacToolGeometryProperties));
				StringBuilder sb = new StringBuilder();
				// The StringWriter writes straight into sb, so sb holds the whole XML document
				// once Serialize returns.
				xmlSerializer.Serialize(new StringWriter(sb), ToolGeometryProperties);
				data = sb.ToString();
			}
			catch
			{
			}

			return data;
		}

		/// <summary>
		/// If the key is missing, Default is returned. If the key exists, the stored string is
		/// deserialized. If that string is empty, instance stays null and null is returned. Any
		/// exception from reading or deserializing returns Default.
		/// </summary>
		private static ProcessPacToolGeometryProperties ReadGeometryPropertiesAttribute(DRAVEVIO.Robotics.RobotStudio.ProjectObject Obj, string Key, ProcessPacToolGeometryProperties Default)
		{
			try
			{
				if (Obj.Attributes.ContainsAttributeKey(Key))
				{
					ProcessPacToolGeometryProperties instance = null;
					string data = ObjAttributes.ReadString(Obj, Key, string.Empty);
					if (data.Length > 0)
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProcessPacToolGeometryProperties));
						instance = (ProcessPacToolGeometryProperties)xmlSerializer.Deserialize(new StringReader(data));
					}
					return instance;
				}
				else
				{
					return Default;
				}
			}
			catch 
			{
				return Default;
			}
		}
		#endregion private methods
    }

    /// <summary>
    /// Gas-cup and wire search geometry for one tool, kept as public fields with a parameterless
    /// constructor so XmlSerializer can write and read it. GasCupSearchActive selects the pair of
    /// values that the Get/SetActive helpers work on: when true, WireClearanceGasCupSearch and
    /// BottomOfGasCup are used; when false, GasCupClearanceWireSearch and SearchHitPoint are used.
    /// </summary>
    public class ProcessPacToolGeometryProperties
    {
        public bool GasCupSearchActive = false;
        public string Name = "DefaultToolGeometryProperties";
        /// <summary>
        /// The nominal stick-out for the gas cup.
        /// </summary>
        public double NominalStickOut = 0.0150;
        public Vector3 SearchHitPoint = new Vector3(0.0095010, 0, 0.016500);
        public double WireClearanceGasCupSearch = 0.0030000;
        public Vector3 BottomOfGasCup = new Vector3(0.0095010, 0, 0.015);
        public double GasCupClearanceWireSearch = 0.0030000;
        public double WireDiameter = 0.0012000;
        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public ProcessPacToolGeometryProperties()
        {
        }

        /// <summary>
        /// GasCupSearchActive is not a parameter and keeps its initializer value false.
        /// </summary>
        public ProcessPacToolGeometryProperties(string Name, double NominalStickOut, Vector3 SearchHitPoint, double WireClearanceGasCupSearch, Vector3 BottomOfGasCup, double GasCupClearanceWireSearch, double WireDiameter)
        {
            this.Name = Name;
            this.NominalStickOut = NominalStickOut;
            this.SearchHitPoint = SearchHitPoint;
            this.WireClearanceGasCupSearch = WireClearanceGasCupSearch;
            this.BottomOfGasCup = BottomOfGasCup;
            this.GasCupClearanceWireSearch = GasCupClearanceWireSearch;
            this.WireDiameter = WireDiameter;
        }
        #region public helper
        /// <summary>
        /// Upper limit for GasCupClearanceWireSearch in SetActiveClearance. With the defaults:
        /// 0.015 + 0.0012 / 2 = 0.0156.
        /// </summary>
        public double MaxGasCupClearance
        {
            get
            {
                return BottomOfGasCup.z + WireDiameter / 2;
            }
        }

        /// <summary>
        /// XY-plane radius of SearchHitPoint minus half the wire diameter. With the defaults:
        /// 0.009501 - 0.0006 = 0.008901.
        /// </summary>
        public double MaxWireClearance
        {
            get
            {
                return System.Math.Sqrt(SearchHitPoint.x * SearchHitPoint.x + SearchHitPoint.y * SearchHitPoint.y) - WireDiameter / 2;
            }
        }

        /// <summary>
        /// Negated XY radius of BottomOfGasCup minus half the wire. With the defaults: -(0.009501 -
        /// 0.0006) = -0.008901. This is the lower bound in both branches of SetActiveClearance.
        /// </summary>
        public double MinWireClearance
        {
            get
            {
                return -(System.Math.Sqrt(BottomOfGasCup.x * BottomOfGasCup.x + BottomOfGasCup.y * BottomOfGasCup.y) - WireDiameter / 2);
            }
        }

        public double GetActiveClearance()
        {
            if (true == GasCupSearchActive)
                return WireClearanceGasCupSearch;
            else
                return GasCupClearanceWireSearch;
        }

        /// <summary>
        /// Clamps before storing. Example with the defaults and GasCupSearchActive false: the range
        /// is [-0.008901, 0.0156], so 0.02 is stored as 0.0156 and -0.05 as -0.008901.
        /// </summary>
        public void SetActiveClearance(double Clearance)
        {
            if (true == GasCupSearchActive)
            {
                // Ensure settable values:
                if (Clearance < this.MinWireClearance)
                    Clearance = this.MinWireClearance;
                if (Clearance > this.MaxWireClearance)
                    Clearance = this.MaxWireClearance;
                // Set Value
                this.WireClearanceGasCupSearch = Clearance;
            }
            else
            {
                // Ensure settable values:
                if (Clearance < this.MinWireClearance)
                    Clearance = this.MinWireClearance;
                if (Clearance > this.MaxGasCupClearance)
                    Clearance = this.MaxGasCupClearance;
                // Set Value
                this.GasCupClearanceWireSearch = Clearance;
            }
        }

        /// <summary>
        /// Returns BottomOfGasCup while gas-cup search is active, otherwise SearchHitPoint;
        /// SetActiveGasCupData writes to the same field.
        /// </summary>
        public Vector3 GetActiveGasCupData()
        {
            if (true == GasCupSearchActive) return BottomOfGasCup;
            return SearchHitPoint;
        }

        public void SetActiveGasCupData(Vector3 GasCupData)
        {
            if (true == GasCupSearchActive)
                BottomOfGasCup = GasCupData;
            else
                SearchHitPoint = GasCupData;
        }

        /// <summary>
        /// Puts the radius on the x axis and sets y to zero, keeping z. Example: (0.006, 0.008,
        /// 0.0165) with radius 0.01 becomes (0.01, 0, 0.0165).
        /// </summary>
        public void SetActiveGasCupDataRadius(double Radius)
        {
            Vector3 value = GetActiveGasCupData();
            SetActiveGasCupData(new Vector3(Radius, 0, value.z));
        }

        /// <summary>
        /// Keeps x and y of the active point and replaces only z.
        /// </summary>
        public void SetActiveGasCupDataZAxis(double ZAxis)
        {
            Vector3 value = GetActiveGasCupData();
            SetActiveGasCupData(new Vector3(value.x, value.y, ZAxis));
        }

        /// <summary>
        /// Distance of the active point from the z axis. Because SetActiveGasCupDataRadius sets y
        /// to 0, this reads back the radius that was set, or its absolute value for a negative
        /// radius.
        /// </summary>
        public double GetActiveCircleRadiusXYPlane()
        {
            Vector3 value = GetActiveGasCupData();
            return System.Math.Sqrt(value.x * value.x + value.y * value.y);
        }


        public double GetActiveZAxisOffset()
        {
            Vector3 value = GetActiveGasCupData();
            return value.z;
        }

        /// <summary>
        /// Makes WireDiameter, SearchHitPoint.z and both clearances non-negative.
        /// WireClearanceGasCupSearch is then capped at the XY radius of SearchHitPoint, and
        /// GasCupClearanceWireSearch at BottomOfGasCup.z. Example with the defaults: a clearance of
        /// -0.012 becomes 0.012 and is then capped to 0.009501.
        /// </summary>
        public void Validate()
        {
            WireDiameter = System.Math.Abs(WireDiameter);

            // 3D vector w/z-axis
            SearchHitPoint.z = System.Math.Abs(SearchHitPoint.z);

            // Circle radius on XY-plane
            double dummyR = System.Math.Sqrt(SearchHitPoint.x * SearchHitPoint.x + SearchHitPoint.y * SearchHitPoint.y);


            // Wire search clearance w/dummyR
            WireClearanceGasCupSearch = System.Math.Abs(WireClearanceGasCupSearch);
            if (WireClearanceGasCupSearch > dummyR)
                WireClearanceGasCupSearch = dummyR;

            SearchHitPoint.z = System.Math.Abs(SearchHitPoint.z);


            // Gas cup search clearance w/BottomOfGasCup.z
            GasCupClearanceWireSearch = System.Math.Abs(GasCupClearanceWireSearch);
            if (GasCupClearanceWireSearch > BottomOfGasCup.z)
                GasCupClearanceWireSearch = BottomOfGasCup.z;
        }

        #endregion public helper
    }
}
