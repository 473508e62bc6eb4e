using System;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeComponentFamily
    {
        /// <summary>
        /// Reads the product's outer dimensions from the product database (zero when it has none).
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_dimensions = readProductItem<CQpdSize>(qb, true);
        }

        /// <summary>
        /// Adds to familyDocument the formulas that swap the supply and return connectors with the
        /// connection side parameter of the updated Q-model (radiator connection sets): each connector's
        /// system and flow direction follow the side chosen. False when the parameters are missing.
        /// </summary>
        protected unsafe bool setConnectorSwappingFormula(ref Autodesk.Revit.DB.Document familyDocument, CQmodel* updatedQmodel)
        {
            throw new NotImplementedException("phase B: formulas that swap supply and return connectors");
        }

        private void disposeManaged()
        {
            disposeUnmanaged();
        }

        /// <summary>
        /// Releases the product dimensions the family holds.
        /// </summary>
        private unsafe void disposeUnmanaged()
        {
            if (m_dimensions != null)
            {
                NativeXml.Free(m_dimensions);
                m_dimensions = null;
            }
        }
    }
}
