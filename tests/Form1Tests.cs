/*
 * Drives the real Form1 end to end. Each test queues a form onto one shared STA thread, pumps it
 * with Application.Run, acts once the form is shown, and polls a condition every 100 ms until it
 * holds or 20 s pass. Per-test environment variables point the launcher's server at loopback and
 * its data folder at a fresh temp folder. This lets server status, the saved client path and the
 * launch arguments be observed through a local port and through files.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalteVo.Tests;

public class Form1Tests
{
    /// <summary>
    /// Applies the application's WinForms configuration once, before any form is built.
    /// </summary>
    static Form1Tests() => ApplicationConfiguration.Initialize();

    public Form1Tests()
    {
        // xUnit creates a new instance for each test, so each test gets its own data folder; on
        // Linux, LocalApplicationData resolves under XDG_DATA_HOME.
        Environment.SetEnvironmentVariable("EVTEBEX_SERVIDOR", "127.0.0.1");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
    }

    // Mono's WinForms posts every await continuation to the first UI thread, so all forms run on
    // this one.
    private static readonly BlockingCollection<Action> interfaz = StartInterfaz();

    private static BlockingCollection<Action> StartInterfaz()
    {
        var cola = new BlockingCollection<Action>();
        // The thread runs queued steps one after another for the life of the process; being a
        // background thread, it does not keep the process alive.
        var thread = new Thread(() => { foreach (var paso in cola.GetConsumingEnumerable()) paso(); }) { IsBackground = true };
        // WinForms needs a single-threaded apartment thread.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return cola;
    }

    // Runs Form1 as Program does, calls act once it is shown, and closes it once done holds;
    // fails when done never holds within 20 s.
    private static void Run(Action<Form1> act, Func<Form1, bool> done)
    {
        Exception failure = null;
        var held = false;
        var closed = new ManualResetEventSlim();
        // The whole lifetime of the form runs as one queued step, so a test's form starts only
        // after the previous test's form has closed.
        interfaz.Add(() =>
        {
            try
            {
                using var form = new Form1();
                var limit = Stopwatch.StartNew();
                // A WinForms timer ticks on the UI thread, so done can read the form without
                // cross-thread calls.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    held = done(form);
                    // Polling continues while done is false and less than 20 s have passed. For
                    // example, a check that is still false at 20.05 s closes the form with held
                    // false, and the final assert then fails.
                    if (!held && limit.Elapsed.TotalSeconds < 20) return;
                    timer.Stop();
                    form.Close();
                };
                form.Shown += (s, e) =>
                {
                    // An exception from act is stored instead of thrown, so the form still closes
                    // and the failure is rethrown on the test thread.
                    try { act(form); } catch (Exception error) { failure = error; }
                    timer.Start();
                };
                Application.Run(form);
            }
            catch (Exception error) { failure = error; }
            finally { closed.Set(); }
        });
        // held and failure are read only after closed is set, which happens after the form's last
        // tick.
        closed.Wait();
        if (failure != null) throw failure;
        Assert.True(held);
    }

    /// <summary>
    /// Looks only at the form's top-level controls, not at nested ones.
    /// </summary>
    private static bool Shows(Form1 form, string text) => form.Controls.Cast<Control>().Any(c => c.Text == text);

    [Fact]
    public void OpensWithTitleAndButtons()
    {
        string title = null;
        string[] buttons = null;
        Run(form => { title = form.Text; buttons = form.Controls.OfType<Button>().Select(b => b.Text).ToArray(); }, form => true);
        Assert.Equal("EvteBex - Launcher Oficial", title);
        Assert.Subset(new HashSet<string>(buttons), new HashSet<string> { "JUGAR AHORA", "CREAR CUENTA", "PAGINA OFICIAL", "CONFIGURAR CLIENTE", "INSTALAR JUEGO", "ACTUALIZAR CLIENTE" });
    }

    [Fact]
    public void StatusFollowsTheServer()
    {
        // While port 44406 is open on loopback the form must report the server as online; once it
        // is stopped, a new form must report it as unavailable.
        var listener = new TcpListener(IPAddress.Loopback, 44406);
        listener.Start();
        try
        {
            Run(form => { }, form => Shows(form, "SERVIDOR ONLINE"));
        }
        finally { listener.Stop(); }
        Run(form => { }, form => Shows(form, "SERVIDOR NO DISPONIBLE"));
    }

    [Fact]
    public void PlayStartsTheSavedClientInItsFolder()
    {
        var main = ClientValidatorTests.Client();
        // A shell script takes the place of Main.exe and records its arguments and working
        // directory; the trailing newline marks the write as complete.
        File.WriteAllText(main, "#!/bin/sh\necho \"$* $PWD\" > lanzado.txt\n");
        Process.Start("chmod", "+x " + main).WaitForExit();
        var cfg = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvteBex"));
        // Saves the client path in cliente.txt in the EvteBex folder under the test's data folder,
        // where the Play button reads it.
        File.WriteAllText(Path.Combine(cfg.FullName, "cliente.txt"), main);
        var lanzado = Path.Combine(Path.GetDirectoryName(main), "lanzado.txt");
        Run(form => ((Button)form.Controls.Cast<Control>().Single(c => c.Text == "JUGAR AHORA")).PerformClick(), form => File.Exists(lanzado) && File.ReadAllText(lanzado).EndsWith("\n"));
        // The arguments carry the EVTEBEX_SERVIDOR address and port 44406, and the working
        // directory is the client's folder.
        Assert.Equal("connect /u127.0.0.1 /p44406 " + Path.GetDirectoryName(main) + "\n", File.ReadAllText(lanzado));
    }
}
