/*
 * Event data for the VPN client: output text, and recognized VPNClientMessage values.
 */
using System;

namespace QUALAREN
{

	public class OutputReceivedEventArgs : EventArgs
	{

		private readonly string _output;
		public OutputReceivedEventArgs(String output)
		{
            // Null is rejected, so handlers can read Output without a check; an empty string is
            // allowed.
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }
            _output = output;
		}

		public String Output
		{
		    get { return _output; }
		}
	}

	public class MessageReceivedEventArgs : EventArgs
	{

		private readonly VPNClientMessage _vpnMessage;
		public MessageReceivedEventArgs(VPNClientMessage VpnMessage)
		{
		    _vpnMessage = VpnMessage;
		}

		public VPNClientMessage VpnMessage
		{
		    get { return _vpnMessage; }
		}
	}
}
