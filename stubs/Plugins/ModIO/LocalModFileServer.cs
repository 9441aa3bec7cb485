// Stand-in helper for the mod.io plug-in: serves the mod files kept in LocalModService's folder over HTTP on 127.0.0.1
// (a free port), so the download addresses the service gives out can be fetched as from the real service.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ModIO
{
    internal static class LocalModFileServer
    {
        static readonly object s_Lock = new object();
        static HttpListener s_Listener;
        static string s_BaseUrl;

        /// <summary>The server's address, ending in '/'; the server starts on first use.</summary>
        internal static string BaseUrl
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Listener == null) Start();
                    return s_BaseUrl;
                }
            }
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
                // A mod file's address below BaseUrl is its path below the service's folder.
                string folder = LocalModService.Folder;
                string path = folder == null ? null : Path.GetFullPath(Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/')));
                byte[] data = path != null && path.StartsWith(Path.Combine(folder, "mods") + Path.DirectorySeparatorChar) && path.EndsWith(".zip") && File.Exists(path)
                    ? File.ReadAllBytes(path)
                    : null;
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
