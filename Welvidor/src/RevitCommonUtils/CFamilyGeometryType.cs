/*
 * Enum giving fixed integer codes for three family geometry kinds.
 */
namespace Welvidor.RevitCommonUtils
{
	public enum CFamilyGeometryType
	{
   	     Static = 1,
	     Parametric = 2,
	     Parametric2018 = 3
	}
}
