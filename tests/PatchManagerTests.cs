/*
 * Checks PatchManager.UpdateAsync against a manifest served by FileServer. Files that are missing
 * or whose SHA-256 differs are downloaded and written, matching files are left untouched, and a
 * download whose hash disagrees with the manifest aborts without leaving partial files behind. It
 * also checks that UpdateSecurity.VerifyManifest rejects a manifest signed with a freshly
 * generated key.
 */
using System.Security.Cryptography;
using System.Text;

namespace JalteVo.Tests;

public class PatchManagerTests
{
    /// <summary>
    /// A fresh temp root for each test instance keeps one test's client files out of another.
    /// </summary>
    private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    [Fact]
    public async Task ReplacesOutdatedAndMissingFiles()
    {
        Directory.CreateDirectory(Path.Combine(root, "Data"));
        File.WriteAllText(Path.Combine(root, "Data", "Text.bmd"), "viejo");
        File.WriteAllText(Path.Combine(root, "Main.exe"), "actual");
        // Recorded so the test can show that the matching Main.exe was never written again, not
        // merely written again with the same text.
        var current = File.GetLastWriteTimeUtc(Path.Combine(root, "Main.exe"));
        // The server offers different text under main, so any download of Main.exe would change
        // its contents.
        using var server = new FileServer(new() { ["text"] = "nuevo", ["item"] = "objetos", ["main"] = "otro" });
        var manifest = FileServer.Manifest(new
        {
            version = "1.0.0",
            files = new[]
            {
                new { path = "Data/Text.bmd", url = server.Url + "text", sha256 = FileServer.Sha256("nuevo") },
                new { path = "Data/Local/Item.bmd", url = server.Url + "item", sha256 = FileServer.Sha256("objetos") },
                new { path = "Main.exe", url = server.Url + "main", sha256 = FileServer.Sha256("actual") },
            }
        });
        // Two of the three entries count: Text.bmd differs and Item.bmd is missing, while Main.exe
        // already hashes to its listed value. Data/Local has to be created along the way.
        Assert.Equal("Cliente actualizado: 2 archivos.", await PatchManager.UpdateAsync(root, manifest));
        Assert.Equal("nuevo", File.ReadAllText(Path.Combine(root, "Data", "Text.bmd")));
        Assert.Equal("objetos", File.ReadAllText(Path.Combine(root, "Data", "Local", "Item.bmd")));
        Assert.Equal("actual", File.ReadAllText(Path.Combine(root, "Main.exe")));
        Assert.Equal(current, File.GetLastWriteTimeUtc(Path.Combine(root, "Main.exe")));
        // A second run with the same manifest finds every hash matching and reports that there is
        // nothing to do.
        Assert.Equal("El cliente ya esta actualizado.", await PatchManager.UpdateAsync(root, manifest));
    }

    [Fact]
    public async Task KeepsTheOldFileWhenTheDownloadDoesNotMatch()
    {
        File.WriteAllText(Path.Combine(root, "Main.exe"), "viejo");
        using var server = new FileServer(new() { ["main"] = "alterado" });
        // The manifest lists the hash of text that the server never sends.
        var manifest = FileServer.Manifest(new { files = new[] { new { path = "Main.exe", url = server.Url + "main", sha256 = FileServer.Sha256("nuevo") } } });
        await Assert.ThrowsAsync<InvalidOperationException>(() => PatchManager.UpdateAsync(root, manifest));
        // Only Main.exe remains, so no temporary or partial download is left in the root.
        Assert.Equal(new[] { Path.Combine(root, "Main.exe") }, Directory.GetFiles(root));
        Assert.Equal("viejo", File.ReadAllText(Path.Combine(root, "Main.exe")));
    }

    [Fact]
    public void RefusesAManifestWithAForgedSignature()
    {
        var data = Encoding.UTF8.GetBytes("{\"version\":\"9.9.9\"}");
        using var forger = RSA.Create();
        // A signature made correctly with PKCS#1 and SHA-256, but with a key generated here, must
        // be rejected.
        var signature = forger.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        Assert.False(UpdateSecurity.VerifyManifest(data, signature));
    }
}
