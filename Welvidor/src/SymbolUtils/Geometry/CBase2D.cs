using Autodesk.Revit.DB;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils.Geometry
{
    /// <summary>
    /// The lines and arcs of a 2D symbol (feet, filled by CSymbolParser.initSymbol), with the count and text
    /// of the errors met while reading them.
    /// </summary>
    public class CBase2D
    {
        private CurveArray m_curves = new CurveArray();
        private int m_errCount;
        private string m_errInfo = "";

        public CurveArray curves
        {
            get { return m_curves; }
        }

        public int errCount
        {
            get { return m_errCount; }
            set { m_errCount = value; }
        }

        public string errInfo
        {
            get { return m_errInfo; }
            set { m_errInfo = value; }
        }

        /// <summary>
        /// The curves scaled by the factor (too short ones dropped), as CSupport.getScaledCurves gives them.
        /// </summary>
        public CurveArray getCurves(double scaleFactor, bool isAirArrow)
        {
            return new CSupport().getScaledCurves(m_curves, scaleFactor, isAirArrow, false);
        }
    }
}
