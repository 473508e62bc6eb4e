/*
 * An assembly-internal enum numbering eleven product properties 0 to 10; its values don't match
 * ElementDataField's for similar names.
 */
using System;

namespace Welvidor.RevitCommonUtils
{
    enum MagiProductProperty
    {
        AdditionalSymbolId = 0,
        Flags = 1,
        PartTypeId = 2,
        ProductFamilyId = 3,
        Qpd = 4,
        SymbolFile = 5,
        SymbolId = 6,
        XML = 7,
        AttachmentsXML = 8,
        LinkedSizesXML = 9,
        DatasetHeaderRecordData = 10
    }
}
