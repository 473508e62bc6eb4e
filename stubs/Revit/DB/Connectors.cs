// Stand-in for Revit's API (MEP connectors: duct connector elements in families, connectors of placed instances
// through MEPModel and ConnectorManager): not Revit, plain in-memory records saved with the document.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public enum Domain
	{
		DomainUndefined = 0,
		DomainHvac = 1,
		DomainElectrical = 2,
		DomainPiping = 3,
	}

	public enum ConnectorProfileType
	{
		Invalid = -1,
		Round = 0,
		Rectangular = 1,
		Oval = 2,
	}

	public enum FlowDirectionType
	{
		Bidirectional = 0,
		In = 1,
		Out = 2,
	}

	public enum MEPSystemClassification
	{
		UndefinedSystemClassification = 0,
		SupplyAir = 1,
		ReturnAir = 2,
		ExhaustAir = 3,
		SupplyHydronic = 7,
		ReturnHydronic = 8,
		DomesticHotWater = 9,
		DomesticColdWater = 10,
		Sanitary = 11,
		FireProtectWet = 19,
		Data = 30,
		PowerCircuit = 31,
		Telephone = 32,
		Security = 33,
		FireAlarm = 34,
		NurseCall = 35,
		Controls = 36,
		Communication = 37,
		OtherAir = 4,
		DataCircuit = Data,
		PowerBalanced = 40,
		PowerUnBalanced = 41,
	}

	/// <summary>Sizes of connectors: width and height for rectangular and oval ones, radius for round ones.</summary>
	internal static class ConnectorSize
	{
		internal static double Get(ConnectorProfileType shape, double value, bool round)
		{
			if ((shape == ConnectorProfileType.Round) != round)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The connector's shape is " + shape + ".");
			return value;
		}
	}

	/// <summary>A connector in a family, on the planar face (sketch plane) it was made on: at the plane's origin, pointing along its normal.</summary>
	public partial class ConnectorElement : Element
	{
		internal long m_hostId;
		internal Domain m_domain;
		internal ConnectorProfileType m_shape;
		internal MEPSystemClassification m_classification;
		internal double m_width;
		internal double m_height;
		internal double m_radius;

		public static ConnectorElement CreateDuctConnector(Document document, DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace)
		{
			document.CheckModifiable();
			if (!document.IsFamilyDocument)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("Connectors can be made only in family documents.");
			// Revit takes a reference to a planar face of the family's geometry; this stub accepts
			// only a reference whose element is a sketch plane, and places the connector on that
			// plane.
			if (!(document.GetElement(planarFace.ElementId) is SketchPlane))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not a planar face.");
			ConnectorElement c = new ConnectorElement { m_hostId = planarFace.m_elementId, m_domain = Domain.DomainHvac, m_shape = profileShape, m_classification = (MEPSystemClassification)(int)ductSystemType };
			c.AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_PARAM, "Flow", StorageType.Double, SpecTypeId.AirFlow).SetInternal(0.0);
			c.AddBuiltIn(BuiltInParameter.RBS_PRESSURE_DROP, "Pressure Drop", StorageType.Double, SpecTypeId.HvacPressure).SetInternal(0.0);
			c.AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, "Flow Direction", StorageType.Integer, SpecTypeId.Int.Integer).SetInternal((int)FlowDirectionType.Bidirectional);
			c.AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, "Flow Configuration", StorageType.Integer, SpecTypeId.Int.Integer).SetInternal(0);
			c.AddBuiltIn(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, "Connector Description", StorageType.String).SetInternal("");
			return document.AddElement(c);
		}

		public Domain Domain { get { return m_domain; } }
		public ConnectorProfileType Shape { get { return m_shape; } }
		public double Width { get { return ConnectorSize.Get(m_shape, m_width, false); } set { ConnectorSize.Get(m_shape, m_width, false); m_document.CheckModifiable(); m_width = value; } }
		public double Height { get { return ConnectorSize.Get(m_shape, m_height, false); } set { ConnectorSize.Get(m_shape, m_height, false); m_document.CheckModifiable(); m_height = value; } }
		public double Radius { get { return ConnectorSize.Get(m_shape, m_radius, true); } set { ConnectorSize.Get(m_shape, m_radius, true); m_document.CheckModifiable(); m_radius = value; } }

		public MEPSystemClassification SystemClassification
		{
			get { return m_classification; }
			set { m_document.CheckModifiable(); m_classification = value; }
		}

		public string Description
		{
			get { return get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION).AsString(); }
			set { get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION).Set(value); }
		}

		public Transform CoordinateSystem { get { return Frame(((SketchPlane)m_document.GetElement(new ElementId(m_hostId))).GetPlane()); } }
		public XYZ Origin { get { return CoordinateSystem.Origin; } }

		internal override bool DependsOn(long id) { return m_hostId == id; }

		internal static Transform Frame(Plane plane)
		{
			Transform t = Transform.Identity;
			t.Origin = plane.Origin;
			t.BasisX = plane.XVec;
			t.BasisY = plane.YVec;
			t.BasisZ = plane.Normal;
			return t;
		}

		/// <summary>The connector a placed instance gets from this family connector (host: the plane of its sketch plane).</summary>
		internal Connector NewConnector(Plane host)
		{
			return new Connector
			{
				m_origin = host.Origin, m_basisX = host.XVec, m_basisY = host.YVec, m_basisZ = host.Normal,
				m_domain = m_domain, m_classification = m_classification, m_shape = m_shape,
				m_width = m_width, m_height = m_height, m_radius = m_radius,
				m_flow = get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM).AsDouble(),
				m_pressureDrop = get_Parameter(BuiltInParameter.RBS_PRESSURE_DROP).AsDouble(),
				m_flowDirection = (FlowDirectionType)get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM).AsInteger(),
				m_description = Description,
				m_pipeSystemType = m_pipeSystemType,
			};
		}
	}

	/// <summary>A connector of a placed instance: its family connector's values, its position following the instance.</summary>
	public partial class Connector
	{
		internal XYZ m_origin;
		internal XYZ m_basisX;
		internal XYZ m_basisY;
		internal XYZ m_basisZ;
		internal Domain m_domain;
		internal MEPSystemClassification m_classification;
		internal ConnectorProfileType m_shape;
		internal double m_width;
		internal double m_height;
		internal double m_radius;
		internal double m_flow;
		internal double m_pressureDrop;
		internal FlowDirectionType m_flowDirection;
		internal string m_description;
		/// <summary>The id of the MEP system the connector belongs to, -1 for none; systems set it (they are not written yet).</summary>
		internal long m_mepSystemId = -1;
		[System.NonSerialized] internal Element m_owner;

		public Element Owner { get { return m_owner; } }
		public ConnectorManager ConnectorManager { get { return m_owner is MEPCurve curve ? curve.ConnectorManager : new ConnectorManager((FamilyInstance)m_owner); } }
		public MEPSystem MEPSystem { get { return m_mepSystemId == -1 ? null : m_owner.Document.GetElement(new ElementId(m_mepSystemId)) as MEPSystem; } }

		public Transform CoordinateSystem
		{
			get
			{
				Transform local = Transform.Identity;
				local.Origin = m_origin;
				local.BasisX = m_basisX;
				local.BasisY = m_basisY;
				local.BasisZ = m_basisZ;
				return OwnerTransform.Multiply(local);
			}
		}

		public XYZ Origin
		{
			get { return OwnerTransform.OfPoint(m_origin); }
			set { m_owner.Document.CheckModifiable(); m_origin = OwnerTransform.Inverse.OfPoint(value); }
		}
		public Domain Domain { get { return m_domain; } }
		/// <summary>
		/// Unlike Revit, which throws for a connector outside the HVAC domain, this stub casts the
		/// classification whatever the domain is.
		/// </summary>
		public DuctSystemType DuctSystemType { get { return (DuctSystemType)(int)m_classification; } }
		public ConnectorProfileType Shape { get { return m_shape; } }
		public double Width { get { return ConnectorSize.Get(m_shape, m_owner is MEPCurve curve ? curve.Width : m_width, false); } }
		public double Height { get { return ConnectorSize.Get(m_shape, m_owner is MEPCurve curve ? curve.Height : m_height, false); } }
		public double Radius { get { return ConnectorSize.Get(m_shape, m_owner is MEPCurve curve ? curve.Diameter / 2 : m_radius, true); } }
		public double Flow { get { return m_owner is MEPCurve curve ? curve.Flow : m_flow; } }
		public double PressureDrop { get { return m_pressureDrop; } }
		public FlowDirectionType AssignedFlowDirection { get { return m_flowDirection; } }
		public string Description { get { return m_description; } }
	}

	public class ConnectorSet : IEnumerable<Connector>
	{
		private readonly List<Connector> m_items = new List<Connector>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public void Insert(Connector item) { if (!m_items.Contains(item)) m_items.Add(item); }
		public IEnumerator<Connector> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ConnectorManager
	{
		private readonly Element m_owner;
		private readonly List<Connector> m_connectors;

		internal ConnectorManager(FamilyInstance owner) { m_owner = owner; m_connectors = owner.m_connectors; }
		internal ConnectorManager(MEPCurve owner) { m_owner = owner; m_connectors = owner.m_connectors; }

		public Element Owner { get { return m_owner; } }

		public ConnectorSet Connectors
		{
			get
			{
				ConnectorSet set = new ConnectorSet();
				foreach (Connector c in m_connectors)
				{
					c.m_owner = m_owner;
					set.Insert(c);
				}
				return set;
			}
		}
	}

	/// <summary>The MEP side of a family instance.</summary>
	public abstract class MEPModel
	{
		internal readonly FamilyInstance m_owner;

		internal MEPModel(FamilyInstance owner) { m_owner = owner; }

		public ConnectorManager ConnectorManager { get { return new ConnectorManager(m_owner); } }
	}

	/// <summary>A system of connected MEP elements (the systems are written elsewhere).</summary>
	public partial class MEPSystem : Element
	{
	}

	public partial class FamilyInstance
	{
		internal List<Connector> m_connectors = new List<Connector>();

		/// <summary>Mechanical equipment has a MechanicalEquipment model, other instances with connectors (duct
		/// accessories and fittings) a MechanicalFitting one; the stand-in gives the others none.</summary>
		public MEPModel MEPModel
		{
			get
			{
				if (m_categoryId == (long)BuiltInCategory.OST_MechanicalEquipment) return new MechanicalEquipment(this);
				return m_connectors.Count > 0 ? new MechanicalFitting(this) : null;
			}
		}

		/// <summary>One connector per connector element of the family.</summary>
		partial void AddFamilyContent(DocumentData familyData)
		{
			foreach (ConnectorElement c in familyData.m_elements.OfType<ConnectorElement>())
				m_connectors.Add(c.NewConnector(familyData.m_elements.OfType<SketchPlane>().First(s => s.m_id == c.m_hostId).GetPlane()));
		}
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public enum DuctSystemType
	{
		UndefinedSystemType = 0,
		SupplyAir = 1,
		ReturnAir = 2,
		ExhaustAir = 3,
		OtherAir = 4,
		Fitting = 5,
		Global = 6,
	}

	public class MechanicalEquipment : MEPModel
	{
		internal MechanicalEquipment(FamilyInstance owner) : base(owner) { }
	}

	public class MechanicalFitting : MEPModel
	{
		internal MechanicalFitting(FamilyInstance owner) : base(owner) { }
	}
}
