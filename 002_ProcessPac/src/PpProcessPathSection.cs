/*
 * Turns one seam wire of a part into robot process data: sampled path frames, start, via, circle
 * and end process points, and the plate normals on either side of the seam. Every wire constructor
 * except the one taking a normal records the wire and its part and builds a preview with the
 * default path generator. GenerateProcessPoints later replaces ProcessPoints with a 2 mm
 * constant-spacing frame list plus instructions derived from the generator's segment types. The
 * last point, the tangent and both normals are stored in the wire part's local frame and converted
 * to and from world in their properties, so they follow the part when it moves. Plate normals come
 * from ray casts against visible station parts. GetNextPoint steps along the wire solving inverse
 * kinematics, which needs InitInvKin first.
 */
using System;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using QualeLia.AdditionalTools;
using RobotStudio.API.Internal;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


// ReSharper disable InconsistentNaming
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable CompareOfFloatsByEqualityOperator

namespace DRAVEVIO.Robotics.ProcessPac
{
using Math = System.Math;

public class PpProcessPathSection
{
	/// <summary>
	/// Wire length in metres, captured at construction. GetPathVectorAtTestPoint and
	/// GetReferenceFrameFromPath divide an accumulated distance by it to turn that distance into a
	/// 0..1 parameter.
	/// </summary>
	public double TotalLength { get; set; }
	/// <summary>
	/// Kept in the wire part's local coordinates and read and written in world coordinates through
	/// LastPointOnWire. _LastPathTangent, _BasePlateNormal and _NormalOtherSide work the same way
	/// through their public properties.
	/// </summary>
	private Vector3 _LastPointOnWire { get; set; }
	private Vector3 _LastPathTangent { get; set; }
	/// <summary>
	/// Set true only when a search on the side opposite ProcessSide found a surface and
	/// NormalOtherSide was updated from it. It is false after a failed or skipped search.
	/// </summary>
	public bool BasePlateNormalSide2Valid { get; set; }
	/// <summary>
	/// World point where the base plate search hit a surface, or the probe point itself when a
	/// fallback normal was used.
	/// </summary>
	public Vector3 LastPointOSurface { get; set; }
	public bool ReversePath { get; set; }
	public int Index { get; set; }
	public bool LastItem { get; set; }
	public bool ShowDebugInformation { get; set; }
	/// <summary>
	/// Every wire constructor overwrites this from the RobotStudio frame-size option, and it is
	/// passed to PpProcessPoints to size its graphics.
	/// </summary>
	public double TempGraphicSize { get; set; } = 0.02;
	/// <summary>
	/// CordaFault, MaxRadius and MinDistance are handed to every path generator built here. The
	/// six-argument constructor sets CordaFault and MinDistance before its preview is built.
	/// </summary>
	public double CordaFault { get; set; } = 0.00001;
	public double MaxRadius { get; set; } = 0.2;
	public double MinDistance { get; set; } = 0.0005;
	/// <summary>
	/// Sign of the weld side: a positive value reads as left in ToString. Search offsets and the
	/// seam-opening rotation are multiplied by it.
	/// </summary>
	public double ProcessSide { get; set; } = 1.0;
	/// <summary>
	/// Angle in radians by which the other-side search frame is turned. Zero or less skips the
	/// other-side search in the UpdateBasePlate methods.
	/// </summary>
	public double DefinedSeamOpening { get; set; } = Math.PI / 2;

	/// <summary>
	/// Replaced wholesale by ShowPreview and GenerateProcessPoints, so a reference held by a caller
	/// no longer reflects this section after regeneration.
	/// </summary>
	public PpProcessPoints ProcessPoints = new PpProcessPoints();
	private readonly List<TemporaryGraphic> _temporaryGraphics = new List<TemporaryGraphic>();

	/// <summary>
	/// The default is world Z, but the constructors overwrite it through BasePlateNormal after
	/// _WirePart is set. It therefore holds the part-local equivalent.
	/// </summary>
	private Vector3 _BasePlateNormal { get; set; } = new Vector3(0, 0, 1);
	private Vector3 _NormalOtherSide { get; set; } = new Vector3(0, 0, 1);

	private Vector3 _HitPoint = new Vector3(0, 0, 0);
	public string PartName { get; set; } = "";
	/// <summary>
	/// Lateral distance in metres from the wire to where the base plate is probed. It is recomputed
	/// from the absolute Y of a surface hit in the wire frame and capped at 10 mm inside
	/// GetUpdatedNormalVector.
	/// </summary>
	public double BaseplateSearchLocation { get; set; } = 0.003;
	/// <summary>
	/// Spacing of the constant-length samples that GenerateProcessPoints puts into the
	/// ProcessPoints matrix list. Both GetReferenceFrameFromPath overloads assume that neighbouring
	/// matrix-list frames lie this far apart.
	/// </summary>
	private double _ConstantDistance = 0.002;

	private Wire w;
	private Part _WirePart;
	/// <summary>
	/// Holds the default generator between ShowPreview and GenerateProcessPoints, and its presence
	/// is one of the InPreviewMode conditions. _pathGenerator2 is only alive while
	/// CreatePathGen2Points runs.
	/// </summary>
	private PathGenerator _pathGenerator;
	private PathGenerator _pathGenerator2;
	/// <summary>
	/// Set by the constructors that build a preview and cleared by Clear. Nothing else in this
	/// class sets it back to true.
	/// </summary>
	private bool _PreviewGenerated;
	/// <summary>
	/// Inverse kinematics solver used by GetNextPoint. It has to be created with InitInvKin before
	/// GetNextPoint is called.
	/// </summary>
	private CKT_KinSolver _Invkin;

	/// <summary>
	/// Leaves the section without a wire. GetPathLength returns 0 and the preview and generated
	/// queries return false, while methods that use the wire directly need one of the other
	/// constructors.
	/// </summary>
	public PpProcessPathSection()
	{
	}

	/// <summary>
	/// Order matters here. _WirePart is assigned before BasePlateNormal so the setter stores world
	/// Z in part-local coordinates, and the wire is set before ShowPreview, which reads its first
	/// coedge.
	/// </summary>
	public PpProcessPathSection(Wire wire, Vector3 HitPoint, double ProcessSide)
	{
		// The frame size from the RobotStudio options scales the preview frames drawn by
		// PpProcessPoints.
		TempGraphicSize = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");

		w = wire;
		_WirePart = w.GetInternalParentOfType<Part>();
		TotalLength = w.Length;
		Part wirepart = w.GetInternalParentOfType<Part>();
		PartName = wirepart.Name;
		BasePlateNormal = new Vector3(0.0d, 0.0d, 1.0d);
		_HitPoint = HitPoint;
		this.ProcessSide = ProcessSide;
		// Reads the seam opening stored on the part, falling back to π/2 (90°).
		DefinedSeamOpening = PpWireExtension.GetDefinedSeamOpening(wirepart, Math.PI / 2);

		// Builds the default-generator preview, so InPreviewMode reports true until process points
		// exist.
		ShowPreview();
		_PreviewGenerated = true;
	}

	public PpProcessPathSection(Wire wire)
	{
		TempGraphicSize = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");

		w = wire;
		_WirePart = w.GetInternalParentOfType<Part>();
		TotalLength = w.Length;
		Part wirepart = w.GetInternalParentOfType<Part>();
		PartName = wirepart.Name;
		BasePlateNormal = new Vector3(0.0d, 0.0d, 1.0d);
		DefinedSeamOpening = PpWireExtension.GetDefinedSeamOpening(wirepart, Math.PI / 2);

		ShowPreview();
		_PreviewGenerated = true;
	}

	/// <summary>
	/// Like the wire, hit point and side form, but ReversePath is fixed before the preview, so the
	/// preview samples already run in the requested direction.
	/// </summary>
	public PpProcessPathSection(Wire wire, Vector3 HitPoint, double ProcessSide, bool ReversePath)
	{
		TempGraphicSize = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");

		w = wire;
		_WirePart = w.GetInternalParentOfType<Part>();
		TotalLength = w.Length;
		Part wirepart = w.GetInternalParentOfType<Part>();
		PartName = wirepart.Name;
		BasePlateNormal = new Vector3(0.0d, 0.0d, 1.0d);
		_HitPoint = HitPoint;
		this.ProcessSide = ProcessSide;
		DefinedSeamOpening = PpWireExtension.GetDefinedSeamOpening(wirepart, Math.PI / 2);
		this.ReversePath = ReversePath;

		ShowPreview();
		_PreviewGenerated = true;
	}

	public PpProcessPathSection(Wire wire, Vector3 HitPoint, double ProcessSide, bool ReversePath, double CordaFault, double MinDistance)
	{
		TempGraphicSize = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");

		// CordaFault and MinDistance are assigned first because ShowPreview passes them to the
		// path generator.
		this.CordaFault = CordaFault;
		this.MinDistance = MinDistance;

		w = wire;
		_WirePart = w.GetInternalParentOfType<Part>();
		TotalLength = w.Length;
		Part wirepart = w.GetInternalParentOfType<Part>();
		PartName = wirepart.Name;
		BasePlateNormal = new Vector3(0.0d, 0.0d, 1.0d);
		_HitPoint = HitPoint;
		this.ProcessSide = ProcessSide;
		DefinedSeamOpening = PpWireExtension.GetDefinedSeamOpening(wirepart, Math.PI / 2);
		this.ReversePath = ReversePath;

		ShowPreview();
		_PreviewGenerated = true;
	}

	/// <summary>
	/// Builds no preview. _PreviewGenerated stays false, ProcessPoints stays empty, and the given
	/// normal is taken as a world direction and stored part-local.
	/// </summary>
	public PpProcessPathSection(Wire wire, Vector3 BasePlateNormal, Vector3 HitPoint)
	{
		TempGraphicSize = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");

		w = wire;
		_WirePart = w.GetInternalParentOfType<Part>();
		TotalLength = w.Length;
		Part wirepart = w.GetInternalParentOfType<Part>();
		PartName = wirepart.Name;
		this.BasePlateNormal = BasePlateNormal;
		DefinedSeamOpening = PpWireExtension.GetDefinedSeamOpening(wirepart, Math.PI / 2);
		_HitPoint = HitPoint;
	}

	public string SeamName
	{
		// A single-section part uses the bare part name. Otherwise the zero-based Index is shown
		// one-based, so PartName "Plate" with Index 2 gives "Plate_3".
		get { return (Index == 0 && LastItem) ? PartName : PartName + "_" + (Index + 1); }
	}

	/// <summary>
	/// Reference Frame at end of wire
	/// </summary>
	public Matrix4 LastReferenceFrame
	{
		get
		{
			// X runs along the last path tangent and Z is taken from the base plate normal, both
			// anchored at the last point on the wire in world coordinates. ShowTemporaryGraphics
			// and GetCenterWorkAngle work in this frame.
			Matrix4 matrix4 =
				Matrix4.FromTwoPointXZ(LastPointOnWire, LastPointOnWire.Add(LastPathTangent), LastPointOnWire.Add(BasePlateNormal));
			return matrix4;
		}
	}

	public Vector3 BasePlateNormal
	{
		get
		{
			// With a part present, the stored local direction is rotated by the part's global
			// matrix. MultiplyVector ignores translation, so moving the part turns the normal but
			// does not offset it.
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				return globalMatrix.MultiplyVector(_BasePlateNormal);
			}

			return _BasePlateNormal;
		}
		set
		{
			if (_WirePart != null)
			{
				// Inverting the global matrix converts the incoming world direction to part-local
				// storage. The getter then returns the same direction while the part stays put and
				// follows it when the part moves.
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				globalMatrix = globalMatrix.Inverse();
				_BasePlateNormal = globalMatrix.MultiplyVector(value);
			}
			else
			{
				_BasePlateNormal = value;
			}
		}
	}

	/// <summary>
	/// Normal of the second plate, on the side opposite ProcessSide, stored part-local like
	/// BasePlateNormal. It feeds MeasuredSeamOpening and GetCenterVector.
	/// </summary>
	public Vector3 NormalOtherSide
	{
		get
		{
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				return globalMatrix.MultiplyVector(_NormalOtherSide);
			}

			return _NormalOtherSide;
		}
		set
		{
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				globalMatrix = globalMatrix.Inverse();
				_NormalOtherSide = globalMatrix.MultiplyVector(value);
			}
			else
			{
				_NormalOtherSide = value;
			}
		}
	}

	/// <summary>
	/// Path direction at LastPointOnWire, stored part-local and converted like the normals.
	/// </summary>
	public Vector3 LastPathTangent
	{
		get
		{
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				return globalMatrix.MultiplyVector(_LastPathTangent);
			}

			return _LastPathTangent;
		}
		set
		{
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				globalMatrix = globalMatrix.Inverse();
				_LastPathTangent = globalMatrix.MultiplyVector(value);
			}
			else
			{
				_LastPathTangent = value;
			}
		}
	}

	/// <summary>
	/// Unlike the direction properties, this uses MultiplyPoint, so the part's translation is
	/// applied as well as its rotation.
	/// </summary>
	public Vector3 LastPointOnWire
	{
		get
		{
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				return globalMatrix.MultiplyPoint(_LastPointOnWire);
			}

			return _LastPointOnWire;
		}
		set
		{
			if (_WirePart != null)
			{
				Matrix4 globalMatrix = _WirePart.Transform.GlobalMatrix;
				globalMatrix = globalMatrix.Inverse();
				_LastPointOnWire = globalMatrix.MultiplyPoint(value);
			}
			else
			{
				_LastPointOnWire = value;
			}
		}
	}

	public override string ToString()
	{
		// The second line appears only while a wire is attached. The sign of ProcessSide picks
		// left or right, the length goes from metres to millimetres (0.1234 becomes "123"), and
		// MeasuredSeamOpening goes from radians to degrees (π/2 becomes "90").
		string descr = SeamName;
		if (w != null)
		{
			string sSide = (ProcessSide > 0 ? "Weld on Left Side," : "Weld on Right Side,");
			double sOpen = 180 * (MeasuredSeamOpening / Math.PI);
			double sLen = w.Length * 1000;
			descr += "\r\n" + sSide + " Seam Length: " + sLen.ToString("0") + " mm,  Seam Opening: " + sOpen.ToString("0") + " Deg";
		}

		return descr;
	}

	public double GetPathLength()
	{
		if (w != null)
		{
			return w.Length;
		}

		return 0;
	}

	public void AddRenderState()
	{
		if (w != null)
		{
			Gfx gfx = w.GetGfx();
			gfx.AddRenderState(GfxRenderStateUsage.Selection, Color.Yellow, 1);
		}
	}

	public void SetProcessSide(double ProcessSide)
	{
		// The field is always updated. The part's stored search side is only rewritten, inside a
		// named undo step, when it differs, so repeating the same value adds no undo entry.
		this.ProcessSide = ProcessSide;
		if (w != null)
		{
			//update wirepart
			Part wirePart = w.GetInternalParentOfType<Part>();
			if (PpWireExtension.GetBasePlateSearchSide(wirePart) != this.ProcessSide)
			{
				ProcessPacHelper.WithUndo("Updated Process Side: " + SeamName,
					() => { PpWireExtension.SetBasePlateSearchSide(wirePart, this.ProcessSide); });
			}
		}
	}

	public void AddMarkupDetailsToWirePart(RsMoveInstruction ProcessStartInstruction, RsMoveInstruction ProcessEndInstruction)
	{
		// Does nothing unless a wire is attached and both instructions are given.
		if (w != null && ProcessStartInstruction != null && ProcessEndInstruction != null)
		{
			//update wirepart
			w.AddMarkupDetails(ProcessStartInstruction, ProcessEndInstruction);
		}
	}

	public void Clear()
	{
		// Releases both generators' previews and data, deletes this section's own graphics,
		// empties ProcessPoints and detaches the wire. Afterwards the preview and generated
		// queries report false.
		if (_pathGenerator != null)
		{
			_pathGenerator.ClearPreview();
			_pathGenerator.Clear();
			_pathGenerator = null;
		}

		_PreviewGenerated = false;
		PartName = "";
		ClearTemporaryGraphics();
		ProcessPoints.Clear();
		w = null;
		if (_pathGenerator2 != null)
		{
			_pathGenerator2.ClearPreview();
			_pathGenerator2.Clear();
			_pathGenerator2 = null;
		}
	}

	public Vector3 GetPointOnWire(double Parameter)
	{
		Vector3 pointOnWire = new Vector3();
		// Parameter is a fraction of the total wire length. The loop adds edge lengths until it
		// reaches the edge holding the target length, then maps the remainder linearly onto that
		// edge's parameter range. Example: edges of 0.1 and 0.3 m with Parameter 0.5 give a target
		// of 0.2 m. The first edge ends at 0.1 m, so the second edge is used at fraction 0.333, or
		// at 0.667 when measured from its end.
		double lengthToPoint = this.w.Length * Parameter;
		Matrix4 globalMatrix1 = w.Body.Transform.GlobalMatrix;
		double num = 0.0;
		foreach (Coedge coedge in w.Coedges)
		{
			Edge edge = coedge.Edge;
			if (num + edge.Length >= lengthToPoint)
			{
				// Reversed coedges, and closed wires made of exactly two coedges, are measured
				// from the edge's end so the fraction follows the wire direction rather than the
				// edge's own direction.
				if (coedge.Reversed || w.Closed && (w.Coedges.Count == 2))
				{
					//get opposite reverse point location
					ParameterRange range1 = default(ParameterRange);
					if (!edge.GetParameterRange(ref range1))
						continue;
					double num2 = (edge.Length - (lengthToPoint - num)) / edge.Length;
					double parameter = range1.Start + (range1.End - range1.Start) * num2;
					pointOnWire = edge.GetPointAtParameter(parameter);
				}
				else
				{
					ParameterRange range2 = default(ParameterRange);
					if (!edge.GetParameterRange(ref range2))
						continue;
					double num2 = (lengthToPoint - num) / edge.Length;
					double parameter = range2.Start + (range2.End - range2.Start) * num2;
					pointOnWire = edge.GetPointAtParameter(parameter);
				}

				break;
			}

			num += edge.Length;
		}

		// Edge points are in body coordinates, so the result is converted to world. If no edge is
		// reached, as with a Parameter above 1, the zero vector is converted and the body origin
		// comes back.
		return globalMatrix1.MultiplyPoint(pointOnWire);
	}

	/// <summary>
	/// Returns the Parameter along the wire.
	/// </summary>
	/// <param name="PointOnWire">and the length uptopoint.</param>
	public double GetParameterOnWirePoint(Vector3 PointOnWire, out double LengthToPoint)
	{
		return w.GetParameterAtPoint(PointOnWire, out LengthToPoint);
	}

	public bool InPreviewMode(Wire wire)
	{
		// True only while a preview exists for this exact wire instance and ProcessPoints is still
		// empty. GenerateProcessPoints also drops _pathGenerator, which ends preview mode as well.
		if (!this._PreviewGenerated)
			return false;
		if (this.w == null)
			return false;
		if (this._pathGenerator == null)
			return false;
		if (ProcessPoints.List.Count > 0)
			return false;
		return ReferenceEquals(wire, this.w);
	}

	public bool InPreviewMode()
	{
		if (!this._PreviewGenerated)
			return false;
		if (this.w == null)
			return false;
		if (this._pathGenerator == null)
			return false;
		return ProcessPoints.List.Count == 0;
	}


	public bool ProcessPointsGenerated(Wire wire)
	{
		if (w == null)
			return false;

		if (ProcessPoints.List.Count == 0)
			return false;
		// Unlike InPreviewMode(Wire), this compares wires with Equals rather than by reference.
		return w.Equals(wire);
	}

	public bool ProcessPointsGenerated()
	{
		if (w == null)
			return false;
		return ProcessPoints.List.Count > 0;
	}

	public void ReverseDirection()
	{
		if (w != null)
		{
			// Flips the side stored on the part (ProcessSide 1 becomes -1, any other value becomes
			// 1) and reverses the wire. The ProcessSide field and any existing process points are
			// left as they are.
			double side = (ProcessSide != 1 ? 1.0 : -1.0);
			PpWireExtension.SetBasePlateSearchSide(w.GetInternalParentOfType<Part>(), side);
			w.ReverseDirection();
		}
	}

	/// <summary>
	/// Preview the intermediate WIRE Points.
	/// </summary>
	private void ShowPreview()
	{
		// An existing generator is cleared first so its preview graphics do not linger.
		if (_pathGenerator != null)
		{
			_pathGenerator.ClearPreview();
			_pathGenerator.Clear();
		}

		_pathGenerator = MoveToHelper.GetDefaultPathGenerator(MaxRadius, CordaFault, MinDistance);
		_pathGenerator.AddWire(w);
		// A single reversed coedge, or ReversePath, reverses the sampling. The same test is
		// repeated in GenerateProcessPoints and CreatePathGen2Points so every sample list runs the
		// same way.
		if ((w.Coedges[0].Reversed && w.Coedges.Count == 1) || ReversePath)
		{
			_pathGenerator.Reverse();
		}

		_pathGenerator.GenerateMatrices();
		List<Matrix4> matrices = _pathGenerator.GetMatrices();

		// PointTypes stays index-aligned with the matrix list, which GetPathVectorAtTestPoint
		// relies on when it reads both by the same index.
		ProcessPoints = new PpProcessPoints(_WirePart, TempGraphicSize);
		ProcessPoints.PointTypes = _pathGenerator.GetMatrixTypeInPath();

		for (int index = 0; index < matrices.Count; ++index)
		{
			ProcessPoints.MatrixListAdd(matrices[index]);
		}
	}

	public bool GetPathVectorAtStart(out Vector3 PathVector, out double Param)
	{
		Part part = w.GetInternalParentOfType<Part>();
		Matrix4 mg = part.Transform.GlobalMatrix;
		// The start vertex is in part-local coordinates and is converted to world before it is
		// matched against the preview frames.
		Vector3 startPointwg = mg.MultiplyPoint(w.StartVertex.Position);

		return GetPathVectorAtTestPoint(startPointwg, out PathVector, out Param);
	}

	public bool GetPathVectorAtTestPoint(Vector3 PointOnCurve, out Vector3 PathVector, out double Param)
	{
		// Walks consecutive preview points to find the segment containing PointOnCurve, and
		// returns that segment's direction and the fraction of TotalLength up to the point. Only
		// two transitions are tested: circle followed by circle end, treated as an arc through the
		// last three points, and via or circle end followed by via, treated as a straight segment.
		// Exceptions are swallowed and give false. Example: straight spans of 0.05 and 0.03 m,
		// with the point 0.01 m into the second, give dist 0.06 and, for a 0.08 m wire, Param
		// 0.75.
		bool retValue = false;
		PathVector = new Vector3();
		Param = 0;

		try
		{
			double dist = 0;

			// Starts as via so that a via at index 1 makes the first preview span a straight
			// segment.
			RsPointType pointType = RsPointType.ProcessVia;
			for (int index = 1; index < ProcessPoints.PointTypes.Count; ++index)
			{
				RsPointType pointTypeCurrent = ProcessPoints.PointTypes[index];
				if (pointType == RsPointType.ProcessCircle && pointTypeCurrent == RsPointType.ProcessCircleEnd)
				{
					Vector3 center = new Vector3(), axis = new Vector3();
					//find center of circle
					double parameter = 0;
					// The parameter returned by the fit is used as the radius. It is compared with
					// the test point's distance from the centre and multiplied by angles to give
					// arc length.
					if (MathFunctions.ThreePointCircle(ProcessPoints.GetMatrixListFrame(index - 2).Translation,//P1
						     ProcessPoints.GetMatrixListFrame(index - 1).Translation, //P2
						     ProcessPoints.GetMatrixListFrame(index).Translation, //P3
						     ref parameter,
						     ref center,
						     ref axis))
					{
						// Frame at the circle centre with X toward the first arc point and Z along
						// the circle axis, so an arc point's angle is atan2(y, x) in this frame.
						Matrix4 circleMat = Matrix4.FromTwoPointXZ(center,
							ProcessPoints.GetMatrixListFrame(index - 2).Translation,
							center.Add(axis));
						Vector3 p2 = circleMat.Inverse().MultiplyPoint(ProcessPoints.GetMatrixListFrame(index - 1).Translation);
						Vector3 testPoint = circleMat.Inverse().MultiplyPoint(PointOnCurve);
						double testAngle = Math.Atan2(testPoint.y, testPoint.x);
						double testLength = Math.Sqrt(testPoint.x * testPoint.x + testPoint.y * testPoint.y);
						// The angle to the middle point is doubled to get the sweep of the whole
						// arc, which treats the middle point as halfway along it.
						double p2Angle = Math.Atan2(p2.y, p2.x) * 2;
						double arcLength = p2Angle * parameter;
						Vector3 centerToCurve = PointOnCurve.Subtract(center);
						// The point is accepted when it lies on the sweep's side of the start, no
						// further round than the arc's end, within 2 mm of the radius and within 1
						// mm of the arc plane.
						if (HasSameSign(testAngle, p2Angle)
						    && Math.Abs(p2Angle) >= Math.Abs(testAngle)
						    && Similar(parameter, testLength, 0.0020) //Distance to curve
						    && Math.Abs(testPoint.z) < 0.001)
						{
							// The axis crossed with the centre-to-point vector gives the tangent
							// at the point.
							PathVector = axis.Cross(centerToCurve).Normalized();
							double addParam = testAngle * parameter; //angle times distance equals the path length
							dist += addParam;
							retValue = true;
							break;
						}

						dist += arcLength;
					}
				}
				else if ((pointType == RsPointType.ProcessCircleEnd || pointType == RsPointType.ProcessVia) &&
				    pointTypeCurrent == RsPointType.ProcessVia)
				{
					// Straight-segment frame: X runs from the previous point to this one, and Z is
					// taken from the previous frame's Z axis.
					Matrix4 curFrame =
						Matrix4.FromTwoPointXZ(ProcessPoints.GetMatrixListFrame(index - 1).Translation,
							ProcessPoints.GetMatrixListFrame(index).Translation,
							ProcessPoints.GetMatrixListFrame(index - 1).Translation.Add(
								new Vector3(ProcessPoints.GetMatrixListFrame(index - 1).z)));
					Vector3 testPoint = curFrame.Inverse().MultiplyPoint(PointOnCurve);
					Vector3 testPointCur = curFrame.Inverse().MultiplyPoint(ProcessPoints.GetMatrixListFrame(index).Translation);
					// Accepted when the point projects between the segment's ends and lies within
					// 1 mm of its line in both Y and Z.
					if (testPoint.x >= 0 &&
					    testPoint.x <= testPointCur.x &&
					    Math.Abs(testPoint.y) < 0.001 &&
					    Math.Abs(testPoint.z) < 0.001)
					{
						PathVector = new Vector3(curFrame.x);
						dist += testPoint.x;
						retValue = true;
						break;
					}

					dist += testPointCur.x;
				}

				pointType = pointTypeCurrent;
			}

			// Computed even when nothing matched. In that case it is the summed length of the
			// traversed segments over TotalLength.
			Param = dist / this.TotalLength;
		}
		catch
		{
		}

		return retValue;
	}

	/// <summary>
	/// Get all the WIRE points ready to be used with the process points
	/// </summary>
	public void GenerateProcessPoints(double MaxLinAngle, double CornerDistance, bool SetAll_RCS_Z_Normal, bool SetAll_RCS_Z_To_Center, List<string> ExcluedPartList)
	{
		// Two samplings are made. The default generator supplies typeList and matrixList, whose
		// segment types drive the instructions. A constant-length generator supplies the dense
		// frames stored in the matrix list, which GetReferenceFrameFromPath reads later.
		ClearTemporaryGraphics();
		TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);
		if (_pathGenerator != null)
		{
			_pathGenerator.ClearPreview();
			_pathGenerator.Clear();
			_pathGenerator = null;
		}

		// Recreating ProcessPoints discards the preview frames and any earlier instructions.
		ProcessPoints = new PpProcessPoints(_WirePart, TempGraphicSize);
		_pathGenerator = MoveToHelper.GetDefaultPathGenerator(MaxRadius, CordaFault, MinDistance);
		_pathGenerator.AddWire(w);
		if ((w.Coedges[0].Reversed && w.Coedges.Count == 1) || ReversePath)
		{
			_pathGenerator.Reverse();
		}

		_pathGenerator.GenerateMatrices();
		List<RsPointType> typeList = _pathGenerator.GetMatrixTypeInPath();
		List<Matrix4> matrixList = _pathGenerator.GetMatrices();
		_pathGenerator.ClearPreview();
		// Non-circular, constant-length sampling every _ConstantDistance (2 mm), so frame index
		// times spacing approximates distance along the wire.
		PathGenerator pathGenerator2 = new PathGenerator();
		pathGenerator2.ConstantDistance = _ConstantDistance;
		pathGenerator2.Circular = false;
		pathGenerator2.ConstantLength = true;
		pathGenerator2.MaxRadius = MaxRadius;
		pathGenerator2.MinDistance = MinDistance;
		pathGenerator2.CordaFault = CordaFault;
		pathGenerator2.UseReferenceSurface = false;
		pathGenerator2.AddWire(w);
		if ((w.Coedges[0].Reversed && w.Coedges.Count == 1) || ReversePath)
		{
			pathGenerator2.Reverse();
		}

		pathGenerator2.GenerateMatrices();
		pathGenerator2.ClearPreview();
		List<Matrix4> matrices = pathGenerator2.GetMatrices();
		// Each dense frame takes X from the sum of this sample's and the next sample's Y axes,
		// which are used as the path direction, and takes Z from BasePlateNormal. The last sample
		// has no neighbour and uses its own Y.
		for (int index = 0; index < matrices.Count; ++index)
		{
			if (index < matrices.Count - 1)
			{
				Vector3 vectorCurrent = new Vector3(matrices[index].y);
				Vector3 vectorNext = new Vector3(matrices[index + 1].y);
				Vector3 addVector = vectorCurrent.Add(vectorNext);
				Matrix4 v4 = Matrix4.FromTwoPointXZ(matrices[index].Translation, matrices[index].Translation.Add(addVector),
					matrices[index].Translation.Add(BasePlateNormal));
				ProcessPoints.MatrixListAdd(v4);
			}
			else
			{
				Matrix4 nmatrix2 = Matrix4.FromTwoPointXZ(matrices[index].Translation,
					matrices[index].Translation.Add(new Vector3(matrices[index].y)),
					matrices[index].Translation.Add(BasePlateNormal));
				ProcessPoints.MatrixListAdd(nmatrix2);
			}
		}

		pathGenerator2.Clear();
		pathGenerator2 = null;

		// The loop lags one sample behind. Decisions use the previous type (pointType) and the
		// current type (pointType1), and instructions are emitted at the previous frame, matrix1.
		// matrix2 tracks the last emitted process point for the corner-distance checks.
		RsPointType pointType = RsPointType.ProcessStart;
		Matrix4 matrix1 = new Matrix4();
		Matrix4 matrix2 = Matrix4.Identity;
		Station Stn = w.GetInternalParentOfType<Station>();
		bool skipNextPoint = false;
		for (int index = 0; index < typeList.Count; ++index)
		{
			RsPointType pointType1 = typeList[index];
			// Every generator frame is rebuilt with Z from BasePlateNormal, so all instructions
			// share one plate orientation unless the later surface step is requested.
			Matrix4 mg = Matrix4.FromTwoPointXZ(matrixList[index].Translation,
				matrixList[index].Translation.Add(new Vector3(matrixList[index].y)),
				matrixList[index].Translation.Add(BasePlateNormal));
			// A circle end arriving right after CheckCircleSegment is skipped, because that call
			// already added the arc's end point.
			if (pointType1 == RsPointType.ProcessCircleEnd && skipNextPoint)
			{
				skipNextPoint = false;
			}
			else if ((pointType == RsPointType.ProcessCircle || pointType == RsPointType.ProcessCircleEnd) && pointType1 == RsPointType.ProcessCircleEnd && index > 0)
			{
				//first check for a short circle segment then replace
				CheckCircleSegment(ProcessPoints, matrix1, mg, index == typeList.Count - 1);
				skipNextPoint = true;
			}
			else if (pointType == RsPointType.ProcessVia && pointType1 == RsPointType.ProcessVia && index > 0)
			{
				// At index 1 the first sample becomes the process start, so the start gets no
				// corner points.
				if (index == 1)
				{
					//(use last ProcessPoints and not matrix)first one gets updated with the skipped one, with start type
					ProcessPoints.AddProcessPoint(matrix1,
						PpInstructionType.ProcStart,
						MotionType.Linear);
				}
				else
				{
					// PathAngle measures the angle between the reversed incoming direction and the
					// outgoing direction. A straight continuation gives π and a 90° corner gives
					// π/2, so segAngle < MaxLinAngle selects corners sharper than MaxLinAngle.
					double segAngle = Math.Abs(PathAngle(matrix1, mg));
					double ptDist = matrix2.Translation.Distance(matrix1.Translation);
					// A point at offset -CornerDistance between matrix2 and matrix1 is added only
					// when CornerDistance exceeds 1 mm and that span is longer than twice
					// CornerDistance. Example: CornerDistance 0.005 needs a span above 0.01 m.
					if (CornerDistance > 0.001 &&
					    ptDist > 2 * CornerDistance &&
					    segAngle < MaxLinAngle)
					{
						ProcessPoints.AddProcessPoint(matrix1,
							matrix2,
							-1 * CornerDistance,
							PpInstructionType.ProcVia,
							MotionType.Linear);
					}

					// pp is built only to measure the span from matrix1 to mg for the second
					// corner test.
					PpProcessPoint pp = new PpProcessPoint(matrix1, mg, PpInstructionType.ProcVia, MotionType.Linear);
					ProcessPoints.AddProcessPoint(matrix1,
						mg,
						PpInstructionType.ProcVia,
						MotionType.Linear);
					// Mirrors the first test on the outgoing span, adding a point at
					// +CornerDistance between matrix1 and mg.
					if (CornerDistance > 0.001 &&
					    pp.GetSegmentLength(mg) > 2 * CornerDistance &&
					    segAngle < MaxLinAngle)
					{
						ProcessPoints.AddProcessPoint(matrix1,
							mg,
							CornerDistance,
							PpInstructionType.ProcVia,
							MotionType.Linear);
					}
				}

				skipNextPoint = false;
			}
			else if (pointType == RsPointType.ProcessVia && pointType1 != RsPointType.ProcessVia && index > 0) //Remove last
			{
				//Add the End Point
				//(use last ProcessPoints and not matrix)first one gets updated with the skipped one, with start type

				if (index == 1)
					ProcessPoints.AddProcessPoint(matrix1, PpInstructionType.ProcStart, MotionType.Linear);
				else
					ProcessPoints.AddProcessPoint(matrix1, PpInstructionType.ProcVia, MotionType.Linear);
				skipNextPoint = false;
			}
			else if (skipNextPoint)
			{
				skipNextPoint = false;
			}

			pointType = pointType1;
			matrix1 = mg;
			if (ProcessPoints.List.Count > 0)
				matrix2 = ProcessPoints.GetReferenceFrame(ProcessPoints.List.Count - 1);
		}

		//Add FINAL PROCESS END
		if (pointType == RsPointType.ProcessVia)
		{
			ProcessPoints.AddProcessPoint(matrix1,
				PpInstructionType.ProcEnd,
				MotionType.Linear);
		}

		// Only when SetAll_RCS_Z_Normal is set are the frames passed to
		// UpdateReferenceFrameToObject, together with the plate normal, side, search location,
		// seam opening and excluded parts.
		if (SetAll_RCS_Z_Normal)
		{
			ProcessPoints.UpdateReferenceFrameToObject(BasePlateNormal, SetAll_RCS_Z_To_Center, ExcluedPartList, ProcessSide, BaseplateSearchLocation, DefinedSeamOpening);
		}

		//Clear after used
		if (_pathGenerator != null)
		{
			// Releasing the default generator also ends preview mode for InPreviewMode.
			_pathGenerator.ClearPreview();
			_pathGenerator.Clear();
			_pathGenerator = null;
		}

		ProcessPoints.ShowTemporaryGraphics();
	}

	public List<Matrix4> CreatePathGen2Points()
	{
		//---Create _pathGen2 First to get better Corners (same as path left in preview
		List<Matrix4> matrices2 = new List<Matrix4>();
		// Builds a denser list (0.5 mm spacing) with the same direction and frame rules as the
		// dense frames in GenerateProcessPoints, but returns it instead of storing it. For a
		// closed path the first frame is appended so the list ends where it starts.
		_pathGenerator2 = new PathGenerator();
		_pathGenerator2.ConstantDistance = 0.0005;
		_pathGenerator2.Circular = false;
		_pathGenerator2.ConstantLength = true;
		_pathGenerator2.MaxRadius = MaxRadius;
		_pathGenerator2.MinDistance = MinDistance;
		_pathGenerator2.CordaFault = CordaFault;
		_pathGenerator2.UseReferenceSurface = false;
		_pathGenerator2.AddWire(w);
		if ((w.Coedges[0].Reversed && w.Coedges.Count == 1) || ReversePath)
		{
			_pathGenerator2.Reverse();
		}

		_pathGenerator2.GenerateMatrices();
		_pathGenerator2.ClearPreview();
		List<Matrix4> matricesAll = _pathGenerator2.GetMatrices();
		for (int index = 0; index < matricesAll.Count; ++index)
		{
			if (index < matricesAll.Count - 1)
			{
				Vector3 vectorCurrent = new Vector3(matricesAll[index].y);
				Vector3 vectorNext = new Vector3(matricesAll[index + 1].y);
				Vector3 addVector = vectorCurrent.Add(vectorNext);
				Matrix4 matrixCurrent = Matrix4.FromTwoPointXZ(matricesAll[index].Translation,
					matricesAll[index].Translation.Add(addVector),
					matricesAll[index].Translation.Add(BasePlateNormal));
				matrices2.Add(matrixCurrent);
			}
			else
			{
				Matrix4 matrixCurrent = Matrix4.FromTwoPointXZ(matricesAll[index].Translation,
					matricesAll[index].Translation.Add(new Vector3(matricesAll[index].y)),
					matricesAll[index].Translation.Add(BasePlateNormal));
				matrices2.Add(matrixCurrent);
			}
		}

		if (_pathGenerator2.IsClosed)
		{
			matrices2.Add(matrices2[0]);
		}

		_pathGenerator2.Clear();
		_pathGenerator2 = null;
		return matrices2;
	}

	private bool IsAtNextPoint(Matrix4 NextPoint, Matrix4 TestPoint, double ConstantDistance)
	{
		bool isAtPoint = false;
		// Expresses TestPoint in NextPoint's frame. When it is ahead by less than
		// ConstantDistance, the X axes must be within about 78° (cosine above 0.2). When it is
		// behind by up to 1.5 × ConstantDistance, they must be within about 41° (cosine above
		// 0.75); with 2 mm spacing that allows 3 mm behind.
		Matrix4 nextEnd = NextPoint.Inverse().Multiply(TestPoint);
		if (nextEnd.Translation.x >= 0 && nextEnd.Translation.x < ConstantDistance)
		{
			bool bx = new Vector3(nextEnd.x).x > 0.2;
			if (bx)
				isAtPoint = true;
		}
		else if (nextEnd.Translation.x < 0 && Math.Abs(nextEnd.Translation.x) <= ConstantDistance * 1.5)
		{
			bool bx = new Vector3(nextEnd.x).x > 0.75;
			if (bx)
				isAtPoint = true;
		}

		return isAtPoint;
	}

	private bool IsPastNextPointOrg(Matrix4 NextPoint, Matrix4 TestPoint, double ConstantDistance)
	{
		bool isPastPoint = false;
		// True when TestPoint is within 1.5 × ConstantDistance of NextPoint and either within 0.5
		// mm of it or offset in a direction within 0.2 rad (about 11.5°) of NextPoint's Y axis.
		// Offsets below 0.1 mm get angle π, but those already pass the 0.5 mm test.
		Vector3 v3 = TestPoint.Translation.Subtract(NextPoint.Translation);
		if (v3.Length() < ConstantDistance * 1.5)
		{
			double angle = v3.Length() > 0.0001 ? v3.Angle(new Vector3(NextPoint.y)) : Math.PI;
			if (v3.Length() <= 0.0005 || angle < 0.2)
				isPastPoint = true;
		}

		return isPastPoint;
	}

	private bool IsPastSelectedPoint(Matrix4 NextPoint, Vector3 TestPoint, Vector3 TestPathAngle, double ConstantDistance)
	{
		bool isPastPoint = false;
		// Same test as IsPastNextPointOrg, with the offset taken from TestPoint to NextPoint and
		// compared with the supplied direction TestPathAngle.
		Vector3 v3 = NextPoint.Translation.Subtract(TestPoint);
		if (v3.Length() < ConstantDistance * 1.5)
		{
			double angle = v3.Length() > 0.0001 ? v3.Angle(TestPathAngle) : Math.PI;
			if (v3.Length() <= 0.0005 || angle < 0.2)
				isPastPoint = true;
		}

		return isPastPoint;
	}

	private static void CheckCircleSegment(PpProcessPoints ProcessPoints, Matrix4 p2, Matrix4 p3, bool IslastSegment)
	{
		// Adds an arc from the last emitted process point p1 through p2 to p3 as circular moves.
		// The angle from p1 to p2 about the fitted centre is half the sweep when p2 sits mid-arc.
		// Above 55°, the arc is split into two circular moves through points at 1/2, 1, 3/2 and 2
		// times that angle; for example, 60° gives points at 30°, 60°, 90° and 120°. If no circle
		// can be fitted, nothing is added.
		Matrix4 p1 = ProcessPoints.GetReferenceFrame(ProcessPoints.List.Count - 1);
		double parameter = 0;
		var center = new Vector3();
		var axis = new Vector3();
		Vector3 p1v = p1.Translation;
		if (MathFunctions.ThreePointCircle(p1v, p2.Translation, p3.Translation, ref parameter, ref center, ref axis))
		{
			Matrix4 cen = Matrix4.FromTwoPointXZ(center, p1v, center.Add(axis));
			Vector3 p1_Update = p1v.Subtract(cen.Translation);
			Vector3 p2_Update = p2.Translation.Subtract(cen.Translation);
			double angle = p1_Update.Angle(p2_Update); //in radians
			if (angle > Math.PI / 180 * 55) //55 deg make a segment
			{
				// The new frame's X follows the arc tangent (axis × radius) and its Z is p1's Z.
				// Storing it relative to the centre frame lets each rotation of cen carry it round
				// the circle.
				Vector3 nx = new Vector3(p1.z);
				Vector3 ny = axis.Cross(p1_Update);
				Matrix4 newRcs = Matrix4.FromTwoPointXZ(p1v, p1v.Add(ny), p1v.Add(nx));
				Matrix4 newRcsLocal = cen.Inverse().Multiply(newRcs);
				double a = angle / 2;
				// Rotate changes cen in place, so the four calls accumulate to a, 2a, 3a and 4a.
				cen.Rotate(cen.Translation, new Vector3(cen.z), a);
				Matrix4 p4 = cen.Multiply(newRcsLocal);
				cen.Rotate(cen.Translation, new Vector3(cen.z), a);
				Matrix4 p5 = cen.Multiply(newRcsLocal);
				cen.Rotate(cen.Translation, new Vector3(cen.z), a);
				Matrix4 p6 = cen.Multiply(newRcsLocal);
				cen.Rotate(cen.Translation, new Vector3(cen.z), a);
				Matrix4 p7 = cen.Multiply(newRcsLocal);
				ProcessPoints.AddProcessPoint(p4,
					PpInstructionType.ProcVia,
					MotionType.Circular);
				ProcessPoints.AddProcessPoint(p5,
					PpInstructionType.ProcVia,
					MotionType.Circular);

				// On the last segment, both points of the final circular move are typed as process
				// end; otherwise they stay vias.
				PpInstructionType ppt = IslastSegment ? PpInstructionType.ProcEnd : PpInstructionType.ProcVia;
				ProcessPoints.AddProcessPoint(p6,
					ppt,
					MotionType.Circular);
				ProcessPoints.AddProcessPoint(p7,
					ppt,
					MotionType.Circular);
			}
			else
			{
				PpInstructionType ppt = IslastSegment ? PpInstructionType.ProcEnd : PpInstructionType.ProcVia;
				ProcessPoints.AddProcessPoint(p2,
					ppt,
					MotionType.Circular);
				ProcessPoints.AddProcessPoint(p3,
					ppt,
					MotionType.Circular);
			}
		}
	}

	/// <summary>
	/// Given a point (Frame) find the Reference Frame along the wirepath, close to the hit point.
	/// </summary>
	/// <param name="TestPoint">Gets the point and tangent of the wire</param>
	/// <param name="ReferenceFrame">Matrix for the referenceframe.</param>
	/// <param name="Param">The search space Param value of the wire</param>
	public bool GetReferenceFrameFromPath(Vector3 TestPoint, out Matrix4 ReferenceFrame, out double Param, RsToolData tool_0)
	{
		// Scans the dense frames for the first one in whose local frame TestPoint lies ahead by
		// less than one spacing and within 1.5 spacings overall. The result keeps TestPoint's
		// position with that frame's Euler angles, and updates BasePlateNormal, LastPathTangent
		// and LastPointOnWire as a side effect. Distance is index × spacing plus local X; index 10
		// with X 0.0007 gives 0.0207 m, which is Param 0.207 on a 0.1 m wire.
		bool retValue = false;
		ReferenceFrame = Matrix4.Identity;
		double dist = 0;
		Param = 0;
		int index;
		for (index = 0; index < this.ProcessPoints.MatrixListCount; ++index)
		{
			Matrix4 matrix43 = ProcessPoints.GetMatrixListFrame(index);
			Matrix4 matrix2 = matrix43.Inverse();
			Vector3 testPoint = matrix2.MultiplyPoint(TestPoint);
			if (testPoint.x > 0.0 && testPoint.x < _ConstantDistance && testPoint.Length() < _ConstantDistance * 1.5)
			{
				dist += testPoint.x;
				ReferenceFrame = new Matrix4(TestPoint, matrix43.EulerZYX);
				BasePlateNormal = new Vector3(ReferenceFrame.z);
				LastPathTangent = new Vector3(ReferenceFrame.x);
				LastPointOnWire = ReferenceFrame.Translation;
				retValue = true;
				break;
			}

			dist += _ConstantDistance;
		}

		// Clamped to 1 because count × spacing can exceed TotalLength.
		Param = (dist / this.TotalLength) > 1 ? 1 : (dist / this.TotalLength);
		// With a tool given, the frame is re-expressed relative to the tool frame's global matrix.
		if (tool_0 != null)
		{
			Matrix4 matrix2 = tool_0.Frame.GlobalMatrix;
			matrix2 = matrix2.Inverse();
			ReferenceFrame = matrix2.Multiply(ReferenceFrame);
		}

		return retValue;
	}

	public bool GetReferenceFrameFromPath(double Param, out Matrix4 ReferenceFrame, RsToolData tool_0)
	{
		// Maps Param onto the dense frames by index, splitting count × Param into a whole index
		// and a fraction. Position moves fraction × spacing along that frame's X, and orientation
		// is interpolated toward the next frame's quaternion. Example: 101 frames with Param 0.5
		// give 50.5, so frame 50 is moved 1 mm with a half-way rotation. Only this interpolated
		// case updates the stored point, tangent and normal. The method always returns true.
		if (Param >= 1)
		{
			ReferenceFrame = ProcessPoints.GetMatrixListFrame(ProcessPoints.MatrixListCount - 1);
		}
		else if (Param <= 0)
		{
			ReferenceFrame = ProcessPoints.GetMatrixListFrame(0);
		}
		else
		{
			int num = (int)Math.Truncate((double)ProcessPoints.MatrixListCount * Param);
			if (num < ProcessPoints.MatrixListCount - 1)
			{
				double param = (double)ProcessPoints.MatrixListCount * Param - num;
				Matrix4 matrix1 = ProcessPoints.GetMatrixListFrame(num);
				Vector3 vector3_2 = matrix1.MultiplyPoint(new Vector3(param * _ConstantDistance, 0.0, 0.0));
				matrix1 = ProcessPoints.GetMatrixListFrame(num);
				Quaternion quaternion1 = matrix1.Quaternion;
				matrix1 = ProcessPoints.GetMatrixListFrame(num + 1);
				Quaternion quaternion2 = quaternion1.Interpolate(matrix1.Quaternion, param);
				ReferenceFrame = new Matrix4(vector3_2, quaternion2);
				BasePlateNormal = new Vector3(ReferenceFrame.z);
				LastPathTangent = new Vector3(ReferenceFrame.x);
				LastPointOnWire = ReferenceFrame.Translation;
			}
			else
			{
				Matrix4 matrix1 = ProcessPoints.GetMatrixListFrame(num);
				Vector3 translation = matrix1.Translation;
				matrix1 = ProcessPoints.GetMatrixListFrame(num);
				Quaternion quaternion = matrix1.Quaternion;
				ReferenceFrame = new Matrix4(translation, quaternion);
			}
		}

		if (tool_0 != null)
		{
			Matrix4 matrix1 = tool_0.Frame.GlobalMatrix;
			matrix1 = matrix1.Inverse();
			ReferenceFrame = matrix1.Multiply(ReferenceFrame);
		}

		return true;
	}

	public void InitInvKin(Mechanism TaskMechanism)
	{
		// Must run before GetNextPoint; DisableInvKin drops the solver again.
		_Invkin = new CKT_KinSolver(TaskMechanism);
	}

	public void DisableInvKin()
	{
		_Invkin = null;
	}

	public async Task<PpProcessPathSectionMoveResult> GetNextPoint(RsTask task, double StartParam, double EndParam, double Increment, Vector3 ToolOffset, Vector3 ToolAngleXYS,
		bool Tool_X_FixedInWorld, Vector3 toolXInWorld, double MinAngleChange, double MinParameterIncrement, bool InitNominalAngleChange, bool NoSpeedAdjustment, RsToolData tool_0)
	{
		// Searches for the next parameter from StartParam toward EndParam whose joint solution
		// changes the largest joint by roughly the target angle. Each pass places the tool at a
		// trial parameter, solves inverse kinematics and then either accepts the solution or
		// changes the step by 15% of the initial Increment and retries. Joint values are set only
		// on acceptance, and Success is false when the pose is unreachable.
		PpProcessPathSectionMoveResult pppsmr = new PpProcessPathSectionMoveResult();
		pppsmr.ParameterIncrement = Increment;
		Mechanism armMechTask = task.Mechanism;
		// These joint values, read once at the start, are the reference for every trial. Each
		// trial therefore measures change from the same start rather than from the previous trial.
		var jvStart = armMechTask.GetJointValues();
		bool breakLoop = false;
		// negDir lets the same loop walk toward a smaller EndParam. Reaching or passing EndParam
		// clamps to it and forces acceptance on that pass.
		bool negDir = StartParam > EndParam;
		bool testLarger = false;
		bool testSmaller = false;
		double testMinAngleChange = MinAngleChange;
		bool _BreakNext = false;
		
		while (!breakLoop)
		{
			pppsmr.LoopCount++;
			if (negDir)
			{
				pppsmr.Parameter = StartParam - pppsmr.ParameterIncrement;
				if (pppsmr.Parameter <= EndParam)
				{
					pppsmr.Parameter = EndParam;
					_BreakNext = true;
				}
			}
			else
			{
				pppsmr.Parameter = StartParam + pppsmr.ParameterIncrement;
				if (pppsmr.Parameter >= EndParam)
				{
					pppsmr.Parameter = EndParam;
					_BreakNext = true;
				}
			}

			Matrix4 wpRcs = Matrix4.Identity;
			if (GetReferenceFrameFromPath(pppsmr.Parameter, out wpRcs, tool_0))
			{
				pppsmr.ToolPosition = GetUpdatedToolPosition(wpRcs, ToolOffset, ToolAngleXYS, Tool_X_FixedInWorld, toolXInWorld);
				if (Tool_X_FixedInWorld)
				{
					pppsmr.ToolAngleXYS = pppsmr.ToolPosition.GetAngleXYS(wpRcs);
				}
				else
				{
					pppsmr.ToolAngleXYS = ToolAngleXYS;
				}

				CKT_KinResult kinResult = new CKT_KinResult();
				try
				{
					// When requested, the target becomes a nominal change: the joint difference
					// between a pose at the start point with the trial orientation and the trial
					// pose itself. The flag clears only after both solves succeed, so a failed
					// attempt repeats on the next pass.
					if (InitNominalAngleChange)
					{
						Matrix4 refRCS_Start = Matrix4.Identity;
						if (GetReferenceFrameFromPath(StartParam, out refRCS_Start, tool_0))
						{
							Matrix4 mn_start = refRCS_Start.GetProcessTargetFrame(ToolOffset, pppsmr.ToolAngleXYS);
							Vector3 translationStart = mn_start.Translation;
							Matrix4 mn_result = pppsmr.ToolPosition;
							Matrix4 mn_adjusted_start =
								new Matrix4(translationStart, mn_result.EulerZYX);
							CKT_KinResult kinResultStart =
								await _Invkin.KinInverseAsync(task.ActiveTool, jvStart, mn_adjusted_start);
							if (kinResultStart != null && !kinResultStart.OutsideLimits && MoveToHelper.IsValidJointArray(kinResultStart.Joints))
							{
								kinResult = await _Invkin.KinInverseAsync(task.ActiveTool, jvStart, pppsmr.ToolPosition);
								if (kinResult != null && !kinResult.OutsideLimits && MoveToHelper.IsValidJointArray(kinResult.Joints))
								{
									pppsmr.NominalAngleChange = kinResultStart.Joints.Zip(kinResult.Joints,
										(i, t) => Math.Abs(t - i)).Max(); //in rad
									double nominalDeg = 180 * (pppsmr.NominalAngleChange / Math.PI);
									if (ShowDebugInformation)
										ApplicationLogger.LogInfo("NominalAngleChange " + nominalDeg.ToString("0.0000"));
									testMinAngleChange = pppsmr.NominalAngleChange;
									InitNominalAngleChange = false;
								}
							}
						}
					}
					else
					{
						// Without initialisation, the caller's MinAngleChange is reported as the
						// nominal change.
						pppsmr.NominalAngleChange = MinAngleChange;
						kinResult = await _Invkin.KinInverseAsync(task.ActiveTool, jvStart, pppsmr.ToolPosition);
					}
				}
				catch (Exception)
				{
					pppsmr.Parameter = -1;
					pppsmr.Success = false;
				}

				if (kinResult != null && !kinResult.OutsideLimits && MoveToHelper.IsValidJointArray(kinResult.Joints))
				{
					pppsmr.Success = true;
					double diffAngle = jvStart.Zip(kinResult.Joints, (i, t) => Math.Abs(t - i)).Max(); //in rad
					double maxAngle = 180 * (diffAngle / Math.PI);
					double minAngleChangeDeg = 180 * (testMinAngleChange / Math.PI);
					string lt = " >Range< ";
					if (testLarger)
						lt = " MaxAngle > ";
					if (testSmaller)
						lt = " MaxAngle < ";
					// Accepted in fast mode, for a change within ±10% of the target, on the final
					// step, after more than five passes, or when the change crosses the target in
					// the direction being tested. Example: a target of 0.02 rad accepts changes
					// from 0.018 to 0.022.
					if ((NoSpeedAdjustment || ((diffAngle > 0.9 * (testMinAngleChange)) &&
					                           (diffAngle < 1.1 * (testMinAngleChange)))) || _BreakNext || pppsmr.LoopCount > 5 ||
					    (testLarger && diffAngle >= testMinAngleChange) || (testSmaller && diffAngle <= testMinAngleChange))
					{
						pppsmr.JointValues = kinResult.Joints;
						if (ShowDebugInformation)
						{
							ApplicationLogger.LogInfo("*Parameter " + pppsmr.Parameter.ToString("0.000000") +
							                          " Count " + pppsmr.LoopCount + " MinInc " + MinParameterIncrement.ToString("0.000000") +
							                          " Increment  " + pppsmr.ParameterIncrement.ToString("0.000000") + " maxAngle " +
							                          maxAngle.ToString("0.0000") + lt + " MinAngleChange " + minAngleChangeDeg.ToString("0.0000")
							                          + " FastMode " + NoSpeedAdjustment.ToString());
						}

						breakLoop = true;
					}
					else
					{
						if (ShowDebugInformation)
						{
							ApplicationLogger.LogInfo("Parameter " + pppsmr.Parameter.ToString("0.000000") +
							                          " Count " + pppsmr.LoopCount + " MinInc " + MinParameterIncrement.ToString("0.000000") +
							                          " Increment  " + pppsmr.ParameterIncrement.ToString("0.000000") + " maxAngle " +
							                          maxAngle.ToString("0.0000") + lt + " MinAngleChange " + minAngleChangeDeg.ToString("0.0000"));
						}

						// Too large a change shrinks the step and raises the target by 1.5 ×
						// MinAngleChange; too small a change grows the step and lowers the target
						// by 0.25 × MinAngleChange. Example: with Increment 0.01, MinAngleChange
						// 0.02 and a change of 0.03, the step becomes 0.0085 and the target 0.05,
						// and the next pass accepts any change up to 0.05.
						if (diffAngle > testMinAngleChange)
						{
							testMinAngleChange += (MinAngleChange * 1.5);
							pppsmr.ParameterIncrement = pppsmr.ParameterIncrement - (Increment * 0.15);
							testSmaller = true;
							testLarger = false;
						}
						else
						{
							testMinAngleChange -= (MinAngleChange * 0.25);
							pppsmr.ParameterIncrement = pppsmr.ParameterIncrement + (Increment * 0.15);
							testLarger = true;
							testSmaller = false;
						}

						// The step never goes below MinParameterIncrement, and hitting that floor
						// forces the next pass to be accepted.
						if (pppsmr.ParameterIncrement <= MinParameterIncrement)
						{
							if (ShowDebugInformation)
								ApplicationLogger.LogInfo("Min Increment " + pppsmr.Parameter.ToString("0.000000"));
							pppsmr.ParameterIncrement = MinParameterIncrement;
							_BreakNext = true;
						}
					}
				}
				else
				{
					// An unreachable or invalid solution ends the search with Success false and no
					// joint values set.
					if (ShowDebugInformation)
						ApplicationLogger.LogInfo("Not Reachable Param " + pppsmr.Parameter.ToString("0.000000"));
					pppsmr.Success = false;
					breakLoop = true;
				}
			}
			else
			{
				breakLoop = true;
			}
		}

		return pppsmr;
	}


	private Matrix4 GetUpdatedToolPosition(Matrix4 rcs, Vector3 ToolOffset, Vector3 ToolAngleXYS, bool Tool_X_FixedInWorld, Vector3 ToolXInWorld)
	{
		// With tool X fixed in world, the ordinary target frame is computed first and then spun
		// about its own Z at the tool tip so that X lines up with ToolXInWorld. Otherwise the
		// target frame is used as it is.
		if (Tool_X_FixedInWorld)
		{
			//Calculate the tool position first from the incoming positions, then spin around z tooltip point.
			Matrix4 mn_orgTool = rcs.GetProcessTargetFrame(ToolOffset, ToolAngleXYS);
			return MoveToHelper.SpinAroundZVtoXV(mn_orgTool.Translation, new Vector3(mn_orgTool.z), ToolXInWorld);
		}

		return rcs.GetProcessTargetFrame(ToolOffset, ToolAngleXYS);
	}

	#region "Helper Functions"

	private static bool Similar(double num1, double num2, double MaxError)
	{
		// Compares magnitudes only, so signs are ignored: Similar(-0.010, 0.0115, 0.002) is true.
		return Math.Abs(Math.Abs(num1) - Math.Abs(num2)) < MaxError;
	}

	private static bool HasSameSign(double num1, double num2)
	{
		// Math.Sign returns 0 for zero, so zero matches only zero.
		return Math.Sign(num1) == Math.Sign(num2);
	}

	private static Color GetIndicatorColor(Color Color)
	{
		// Alpha 175 of 255 makes the indicator arrows partly see-through.
		return Color.FromArgb(175, Color);
	}

	#endregion

	private static double PathAngle(Matrix4 Frame, Matrix4 FrameNext)
	{
		// The result lies between 0 and π and shrinks as the path turns back on itself.
		Vector3 v3 = new Vector3(Frame.x).Multiply(-1);
		Vector3 v4 = new Vector3(FrameNext.x);
		return v3.Angle(v4);
	}

	public void ClearTemporaryGraphics()
	{
		// Deletes only the graphics this section drew itself. Graphics drawn by PpProcessPoints
		// are kept in that object, not in this list.
		if (this._temporaryGraphics.Count > 0)
		{
			foreach (TemporaryGraphic temporaryGraphic in this._temporaryGraphics)
				temporaryGraphic.Delete();
			this._temporaryGraphics.Clear();
		}
	}

	public void ShowTemporaryGraphics()
	{
		// Redraws two indicators in LastReferenceFrame, each spanning 30 mm. A red arrow runs
		// along the path tangent, offset 2 mm to the process side and 2 mm up; a blue arrow runs
		// along the plate normal at the base plate search location on the process side.
		ClearTemporaryGraphics();
		TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);
		Matrix4 rcs = LastReferenceFrame;
		Vector3 v1 = rcs.MultiplyPoint(new Vector3(0, 0.002 * ProcessSide, 0.0020));
		Vector3 v3 = rcs.MultiplyPoint(new Vector3(0, this.BaseplateSearchLocation * ProcessSide, 0));
		this._temporaryGraphics.Add(dc.DrawArrow(v1.Add(LastPathTangent.Multiply(0.030)), v1, 0.008, 3,
			GetIndicatorColor(Color.Red)));
		this._temporaryGraphics.Add(dc.DrawArrow(v3.Add(BasePlateNormal.Multiply(0.030)), v3, 0.008, 3,
			GetIndicatorColor(Color.Blue)));
	}

	public Vector3 GetCenterVector()
	{
		// The normalised sum of the two plate normals bisects them: normals Z and Y give the 45°
		// direction (0, 0.707, 0.707).
		Vector3 v3 = BasePlateNormal;
		v3 = v3.Add(NormalOtherSide);
		return v3.Normalized();
	}

	public double GetCenterWorkAngle()
	{
		Vector3 center;
		// Rotation of the centre vector about the last frame's X, measured from its Z. A centre
		// vector along Z gives 0, and one tilted 45° toward +Y gives −π/4.
		Matrix4 lr = LastReferenceFrame;
		lr = lr.Inverse();
		center = lr.MultiplyVector(GetCenterVector());
		return -Math.Atan2(center.y, center.z);
	}

	public double MeasuredSeamOpening
	{
		get
		{
			// Equal normals mean both faces lie in one plane, which is reported as π. Otherwise
			// the result is the angle between the base normal and the reversed other normal, so
			// perpendicular plates with normals Z and Y give π/2.
			Vector3 v3 = BasePlateNormal;
			if (v3.AlmostEquals(NormalOtherSide))
				return Math.PI;
			v3 = BasePlateNormal;
			return v3.Angle(NormalOtherSide.Multiply(-1));
		}
	}

	public Vector3 GetClosestPointOnWire(Vector3 TestPoint, Vector3 NormalVector)
	{
		// Picks the nearest edge with FindClosestEdge and samples it at roughly 1 mm steps spread
		// evenly over its parameter range, keeping the closest sample. A 25.4 mm edge gives 25
		// intervals and 26 samples, the last clamped to the range end. An edge of 1 mm or less is
		// sampled only at its mid-parameter.
		Vector3 pointOnWire = new Vector3();
		double pointDistance = 0;
		double dist = double.MaxValue;
		Edge testEdge = FindClosestEdge(w, TestPoint);
		Matrix4 bodyMatrix = w.Body.Transform.GlobalMatrix;
		Matrix4 inverseMat = bodyMatrix.Inverse();
		// The search runs in body coordinates, and the result is converted back to world.
		Vector3 TestPoint2 = inverseMat.MultiplyPoint(TestPoint);
		ParameterRange range = default(ParameterRange);
		if (testEdge.GetParameterRange(ref range))
		{
			double len = testEdge.Length;
			if (len > 0.001)
			{
				double num = Math.Truncate(len / 0.001);
				double incr = (range.End - range.Start) / num;
				double param = range.Start;
				for (int index = 0; index <= num; ++index)
				{
					if (param > range.End)
						param = range.End;
					Vector3 pointOnWire2 = testEdge.GetPointAtParameter(param);
					pointDistance = TestPoint2.Subtract(pointOnWire2).Length();
					if (pointDistance < dist)
					{
						pointOnWire = pointOnWire2;
						dist = pointDistance;
					}

					param += incr;
				}
			}
			else
			{
				Vector3 pointOnWire2 = testEdge.GetPointAtParameter((range.End + range.Start) / 2);
				pointDistance = TestPoint2.Subtract(pointOnWire2).Length();
				if (pointDistance < dist)
				{
					pointOnWire = pointOnWire2;
					dist = pointDistance;
				}
			}
		}

		return bodyMatrix.MultiplyPoint(pointOnWire);
	}

	private static Edge FindClosestEdge(Wire w, Vector3 TestPoint)
	{
		// Scores each edge by the smallest distance from the test point to three points: the edge
		// midpoint and the two points halfway between the midpoint and each end. Edges without a
		// parameter range are skipped, and null comes back if none qualify.
		Edge resultEdge = null;
		double leastDist = double.MaxValue;
		Matrix4 bodyMatrix = w.Body.Transform.GlobalMatrix;
		Matrix4 inverseMat = bodyMatrix.Inverse();
		Vector3 TestPoint2 = inverseMat.MultiplyPoint(TestPoint);
		ParameterRange range = default(ParameterRange);
		foreach (Coedge coedge in w.Coedges)
		{
			Edge edge = coedge.Edge;
			if (edge.GetParameterRange(ref range))
			{
				var mp = edge.MidPoint;
				double dist = TestPoint2.Subtract(mp).Length();
				if (dist < leastDist)
				{
					resultEdge = edge;
					leastDist = dist;
				}

				var p2 = edge.GetPointAtParameter(range.Start);
				var dif = p2.Add(mp);
				dif = TestPoint2.Subtract(dif.Multiply(0.5));
				dist = dif.Length();
				if (dist < leastDist)
				{
					resultEdge = edge;
					leastDist = dist;
				}

				var p3 = edge.GetPointAtParameter(range.End);
				dif = p3.Add(mp);
				dif = TestPoint2.Subtract(dif.Multiply(0.5));
				dist = dif.Length();
				if (dist < leastDist)
				{
					resultEdge = edge;
					leastDist = dist;
				}
			}
		}

		return resultEdge;
	}

	public bool UpdateBasePlateFromFaceClick(Vector3 HitPoint, Vector3 NormalVector, List<string> ExcluedPartList, Vector3 PointOnWire, out double Param)
	{
		// Uses a clicked face to set the base plate. The wire point fixes position, tangent and
		// Param; the hit's sign and distance across the wire frame set ProcessSide and
		// BaseplateSearchLocation; then the opposite side is searched. Example: a hit with local Y
		// −0.004 gives side −1 and location 0.004. Returns true once the tangent is found, even if
		// the other-side search fails.
		bool retVal = false;
		Param = 0.0;
		try
		{
			this.LastPointOnWire = PointOnWire;
			Vector3 R1;
			if (this.GetPathVectorAtTestPoint(PointOnWire, out R1, out Param))
			{
				this.LastPathTangent = R1;
				retVal = true;
				Matrix4 sm = Matrix4.FromTwoPointXZ(this.LastPointOnWire, this.LastPointOnWire.Add(this.LastPathTangent), this.LastPointOnWire.Add(NormalVector));
				Vector3 workpoint = sm.Inverse().MultiplyPoint(HitPoint);
				this.ProcessSide = workpoint.y < 0 ? -1 : 1;
				this.BaseplateSearchLocation = Math.Abs(workpoint.y);
				ClearTemporaryGraphics();
				// The station that holds the wire's part; every ray cast searches its parts.
				Station Stn = this.w.GetInternalParentOfType<Part>().GetInternalParentOfType<Station>();
				this.BasePlateNormal = NormalVector;
				this.LastPointOSurface = HitPoint;
				Vector3 OtherSideNormal;
				Vector3 OtherSideHitPoint;
				// A new parentless Part means no surface part is cached yet, so
				// GetNormalToSurfaceAlongVector searches the whole station.
				Part board2 = new Part();
				double distToSearchStart = 0;
				if (this.DefinedSeamOpening > 0 && this.GetUpdatedNormalVector(Stn, ExcluedPartList, this.LastPointOnWire, NormalVector,
				                                                               this.LastPathTangent, -1 * this.ProcessSide, out OtherSideHitPoint, out OtherSideNormal,
				                                                               this.BaseplateSearchLocation, ref board2,
				                                                               out distToSearchStart, 0.0, this.DefinedSeamOpening, Color.Yellow))
				{
					this.NormalOtherSide = OtherSideNormal;
					this.BasePlateNormalSide2Valid = true;
				}
				else
				{
					this.BasePlateNormalSide2Valid = false;
				}
				
			}
		}
		catch
		{
		}

		return retVal;
	}

	public bool UpdateBasePlateNormal(Vector3 PointOnWire, Vector3 PointerVector, Vector3 PathTangent, List<string> ExcluedPartList)
	{
		// Probes for the base plate on ProcessSide around the wire point along PointerVector and
		// takes the normal, surface point and search location from the hit. It then searches the
		// opposite side using the seam opening. If no plate is hit it still returns true, falling
		// back to PointerVector.Normal() and the wire point.
		bool retValue = false;

		try
		{
			ClearTemporaryGraphics();
			TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);

			this.LastPointOnWire = PointOnWire;
			this.LastPathTangent = PathTangent;
			Station Stn = this.w.GetInternalParentOfType<Part>().GetInternalParentOfType<Station>();

			Vector3 nBaseNormal;
			Vector3 basePlateSurfacePointN;
			this.BasePlateNormalSide2Valid = false;
			if (this.GetBasePlateNormal(Stn, ExcluedPartList, PointOnWire, PointerVector, PathTangent, this.ProcessSide,
				    out basePlateSurfacePointN, out nBaseNormal))
			{
				retValue = true;
				PointOnWire.Add(PointerVector.Multiply(0.25));

				this.BasePlateNormal = nBaseNormal;
				LastPointOSurface = basePlateSurfacePointN;
				// The search location is the absolute Y of the surface hit in a frame with X along
				// the tangent and Z along the new normal.
				Matrix4 sm = Matrix4.FromTwoPointXZ(this.LastPointOnWire, this.LastPointOnWire.Add(this.LastPathTangent),
					this.LastPointOnWire.Add(this.BasePlateNormal));
				Vector3 workpoint = sm.Inverse().MultiplyPoint(basePlateSurfacePointN);
				this.BaseplateSearchLocation = Math.Abs(workpoint.y);
				
				Vector3 otherSideNormal;
				double distToSearchStart = 0.0;
				Part board2 = new Part();
				if (this.DefinedSeamOpening > 0 && this.GetUpdatedNormalVector(Stn,
					    ExcluedPartList,
					    PointOnWire,
					    nBaseNormal,
					    PathTangent,
					    -1 * this.ProcessSide,
					    out basePlateSurfacePointN,
					    out otherSideNormal,
					    this.BaseplateSearchLocation,
					    ref board2,
					    out distToSearchStart, 0.2, this.DefinedSeamOpening,Color.Cyan))
				{
					this.NormalOtherSide = otherSideNormal;
					this.BasePlateNormalSide2Valid = true;
				}
			}
			else
			{
				retValue = true;
				this.BasePlateNormal = PointerVector.Normal();
				LastPointOSurface = PointOnWire;
				PointOnWire.Add(PointerVector.Multiply(0.25));
			}
		}
		catch
		{
		}

		return retValue;
	}

	public bool UpdateBasePlateNormal(Vector3 PointerVector, Vector3 PathTangent, List<string> ExcluedPartList)
	{
		// Same steps as the overload that takes a point, but the probe starts 1 mm along
		// PathTangent from the wire's start vertex, converted to world.
		bool retValue = false;

		try
		{
			Part PartWithWire = w.GetInternalParentOfType<Part>();
			Matrix4 partMatrixGlob = PartWithWire.Transform.GlobalMatrix;
			Vector3 startPointwg = partMatrixGlob.MultiplyPoint(this.w.StartVertex.Position);
			Vector3 startPointwgCorrect = startPointwg.Add(PathTangent.Multiply(0.001));

			ClearTemporaryGraphics();
			TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);

			this.LastPointOnWire = startPointwgCorrect;
			this.LastPathTangent = PathTangent;
			Station Stn = PartWithWire.GetInternalParentOfType<Station>();

			Vector3 nBaseNormal;
			Vector3 basePlateSurfacePointN;
			this.BasePlateNormalSide2Valid = false;
			if (this.GetBasePlateNormal(Stn, ExcluedPartList, startPointwgCorrect, PointerVector, PathTangent, this.ProcessSide,
				    out basePlateSurfacePointN, out nBaseNormal))
			{
				retValue = true;
				startPointwgCorrect.Add(PointerVector.Multiply(0.25));
				this.BasePlateNormal = nBaseNormal;
				this.LastPointOSurface = basePlateSurfacePointN;
				Matrix4 sm = Matrix4.FromTwoPointXZ(this.LastPointOnWire, this.LastPointOnWire.Add(this.LastPathTangent),
					this.LastPointOnWire.Add(this.BasePlateNormal));
				Vector3 workpoint = sm.Inverse().MultiplyPoint(basePlateSurfacePointN);
				this.BaseplateSearchLocation = Math.Abs(workpoint.y);
				Vector3 otherSideNormal = new Vector3();
				double distToSearchStart = 0.0;
				Part board2 = new Part();
				if (this.DefinedSeamOpening > 0 && this.GetUpdatedNormalVector(Stn,
					    ExcluedPartList,
					    startPointwgCorrect,
					    nBaseNormal,
					    PathTangent,
					    -1 * this.ProcessSide,
					    out basePlateSurfacePointN,
					    out otherSideNormal,
					    this.BaseplateSearchLocation, ref board2, out distToSearchStart, 0.2, this.DefinedSeamOpening, Color.Cyan))
				{
					this.NormalOtherSide = otherSideNormal;
					this.BasePlateNormalSide2Valid = true;
				}
			}
			else
			{
				retValue = true;
				this.BasePlateNormal = PointerVector.Normal();
				this.LastPointOSurface = startPointwgCorrect;
			}
		}
		catch
		{
		}

		return retValue;
	}

	public bool UpdateSecondSideNormal(Vector3 PointOnWire, Vector3 PointerVector, Vector3 PathTangent, List<string> ExcluedPartList, Vector3 FirstSideHitPoint,
		Vector3 FirstSideNormalVect)
	{
		// Searches only the side opposite ProcessSide with the base plate probe, updating
		// NormalOtherSide and the validity flag. The first side's normal is left as it is.
		bool retValue = false;

		try
		{
			ClearTemporaryGraphics();
			TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);

			this.LastPointOnWire = PointOnWire;
			this.LastPathTangent = PathTangent;
			Station Stn = this.w.GetInternalParentOfType<Part>().GetInternalParentOfType<Station>();

			Vector3 nBaseNormalOtherSide;
			Vector3 basePlateSurfacePointOtherSideN;
			if (this.GetBasePlateNormal(Stn, ExcluedPartList, PointOnWire, PointerVector, PathTangent, this.ProcessSide * -1,
				    out basePlateSurfacePointOtherSideN, out nBaseNormalOtherSide))
			{
				this.NormalOtherSide = nBaseNormalOtherSide;
				this.BasePlateNormalSide2Valid = true;
				retValue = true;
			}
			else
			{
				this.BasePlateNormalSide2Valid = false;
			}
		}
		catch
		{
		}

		return retValue;
	}

	private bool GetUpdatedNormalVector(Station stn, List<string> ExcluedPartList, Vector3 PointOnWire, Vector3 NormalVector, Vector3 PathTangent,
		double ProcessSide, out Vector3 PointOnSurface,
		out Vector3 UpdatedNormalVector, double SearchLocationSearchFrame_Y, ref Part ClosePart, out double DistToSearchStart, double ProjectedDistToSearchStart,
		double SeamOpening, Color color)
	{
		// Finds the surface across the seam. The search frame has X along the tangent and Z along
		// NormalVector and is turned about X by ProcessSide × SeamOpening. A ray slanted at 20°
		// runs from 10 mm above to 10 mm below the frame's XY plane and crosses it at the search
		// location, capped at 10 mm, on the given side. Outputs keep their input values when
		// nothing is hit.
		bool retValue = false;
		UpdatedNormalVector = NormalVector;
		PointOnSurface = PointOnWire;
		DistToSearchStart = ProjectedDistToSearchStart;
		try
		{
			Matrix4 searchRcs = Matrix4.FromTwoPointXZ(PointOnWire, PointOnWire.Add(PathTangent), PointOnWire.Add(NormalVector));
			if (SeamOpening > 0)
			{
				searchRcs.Rotate(searchRcs.Translation, new Vector3(searchRcs.x), (ProcessSide * SeamOpening));
			}

			double distanceFromWireFaces = 0.010; //10mm starting distance
			// Example: side 1 and location 0.003 put the ray's start at Y 0.00664 and its end at Y
			// −0.00064, since tan 20° × 10 mm ≈ 3.64 mm.
			double closePointDistance = SearchLocationSearchFrame_Y > 0.010 ? 0.010 * ProcessSide : SearchLocationSearchFrame_Y * ProcessSide;

			double angleSearch = 20 * (Math.PI / 180); //20deg
			double newAngle = (closePointDistance +
			                   (ProcessSide * Math.Tan(angleSearch) *
			                    distanceFromWireFaces));
			double newAngle2 = (closePointDistance +
			                    (-1 * ProcessSide * Math.Tan(angleSearch) * distanceFromWireFaces));
			Vector3 startPointCorrect = new Vector3(0, newAngle, distanceFromWireFaces);
			Vector3 endPointCorrect = new Vector3(0, newAngle2, -1 * distanceFromWireFaces);

			Vector3 outhitNormal;
			Vector3 outhitPoint;
			double dist = 0;
			TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);
			if (GetNormalToSurfaceAlongVector(stn, ExcluedPartList,
				    searchRcs.MultiplyPoint(startPointCorrect), searchRcs.MultiplyPoint(endPointCorrect), out outhitPoint, out outhitNormal, ref ClosePart,
				    out dist, ProjectedDistToSearchStart))
			{
				if (ShowDebugInformation)
					this._temporaryGraphics.Add(dc.DrawArrow(outhitPoint.Add(outhitNormal.Multiply(0.005)), outhitPoint, 0.001, 1, GetIndicatorColor(color)));
				PointOnSurface = outhitPoint;
				UpdatedNormalVector = outhitNormal;
				DistToSearchStart = dist;
				retValue = true;
			}
		}
		catch
		{
		}

		return retValue;
	}

	private bool GetBasePlateNormal(Station stn, List<string> ExcluedPartList, Vector3 PointOnWire, Vector3 PointerVector, Vector3 PathTangent,
		double ProcessSide, out Vector3 PointOnSurface, out Vector3 NormalVector)
	{
		// Probes along −Z of a frame whose Z is PointerVector. Two parallel rays start at the
		// pointer's length and end 4 mm below the wire, offset sideways by d and 2d, where d is a
		// tenth of the pointer length but at least 2 mm. If both hit and their normals differ by
		// more than 0.1 rad (about 5.7°), the farther hit is used; otherwise the nearer one is.
		// Example: a 0.05 m pointer gives offsets of 5 and 10 mm.
		bool retValue = false;
		NormalVector = PointerVector;
		PointOnSurface = PointOnWire;
		try
		{
			Matrix4 searchRcs = Matrix4.FromTwoPointXZ(PointOnWire, PointOnWire.Add(PathTangent), PointOnWire.Add(PointerVector));

			//Possible Path
			double distanceFromWireFaces = PointerVector.Length() / 10 < 0.002 ? 0.002 : PointerVector.Length() / 10;
			Vector3 pointtoleft1 = new Vector3(0, distanceFromWireFaces * ProcessSide, PointerVector.Length());
			Vector3 pointInDepth = new Vector3(0, distanceFromWireFaces * ProcessSide, -0.004);
			Vector3 tempHitPoint;
			Vector3 tempHitNormal;
			Part ClosePart = new Part();
			double Speed = PointerVector.Length();
			double distToSearchStart = 0;
			if (GetNormalToSurfaceAlongVector(stn, ExcluedPartList,
				    searchRcs.MultiplyPoint(pointtoleft1), searchRcs.MultiplyPoint(pointInDepth), out tempHitPoint, out tempHitNormal, ref ClosePart,
				    out distToSearchStart, Speed))
			{
				// The second ray reuses ClosePart and expects a hit at about the first ray's
				// distance, so hitting the same part again avoids a full station search.
				Speed = distToSearchStart;
				TemporaryGraphicCollection dc = ProcessPacHelper.GetTemporaryGraphicCollection(false);
				if (this.ShowDebugInformation)
					this._temporaryGraphics.Add(dc.DrawArrow(tempHitPoint.Add(tempHitNormal.Multiply(0.01)), tempHitPoint, 0.001, 1, GetIndicatorColor(Color.Yellow)));
				pointtoleft1 = new Vector3(0, distanceFromWireFaces * 2 * ProcessSide, PointerVector.Length());
				pointInDepth = new Vector3(0, distanceFromWireFaces * 2 * ProcessSide, -0.004);
				Vector3 hitNormalCorrect;
				Vector3 tempHitPointCorrect;
				if (GetNormalToSurfaceAlongVector(stn, ExcluedPartList,
					    searchRcs.MultiplyPoint(pointtoleft1), searchRcs.MultiplyPoint(pointInDepth), out tempHitPointCorrect,
					    out hitNormalCorrect, ref ClosePart, out distToSearchStart, Speed))
				{
					if (this.ShowDebugInformation)
						this._temporaryGraphics.Add(dc.DrawArrow(tempHitPointCorrect.Add(hitNormalCorrect.Multiply(0.01)), tempHitPointCorrect, 0.001, 1,
							GetIndicatorColor(Color.Orange)));
					if (tempHitNormal.Angle(hitNormalCorrect) > 0.1) //ProjectFrame
					{
						PointOnSurface = tempHitPointCorrect;
						NormalVector = hitNormalCorrect;
					}
					else
					{
						PointOnSurface = tempHitPoint;
						NormalVector = tempHitNormal;
					}
				}
				else
				{
					PointOnSurface = tempHitPoint;
					NormalVector = tempHitNormal;
				}

				retValue = true;
			}
		}
		catch
		{
		}

		return retValue;
	}

	/// <summary>
	/// Is the complete body visible, including all parent parts.
	/// </summary>
	private static bool IsPartVisible(Part part)
	{
		// A hidden part returns false at once. Otherwise each ancestor whose display name is
		// "Group" overwrites the result with its own Visible flag.
		var val = part.Visible;
		if (!val)
			return val;
		foreach (ProjectObject po in part.GetAllParents(false))
		{
			if (po.TypeDisplayName == "Group")
			{
				val = ((GraphicComponent)po).Visible;
			}
		}

		return val;
	}

	/// <summary>
	/// Search for surface hit, stations and ignore the Excluded parts list. Return the closest part.
	/// </summary>
	private static bool GetNormalToSurfaceAlongVector(Station Stn, List<string> ExcluedPartList, Vector3 Start, Vector3 End,
		out Vector3 HitPoint, out Vector3 HitNormal, ref Part FoundPart, out double DistToSearchStart, double ProjectedDistToSearchStart)
	{
		// A cached FoundPart, meaning one with a parent, is tried first. Its hit is kept only if
		// it lies within 2 mm of ProjectedDistToSearchStart, so an expected 0.050 m accepts 0.0515
		// but not 0.055. Otherwise the cache is replaced with a parentless Part and the station
		// search runs.
		var retVal = false;
		DistToSearchStart = ProjectedDistToSearchStart;
		double leastDist = double.MaxValue;
		Vector3 normVector = End.Subtract(Start).Normalized();
		Vector3 hitPointStart = Start;
		HitNormal = Start;
		HitPoint = Start;

		Vector3 hitPoint = new Vector3();
		Face hitFace = default(Face);
		if (FoundPart.Parent != null)
		{
			if (FoundPart.IntersectRay(Start, normVector, ref hitPoint, ref hitFace))
			{
				hitPointStart = hitPoint;
				DistToSearchStart = Start.Distance(hitPoint);
				if (Math.Abs(DistToSearchStart - ProjectedDistToSearchStart) > 0.002)
					FoundPart = new Part();
			}
			else
			{
				FoundPart = new Part();
			}
		}
		
		Vector3 partHitPoint = new Vector3();
		Face partHitFace = default(Face);
		if (FoundPart.Parent == null)
		{
			// Keeps the nearest hit among visible parts with geometry whose UniqueId is not
			// excluded. Only this station search limits hits to the Start–End distance.
			foreach (Part p in Stn.FindGraphicComponentsByType(typeof(Part)))
			{
				if (p.HasGeometry && IsPartVisible(p))
				{
					if (!ExcluedPartList.Contains(p.UniqueId))
					{
						if (p.IntersectRay(Start, normVector, ref partHitPoint, ref partHitFace))
						{
							if (Start.Distance(partHitPoint) < leastDist && Start.Distance(partHitPoint) < Start.Distance(End))
							{
								leastDist = Start.Distance(partHitPoint);
								DistToSearchStart = leastDist;
								FoundPart = p;
								hitPointStart = partHitPoint;
							}
						}
					}
				}
			}
		}

		// The reported point and normal come from TryGetNormalToSurface at the chosen hit, and its
		// result is the return value.
		if (FoundPart.Parent != null)
		{
			if (FoundPart.HasGeometry)
			{
				Face face = default(Face);
				retVal = FoundPart.TryGetNormalToSurface(hitPointStart, ref HitPoint, ref HitNormal, ref face);
			}
		}

		return retVal;
	}
}
}
