// A small HTTP server on 127.0.0.1 (a free port) for the tests: it answers each request through a handler and keeps what was asked.
// Made with Secure, it serves HTTPS with a self-signed certificate for 127.0.0.1 made for these tests, which this process trusts.
namespace PlaceNameLookupTests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    public class LocalHttpServer : IDisposable
    {
        /// <summary>
        /// Record of one received request, filled in by both serving loops. Form is always parsed
        /// from the body as URL-encoded pairs, whatever the content type, so a JSON body yields odd
        /// keys rather than an error.
        /// </summary>
        public class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
            public NameValueCollection Form;

            // A parameter sent in the body or in the query string.
            public string Parameter(string name)
            {
                // The body wins over the query string. Uri.Query keeps its leading '?', so it is
                // trimmed before parsing, and a null Query counts as empty. For example, Query
                // "?f=json" with body "f=pjson" gives "pjson", and with an empty body it gives
                // "json".
                return Form[name] ?? System.Web.HttpUtility.ParseQueryString((Query ?? "").TrimStart('?'))[name];
            }
        }

        /// <summary>
        /// Started only by the public constructor. A server made through Secure still owns this
        /// listener but never starts it.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Maps each recorded request to a status code and a body text; a null body text is sent as
        /// an empty body.
        /// </summary>
        readonly Func<Request, Tuple<int, string>> handler;
        /// <summary>
        /// Both loops append here under a lock on the list itself, before the handler runs, so a
        /// request is recorded even when its answer is an error status.
        /// </summary>
        public readonly List<Request> Requests = new List<Request>();

        public LocalHttpServer(Func<Request, Tuple<int, string>> handler)
        {
            this.handler = handler;
            // Binding to port 0 makes the system pick a free loopback port. The port is read and
            // released so that HttpListener, whose prefixes need an explicit port, can register
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // BaseUrl has no trailing slash, so callers append paths that start with "/". The
            // listener prefix, however, must end in "/".
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            // A background thread, so a server that is not disposed does not keep the process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Base64 certificate data, decoded once into the static certificate below.
        /// </summary>
        const string TestCertificate = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIVe4aZHezOQ8CAggAgIIDaDwdlVDF1tfu2PZsBKXNb2FqtWRuPE5gvWOn2UQLVVNKol89e4PLz73gYUKfpwbHZyJIGFMY8QzIuUPkeBAao5/Uadg20j2ioqj7Nz6HfenOgOd81dKN+w5RlrsAgkxOlJnK3iqsZAoNle2FpvZ/gNrnGZ0kjKkimxbjEWzIZ7JdUWCXIvDUda4eEfcHbQVY3xaY13R58QM1/+zK4KlXqKZnyG3CqHos72QtZDjjE1P9vjbd+8UualVqoINlNdLeLbKsXyGeURDlaWf/wN0P8UvnvcZu+mR30g6m5kEMG0T/2zpFlPnj9+GZm5Z6sv0ERKR2oE2TKtdWYbH75yyWioXt184UFEoSKR1tfqhNxAG/fyrdGf2MJjgWrE05F1DDPFoEH1EFbd8yboRbIi9vwyWeFEboQ3DhFhMTthUrTyfixkbYzDyCLQYqtYNISKokAjw7nZBJe8L9swn4AFSlXTI6Ql9DpAuSlAhTDLmniCABDMepOpPylgXsCFQ6kUJaJg3OnPzm3TTfglW4nUPi1Wg/+DIrliqUAs2x/yahd8+4Qc3EBOxMDHHENiVkj0o2gzMdrNUmZOVbdZUWdFrrF8PXCGtRNXWjGELkd4dYXhOoLYPhsDfm9GWk0f4abaMFj8YlWOvR/WbaYvyek43YW3/IDBVUzKhC/AHTYh3NAaomqJ7Su37VlQYVBi+XTV7ixxQGRYY8z1E1+9sY/1nGSKVj6KpEXEUfqHretl8euf0uryC0kUwkmnkAMGdBG9r/nTlcONNOSeKnalJew4Y1QSBBa5W7BXTEon2i3OI9FD7CMP11hO4RRrSu5XdcLDCHbEIpCUkY6tB2CksBACfanYoUmSdn4fr4/bVkR1ydOZ02Ozdpo4aq6db9JhAOZkOQIYFCs6AoP6g27JKAwUhYlsDfx77FNwB4LylJb0ZbS/4aWo9tCBel7MwxkH++TJre9ploW0InIF3JME3d4BxFKTY0yAngPdLAbHb17iQd58+CDa1Fxhs0yRQZvshb83r0/BJzVOojWGX4LqDmppUwbdyHRP1Pl/fJYO0PsulPJnR5QSH1IOcjqqDJpjpjna+TCAtEFb4/wLE9Yiv7TjhjfXT8sFI5bVc1LHg5ra+9JRccJ/FT73WIk8fhU9O8uvuncJdbYjrs8BXnMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECCxlQUmRHYceAgIIAASCBMgn6zA1wxhMABLWFQY5VOranSl37C/SSBvKixpaCBsorreu1KjtVGjcJU3zi9ret5wrf3XlLUfSQSe9Kuk7Of+3yTIZaG+qkJ+euELd1lGbWmkT5le7gaGqhk2Tlvr2+lqQqF7zOey14xoWQsKT899kK87uINrTsyUl5oS9AIWtcMItSBDTgVGQq24Uk8dMhE49ej+KfHnlzSymjye2MRzM+VbUzyrmy+PJ8tv5gE8o1stidE7+AztL0VAhLiivxAAM3zEipcQLGriN1YZGFXDRwSdmsqfBudyz9CPIE70JuwMmftH5oJQLlHWOPHDyhcEDVaaxAZ2pd9Qc0poakH7J72rZqTkhJaKF0HXrSZF/vMl+u1PuAv6Tv+AlBmaGT9sUtEucva3AXwT6WrKf64lbXkHIDJAibgWjlNKQAn9xjAUukggyp/HIk8UfrczysCXL0WMwfyOLqgIIEGYOXO8aLDe79EtPMWjsizrLWtLBcbVQxNIn01priOOHAyc9OjQtHYwh67d9cVXXY00KqWvGewixjWasI0MbFO5U7huYmqeggzuS5eKgt2O0ycPtJuDKpweEHQNgo5Lk6w/7jE6df8wRuzvm2mAVEyaqxzDLLAZDVVetxFMbf2XF2mhQLEql+ZlamnTtVTjVgP+jsJWKM3j/ozlUOZWWcC1f0ztpVasTKseHVzR4fmggMeCbKxDpOeqayREj9S5sIO8YmS3cpAN02Fo+svXK0e9tMja/2ZPDcRZ6cm7cZJof/lU+SSoFTrCZQqhGbGr5p/9VFhxstMCye9/r1Qw0SOZvxqAsx9s3CZ7hikKWD/rtE4Ldc1YbUmR6bDpCqTvwsKtqMF+t7rc3ybBFsbEQjqkgevYvnUcGxSbrkfU3R3KcqkIglzouDScGQfUS+e6r03Aqii/6yYrMhap1fiXejsz1U3UrgeG//1ZBas37Zik9O0Pp8q54DXwucCM1iIcD/sAzCdg2z9eNEQqX8ccMmz0a+9oVYy6P/84LE6i5ZC1WubFOiFkO5VnVO5HYU5b3e9OJujsmlzCtSwnNYh4Wpbl90HKkTboqcB84+KpxBO9EbIKxDz3qS+DfNH914dZRGC1w8JhijsmqYtX9CdXwmjJfejckAXCrbj+YtOln5KHkCJKLknTvrN+qnF781pV5HFXefsUYRnA+K8bKuIvFIWRmhU3lYKSKONnH5O2rpva0O8FHKK4wJav1+4lFCHNu+q8uuKno3ZK2cYT+8heCxS+wgvD7HG5g3CPwCRqaf2RZnCJYPwKkuC5QBz78RUnNHdgHs4l336evDKWVGxpaMJ5rOkr7Kb8BxC8lEowY7Jr8F1lovDlsWle5QlSAmJEdoPeToZrsDaifS+NR8lSJndghq06+2/CB2snDkjTO5wYHNS61SvgrNJ5F/yzEtyBnQRHk5dgaWffiPX3+eFJQJF4FvsFyQl/o1wYv8tyOwmNinI7ydUQ+zTbWWknN8vmTACqVt0by7PsUtWeEx61wBosXeTImH/gc9Codw/zFBj3S/lp3zZwbNzevbU2hc0iwVW0IddgBqees2cGm8IW4XSkTopaS9WOaWm1nCLctMoPaYvK346x7EfUsuZq8Vxm0T7mQ5u3wTgzhkPGIuWAxJTAjBgkqhkiG9w0BCRUxFgQU4qvpSIEIq6oU1nN02OT/3fbkXckwMTAhMAkGBSsOAwIaBQAEFEJpWY1lMSxS2Fqf1u8Dr9gUQ4EBBAgkOzuDEbEkQQICCAA=";
        /// <summary>
        /// Static, so the certificate is loaded once per process and shared by every secure server.
        /// The validation callback compares against this same instance.
        /// </summary>
        static readonly X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(TestCertificate), "");
        /// <summary>
        /// Null unless the server was made through Secure; Dispose checks it.
        /// </summary>
        readonly TcpListener secureListener;

        /// <summary>
        /// Private and reached only through Secure. The bool only selects this overload; its value
        /// is never read.
        /// </summary>
        LocalHttpServer(Func<Request, Tuple<int, string>> handler, bool secure)
        {
            this.handler = handler;
            // Replaces the process-wide callback that ServicePointManager-based clients such as
            // HttpWebRequest consult. It accepts a certificate that passes normal validation, or
            // one whose hash equals this server's certificate. Dispose does not reset it.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                errors == SslPolicyErrors.None || (cert != null && cert.GetCertHashString() == certificate.GetCertHashString());
            // This listener keeps its own port-0 binding, so no probe is needed to find the port.
            secureListener = new TcpListener(IPAddress.Loopback, 0);
            secureListener.Start();
            BaseUrl = "https://127.0.0.1:" + ((IPEndPoint)secureListener.LocalEndpoint).Port;
            new Thread(ServeSecure) { IsBackground = true }.Start();
        }

        public static LocalHttpServer Secure(Func<Request, Tuple<int, string>> handler)
        {
            return new LocalHttpServer(handler, true);
        }

        // One request per connection: the head is read up to the blank line, then Content-Length bytes of body.
        void ServeSecure()
        {
            // The loop ends only when AcceptTcpClient throws, as it does once Dispose stops the
            // listener.
            while (true)
            {
                TcpClient client;
                try { client = secureListener.AcceptTcpClient(); }
                catch { return; }
                // Each connection is closed after one answer, which matches the "Connection:
                // close" header that is sent.
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    // Only IOException is caught, so a dropped connection ends that one exchange
                    // and the loop goes on to accept the next. Any other exception ends the
                    // thread.
                    try
                    {
                        // TLS handshake using the static certificate.
                        ssl.AuthenticateAsServer(certificate);
                        var head = new StringBuilder();
                        // Reads a byte at a time, so no body bytes are consumed as part of the
                        // head. It stops early if the stream ends before the blank line.
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                        {
                            int b = ssl.ReadByte();
                            if (b < 0) break;
                            head.Append((char)b);
                        }
                        // Dropping empty entries removes the blank line that ends the head. The
                        // first remaining line is the request line, such as "POST /a/query?x=1
                        // HTTP/1.1".
                        string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        // Index 0 is the method and index 1 the target, including any query
                        // string.
                        string[] requestLine = lines[0].Split(' ');
                        int length = 0;
                        foreach (string line in lines)
                        {
                            // 15 is the length of "Content-Length:", so "Content-Length: 42" gives
                            // 42. With no such header the body stays empty.
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                length = int.Parse(line.Substring(15).Trim());
                            // HttpWebRequest sends this header on POST by default and waits before
                            // sending the body. The interim 100 reply lets it send the body at
                            // once.
                            if (line.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                                ssl.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                        }
                        var body = new byte[length];
                        // Read may return fewer bytes than asked for, so the loop repeats. If the
                        // connection ends early, the unread bytes stay zero.
                        for (int read = 0; read < length; )
                        {
                            int n = ssl.Read(body, read, length - read);
                            if (n <= 0) break;
                            read += n;
                        }
                        // Prefixing BaseUrl turns the origin-form target into an absolute Uri, so
                        // AbsolutePath and Query split the same way as in the HttpListener path.
                        // Query keeps its '?'.
                        var url = new Uri(BaseUrl + requestLine[1]);
                        string text = Encoding.UTF8.GetString(body);
                        var request = new Request { Method = requestLine[0], Path = url.AbsolutePath, Query = url.Query, Body = text, Form = ParseForm(text) };
                        lock (Requests)
                            Requests.Add(request);
                        // The handler runs on this server thread, one request at a time.
                        var answer = handler(request);
                        var bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? "");
                        // The client relies on the status code; the reason phrase "X" is just
                        // filler text. Content-Length tells the client where the body ends.
                        ssl.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + answer.Item1 + " X\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
                        ssl.Write(bytes);
                        ssl.Flush();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        void Serve()
        {
            // Stops once the listener is closed. GetContext throwing after Dispose also ends the
            // thread through the catch.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                string body;
                // The whole body is read as UTF-8 before the request is recorded.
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
                // The status code and ContentLength64 are set before the output stream is written,
                // as HttpListener requires for a non-chunked response.
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Close sends the response and releases the connection.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Decodes application/x-www-form-urlencoded text. '+' becomes a space before unescaping,
        /// so an encoded "%2B" stays '+'. For example, "a=1+2&amp;b=%2B&amp;c" gives a="1 2",
        /// b="+", c="". Splitting into at most 2 parts keeps later '=' characters inside the value.
        /// An empty body gives an empty collection, and a repeated key reads back comma-joined
        /// through the indexer.
        /// </summary>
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

        /// <summary>
        /// Stopping the secure listener makes AcceptTcpClient throw, and closing the HTTP listener
        /// makes GetContext throw; each ends its serving thread.
        /// </summary>
        public void Dispose()
        {
            if (secureListener != null)
                secureListener.Stop();
            listener.Close();
        }
    }
}
