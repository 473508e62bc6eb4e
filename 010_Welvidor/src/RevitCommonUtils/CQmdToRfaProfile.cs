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
		/// Phase B: the Revit profile of the model's profile curve profileId (QmrNative.findProfileCurve):
		/// its loops of CRfaCurves (lines and arcs from its points, or a circle or ellipse; in feet), their
		/// points' reference planes and variables (CRfaProfilePoint), the curve arrays, the origin and
		/// normal of its design plane and the plane id. With m_ignoreRectangleCenter a rectangle gets no
		/// center references. Null when the model has no such curve.
		/// </summary>
		public CRfaProfile createRfaProfile(int profileId)
		{
			throw new System.NotImplementedException("phase B: the Revit profile of a model profile curve");
		}

		/// <summary>
		/// Phase B: the sweep path of the model's path curve pathId (an open loop): its curves in feet,
		/// their CRfaCurves and profile points, its design plane id, origin and normal.
		/// </summary>
		public CRfaSweepPath createRfaPath(int pathId)
		{
			throw new System.NotImplementedException("phase B: the sweep path of a model path curve");
		}
	}
}
