using System;
using System.Diagnostics;
using System.Windows.Forms;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application
{
    /// <summary>What every plug-in application has: the platform's settings, its customer and how it reports errors.</summary>
    public class BasePluginApplication
    {
        public PlatformSettings PlatformSettings { get; set; }

        public CustomerData CustomerData { get; set; }

        /// <summary>Tells the user about an error of a job (the log gets the whole exception).</summary>
        public void ShowException(Exception exception)
        {
            WriteLogComment(exception, exception.Message);
            string caption = CustomerData?.MessageBoxCaption ?? CustomerData?.ApplicationName ?? "BelviLix";
            string text = exception is ApplicationException ? exception.Message : exception.ToString();
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public virtual void WriteLogComment(Exception e, string comment)
        {
            Trace.WriteLine((CustomerData?.ApplicationNameAndVersion ?? string.Empty) + ": " + comment + " exception:\n" + e);
        }
    }
}
