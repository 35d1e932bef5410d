/*
 * Exception raised by the window code for duplicate registrations, unregistered windows and calls
 * made out of order.
 */
using System;
namespace ValraVo
{
    public class PrireNexHostException : Exception
    {
        public PrireNexHostException()
            : base()
        { }
        public PrireNexHostException(string message)
            : base(message)
        { }
    }
}
