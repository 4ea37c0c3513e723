// Stand-in for the vendor's HTTPS API that the engine calls (QUALAREN DataAccess/HttpDataLoader.cs, IxriraHttpClient.cs):
// IP info, static data and load (gzipped JSON), billing lines, PPTP VerifyLogin, and each
// server's plain-HTTP speed-test endpoints (ServerTesterNew.cs: payload, upload). Its data is data.json beside this
// file (accounts, geo by network, servers, groups, plans, version), read on every request; the OpenVPN client config
// is the one the VPN server's start step writes. HTTPS on 443, HTTP on 80.
// Settings (command line): --Data=<data.json> --Cert=<pem> --Key=<pem> --Addresses=127.0.0.1[,...]
// --Late=10.8.0.1[,...] (bound once the address appears) --ConfigFile=<client half>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Nornevik.Stubs.Api
{
    public static class Program
    {
        private static string _dataPath;
        private static string _configFilePath;

        public static async Task Main(string[] args)
        {
            IConfiguration settings = new ConfigurationBuilder().AddCommandLine(args).Build();
            _dataPath = Path.GetFullPath(settings["Data"]);
            _configFilePath = settings["ConfigFile"];

            X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(settings["Cert"], settings["Key"]);

            // 127.0.0.1 (or the given list) and every server's address from the data.
            List<string> addresses = ListSplit(settings["Addresses"] ?? "127.0.0.1")
                .Concat(DataLoad()["servers"].AsArray().Select(server => (string)server["ip"]))
                .Distinct().ToList();

            // Addresses that come and go (the VPN server's tunnel end) get their own listener while they exist.
            foreach (string address in ListSplit(settings["Late"] ?? string.Empty))
            {
                _ = Task.Run(async () =>
                {
                    WebApplication late = null;
                    while (true)
                    {
                        bool present = AddressPresent(address);
                        if (present && late == null)
                        {
                            Console.WriteLine("Address {0} is up; listening on it.", address);
                            late = AppBuild(args, new[] { address }, certificate);
                            await late.StartAsync();
                        }
                        else if (!present && late != null)
                        {
                            Console.WriteLine("Address {0} is gone; listener closed.", address);
                            await late.StopAsync();
                            await late.DisposeAsync();
                            late = null;
                        }

                        await Task.Delay(1000);
                    }
                });
            }

            await AppBuild(args, addresses, certificate).RunAsync();
        }

        private static WebApplication AppBuild(string[] args, IEnumerable<string> addresses, X509Certificate2 certificate)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Limits.MaxRequestBodySize = null;
                foreach (IPAddress address in addresses.Select(IPAddress.Parse))
                {
                    options.Listen(address, 80);
                    options.Listen(address, 443, listen => listen.UseHttps(certificate));
                }
            });

            WebApplication app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next(context);
                Console.WriteLine("{0} {1} {2}{3}{4} -> {5}", RemoteAddressGet(context), context.Request.Method,
                    context.Request.Host, context.Request.Path, context.Request.QueryString, context.Response.StatusCode);
            });

            app.Map("/json", IpInfoGet);
            app.Map("/clientapi/json-gz/all_osx", StaticDataGet);
            app.Map("/clientapi/json-gz/load", () => Results.Bytes(Gzip(new JsonObject
            {
                ["timestamp"] = TimestampGet(),
                ["load"] = LoadGet(DataLoad())
            }), "application/octet-stream"));
            app.Map("/vpncontrol/accounts/info28/{user}/{hash}", BillingGet);
            app.Map("/pptpfetch", VerifyLogin);
            app.Map("/payload/{size}.bin", PayloadGet);
            app.Map("/upload", async (HttpRequest request) =>
            {
                await request.Body.CopyToAsync(Stream.Null);
                return Results.Text("OK");
            });

            return app;
        }

        /// <summary>The caller's own address with the geo of the first network in the data that holds it.</summary>
        private static IResult IpInfoGet(HttpContext context)
        {
            IPAddress remote = RemoteAddressGet(context);
            var result = new JsonObject();

            JsonNode geo = DataLoad()["geo"].AsArray().FirstOrDefault(item => IPNetwork.Parse((string)item["net"]).Contains(remote));
            if (geo != null)
            {
                foreach (KeyValuePair<string, JsonNode> field in geo.AsObject().Where(field => field.Key != "net"))
                {
                    result[field.Key] = field.Value?.DeepClone();
                }
            }

            result["IP"] = remote.ToString();

            return Results.Text(result.ToJsonString(), "application/json");
        }

        private static IResult StaticDataGet()
        {
            JsonObject data = DataLoad();
            var result = new JsonObject
            {
                ["timestamp"] = TimestampGet(),
                ["openvpnProto"] = data["openvpnProto"]?.DeepClone(),
                ["version_osx"] = data["version_osx"]?.DeepClone(),
                ["config"] = File.ReadAllText(_configFilePath),
                ["plans"] = data["plans"]?.DeepClone(),
                ["servers"] = data["servers"]?.DeepClone(),
                ["groups"] = data["groups"]?.DeepClone(),
                ["load"] = LoadGet(data)
            };

            return Results.Bytes(Gzip(result), "application/octet-stream");
        }

        /// <summary>A new load figure for each server on every call; ovpn and pptp split it.</summary>
        private static JsonArray LoadGet(JsonObject data)
        {
            var load = new JsonArray();
            foreach (JsonNode server in data["servers"].AsArray())
            {
                int capacity = (int)server["capacity"];
                int current = Random.Shared.Next(0, capacity + 1);
                int pptp = (bool)server["pptp"] ? Random.Shared.Next(0, current + 1) : 0;
                load.Add(new JsonObject
                {
                    ["ip"] = (string)server["ip"],
                    ["cap"] = capacity,
                    ["load"] = current,
                    ["ovpn"] = current - pptp,
                    ["pptp"] = pptp
                });
            }

            return load;
        }

        /// <summary>KEY:value lines of the account whose name (any case) and password MD5 match; else ERROR.</summary>
        private static IResult BillingGet(string user, string hash)
        {
            JsonNode account = AccountFind(user);
            if (account == null || !string.Equals(Md5Get((string)account["password"]), hash, StringComparison.OrdinalIgnoreCase))
            {
                return Results.Text("ERROR:Login Invalid\n");
            }

            var text = new StringBuilder();
            text.Append("USERNAME:").Append((string)account["user"]).Append('\n');
            foreach (KeyValuePair<string, JsonNode> field in account["billing"].AsObject())
            {
                text.Append(field.Key).Append(':').Append((string)field.Value).Append('\n');
            }

            return Results.Text(text.ToString());
        }

        /// <summary>u and p from a form body: PPTP|pptp password, WRONGCASE|name, or ERROR|message.</summary>
        private static async Task<IResult> VerifyLogin(HttpRequest request)
        {
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            Dictionary<string, Microsoft.Extensions.Primitives.StringValues> form = QueryHelpers.ParseQuery(body);
            string user = form.GetValueOrDefault("u").ToString();
            string password = form.GetValueOrDefault("p").ToString();

            JsonNode account = AccountFind(user);
            if (account == null || (string)account["password"] != password)
            {
                return Results.Text("ERROR|Login incorrect");
            }

            if ((string)account["user"] != user)
            {
                return Results.Text("WRONGCASE|" + (string)account["user"]);
            }

            return Results.Text("PPTP|" + (string)account["pptp"]);
        }

        /// <summary>That many bytes: "100KB", "1MB" (binary units) or a plain byte count.</summary>
        private static async Task PayloadGet(HttpContext context, string size)
        {
            long multiplier = size.EndsWith("KB") ? 1024 : size.EndsWith("MB") ? 1024 * 1024 : 1;
            if (!long.TryParse(size.TrimEnd('K', 'M', 'B'), out long count))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            count *= multiplier;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength = count;

            byte[] chunk = Enumerable.Repeat((byte)'x', 64 * 1024).ToArray();
            for (long sent = 0; sent < count; sent += chunk.Length)
            {
                await context.Response.Body.WriteAsync(chunk, 0, (int)Math.Min(chunk.Length, count - sent));
            }
        }

        /// <summary>The account of that name, in any case.</summary>
        private static JsonNode AccountFind(string user)
        {
            return DataLoad()["accounts"].AsArray().FirstOrDefault(account => string.Equals((string)account["user"], user, StringComparison.OrdinalIgnoreCase));
        }

        private static JsonObject DataLoad()
        {
            return JsonNode.Parse(File.ReadAllText(_dataPath)).AsObject();
        }

        private static byte[] Gzip(JsonObject value)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value.ToJsonString());
                gzip.Write(bytes, 0, bytes.Length);
            }

            return output.ToArray();
        }

        private static string Md5Get(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static string TimestampGet()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        private static IPAddress RemoteAddressGet(HttpContext context)
        {
            IPAddress remote = context.Connection.RemoteIpAddress;
            return remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4() : remote;
        }

        /// <summary>Whether the address is this machine's now: a socket can be bound to it.</summary>
        private static bool AddressPresent(string address)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Parse(address), 0));
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static IEnumerable<string> ListSplit(string list)
        {
            return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
