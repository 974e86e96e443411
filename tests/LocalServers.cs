/*
 * Two loopback test servers record what a client sends them. LocalHttpServer serves requests on a
 * background task until it is disposed, keeping only the last request. LocalSmtpServer accepts one
 * session, answers every command with a success code and stores each line it reads. Callers read
 * the recorded values once the call under test has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GalsaVex.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that records each request and answers with a fixed status and
    /// body.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Base URL with a trailing slash, so tests append paths such as "app/all" directly.
        /// </summary>
        public string Url { get; }
        public string Method { get; private set; }
        public string RawUrl { get; private set; }
        public string ContentType { get; private set; }
        public string Body { get; private set; }

        public LocalHttpServer(int status, byte[] reply)
        {
            // Port is probed first because HttpListener prefixes need a fixed port.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() =>
            {
                // Close makes GetContext throw, and the catch ends the loop and the task.
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    // The request is recorded before the reply is written, so a client that has
                    // its response can read these values.
                    Method = ctx.Request.HttpMethod;
                    RawUrl = ctx.Request.RawUrl;
                    ContentType = ctx.Request.ContentType;
                    // Bodies are read as UTF-8, so form and JSON text compare as plain strings.
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        Body = reader.ReadToEnd();
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            });
        }

        public LocalHttpServer(int status, string reply) : this(status, Encoding.UTF8.GetBytes(reply)) { }

        /// <summary>
        /// Binds to port 0 so the OS picks a free port, then releases it for the caller to use.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// A minimal SMTP server on 127.0.0.1 for one session: it accepts every command and keeps the
    /// lines it receives.
    /// </summary>
    public sealed class LocalSmtpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose the port, which is read back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> _lines = new List<string>();
        public int Port { get; }

        public LocalSmtpServer()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // Serve runs in the background so the constructor returns before a client connects.
            Task.Run(Serve);
        }

        private void Serve()
        {
            try
            {
                using (var client = _listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // SMTP needs CRLF line ends, and AutoFlush sends each reply at once so the
                    // client is not left waiting.
                    var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 localhost");
                    bool inData = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lock (_lines) _lines.Add(line);
                        // Inside DATA, message lines get no reply until the lone "." that ends the
                        // message.
                        if (inData)
                        {
                            if (line == ".") { inData = false; writer.WriteLine("250 OK"); }
                        }
                        else if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase)) { inData = true; writer.WriteLine("354 Go on"); }
                        else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase)) { writer.WriteLine("221 Bye"); return; }
                        else writer.WriteLine("250 OK");
                    }
                }
            }
            catch (Exception) { }
        }

        public List<string> Lines
        {
            // Returns a copy under the lock, because Serve may still be adding lines on its own
            // thread.
            get { lock (_lines) return new List<string>(_lines); }
        }

        public void Dispose()
        {
            // Stopping the listener makes a pending accept throw, which Serve catches and then
            // ends.
            _listener.Stop();
        }
    }
}
