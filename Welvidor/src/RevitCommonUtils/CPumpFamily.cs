/*
 * Pump family type extending CProductFamily with a protected pipe size field.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public class CPumpFamily : CProductFamily
	{
        protected double m_pipeSize;
	}
}
