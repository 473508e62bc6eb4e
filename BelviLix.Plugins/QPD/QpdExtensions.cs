using System.Linq;
using System.Text;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// Product class ids. The models give a class as three ASCII letters packed in a number, the first letter in the
    /// low byte (0x444541 = "AED"); the product database numbers its part classes (202 = "AED" = dExtractType).
    /// </summary>
    public static partial class QpdExtensions
    {
        /// <summary>The three letters of a class id.</summary>
        public static string ToClassCid(this uint classId)
        {
            var letters = new StringBuilder();
            for (uint id = classId; id != 0; id >>= 8)
                letters.Append((char)(id & 0xFF));
            return letters.ToString();
        }

        /// <summary>The product database's number of the part class; 0 when it has none.</summary>
        public static int ToQpdSrvClassId(this uint classId)
        {
            string cid = classId.ToClassCid();
            return Enumerable.Range(1, 999).FirstOrDefault(id => QpdUtils.partClassIDToCID(id) == cid);
        }

        /// <summary>The class id (letters packed in a number) of a product database part class number.</summary>
        public static uint ToQpdDictionaryClassId(this int partClassId)
        {
            string cid = QpdUtils.partClassIDToCID(partClassId);
            uint classId = 0;
            for (int i = cid.Length - 1; i >= 0; i--)
                classId = (classId << 8) | cid[i];
            return classId;
        }
    }
}
