/*
 * A WinForms launcher window builds all of its controls in the constructor and wires them to
 * handlers. The play handler finds a client executable, validates it, remembers its path and
 * starts it pointed at the game server. Other buttons open web pages, configure the client,
 * install from a local zip, patch the client and update the launcher. The three boolean flags are
 * shared by the long async handlers so that only one runs at a time, and closing is blocked while
 * any is set. On Shown, an update check and a server reachability probe start, and the probe then
 * repeats on a 15-second timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;


namespace JalteVo
{
    /// <summary>
    /// Only the two status labels, the timer and the flags are fields; every button is a
    /// constructor local that the handler lambdas capture, so handlers reach each other's buttons
    /// through closures.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose; no shown code adds anything to
        /// it.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Each of these three flags is set for the length of one long operation. Every async
        /// handler returns early if any of them is set, and FormClosing cancels while any is set.
        /// They are only touched from UI-thread event handlers.
        /// </summary>
        private bool instalandoJuego;
        private bool actualizandoCliente;
        private bool actualizandoLauncher;
        private Label actualizacion;
        private Label estado;
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread and VerificarServidor can write to
        /// estado directly.
        /// </summary>
        private System.Windows.Forms.Timer reloj;
        // Game server host, used both by the JUGAR arguments and by VerificarServidor.
        private static readonly string servidor = Environment.GetEnvironmentVariable("EVTEBEX_SERVIDOR") ?? "203.0.113.10";

        public Form1()
        {
            // Must run first so components exists; the size and title it sets are overwritten by
            // the lines below.
            InitializeComponent();
            Text = "EvteBex - Launcher Oficial";
            ClientSize = new Size(1000, 600);
            StartPosition =
                FormStartPosition.CenterScreen;
            FormBorderStyle =
                FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            BackColor = Color.FromArgb(12, 12, 18);
            DoubleBuffered = true;
            // Image.FromFile throws if either image is missing from the Assets folder next to the
            // executable, so the constructor fails and the window is never shown.
            string assetsPath = Path.Combine(AppContext.BaseDirectory,"Assets");
            BackgroundImage = Image.FromFile(Path.Combine(assetsPath,"fondo.png"));
            BackgroundImageLayout = ImageLayout.Stretch;
            // LOGO
            PictureBox logo =new PictureBox
            {
                    Image = Image.FromFile(Path.Combine(assetsPath,"logo.png")),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    BackColor = Color.Transparent,
                    Bounds = new Rectangle(280, 20, 440, 200)
            };
            // TEXTO
            Label subtitulo = new Label
            {
                Text = "FORJA TU PROPIA LEYENDA",
                Font = new Font("Segoe UI",
                                16,
                                FontStyle.Bold),
                ForeColor = Color.Wheat,
                BackColor = Color.Transparent,
                TextAlign =
                    ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(0,
                                       225,
                                       1000,
                                       50)
            };
            Controls.Add(logo);
            Controls.Add(subtitulo);
            // BOTON PRINCIPAL
            Button jugar = new Button
            {
                Text = "JUGAR AHORA",
                Font = new Font("Segoe UI",
                                20,
                                FontStyle.Bold),
                ForeColor = Color.Gold,
                BackColor =
                    Color.FromArgb(125, 20, 20),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Bounds = new Rectangle(350,
                                       395,
                                       300,
                                       65)
            };
            jugar.FlatAppearance.BorderColor =
                Color.Goldenrod;
            jugar.FlatAppearance.BorderSize = 2;
            // The client path is resolved in order: the remembered path, then Main.exe beside the
            // launcher, then a file dialog.
            jugar.Click += (s, e) =>
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string launcherDir = Path.Combine(localAppData, "EvteBex");

                Directory.CreateDirectory(launcherDir);

                string infoFile = Path.Combine(launcherDir, "cliente.txt");

                string exe;

                // The remembered path is trimmed of whitespace. If that path no longer exists, the
                // check below still sends the user to the dialog.
                if (File.Exists(infoFile))
                {
                    exe = File.ReadAllText(infoFile).Trim();
                }
                else
                {
                    exe = Path.Combine(AppContext.BaseDirectory, "Main.exe");
                }

                // The dialog filter and CheckFileExists only accept an existing file named
                // Main.exe; cancelling aborts without saving anything.
                if (!File.Exists(exe))
                {
                    using var select = new OpenFileDialog
                    {
                        Title = "Selecciona el Main.exe de EvteBex",
                        Filter = "Cliente MU (Main.exe)|Main.exe",
                        CheckFileExists = true
                    };

                    if (select.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    exe = select.FileName;
                }

                string working = Path.GetDirectoryName(exe)!;
                // Validate reports a problem by throwing; its message is shown and the handler
                // returns before the path is saved, so a rejected executable is never remembered.
                try { ClientValidator.Validate(exe); }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message, "EvteBex - Cliente incompleto", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Runs for every accepted path, including the default and dialog-picked ones, so
                // the next click finds it in cliente.txt.
                File.WriteAllText(infoFile, exe);
                // The arguments come out as "connect /u", then the host from servidor, then "
                // /p44406". The client runs from its own folder, and a launch failure only shows a
                // message box.
                try { Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = working, Arguments = $"connect /u{servidor} /p44406", UseShellExecute = true }); }
                catch (Exception error) { MessageBox.Show(error.Message); }
            };
            // CREAR CUENTA
            Button crearCuenta = new Button
            {Text = "CREAR CUENTA", Bounds = new Rectangle(290, 480, 200, 40), BackColor = Color.FromArgb(25,25,30), ForeColor = Color.Gold, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            // UseShellExecute hands the URL to the default browser; without it Process.Start would
            // try to run the URL as an executable.
            crearCuenta.Click += (s, e) => { Process.Start(new ProcessStartInfo("https://portal.example/registro.html") { UseShellExecute = true }); };
            // PAGINA OFICIAL
            Button web = new Button
            {
                Text = "PAGINA OFICIAL",
                Bounds = new Rectangle(510, 480, 200, 40),
                BackColor = Color.FromArgb(25,25,30),
                ForeColor = Color.Gold,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            web.Click += (s, e) =>
            {
                Process.Start(new ProcessStartInfo("https://portal.example/") { UseShellExecute = true });
            };
            Controls.Add(jugar);
            Controls.Add(crearCuenta);
            Controls.Add(web);
            // CONFIGURAR CLIENTE
            Button configurar = new Button
            {
                Text = "CONFIGURAR CLIENTE",
                Bounds = new Rectangle(735,
                                       480,
                                       220,
                                       40),
                BackColor = Color.FromArgb(25,25,30),
                ForeColor = Color.Gold,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            configurar.Click += (s, e) =>
            {
                // The form itself is passed to Configure.
                ClientSetup.Configure(this);
            };
            Controls.Add(configurar);
            // INSTALAR JUEGO
            Button instalarJuego = new Button
            {
                Text = "INSTALAR JUEGO",
                Bounds = new Rectangle(735, 335, 220, 40),
                ForeColor = Color.Gold,
                BackColor = Color.FromArgb(25, 25, 30),
                FlatStyle = FlatStyle.Flat
            };
            Controls.Add(instalarJuego);
            instalarJuego.Click += async (s, e) =>
            {
                // The guard covers double clicks and overlap with the client or launcher update
                // handlers.
                if (instalandoJuego || actualizandoCliente || actualizandoLauncher)
                {
                    return;
                }
                using OpenFileDialog select = new OpenFileDialog
                {
                    Title = "Selecciona el paquete local de EvteBex",
                    Filter = "Paquete ZIP (*.zip)|*.zip",
                    CheckFileExists = true
                };
                if (select.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                using FolderBrowserDialog folder = new FolderBrowserDialog
                {
        
                Description = "Selecciona donde instalar EvteBex"

                };
                if (folder.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The package is always installed into a fixed subfolder of the folder the user
                // picks, never directly into it.
                string destination = Path.Combine(folder.SelectedPath, "EvteBex");
                // Only buttons that are currently enabled are captured, so the finally block
                // re-enables exactly those and leaves any already-disabled button disabled.
                var buttons = Controls.OfType<Button>().Where(b => b.Enabled).ToArray();
                instalandoJuego = true;
                foreach (var button in buttons)
                {
                    button.Enabled = false;
                }
                try
                {
                    // Progress<T> posts each message back to the UI thread it was created on, so
                    // the installer can report from background work and the button text shows the
                    // current step.
                    var progress = new Progress<string>(mensaje => instalarJuego.Text = mensaje);
                    await GameInstaller.InstallAsync(select.FileName, destination, progress);
            
                    MessageBox.Show("Juego instalado correctamente.", "EvteBex", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception error) { MessageBox.Show(error.Message, "Error de instalacion", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                finally
                {
                    // Runs on success, failure or exception, clearing the flag and restoring the
                    // caption so another install or closing the window becomes possible.
                    instalandoJuego = false;
                    instalarJuego.Text = "INSTALAR JUEGO";
                    foreach (var button in buttons)
                    {
                        button.Enabled = true;
                    }
                }
            };
            // Setting Cancel keeps the window open while an install or update is awaiting, so
            // users cannot close it in the middle of that work.
            FormClosing += (s, e) =>
            {
                if (instalandoJuego || actualizandoCliente || actualizandoLauncher)
                {
                    e.Cancel = true;
                }
            };
            // ACTUALIZAR CLIENTE
            Button actualizarCliente = new Button
            {
                Text = "ACTUALIZAR CLIENTE",
                Bounds = new Rectangle(735, 395, 220, 65),
                BackColor = Color.FromArgb(25, 25, 30),
                ForeColor = Color.Gold,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            // Unlike the install handler, this one disables a fixed set of buttons: itself,
            // configurar and jugar.
            actualizarCliente.Click += async (s, e) =>
            {
                if (instalandoJuego || actualizandoCliente || actualizandoLauncher)
                {
                    return;
                }
                actualizandoCliente = true;
                actualizarCliente.Enabled = false;
                configurar.Enabled = false;
                jugar.Enabled = false;
                try
                {
                    string info = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvteBex", "cliente.txt");
                    // Returning here still runs the finally block, so the flag and the buttons are
                    // restored.
                    if (!File.Exists(info))
                    {
                        MessageBox.Show("Primero configura tu cliente.", "EvteBex");
                        return;
                    }
                    string exe = File.ReadAllText(info).Trim();
                    // Throws into the catch below when the remembered executable is rejected, so
                    // no patching starts.
                    ClientValidator.Validate(exe);
                    // GetFullPath makes a relative stored path absolute against the current
                    // directory before the client folder is taken as the patch root.
                    string root = Path.GetDirectoryName(Path.GetFullPath(exe))!;
                    actualizarCliente.Text = "ACTUALIZANDO...";
            
                    // The string returned by UpdateAsync is shown to the user as-is.
                    MessageBox.Show(await PatchManager.UpdateAsync(root), "EvteBex", MessageBoxButtons.OK, MessageBoxIcon.Information);
                } catch(Exception error) { MessageBox.Show(error.Message, "EvteBex - Actualizacion", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                finally
                {
                    actualizandoCliente = false;
                    actualizarCliente.Text = "ACTUALIZAR CLIENTE";
                    actualizarCliente.Enabled = true;
                    configurar.Enabled = true; jugar.Enabled = true;
                }
            };
            Controls.Add(actualizarCliente);
            // TEXTO DE ACTUALIZACION
            actualizacion = new Label
            {
                Text = "BUSCANDO ACTUALIZACIONES...",
                ForeColor = Color.Gold,
                BackColor = Color.FromArgb(20, 20, 25),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(300, 545, 400, 30)
            };
            Controls.Add(actualizacion);
            // BOTON DE ACTUALIZAR
            Button actualizarLauncher = new Button
            {
                Text = "ACTUALIZAR",
                ForeColor = Color.Gold,
                BackColor = Color.FromArgb(25,25,30),
                FlatStyle = FlatStyle.Flat,
                Bounds = new Rectangle(710, 545, 180, 30),
                Visible = false
            };
            Controls.Add(actualizarLauncher);
            // The handler downloads the update with progress shown in the status label, asks for
            // confirmation, then either installs it and closes or deletes the download.
            actualizarLauncher.Click += async (s, e) =>
            {
                if (instalandoJuego || actualizandoCliente || actualizandoLauncher)
                {
                    return;
                }
                actualizandoLauncher = true;
                actualizarLauncher.Enabled = false;
                jugar.Enabled = false;
                configurar.Enabled = false;
                try
                {
                    actualizacion.Text = "DESCARGANDO ACTUALIZACION...";
                    var progress = new Progress<string>(mensaje => actualizacion.Text = mensaje);
                    // The result carries the downloaded setup path and a backup path; both are
                    // passed on to the installer.
                    var result = await UpdateDownloader.DownloadAsync(progress);
                    string setup = result.SetupPath;
                    actualizacion.Text = "DESCARGA VERIFICADA";
                    actualizacion.ForeColor = Color.LimeGreen;
                    if (MessageBox.Show("Actualizacion verificada. Deseas instalarla?", "EvteBex - Actualizacion", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        UpdateInstaller.Install(setup, result.BackupPath);
                        // The flag must be cleared before Close; otherwise the FormClosing handler
                        // would see it set and cancel the close.
                        actualizandoLauncher = false;
                        Close();
                    }
                    else
                    {
                        // If the user declines, the downloaded setup is deleted so no unconfirmed
                        // installer is left on disk.
                        File.Delete(setup);
                    }
                }
                catch (Exception error)
                {
                    actualizacion.Text = "ERROR DE ACTUALIZACION";
            
                    MessageBox.Show(error.Message);
                }
                finally
                {
                    actualizandoLauncher = false;
                    actualizarLauncher.Enabled = true;
                    jugar.Enabled = true;
                    configurar.Enabled = true;
                }
            };
            // The update check runs once, when the window first appears.
            Shown +=
                async (s, e) =>
                {
                    try
                    {
                        bool available = await UpdateChecker.HasUpdateAsync();
                        // The window may have been closed while awaiting; touching disposed labels
                        // would throw.
                        if (IsDisposed || Disposing)
                        {
                            return;
                        }
                        actualizarLauncher.Visible = available;
                        // For example, with no update this shows "VERSION " followed by
                        // CurrentVersion and " - ACTUALIZADO" in green; with an update it shows
                        // the gold notice and the update button appears.
                        actualizacion.Text = available ? "NUEVA VERSION DISPONIBLE" : $"VERSION {UpdateChecker.CurrentVersion} - ACTUALIZADO";
                        actualizacion.ForeColor = available ? Color.Gold : Color.LimeGreen;
                    }
                    catch
                    {
                        // Any failure, such as a network error, is shown as an orange warning
                        // instead of crashing the form.
                        if (IsDisposed || Disposing) { return; }
                        actualizacion.Text = "NO SE PUDO VERIFICAR VERSION";
            
                        actualizacion.ForeColor = Color.OrangeRed;
                    }
                };
            // ESTADO DEL SERVIDOR
            estado = new Label
            {
                Text =
                    "COMPROBANDO SERVIDOR...",
                Font = new Font("Segoe UI",
                                12,
                                FontStyle.Bold),
                ForeColor = Color.Gold,
                BackColor = Color.FromArgb(20, 20, 25),
                TextAlign =
                    ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(350,
                                       335,
                                       300,
                                       35)
            };
            Controls.Add(estado);
            // 15000 ms gives one server probe every 15 seconds, counted from the end of the
            // previous probe.
            reloj = new System.Windows.Forms.Timer
            {
                Interval = 15000
            };
            reloj.Tick +=
                async (s, e) => await VerificarServidor();
            // The first probe runs as soon as the window appears; it starts the timer in its
            // finally block, so Tick does not fire before then.
            Shown +=
                async (s, e) => await VerificarServidor();
            // FormClosed fires after the close is final, so the timer cannot start another probe
            // on a closing window.
            FormClosed += (s, e) =>
            {
                reloj.Stop();
                reloj.Dispose();
            };
        }
        /// <summary>
        /// The probe opens and drops a TCP connection to the game server and sets estado to online
        /// or unavailable.
        /// </summary>
        private async Task VerificarServidor()
        {
            // The timer is stopped first, so a probe that takes up to 3 seconds never overlaps the
            // next tick; the finally block restarts it.
            reloj.Stop();
            try
            {
                using var tcp = new TcpClient();
                // After 3000 ms the registration closes the socket, which makes ConnectAsync throw
                // and sends the probe to the unavailable branch.
                using var cts = new CancellationTokenSource(3000);
                using var cancelar = cts.Token.Register(tcp.Close);
                // The port must match the /p argument passed to the client in the JUGAR click
                // handler.
                await tcp.ConnectAsync(servidor,
                                       44406);
                // The window may have closed during the connect; in that case the disposed label
                // is not touched.
                if (IsDisposed) { return; }
                estado.Text = "SERVIDOR ONLINE";
                estado.ForeColor =
                    Color.LimeGreen;
            }
            catch
            {
                if (IsDisposed) { return; }
                estado.Text =
                    "SERVIDOR NO DISPONIBLE";
                estado.ForeColor =
                    Color.OrangeRed;
            }
            finally
            {
                // The timer restarts only while the form is alive, so a probe finishing after
                // close does not start the timer again.
                if (!IsDisposed && !Disposing)
                {
                    reloj.Start();
                }
            }
        }

        /// <summary>
        /// Disposes the designer container and then lets the base Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "Form1";
        }
    }
}
