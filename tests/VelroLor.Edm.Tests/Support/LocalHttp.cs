/*
 * Serves the bytes set per request path on a free loopback port and records each request's path
 * and body; each callback re-arms the listener before handling its own request, so later requests
 * keep being accepted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace VelroLor.Edm.Tests.Support
{
    /// <summary>
    /// A web server on 127.0.0.1 for the update and error-report addresses: it answers each path
    /// with the bytes given for it and keeps what it was sent.
    /// </summary>
    public class LocalHttp : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Responses = new Dictionary<string, byte[]>();
        public readonly ConcurrentQueue<KeyValuePair<string, string>> Requests = new ConcurrentQueue<KeyValuePair<string, string>>();
        public readonly string Url;

        public LocalHttp()
        {
            // Port 0 lets the system pick a free port, read back from the endpoint; the socket is
            // stopped so HttpListener can bind that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            // EndGetContext throws once Dispose closes the listener; returning there ends the
            // accept chain.
            try { context = _listener.EndGetContext(result); }
            catch (Exception) { return; }
            _listener.BeginGetContext(OnRequest, null);
            using (var reader = new StreamReader(context.Request.InputStream))
                Requests.Enqueue(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, reader.ReadToEnd()));
            byte[] body;
            // An unlisted path gets 404 and leaves body null, so nothing is written.
            context.Response.StatusCode = Responses.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
            if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
