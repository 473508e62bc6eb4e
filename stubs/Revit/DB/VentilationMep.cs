// Stand-in for Revit's API (what the ventilation products use of MEP connectors and systems: the assigned flow of a
// connector, a duct system's type, changing an instance's type, detail lines and transition fittings in a project): not Revit.
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public enum DuctFlowConfigurationType
	{
		Calculated = 0,
		Preset = 1,
		System = 2,
	}

	public partial class Connector
	{
		internal double m_assignedFlow;
		internal DuctFlowConfigurationType m_ductFlowConfiguration;

		public double AssignedFlow
		{
			get { return m_assignedFlow; }
			set { m_owner.Document.CheckModifiable(); m_assignedFlow = value; }
		}

		public DuctFlowConfigurationType AssignedDuctFlowConfiguration
		{
			get { return m_ductFlowConfiguration; }
			set { m_owner.Document.CheckModifiable(); m_ductFlowConfiguration = value; }
		}
	}

	public partial class FamilyInstance
	{
		/// <summary>The instance becomes an instance of another type (symbol) of its category.</summary>
		public ElementId ChangeTypeId(ElementId typeId)
		{
			m_document.CheckModifiable();
			if (!(m_document.GetElement(typeId) is FamilySymbol))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not a family symbol.");
			m_typeId = typeId.Value;
			return Id;
		}
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public partial class MechanicalSystem
	{
		/// <summary>The duct system type of the system's type (supply, return, exhaust air).</summary>
		public DuctSystemType SystemType
		{
			get { return (DuctSystemType)(int)((m_document.GetElement(new ElementId(m_typeId)) as MechanicalSystemType)?.SystemClassification ?? MEPSystemClassification.UndefinedSystemClassification); }
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class Document
	{
		/// <summary>A detail line (or arc) of the bound curve in the view, as in a family.</summary>
		public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
		{
			return new FamilyItemFactory(m_document).NewDetailCurve(view, geometryCurve);
		}

		/// <summary>
		/// A transition fitting comes from the routing preferences of the duct type; the stand-in's projects have no
		/// transition fitting family, so none can be made (Revit refuses the same way).
		/// </summary>
		public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2)
		{
			throw new Autodesk.Revit.Exceptions.InvalidOperationException("No transition fitting family is defined in the routing preferences.");
		}
	}
}
