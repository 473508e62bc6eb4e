/*
 * Values after NONE are distinct bits 1, 2, 4 and 8, so they can be combined bitwise.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum LODLevel
    {
        NONE = 0,
        LOD200 = 1,
        LOD300 = 2,
        LOD350 = 4,
        LOD400 = 8
    }
}
