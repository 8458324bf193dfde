using System.Diagnostics;

namespace JalteVo;

internal static class UpdateInstaller
{
    /// <summary>
    /// Keeps a copy of the running launcher at backup, then starts the setup; the caller closes
    /// the launcher right after, so the setup can replace it.
    /// </summary>
    public static void Install(string setup, string backup)
    {
        File.Copy(typeof(UpdateInstaller).Assembly.Location, backup, true);
        Process.Start(new ProcessStartInfo(setup) { UseShellExecute = true });
    }
}
