/*
 * Sets the UI language from the saved config at startup and logs any unhandled dispatcher
 * exception beside the game, then shows it and marks it handled.
 */
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace LorneTor;

public partial class App : Application
{
    public App()
    {
        // Any failure leaves the default language in place.
        try { Lang.Set(Lang.Detect(LauncherConfig.Load().Language)); } catch { }
        DispatcherUnhandledException += (_, e) =>
        {
            try
            {
                File.AppendAllText(Path.Combine(LauncherConfig.GameDir, "launcher-error.log"),
                    $"{DateTime.Now:s} {e.Exception}\n\n");
            }
            catch { }
            MessageBox.Show(Lang.T("s_crash", e.Exception.Message), "Modern Combat Versus",
                MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;  // o launcher segue rodando
        };
    }
}
