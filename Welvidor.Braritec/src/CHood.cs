/*
 * Places one component from parsed XML properties into the active Revit document on a given level.
 * CreateFamilyInstance drives the flow: insertFamilyInstance reuses a loaded family whose name
 * matches, or serializes a family request to XML and hands it to CPluginFamilyCreator, then places
 * and orients the instance in its own transactions. For device entries of supply or extract type
 * the airflow parameter is then written, and supply types get an extra quarter turn.
 * rotateInstance relies on m_location, which insertFamilyInstance sets, so it can only run after a
 * placement.
 */
namespace Welvidor.Braritec
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Xml.Serialization;
	using Autodesk.Revit.ApplicationServices;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Structure;
	using Autodesk.Revit.UI;
	using Welvidor.RevitCommonUtils;

	#region Class CHood

	public class CHood : IDisposable
	{
		#region Private enum

		/// <summary>
		/// Selects which space-separated token of a coordinate string getPosition reads: X the
		/// first, Y the second, Z the third.
		/// </summary>
		private enum PositionType
		{
			X, Y, Z
		}
		#endregion
		private Application m_app;
		private UIDocument m_uiDoc;
		private string m_magiQpdFile;
		private string m_braritecFile;
		private string m_templateFolder;
		/// <summary>
		/// Insertion point of the last placed instance, in scaled units; rotateInstance passes its
		/// vertical axis through this point.
		/// </summary>
		private XYZ m_location;
		private Autodesk.Revit.DB.Level m_level;

		#region Constructor

		public CHood(Application app, UIDocument uiDoc, string magiQpdFile, string braritecFile,
			string templateFolder, Autodesk.Revit.DB.Level level)
		{
			m_app = app;
			m_uiDoc = uiDoc;
			m_magiQpdFile = magiQpdFile;
			m_braritecFile = braritecFile;
			m_templateFolder = templateFolder;
			m_location = new XYZ();
			m_level = level;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Returns null when placement fails or when writing the airflow fails; in the second case
		/// the instance is already in the document because its transactions were committed.
		/// </summary>
		public FamilyInstance CreateFamilyInstance(XmlGeneralProps props, string newFamilyName)
		{
			FamilyInstance retF = insertFamilyInstance(props, newFamilyName);
			if (retF == null)
			{
				CJournal.WriteToJournal(m_app, null, "CreateFamilyInstance: insert family instance failed");
				return retF;
			}

			// Airflow (dVAV etc.)
			if (props.GetType() == typeof(XmlDevice))
			{
				// Only objects whose runtime type is exactly XmlDevice reach here; class names are
				// compared after ToLower, so "dSupplyType" matches "dsupplytype".
				XmlDevice device = (XmlDevice)(object)props;
				if (device.DdqClassName.ToLower() == "dsupplytype" ||
					device.DdqClassName.ToLower() == "dextracttype")
				{
					// Airflow is written for both supply and extract types, before the supply-only
					// rotation below.
					if (!addAirflow(retF, device.AirFlowLs))
						return null;
				}

				// Rotate instance
				if (device.DdqClassName.ToLower() == "dsupplytype")
					rotateInstance(retF.Id);
			}
			return retF;
		}
		#endregion

		#region Private methods

		private FamilyInstance insertFamilyInstance(XmlGeneralProps props, string newFamilyName)
		{
			CPluginFamilyCreator creator = null;
			FamilySymbol fs = null;
			// A null or empty name skips the lookup and always creates a new family; otherwise the
			// first symbol of a family with exactly that name is reused.
			if (!String.IsNullOrEmpty(newFamilyName))
			{
				FilteredElementCollector collector = new FilteredElementCollector(m_uiDoc.Document);
				collector.OfClass(typeof(FamilySymbol));
				foreach (FamilySymbol f in collector)
				{
					if (f.Family.Name == newFamilyName)
					{
						fs = f;
						break;
					}
				}
			}

			// Create new family
			if (fs == null)
			{
				// The request is serialized to an in-memory XML stream, and the creator is
				// disposed as soon as it returns the symbol.
				XmlCreateFamily createFamily = createFamilyClass(props);
				MemoryStream ms = serializeCreateFamily(createFamily);
				using (creator = new CPluginFamilyCreator(m_app, m_uiDoc.Document, ms))
				{
					fs = creator.CreateFamily();
				}
			}

			// Create instance of family
			FamilyInstance retC = null;
			if (fs != null)
			{
				// Position components are scaled by getPosition, so "1000 0 2500" becomes
				// (3.28084, 0, 8.2021).
				string pos = props.Position;
				double posX = getPosition(PositionType.X, pos, false);
				double posY = getPosition(PositionType.Y, pos, false);
				double posZ = getPosition(PositionType.Z, pos, false);
				m_location = new XYZ(posX, posY, posZ);
				using (Transaction tr = new Transaction(m_uiDoc.Document, "Place components"))
				{
					tr.Start();
					// The symbol must be active before an instance of it is created; Regenerate
					// updates the document before the instance is checked and oriented.
					fs.Activate();
					Autodesk.Revit.DB.Level level = m_level;
					XYZ location = m_location;
					retC = m_uiDoc.Document.Create.NewFamilyInstance(location, fs, level, StructuralType.NonStructural);
					m_uiDoc.Document.Regenerate();
					// A null result rolls the placement back, reports it in a message box and the
					// journal, and returns null.
					if (retC == null)
					{
						tr.RollBack();
						System.Windows.Forms.MessageBox.Show("New instance of a family failed",
							String.Format("{0} {1}", "Braritec BelviLix Cloud Plugin for Revit", "2026.6.1"),
							System.Windows.Forms.MessageBoxButtons.OK);
						CJournal.WriteToJournal(m_app, null, "New instance of a family failed");
						return retC;
					}
					tr.Commit();

					// Source direction
					string dir = props.Direction;

					// Vector of creation
					double posXN = getPosition(PositionType.X, dir, true);
					double posYN = getPosition(PositionType.Y, dir, true);
					double posZN = getPosition(PositionType.Z, dir, true);
					// Direction components are read with direction true and so are not scaled,
					// while the normal below is scaled like a position; both vectors go to
					// CInstanceCreator.rotateInstance.
					XYZ originalPos = new XYZ(posXN, posYN, posZN);

					// Normal
					string normal = props.Normal;

					// Vector of normal
					double symbolNormalX = getPosition(PositionType.X, normal, false);
					double symbolNormalY = getPosition(PositionType.Y, normal, false);
					double symbolNormalZ = getPosition(PositionType.Z, normal, false);
					XYZ normalPos = new XYZ(symbolNormalX, symbolNormalY, symbolNormalZ);

					// The same Transaction object is started again after its first commit, so
					// placement and orientation are committed separately.
					tr.Start();
					CInstanceCreator.rotateInstance(retC, originalPos, normalPos);
					tr.Commit();
				}
			}
			else
			{
				// Reached only when neither the lookup nor family creation produced a symbol; retC
				// stays null.
				System.Windows.Forms.MessageBox.Show("Family creation failed",
					String.Format("{0} {1}", "Braritec BelviLix Cloud Plugin for Revit", "2026.6.1"),
					System.Windows.Forms.MessageBoxButtons.OK);
				CJournal.WriteToJournal(m_app, null, "Family creation failed");
			}
			return retC;
		}

		private void rotateInstance(ElementId elementId)
		{
			using (Transaction tr = new Transaction(m_uiDoc.Document, "Rotate dSupplyType"))
			{
				tr.Start();
				// The axis is vertical through the insertion point; the angle of about π/2 radians
				// turns the element a quarter turn around it.
				Line axis = Line.CreateUnbound(m_location, new XYZ(0, 0, -1));
				ElementTransformUtils.RotateElement(m_uiDoc.Document, elementId, axis, 1.5707963268);
				tr.Commit();
			}
		}

		private XmlCreateFamily createFamilyClass(XmlGeneralProps properties)
		{
			// Bundles the device's class name, product id and parameters with the two source file
			// paths and the template folder into the request that CPluginFamilyCreator reads.
			XmlCreateFamily createFamily = new XmlCreateFamily();
			XmlQPDClass qpdClass = new XmlQPDClass();
			XmlQPD qpdFile = new XmlQPD();
			XmlDDQ ddqFile = new XmlDDQ();

			// set QPD class name
			qpdClass.Name = properties.DdqClassName;

			qpdFile.Filename = m_braritecFile;
			ddqFile.Filename = m_magiQpdFile;

			createFamily.QPDClass = qpdClass;
			createFamily.ProductID = properties.ProductId;
			createFamily.QPD = qpdFile;
			createFamily.DDQ = ddqFile;
			createFamily.TemplateFolder = m_templateFolder;
			createFamily.QModelParams = properties.QmdParams;
			return createFamily;
		}

		private MemoryStream serializeCreateFamily(XmlCreateFamily createFamily)
		{
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace stops the serializer from adding its
			// default xsi and xsd namespace declarations to the root element.
			ns.Add(String.Empty, String.Empty);
			XmlSerializer serializerCis = new XmlSerializer(typeof(XmlCreateFamily));
			MemoryStream ms = new MemoryStream();
			serializerCis.Serialize(ms, createFamily, ns);
			// The stream is returned without rewinding, positioned at the end of the written XML.
			return ms;
		}

		private XYZ getXYZ(string position, bool direction)
		{
			double posX = getPosition(PositionType.X, position, direction);
			double posY = getPosition(PositionType.Y, position, direction);
			double posZ = getPosition(PositionType.Z, position, direction);
			return new XYZ(posX, posY, posZ);
		}

		/// <summary>
		/// Takes the token for the requested axis from a string split on single spaces, parses it
		/// with the invariant culture and, unless direction is true, multiplies it by 0.00328084: Y
		/// of "1000 2000 0" gives 2000, then 6.56168. Consecutive spaces yield empty tokens that
		/// shift the indices. A missing token shows a message and then fails into the catch, which,
		/// like an unparsable token, is shown, journaled and leaves the result at 0.
		/// </summary>
		private double getPosition(PositionType positionType, string position, bool direction)
		{
			char[] delimiter = " ".ToCharArray();
			string exception = "Exception in CHood::getPosition";
			double posV = 0.0;
			int index = 0;
			string[] pos = position.Split(delimiter);
			if (positionType == PositionType.Y)
			{
				index = 1;
				exception = "Exception in CMcConn::getPosition:\nCannot get y position.";
			}
			else if (positionType == PositionType.X)
			{
				index = 0;
				exception = "Exception in CMcConn::getPosition:\nCannot get x position.";
			}
			else if (positionType == PositionType.Z)
			{
				index = 2;
				exception = "Exception in CMcConn::getPosition:\nCannot get z position.";
			}

			if (pos.Length < index + 1)
			{
				System.Windows.Forms.MessageBox.Show(exception,
					String.Format("{0} {1}", "Braritec BelviLix Cloud Plugin for Revit", "2026.6.1"),
					System.Windows.Forms.MessageBoxButtons.OK);
			}
			try
			{
				string s = pos[index].ToString();
				posV = Convert.ToDouble(s, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(exception + " " + e.Message,
					String.Format("{0} {1}", "Braritec BelviLix Cloud Plugin for Revit", "2026.6.1"),
					System.Windows.Forms.MessageBoxButtons.OK);
				CJournal.WriteToJournal(m_app, e, exception);
			}
			if (direction == false)
				posV = posV * 0.00328084;
			return posV;
		}

		private bool addAirflow(FamilyInstance componentInstance, string airflowLS)
		{
			try
			{
				// The string is parsed with the invariant culture, so "12.5" sets 12.5 L/s; a
				// parse failure or a failing parameter write is journaled and reported as false,
				// and an exception inside the transaction leaves it uncommitted when it is
				// disposed.
				double atrflow = Convert.ToDouble(airflowLS, CultureInfo.InvariantCulture);
				using (Transaction tr = new Transaction(m_uiDoc.Document, "Add airflow"))
				{
					tr.Start();
					using (CElementParameters elementParameters = new CElementParameters(componentInstance))
					{
						elementParameters.setValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, atrflow, UnitTypeId.LitersPerSecond);
					}
					tr.Commit();
				}
			}
			catch (Exception ope)
			{
				CJournal.WriteToJournal(m_app, ope, null);
				return false;
			}
			return true;
		}
		#endregion

		#region IDisposable pattern

		/// <summary>
		/// Holds nothing that this class releases; the pattern lets callers wrap CHood in a using
		/// block.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
	#endregion
}
