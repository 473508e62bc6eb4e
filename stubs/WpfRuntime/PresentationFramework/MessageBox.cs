// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework) at run time under Mono: the box is written to
// the console ("MessageBox: caption: text") and answered with its default button (the given default result, else OK
// or Yes), as a user who presses Enter would. Not WPF.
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

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			Console.WriteLine("MessageBox: " + caption + ": " + messageBoxText);
			if (defaultResult != MessageBoxResult.None)
				return defaultResult;
			return button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? MessageBoxResult.Yes : MessageBoxResult.OK;
		}
	}
}
