/*
 * Appends a plain-text block for each validated family to a log file: an RFA line, a Result line,
 * one line per message, then a blank line. Columns are left-aligned to fixed widths, so {0,-15}
 * pads "RFA:" to 15 characters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public class RFAValidationLog
    {
        private string m_path;
        public RFAValidationLog(String path)
        {
            m_path = path;
        }

        public void appendMessages(COperationResult result, ref List<string> lines)
        {
            // Only the first message line carries the "Messages:" label; later lines get an empty
            // first column so the messages line up under it. With no messages, no such line is
            // written.
            string prevType = "Messages:";
            COperationResultMessage message = null;
            using (IEnumerator<COperationResultMessage> enumerator = result.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    message = enumerator.Current;
                    lines.Add(String.Format("{0,-15}{1,-10}{2,-40}{3,-100}", prevType, message.typeDescription, message.objectId, message.description));
                    prevType = "";
                }
            }
            GC.KeepAlive(this);
        }

        public void appendResult(string rfaId, COperationResult result)
        {
            List<string> lines = null;

            lines = new List<string>();
            lines.Add(String.Format("{0,-15}{1,-100}", "RFA:", rfaId));
            lines.Add(String.Format("{0,-15}{1,-10}", "Result:", result.resultDescription));
            appendMessages(result, ref lines);
            lines.Add("");

            saveToDisk(lines);
        }

        private void saveToDisk(List<string> lines)
        {
            Exception exception = null;
            try
            {
                // AppendAllLines creates the file if it is absent, so each call adds one block;
                // any IO failure is passed on to the caller.
                File.AppendAllLines(m_path, lines);
            }
            catch (Exception ex)
            {
                exception = ex;
                throw exception;
            }
            GC.KeepAlive(this);
        }
    }
}
