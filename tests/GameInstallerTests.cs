/*
 * Tests GameInstaller.InstallAsync with a small zip built on the spot. The installer must extract
 * both files and directory entries, report progress as it goes, overwrite files left from an
 * earlier install, and reject a file that is not a zip. Reports collects the progress strings
 * synchronously so they can be compared as a list.
 */
using System.IO.Compression;

namespace JalteVo.Tests;

// Progress<T> would post to the caller's context; this records each report as it is made.
internal sealed class Reports : List<string>, IProgress<string>
{
    public void Report(string value) => Add(value);
}

public class GameInstallerTests
{
    /// <summary>
    /// Each test instance gets its own temp folder, so the two tests' juego.zip files never clash.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    [Fact]
    public async Task InstallsThePackageAndInstallsAgainOverIt()
    {
        var package = Path.Combine(folder, "juego.zip");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(zip.CreateEntry("Data/Text.bmd").Open())) writer.Write("nuevo");
            // A name ending in a slash is a directory entry, which checks that empty folders are
            // created too.
            zip.CreateEntry("fonts/");
        }
        var destination = Path.Combine(folder, "EvteBex");
        var reports = new Reports();
        await GameInstaller.InstallAsync(package, destination, reports);
        Assert.Equal("nuevo", File.ReadAllText(Path.Combine(destination, "Data", "Text.bmd")));
        Assert.True(Directory.Exists(Path.Combine(destination, "fonts")));
        // With two entries the reports are 50% and 100%, which fits one report per entry.
        Assert.Equal(new[] { "INSTALANDO 50%", "INSTALANDO 100%" }, reports);

        // Changing the file's text shows that the second install replaces existing files instead
        // of failing on them.
        File.WriteAllText(Path.Combine(destination, "Data", "Text.bmd"), "viejo");
        await GameInstaller.InstallAsync(package, destination, reports);
        Assert.Equal("nuevo", File.ReadAllText(Path.Combine(destination, "Data", "Text.bmd")));
    }

    [Fact]
    public async Task RefusesAFileThatIsNotAZip()
    {
        var package = Path.Combine(folder, "juego.zip");
        File.WriteAllText(package, "no es un zip");
        // ThrowsAnyAsync also accepts subclasses of InvalidDataException.
        await Assert.ThrowsAnyAsync<InvalidDataException>(() => GameInstaller.InstallAsync(package, Path.Combine(folder, "EvteBex"), new Reports()));
    }
}
