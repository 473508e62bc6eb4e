/*
 * None, 0, means no failure; DuplicateName gets the implicit value 1.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum ParameterAdditionFailure
    {
        None = 0, //ADDDED
        DuplicateName
    }
}
