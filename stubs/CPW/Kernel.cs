// Stands in for the КриптоВеб client library (CPW): the transport between the client and the
// КриптоВеб server. The server answers at service.Url; here it can only be reached when the address
// is a file: URI or a local path (the file holds the server's tables), any other address fails as a
// network call to an unreachable host does.
using System;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;

namespace CPW.Kernel
{
    /// <summary>
    /// A way to reach the server.
    /// </summary>
    public abstract class KernelBase
    {
        public abstract void SetProxy(IWebProxy proxy);

        internal abstract CPW.WEB.Server Open();

        /// <summary>
        /// Runs one request on the server. A fault of the server reaches the client as a SOAP fault
        /// whose message names the server's exception.
        /// </summary>
        internal T Call<T>(Func<CPW.WEB.Server, T> request)
        {
            CPW.WEB.Server server = Open();
            try
            {
                return request(server);
            }
            catch (Exception e)
            {
                throw new SoapException(
                    string.Format("Server was unable to process request. ---> {0}: {1}", e.GetType().FullName, e.Message),
                    SoapException.ServerFaultCode, e);
            }
        }
    }
}

namespace CPW.WEB
{
    public class Service
    {
        public string Url { get; set; }
        public IWebProxy Proxy { get; set; }
    }

    public class Kernel : CPW.Kernel.KernelBase
    {
        private readonly Service m_service = new Service();
        private Server server;

        public Service service
        {
            get { return m_service; }
        }

        public override void SetProxy(IWebProxy proxy)
        {
            service.Proxy = proxy;
        }

        /// <summary>
        /// The server behind the address; one per kernel, so the sign-in and the processes belong to
        /// this connection.
        /// </summary>
        internal override Server Open()
        {
            string url = service.Url;
            string path;
            if (!string.IsNullOrEmpty(url) && Path.IsPathRooted(url))
            {
                path = url;
            }
            else
            {
                Uri uri = new Uri(url);
                if (!uri.IsFile)
                {
                    throw new WebException(
                        string.Format("Unable to connect to the remote server {0}", uri.GetLeftPart(UriPartial.Authority)),
                        WebExceptionStatus.ConnectFailure);
                }
                path = uri.LocalPath;
            }

            if (server == null || server.StorePath != path)
            {
                server = new Server(path);
            }
            return server;
        }
    }
}
