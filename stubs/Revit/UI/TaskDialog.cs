// Stand-in for Revit's API (the task dialog): not Revit. The dialog is written to the console ("TaskDialog: title:
// text") and closed, as Revit's would be with its close button; nothing waits for a user.
using System;

namespace Autodesk.Revit.UI
{
	public enum TaskDialogResult
	{
		None = 0,
		Ok = 1,
		Cancel = 2,
		Retry = 4,
		Yes = 6,
		No = 7,
		Close = 8,
	}

	public class TaskDialog
	{
		public static TaskDialogResult Show(string title, string mainInstruction)
		{
			Console.WriteLine("TaskDialog: " + title + ": " + mainInstruction);
			return TaskDialogResult.Close;
		}
	}
}
