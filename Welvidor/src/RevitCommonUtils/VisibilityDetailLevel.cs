/*
 * Detail-level visibility combinations, each stored as a fixed hexadecimal constant.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum VisibilityDetailLevel
    {
        Fine = 0x803E,
        FineMedium = 0xC03E,
        FineMediumCoarse = 0xE03E,
        MediumCoarsePlan = 0x600A,
    }
}
