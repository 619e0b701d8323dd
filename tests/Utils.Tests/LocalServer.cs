/*
 * Runs a small loopback HTTP server for the network tests. The constructor picks a free port,
 * starts an HttpListener on it and launches a background loop that answers one request at a time.
 * Before choosing each reply, the loop appends that request's If-None-Match value (null when
 * absent) to a shared list, so tests can read back what a client sent. Dispose closes the
 * listener, and that ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Utils.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 and a free port. It serves "hello" with an ETag and a
    /// Last-Modified, answers 304 to a matching If-None-Match and 404 to /missing, and records the
    /// If-None-Match of every request.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public const string ETag = "\"v1\"";
        private readonly HttpListener _listener = new HttpListener();

        public LocalServer()
        {
            // Binding to port 0 lets the OS choose an unused port. The probe is stopped straight
            // away so the HttpListener can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The serving loop runs on the thread pool and its task is not awaited, so the
            // constructor returns once the listener has started.
            Task.Run(Serve);
        }

        public string Url { get; private set; }

        public List<string> IfNoneMatch { get; } = new List<string>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // After Dispose closes the listener, the pending GetContextAsync throws, and
                    // returning here is what ends the loop.
                    return;
                }
                var ifNoneMatch = context.Request.Headers["If-None-Match"];
                // The list is locked because this loop adds to it from a pool thread while tests
                // read it.
                lock (IfNoneMatch) IfNoneMatch.Add(ifNoneMatch);
                var response = context.Response;
                // /missing takes priority over any ETag. The 404 and the 304 both go out with no
                // body, so only the 200 branch writes "hello".
                if (context.Request.Url.AbsolutePath == "/missing")
                    response.StatusCode = 404;
                else if (ifNoneMatch == ETag)
                    response.StatusCode = 304;
                else
                {
                    var body = Encoding.UTF8.GetBytes("hello");
                    response.AddHeader("ETag", ETag);
                    response.AddHeader("Last-Modified", new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToString("R"));
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
