using System;

namespace Welvidor.RevitCommonUtils
{
    public class CGeometryLevelForConversion
    {


        /// <summary>
        /// Only an exact match of the DropAllCatUserItems bits matters; any other flags combined
        /// with it still give 0, and a value without it gives 1.
        /// </summary>
        public static double getQmdCATValue(QmodelGeometryBuildFalg qGeometryLevelForConversion)
        {
            Double retValue = 0;
            if ((qGeometryLevelForConversion & QmodelGeometryBuildFalg.DropAllCatUserItems
                    ) == QmodelGeometryBuildFalg.DropAllCatUserItems)
            { // drop cat user flag setting
                retValue = 0;
            }
            else
            { // DO NOT  drop cat user flag setting
                retValue = 1;
            }
            return retValue;
        }


    }

}
