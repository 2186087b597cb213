// Stand-in for the game server the player account talks to: keeps per account what the account sends
// ("key=value" lines, POST /credits) and answers a login (POST /login, body "id=...") with it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// A small HTTP service on 127.0.0.1; runs until killed.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> accounts = new ConcurrentDictionary<string, string>();

        public Server(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Serve();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 47811;
            using (new Server(port))
            {
                Console.WriteLine("Game server on http://127.0.0.1:" + port + "/ (Ctrl+C ends it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string id = IdOf(body), answer = "";
            if (id == null)
            {
                context.Response.StatusCode = 400;
            }
            else if (context.Request.Url.AbsolutePath == "/credits")
            {
                accounts[id] = body;
            }
            else if (context.Request.Url.AbsolutePath == "/login")
            {
                accounts.TryGetValue(id, out answer);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string IdOf(string body)
        {
            foreach (string line in body.Split('\n'))
            {
                if (line.StartsWith("id=") && line.Length > 3)
                {
                    return line.Substring(3).Trim();
                }
            }
            return null;
        }
    }
}
