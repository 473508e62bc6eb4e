/*
 * Pairs an integer id with a name as a simple mutable record for a shared parameter group. The
 * properties pass straight through to their fields, so id is 0 and name is null until assigned.
 */
namespace Welvidor.RevitCommonUtils
{
    public class CSharedParamGroup
    {
        private int m_id;
        private string m_name;

        public string name
        {
            get
            {
                string rv = this.m_name;
                return rv;
            }
            set
            {
                this.m_name = value;
            }
        }

        public int id
        {
            get
            {
                int rv = this.m_id;
                return rv;
            }
            set
            {
                this.m_id = value;
            }
        }
    } // class CSharedParamGroup
}
