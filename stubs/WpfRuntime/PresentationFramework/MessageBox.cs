// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework) at run time under Mono: the box is shown as a
// WinForms message box with the same caption, text, buttons, icon and default button (a real dialog under Xvfb,
// answered by the user, e.g. with xdotool), and its answer is mapped back. Not WPF.
using System;

namespace System.Windows
{
	public enum MessageBoxButton
	{
		OK = 0,
		OKCancel = 1,
		YesNoCancel = 3,
		YesNo = 4,
	}

	public enum MessageBoxImage
	{
		None = 0,
		Hand = 16,
		Stop = 16,
		Error = 16,
		Question = 32,
		Exclamation = 48,
		Warning = 48,
		Asterisk = 64,
		Information = 64,
	}

	public enum MessageBoxResult
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Yes = 6,
		No = 7,
	}

	[Flags]
	public enum MessageBoxOptions
	{
		None = 0,
	}

	public sealed class MessageBox
	{
		private MessageBox()
		{
		}

		public static MessageBoxResult Show(string messageBoxText)
		{
			return Show(messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption)
		{
			return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
		{
			return Show(messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			return Show(messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
		{
			return Show(messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.None);
		}

		/// <summary>
		/// The options argument is ignored, and its enum holds only None. WPF's MessageBoxOptions
		/// also has right-to-left reading, right alignment and desktop or service placement flags,
		/// which change how the box is shown.
		/// </summary>
		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			System.Windows.Forms.MessageBoxDefaultButton defaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button1;
			if (defaultResult == MessageBoxResult.No || defaultResult == MessageBoxResult.Cancel && button == MessageBoxButton.OKCancel)
				defaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
			else if (defaultResult == MessageBoxResult.Cancel && button == MessageBoxButton.YesNoCancel)
				defaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button3;
			System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(messageBoxText, caption,
				(System.Windows.Forms.MessageBoxButtons)(int)button, (System.Windows.Forms.MessageBoxIcon)(int)icon, defaultButton);
			switch (result)
			{
				case System.Windows.Forms.DialogResult.OK: return MessageBoxResult.OK;
				case System.Windows.Forms.DialogResult.Cancel: return MessageBoxResult.Cancel;
				case System.Windows.Forms.DialogResult.Yes: return MessageBoxResult.Yes;
				case System.Windows.Forms.DialogResult.No: return MessageBoxResult.No;
				default: return MessageBoxResult.None;
			}
		}
	}
}
