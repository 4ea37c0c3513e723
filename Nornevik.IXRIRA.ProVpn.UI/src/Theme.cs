using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// The colours the main window and the header draw with.
	/// </summary>
	public static class Theme
	{
		/// <summary>
		/// The lines beside the side menu and under the header.
		/// </summary>
		public static NSColor SideMenuLineColor
		{
			get { return NSColor.DisabledControlText; }
		}

		public static class FontColor
		{
			/// <summary>
			/// Side menu titles, and the header's status title.
			/// </summary>
			public static NSColor MenuTitleNormal
			{
				get { return NSColor.ControlText; }
			}

			/// <summary>
			/// The side menu title of the screen shown.
			/// </summary>
			public static NSColor MenuTitleSelected
			{
				get { return NSColor.Blue; }
			}

			/// <summary>
			/// Secondary text, such as the header's status lines.
			/// </summary>
			public static NSColor Unimportant
			{
				get { return NSColor.DisabledControlText; }
			}
		}
	}
}
