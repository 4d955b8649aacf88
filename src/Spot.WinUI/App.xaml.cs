/*
 * Starts a background spot daemon if no process named "spot" is running and spot.exe sits in the
 * app directory, then builds the main window and calls its Prepare method. The daemon check runs
 * before the window exists.
 */
using Microsoft.UI.Xaml;

namespace Spot.WinUI;

public partial class App : Application
{
    private MainWindow _window = null!;

    public App() => InitializeComponent();

    private static void StartDaemon()
    {
        // Single instance: leave an already running daemon alone, otherwise start one.
        try
        {
            // Any process named "spot" counts as the running daemon, so a second copy is never
            // started from here.
            if (System.Diagnostics.Process.GetProcessesByName("spot").Length != 0) return;
            var exe = System.IO.Path.Combine(AppContext.BaseDirectory, "spot.exe");
            if (!System.IO.File.Exists(exe)) return;
            // The daemon runs hidden with the app directory as its working directory; any
            // exception from the lookup or start is swallowed, so the window still opens.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe, "daemon")
            {
                UseShellExecute = false, CreateNoWindow = true,
                WorkingDirectory = AppContext.BaseDirectory,
            });
        }
        catch { }
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        StartDaemon();
        _window = new MainWindow();
        _window.Prepare();
    }
}
