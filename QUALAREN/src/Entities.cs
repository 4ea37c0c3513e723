/*
 * Holds small shared types: the parsed command-line options and a set of exception types raised
 * for specific failures. Each exception only forwards a message to Exception, and
 * NotAuthenticatedException also records the user name.
 */
using System;

namespace QUALAREN
{
    public class CmdLineArgs
    {
        /// <summary>
        /// Defaults when no switch is given: not minimized, not beta, and notify if already
        /// running.
        /// </summary>
        public CmdLineArgs()
        {
            Minimized = false;
            BetaMode = false;
            NotifyIfRunning = true;
        }

        public bool BetaMode { get; set; }

        public bool Minimized { get; set; }

        public bool NotifyIfRunning { get; set; }
    }

    [Serializable]
    public class NotAuthenticatedException : Exception
    {
        /// <summary>
        /// UserName is set only here because its setter is private, so it stays fixed after
        /// construction.
        /// </summary>
        public NotAuthenticatedException(string message, String userName) : base(message)
        {
            UserName = userName;
        } 

        public string UserName
        {
            get; private set;
        }
    }


    [Serializable]
    public class EnumerationValueNotValidException : Exception
    {
        public EnumerationValueNotValidException(string message)
            : base(message)
        { }
    }

    [Serializable]
    public class RASComponentsInitializationException : Exception
    {
        public RASComponentsInitializationException(string message)
            : base(message)
        { }
    }

    [Serializable]
    public class CredentialsNotProvidedException : Exception
    {
        public CredentialsNotProvidedException(string message)
            : base(message)
        { }
    }

    [Serializable]
    public class WindowsServiceNotFoundException : Exception
    {
        public WindowsServiceNotFoundException(string message)
            : base(message)
        { } 
    }

    [Serializable]
    public class DataParsingException : Exception
    {
        public DataParsingException(string message)
            : base(message)
        { }
    }

    [Serializable]
    public class StringEmptyException : Exception
    {
        /// <summary>
        /// The given string name becomes the exception's Message.
        /// </summary>
        public StringEmptyException(String stringName)
            : base(stringName)
        { }
    }

    [Serializable]
    public class UnexpectedObjectStateException : Exception
    {
        public UnexpectedObjectStateException(String stringName)
            : base(stringName)
        { }
    }
}
