using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CProductFamily
    {
        /// <summary>
        /// The Q-model build flags the family's geometry is converted with (set by initGeomBuildFlags, or from
        /// the CatalogueMode / RemoveInvisibleGeometry of a plug-in request).
        /// </summary>
        public QmodelGeometryBuildFalg qGeometryLevelForConversion
        {
            get { return m_qmodelGeometryFlag; }
            set { m_qmodelGeometryFlag = value; }
        }

        /// <summary>
        /// The factory every public overload ends in: reads the product productId of part class partClassId
        /// from the product database qb and makes the CProductFamily subclass of that part class (duct
        /// components, fans, AHUs, air terminals, radiators, pipe components and devices, pumps, shunts,
        /// manifolds, substations, water points and mixing valves, sewer items, gas devices, sprinklers,
        /// electrical items, distribution boxes, cooling beams, venturi valves; the plain CProductFamily for
        /// other classes). The family gets its product id, rfa (family) name, type (symbol) name, 2D symbol
        /// file name (twoDSymbolName, or the symbol models mcs2Dsymbol / mcsAdditional2Dsymbol, which stay the
        /// caller's), the size width × length (mm, 0 for the product's own), the rfa category and
        /// parameters, geometry type (familyGeometryType: static or parametric), host type, QPD version, its
        /// geometry model (m_gmModel) for static products, its connectors and connector info; then
        /// initFamilyParams, initBuiltInFamilyParams, initRfaParams and initGeomBuildFlags run. Null when the
        /// product is not in the database or its part class is not supported (traced).
        /// </summary>
        public static unsafe CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId, short width, short length, string familyName, string symbolName, string twoDSymbolName, CMcSymbolModel* mcs2Dsymbol, CMcSymbolModel* mcsAdditional2Dsymbol)
        {
            throw new NotImplementedException("phase B: make the product family of the part class from the product database");
        }

        /// <summary>
        /// Overrides Q-model parameter values of the product with those of qModelParams, the plug-in
        /// request's "name=value" list (separated by ';'), checked against the model's variables in qb; the
        /// values are used when the model is evaluated for the family's types. False when a name is not a
        /// model parameter or a value does not parse (traced).
        /// </summary>
        public unsafe bool overrideQModelParams(CQbase* qb, string qModelParams)
        {
            throw new NotImplementedException("phase B: override Q-model parameter values from the request");
        }

        /// <summary>
        /// Sets the values of the family type familyType in familyDocument from the product database qb: the
        /// product's data values (built-in family parameters, family parameters and shared parameters of its
        /// part class, as CParameterManager and CElementParameters write them), the connector data and, when
        /// typeCatalogDataSet is set, collects them there for the type catalog. False on failure (traced).
        /// </summary>
        public unsafe bool setFamilyTypeParameters(CQbase* qb, Document familyDocument, FamilyType familyType)
        {
            throw new NotImplementedException("phase B: set the family type's values from the product data");
        }

        /// <summary>
        /// The explicit Dispose: releases the imported content info and then what dtorCProductFamilyRaw
        /// releases.
        /// </summary>
        private void dtorCProductFamily()
        {
            if (importedContentInfoSet_ != null)
            {
                importedContentInfoSet_.Dispose();
                importedContentInfoSet_ = null;
            }
            dtorCProductFamilyRaw();
        }

        /// <summary>
        /// The finalizer path: releases the static geometry model the family holds. The 2D symbol models
        /// stay the caller's (families that own theirs release them, as CSubstationFamily does).
        /// </summary>
        private unsafe void dtorCProductFamilyRaw()
        {
            if (m_gmModel != null)
            {
                NativeMethods.MTGM_destroy(m_gmModel);
                m_gmModel = null;
            }
        }
    }

    public partial class CFanFamily
    {
        private void dtorCFanFamily()
        {
            dtorCFanFamilyRaw();
        }

        /// <summary>
        /// Releases the duct size the family holds (read for it from the product database).
        /// </summary>
        private unsafe void dtorCFanFamilyRaw()
        {
            if (m_ductSize != null)
            {
                NativeXml.Free(m_ductSize);
                m_ductSize = null;
            }
        }
    }

    public partial class CStdAhuFamily
    {
        private void dtorCStdAhuFamily()
        {
            dtorCStdAhuFamilyRaw();
        }

        private unsafe void dtorCStdAhuFamilyRaw()
        {
            if (m_ductSize != null)
            {
                NativeXml.Free(m_ductSize);
                m_ductSize = null;
            }
        }
    }

    public partial class CAirTerminalFamily
    {
        private void dtorCAirTerminalFamily()
        {
            dtorCAirTerminalFamilyRaw();
        }

        /// <summary>
        /// Releases the duct size and the air arrow symbol model the family holds.
        /// </summary>
        private unsafe void dtorCAirTerminalFamilyRaw()
        {
            if (m_ductSize != null)
            {
                NativeXml.Free(m_ductSize);
                m_ductSize = null;
            }
            if (m_airArrowSymbol != null)
            {
                NativeMethods.deleteSymbolModel(m_airArrowSymbol, 1);
                m_airArrowSymbol = null;
            }
        }
    }

    public partial class CDuctComponentFamily
    {
        private void dtorCDuctComponentFamily()
        {
            dtorCDuctComponentFamilyRaw();
        }

        private unsafe void dtorCDuctComponentFamilyRaw()
        {
            if (m_ductSize != null)
            {
                NativeXml.Free(m_ductSize);
                m_ductSize = null;
            }
            if (m_dimensions != null)
            {
                NativeXml.Free(m_dimensions);
                m_dimensions = null;
            }
        }
    }

    public partial class CRadiatorFamily
    {
        /// <summary>
        /// A radiator family holds nothing to release.
        /// </summary>
        private void dtorCRadiatorFamily()
        {
        }
    }
}
