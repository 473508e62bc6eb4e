// Stand-in for Revit's API (the failure messages a transaction met): not Revit. The stand-in's transactions meet
// no failures of their own, so the list holds only what was posted to it.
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

	public class FailureMessageAccessor
	{
		internal FailureSeverity m_severity;
		internal List<ElementId> m_failingElementIds = new List<ElementId>();

		public FailureSeverity GetSeverity() { return m_severity; }
		public ICollection<ElementId> GetFailingElementIds() { return m_failingElementIds; }
	}

	public partial class FailuresAccessor
	{
		internal List<FailureMessageAccessor> m_messages = new List<FailureMessageAccessor>();

		public IList<FailureMessageAccessor> GetFailureMessages() { return new List<FailureMessageAccessor>(m_messages); }

		public void DeleteWarning(FailureMessageAccessor failure)
		{
			if (failure.m_severity != FailureSeverity.Warning)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.");
			m_messages.Remove(failure);
		}
	}
}
