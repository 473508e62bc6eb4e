// Stand-in for Revit's API (failure handling of transactions): not Revit.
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
	}
}
