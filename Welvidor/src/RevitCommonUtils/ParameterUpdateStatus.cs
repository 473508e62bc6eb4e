namespace Welvidor.RevitCommonUtils
{
    public enum ParameterUpdateStatus
    {
        Success = 0, // 0 - no error
        /// <summary>
        /// Members without explicit values count on from 0: UnknownError 1, IsReadOnly 2,
        /// ValueCannotVaryBetweenGroups 3. Inserting a member shifts the values after it.
        /// </summary>
        UnknownError,
        IsReadOnly,
        ValueCannotVaryBetweenGroups // Value cannot vary between different groups/nested families.
    }
}
