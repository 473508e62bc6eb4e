using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyBuilderStatic
    {
        /// <summary>
        /// Releases what the static builder holds: the converter of the product's geometry model and the
        /// generic template document it opened (closed without saving).
        /// </summary>
        private void cleanup()
        {
            if (m_gmModelToRfa != null)
            {
                m_gmModelToRfa.Dispose();
                m_gmModelToRfa = null;
            }
            if (m_genericDocument != null)
            {
                m_genericDocument.Close(false);
                m_genericDocument = null;
            }
        }

        /// <summary>
        /// Adds the current product family (m_currentProductFamily) as a type: on the first type a new
        /// family document is made from the product's template (familyTemplate under m_templateFolder), its
        /// static geometry model (gmModel) is built in it by GmModelToRfa.createGeometry with the connectors of
        /// GmModelToRfa.ConList, the 2D symbol is added (add2DSymbol); every type gets its family type and
        /// parameter values (setFamilyTypeParameters); the family is saved, loaded into the project with
        /// projDocTr open, and m_currentType is set to the new FamilySymbol. False on failure (traced).
        /// </summary>
        public override bool addType(Transaction projDocTr)
        {
            throw new NotImplementedException("phase B: build a static product type and load it");
        }

        /// <summary>
        /// Runs the product family's own steps after the family is built (linkConnectors, connector
        /// parameters, runPostRFACreationOperations) on m_familyDocument. False when one fails.
        /// </summary>
        protected override bool runPostHandlings()
        {
            throw new NotImplementedException("phase B: run the product family's post steps");
        }
    }

    public partial class CFamilyBuilderDXF
    {
        /// <summary>
        /// The DXF builder holds nothing of its own.
        /// </summary>
        private void cleanup()
        {
        }
    }
}
