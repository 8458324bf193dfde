using System.Text.Json;

namespace JalteVo;

internal static class PatchManager
{
    public static async Task<string> UpdateAsync(string root)
    {
        using var manifest = await UpdateService.GetManifestAsync();
        return await UpdateAsync(root, manifest.RootElement);
    }

    /// <summary>
    /// Replaces each listed file that is missing under root or whose SHA-256 differs. A download
    /// goes beside its file and is put in place only once verified, so a failure keeps the old one.
    /// </summary>
    internal static async Task<string> UpdateAsync(string root, JsonElement manifest)
    {
        var updated = 0;
        foreach (var file in manifest.GetProperty("files").EnumerateArray())
        {
            var target = Path.Combine(root, file.GetProperty("path").GetString()!);
            var sha256 = file.GetProperty("sha256").GetString()!;
            if (File.Exists(target) && string.Equals(UpdateService.Sha256(target), sha256, StringComparison.OrdinalIgnoreCase)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            var download = target + ".tmp";
            await UpdateService.DownloadAsync(file.GetProperty("url").GetString()!, sha256, download);
            File.Copy(download, target, true);
            File.Delete(download);
            updated++;
        }
        return updated == 0 ? "El cliente ya esta actualizado." : $"Cliente actualizado: {updated} archivos.";
    }
}
