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
	}
}
