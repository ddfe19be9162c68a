/*
 * Exception that SetupAction.Setup throws when its store is already set up or still setting up.
 */
using System;

namespace DRATEREX.IAP.Base
{
    public class AlreadyInitializedException : Exception
    {
        public AlreadyInitializedException()
        {

        }
    }
}
