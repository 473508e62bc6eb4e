/*
 * Carries a ParamHandlingStatus code together with its own message text. Message is overridden to
 * return the stored text, because the base Exception is built without a message. The constructor
 * calls message.Clone(), so a null message throws NullReferenceException there instead of creating
 * the exception.
 */
using System;

namespace Welvidor.RevitCommonUtils
{
    public class EParamHandlingException : Exception
    {
        private ParamHandlingStatus m_errorCode;
        private string m_message;

        public EParamHandlingException(ParamHandlingStatus errorCode, string message)
        {
            this.m_errorCode = errorCode;
            this.m_message = (string)message.Clone();
            GC.KeepAlive(this);
        }

        public ParamHandlingStatus errorCode
        {
            get
            {
                ParamHandlingStatus rv = this.m_errorCode;
                return rv;
            }
        }

        public override String Message
        {
            get
            {
                string rv = this.m_message;
                return rv;
            }
        }
    } // class EParamHandlingException
} // namespace Welvidor.RevitCommonUtils
