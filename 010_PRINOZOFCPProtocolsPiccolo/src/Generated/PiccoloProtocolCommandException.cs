/*
 * Exception carrying a message and an optional inner exception, both passed straight to Exception.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class PiccoloProtocolCommandException : Exception
    {
        public PiccoloProtocolCommandException(String message, Exception innerEx = null)
            :base(message, innerEx)
        {

        }
    }
}
