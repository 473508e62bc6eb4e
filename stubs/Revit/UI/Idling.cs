// Stand-in for Revit's API (Autodesk.Revit.UI: the Idling event, posted commands, the active add-in id): not
// Revit. The host sets the add-in id from the manifest, runs a posted command after the external command ends
// (a detail line command draws its lines from the remaining picks) and then raises Idling.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
	public class IdlingEventArgs : EventArgs
	{
	}
}

namespace Autodesk.Revit.UI
{
	public enum PostableCommand
	{
		DetailLine,
	}

	public class RevitCommandId
	{
		internal readonly PostableCommand m_command;

		private RevitCommandId(PostableCommand command) { m_command = command; }

		public static RevitCommandId LookupPostableCommandId(PostableCommand command) { return new RevitCommandId(command); }
	}

	public partial class UIApplication
	{
		public AddInId ActiveAddInId { get { return m_application.m_activeAddInId; } }

		public event EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> Idling
		{
			add { m_application.m_idling.Add(value); }
			remove { m_application.m_idling.Remove(value); }
		}

		public bool CanPostCommand(RevitCommandId commandId) { return commandId != null; }

		/// <summary>The command runs after the external command returns (one posted command at a time).</summary>
		public void PostCommand(RevitCommandId commandId)
		{
			if (m_application.m_postedCommand != null)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("A command is already posted.");
			m_application.m_postedCommand = commandId;
		}

		/// <summary>Runs the posted command: a detail line command draws lines in the active view through the given points (feet).</summary>
		internal bool RunPostedCommand(IList<XYZ> points)
		{
			RevitCommandId posted = m_application.m_postedCommand;
			m_application.m_postedCommand = null;
			if (posted == null)
				return false;
			Document doc = ActiveUIDocument.Document;
			using (Transaction transaction = new Transaction(doc, "Detail Line"))
			{
				transaction.Start();
				for (int i = 1; i < points.Count; i++)
					doc.Create.NewDetailCurve(ActiveUIDocument.ActiveView, Line.CreateBound(points[i - 1], points[i]));
				transaction.Commit();
			}
			return true;
		}

		/// <summary>Raises Idling once to every handler subscribed when it starts.</summary>
		internal void RaiseIdling()
		{
			foreach (EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> handler in m_application.m_idling.ToList())
				handler(this, new Autodesk.Revit.UI.Events.IdlingEventArgs());
		}
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		internal AddInId m_activeAddInId = new AddInId(Guid.Empty);
		internal readonly List<EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>> m_idling = new List<EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>>();
		internal Autodesk.Revit.UI.RevitCommandId m_postedCommand;
	}
}
