using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	#region Classes

	/// <summary>
	/// Represents a window for error reports.
	/// </summary>
	[Register("ErrorReportWindow")]
	public class ErrorReportWindow : NSWindow
	{
		#region Constructors

		#region Instance Constructors

		/// <summary>
		/// Initializes an instance of the <see cref="ErrorReportWindow"/> class.
		/// </summary>
		/// <param name="handle">
		/// A pointer that was returned by an unmanaged call C/C++ code to one of Cocoa Frameworks binary library (.dylib).
		/// </param>
		public ErrorReportWindow(IntPtr handle) : base(handle)
		{
			// Both constructors share Initialize so that a window made from a handle and one
			// decoded from a nib are set up the same way.
			Initialize();
		}

		/// <summary>
		/// Initializes an instance of the <see cref="ErrorReportWindow"/> class.
		/// </summary>
		/// <param name="coder">
		/// The <see cref="NSCoder"/> containing the archived data.
		/// </param>
		/// <remarks>
		/// This constructor is required in some cases by the Cocoa framework.
		/// </remarks>
		[Export("initWithCoder:")]
		public ErrorReportWindow(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Performs the initialization for this object.
		/// </summary>
		private void Initialize()
		{ }

		/// <summary>
		/// Releases the outlets connected from the interface file.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{ }

		#endregion
	}

	#endregion
}
