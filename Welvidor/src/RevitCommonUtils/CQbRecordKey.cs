/*
 * Pairs a record id with a string class id; neither constructor checks its values, so null or
 * empty ids are accepted as given.
 */
namespace Welvidor.RevitCommonUtils
{
    public class CQbRecordKey
    {
        public CQbRecordKey(string id, string classId)
        {
            this.id = id;
            this.classId = classId;
        }

        public CQbRecordKey()
        {
            this.id = string.Empty;
            this.classId = string.Empty;
        }

        public string id { get; set; }
        public string classId { get; set; }
    }
}
