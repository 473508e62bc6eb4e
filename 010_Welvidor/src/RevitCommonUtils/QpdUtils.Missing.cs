using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    public unsafe partial class QpdUtils
    {
        /// <summary>
        /// Phase B: opens the product database file qpdPath (the stand-in's own XML product file) with its
        /// dictionary ddqFileName into *qb (allocated by the caller); isReadOnly opens it without writing back.
        /// False when either file cannot be read (traced by the caller).
        /// </summary>
        public static bool openQb(CQbase* qb, string ddqFileName, string qpdPath, bool isReadOnly)
        {
            throw new NotImplementedException("phase B: open the product database file");
        }

        /// <summary>
        /// Phase B: reads the data of the products keyed by keys (product id, variant) from qb into qbData
        /// (hex of the product records, CQbDataConverter), using Q-models up to qmodelMaxVersionId. The
        /// number of products found.
        /// </summary>
        public static int getProductQbData(CQbase* qb, string ddqFileName, IList<CQbProductKey> keys, short qmodelMaxVersionId, ref CQbDataConverter qbData)
        {
            throw new NotImplementedException("phase B: read product records from the product database");
        }
    }
}
