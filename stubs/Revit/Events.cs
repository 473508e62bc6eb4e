// Stand-in for Revit's API (the application events of Autodesk.Revit.ApplicationServices.ControlledApplication and
// their Autodesk.Revit.DB.Events arguments): not Revit. The host program raises them: ApplicationInitialized once
// every add-in has started, DocumentOpened when it has opened the project, DocumentClosed when it closes it.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class ControlledApplication
	{
		public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
		public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
		public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

		internal void RaiseApplicationInitialized()
		{
			ApplicationInitialized?.Invoke(m_application, new ApplicationInitializedEventArgs());
		}

		internal void RaiseDocumentOpened(Document document)
		{
			DocumentOpened?.Invoke(m_application, new DocumentOpenedEventArgs(document));
		}

		internal void RaiseDocumentClosed(Document document)
		{
			DocumentClosed?.Invoke(m_application, new DocumentClosedEventArgs());
		}
	}
}

namespace Autodesk.Revit.DB.Events
{
	public enum RevitAPIEventStatus
	{
		Failed = -1,
		Succeeded = 0,
		Cancelled = 1,
	}

	public class ApplicationInitializedEventArgs : EventArgs
	{
		internal ApplicationInitializedEventArgs() { }
	}

	public class DocumentOpenedEventArgs : EventArgs
	{
		internal DocumentOpenedEventArgs(Document document) { Document = document; }

		public Document Document { get; private set; }
		public RevitAPIEventStatus Status { get { return RevitAPIEventStatus.Succeeded; } }
	}

	public class DocumentClosedEventArgs : EventArgs
	{
		internal DocumentClosedEventArgs() { }
	}
}
