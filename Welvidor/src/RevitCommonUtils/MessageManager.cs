/*
 * Shares one process-wide StringBuilder through a static property. Assigning through the setter
 * replaces it for every later reader.
 */
using System.Text;

namespace Welvidor.RevitCommonUtils
{
    public class MessageManager
    {
        private static StringBuilder m_messageBuff = new StringBuilder();

        public static StringBuilder MessageBuff
        {
            get { return m_messageBuff; }
            set { m_messageBuff = value; }
        }
    }
}
