/*
 * Exception derived from EngineInternalException that ResourceManager throws when no image file is
 * found. FlagImageGet catches it, reports it and falls back to the unknown-country flag.
 */
using System;
using System.Runtime.Serialization;
using QUALAREN.Exceptions;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class ImageNotFoundException
        :
            EngineInternalException
    {
        #region Constructors

        public ImageNotFoundException()
        {
        }

        public ImageNotFoundException(string message)
            :
                base(message)
        {
        }

        public ImageNotFoundException(string message,
                                      Exception inner)
            :
                base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor that hands the stored state to the base class.
        /// </summary>
        protected ImageNotFoundException(SerializationInfo info,
                                         StreamingContext context)
            :
                base(info, context)
        {
        }

        #endregion
    }
}
