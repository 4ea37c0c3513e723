using System;

namespace QUALAREN
{
	/// <summary>
	/// Holds information passed in an event.
	/// </summary>
	public class ConnectionFailedEventArgs : EventArgs
	{
		#region fields

		private readonly ConnectionFailedReason _connectionFailedReason;

		#endregion fields

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionFailedEventArgs"/> class.
		/// </summary>
		/// <param name="connectionFailedReason">The connection failed reason.</param>
		public ConnectionFailedEventArgs(ConnectionFailedReason connectionFailedReason)
		{
			// Any value of the reason type is accepted and kept unchanged.
			_connectionFailedReason = connectionFailedReason;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Gets the connection failed reason.
		/// </summary>
		/// <value>
		/// The connection failed reason.
		/// </value>
		public ConnectionFailedReason ConnectionFailedReason
		{
			get { return _connectionFailedReason; }
		}

		#endregion properties
	}
}
