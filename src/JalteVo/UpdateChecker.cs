using System.Text.Json;

namespace JalteVo;

internal static class UpdateChecker
{
    // The assembly version set by the build file, shown as major.minor.build.
    public static readonly Version CurrentVersion = new(typeof(UpdateChecker).Assembly.GetName().Version.ToString(3));

    public static async Task<bool> HasUpdateAsync()
    {
        using var manifest = await UpdateService.GetManifestAsync();
        return HasUpdate(manifest.RootElement);
    }

    internal static bool HasUpdate(JsonElement manifest) => new Version(manifest.GetProperty("version").GetString()!) > CurrentVersion;
}
