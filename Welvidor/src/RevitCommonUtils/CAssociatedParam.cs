/*
 * Pairs a name with a parameterType value as a plain mutable record. Both properties read and
 * write their fields directly with no checks, so name stays null and type stays at its default
 * until assigned.
 */
namespace Welvidor.RevitCommonUtils
{
    public class CAssociatedParam
    {
        private parameterType m_type;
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

        public parameterType type
        {
            get
            {
                parameterType rv = this.m_type;
                return rv;
            }
            set
            {
                this.m_type = value;
            }
        }

    } // class CAssociatedParam
}
