using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

using System.Runtime.InteropServices;

namespace Welvidor.RevitCommonUtils
{
	internal class CQmdToRfaProfile
	{
		/// <summary>
		/// U1 marshals the flag as a single byte, matching a one-byte native bool.
		/// </summary>
		public unsafe CQmdToRfaProfile(Document familyDoc, CQmodelRfa* qmdRfaMdl, [MarshalAs(UnmanagedType.U1)] bool ignoreRectangleCenter)
		{
			m_familyDoc = familyDoc;
			m_qmdRfaMdl = qmdRfaMdl;
			m_ignoreRectangleCenter = ignoreRectangleCenter;
		}

		public unsafe CQmdToRfaProfile(Document familyDoc, CQmodelRfa* qmdRfaMdl)
		{
			m_familyDoc = familyDoc;
			m_qmdRfaMdl = qmdRfaMdl;
			// When this overload is used, rectangle centres are not ignored.
			m_ignoreRectangleCenter = false;
		}

		Document m_familyDoc;
		private unsafe CQmodelRfa* m_qmdRfaMdl;
		private bool m_ignoreRectangleCenter;

		/// <summary>
		/// The Revit profile of the model's profile curve profileId (QmrNative.findProfileCurve): its loop of
		/// CRfaCurves (lines and arcs from its points, or a circle; in feet) with their points' reference planes and
		/// variables (CRfaProfilePoint), the curve arrays, the origin and normal of its design plane and the plane
		/// id. No rectangle gets a center construction circle here, so m_ignoreRectangleCenter changes nothing. Null
		/// when the model has no such curve or the curve is no closed profile (an ellipse has no CRfaCurve kind).
		/// </summary>
		public unsafe CRfaProfile createRfaProfile(int profileId)
		{
			CQmrProfileCurve* curve = MagiQCore.QmrNative.findProfileCurve(m_qmdRfaMdl, profileId);
			XYZ origin, normal;
			if (curve == null || MagiQCore.QmrNative.isEllipseProfile(curve) || !planeOf(curve, out origin, out normal))
			{
				return null;
			}
			List<CRfaCurve> loop = new List<CRfaCurve>();
			if (MagiQCore.QmrNative.isCircleProfile(curve))
			{
				CRfaProfilePoint center = profilePoint(curve->points);
				double radius = CQmdToRfaUtils.ft(curve->radius);
				loop.Add(new CRfaCircle(Welvidor.RevitAPI.Geometry.PlaneExtension.Create(normal, center.rfaPoint), center, radius, isDiameterVariable(center.variableName, curve->radius), (short)curve->type));
			}
			else
			{
				loop = curvesOf(curve, true);
			}
			List<List<CRfaCurve>> loops = new List<List<CRfaCurve>>();
			loops.Add(loop);
			CurveArrArray curveArrArr = new CurveArrArray();
			CurveArray curveArr = new CurveArray();
			foreach (CRfaCurve c in loop)
			{
				curveArr.Append(c.rfaCurve);
			}
			curveArrArr.Append(curveArr);
			return new CRfaProfile(loops, curveArrArr, origin, normal, curve->planeId, CurveLoopType.closedLoop);
		}

		/// <summary>
		/// The sweep path of the model's path curve pathId (an open loop): its curves in feet, their CRfaCurves and
		/// profile points, its design plane id, origin and normal. Null when the model has no such polygon curve.
		/// </summary>
		public unsafe CRfaSweepPath createRfaPath(int pathId)
		{
			CQmrProfileCurve* curve = MagiQCore.QmrNative.findProfileCurve(m_qmdRfaMdl, pathId);
			CRfaSweepPath path = new CRfaSweepPath();
			if (curve == null || curve->type != CQmrProfileCurve.curveTypeId.polygon || !planeOf(curve, out path.origin, out path.normal))
			{
				return null;
			}
			List<CRfaCurve> curves = curvesOf(curve, false);
			List<CRfaProfilePoint> points = new List<CRfaProfilePoint>();
			foreach (CRfaCurve c in curves)
			{
				path.curveArr.Append(c.rfaCurve);
				points.Add(c.getEndPoint(0));
			}
			points.Add(curves[curves.Count - 1].getEndPoint(1));
			path.m_curveLstList.Add(curves);
			path.m_rfaProfilePoints.Add(points);
			path.qmdCurveLoopId = pathId;
			path.qmdSktPlnId = curve->planeId;
			return path;
		}

		/// <summary>
		/// The origin (feet) and normal of the curve's design plane; false when the model has no such plane.
		/// </summary>
		private unsafe bool planeOf(CQmrProfileCurve* curve, out XYZ origin, out XYZ normal)
		{
			CQmrDsgPlane* plane = CQmdToRfaUtils.QmdRfaMdl_DesignPlane(m_qmdRfaMdl, curve->planeId);
			origin = null;
			normal = null;
			if (plane == null || curve->pointsCount == 0)
			{
				return false;
			}
			origin = CQmdToRfaUtils.ftXYZ(plane->x, plane->y, plane->z);
			normal = new XYZ(plane->nx, plane->ny, plane->nz).Normalize();
			return true;
		}

		/// <summary>
		/// The point in feet with the references of its design planes (planeId1/2 with variable1/2); a variable
		/// without a plane is the point's own (an arc's or circle's size).
		/// </summary>
		private unsafe CRfaProfilePoint profilePoint(CQmrProfilePoint* point)
		{
			List<CRfaReference> references = new List<CRfaReference>();
			string variable1 = new string(point->variable1);
			string variable2 = new string(point->variable2);
			string own = null;
			if (point->planeId1 != 0)
			{
				references.Add(new CRfaReference(point->planeId1, variable1));
			}
			else if (variable1.Length > 0)
			{
				own = variable1;
			}
			if (point->planeId2 != 0)
			{
				references.Add(new CRfaReference(point->planeId2, variable2));
			}
			else if (own == null && variable2.Length > 0)
			{
				own = variable2;
			}
			return new CRfaProfilePoint(references, CQmdToRfaUtils.ftXYZ(point->x, point->y, point->z), point->pointType, own);
		}

		/// <summary>
		/// Lines between the vertices of a polygon curve and arcs through the middle points that follow a vertex;
		/// closed joins the last vertex back to the first.
		/// </summary>
		private unsafe List<CRfaCurve> curvesOf(CQmrProfileCurve* curve, bool closed)
		{
			List<CRfaProfilePoint> vertices = new List<CRfaProfilePoint>();
			Dictionary<int, CRfaProfilePoint> middles = new Dictionary<int, CRfaProfilePoint>();
			for (int index = 0; index < curve->pointsCount; index++)
			{
				CRfaProfilePoint point = profilePoint(curve->points + index);
				if (point.cuveType == 2 && vertices.Count > 0)
				{
					middles[vertices.Count - 1] = point;
				}
				else
				{
					vertices.Add(point);
				}
			}
			List<CRfaCurve> curves = new List<CRfaCurve>();
			int count = closed ? vertices.Count : vertices.Count - 1;
			for (int index = 0; index < count; index++)
			{
				CRfaProfilePoint start = vertices[index];
				CRfaProfilePoint end = vertices[(index + 1) % vertices.Count];
				CRfaProfilePoint middle;
				if (middles.TryGetValue(index, out middle))
				{
					curves.Add(new CRfaArc(start, end, middle));
				}
				else
				{
					curves.Add(new CRfaLine(start, end));
				}
			}
			return curves;
		}

		/// <summary>
		/// Whether the circle's variable holds its diameter (its value twice the radius) rather than its radius.
		/// </summary>
		private unsafe bool isDiameterVariable(string variableName, double radius)
		{
			for (int index = 0; variableName != null && index < m_qmdRfaMdl->variablesCount; index++)
			{
				CQmrVariable* variable = m_qmdRfaMdl->variables + index;
				if (new string(variable->name) == variableName)
				{
					return Math.Abs(variable->value - 2 * radius) < 1e-6;
				}
			}
			return false;
		}
	}
}
