/*
 * A pipe-component family subclass whose only member, m_qmdConnectorIdStart, starts at 3.
 */
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CVenturiValveFamily : CPipeComponentFamily
    {
        protected int m_qmdConnectorIdStart = 3;


       


    }
}
