/*
 * Numeric codes naming which typed value slot an attribute carries, starting at 1.
 */
namespace BelviLix.Plugins.McRevClient
{
    public enum AttributeDataTypeEnum
    {
        DataTypeString = 1,
        DataTypeShort = 2,
        DataTypeLong = 3,
        DataTypeFloat = 4,
        DataTypeDouble = 5,
        DataTypeByte = 6
    }
}
