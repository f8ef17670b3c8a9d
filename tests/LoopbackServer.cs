/*
 * Provides a local HTTP endpoint and a proxy switch for the network tests. A test creates a
 * LoopbackServer, which takes a free port and starts a background thread that serves requests. The
 * test then wraps its work in ProxyTo so that HttpWebRequest-based calls to any host arrive at
 * that port. Because the proxy receives the full URL but HttpListener reports only the path and
 * query, tests can assert paths such as /actions.php?mode=status without knowing the real host. In
 * the tests' using blocks, the proxy scope is disposed first and restores the previous proxy, and
 * the server is disposed after it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ClubGGConverter.Tests
{
    /// <summary>
    /// Network tests change the process-wide proxy or share static state, so none runs beside another.
    /// </summary>
    [Xunit.CollectionDefinition("Loopback", DisableParallelization = true)]
    public class LoopbackCollection
    {
    }

    /// <summary>
    /// An HTTP server on this machine that records each request and answers through respond, which
    /// gets the path and query and returns the status and body.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, (int Status, byte[] Body)> _respond;

        /// <summary>
        /// A concurrent queue is used because the serve thread adds entries while the test thread
        /// reads them.
        /// </summary>
        public ConcurrentQueue<(string Method, string Path, string Body)> Requests { get; } = new ConcurrentQueue<(string, string, string)>();
        /// <summary>
        /// The port is chosen when the object is built, before the constructor registers it as the
        /// listener prefix.
        /// </summary>
        public int Port { get; } = FreePort();
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public LoopbackServer(Func<string, (int Status, byte[] Body)> respond)
        {
            _respond = respond;
            _listener.Prefixes.Add("http://*:" + Port + "/");
            _listener.Start();
            // As a background thread, it cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public LoopbackServer(int status, string body) : this(path => (status, Encoding.UTF8.GetBytes(body)))
        {
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives, and it throws once Dispose closes
                    // the listener; returning on that exception is how the thread ends.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // The request is recorded before respond runs, so it appears in Requests whatever
                // the response turns out to be.
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.PathAndQuery;
                Requests.Enqueue((context.Request.HttpMethod, path, body));
                var (status, bytes) = _respond(path);
                context.Response.StatusCode = status;
                // The length is set before the body is written, so the client knows where the
                // response ends.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the operating system choose a free port. Stopping the probe
            // releases the port for the caller.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Sends every http request of the process through 127.0.0.1:port until disposed.
        /// </summary>
        public static IDisposable ProxyTo(int port)
        {
            return new ProxyScope(port);
        }

        private sealed class ProxyScope : IDisposable
        {
            /// <summary>
            /// This field initializer runs before the constructor replaces the proxy, so _saved
            /// holds the proxy that was active before.
            /// </summary>
            private readonly IWebProxy _saved = WebRequest.DefaultWebProxy;

            public ProxyScope(int port)
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            }

            public void Dispose()
            {
                WebRequest.DefaultWebProxy = _saved;
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
