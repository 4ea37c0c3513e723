using System;

namespace QUALAREN
{
	/// <summary>
	/// Holds information passed in an event.
	/// </summary>
	public class VPNConnectionDurationUpdatedEventArgs : EventArgs
	{
		#region fields

		private readonly string _connectionDuration;

		#endregion fields

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VPNConnectionDurationUpdatedEventArgs" /> class.
		/// </summary>
		/// <param name="connectionDuration">Duration of the connection in the format "H:MM:SS" where H is hours of any amount of digits.</param>
		public VPNConnectionDurationUpdatedEventArgs(string connectionDuration)
		{
			// Stored as given, with no check of the format or of null.
			_connectionDuration = connectionDuration;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Gets the duration of the connection in the format "H:MM:SS" where H is hours of any amount of digits.
		/// </summary>
		/// <value>
		/// The duration of the connection in the format "H:MM:SS".
		/// </value>
		public string ConnectionDuration
		{
			// Hours have no digit limit, so a connection of 125 hours reads "125:00:00".
			get { return _connectionDuration; }
		}

		#endregion properties
	}
}
