/*
 * Thrown by Program when the argument count does not fit the chosen command, and mapped by Main to
 * exit status 1.
 */
using System;
using System.Runtime.Serialization;

namespace Nornevik.OSX.IXRIRA.Helper {
    [Serializable]
    public class ProgramArgumentCountMismatchException : Exception {
        public ProgramArgumentCountMismatchException() {
        }

        public ProgramArgumentCountMismatchException(string message) : base(message) {
        }

        public ProgramArgumentCountMismatchException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// This is the deserialization constructor expected by types marked Serializable.
        /// </summary>
        protected ProgramArgumentCountMismatchException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) {
        }
    }
}
