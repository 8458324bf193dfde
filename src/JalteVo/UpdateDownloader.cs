using System.Text.Json;

namespace JalteVo;

internal static class UpdateDownloader
{
    public static async Task<(string SetupPath, string BackupPath)> DownloadAsync(IProgress<string> progress)
    {
        using var manifest = await UpdateService.GetManifestAsync();
        return await DownloadAsync(manifest.RootElement, progress);
    }

    /// <summary>
    /// Downloads the manifest's setup into the launcher's data folder, beside cliente.txt. A setup
    /// that fails the SHA-256 check is deleted before the exception leaves.
    /// </summary>
    internal static async Task<(string SetupPath, string BackupPath)> DownloadAsync(JsonElement manifest, IProgress<string> progress)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvteBex");
        Directory.CreateDirectory(folder);
        var setup = manifest.GetProperty("setup");
        var path = Path.Combine(folder, "EvteBexSetup.exe");
        await UpdateService.DownloadAsync(setup.GetProperty("url").GetString()!, setup.GetProperty("sha256").GetString()!, path, progress);
        return (path, Path.Combine(folder, "launcher.bak"));
    }
}
