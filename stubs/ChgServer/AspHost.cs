// Stand-in for the web server (IIS/xsp) in front of the app's ASMX service: runs one request
// through ASP.NET (HttpRuntime) inside the site's application domain and hands back the reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ChgServer
{
    [Serializable]
    public class Reply
    {
        public int Status;
        public string[] Headers;
        public byte[] Body;
    }

    public class AspHost : MarshalByRefObject
    {
        public int Port { get; set; }

        public Reply Process(string verb, string path, string query, string[] headers, byte[] body)
        {
            var worker = new Worker(verb, path, query, headers, body, Port);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            return new Reply { Status = worker.Status, Headers = worker.ResponseHeaders.ToArray(), Body = worker.Output.ToArray() };
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    class Worker : SimpleWorkerRequest
    {
        readonly string verb;
        readonly string path;
        readonly string[] headers;
        readonly byte[] body;
        readonly int port;

        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public readonly MemoryStream Output = new MemoryStream();
        public readonly List<string> ResponseHeaders = new List<string>();
        public int Status = 200;

        public Worker(string verb, string path, string query, string[] headers, byte[] body, int port)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            this.verb = verb;
            this.path = path;
            this.headers = headers;
            this.body = body;
            this.port = port;
        }

        public override string GetHttpVerbName() { return verb; }
        public override string GetHttpVersion() { return "HTTP/1.1"; }
        public override string GetUriPath() { return path; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return port; }
        public override string GetServerName() { return "127.0.0.1"; }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            for (int i = 0; i < headers.Length; i += 2)
            {
                if (string.Equals(headers[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return headers[i + 1];
                }
            }
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            var unknown = new List<string[]>();
            for (int i = 0; i < headers.Length; i += 2)
            {
                if (GetKnownRequestHeaderIndex(headers[i]) < 0)
                {
                    unknown.Add(new[] { headers[i], headers[i + 1] });
                }
            }
            return unknown.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            ResponseHeaders.Add(name);
            ResponseHeaders.Add(value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            Output.Write(data, 0, length);
        }

        /// <summary>
        /// Flushes send nothing here: all output stays in Output until EndOfRequest, whereas a web
        /// server passes flushed output on to the client at once.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            Done.Set();
        }
    }
}
