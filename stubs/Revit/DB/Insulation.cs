// Stand-in for Revit's API (insulation of ducts and pipes: the insulation elements on a host duct or pipe and
// their types): not Revit, plain records with the thickness as a built-in parameter.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	/// <summary>Insulation (or lining) on a host element.</summary>
	public abstract class InsulationLiningBase : Element
	{
		internal long m_hostId;

		public ElementId HostElementId { get { return new ElementId(m_hostId); } }

		/// <summary>The ids of the insulation elements on the element.</summary>
		public static ICollection<ElementId> GetInsulationIds(Document document, ElementId elementId)
		{
			return document.Elements<InsulationLiningBase>().Where(i => i.m_hostId == elementId.Value).Select(i => i.Id).ToList();
		}

		internal static T Create<T>(T insulation, Document document, ElementId hostId, ElementId typeId, double thickness, BuiltInParameter thicknessParameter)
			where T : InsulationLiningBase
		{
			document.CheckModifiable();
			Element host = document.GetElement(hostId);
			if (host == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The host element is not in the document.");
			insulation.m_hostId = hostId.Value;
			insulation.m_typeId = typeId.Value;
			insulation.m_levelId = host.m_levelId;
			insulation.AddBuiltIn(thicknessParameter, "Insulation Thickness", StorageType.Double, SpecTypeId.Length).SetInternal(thickness);
			return document.AddElement(insulation);
		}

		internal override bool DependsOn(long id) { return base.DependsOn(id) || m_hostId == id; }
	}
}

namespace Autodesk.Revit.DB.Plumbing
{
	public class PipeInsulation : InsulationLiningBase
	{
		internal PipeInsulation() { m_categoryId = (long)BuiltInCategory.OST_PipeInsulations; }

		/// <summary>Insulation of the type and thickness (feet) on the pipe.</summary>
		public static PipeInsulation Create(Document document, ElementId pipeOrContentElementId, ElementId pipeInsulationTypeId, double thickness)
		{
			return Create(new PipeInsulation(), document, pipeOrContentElementId, pipeInsulationTypeId, thickness, BuiltInParameter.RBS_PIPE_INSULATION_THICKNESS);
		}
	}

	public class PipeInsulationType : ElementType
	{
		internal PipeInsulationType() { m_categoryId = (long)BuiltInCategory.OST_PipeInsulations; }
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class DuctInsulation : InsulationLiningBase
	{
		internal DuctInsulation() { m_categoryId = (long)BuiltInCategory.OST_DuctInsulations; }

		/// <summary>Insulation of the type and thickness (feet) on the duct.</summary>
		public static DuctInsulation Create(Document document, ElementId ductOrContentElementId, ElementId ductInsulationTypeId, double thickness)
		{
			return Create(new DuctInsulation(), document, ductOrContentElementId, ductInsulationTypeId, thickness, BuiltInParameter.RBS_INSULATION_THICKNESS);
		}
	}

	public class DuctInsulationType : ElementType
	{
		internal DuctInsulationType() { m_categoryId = (long)BuiltInCategory.OST_DuctInsulations; }
	}
}
