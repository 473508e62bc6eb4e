/*
 * Sends trace lines to native trace output at Error, Warning or Note level, with Note used when no
 * level is given. Each call skips a null text and asks the native side whether tracing is on
 * before formatting anything. It hands MTraceWrite an ANSI copy owned by a marshal_context, which
 * is freed when the using block ends, after the write has returned.
 */
using msclr.interop;

namespace Welvidor.RevitCommonUtils.Trace
{
    public static class MTrace
    {
        public static readonly MTraceLevel Error = MTraceLevel.Error;
        public static readonly MTraceLevel Warning = MTraceLevel.Warning;
        public static readonly MTraceLevel Note = MTraceLevel.Note;

        public static unsafe void WriteLine(MTraceLevel level, string format, params object[] args)
        {
            if (format == null)
            {
                return;
            }
            using (marshal_context context = new marshal_context())
            {
                if (!NativeMethods.__MTraceEnabledFunc())
                {
                    return;
                }
                // string.Format only runs once tracing is on, and it throws FormatException when
                // the placeholders do not match the arguments.
                NativeMethods.MTraceWrite((uint)level, context.marshal_as(string.Format(format, args)));
            }
        }

        public static unsafe void WriteLine(MTraceLevel level, string msg)
        {
            if (msg == null)
            {
                return;
            }
            using (marshal_context context = new marshal_context())
            {
                if (!NativeMethods.__MTraceEnabledFunc())
                {
                    return;
                }
                NativeMethods.MTraceWrite((uint)level, context.marshal_as(msg));
            }
        }

        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(Note, format, args);
        }

        public static void WriteLine(string msg)
        {
            WriteLine(Note, msg);
        }
    }
}
