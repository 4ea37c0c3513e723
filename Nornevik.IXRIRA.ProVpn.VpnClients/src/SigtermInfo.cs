/*
 * Parses a "SIGTERM[type,message] received, process exiting" line, ignoring case, into its two
 * bracketed parts; ExtractFromMessage returns null when the line does not match, and the result
 * cannot be changed after creation.
 */
using System.Text.RegularExpressions;

namespace Nornevik.IXRIRA.ProVpn.VpnClients
{
	internal class SigtermInfo
	{
		private readonly string _type;
		private readonly string _message;

		private SigtermInfo(string type, string message)
		{
			_type = type;
			_message = message;
		}

		public string Type
		{
			get { return _type; }
		}

		public string Message
		{
			get { return _message; }
		}

		public static SigtermInfo ExtractFromMessage(string message)
		{
			SigtermInfo sigtermInfo = null;
			var sigtermMatch = Regex.Match(message, OpenVpnMessagePatterns.Sigterm, RegexOptions.IgnoreCase);
			if (sigtermMatch.Success)
			{
				sigtermInfo = new SigtermInfo(sigtermMatch.Groups[1].Value, sigtermMatch.Groups[2].Value);
			}
			return sigtermInfo;
		}
	}
}
