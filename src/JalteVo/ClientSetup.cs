/*
 * Asks the user for a client folder, checks its Main.exe with ClientValidator, and stores that
 * executable path in cliente.txt under local application data, replacing any earlier value.
 */
namespace JalteVo;

internal static class ClientSetup
{
    public static bool Configure(IWin32Window owner)
    {
        using var dlg = new FolderBrowserDialog { Description = "Selecciona la carpeta de tu cliente MU compatible", ShowNewFolderButton = false };
        // Cancelling returns false without showing any message.
        if (dlg.ShowDialog(owner) != DialogResult.OK) return false;
        try
        {
            var main = Path.Combine(dlg.SelectedPath, "Main.exe");
            ClientValidator.Validate(main);
            var cfg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvteBex");
            Directory.CreateDirectory(cfg);
            File.WriteAllText(Path.Combine(cfg, "cliente.txt"), main);
            MessageBox.Show(owner, "Cliente configurado correctamente.", "EvteBex", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }
        catch (Exception ex)
        {
            // Validation errors are thrown before the folder or file is touched, so for them
            // nothing is written.
            MessageBox.Show(owner, ex.Message, "EvteBex - Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}
