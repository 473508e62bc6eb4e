/*
 * Groups three connector switches, each false until a caller sets it.
 */
namespace Welvidor.RevitCommonUtils
{
    public class CFamilyCreateOptions
    {
        public bool connectorsOnDemandAdd;
        public bool connectorsHasPositionParams;
        public bool connectorsRotationCheck;

        public CFamilyCreateOptions()
        {
        }
    }
}
