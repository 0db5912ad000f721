using System;

namespace Evritra.EvritraPatchUtility.Exceptions
{
    /// <summary>
    /// Thrown when the patch server cannot be connected to or its name cannot be resolved.
    /// </summary>
    class ConnectionFailureException : Exception
    {
        public ConnectionFailureException()
        {
        }
    }
}
