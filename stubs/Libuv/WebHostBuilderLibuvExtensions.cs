// Stand-in for the UseLibuv extension of the package Microsoft.AspNetCore.Server.Kestrel.Transport.Libuv,
// which is not served for Kestrel 2.3. It hands on to Kestrel's sockets transport, which serves the
// same endpoints.
namespace Microsoft.AspNetCore.Hosting
{
    public static class WebHostBuilderLibuvExtensions
    {
        /// <summary>
        /// Makes Kestrel use the sockets transport in place of libuv.
        /// </summary>
        public static IWebHostBuilder UseLibuv(this IWebHostBuilder hostBuilder)
        {
            return hostBuilder.UseSockets();
        }
    }
}
