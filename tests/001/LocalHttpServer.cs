// A small HTTP server on 127.0.0.1 (a free port) for the tests: it answers each request through a handler and keeps what was asked.
namespace PlaceNameLookupTests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class LocalHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
            public NameValueCollection Form;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Func<Request, Tuple<int, string>> handler;
        public readonly List<Request> Requests = new List<Request>();

        public LocalHttpServer(Func<Request, Tuple<int, string>> handler)
        {
            this.handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    Body = body,
                    Form = ParseForm(body)
                };
                lock (Requests)
                    Requests.Add(request);
                var answer = handler(request);
                var bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? "");
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static NameValueCollection ParseForm(string body)
        {
            var form = new NameValueCollection();
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form.Add(Uri.UnescapeDataString(parts[0].Replace('+', ' ')), parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "");
            }
            return form;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
