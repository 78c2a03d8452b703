/*
 * Exception whose message is built by String.Format from a format string and its arguments.
 */
using System;

namespace Brinonix.BACnet
{
    class BACnetException : Exception
    {
        public BACnetException(string Message, params object[] Args)
            :
            base(String.Format(Message, Args))
        {
        }
    }
}
