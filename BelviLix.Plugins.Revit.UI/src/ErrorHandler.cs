/*
 * Shows an exception's message in a message box whose title is the given application name and
 * version text.
 */
using System;
using System.Windows;
using BelviLix.Plugins.Application.Views;

namespace BelviLix.Plugins.Revit.UI
{
    public class ErrorHandler
    {

        public ErrorHandler()
        {
        }
        public static void ShowErrorMessage(Exception ex, string applicationNameVersion)
        {
            MessageBox.Show(ex.Message, applicationNameVersion);
        }
    }
}
