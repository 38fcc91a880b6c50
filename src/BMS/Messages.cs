using System;
using System.Windows;

namespace BMS.Messages
{
	public enum ViewTabs
	{
		Dashboard,
		Settings
	}

	/// <summary>
	/// Sent when the user switches between the dashboard and the settings tab.
	/// </summary>
	public class SwitchTabMessage
	{
		public ViewTabs CurrentViewTab { get; set; }
	}

	/// <summary>
	/// A line for the status label; DoNotHide keeps it up until the next one.
	/// </summary>
	public class StatusMessage
	{
		public bool IsError { get; set; }
		public string Text { get; set; }
		public bool DoNotHide { get; set; }
	}

	/// <summary>
	/// Asks the main window to open the gauge calibration window.
	/// </summary>
	public class ShowCalibrationMessage
	{
	}

	public class CalibrationWindowClosedMessage
	{
	}

	public class ShowHideDebugView
	{
		public bool IsVisible { get; set; }
	}

	/// <summary>
	/// Asks the main window for a message box; the button pressed goes to the callback.
	/// </summary>
	public class DialogMessage
	{
		private readonly Action<MessageBoxResult> _callback;

		public DialogMessage(string content, Action<MessageBoxResult> callback)
		{
			Content = content;
			_callback = callback;
		}

		public string Content { get; private set; }
		public string Caption { get; set; }
		public MessageBoxButton Button { get; set; }

		public void ProcessCallback(MessageBoxResult result)
		{
			if (_callback != null)
			{
				_callback(result);
			}
		}
	}
}
