// Stand-in for Revit's API (Autodesk.Revit.Attributes): not Revit, the attributes an external command carries.
using System;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode
	{
		Manual = 1,
		ReadOnly = 2,
	}

	public enum RegenerationOption
	{
		Manual = 1,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option) { }
	}
}
