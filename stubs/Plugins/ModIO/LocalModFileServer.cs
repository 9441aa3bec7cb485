// Stand-in helper for the mod.io plug-in: serves the uploaded mod files of the run over HTTP on 127.0.0.1 (a free port),
// so the download addresses the service gives out can be fetched as from the real service.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ModIO
{
    internal static class LocalModFileServer
    {
        static readonly Dictionary<string, byte[]> s_Files = new Dictionary<string, byte[]>();
        static HttpListener s_Listener;
        static string s_BaseUrl;

        /// <summary>The server's address, ending in '/'; the server starts on first use.</summary>
        internal static string BaseUrl
        {
            get
            {
                lock (s_Files)
                {
                    if (s_Listener == null) Start();
                    return s_BaseUrl;
                }
            }
        }

        /// <summary>Serves the bytes at the path (below BaseUrl) and gives the full address.</summary>
        internal static string Publish(string path, byte[] data)
        {
            string url = BaseUrl + path;
            lock (s_Files) s_Files["/" + path] = data;
            return url;
        }

        static void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            s_BaseUrl = $"http://127.0.0.1:{port}/";
            s_Listener = new HttpListener();
            s_Listener.Prefixes.Add(s_BaseUrl);
            s_Listener.Start();
            Task.Run(Serve);
        }

        static async Task Serve()
        {
            while (s_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await s_Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] data;
                lock (s_Files) s_Files.TryGetValue(context.Request.Url.AbsolutePath, out data);
                try
                {
                    if (data == null) context.Response.StatusCode = 404;
                    else
                    {
                        context.Response.ContentType = "application/zip";
                        context.Response.ContentLength64 = data.Length;
                        await context.Response.OutputStream.WriteAsync(data, 0, data.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away; nothing to answer.
                }
            }
        }
    }
}
