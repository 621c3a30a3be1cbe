// Stand-in for the firmware server (GET firmware-list, GET fwlt/<name>) and the log-upload
// server (POST log) that OTA_utility and debug_upl_HTTPS call. It serves the files of a firmware
// folder and stores uploaded logs under an upload folder, on http://127.0.0.1:<port>/.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class FirmwareAndLogServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        // firmware/ as copied next to this dll
        public static string DefaultFirmwareFolder => Path.Combine(AppContext.BaseDirectory, "firmware");

        public string BaseUrl { get; }

        public string FirmwareFolder { get; }

        public string UploadFolder { get; }

        // port 0 takes a free port
        public FirmwareAndLogServer(string firmwareFolder, string uploadFolder, int port = 0)
        {
            FirmwareFolder = firmwareFolder;
            UploadFolder = uploadFolder;
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => answer(ctx));
            }
        }

        private void answer(HttpListenerContext ctx)
        {
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
            string method = ctx.Request.HttpMethod;
            int code = 404;
            object body = new { status = "404", error = "Not found" };

            if (method == "GET" && path == "/firmware-list")
            {
                code = 200;
                body = new { firmware = firmware_names() };
            }
            else if (method == "GET" && path.StartsWith("/fwlt/"))
            {
                string name = path.Substring("/fwlt/".Length);
                if (firmware_names().Contains(name))
                {
                    byte[] data = File.ReadAllBytes(Path.Combine(FirmwareFolder, name));
                    code = 200;
                    body = new { firmware = new[] { new { nome = name, base64data = Convert.ToBase64String(data), checksum = Convert.ToBase64String(SHA256.HashData(data)) } } };
                }
            }
            else if (method == "POST" && path == "/log")
            {
                (code, body) = store_log(ctx.Request);
            }

            byte[] text = JsonSerializer.SerializeToUtf8Bytes(body);
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = text.Length;
            ctx.Response.OutputStream.Write(text, 0, text.Length);
            ctx.Response.Close();
        }

        // ordinal order of the names: the versions are zero padded, so the newest of each kind is last
        private string[] firmware_names()
        {
            return Directory.GetFiles(FirmwareFolder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // body {name, folder, base64}: the decoded file goes to <UploadFolder>/<folder>/<name>
        private (int, object) store_log(HttpListenerRequest request)
        {
            try
            {
                using StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8);
                using JsonDocument doc = JsonDocument.Parse(reader.ReadToEnd());
                string name = doc.RootElement.GetProperty("name").GetString();
                string folder = doc.RootElement.GetProperty("folder").GetString();
                byte[] data = Convert.FromBase64String(doc.RootElement.GetProperty("base64").GetString());
                if (!is_plain_name(name) || !is_plain_name(folder))
                    return (400, new { status = "400", error = "Invalid name or folder" });
                Directory.CreateDirectory(Path.Combine(UploadFolder, folder));
                File.WriteAllBytes(Path.Combine(UploadFolder, folder, name), data);
                return (200, new { status = "200", message = "File salvato con successo" });
            }
            catch (Exception exc)
            {
                return (400, new { status = "400", error = exc.Message });
            }
        }

        // one path segment, so that nothing is written outside UploadFolder
        private static bool is_plain_name(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && Path.GetFileName(name) == name && !name.Contains('\\');
        }
    }
}
