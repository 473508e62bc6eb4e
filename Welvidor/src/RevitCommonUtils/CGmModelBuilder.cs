/*
 * Maps connection point ids to connector categories and to numeric system type codes, sets the
 * detail mode of native Q models, and wraps a CQbase pointer for building GM models. The two id
 * mappings use the same range table and must be edited together. setDetailMode reads load type
 * bits from the model, writes a detail mode and two semi-show values through NativeMethods, and
 * returns false for the combinations traced at its branches. The buildGmModel overloads forward to
 * one another, filling in the active window and default arguments.
 */
using System;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CGmModelBuilder : System.IDisposable
    {
        /// <summary>
        /// The constructor stores the caller's pointer as given, without a null check.
        /// </summary>
        private unsafe CQbase* m_qb;

        public unsafe CGmModelBuilder(CQbase* m_qb)
        {
            this.m_qb = m_qb;
        }

        private void cleanNativeQm()
        {
        }

        /// <summary>
        /// Forwards to the overload that takes one more bool argument, passing false, and returns
        /// its result unchanged.
        /// </summary>
        public unsafe bool buildGmModel(
            HWND__* hwndOwner,
            CQpd.partClassId pcId,
            char* productId,
            sbyte* paramValues,
            CGmModel* gm,
            bool catMode)
        {
            bool resultOfOperation = buildGmModel(hwndOwner, pcId, productId, paramValues, gm, catMode, false);
            return resultOfOperation;
        }

        /// <summary>
        /// Short form: the owner is the window returned by NativeMethods.GetActiveWindow at call
        /// time, and paramValues is null.
        /// </summary>
        public unsafe bool buildGmModel(CQpd.partClassId pcId, char* productId, CGmModel* gm, bool catMode)
        {
            bool resultOfOperation = false;
            bool boolResult = false;
            boolResult = this.buildGmModel(NativeMethods.GetActiveWindow(), pcId, productId, null, gm, catMode);
            // GC.KeepAlive keeps this instance reachable until the native call above has returned,
            // so it cannot be collected mid-call.
            GC.KeepAlive(this);
            resultOfOperation = boolResult;
            return resultOfOperation;
        }

        /// <summary>
        /// Groups ids by hundreds: 2xx ducts, 3xx heating and cooling pipes, 4xx water and
        /// sprinkler, 5xx gas, 6xx sewer and 7xx cable. Ids below 201, gaps such as 210–220,
        /// 260–300, 400–420 and 620–700, boundary values such as 320 or 500, and ids above 719 all
        /// fall through to unknown. Example: 345 gives pipeSupplyCooling and 250 gives unknown.
        /// </summary>
        public static connectionPointType connectionPointIdToType(int connectionPointId)
        {
            connectionPointType resultOfOperation = default(connectionPointType);
            if (connectionPointId >= 201 && connectionPointId <= 209)
            {
                resultOfOperation = connectionPointType.ductUndefined;
            }
            else if (connectionPointId >= 221 && connectionPointId <= 229)
            {
                resultOfOperation = connectionPointType.ductSupply;
            }
            else if (connectionPointId >= 231 && connectionPointId <= 239)
            {
                resultOfOperation = connectionPointType.ductOutdoor;
            }
            else if (connectionPointId >= 241 && connectionPointId <= 249)
            {
                resultOfOperation = connectionPointType.ductExtract;
            }
            else if (connectionPointId >= 251 && connectionPointId <= 259)
            {
                resultOfOperation = connectionPointType.ductExhaust;
            }
            else if (connectionPointId >= 301 && connectionPointId <= 319)
            {
                // The pipeUndefined range is 301–319, twice as wide as the other pipe ranges, so
                // 315 still maps here.
                resultOfOperation = connectionPointType.pipeUndefined;
            }
            else if (connectionPointId >= 321 && connectionPointId <= 329)
            {
                resultOfOperation = connectionPointType.pipeSupply;
            }
            else if (connectionPointId >= 331 && connectionPointId <= 339)
            {
                resultOfOperation = connectionPointType.pipeSupplyHeating;
            }
            else if (connectionPointId >= 341 && connectionPointId <= 349)
            {
                resultOfOperation = connectionPointType.pipeSupplyCooling;
            }
            else if (connectionPointId >= 351 && connectionPointId <= 359)
            {
                resultOfOperation = connectionPointType.pipeReturn;
            }
            else if (connectionPointId >= 361 && connectionPointId <= 369)
            {
                resultOfOperation = connectionPointType.pipeReturnHeating;
            }
            else if (connectionPointId >= 371 && connectionPointId <= 379)
            {
                resultOfOperation = connectionPointType.pipeReturnCooling;
            }
            else if (connectionPointId >= 381 && connectionPointId <= 389)
            {
                resultOfOperation = connectionPointType.pipeHeating;
            }
            else if (connectionPointId >= 391 && connectionPointId <= 399)
            {
                resultOfOperation = connectionPointType.pipeCooling;
            }
            else if (connectionPointId >= 421 && connectionPointId <= 439)
            {
                // Each water range is about 20 ids wide: 421–439 cold, 441–459 hot, 461–479
                // circulation and 481–499 sprinkler.
                resultOfOperation = connectionPointType.waterCold;
            }
            else if (connectionPointId >= 441 && connectionPointId <= 459)
            {
                resultOfOperation = connectionPointType.waterHot;
            }
            else if (connectionPointId >= 461 && connectionPointId <= 479)
            {
                resultOfOperation = connectionPointType.waterCirculation;
            }
            else if (connectionPointId >= 481 && connectionPointId <= 499)
            {
                resultOfOperation = connectionPointType.sprinkler;
            }
            else if (connectionPointId >= 501 && connectionPointId <= 599)
            {
                // Gas takes the whole 501–599 block.
                resultOfOperation = connectionPointType.gas;
            }
            else if (connectionPointId >= 601 && connectionPointId <= 619)
            {
                resultOfOperation = connectionPointType.sewer;
            }
            else if (connectionPointId >= 701 && connectionPointId <= 719)
            {
                resultOfOperation = connectionPointType.cable;
            }
            else
            {
                resultOfOperation = connectionPointType.unknown;
            }
            return resultOfOperation;
        }

        /// <summary>
        /// Uses the same range table as connectionPointIdToType but returns an integer code for
        /// each range, or 0 when no range matches. The codes do not follow range order: supply 11,
        /// return 12, supply cooling 13, supply heating 14, return cooling 15, return heating 16.
        /// Example: 345 gives 13 and 315 gives 10.
        /// </summary>
        public static int connectionPointIdToSystemTypeQpd(int connectionPointId)
        {
            int resultOfOperation = 0;
            if (connectionPointId >= 201 && connectionPointId <= 209)
            {
                resultOfOperation = 50;
            }
            else if (connectionPointId >= 221 && connectionPointId <= 229)
            {
                resultOfOperation = 51;
            }
            else if (connectionPointId >= 231 && connectionPointId <= 239)
            {
                resultOfOperation = 53;
            }
            else if (connectionPointId >= 241 && connectionPointId <= 249)
            {
                resultOfOperation = 52;
            }
            else if (connectionPointId >= 251 && connectionPointId <= 259)
            {
                resultOfOperation = 54;
            }
            else if (connectionPointId >= 301 && connectionPointId <= 319)
            {
                resultOfOperation = 10;
            }
            else if (connectionPointId >= 321 && connectionPointId <= 329)
            {
                resultOfOperation = 11;
            }
            else if (connectionPointId >= 331 && connectionPointId <= 339)
            {
                resultOfOperation = 14;
            }
            else if (connectionPointId >= 341 && connectionPointId <= 349)
            {
                resultOfOperation = 13;
            }
            else if (connectionPointId >= 351 && connectionPointId <= 359)
            {
                resultOfOperation = 12;
            }
            else if (connectionPointId >= 361 && connectionPointId <= 369)
            {
                resultOfOperation = 16;
            }
            else if (connectionPointId >= 371 && connectionPointId <= 379)
            {
                resultOfOperation = 15;
            }
            else if (connectionPointId >= 381 && connectionPointId <= 389)
            {
                // Both 381–389 and 391–399 return 10, the same code as 301–319, so this code alone
                // does not tell these pipe kinds apart.
                resultOfOperation = 10;
            }
            else if (connectionPointId >= 391 && connectionPointId <= 399)
            {
                resultOfOperation = 10;
            }
            else if (connectionPointId >= 421 && connectionPointId <= 439)
            {
                resultOfOperation = 21;
            }
            else if (connectionPointId >= 441 && connectionPointId <= 459)
            {
                resultOfOperation = 22;
            }
            else if (connectionPointId >= 461 && connectionPointId <= 479)
            {
                resultOfOperation = 17;
            }
            else if (connectionPointId >= 481 && connectionPointId <= 499)
            {
                resultOfOperation = 31;
            }
            else if (connectionPointId >= 501 && connectionPointId <= 599)
            {
                resultOfOperation = 45;
            }
            else if (connectionPointId >= 601 && connectionPointId <= 619)
            {
                resultOfOperation = 40;
            }
            else if (connectionPointId >= 701 && connectionPointId <= 719)
            {
                resultOfOperation = 61;
            }
            else
            {
                resultOfOperation = 0;
            }
            return resultOfOperation;
        }

        public static unsafe bool setDetailMode(CQmodel* qm, bool catMode, bool forceCATConversion)
        {
            short detailModeSettings = 0;
            short semiShowPlus = 0;
            short semiShowMinus = 0;
            bool resultOfOperation = true;

            // The native load type is narrowed to short, and only its bits of value 2 and 1 are
            // tested below.
            short loadType = (short)NativeMethods.getQmodelLoadType(qm);

            // Bit 1 only matters on this branch when forceCATConversion is true. Example: loadType
            // 3 without forcing gives mode 2, not mode 1.
            if ((loadType & 2) != 0)
            {
                if (forceCATConversion)
                {
                    if ((loadType & 1) != 0)
                    {
                        // When forcing, bit 1 selects mode 1 with both semi-show values at 0 and
                        // keeps the true result.
                        detailModeSettings = 1;
                        semiShowPlus = 0;
                        semiShowMinus = 0;
                    }
                    else if (catMode)
                    {
                        // Forcing without bit 1 still writes the mode 2 values but makes the
                        // method return false. catMode only changes semiShowMinus: 1 here and 4 in
                        // the branch below.
                        resultOfOperation = false;
                        detailModeSettings = 2;
                        semiShowPlus = 4;
                        semiShowMinus = 1;
                    }
                    else
                    {
                        resultOfOperation = false;
                        detailModeSettings = 2;
                        semiShowPlus = 4;
                        semiShowMinus = 4;
                    }
                }
                else if (catMode)
                {
                    // Without forcing, bit 2 gives mode 2 with a true result. semiShowMinus is 1
                    // in catMode and 4 otherwise.
                    detailModeSettings = 2;
                    semiShowPlus = 4;
                    semiShowMinus = 1;
                }
                else
                {
                    detailModeSettings = 2;
                    semiShowPlus = 4;
                    semiShowMinus = 4;
                }
            }
            else if ((loadType & 1) != 0)
            {
                // Bit 1 without bit 2 gives mode 1 with zeros, whatever catMode or
                // forceCATConversion are.
                detailModeSettings = 1;
                semiShowPlus = 0;
                semiShowMinus = 0;
            }
            else
            {
                // With neither bit set, mode 2 with 4 and 4 is written and false is returned;
                // catMode has no effect here.
                resultOfOperation = false;
                detailModeSettings = 2;
                semiShowPlus = 4;
                semiShowMinus = 4;
            }
            // The chosen values are written to the model in every branch, including those that
            // return false.
            bool boolRes = NativeMethods.setQmodelDetailMode(qm, detailModeSettings, semiShowPlus, semiShowMinus);

            return resultOfOperation;
        }

        /// <summary>
        /// Same as the three-argument form with forcing off, so the result is false only when
        /// neither load type bit is set.
        /// </summary>
        public static unsafe bool setDetailMode(CQmodel* qm, bool catMode)
        {
            bool resultOfOperation = setDetailMode(qm, catMode, false);

            return resultOfOperation;
        }

        /// <summary>
        /// When A_0 is true this calls cleanNativeQm, whose body is empty. When A_0 is false it
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
            {
                cleanNativeQm();
            }
        }

        /// <summary>
        /// Runs the disposing path, then SuppressFinalize so the runtime skips finalization for
        /// this instance; GC.KeepAlive holds it reachable until the call ends.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
