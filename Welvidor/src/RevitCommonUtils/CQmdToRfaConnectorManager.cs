/*
 * Lists the indices of the model's connection points that connectorExist accepts, walking the
 * linked list from connectors through nextConnectionPoint until it reaches null.
 */
using System.Collections.Generic;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Welvidor;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaConnectorManager
    {
		unsafe static public List<int> getExistingConnectorSet(CQmodelRfa *qmdRfaMdl)
        {
			List<int> existingConnectors = null;

			CQmrConnectionPoint *point = qmdRfaMdl->connectors;
			// An empty list, not null, comes back when no point exists or none passes.
			existingConnectors = new List<int>();
			while (point != null)
			{
				if (CQmdToRfaConnectorManager.connectorExist(qmdRfaMdl, point))
				{
                    existingConnectors.Add((int)point->pointIndex);
				}
				point = point->nextConnectionPoint;
			}

			return existingConnectors;
		}
    }
}
