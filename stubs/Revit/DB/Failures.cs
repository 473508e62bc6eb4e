// Stand-in for Revit's API (failure handling of transactions): not Revit. The stand-in checks no geometry, so a
// transaction ends with the failures that were posted to it, none unless someone posts one.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public enum FailureProcessingResult
	{
		Continue = 0,
		ProceedWithRollBack = 1,
		ProceedWithCommit = 2,
		WaitForUserInput = 3,
	}

	/// <summary>Lets the caller deal with the warnings and errors of a transaction before it ends.</summary>
	public interface IFailuresPreprocessor
	{
		FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
	}

	/// <summary>The failures a transaction has met.</summary>
	public partial class FailuresAccessor
	{
		internal readonly List<FailureMessageAccessor> m_failures = new List<FailureMessageAccessor>();

		public IList<FailureMessageAccessor> GetFailureMessages() { return new List<FailureMessageAccessor>(m_failures); }

		public void DeleteWarning(FailureMessageAccessor failure) { m_failures.Remove(failure); }
	}

	public partial class FailureMessageAccessor
	{
		internal FailureDefinitionId m_definitionId;

		public FailureDefinitionId GetFailureDefinitionId() { return m_definitionId; }
	}

	public class FailureDefinitionId : IEquatable<FailureDefinitionId>
	{
		internal FailureDefinitionId(Guid guid) { Guid = guid; }

		public Guid Guid { get; private set; }

		public bool Equals(FailureDefinitionId other) { return !ReferenceEquals(other, null) && other.Guid == Guid; }
		public override bool Equals(object obj) { return Equals(obj as FailureDefinitionId); }
		public override int GetHashCode() { return Guid.GetHashCode(); }
		public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
		public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) { return !(a == b); }
	}

	public static class BuiltInFailures
	{
		public static class RenderFailures
		{
			public static FailureDefinitionId LightSourceInsideGeometry { get { return new FailureDefinitionId(new Guid("f1d2a3b4-0001-4000-8000-00000000b001")); } }
		}
	}
}
