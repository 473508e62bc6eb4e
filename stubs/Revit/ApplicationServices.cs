// Stand-in for Revit's API (Autodesk.Revit.ApplicationServices): not Revit. The application keeps the open
// documents and the journal, which the host program prints.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		internal readonly List<Document> m_documents = new List<Document>();
		internal readonly List<string> m_journal = new List<string>();

		internal Application() { }

		/// <summary>
		/// A fixed value in this stub, whereas Revit gives the version of the running product.
		/// </summary>
		public string VersionNumber { get { return "2026"; } }

		public string SharedParametersFilename { get; set; }

		public event EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs> FailuresProcessing;

		internal void RaiseFailuresProcessing(Document document)
		{
			FailuresProcessing?.Invoke(this, new Autodesk.Revit.DB.Events.FailuresProcessingEventArgs(document));
		}

		public void WriteJournalComment(string comment, bool timeStamp)
		{
			m_journal.Add((timeStamp ? DateTime.Now.ToString("s") + " " : "") + comment);
		}

		/// <summary>A new family document made from a family template (a stand-in family document).</summary>
		public Document NewFamilyDocument(string templateFileName)
		{
			if (!System.IO.File.Exists(templateFileName))
				throw new Autodesk.Revit.Exceptions.FileNotFoundException("The template " + templateFileName + " does not exist.");
			DocumentData data = Document.DataFromXml(System.Xml.Linq.XElement.Load(templateFileName));
			if (!data.m_isFamilyDocument)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The template is not a family template.");
			data.m_title = "Family" + (m_documents.Count + 1);
			Document doc = new Document(this, data);
			m_documents.Add(doc);
			return doc;
		}

		public Document OpenDocumentFile(string fileName)
		{
			if (!System.IO.File.Exists(fileName))
				throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file " + fileName + " does not exist.");
			Document doc = Document.Open(this, fileName);
			m_documents.Add(doc);
			return doc;
		}

		/// <summary>A new project with one level, a floor plan of it and a text type, as a project template gives.</summary>
		internal Document NewProject()
		{
			Document doc = new Document(this, new DocumentData());
			using (Transaction t = new Transaction(doc, "New project"))
			{
				t.Start();
				Level level = doc.AddElement(new Level(0.0, "Level 1"));
				doc.AddElement(new ViewPlan(level));
				doc.AddElement(new TextNoteType { m_name = "2.5mm Arial" });
				t.Commit();
			}
			m_documents.Add(doc);
			return doc;
		}
	}

	public partial class ControlledApplication
	{
		private readonly Application m_application;

		internal ControlledApplication(Application application) { m_application = application; }

		public string VersionNumber { get { return m_application.VersionNumber; } }
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class FailuresProcessingEventArgs : EventArgs
	{
		private readonly Document m_document;

		/// <summary>
		/// A new empty accessor here, whereas Revit's gives access to the failures of the
		/// transaction being processed.
		/// </summary>
		private readonly FailuresAccessor m_accessor = new FailuresAccessor();

		internal FailuresProcessingEventArgs(Document document) { m_document = document; }

		public FailuresAccessor GetFailuresAccessor() { return m_accessor; }
	}
}
