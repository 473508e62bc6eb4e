// Stand-in for Revit's API (Autodesk.Revit.Exceptions): not Revit, the exception types the add-ins catch.
namespace Autodesk.Revit.Exceptions
{
	public class ApplicationException : System.ApplicationException
	{
		public ApplicationException(string message) : base(message) { }
	}

	public class ArgumentException : ApplicationException
	{
		public ArgumentException(string message) : base(message) { }
	}

	public class ArgumentNullException : ArgumentException
	{
		public ArgumentNullException(string message) : base(message) { }
	}

	public class ArgumentsInconsistentException : ArgumentException
	{
		public ArgumentsInconsistentException(string message) : base(message) { }
	}

	public class InvalidOperationException : ApplicationException
	{
		public InvalidOperationException(string message) : base(message) { }
	}

	public class OperationCanceledException : ApplicationException
	{
		public OperationCanceledException(string message) : base(message) { }
	}

	public class FileNotFoundException : ApplicationException
	{
		public FileNotFoundException(string message) : base(message) { }
	}

	public class InternalException : ApplicationException
	{
		public InternalException(string message) : base(message) { }
	}
}
