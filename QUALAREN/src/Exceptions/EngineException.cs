using System;
using System.Runtime.Serialization;

namespace QUALAREN.Exceptions
{
    /// <summary>
    /// Base of the errors the engine raises itself, e.g. a data access configuration that fails
    /// validation.
    /// </summary>
    [Serializable]
    public class EngineException : Exception
    {
        public EngineException()
        {
        }

        public EngineException(string message) : base(message)
        {
        }

        public EngineException(string message, Exception inner) : base(message, inner)
        {
        }

        protected EngineException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// An engine fault that is only logged for the user; the UI's exception manager handles it
    /// without closing the application.
    /// </summary>
    [Serializable]
    public class EngineInternalException : EngineException
    {
        public EngineInternalException()
        {
        }

        public EngineInternalException(string message) : base(message)
        {
        }

        public EngineInternalException(string message, Exception inner) : base(message, inner)
        {
        }

        protected EngineInternalException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// A VPN client failed to stop its running connection; the message names the client.
    /// </summary>
    [Serializable]
    public class VpnClientDisconnectOperationException : EngineException
    {
        public VpnClientDisconnectOperationException(Exception inner, string vpnClientName)
            : base(string.Format("{0} client failed to stop the existing connection.", vpnClientName), inner)
        {
        }
    }

    [Serializable]
    public class VpnClientException : EngineException
    {
        public VpnClientException(string message) : base(message)
        {
        }
    }
}
