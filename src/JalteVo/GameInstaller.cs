using System.IO.Compression;

namespace JalteVo;

internal static class GameInstaller
{
    /// <summary>
    /// Extracts every entry of the ZIP package into destination off the UI thread, overwriting
    /// files already there, and reports the share of entries done.
    /// </summary>
    public static Task InstallAsync(string package, string destination, IProgress<string> progress) => Task.Run(() =>
    {
        using var zip = ZipFile.OpenRead(package);
        Directory.CreateDirectory(destination);
        var done = 0;
        foreach (var entry in zip.Entries)
        {
            var target = Path.Combine(destination, entry.FullName);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // Folder entries have an empty name and only need the folder itself.
            if (entry.Name.Length > 0) entry.ExtractToFile(target, true);
            progress.Report($"INSTALANDO {++done * 100 / zip.Entries.Count}%");
        }
    });
}
