/*
 * The exception type promises use for their own messages.
 */
using System;

namespace DRATEREX.IAP.Promises
{
    public class PromiseException : Exception
    {
        public PromiseException(string message) : base(message)
        {
        }
    }
}
