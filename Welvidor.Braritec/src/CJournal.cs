/*
 * Builds one Revit journal entry from a fixed plugin name and version, an optional exception and
 * an optional comment, then writes it through the application.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics;

namespace Welvidor.Braritec
{
    public class CJournal
    {
        public static void WriteToJournal(Autodesk.Revit.ApplicationServices.Application app, Exception e, string comment)
        {
            string msg = String.Format("{0}{1} {2}", "\n\r","Braritec BelviLix Cloud Plugin for Revit", "2026.6.1");
            // Exception type, message and stack trace are added only when an exception is given.
            if(e != null)
                msg = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}", msg,
                    Environment.NewLine, "exception:", Environment.NewLine,
                    e.GetType().Namespace, "::", e.GetType().Name, Environment.NewLine,
                    e.Message, Environment.NewLine,
                    e.StackTrace);
            // Whitespace-only comments are dropped, so the entry may hold just the header line.
            if (!String.IsNullOrWhiteSpace(comment))
                msg = String.Format("{0}{1}{2}{3}{4}", msg,
                    Environment.NewLine, "message:", Environment.NewLine,
                    comment);

            app.WriteJournalComment(msg, true);
        }

    }
}
