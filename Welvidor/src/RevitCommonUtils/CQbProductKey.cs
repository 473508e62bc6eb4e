/*
 * Holds a product key: a string id that the main constructor requires to be non-empty, and an
 * integer part class id, with -1 meaning unset.
 */
namespace Welvidor.RevitCommonUtils
{
    public class CQbProductKey
    {
        public CQbProductKey(string id, int pcId)
        {
            if (string.IsNullOrEmpty(id))
                throw new System.ArgumentNullException(nameof(id));
            this.id = id;
            partClassId = pcId;
        }

        public CQbProductKey()
        {
            id = string.Empty;
            partClassId = -1;
        }

        public string id { get; set; }
        public int partClassId { get; set; }
    }
}
