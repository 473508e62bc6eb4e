// Stand-in for Revit's API (family editing: placing nested family instances, linked connectors, copying and
// rotating elements, the open documents and curve tolerance of the application): not Revit, a plain in-memory
// model.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
	public partial class ConnectorElement
	{
		internal long m_linkedConnectorId = -1;

		/// <summary>Links this connector to another of the same family (flow passes from one to the other).</summary>
		public void SetLinkedConnectorElement(ConnectorElement otherConnector)
		{
			m_document.CheckModifiable();
			m_linkedConnectorId = otherConnector == null ? -1 : otherConnector.m_id;
		}
	}

	public static partial class ElementTransformUtils
	{
		public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
		{
			return CopyElements(document, new List<ElementId> { elementId }, translation);
		}

		/// <summary>Copies of the elements (with their parameter values; a filled region with its boundary curves),
		/// moved by the translation; their ids.</summary>
		public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation)
		{
			document.CheckModifiable();
			List<ElementId> copies = new List<ElementId>();
			foreach (ElementId id in elementsToCopy)
			{
				Element original = document.GetElement(id);
				if (original == null)
					throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " does not exist in the document.");
				Element copy = (Element)ObjectXml.Read(ObjectXml.Write(original));
				copy.m_id = document.NewId();
				copy.m_uniqueId = Guid.NewGuid().ToString();
				copy.m_document = document;
				document.m_data.m_elements.Add(copy);
				document.m_byId[copy.m_id] = copy;
				(copy as FilledRegion)?.AddBoundaryCurves();
				MoveElement(document, copy.Id, translation);
				copies.Add(copy.Id);
			}
			return copies;
		}

		public static void RotateElements(Document document, ICollection<ElementId> elementsToRotate, Line axis, double angle)
		{
			foreach (ElementId id in elementsToRotate)
				RotateElement(document, id, axis, angle);
		}
	}

	public partial class Document
	{
		public Element GetElement(Reference reference)
		{
			return reference == null ? null : GetElement(reference.ElementId);
		}
	}

	public class DocumentSet : IEnumerable<Document>
	{
		internal List<Document> m_items = new List<Document>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public IEnumerator<Document> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		/// <summary>The open documents.</summary>
		public Autodesk.Revit.DB.DocumentSet Documents
		{
			get
			{
				Autodesk.Revit.DB.DocumentSet set = new Autodesk.Revit.DB.DocumentSet();
				set.m_items.AddRange(m_documents);
				return set;
			}
		}

		/// <summary>Revit's shortest curve, 1/32 inch in feet.</summary>
		public double ShortCurveTolerance { get { return 0.0025602645572916664; } }
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		/// <summary>An instance of a family loaded into this family (a nested family), as a project places one.</summary>
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
		{
			return new Document(m_document).NewFamilyInstance(location, symbol, structuralType);
		}

		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType)
		{
			return new Document(m_document).NewFamilyInstance(location, symbol, host, structuralType);
		}
	}
}
