// Stand-in for Xamarin.Essentials Connectivity: the device is on the Internet unless the
// environment variable BRANENIX_OFFLINE=1 says it is offline.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("BRANENIX_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;
    }
}
