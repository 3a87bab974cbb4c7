// Base of the service stand-ins below: a small HTTP server on 127.0.0.1, on a free port of its
// own, answering each request through the stand-in's rule.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Servers
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, Tuple<int, string>> _answer;

        /// <param name="answer">The status code and body for a request's path and query.</param>
        public StubServer(Func<string, Tuple<int, string>> answer)
        {
            _answer = answer;
            Port = FreePort();
            Url = "http://127.0.0.1:" + Port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Factory.StartNew(Serve, TaskCreationOptions.LongRunning);
        }

        public int Port { get; private set; }

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public string Url { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var answer = _answer(context.Request.Url.PathAndQuery);
                var body = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
