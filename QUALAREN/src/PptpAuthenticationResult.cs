/*
 * Wraps a response string in an immutable result; the constructor rejects null with
 * ArgumentNullException, so Response is never null.
 */
using System;

namespace QUALAREN
{
    public class PptpAuthenticationResult
    {
        private readonly string _response;
        public PptpAuthenticationResult(string response)
        {
            if(response == null)
            {
                throw new ArgumentNullException("response");
            }
            
            _response = response;
        }

        public string Response
        {
            get
            {
                return _response;
            }
        }
    }
}
