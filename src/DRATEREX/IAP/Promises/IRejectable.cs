/*
 * Lets a failure be reported by passing an exception.
 */
using System;

namespace DRATEREX.IAP.Promises
{
    public interface IRejectable
    {
        void Reject(Exception ex);
    }
}
