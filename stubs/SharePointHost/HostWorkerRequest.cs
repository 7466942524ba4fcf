// Stand-in host: one request handed to ASP.NET in-process, carrying the method, the path info, the body and its headers,
// and keeping the status and headers of the response; Done is set when ASP.NET has finished the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace SharePointHost
{
    public class HostWorkerRequest : SimpleWorkerRequest
    {
        private readonly string method;
        private readonly byte[] body;
        private readonly string contentType;
        private readonly string path;
        private readonly string pathInfo = string.Empty;

        public HostWorkerRequest(string page, string query, string method, byte[] body, string contentType, TextWriter output)
            : base(page, query, output)
        {
            this.method = method;
            this.body = body ?? new byte[0];
            this.contentType = contentType;
            path = "/" + page;
            // A page method's URL (Page.aspx/Method) names the page's file, and after it the path info.
            for (int slash = path.IndexOf('/', 1); slash > 0; slash = path.IndexOf('/', slash + 1))
            {
                if (File.Exists(Translate(path.Substring(0, slash))))
                {
                    pathInfo = path.Substring(slash);
                    path = path.Substring(0, slash);
                    break;
                }
            }
        }

        public int Status { get; private set; } = 200;

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ManualResetEvent Done { get; } = new ManualResetEvent(false);

        /// <summary>
        /// SimpleWorkerRequest itself always reports GET. Returning the given verb is what lets a
        /// POST and its body reach the page.
        /// </summary>
        public override string GetHttpVerbName() { return method; }

        public override string GetServerName() { return "localhost"; }

        // The file is found on disk (a folder such as ESRI.ArcGIS.Mapping.SharePoint is no file with path info).
        public override string GetUriPath() { return path + pathInfo; }

        public override string GetFilePath() { return path; }

        public override string GetPathInfo() { return pathInfo; }

        public override string GetFilePathTranslated() { return Translate(path); }

        private static string Translate(string virtualPath) { return HttpRuntime.AppDomainAppPath + virtualPath.Substring(1).Replace('/', System.IO.Path.DirectorySeparatorChar); }

        public override string GetKnownRequestHeader(int index)
        {
            switch (index)
            {
                case HeaderContentType: return body.Length > 0 ? contentType : null;
                case HeaderContentLength: return body.Length > 0 ? body.Length.ToString() : null;
                case HeaderHost: return "localhost";
                default: return base.GetKnownRequestHeader(index);
            }
        }

        public override byte[] GetPreloadedEntityBody() { return body; }

        public override int GetPreloadedEntityBodyLength() { return body.Length; }

        public override int GetTotalEntityBodyLength() { return body.Length; }

        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
            base.SendStatus(statusCode, statusDescription);
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            Headers[GetKnownResponseHeaderName(index)] = value;
            base.SendKnownResponseHeader(index, value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Headers[name] = value;
            base.SendUnknownResponseHeader(name, value);
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            Done.Set();
        }
    }
}
