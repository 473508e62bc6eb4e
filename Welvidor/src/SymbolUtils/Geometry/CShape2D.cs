using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils.Geometry
{
    /// <summary>
    /// The closed shapes of a 2D symbol (each its loops of curves, feet; filled by CSymbolParser.initSymbol).
    /// </summary>
    public class CShape2D
    {
        private List<CurveArrArray> m_shapes = new List<CurveArrArray>();

        public List<CurveArrArray> shapes
        {
            get { return m_shapes; }
        }

        /// <summary>
        /// The shapes scaled by the factor; a shape with a loop that gets a too short curve is left out.
        /// </summary>
        public List<CurveArrArray> getShapes(double scaleFactor, bool isAirArrow)
        {
            CSupport support = new CSupport();
            List<CurveArrArray> scaled = new List<CurveArrArray>();
            foreach (CurveArrArray shape in m_shapes)
            {
                CurveArrArray loops = new CurveArrArray();
                foreach (CurveArray loop in shape)
                {
                    CurveArray scaledLoop = support.getScaledCurves(loop, scaleFactor, isAirArrow, true);
                    if (scaledLoop == null)
                    {
                        loops = null;
                        break;
                    }
                    loops.Append(scaledLoop);
                }
                if (loops != null)
                {
                    scaled.Add(loops);
                }
            }
            return scaled;
        }
    }
}
