/*
 * Numbers imported content kinds from 1, so the default value zero matches no member.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum ImportedContentType
    {
        MainSymbol = 1,
        AdditionalSymbol = 2,
        ElectricalOperationArea = 3,
        SprinklerOperationArea = 4                    
    }
}
