/*
 * Holds regular-expression patterns for OpenVPN log lines: a SIGTERM notice with two captured
 * parts, the management socket's listening address, TCP connect failures by cause, and an
 * unresolvable host name. The socket patterns expose named groups IP and PORT; SigtermInfo matches
 * the SIGTERM pattern ignoring case.
 */
namespace Nornevik.IXRIRA.ProVpn.VpnClients
{
	internal static class OpenVpnMessagePatterns
	{
		public const string Sigterm = @"SIGTERM\[([^,]*),([^\]]*)\] received, process exiting";
		public const string SocketListening = @"MANAGEMENT: TCP Socket listening on \[AF_INET\](?<IP>[^:]+):(?<PORT>[0-9]+)";
		public const string SocketOperationTimeout = @"N: TCP: connect to \[AF_INET\](?<IP>[^:]+):(?<PORT>[0-9]+) failed(.*)Operation timed out";
		public const string SocketNetworkUnreachable = @"N: TCP: connect to \[AF_INET\](?<IP>[^:]+):(?<PORT>[0-9]+) failed(.*)Network is unreachable";
		public const string SocketConnectionRefused = @"N: TCP: connect to \[AF_INET\](?<IP>[^:]+):(?<PORT>[0-9]+) failed(.*)Connection refused";
		public const string HostNameUnresolved = @"N: RESOLVE: Cannot resolve host address: ([^:]+): nodename nor servname provided, or not known";
	}
}
