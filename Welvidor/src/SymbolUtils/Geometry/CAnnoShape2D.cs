using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils.Geometry
{
    /// <summary>
    /// The hatched (filled or unfilled) regions of a 2D symbol, each a closed loop of curves (feet; filled by
    /// CSymbolParser.initSymbol).
    /// </summary>
    public class CAnnoShape2D
    {
        private List<CurveArray> m_shapes = new List<CurveArray>();

        public List<CurveArray> shapes
        {
            get { return m_shapes; }
        }
    }
}
