using System;
using System.Collections.Generic;
using System.Text;

namespace Welvidor.RevitCommonUtils
{
    public unsafe partial class QpdUtils
    {
        /// <summary>
        /// Opens the product database file qpdPath (the stand-in's own XML product file) with its
        /// dictionary ddqFileName into *qb (allocated by the caller); isReadOnly opens it without writing back.
        /// False when either file cannot be read or the database does not match its dictionary (traced by the
        /// caller).
        /// </summary>
        public static bool openQb(CQbase* qb, string ddqFileName, string qpdPath, bool isReadOnly)
        {
            return NativeMethods.QB_open(qb, ddqFileName, qpdPath, isReadOnly);
        }

        /// <summary>
        /// Reads the data of the products keyed by keys (product id, part class) from qb into qbData: the
        /// bytes of a product database (the stand-in's QPD file form) holding those products, with the Q-models
        /// up to qmodelMaxVersionId. A key whose product is missing or of another part class is skipped. The
        /// number of products found; qbData is kept when none is.
        /// </summary>
        public static int getProductQbData(CQbase* qb, string ddqFileName, IList<CQbProductKey> keys, short qmodelMaxVersionId, ref CQbDataConverter qbData)
        {
            List<string> found = new List<string>();
            foreach (CQbProductKey key in keys)
            {
                CQbProduct* product = NativeMethods.QB_getProduct(qb, key.id);
                if (product != null && productPartClassId(product) == key.partClassId)
                {
                    found.Add(key.id);
                }
                NativeXml.Free(product);
            }
            if (found.Count > 0)
            {
                qbData = new CQbDataConverter(Encoding.UTF8.GetBytes(NativeMethods.QB_writeProducts(qb, found, qmodelMaxVersionId)));
            }
            return found.Count;
        }

        /// <summary>
        /// The part class number of a product record; -1 when its class name is not a known part class.
        /// </summary>
        internal static int productPartClassId(CQbProduct* product)
        {
            try
            {
                return partClassNameToId(new string(product->partClass));
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }
    }
}
