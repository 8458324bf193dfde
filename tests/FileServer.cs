/*
 * Runs a throwaway HTTP server on a free loopback port that answers each request with text from a
 * fixed name-to-text map. It also builds the SHA-256 strings and manifest JSON elements that the
 * update and patch tests pass to the code under test. Requests are served on a background loop
 * until Dispose closes the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace JalteVo.Tests;

// Serves fixed files from a loopback HttpListener, standing where the update server's URLs point.
internal sealed class FileServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    public string Url { get; }

    public FileServer(Dictionary<string, string> files)
    {
        // Binding a TcpListener to port 0 lets the OS pick a free port, which is released at once
        // so HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                // The key is the request path without its leading slash, so Url + "text" serves
                // files["text"]; an unknown key throws and ends the loop.
                var body = Encoding.UTF8.GetBytes(files[context.Request.Url.AbsolutePath.TrimStart('/')]);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Gives uppercase hex without dashes, the form the tests put into the manifest's sha256
    /// fields.
    /// </summary>
    public static string Sha256(string text) => BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");

    // A manifest in the signed launcher.json's format, as GetManifestAsync hands it on.
    public static JsonElement Manifest(object manifest) => JsonDocument.Parse(JsonSerializer.Serialize(manifest)).RootElement;

    public void Dispose() => listener.Close();
}
