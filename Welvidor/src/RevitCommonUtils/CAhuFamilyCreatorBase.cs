using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public abstract class CAhuFamilyCreatorBase
	{
		protected Application m_app;
		protected Document m_project;
		protected string m_templateFolder;

		/// <summary>
		/// Returns a success flag. The symbols to create come from the caller's list.
		/// </summary>
		protected abstract bool createFamilies(List<FamilySymbol> familySymbols);

		/// <summary>
		/// Reads the connection id and the system type code (51 supply, 52 extract, 53 outdoor,
		/// 54 exhaust air) that an AHU family keeps in a connector's description as "id;code", and
		/// the connector's size in internal units. Returns false for a connector without them.
		/// </summary>
		public static bool getConnectorData(Connector connector, ref string name, ref double height, ref double width, ref int systemType)
		{
			string[] parts = (connector.Description ?? "").Split(';');
			int code;
			if (parts.Length != 2 || !int.TryParse(parts[1], out code))
			{
				return false;
			}
			name = parts[0];
			systemType = code;
			if (connector.Shape == ConnectorProfileType.Round)
			{
				height = width = 2.0 * connector.Radius;
			}
			else
			{
				height = connector.Height;
				width = connector.Width;
			}
			return true;
		}
	}
}
