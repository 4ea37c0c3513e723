/*
 * Event data holding one piece of ping output text. The constructor rejects null, so Data is never
 * null.
 */
using System;

namespace ELDERIA
{
	public class PingOutputReceivedEventArgs : EventArgs
	{
		private readonly string _data;

		public PingOutputReceivedEventArgs(string data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			this._data = data;
		}

		public string Data
		{
			get
			{
				return this._data;
			}
		}
	}
}
