// Stand-in for Revit's API (the severity and failing elements of a failure message): not Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public enum FailureSeverity
	{
		None = 0,
		Warning = 1,
		Error = 2,
		DocumentCorruption = 3,
	}

	public partial class FailureMessageAccessor
	{
		internal FailureSeverity m_severity = FailureSeverity.Warning;
		internal List<ElementId> m_failingElementIds = new List<ElementId>();

		public FailureSeverity GetSeverity() { return m_severity; }
		public ICollection<ElementId> GetFailingElementIds() { return m_failingElementIds; }
	}
}
