using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class PpWireExtension
    {
        private const string cKeySeamOpening = "ppKeySeamOpening";
        private const string cKeyBasePlateSearchSide = "ppKeyBasePlateSearchSide";
        private const string cKeySurfaceProfileType = "ppKeySurfaceProfileType";

        /// <summary>
        /// Returns list of all wires in the part
        /// </summary>
        /// <param name="WirePart">Part </param>
        /// <returns></returns>
        public static List<Wire> GetWireList(this Part WirePart)
        {
            List<Wire> TarckWires = new List<Wire>();
            foreach (Body b in WirePart.Bodies)
            {
                if (b.BodyType == BodyType.Wire && b.Wires.Count == 1)
                {
                    Wire wire = b.Wires[0];
                    TarckWires.Add(wire);
                }
            }

            return TarckWires;
        }

        /// <summary>
        /// Stores information about the generated mark up edges in the wire.
        /// </summary>
        /// <param name="w">wire in WireProcesing part</param>
        /// <param name="mvFirtsAddedInstruction">First move motion instruction added</param>
        /// <param name="lastMvInstruction">last move motion instruction added.</param>
        public static void AddMarkupDetails(this Wire w, RsMoveInstruction mvFirtsAddedInstruction, RsMoveInstruction lastMvInstruction)
        {
            string prefix = "PS_";
            w.GetInternalParentOfType<Part>().Attributes.Add((prefix + @mvFirtsAddedInstruction.UniqueId), @lastMvInstruction.UniqueId);
        }

        /// <summary>
        /// Retreives information about the generated mark up edges in the wire.
        /// </summary>
        /// <param name="WirePart">Wire processing part</param>
        public static void GetMarkupDetails(this Part WirePart)
        {
            string prefix = "PS_";
            List<string> attrKeys = WirePart.Attributes.GetAttributeKeys().ToList();
            foreach (string attrKey in attrKeys)
            {
                if (attrKey.StartsWith(prefix))
                {
                    string uniqueIdFirst = attrKey.Substring(prefix.Length);
                    string uniqueIdLast = (string)WirePart.Attributes[attrKey];
                }
            }
        }

        #region Surface profile type

        /// <summary>
        /// Sets the surface profile -part.
        /// </summary>
        /// <param name="w">Wire in TagProcessing part</param>
        /// <param name="SurfaceProfileType"></param>
        public static void SetSurfaceProfileType(this Wire w, int SurfaceProfileType)
        {
            ObjAttributes.WriteInt(w.GetInternalParentOfType<Part>(), cKeySurfaceProfileType, SurfaceProfileType);
        }

        /// <summary>
        /// Gets surface profile type part
        /// </summary>
        /// <param name="w">Wire in TagProcessing part</param>
        /// <returns></returns>
        public static int GetSurfaceProfileType(this Wire w)
        {
            return ObjAttributes.ReadInt(w.GetInternalParentOfType<Part>(), cKeySurfaceProfileType, 0);
        }

        /// <summary>
        /// Sets the surface profile -part.
        /// </summary>
        /// <param name="p">Part</param>
        /// <param name="SurfaceProfileType"></param>
        public static void SetSurfaceProfileType(this Part p, int SurfaceProfileType)
        {
            ObjAttributes.WriteInt(p, cKeySurfaceProfileType, SurfaceProfileType);
        }

        /// <summary>
        /// Gets surface profile type from part
        /// </summary>
        /// <param name="p">Part</param>
        /// <returns></returns>
        public static int GetSurfaceProfileType(this Part p)
        {
            return ObjAttributes.ReadInt(p, cKeySurfaceProfileType, 0);
        }

        #endregion

        #region Defined Seam opening
        /// <summary>
        /// Sets Defined Seam opening in part
        /// </summary>
        /// <param name="p">Part</param>
        /// <param name="SeamOpening"></param>
        public static void SetDefinedSeamOpening(this Part p, double SeamOpening)
        {
            ObjAttributes.WriteDouble(p, cKeySeamOpening, SeamOpening);
        }

        /// <summary>
        /// Gets defined seam opening  from part.
        /// </summary>
        /// <param name="p">Part</param>
        /// <returns></returns>
        public static double GetDefinedSeamOpening(this Part p, double Default)
        {
            return ObjAttributes.ReadDouble(p, cKeySeamOpening, Default);
        }

        /// <summary>
        /// Returns true if the cKeySeamOpening attribute is present.
        /// </summary>
        /// <param name="p">Part</param>
        public static bool GetDefinedSeamOpeningAttributePresent(this Part p)
        {
            return ObjAttributes.AttributePresent(p, cKeySeamOpening);
        }
        #endregion

        #region Base Plate Search Side

        public static bool BasePlateSearchSideDefined(this Part p)
        {
            return ObjAttributes.AttributePresent(p, cKeyBasePlateSearchSide);
        }

        public static void SetBasePlateSearchSide(this Part p, double BasePlateSearchSide)
        {
            ObjAttributes.WriteDouble(p, cKeyBasePlateSearchSide, BasePlateSearchSide);
        }

        /// <summary>
        /// Gets defined base plate search side parameter in part.
        /// </summary>
        /// <param name="p">Part</param>
        public static double GetBasePlateSearchSide(this Part p)
        {
            return ObjAttributes.ReadDouble(p, cKeyBasePlateSearchSide, 0);
        }

        #endregion

        /// <summary>
        /// Method that returns the path vector (tangent) at a given position
        /// </summary>
        /// <param name="w">The wire to generate the path vector at</param>
        /// <param name="PointOnCurve">Point/position on wire in 3D global space</param>
        /// <param name="PathVector">Path vector equals the tangent of the wire at specified positon</param>
        /// <returns></returns>
        public static bool GetPathVectorAtTestPoint(this Wire w, Vector3 PointOnCurve, out Vector3 PathVector)
        {
            bool res = false;
            PathVector = new Vector3();
            PathGenerator Generator = new PathGenerator();

            try
            {
                Generator.AddWire(w);
                Generator.MaxRadius = 0.2;
                Generator.MinDistance = 0.001;
                Generator.CordaFault = 0.0001;
                Generator.Circular = false;
                Generator.ConstantLength = false;
                Generator.UseReferenceSurface = false;
                if (w.Coedges[0].Reversed && w.Coedges.Count == 1)
                    Generator.Reverse();
                Generator.GenerateMatrices();

                List<Matrix4> pathMatrices = Generator.GetMatrices();                    
                Generator.ClearPreview();

                for (int i = 1; i < pathMatrices.Count; i++)
                {
                    Vector3 prevMatrixPointOnCurveAt = pathMatrices[i - 1].Inverse().MultiplyPoint(PointOnCurve);
                    Vector3 currMatrixPoint = pathMatrices[i - 1].Inverse().MultiplyPoint(pathMatrices[i].Translation);

                    if (prevMatrixPointOnCurveAt.y > 0 && prevMatrixPointOnCurveAt.y < currMatrixPoint.y && (System.Math.Abs(prevMatrixPointOnCurveAt.x) < 0.02) && (System.Math.Abs(prevMatrixPointOnCurveAt.z) < 0.02))
                    {

                        PathVector = new Vector3(pathMatrices[i - 1].y);
                        res = true;
                        break;
                    }
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// Method that returns the path vector (tangent) at a given position
        /// </summary>
        /// <param name="w">The wire to generate the path vector at</param>
        /// <param name="PointOnCurve"></param>
        /// <param name="PathVector"></param>
        /// <returns></returns>
        public static bool GetPathVectorAtTestPointOrg(this Wire w, Vector3 PointOnCurve, out Vector3 PathVector)
        {
            bool res = false;
            PathVector = new Vector3();

            try
            {
                Matrix4 bg = w.Body.Transform.GlobalMatrix;
                Matrix4 g = bg.Inverse();
                bool IsClosed = w.Closed; 
                //Transform the wire line to the same cordinates as the PointOnCurve
                Vector3 testPoint = g.MultiplyPoint(PointOnCurve);
                double paramAtPos = 0;

                foreach (Coedge ce in w.Coedges)
                {
                    Edge e = ce.Edge;
                    ParameterRange eRange = new ParameterRange();
                    if (e.GetParameterRange(ref eRange))
                    {
                        //GetParameterAtPoint and GetPointAtParameter not the same method use Wire.GetParameterAtPoint
                        try
                        {
                            paramAtPos = e.GetParameterAtPoint(testPoint);
                            if (paramAtPos >= eRange.Start && paramAtPos <= eRange.End)
                            {
                                Vector3 point = e.GetPointAtParameter(paramAtPos);
                                if (testPoint.AlmostEquals(point, 0.001))
                                {
                                    Vector3 tangent = e.GetTangent(paramAtPos);
                                    double length = w.GetLengthAtPoint(testPoint);
                                    if (ce.Reversed || IsClosed == true)
                                        tangent = tangent.Multiply(-1);
                                    PathVector = bg.MultiplyVector(tangent);                                    
                                    res = true;
                                    break;
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// Method that returns the parameter for a point on the wire, in a position between 0 and 1
        /// <para></para>The return value can be used as input into Wire.GetPointAtParameter()
        /// </summary>
        /// <param name="w">Wire</param>
        /// <param name="PointOnCurve">Point/position on wire in 3D global space</param>
        /// <param name="LengthToPoint"></param>
        /// <returns></returns>
        public static double GetParameterAtPoint(this Wire w, Vector3 PointOnCurve, out double LengthToPoint)
        {
            LengthToPoint = 0;
            try
            {
                Matrix4 bg = w.Body.Transform.GlobalMatrix;
                Matrix4 g = bg.Inverse();
                double length = w.Length;
                bool IsClosed = w.Closed;
                //Transform the wire line to the same cordinates as the PointOnCurve
                Vector3 testPoint = g.MultiplyPoint(PointOnCurve);
                double paramAtPos = 0;

                foreach (Coedge ce in w.Coedges)
                {
                    Edge e = ce.Edge;
                    ParameterRange eRange = new ParameterRange();
                    if (e.GetParameterRange(ref eRange))
                    {
                        //GetParameterAtPoint and GetPointAtParameter not the same method use Wire.GetParameterAtPoint
                        try
                        {
                            paramAtPos = e.GetParameterAtPoint(testPoint);
                            if (paramAtPos >= eRange.Start && paramAtPos <= eRange.End)
                            {
                                Vector3 point = e.GetPointAtParameter(paramAtPos);
                                if (testPoint.AlmostEquals(point, 0.001))
                                {
                                    double LengthAtPoint = e.GetLengthAtParameter(paramAtPos);
                                    if (ce.Reversed || (IsClosed == true && w.Coedges.Count == 2))
                                    {
                                        LengthToPoint += (e.Length - LengthAtPoint);
                                        break;
                                    }
                                    else
                                    {
                                        LengthToPoint += LengthAtPoint;
                                        break;
                                    }
                                }
                            }
                            LengthToPoint += e.Length;

                        }
                        catch { }
                    }
                }
            }
            catch { }

            return (LengthToPoint / w.Length);
        }

        public static Vector3 GetGlobalEndOfWire(this Wire w, Vector3 Start)
        {
            Vector3 res = w.StartVertex.Position;
            Vector3 prev = Start;

            foreach (Coedge ce in w.Coedges)
            {
                Edge e = ce.Edge;

                Vector3 v1;
                Vector3 v2;

                if (!ce.Reversed)
                {
                    v1 = e.StartVertex.Position;
                }
                else
                {
                    v1 = e.EndVertex.Position;
                }

                ParameterRange eRange = new ParameterRange();
                if (e.GetParameterRange(ref eRange))
                {
                    Vector3 v = new Vector3();
                    v = e.GetPointAtParameter(eRange.Start);

                    double dif = prev.Subtract(v).Length();

                    if (dif < 0.001)
                    {
                        v = e.GetPointAtParameter(eRange.End);
                    }

                    v2 = v;
                    prev = v;
                }

                res = prev;
            }

            return res;
        }
    }
}
