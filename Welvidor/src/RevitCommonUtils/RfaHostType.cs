/*
 * Host types spaced by hundreds: LevelBased is 100 and FaceBased is 200.
 */
namespace Welvidor.RevitCommonUtils
{
    public enum RfaHostType
    {
        LevelBased = 100,
        FaceBased = 200
    }
}
