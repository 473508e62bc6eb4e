/*
 * Converts between millimetres and Revit feet, per value or per XYZ component, and exposes a fixed
 * pi value. mmTofeet rounds its input to two decimals before scaling, but feetTommXYZ does not
 * round, so millimetre digits past the second decimal are lost only on the way to feet.
 */
using System;
using Welvidor.RevitAPI.Geometry;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils.Utility
{
    class CUnit
    {
        private static double m_pi;
        public static double mmTofeet(double mm)
        {
            double tempDouble = 0;
            String _tempString = null;
            tempDouble = 0;
            // Formatting and parsing both use the current culture, so the round trip holds with
            // either decimal separator. Example: 0.254 becomes "0.25", then 0.25 ×
            // 0.00328083989501312 ≈ 0.00082 ft.
            _tempString = String.Format("{0:0.##}", mm);
            tempDouble = Convert.ToDouble(_tempString);
            tempDouble = tempDouble * 0.00328083989501312;
            return tempDouble;
        }

        public static XYZ mmTofeetXYZ(XYZ mmXYZ)
        {
            XYZ feetXYZ = null;
            double x = mmXYZ.X;
            double y = mmXYZ.Y;
            double z = mmXYZ.Z;
            feetXYZ = new XYZ(mmTofeet(x), mmTofeet(y), mmTofeet(z));
            return feetXYZ;
        }

        public static XYZ feetTommXYZ(XYZ feetXYZ)
        {
            XYZ mmXYZ = null;
            double x = feetXYZ.X;
            double y = feetXYZ.Y;
            double z = feetXYZ.Z;
            mmXYZ = new XYZ(x * 304.799999536704, y * 304.799999536704, z * 304.799999536704);
            return mmXYZ;
        }
        
        public static Double pi
        {
            get
            {
                m_pi = 3.14159265358979;
                return m_pi;
            }
        }

        
    }
}
