/*
 * Enumerates subcategory definition methods; NONE is -1, and the others take spaced values 10 and
 * 20.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum CSubCategoryDefintionMethod
    {
        NONE = -1,

        BY_QMD_EXISTENCE_PARAM = 10,
        BY_PRODUCT = 20,
    }
}
