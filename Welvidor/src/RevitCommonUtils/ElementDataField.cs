/*
 * Numbers eight element data fields 0 to 7; these values don't line up with the similar names in
 * MagiProductProperty, which adds PartTypeId.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum ElementDataField
    {
        MagiAdditionalSymbolId = 0,
        MagiFlags = 1,
        MagiProductFamilyId = 2,
        MagiQpd = 3,
        Magi2DSymbolFile = 4,
        MagiSymbolId = 5,
        MagiXML = 6,
        MagiLinkedSizesXML = 7
    }
}
