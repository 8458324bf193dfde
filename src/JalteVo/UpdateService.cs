using System.Net.Http;
using System.Text.Json;

namespace JalteVo;

internal static class UpdateService
{
    private const string BaseUrl = "https://updates.example/updates/";
    private static readonly HttpClient Client;

    static UpdateService()
    {
        // Redirects aren't followed; a 3xx response makes GetByteArrayAsync throw.
        var handler = new HttpClientHandler { AllowAutoRedirect = false };
        // Responses over 64 KiB throw instead of buffering.
        Client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15), MaxResponseContentBufferSize = 65536 };
    }

    public static async Task<JsonDocument> GetManifestAsync()
    {
        var data = await Client.GetByteArrayAsync(BaseUrl + "launcher.json");
        var sig = await Client.GetByteArrayAsync(BaseUrl + "launcher.sig");
        // Checked before the BOM is stripped, so the signature covers the file exactly as served.
        if (!UpdateSecurity.VerifyManifest(data, sig))
            throw new InvalidOperationException("Firma digital invalida.");

        // quita el BOM UTF-8 si viene incluido
        var offset = (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
        return JsonDocument.Parse(data.AsMemory(offset));
    }
}
