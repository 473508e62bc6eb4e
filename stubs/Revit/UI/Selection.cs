// Stand-in for Revit's API (user picks): not Revit. The user's answers come from the host program's command line,
// in order (Application.m_picks); when none is left the user has pressed Esc, as in Revit.
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		/// <summary>The answers the user will give: "x,y,z" (feet) for a point, an element id for an element.</summary>
		internal readonly System.Collections.Generic.Queue<string> m_picks = new System.Collections.Generic.Queue<string>();

		internal string NextPick(string prompt)
		{
			if (m_picks.Count == 0)
				throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation" + (string.IsNullOrEmpty(prompt) ? "." : ": " + prompt));
			return m_picks.Dequeue();
		}
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public partial class Selection
	{
		private readonly Document m_document;

		internal Selection(Document document) { m_document = document; }

		public XYZ PickPoint(string statusPrompt)
		{
			double[] c = m_document.Application.NextPick(statusPrompt).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			return new XYZ(c[0], c[1], c[2]);
		}
	}
}

namespace Autodesk.Revit.UI
{
	public partial class UIDocument
	{
		public Autodesk.Revit.UI.Selection.Selection Selection { get { return new Autodesk.Revit.UI.Selection.Selection(m_document); } }
	}
}
