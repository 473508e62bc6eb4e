using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Geometry
{
    /// <summary>
    /// Makes elliptical curves the same way in every Revit version the helpers serve.
    /// </summary>
    public static class EllipseExtension
    {
        /// <summary>
        /// The elliptical arc around center with radiusX along xAxis and radiusY along yAxis, from
        /// startParameter to endParameter (radians).
        /// </summary>
        public static Curve Create(XYZ center, double radiusX, double radiusY, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
        {
            return Ellipse.CreateCurve(center, radiusX, radiusY, xAxis, yAxis, startParameter, endParameter);
        }
    }
}
