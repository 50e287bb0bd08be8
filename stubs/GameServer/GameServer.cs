// Stand-in for the game's server: an HTTP server on 127.0.0.1 answering the commands the game posts
// (form field "c"). This file holds the listener, form parsing, the RSA key pair and the
// secure-request checks; Commands.cs holds the state and one handler per command; State.cs keeps
// the state in a file between starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Stubs.GameServer
{
    public sealed partial class GameServer : IDisposable
    {
        // A 1x1 PNG served for the lucky chest's prize images.
        static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        readonly HttpListener listener;
        readonly RSA rsa = RSA.Create(2048);
        readonly string publicPem;
        readonly object gate = new object();

        /// <summary>The origin, e.g. "http://127.0.0.1:PORT" (no trailing slash).</summary>
        public string Url { get; }

        /// <summary>When false (the default) do_charge answers unpaid; only a test sets it.</summary>
        public bool BillingPays { get; set; }

        /// <summary>The version get_game_info names; a newer one makes the game prompt for an update.</summary>
        public string GameVersion { get; set; } = "1.0.0";

        /// <summary>Test hook: the leaderboard then holds only COUNT subscribed players, "Runner 1" first (COUNT * 100) to "Runner COUNT" (100).</summary>
        public void SeedBoard(int count)
        {
            lock (gate)
            {
                foreach (var p in players.Values) p.Best = 0;
                for (int i = 1; i <= count; i++)
                {
                    var p = NewPlayer(nextUserId++);
                    p.Name = "Runner " + i; p.NameUpdated = true; p.Telco = true;
                    Record(p, (count + 1 - i) * 100);
                }
                Save();
            }
        }

        GameServer(HttpListener listener, string url, string stateFile)
        {
            this.listener = listener;
            Url = url;
            this.stateFile = stateFile;
            publicPem = rsa.ExportSubjectPublicKeyInfoPem();
            Seed();
        }

        /// <summary>
        /// Starts the server on a free loopback port. With a state file, the players are read from
        /// it when it exists (else seeded afresh) and it is written after each request that may
        /// change them; without one, the state lives in memory only.
        /// </summary>
        public static GameServer Start(string stateFile = null)
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { l.Start(); }
                catch (HttpListenerException) when (attempt < 20) { l.Close(); continue; }
                var server = new GameServer(l, "http://127.0.0.1:" + port, stateFile);
                Task.Run(server.Loop);
                return server;
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
            rsa.Dispose();
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; } // stopped
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                var req = ctx.Request;
                if (req.HttpMethod == "GET" && req.Url.AbsolutePath.StartsWith("/prize/", StringComparison.Ordinal))
                {
                    Write(ctx.Response, Png, "image/png");
                    return;
                }
                var form = ReadForm(req);
                object reply;
                lock (gate)
                {
                    try
                    {
                        reply = Handle(form);
                        if (!ReadOnlyCommands.Contains(Get(form, "c"))) Save();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("GameServer: " + e);
                        reply = Fail("500", "Server error.");
                    }
                }
                Write(ctx.Response, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)), "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + e.Message);
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }

        static void Write(HttpListenerResponse r, byte[] body, string type)
        {
            r.StatusCode = 200;
            r.ContentType = type;
            r.ContentLength64 = body.Length;
            r.OutputStream.Write(body, 0, body.Length);
            r.Close();
        }

        // ---- forms ----

        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var f = new Dictionary<string, string>();
            ParseUrlEncoded(req.Url.Query.TrimStart('?'), f);
            if (!req.HasEntityBody) return f;
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string type = req.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
                ParseMultipart(body, type.Substring(b + 9).Split(';')[0].Trim('"', ' '), f);
            else
                ParseUrlEncoded(body, f);
            return f;
        }

        static void ParseUrlEncoded(string text, Dictionary<string, string> f)
        {
            foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
                f[key] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
            }
        }

        static void ParseMultipart(string body, string boundary, Dictionary<string, string> f)
        {
            foreach (var part in body.Split("--" + boundary))
            {
                int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (head < 0) continue;
                var name = Regex.Match(part.Substring(0, head), "name=\"?([^\";\r\n]*)");
                if (!name.Success) continue;
                string value = part.Substring(head + 4);
                f[name.Groups[1].Value] = value.EndsWith("\r\n", StringComparison.Ordinal) ? value.Substring(0, value.Length - 2) : value;
            }
        }

        static string Get(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) && v != null ? v : "";

        static int Int(Dictionary<string, string> f, string key, int fallback) => int.TryParse(Get(f, key), out int n) ? n : fallback;

        // ---- replies ----

        static object Fail(string status, string description) => new { status, result = "failed", description };

        static object Ok(object data = null, string description = "Success") =>
            data == null ? (object)new { status = "200", result = "success", description }
                         : new { status = "200", result = "success", description, data };

        // ---- secure key material and requests ----

        /// <summary>Padded URL-safe base64, which the game reads back with Utils.FromUrlSafeBase64.</summary>
        static string UrlB64(byte[] bytes) => Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');

        static string Sha256Hex(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        static string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        /// <summary>A password-protected zip holding the PEM public key as its single entry.</summary>
        byte[] KeyZip(string password)
        {
            using (var zip = new Ionic.Zip.ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.Password = password;
                zip.AddEntry("public.pem", Encoding.ASCII.GetBytes(publicPem));
                zip.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Checks a secure request as the game builds it: "code" is the RSA (PKCS#1 v1.5) encryption
        /// of "k=v&amp;k=v", standard base64; "hash" is the lowercase hex SHA-256 of the plain form's
        /// values concatenated in form order (the game hashes them still URL-encoded). The values are
        /// taken from the decrypted text when there, else from the posted form. Returns the decrypted
        /// fields, or null when the code cannot be decrypted or the hash does not match.
        /// </summary>
        Dictionary<string, string> Secure(Dictionary<string, string> f, params string[] order)
        {
            try
            {
                // A "+" sent unencoded arrives as a space after form decoding.
                byte[] cipher = Convert.FromBase64String(Get(f, "code").Replace(' ', '+'));
                var fields = new Dictionary<string, string>();
                ParseUrlEncoded(Encoding.UTF8.GetString(rsa.Decrypt(cipher, RSAEncryptionPadding.Pkcs1)), fields);
                var values = order.Select(k => fields.TryGetValue(k, out var v) ? v : Get(f, k)).ToList();
                string hash = Get(f, "hash").ToLowerInvariant();
                bool ok = hash == Sha256Hex(string.Concat(values))
                       || hash == Sha256Hex(string.Concat(values.Select(WebUtility.UrlEncode)));
                return ok ? fields : null;
            }
            catch (FormatException) { return null; }
            catch (CryptographicException) { return null; }
        }
    }
}
