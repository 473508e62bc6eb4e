using System;
using System.Collections; // ArrayList
using System.Collections.Generic; // List<T>
// Revit
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// BelviLix
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;


namespace Welvidor.RevitCommonUtils
{
    public partial class CAhuFamilyCreator : CAhuFamilyCreatorBase, IDisposable
    {
        #region Private Members
        // Xml data file
        private string m_xmlFilePath;

        // Xml parser
        private CXmlParser m_xmlParser;

        #endregion

        /*! @brief Function to convert the dimensions from units to a dimension definition as a string that ahu families can use.
        *   Format: 123,418,0
        */
        public static string convertDimensionsToString(double dimension1, double dimension2)
        {
            // Gives two dimensions followed by a zero third part. For 500 and 300 the result is
            // "500,300,0", assuming DoubleToString writes whole numbers without decimals.
            String str;

            str = StaticUtils.DoubleToString(dimension1) + ",";
            str += StaticUtils.DoubleToString(dimension2);

            str += ",0";

            return str;
        }

        #region IDisposable implementation

        /// <summary>
        /// Releases only on an explicit Dispose. There is no finalizer in this part, so false does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
