/*
 * Result codes for parameter handling: Success is 0, and each failure, from unknown errors to
 * shared-parameter file problems, has its own value from 1 to 10.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum ParamHandlingStatus
    {
        Success = 0,
        UnknownError = 1,
        SharedParamFileNotFound = 2,
        DuplicateSharedParam = 3,
        InvalidCharacter = 4,
        RegistryError = 5,
        InternalDefinitionFileInvalid = 6,
        InternalDefinitionNotFound = 7,
        SharedParamNotInFile = 8,
        SharedParamFileInvalid = 9,
        SharedParamFileEmpty = 10
    }
    }
