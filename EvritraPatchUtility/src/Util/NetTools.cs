using System;
using System.Net;

namespace Evritra.EvritraPatchUtility.Util
{
    class NetTools
    {
        /// <summary>
        /// True when the host name resolves; false on any failure.
        /// </summary>
        public static bool IsInternetAvailable(string host)
        {
            try
            {
                Dns.GetHostEntry(host);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
