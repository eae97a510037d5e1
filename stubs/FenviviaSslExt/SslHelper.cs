// Stand-in for the FenviviaSslExt TLS helper library: SslHelper.PreloadX509SslChain, which loads a
// host's certificate chain before a TLS session is opened. The in-process Solace broker stand-in is
// reached without TLS, so there is no chain to load.
using System.Security.Authentication;

namespace FenviviaSslExt
{
    public static class SslHelper
    {
        public static void PreloadX509SslChain(string host, SslProtocols protocols)
        {
        }
    }
}
