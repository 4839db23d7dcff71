// Stand-in for the portal (not the real thing): answers GET /api/checkip with the caller's
// address as plain text, on 127.0.0.1 at the port given on the command line. Other paths get 404.
using System;
using System.Net;
using System.Text;

namespace PelnoMex.Stubs.Portal {
    public static class Program {
        public static void Main(string[] args) {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Portal stand-in listening on http://127.0.0.1:" + args[0] + "/");
            while (true) {
                var context = listener.GetContext();
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/api/checkip") {
                    var body = Encoding.UTF8.GetBytes(context.Request.RemoteEndPoint.Address.ToString());
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
    }
}
