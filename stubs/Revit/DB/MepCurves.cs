// Stand-in for Revit's API (MEP curves: ducts and pipes with their types, piping systems and their types, fluid
// types; connector kinds; Instance, the base of family instances): not Revit, plain records saved with the document.
// A duct or pipe runs along its location line and has an end connector at each end, pointing out of it; its size
// and flow are its parameters (internal units: feet, cubic feet per second), which its connectors follow; a pipe
// also shows its diameter as its pipe, outside and inside diameters.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public enum ConnectorType
	{
		Invalid = 0,
		End = 1,
		Curve = 2,
		Physical = 19,
		Logical = 64,
	}

	public partial class Connector
	{
		internal ConnectorType m_connectorType = ConnectorType.End;

		public ConnectorType ConnectorType { get { return m_connectorType; } }

		/// <summary>The family's pipe system type for an instance's connector, else the type of its piping system.</summary>
		internal Plumbing.PipeSystemType m_pipeSystemType;

		/// <summary>The connector's index on its owner.</summary>
		public int Id { get { return m_owner is MEPCurve curve ? curve.m_connectors.IndexOf(this) : ((FamilyInstance)m_owner).m_connectors.IndexOf(this); } }

		public Plumbing.PipeSystemType PipeSystemType
		{
			get { return m_pipeSystemType != Plumbing.PipeSystemType.UndefinedSystemType ? m_pipeSystemType : (MEPSystem as Plumbing.PipingSystem)?.SystemType ?? Plumbing.PipeSystemType.UndefinedSystemType; }
		}

		internal Transform OwnerTransform { get { return (m_owner as FamilyInstance)?.GetTransform() ?? Transform.Identity; } }
	}

	/// <summary>An element placed from a type (family instances).</summary>
	public partial class Instance : Element
	{
	}

	public class MEPCurve : Element
	{
		internal List<Connector> m_connectors = new List<Connector>();
		internal long m_mepSystemId = -1;

		public ConnectorManager ConnectorManager
		{
			get
			{
				foreach (Connector c in m_connectors) c.m_owner = this;
				return new ConnectorManager(this);
			}
		}

		public MEPSystem MEPSystem { get { return m_mepSystemId == -1 ? null : m_document.GetElement(new ElementId(m_mepSystemId)) as MEPSystem; } }

		public double Diameter { get { return Size(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM); } }
		/// <summary>The flow through the curve (its flow parameter), cubic feet per second.</summary>
		internal double Flow { get { return (get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM) ?? get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_PARAM))?.AsDouble() ?? 0; } }
		public double Width { get { return Size(BuiltInParameter.RBS_CURVE_WIDTH_PARAM); } }
		public double Height { get { return Size(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM); } }

		private double Size(BuiltInParameter bip)
		{
			Parameter p = get_Parameter(bip);
			if (p == null)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve has no " + bip + ".");
			return p.AsDouble();
		}

		/// <summary>The curve along a line, its end connectors at the ends; round (diameter) or rectangular (width, height), in feet.</summary>
		internal void Place(Document document, ElementId levelId, XYZ start, XYZ end, Domain domain, ConnectorProfileType shape, double diameterOrWidth, double height)
		{
			m_levelId = levelId.Value;
			m_location = new LocationCurve(Line.CreateBound(start, end));
			if (shape == ConnectorProfileType.Round)
				AddBuiltIn(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, "Diameter", StorageType.Double, SpecTypeId.DuctSize).SetInternal(diameterOrWidth);
			else
			{
				AddBuiltIn(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, "Width", StorageType.Double, SpecTypeId.DuctSize).SetInternal(diameterOrWidth);
				AddBuiltIn(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, "Height", StorageType.Double, SpecTypeId.DuctSize).SetInternal(height);
			}
			XYZ direction = end.Subtract(start).Normalize();
			foreach (var (origin, outward) in new[] { (start, direction.Negate()), (end, direction) })
			{
				XYZ basisX = System.Math.Abs(outward.Z) > 0.99 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(outward).Normalize();
				m_connectors.Add(new Connector
				{
					m_origin = origin, m_basisZ = outward, m_basisX = basisX, m_basisY = outward.CrossProduct(basisX),
					m_domain = domain, m_shape = shape, m_radius = diameterOrWidth / 2, m_width = diameterOrWidth, m_height = height,
					m_owner = this,
				});
			}
			document.AddElement(this);
		}

		/// <summary>The flow parameter (cubic feet per second), which its connectors show.</summary>
		internal void SetFlow(BuiltInParameter flowParameter, ForgeTypeId spec, double flow)
		{
			AddBuiltIn(flowParameter, "Flow", StorageType.Double, spec).SetInternal(flow);
		}
	}

	public class MEPSystemType : ElementType
	{
		internal MEPSystemClassification m_classification;

		public MEPSystemClassification SystemClassification { get { return m_classification; } }
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class DuctType : MEPCurveType
	{
		internal ConnectorProfileType m_shape;

		internal DuctType() { m_categoryId = (long)BuiltInCategory.OST_DuctCurves; }

		public ConnectorProfileType Shape { get { return m_shape; } }

		/// <summary>A duct type of the given shape (the stand-in's way to have one in a project).</summary>
		public static DuctType Create(Document document, string name, ConnectorProfileType shape)
		{
			return document.AddElement(new DuctType { m_name = name, m_shape = shape });
		}
	}

	public class Duct : MEPCurve
	{
		internal Duct() { m_categoryId = (long)BuiltInCategory.OST_DuctCurves; }

		/// <summary>A duct of the type from start to end; its size is the type's default (round 250 mm, rectangular 400 x 200 mm).</summary>
		public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
		{
			document.CheckModifiable();
			DuctType type = (DuctType)document.GetElement(ductTypeId);
			Duct duct = new Duct { m_typeId = ductTypeId.Value };
			bool round = type.Shape == ConnectorProfileType.Round;
			duct.Place(document, levelId, startPoint, endPoint, Domain.DomainHvac, type.Shape, (round ? 250 : 400) / 304.8, round ? 0 : 200 / 304.8);
			duct.SetFlow(BuiltInParameter.RBS_DUCT_FLOW_PARAM, SpecTypeId.AirFlow, 0);
			return duct;
		}
	}
}

namespace Autodesk.Revit.DB.Plumbing
{
	public class FluidType : ElementType
	{
	}

	public class PipingSystemType : MEPSystemType
	{
		internal long m_fluidTypeId = -1;
		/// <summary>Kelvin.</summary>
		internal double m_fluidTemperature = 293.15;

		public ElementId FluidType { get { return new ElementId(m_fluidTypeId); } set { m_document.CheckModifiable(); m_fluidTypeId = value.Value; } }
		public double FluidTemperature { get { return m_fluidTemperature; } set { m_document.CheckModifiable(); m_fluidTemperature = value; } }
	}

	public class PipingSystem : MEPSystem
	{
		internal PipingSystem() { m_categoryId = (long)BuiltInCategory.OST_PipingSystem; }

		/// <summary>A piping system of the type (a PipingSystemType), named name.</summary>
		public static PipingSystem Create(Document document, ElementId pipingSystemTypeId, string name)
		{
			document.CheckModifiable();
			if (!(document.GetElement(pipingSystemTypeId) is PipingSystemType))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The type is no piping system type.");
			return document.AddElement(new PipingSystem { m_typeId = pipingSystemTypeId.Value, m_name = name });
		}

		public PipeSystemType SystemType
		{
			get { return (PipeSystemType)(int)((PipingSystemType)m_document.GetElement(GetTypeId())).SystemClassification; }
		}
	}

	public class PipeType : MEPCurveType
	{
		internal PipeType() { m_categoryId = (long)BuiltInCategory.OST_PipeCurves; }

		/// <summary>A pipe type (the stand-in's way to have one in a project).</summary>
		public static PipeType Create(Document document, string name)
		{
			return document.AddElement(new PipeType { m_name = name });
		}
	}

	public class Pipe : MEPCurve
	{
		internal Pipe() { m_categoryId = (long)BuiltInCategory.OST_PipeCurves; }

		/// <summary>A pipe of the type from start to end in the piping system type's system (its size DN 25 until set;
		/// the stand-in's pipes are in the system whose type is systemTypeId, the first when there are several).</summary>
		public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
		{
			document.CheckModifiable();
			Pipe pipe = new Pipe { m_typeId = pipeTypeId.Value };
			pipe.Place(document, levelId, startPoint, endPoint, Domain.DomainPiping, ConnectorProfileType.Round, 25 / 304.8, 0);
			pipe.SetFlow(BuiltInParameter.RBS_PIPE_FLOW_PARAM, SpecTypeId.Flow, 0);
			pipe.AddPipeDiameters();
			PipingSystem system = document.Elements<PipingSystem>().FirstOrDefault(s => s.m_typeId == systemTypeId.Value);
			if (system != null)
			{
				pipe.m_mepSystemId = system.m_id;
				foreach (Connector c in pipe.m_connectors) c.m_mepSystemId = system.m_id;
			}
			return pipe;
		}

		/// <summary>A pipe shows its size also as its pipe diameter and its outside and inside diameters (the stand-in's
		/// pipe types have no wall thickness: all three are the diameter).</summary>
		internal void AddPipeDiameters()
		{
			foreach (var (parameter, name) in new[] { (BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, "Diameter"), (BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, "Outside Diameter"), (BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM, "Inside Diameter") })
				AddBuiltIn(parameter, name, StorageType.Double, SpecTypeId.PipeSize, true).SetInternal(Diameter);
		}

		public override void OnXmlLoaded()
		{
			base.OnXmlLoaded();
			AddPipeDiameters();
		}
	}
}

