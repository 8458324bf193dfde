/*
 * Checks ClientValidator against a client folder built by Client, taking away one required piece
 * at a time so that each missing item shows up as its own InvalidOperationException message.
 * Form1Tests reuses Client to get a client that can be launched.
 */
namespace JalteVo.Tests;

public class ClientValidatorTests
{
    // Lays out a client folder that passes ClientValidator and returns its Main.exe.
    internal static string Client()
    {
        // Each call gets its own randomly named folder under the temp path, so tests never share
        // client files.
        var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        foreach (var f in new[] { "Main.exe", "MUnique.Client.Library.dll" }) File.WriteAllText(Path.Combine(root, f), "");
        foreach (var d in new[] { "Data", "fonts", "shaders" }) Directory.CreateDirectory(Path.Combine(root, d));
        return Path.Combine(root, "Main.exe");
    }

    [Fact]
    public void RefusesAnIncompleteClient()
    {
        var main = Client();
        var root = Path.GetDirectoryName(main);
        // The complete folder must pass first, so each later failure is caused only by the single
        // removal just before it.
        ClientValidator.Validate(main);
        File.Copy(main, Path.Combine(root, "Other.exe"));
        // A copy with the same contents but another name is refused, so the check goes by the file
        // name and not by its bytes.
        Assert.Equal("Ejecutable incorrecto.", Assert.Throws<InvalidOperationException>(() => ClientValidator.Validate(Path.Combine(root, "Other.exe"))).Message);
        // The order of the expected messages shows the order of the checks: a missing Main.exe is
        // reported before a missing file, and a missing file before a missing folder.
        Directory.Delete(Path.Combine(root, "shaders"));
        Assert.Equal("Falta la carpeta: shaders", Assert.Throws<InvalidOperationException>(() => ClientValidator.Validate(main)).Message);
        File.Delete(Path.Combine(root, "MUnique.Client.Library.dll"));
        Assert.Equal("Falta el archivo: MUnique.Client.Library.dll", Assert.Throws<InvalidOperationException>(() => ClientValidator.Validate(main)).Message);
        File.Delete(main);
        Assert.Equal("No se encuentra Main.exe.", Assert.Throws<InvalidOperationException>(() => ClientValidator.Validate(main)).Message);
    }
}
