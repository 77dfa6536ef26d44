// Stand-in for the exchange-rates web service (openexchangerates.org): answers latest.json on 127.0.0.1 from a rates file.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace RatesServer
{
    /// <summary>
    /// RatesServer PORT RATESFILE: serves http://127.0.0.1:PORT/api/latest.json until it is stopped
    /// (Ctrl+C). The rates file is a JSON object of currency codes and units per US dollar, e.g.
    /// {"USD": 1, "GBP": 0.8}, which may hold // comments; it is read again for each request.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || !File.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: RatesServer PORT RATESFILE");
                return 2;
            }
            using (var server = new Server(port, args[1]))
            {
                Console.WriteLine("rates from " + args[1] + " at " + server.Address + "api/latest.json?app_id=...");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }

    /// <summary>
    /// The service on one port: GET /api/latest.json?app_id=ID answers
    /// {"base":"USD","timestamp":SECONDS,"rates":{CODE:RATE,...}} with every code of the rates file;
    /// without an app_id it answers 401, as the service does; any other path 404.
    /// </summary>
    public class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string ratesFile;

        public Server(int port, string ratesFile)
        {
            this.ratesFile = ratesFile;
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "RatesServer" }.Start();
        }

        public string Address { get; }

        /// <summary>How many requests for the rates it has answered with them.</summary>
        public int RatesSent { get; private set; }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context.Request, context.Response);
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body;
            if (request.HttpMethod != "GET" || request.Url.AbsolutePath != "/api/latest.json")
            {
                response.StatusCode = 404;
                body = Error(404, "not_found", "Only /api/latest.json is served here.");
            }
            else if (string.IsNullOrEmpty(request.QueryString["app_id"]))
            {
                response.StatusCode = 401;
                body = Error(401, "missing_app_id", "No app_id was given.");
            }
            else
            {
                var reply = new JsonObject
                {
                    ["base"] = "USD",
                    ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["rates"] = JsonNode.Parse(File.ReadAllText(ratesFile), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }),
                };
                body = reply.ToJsonString();
                RatesSent++;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            // Each reply closes its connection, so no kept-alive connection outlives a stopped server.
            response.KeepAlive = false;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static string Error(int status, string message, string description)
        {
            return new JsonObject { ["error"] = true, ["status"] = status, ["message"] = message, ["description"] = description }.ToJsonString();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
