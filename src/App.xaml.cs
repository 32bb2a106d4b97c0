/*
 * Starts the WPF application: it appends timestamped diagnostics to startup.log beside the
 * executable and routes WPF binding and routed-event trace output into the same file. It installs
 * handlers for unhandled exceptions, then creates and shows MainWindow. After that it logs each
 * DLL in the output folder, and on exit it saves settings through SettingsService. Each write to
 * the log swallows its own exceptions, so a locked or read-only log never interrupts startup.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using ScreenRecorder.Core.Services;
using ScreenRecorder.App.Views;

namespace ScreenRecorder.App;

public partial class App : System.Windows.Application
{
    private static readonly string _logDir = AppDomain.CurrentDomain.BaseDirectory;
    private static readonly string _logPath = Path.Combine(_logDir, "startup.log");

    /// <summary>
    /// A static constructor runs before the first instance is created, so this switch is already
    /// set when OnStartup runs and resources load.
    /// </summary>
    static App()
    {
        System.AppContext.SetSwitch(
            "Switch.System.Windows.Application.EnableStaticResourceOptimization", false);
    }

    private static void Log(string msg)
    {
        try
        {
            // Each entry is appended with a millisecond timestamp; the empty catch keeps a failed
            // write from throwing out of the logger.
            File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n");
        }
        catch { }
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        Log($"=== START === {DateTime.Now}");
        Log($"BaseDirectory: {AppDomain.CurrentDomain.BaseDirectory}");

        base.OnStartup(e);

        // Перенаправляем WPF Data Binding диагностику в лог файл
        PresentationTraceSources.DataBindingSource.Listeners.Add(new WpfTraceListener());
        // Binding messages are logged at every level, while routed-event messages below are
        // limited to warnings and errors.
        PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.All;

        // Перенаправляем WPF Routed Event диагностику в лог файл
        PresentationTraceSources.RoutedEventSource.Listeners.Add(new WpfTraceListener());
        PresentationTraceSources.RoutedEventSource.Switch.Level = SourceLevels.Warning;

        // Exceptions reaching the AppDomain are fatal here: the error is logged and shown, then
        // the process exits with code 1.
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
            var ex = args.ExceptionObject as Exception;
            Log($"FATAL: {ex}");
            System.Windows.MessageBox.Show(
                $"Критическая ошибка:\n{ex?.Message}\n\nПодробности в startup.log",
                "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            Environment.Exit(1);
        };

        // UI-thread exceptions are marked handled after being logged and shown, so the application
        // keeps running.
        DispatcherUnhandledException += (s, args) =>
        {
            Log($"DISPATCHER: {args.Exception}");
            System.Windows.MessageBox.Show(
                $"Ошибка в UI-потоке:\n{args.Exception.Message}\n\nПодробности в startup.log",
                "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            args.Handled = true;
        };

        Log("OnStartup: начало");
        Log("BaseDirectory: " + AppDomain.CurrentDomain.BaseDirectory);
        Log("Resources exists: " + Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources")));

        Log("OnStartup: Создаём MainWindow...");
        try
        {
            var mainWindow = new MainWindow();
            Log("OnStartup: MainWindow создана (конструктор завершён)");
            mainWindow.Show();
            Log("OnStartup: MainWindow показана");
        }
        catch (Exception ex)
        {
            Log($"OnStartup ERROR: {ex}\n{ex.StackTrace}");
            System.Windows.MessageBox.Show(
                $"Ошибка запуска:\n{ex.Message}\n\n{ex.StackTrace}\n\nПодробности в startup.log",
                "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            // Shutdown ends the application with exit code 1; the DLL listing below still runs in
            // this call.
            Shutdown(1);
        }

        Log("OnStartup: Проверяем DLL-файлы в output...");
        try
        {
            var dllFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll", SearchOption.TopDirectoryOnly);
            foreach (var f in dllFiles.OrderBy(x => x))
            {
                Log($"  DLL: {Path.GetFileName(f)}");
            }
        }
        catch (Exception ex)
        {
            Log("OnStartup: Ошибка перечисления DLL: " + ex.Message);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Log("OnExit: сохранение настроек");
        // Settings are saved on each normal exit before the base handler runs.
        SettingsService.Instance.Save();
        base.OnExit(e);
    }
}

/// <summary>
/// Receives WPF trace output and appends each line to startup.log with a [WPF-BIND] prefix, for
/// both the binding and routed-event sources; partial Write calls are dropped.
/// </summary>
internal class WpfTraceListener : TraceListener
{
    public override void Write(string msg) { }
    public override void WriteLine(string msg)
    {
        try
        {
            File.AppendAllText(
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "startup.log"),
                "[WPF-BIND] " + msg + "\n");
        }
        catch { }
    }
}
