/*
 * Exercises the launcher's self-update path. UpdateChecker decides from the manifest version,
 * UpdateDownloader fetches the setup into the EvteBex data folder while checking its SHA-256 and
 * reporting progress, and UpdateInstaller copies the running assembly to a backup before starting
 * the setup. The setup is a shell script that writes a marker file, so its run can be seen.
 */
namespace JalteVo.Tests;

public class UpdateTests
{
    private readonly string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    /// <summary>
    /// Pointing XDG_DATA_HOME at a fresh folder puts the downloader's EvteBex folder somewhere the
    /// test can inspect.
    /// </summary>
    public UpdateTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

    [Fact]
    public async Task DownloadsVerifiesAndInstallsANewerLauncher()
    {
        var marker = Path.Combine(data, "instalado.txt");
        var script = $"#!/bin/sh\necho instalado > {marker}\n";
        using var server = new FileServer(new() { ["setup"] = script });
        var manifest = FileServer.Manifest(new { version = "1.0.1", setup = new { url = server.Url + "setup", sha256 = FileServer.Sha256(script) } });
        Assert.True(UpdateChecker.HasUpdate(manifest));

        var reports = new Reports();
        var result = await UpdateDownloader.DownloadAsync(manifest, reports);
        // The setup lands in the EvteBex folder under the data folder, named EvteBexSetup.exe.
        Assert.Equal(Path.Combine(data, "EvteBex", "EvteBexSetup.exe"), result.SetupPath);
        Assert.Equal(script, File.ReadAllText(result.SetupPath));
        Assert.Equal("DESCARGANDO 100%", reports.Last());

        // The setup is started as a process, which on Linux needs the execute bit.
        System.Diagnostics.Process.Start("chmod", "+x " + result.SetupPath).WaitForExit();
        UpdateInstaller.Install(result.SetupPath, result.BackupPath);
        // The backup must be a byte-for-byte copy of the assembly that contains UpdateInstaller.
        Assert.Equal(File.ReadAllBytes(typeof(UpdateInstaller).Assembly.Location), File.ReadAllBytes(result.BackupPath));
        // The setup runs apart from the test, so the test polls up to 100 times at 100 ms (10 s)
        // for the marker's final newline.
        for (var i = 0; i < 100 && !(File.Exists(marker) && File.ReadAllText(marker).EndsWith("\n")); i++) await Task.Delay(100);
        Assert.Equal("instalado\n", File.ReadAllText(marker));
    }

    [Fact]
    public void TheSameVersionIsNoUpdate()
    {
        // An equal version is not an update; the next assert pins the current version at 1.0.0.
        Assert.False(UpdateChecker.HasUpdate(FileServer.Manifest(new { version = UpdateChecker.CurrentVersion.ToString() })));
        Assert.Equal("1.0.0", UpdateChecker.CurrentVersion.ToString());
    }

    [Fact]
    public async Task ASetupThatDoesNotMatchLeavesNoFile()
    {
        using var server = new FileServer(new() { ["setup"] = "alterado" });
        var manifest = FileServer.Manifest(new { version = "1.0.1", setup = new { url = server.Url + "setup", sha256 = FileServer.Sha256("original") } });
        await Assert.ThrowsAsync<InvalidOperationException>(() => UpdateDownloader.DownloadAsync(manifest, new Reports()));
        // After the hash mismatch the EvteBex folder must hold no files, so no unverified setup is
        // kept.
        Assert.Empty(Directory.GetFiles(Path.Combine(data, "EvteBex")));
    }
}
