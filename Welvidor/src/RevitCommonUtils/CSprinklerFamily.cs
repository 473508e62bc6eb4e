/*
 * Extends CSewerPointFamily with three protected fields for subclasses: m_kfactor,
 * m_releaseTemperature_C and m_responseTime, none set here.
 */
using System.Linq;

namespace Welvidor.RevitCommonUtils
{
    public class CSprinklerFamily : CSewerPointFamily
    {
        // parameters read from TemplateResource file.. 
        protected double m_kfactor;
        protected double m_releaseTemperature_C;
        protected string m_responseTime;
    }
}
