/*
 * Fetches the launcher's update manifest and downloads files checked against a SHA-256 hash.
 * GetManifestAsync gets the JSON and its detached signature from one base URL. It throws unless
 * UpdateSecurity.VerifyManifest accepts them, and only then parses the JSON. DownloadAsync streams
 * a file to disk and compares its Sha256 digest with the expected hex string. All requests share
 * one HttpClient that the static constructor configures once.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace JalteVo;

internal static class UpdateService
{
    private const string BaseUrl = "https://updates.example/updates/";
    private static readonly HttpClient Client;

    static UpdateService()
    {
        var handler = new HttpClientHandler { AllowAutoRedirect = false };
        // The 64 KiB buffer cap limits the manifest and signature reads. DownloadAsync streams
        // after reading only the headers, so its body is not buffered.
        Client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15), MaxResponseContentBufferSize = 65536 };
    }

    public static async Task<JsonDocument> GetManifestAsync()
    {
        var data = await Client.GetByteArrayAsync(BaseUrl + "launcher.json");
        var sig = await Client.GetByteArrayAsync(BaseUrl + "launcher.sig");
        // Verification runs on the raw bytes, including any BOM, so the BOM is stripped only
        // afterwards.
        if (!UpdateSecurity.VerifyManifest(data, sig))
            throw new InvalidOperationException("Firma digital invalida.");

        // quita el BOM UTF-8 si viene incluido
        var offset = (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
        return JsonDocument.Parse(data.AsMemory(offset));
    }

    /// <summary>
    /// Streams url to path, reporting the percentage when the size is known, and keeps the file
    /// only when its SHA-256 matches sha256; a failed download or a mismatch deletes it and throws.
    /// </summary>
    public static async Task DownloadAsync(string url, string sha256, string path, IProgress<string> progress = null)
    {
        try
        {
            using (var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            using (var input = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
            using (var output = File.Create(path))
            {
                // A missing Content-Length yields 0, which suppresses progress reports. For
                // example, 50 of 200 bytes reports 25%.
                var total = response.Content.Headers.ContentLength ?? 0;
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await output.WriteAsync(buffer, 0, read);
                    done += read;
                    if (total > 0) progress?.Report($"DESCARGANDO {done * 100 / total}%");
                }
            }
            if (!string.Equals(Sha256(path), sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Descarga no verificada: " + url);
        }
        catch
        {
            // Deletes the partial or unverified file. This runs after the using blocks have closed
            // the output stream.
            File.Delete(path);
            throw;
        }
    }

    public static string Sha256(string path)
    {
        using var sha = SHA256.Create();
        using var file = File.OpenRead(path);
        // Produces uppercase hex without dashes, which is why the caller compares without regard
        // to case.
        return BitConverter.ToString(sha.ComputeHash(file)).Replace("-", "");
    }
}
