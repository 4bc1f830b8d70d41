// Stand-in for the app's SOAP web service host (the ASMX site on the original server). Hosts
// ChgService.asmx in its own ASP.NET application domain and serves it on 127.0.0.1 through an
// HttpListener. Port: first argument, else CHG_SERVER_PORT, else 8080.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace ChgServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CHG_SERVER_PORT");
            int port = string.IsNullOrEmpty(portText) ? 8080 : int.Parse(portText);

            string site = AppDomain.CurrentDomain.BaseDirectory;
            var host = (AspHost)ApplicationHost.CreateApplicationHost(typeof(AspHost), "/", site);
            host.Port = port;

            // The first request compiles the service; do it before telling anyone we are ready.
            Reply warm = host.Process("GET", "/ChgService.asmx", "wsdl", new string[0], new byte[0]);
            if (warm.Status != 200)
            {
                Console.Error.WriteLine("ChgServer: the service did not start: " + warm.Status + " " + System.Text.Encoding.UTF8.GetString(warm.Body));
                return 1;
            }

            var listener = new HttpListener();
            // Only the loopback address is listened on, so the service can be reached only from
            // this machine and not over the network.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("ChgServer listening on http://127.0.0.1:" + port + "/ChgService.asmx");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        static void Serve(AspHost host, HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                var headers = new List<string>();
                foreach (string name in request.Headers.AllKeys)
                {
                    headers.Add(name);
                    headers.Add(request.Headers[name]);
                }

                Reply reply = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers.ToArray(), body);

                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                for (int i = 0; i < reply.Headers.Length; i += 2)
                {
                    string name = reply.Headers[i];
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        response.ContentType = reply.Headers[i + 1];
                    }
                    else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) && !name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
                    {
                        response.AddHeader(name, reply.Headers[i + 1]);
                    }
                }
                // Each reply goes out whole with its length, and only after ASP.NET has finished
                // the request; a web server can instead stream a response to the client as the
                // page writes it.
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ChgServer: " + ex.Message);
                context.Response.Abort();
            }
        }
    }
}
