namespace QUALAREN
{
	/// <summary>
	/// Values start at 0 and run with no gaps; reordering or inserting entries shifts every index
	/// in arrays sized by this enum.
	/// </summary>
	public enum VPNClientMessage
	{
		// values used as array indexes
		VPNExited = 0,
		
		ConnectionEstablished,
		
		AuthenticationFailed,
		
		ProxyAuthenticationFailed,
		
		ProxyConnectionTimeout,
		
		ProxyNetworkUnreachable,
		
		ServerFull,
		
		RemoteHostGracefullyClosedConnection,
        
        ConnectionFail,

        ConfigDataNotLoaded,

        ServiceFailedToStart,

        ManagementInterfaceNotResponding,

        InitializationSequenceCompletedWithErrors,

        NoTapAdapters,

        ExitedInactivityTimeout,

        ExitedWithMessage,

        LoginVerificationFailed,

        DialOperationFailed,

        UnableToLocateHMAVPNConnection,

        /// <summary>
        /// Append new messages here so that existing indexes stay the same.
        /// </summary>
        ConnectionReset_Restarting,

        /// <summary>
        /// OpenVPN could not send for lack of buffer space (ENOBUFS); reported once a connection.
        /// </summary>
        NoBufferSpaceAvailable
	}


}
