/*
 * Kinds of element that can hold product data, numbered 0 to 2.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum ProductDataHostType
    {
        Family = 0,
        FamilySymbol = 1,
        ElementType = 2
    }
}
