/*
 * Shows a modal window holding a text report and lets the user save that text as a log file. The
 * report is built from an exception, the local time with its time zone name, the product version
 * and an optional system report. One static controller is reused by every call to Show. Show
 * stores the exception and report on it before the window is touched, so AwakeFromNib can fill the
 * text on the first load. Later calls refill the text directly. Closing the window ends the modal
 * session through the WillClose handler.
 */
using System;
using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("ErrorReportWindowController")]
    public class ErrorReportWindowController : NSWindowController
    {
		/// <summary>
		/// Created lazily by Show and then kept, so every report reuses one window.
		/// </summary>
		private static ErrorReportWindowController _instance;
		private Exception _exception;
		private string _systemReport;

        public ErrorReportWindowController(IntPtr handle) : base(handle)
        {
        }
        [Export("initWithCoder:")]
        public ErrorReportWindowController(NSCoder coder) : base(coder)
        {
        }
        public ErrorReportWindowController()
            : base("ErrorReportWindow")
        {
        }

		[Outlet]
		private NSButton CloseButton { get; set; }

		[Outlet]
		private NSTextView ErrorText { get; set; }

		[Outlet]
		private NSButton SaveAsButton { get; set; }

		private void ReleaseDesignerOutlets()
		{
			if (CloseButton != null)
			{
				CloseButton.Dispose();
				CloseButton = null;
			}

			if (SaveAsButton != null)
			{
				SaveAsButton.Dispose();
				SaveAsButton = null;
			}

			if (ErrorText != null)
			{
				ErrorText.Dispose();
				ErrorText = null;
			}
		}

		// Use the outlet to get the current form's window
	    public new ErrorReportWindow Window => (ErrorReportWindow) base.Window;

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Hooked once, when the nib loads, so the modal run stops however the window is
			// closed.
			Window.WillClose += Window_WillClose;
			ReloadData();
		}

	    public static void Show(Exception ex, string systemReport = null)
	    {
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}

			if(_instance == null)
			{
				_instance = new ErrorReportWindowController();
			}

			_instance._exception = ex;
			_instance._systemReport = systemReport;

			// On the first call the window is not loaded yet; reading Window below loads it, and
			// AwakeFromNib fills the text from the fields just set.
			if(_instance.IsWindowLoaded)
			{
				_instance.ReloadData();
			}

			CocoaHelper.RunModal(_instance.Window);
		}

	    private void ReloadData()
	    {
		    var now = DateTime.Now;
		    var timeZone = TimeZone.CurrentTimeZone;

		    // The first line gives a 24-hour time, the day, the full month name and the year, then
		    // the zone's daylight or standard name, depending on whether daylight saving applies
		    // at that moment.
		    _instance.ErrorText.Value =
			    $"Date of Report: {now.ToString("HH:mm, dd MMMM yyyy")} {(timeZone.IsDaylightSavingTime(now) ? timeZone.DaylightName : timeZone.StandardName)}{Environment.NewLine}IXRIRA! Pro VPN version: {ServiceLocator.ApplicationInfo.ProductVersion}{Environment.NewLine}{_exception}";


		    // The system report is appended right after the exception text with no separator, and
		    // only when it is non-empty.
		    if (!String.IsNullOrEmpty(_instance._systemReport))
		    {
				NSTextView errorText = _instance.ErrorText;
			    errorText.Value += _systemReport;
		    }
	    }

	    private void Window_WillClose(object sender, EventArgs e)
		{
			try
			{
				CocoaHelper.StopModal(Window);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("CloseButton_Activated:")]
		private void CloseButton_Activated(NSButton sender)
		{
			try
			{
				Close();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("SaveAsButton_Activated:")]
		private async void SaveAsButton_Activated(NSButton sender)
		{
			try
			{
				var fileName = Formatter.FileNameGenerate("IxriraErrorReport", "log");
				var result = await CocoaHelper.SaveFileDialogShow(fileName);
				
				if (!result.IsCancelled)
				{
					// Writes the text as currently shown, including any appended system report;
					// nothing is written when the save panel is cancelled.
					File.WriteAllText(result.FilePath, ErrorText.Value);
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}
    }
}
