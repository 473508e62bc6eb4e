// Stand-in for Revit's API (Autodesk.Revit.DB.Document and transactions): not Revit, a plain in-memory model.
// A document holds its elements by id. Changes need an open transaction; rolling back restores the
// state the document had when the transaction (or group) started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
	/// <summary>What a document saves: everything but the links back to the application.</summary>
	internal class DocumentData
	{
		internal string m_title = "Project1";
		internal bool m_isFamilyDocument;
		internal long m_nextId = 100;
		internal List<Element> m_elements = new List<Element>();
		internal List<Category> m_categories = new List<Category>();
		internal FamilyData m_family;
	}

	public partial class Document : IDisposable
	{
		internal DocumentData m_data;
		internal readonly Dictionary<long, Element> m_byId = new Dictionary<long, Element>();
		internal int m_openTransactions;
		internal readonly Stack<XElement> m_snapshots = new Stack<XElement>();
		private readonly Settings m_settings;
		private readonly Autodesk.Revit.ApplicationServices.Application m_application;
		private string m_pathName = "";
		private bool m_closed;

		internal Document(Autodesk.Revit.ApplicationServices.Application application, DocumentData data)
		{
			m_application = application;
			m_data = data;
			m_settings = new Settings(this);
			Attach();
		}

		private void Attach()
		{
			m_byId.Clear();
			foreach (Element e in m_data.m_elements)
			{
				e.m_document = this;
				m_byId[e.m_id] = e;
			}
			foreach (Category c in m_data.m_categories) c.m_document = this;
			if (m_data.m_family != null) m_data.m_family.m_document = this;
		}

		public Autodesk.Revit.ApplicationServices.Application Application { get { return m_application; } }
		public bool IsFamilyDocument { get { return m_data.m_isFamilyDocument; } }
		public string Title { get { return m_data.m_title; } }
		public string PathName { get { return m_pathName; } }
		public Settings Settings { get { return m_settings; } }
		public bool IsModifiable { get { return m_openTransactions > 0; } }

		internal long NewId() { return m_data.m_nextId++; }

		internal IEnumerable<T> Elements<T>() where T : Element { return m_data.m_elements.OfType<T>(); }

		internal void CheckModifiable()
		{
			if (m_openTransactions == 0)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("Attempt to modify the model outside of transaction.");
		}

		/// <summary>Gives the element an id in this document and stores it.</summary>
		internal T AddElement<T>(T element) where T : Element
		{
			CheckModifiable();
			element.m_id = NewId();
			element.m_document = this;
			m_data.m_elements.Add(element);
			m_byId[element.m_id] = element;
			element.OnAdded();
			return element;
		}

		public Element GetElement(ElementId id)
		{
			Element e;
			return id != null && m_byId.TryGetValue(id.Value, out e) ? e : null;
		}

		public Element GetElement(string uniqueId)
		{
			return m_data.m_elements.FirstOrDefault(e => e.m_uniqueId == uniqueId);
		}

		public ICollection<ElementId> Delete(ElementId elementId)
		{
			CheckModifiable();
			Element e = GetElement(elementId);
			if (e == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
			List<ElementId> deleted = new List<ElementId>();
			// What depends on a deleted element goes with it, and so on: a family's types, a type's instances.
			List<Element> doomed = new List<Element> { e };
			for (int i = 0; i < doomed.Count; i++)
				doomed.AddRange(m_data.m_elements.Where(x => !doomed.Contains(x) && (x.DependsOn(doomed[i].m_id) || x.m_typeId == doomed[i].m_id)));
			foreach (Element d in doomed)
			{
				m_data.m_elements.Remove(d);
				m_byId.Remove(d.m_id);
				d.m_invalid = true;
				deleted.Add(d.Id);
			}
			return deleted;
		}

		public void Regenerate()
		{
			// Only the open-transaction check is made here and nothing is recomputed, unlike
			// Revit, whose Regenerate updates the model's geometry and the values that depend on
			// it.
			CheckModifiable();
		}

		#region snapshots for transactions

		internal void PushSnapshot()
		{
			m_snapshots.Push(ObjectXml.Write(m_data));
		}

		internal void DropSnapshot()
		{
			m_snapshots.Pop();
		}

		/// <summary>Puts the document back as it was: elements that existed keep their identity and get their old values back; newer ones become invalid.</summary>
		internal void RestoreSnapshot()
		{
			XElement snapshot = m_snapshots.Pop();
			long nextId = m_data.m_nextId;
			Dictionary<long, Element> live = new Dictionary<long, Element>(m_byId);
			XElement elements = snapshot.Element("elements");
			elements.Remove();
			DocumentData data = (DocumentData)ObjectXml.Read(snapshot);
			foreach (XElement x in elements.Elements())
			{
				long id = long.Parse(x.Element("id").Value);
				Element old;
				data.m_elements.Add(live.TryGetValue(id, out old) && old.GetType().Name == x.Name.LocalName ? (Element)ObjectXml.Read(x, old) : (Element)ObjectXml.Read(x));
			}
			foreach (Element e in live.Values.Where(e => !data.m_elements.Contains(e))) e.m_invalid = true;
			data.m_nextId = nextId;
			m_data = data;
			Attach();
		}

		#endregion

		#region saving and reading the stand-in's XML form

		internal XElement ToXml()
		{
			return ObjectXml.Write(m_data);
		}

		internal static DocumentData DataFromXml(XElement xml)
		{
			return (DocumentData)ObjectXml.Read(xml);
		}

		public void SaveAs(string filepath)
		{
			SaveAs(filepath, new SaveAsOptions());
		}

		public void SaveAs(string filepath, SaveAsOptions options)
		{
			if (File.Exists(filepath) && !options.OverwriteExistingFile)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + filepath + " already exists.");
			if (m_openTransactions > 0)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has an open transaction.");
			ToXml().Save(filepath);
			m_pathName = filepath;
			m_data.m_title = Path.GetFileNameWithoutExtension(filepath);
		}

		public void Save()
		{
			ToXml().Save(m_pathName);
		}

		internal static Document Open(Autodesk.Revit.ApplicationServices.Application application, string path)
		{
			Document d = new Document(application, DataFromXml(XElement.Load(path)));
			d.m_pathName = path;
			d.m_data.m_title = Path.GetFileNameWithoutExtension(path);
			return d;
		}

		public bool Close(bool saveModified)
		{
			if (saveModified && !string.IsNullOrEmpty(m_pathName)) Save();
			m_closed = true;
			m_application.m_documents.Remove(this);
			return true;
		}

		public bool Close()
		{
			return Close(true);
		}

		public void Dispose()
		{
			if (!m_closed) Close(false);
		}

		#endregion
	}

	public class SaveAsOptions
	{
		public bool OverwriteExistingFile { get; set; }
	}

	public enum TransactionStatus
	{
		Uninitialized = 0,
		Started = 1,
		RolledBack = 2,
		Committed = 3,
		Pending = 4,
		Error = 5,
		Proceed = 6,
	}

	public partial class Transaction : IDisposable
	{
		private readonly Document m_document;
		private string m_name;
		private TransactionStatus m_status = TransactionStatus.Uninitialized;
		private long m_firstNewId;

		public Transaction(Document document) : this(document, null) { }

		public Transaction(Document document, string name)
		{
			m_document = document;
			m_name = name;
		}

		public string GetName() { return m_name; }
		public TransactionStatus GetStatus() { return m_status; }
		public bool HasStarted() { return m_status == TransactionStatus.Started; }
		public bool HasEnded() { return m_status == TransactionStatus.Committed || m_status == TransactionStatus.RolledBack; }

		public TransactionStatus Start(string name)
		{
			m_name = name;
			return Start();
		}

		public TransactionStatus Start()
		{
			if (m_status == TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
			if (string.IsNullOrEmpty(m_name))
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction does not have a valid name.");
			if (m_document.m_openTransactions > 0)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open in the document.");
			m_document.PushSnapshot();
			m_document.m_openTransactions++;
			m_firstNewId = m_document.m_data.m_nextId;
			m_status = TransactionStatus.Started;
			return m_status;
		}

		public TransactionStatus Commit()
		{
			CheckStarted();
			UpdaterRegistry.ElementsAdded(m_document, m_firstNewId);
			PreprocessFailures();
			m_document.m_openTransactions--;
			m_document.DropSnapshot();
			m_status = TransactionStatus.Committed;
			m_document.Application.RaiseFailuresProcessing(m_document);
			return m_status;
		}

		public TransactionStatus RollBack()
		{
			CheckStarted();
			m_document.m_openTransactions--;
			m_document.RestoreSnapshot();
			m_status = TransactionStatus.RolledBack;
			return m_status;
		}

		partial void PreprocessFailures();

		private void CheckStarted()
		{
			if (m_status != TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
		}

		public void Dispose()
		{
			if (m_status == TransactionStatus.Started) RollBack();
			m_disposed = true;
		}

		private bool m_disposed;

		/// <summary>False once the transaction is disposed.</summary>
		public bool IsValidObject { get { return !m_disposed; } }
	}

	public class SubTransaction : IDisposable
	{
		private readonly Document m_document;
		private TransactionStatus m_status = TransactionStatus.Uninitialized;

		public SubTransaction(Document document) { m_document = document; }

		public TransactionStatus Start()
		{
			m_document.CheckModifiable();
			m_document.PushSnapshot();
			return m_status = TransactionStatus.Started;
		}

		public TransactionStatus Commit()
		{
			// This Commit, and the RollBack below, go ahead without checking that the
			// subtransaction was started; Revit throws when a subtransaction that has not been
			// started is committed or rolled back.
			m_document.DropSnapshot();
			return m_status = TransactionStatus.Committed;
		}

		public TransactionStatus RollBack()
		{
			m_document.RestoreSnapshot();
			return m_status = TransactionStatus.RolledBack;
		}

		public void Dispose()
		{
			if (m_status == TransactionStatus.Started) RollBack();
		}
	}

	/// <summary>Groups transactions: Assimilate keeps their changes as one, RollBack undoes all of them.</summary>
	public class TransactionGroup : IDisposable
	{
		private readonly Document m_document;
		private string m_name;
		private TransactionStatus m_status = TransactionStatus.Uninitialized;

		public TransactionGroup(Document document) : this(document, null) { }

		public TransactionGroup(Document document, string name)
		{
			m_document = document;
			m_name = name;
		}

		public TransactionStatus Start(string name)
		{
			m_name = name;
			return Start();
		}

		public TransactionStatus Start()
		{
			if (m_document.m_openTransactions > 0)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is open in the document.");
			m_document.PushSnapshot();
			return m_status = TransactionStatus.Started;
		}

		public TransactionStatus Assimilate()
		{
			// Assimilate does exactly what Commit does in this stub. In Revit, Assimilate merges
			// the group's transactions into a single undo item, while Commit keeps them as
			// separate items.
			return Commit();
		}

		public TransactionStatus Commit()
		{
			// This Commit, and the RollBack below, go ahead without checking that the group was
			// started; Revit throws when a transaction group that has not been started is
			// committed or rolled back.
			m_document.DropSnapshot();
			return m_status = TransactionStatus.Committed;
		}

		public TransactionStatus RollBack()
		{
			m_document.RestoreSnapshot();
			return m_status = TransactionStatus.RolledBack;
		}

		public TransactionStatus GetStatus() { return m_status; }

		public void Dispose()
		{
			if (m_status == TransactionStatus.Started) RollBack();
			m_disposed = true;
		}

		private bool m_disposed;

		/// <summary>False once the group is disposed.</summary>
		public bool IsValidObject { get { return !m_disposed; } }
		public bool HasStarted() { return m_status == TransactionStatus.Started; }
	}
}
