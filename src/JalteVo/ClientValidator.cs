/*
 * Throws InvalidOperationException at the first failed check: the file must exist, be named
 * Main.exe in any letter case, and sit beside the required library and three data folders.
 */
namespace JalteVo;

internal static class ClientValidator
{
    public static void Validate(string main)
    {
        if (!File.Exists(main)) throw new InvalidOperationException("No se encuentra Main.exe.");
        if (!string.Equals(Path.GetFileName(main), "Main.exe", StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("Ejecutable incorrecto.");
        // Resolved to a full path first, so relative input still checks its own folder.
        var root = Path.GetDirectoryName(Path.GetFullPath(main))!;
        foreach (var f in new[] { "Main.exe", "MUnique.Client.Library.dll" })
            if (!File.Exists(Path.Combine(root, f))) throw new InvalidOperationException("Falta el archivo: " + f);
        foreach (var d in new[] { "Data", "fonts", "shaders" })
            if (!Directory.Exists(Path.Combine(root, d))) throw new InvalidOperationException("Falta la carpeta: " + d);
    }
}
