// Stand-in for Revit's API (what the AHU install uses: the inverse of a transform, failure handling options of a
// transaction, setting a family parameter from text, the acre unit): not Revit. A transaction's failures
// preprocessor is run on commit with the failures posted to it (the stand-in posts none).
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
	public partial class Transform
	{
		/// <summary>The transform that undoes this one (its basis inverted, then the origin moved back).</summary>
		public Transform Inverse
		{
			get
			{
				XYZ x = BasisX, y = BasisY, z = BasisZ;
				double det = x.DotProduct(y.CrossProduct(z));
				if (Math.Abs(det) < 1e-12)
					throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transform is not invertible.");
				// The rows of the inverse are the cross products of the columns, divided by the determinant.
				XYZ r0 = y.CrossProduct(z).Divide(det), r1 = z.CrossProduct(x).Divide(det), r2 = x.CrossProduct(y).Divide(det);
				Transform inverse = new Transform(XYZ.Zero, new XYZ(r0.X, r1.X, r2.X), new XYZ(r0.Y, r1.Y, r2.Y), new XYZ(r0.Z, r1.Z, r2.Z));
				inverse.Origin = inverse.OfVector(Origin).Negate();
				return inverse;
			}
		}
	}

	public class FailureHandlingOptions
	{
		internal bool m_clearAfterRollback;
		internal IFailuresPreprocessor m_preprocessor;

		public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback)
		{
			m_clearAfterRollback = clearAfterRollback;
			return this;
		}

		public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
		{
			m_preprocessor = preprocessor;
			return this;
		}
	}

	public partial class Transaction
	{
		private FailureHandlingOptions m_failureOptions = new FailureHandlingOptions();

		public FailureHandlingOptions GetFailureHandlingOptions() { return m_failureOptions; }

		public void SetFailureHandlingOptions(FailureHandlingOptions options) { m_failureOptions = options; }

		partial void PreprocessFailures()
		{
			m_failureOptions.m_preprocessor?.PreprocessFailures(new FailuresAccessor());
		}
	}

	public partial class FamilyManager
	{
		/// <summary>Sets the current type's value from text as the user types it: a number in the parameter's display
		/// unit (a unit written after it is left aside), an integer, or text.</summary>
		public void SetValueString(FamilyParameter familyParameter, string value)
		{
			switch (familyParameter.StorageType)
			{
				case StorageType.Double:
					Match m = Regex.Match(value ?? string.Empty, @"^\s*[-+]?\d*\.?\d+([eE][-+]?\d+)?");
					if (!m.Success)
						throw new Autodesk.Revit.Exceptions.ArgumentException("The value is not a number.");
					Set(familyParameter, UnitUtils.ConvertToInternalUnits(double.Parse(m.Value, CultureInfo.InvariantCulture), familyParameter.GetUnitTypeId()));
					break;
				case StorageType.Integer:
					Set(familyParameter, int.Parse(value.Trim(), CultureInfo.InvariantCulture));
					break;
				default:
					Set(familyParameter, value);
					break;
			}
		}
	}

	public static partial class UnitTypeId
	{
		public static ForgeTypeId Acres { get { return new ForgeTypeId("autodesk.unit.unit:acres-1.0.1"); } }
	}
}
