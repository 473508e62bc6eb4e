using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    public partial class CTypeCatalogCreator
    {
        /// <summary>
        /// Phase B: the type catalog parameters of one product family (a type): its product data
        /// (collectProductParameters, collectProductDataParameters), its Q-model's parameters accepted for
        /// all sizes (collectProductGeometryParameters with acceptedParams), its QPD materials
        /// (collectProductQpdMaterials) and its 2D symbol's parameters (collect2DSymbolParameters), by name;
        /// keeps their values in m_parameterValueSet.
        /// </summary>
        private unsafe SortedDictionary<string, CFamilyParamDef> collectOneType(CProductFamily productFamily, CWszArray* acceptedParams)
        {
            throw new NotImplementedException("phase B: the type catalog parameters of one type");
        }
    }
}
