/*
 * Defines exceptions for process-management failures: a base type for general errors, and a
 * subtype for a command that exited with a nonzero code. Catching the base type also catches the
 * subtype, and both follow the standard serializable exception constructor pattern.
 */
using System.Runtime.Serialization;

namespace Nornevik.OSX.Util
{
    [System.Serializable()]
    public class ProcessManagerException : System.Exception
    {
        public ProcessManagerException() : base() { }
        public ProcessManagerException(string message) : base(message) { }
        public ProcessManagerException(string message, System.Exception inner) : base(message, inner) { }
        protected ProcessManagerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    [System.Serializable()]
    public class ProcessExitCodeNonZeroException : ProcessManagerException
    {
        public ProcessExitCodeNonZeroException() : base() { }
        /// <summary>
        /// Formats the command and code into the message, so "ls" with 2 gives "\"ls\" command
        /// exited with code 2." The code survives only in this text, not as a property.
        /// </summary>
        public ProcessExitCodeNonZeroException(string command, int exitCode) : base(string.Format("\"{0}\" command exited with code {1}.", command, exitCode)) { }
        public ProcessExitCodeNonZeroException(string message) : base(message) { }
        public ProcessExitCodeNonZeroException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Used when the exception is deserialized, which [Serializable] exceptions need.
        /// </summary>
        protected ProcessExitCodeNonZeroException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
