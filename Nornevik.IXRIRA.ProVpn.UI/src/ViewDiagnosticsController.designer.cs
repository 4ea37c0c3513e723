// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using MonoMac.Foundation;
using System;
using System.CodeDom.Compiler;
using MonoMac.AppKit;
using QUALAREN;
using ELDERIA;
using UTIL = ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	partial class ViewDiagnosticsController
	{
		[Outlet]
		MonoMac.AppKit.NSButton buttonDiagnostics { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField LabelDiagnosticsNote { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField labelDiagnosticsProgressNotification { get; set; }

		[Outlet]
		MonoMac.AppKit.NSProgressIndicator ProgressIndicator { get; set; }
		
		[Outlet]
		MonoMac.AppKit.NSTextView textViewLog { get; set; }

		[Action ("ButtonClickedDiagnostics:")]
		partial void ButtonClickedDiagnostics (NSObject sender);

		[Action ("ButtonClickedSaveAs:")]
		partial void ButtonClickedSaveAs (NSObject sender);

		private void ReleaseDesignerOutlets ()
		{
			if (buttonDiagnostics != null) {
				buttonDiagnostics.Dispose ();
				buttonDiagnostics = null;
			}

			if (LabelDiagnosticsNote != null) {
				LabelDiagnosticsNote.Dispose ();
				LabelDiagnosticsNote = null;
			}

            if (labelDiagnosticsProgressNotification != null)
            {
                labelDiagnosticsProgressNotification.Dispose();
                labelDiagnosticsProgressNotification = null;
            }
			
			if (textViewLog != null) {
				textViewLog.Dispose ();
				textViewLog = null;
			}
			
			if (ProgressIndicator != null) {
				ProgressIndicator.Dispose ();
				ProgressIndicator = null;
			}
		}
	}
}
