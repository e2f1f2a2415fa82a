/*
 * Converts between the application's own message-box enums and the WinForms and WPF ones, so code
 * written against the application's message-box service can drive either toolkit.
 * MessageBoxResponse is used both as a set of buttons to show (Ok, OkCancel, YesNo, YesNoCancel)
 * and as the button the user picked (Ok, Yes, No, Cancel, None).
 */
namespace EVTARA.FIT.FiberChek.UI
{
    using System;
    using System.Windows;
    using EVTARA.FIT.Applications;
    using WPF = System.Windows;
    using Forms = System.Windows.Forms;

	static class MessageBoxEnumExtensions
	{
		public static MessageBoxResponse FromForms(this Forms.MessageBoxButtons formsButtons)
		{
			// Only the four button sets that both enums share are mapped; any other WinForms
			// value, such as AbortRetryIgnore, throws NotSupportedException.
			switch (formsButtons)
			{
				case Forms.MessageBoxButtons.OK: return MessageBoxResponse.Ok;
				case Forms.MessageBoxButtons.OKCancel: return MessageBoxResponse.OkCancel;
				case Forms.MessageBoxButtons.YesNo: return MessageBoxResponse.YesNo;
				case Forms.MessageBoxButtons.YesNoCancel: return MessageBoxResponse.YesNoCancel;
				default:
					throw new NotSupportedException();
			}
		}

		public static Forms.MessageBoxButtons ToForms(this MessageBoxResponse response)
		{
			// Passing a single-answer value such as Yes or Cancel lands in the default branch and
			// throws.
			switch (response)
			{
				case MessageBoxResponse.Ok: return Forms.MessageBoxButtons.OK;
				case MessageBoxResponse.OkCancel: return Forms.MessageBoxButtons.OKCancel;
				case MessageBoxResponse.YesNo: return Forms.MessageBoxButtons.YesNo;
				case MessageBoxResponse.YesNoCancel: return Forms.MessageBoxButtons.YesNoCancel;

				default:
					throw new NotSupportedException();
			}
		}

		public static WPF.MessageBoxButton ToWPF(this MessageBoxResponse response)
		{
			switch (response)
			{
				case MessageBoxResponse.Ok: return WPF.MessageBoxButton.OK;
				case MessageBoxResponse.OkCancel: return WPF.MessageBoxButton.OKCancel;
				case MessageBoxResponse.YesNo: return WPF.MessageBoxButton.YesNo;
				case MessageBoxResponse.YesNoCancel: return WPF.MessageBoxButton.YesNoCancel;
				default:
					throw new NotSupportedException();
			}
		}

		public static WPF.MessageBoxImage ToWPF(this MessageBoxType type)
		{
			// Unknown types fall back to no icon instead of throwing, so a dialog can always be
			// shown.
			switch (type)
			{
				case MessageBoxType.Information: return WPF.MessageBoxImage.Information;
				case MessageBoxType.Warning: return WPF.MessageBoxImage.Warning;
				case MessageBoxType.Error: return WPF.MessageBoxImage.Error;
				case MessageBoxType.Question: return WPF.MessageBoxImage.Question;
				default:
					return WPF.MessageBoxImage.None;
			}
		}

		public static MessageBoxResponse FromWPF(this WPF.MessageBoxResult result)
		{
			// Any unlisted WPF result is reported as None, the same as a dialog closed with no
			// choice.
			switch (result)
			{
				case WPF.MessageBoxResult.Cancel: return MessageBoxResponse.Cancel;
				case WPF.MessageBoxResult.No: return MessageBoxResponse.No;
				case WPF.MessageBoxResult.None: return MessageBoxResponse.None;
				case WPF.MessageBoxResult.OK: return MessageBoxResponse.Ok;
				case WPF.MessageBoxResult.Yes: return MessageBoxResponse.Yes;
				default:
					return MessageBoxResponse.None;
			}
		}
    }
}
