/*
 * Translates part classes between three forms (text names, integer ids and short CID strings) and
 * fetches product data for a single key through the list-based overload. Name-to-id and
 * CID-to-name throw InvalidOperationException for anything unmatched, while id-to-CID falls back
 * to an empty string. The three tables cover different sets: only eleven CIDs map back to names,
 * and some ids produced from names have no CID at all. A full round trip from id to CID to name
 * and back to id works only for those eleven; for example, 308 gives "HXD", then
 * "hOtherDeviceType", then 308 again.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welvidor.RevitCommonUtils
{
    public unsafe partial class QpdUtils
    {
        /// <summary>
        /// The return is marshalled as a one-byte boolean for native callers. The method wraps the
        /// single key in a one-element list and passes qbData by ref, so whatever the list overload
        /// writes into it reaches the caller. pk is not null-checked here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool getProductQbData(CQbase* qb, string ddqFileName, CQbProductKey pk, short qmodelMaxVersionId, ref CQbDataConverter qbData)
	    {
		    // A new list is built on every call, so nothing is shared between calls.
		    List<CQbProductKey> keys = new List<CQbProductKey>();
		    keys.Add(pk);
		    // The cast makes the call go to the overload that takes a key list. Only a return
		    // value of exactly 1 counts as success, so 0 or any larger value gives false.
		    return (1 == getProductQbData(qb, ddqFileName, (IList<CQbProductKey>)keys, qmodelMaxVersionId, ref qbData));
	    }

        /// <summary>
        /// Matching uses string ==, which is exact and case-sensitive, so "dsupplytype" or a name
        /// with spaces around it is not found. Null matches no branch and ends in the exception.
        /// The ids follow the name prefix: d names map into the 200s, e names into the 500s, t
        /// names into the 600s and s names into the 350s. A few names break that pattern, such as
        /// "hGasValveType" giving 1300 and "VenturiValveType" giving 1303. For example, "hPumpType"
        /// walks the chain until its own branch and returns 319.
        /// </summary>
        public static int partClassNameToId(string partClassName)
        {
            // Every name in the chain is distinct, so the order of the branches does not change
            // any result. It only decides how many comparisons a name near the end costs.
            if ("dSupplyType" == partClassName)
                return 201;
            else if ("dExtractType" == partClassName)
                return 202;
            else if ("dOutdoorType" == partClassName)
                return 207;
            else if ("dExhaustType" == partClassName)
                return 208;
            else if ("dFireDamperType" == partClassName)
                return 204;
            else if ("dFlowDamperType" == partClassName)
                return 203;
            else if ("dOtherComponentType" == partClassName)
                return 206;
            else if ("dSilencerType" == partClassName)
                return 205;
            else if ("CoolingBeamType" == partClassName)
                return 401;
            else if ("dOtherPartType" == partClassName)
                return 209;
            else if ("dFanType" == partClassName)
                return 210;
            else if ("FancoilUnitType" == partClassName)
                return 402;
            else if ("hRadiatorType" == partClassName)
                return 301;
            else if ("hOtherComponentType" == partClassName)
                return 307;
            else if ("hOtherValveType" == partClassName)
                return 306;
            else if ("hRadiatorValveType" == partClassName)
                return 303;
            else if ("hStopValveType" == partClassName)
                return 305;
            else if ("hZoneValveType" == partClassName)
                return 304;
            else if ("h3PortValveType" == partClassName)
                return 320;
            else if ("VenturiValveType" == partClassName)
                return 1303;
            else if ("hOtherDeviceType" == partClassName)
                return 308;
            else if ("hManifoldType" == partClassName)
                return 318;
            else if ("hRadiatorCoupling" == partClassName)
                return 1302;
            else if ("hGasDevice" == partClassName)
                return 421;
            else if ("hGasComponent" == partClassName)
                return 422;
            else if ("hGasValveType" == partClassName)
                return 1300;
            else if ("hPumpType" == partClassName)
                return 319;
            else if ("hSubstationType" == partClassName)
                return 317;
            else if ("hShuntStationType" == partClassName)
                return 330;
            else if ("wRadiatorType" == partClassName)
                return 302;
            else if ("wSprinklerType" == partClassName)
                return 310;
            else if ("wWaterDeviceType" == partClassName)
                return 309;
            else if ("WaterMixingValveType" == partClassName)
                return 1301;
            else if ("eLuminaireType" == partClassName)
                return 504;
            else if ("eBoxType" == partClassName)
                return 501;
            else if ("BackBoxType" == partClassName)
                return 510;
            else if ("eSocketType" == partClassName)
                return 502;
            else if ("eSwitchType" == partClassName)
                return 503;
            else if ("eHeaterType" == partClassName)
                return 505;
            else if ("eEquipmentType" == partClassName)
                return 506;
            else if ("eOtherType" == partClassName)
                return 507;
            else if ("eSwitchboardType" == partClassName)
                return 508;
            else if ("tMainUnitType" == partClassName)
                return 601;
            else if ("tSubUnitType" == partClassName)
                return 602;
            else if ("tSocketType" == partClassName)
                return 603;
            else if ("tTeleDataType" == partClassName)
                return 604;
            else if ("tAudioVideoType" == partClassName)
                return 605;
            else if ("tSignalType" == partClassName)
                return 606;
            else if ("tFireType" == partClassName)
                return 607;
            else if ("tSecurityType" == partClassName)
                return 608;
            else if ("tOtherType" == partClassName)
                return 609;
            else if ("tSubstationType" == partClassName)
                return 650;
            else if ("tControllerType" == partClassName)
                return 651;
            else if ("tProbeType" == partClassName)
                return 652;
            else if ("tActuatorType" == partClassName)
                return 653;
            else if ("tAutomationType" == partClassName)
                return 654;
            else if ("sSewerDeviceType" == partClassName)
                return 351;
            else if ("sOtherSewerDeviceType" == partClassName)
                return 353;
            else if ("sOtherComponentType" == partClassName)
                return 352;
            else if ("OtherPartType" == partClassName)
                return 750;
            else if ("SupportAndHanger" == partClassName)
                return 751;
            else if ("FireSealType" == partClassName)
                return 753;
            else if ("AccessoriesType" == partClassName)
                return 754;
            else
                throw new System.InvalidOperationException("Part class mapping not found");
        }
        
        /// <summary>
        /// Returns true only for ids 650 through 654, which partClassNameToId assigns to
        /// tSubstationType, tControllerType, tProbeType, tActuatorType and tAutomationType. Any
        /// other value, including the -1 that CQbProductKey's default constructor sets, gives
        /// false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isBuildingAutomationClass(int partClassId)
        {
            // The five cases share a single return through fall-through on empty labels. To add an
            // id to the group, add one more case label.
            switch (partClassId)
            {
                case 650:
                case 651:
                case 652:
                case 653:
                case 654:
                {
                    return true;
                }
            }
            // This is reached for every id outside 650 to 654, negative values and zero included.
            return false;
        }

        /// <summary>
        /// This only covers eleven codes, all of which partClassIDToCID produces. Other CIDs that
        /// partClassIDToCID does return, such as "CFC" for 402 or "HPU" for 319, throw here.
        /// Comparison is exact and case-sensitive, and a null argument falls through to the
        /// exception.
        /// </summary>
        public static string partClassCIDToName(string partClassCID)
        {
            // For example, "AFA" skips the first eight tests and returns "dFanType", which
            // partClassNameToId turns back into 210.
            if (partClassCID == "ASD")
                return "dSupplyType";
            else if (partClassCID == "AED")
                return "dExtractType";
            else if (partClassCID == "AOD")
                return "dOutdoorType";
            else if (partClassCID == "AEX")
                return "dExhaustType";
            else if (partClassCID == "AXF")
                return "dFireDamperType";
            else if (partClassCID == "AFD")
                return "dFlowDamperType";
            else if (partClassCID == "AXS")
                return "dSilencerType";
            else if (partClassCID == "AXW")
                return "dOtherComponentType";
            else if (partClassCID == "AFA")
                return "dFanType";
            else if (partClassCID == "CCB")
                return "CoolingBeamType";
            else if (partClassCID == "HXD")
                return "hOtherDeviceType";
            else
                throw new System.InvalidOperationException("Part class mapping not found");
        }

        /// <summary>
        /// This never throws. An id with no case keeps the empty-string default, so callers must
        /// test for "" rather than catch. Most results are three letters, but electrical and
        /// telecom ids give numeric-looking strings, such as 504 giving "110".
        /// </summary>
        public static string partClassIDToCID(int partClassid)
        {
            string CID = null;
            // The empty string is what any unlisted id returns. That includes 209, 508, 750, 753
            // and 754, even though partClassNameToId produces those ids.
            CID = "";
            switch (partClassid)
            {
                // The cases are not in numeric order. Each one sets CID and breaks, so no case
                // falls through into the next.
                case 201:
                {
                    CID = "ASD";
                    break;
                }
                case 202:
                {
                    CID = "AED";
                    break;
                }
                case 207:
                {
                    CID = "AOD";
                    break;
                }
                case 208:
                {
                    CID = "AEX";
                    break;
                }
                case 204:
                {
                    CID = "AXF";
                    break;
                }
                case 203:
                {
                    CID = "AFD";
                    break;
                }
                case 205:
                {
                    CID = "AXS";
                    break;
                }
                case 206:
                {
                    CID = "AXW";
                    break;
                }
                case 210:
                {
                    CID = "AFA";
                    break;
                }
                case 401:
                {
                    CID = "CCB";
                    break;
                }
                // 402 maps to "CFC", which partClassCIDToName does not accept, so converting this
                // result back to a name throws.
                case 402:
                {
                    CID = "CFC";
                    break;
                }
                case 301:
                {
                    CID = "HHR";
                    break;
                }
                case 307:
                {
                    CID = "HHW";
                    break;
                }
                case 306:
                {
                    // The underscore is part of the code, so the result is still three characters.
                    CID = "HV_";
                    break;
                }
                case 303:
                {
                    CID = "HVR";
                    break;
                }
                case 305:
                {
                    CID = "HVS";
                    break;
                }
                case 304:
                {
                    CID = "HVZ";
                    break;
                }
                case 320:
                {
                    CID = "H3V";
                    break;
                }
                // 308 to "HXD" is the only heating id here whose CID partClassCIDToName maps back
                // to a name.
                case 308:
                {
                    CID = "HXD";
                    break;
                }
                case 421:
                {
                    CID = "HGS";
                    break;
                }
                case 422:
                {
                    CID = "HGC";
                    break;
                }
                case 1300:
                {
                    CID = "HGV";
                    break;
                }
                case 319:
                {
                    CID = "HPU";
                    break;
                }
                case 318:
                {
                    CID = "HMF";
                    break;
                }
                case 317:
                {
                    CID = "HSS";
                    break;
                }
                case 330:
                {
                    CID = "HSU";
                    break;
                }
                case 302:
                {
                    CID = "WRD";
                    break;
                }
                case 309:
                {
                    CID = "WWD";
                    break;
                }
                case 351:
                {
                    CID = "SFW";
                    break;
                }
                case 352:
                {
                    CID = "SXW";
                    break;
                }
                case 353:
                {
                    CID = "SOW";
                    break;
                }
                case 310:
                {
                    CID = "WSP";
                    break;
                }
                // From here the 500 range maps to numeric strings: 504 to "110", 502 to "120", 503
                // to "130", 501 to "140", 510 to "195".
                case 504:
                {
                    CID = "110";
                    break;
                }
                case 502:
                {
                    CID = "120";
                    break;
                }
                case 503:
                {
                    CID = "130";
                    break;
                }
                case 501:
                {
                    CID = "140";
                    break;
                }
                case 510:
                {
                    CID = "195";
                    break;
                }
                case 505:
                {
                    CID = "150";
                    break;
                }
                case 506:
                {
                    CID = "160";
                    break;
                }
                case 507:
                {
                    CID = "190";
                    break;
                }
                // Telecom ids 601 to 609 map to strings in the 300s, not in id order; for example,
                // 603 gives "320" and 602 gives "340".
                case 601:
                {
                    CID = "305";
                    break;
                }
                case 602:
                {
                    CID = "340";
                    break;
                }
                case 603:
                {
                    CID = "320";
                    break;
                }
                case 604:
                {
                    CID = "360";
                    break;
                }
                case 605:
                {
                    CID = "355";
                    break;
                }
                case 606:
                {
                    CID = "330";
                    break;
                }
                case 607:
                {
                    CID = "365";
                    break;
                }
                case 608:
                {
                    CID = "350";
                    break;
                }
                case 609:
                {
                    CID = "390";
                    break;
                }
                // These five ids are the ones isBuildingAutomationClass accepts. 654 maps to
                // "370", below the "371" to "374" given to 650 through 653.
                case 650:
                {
                    CID = "371";
                    break;
                }
                case 651:
                {
                    CID = "372";
                    break;
                }
                case 652:
                {
                    CID = "373";
                    break;
                }
                case 653:
                {
                    CID = "374";
                    break;
                }
                case 654:
                {
                    CID = "370";
                    break;
                }
                // 751 has a code, but 750, 753 and 754 from the same name group return the empty
                // default.
                case 751:
                {
                    CID = "SAH";
                    break;
                }
                case 1301:
                {
                    CID = "WMV";
                    break;
                }
                case 1302:
                {
                    CID = "HRC";
                    break;
                }
                case 1303:
                {
                    CID = "VVT";
                    break;
                }
            }
            // Either one of the codes above or the empty string, never null, since the initial
            // null is replaced before the switch.
            return CID;
        }
    }
}
