using System.IO;
using System.Windows;
using ScreenRecorder.Core.Services;

namespace ScreenRecorder.App.Services;

public static class ShellShortcuts
{
    /// <summary>Один раз за установку предлагает ярлык на рабочем столе.</summary>
    public static void OfferFirstRun(Window owner, bool trialRestricted)
    {
        var settings = SettingsService.Instance;
        if (settings.ShortcutOffered) return;
        settings.ShortcutOffered = true;

        string question = "Создать ярлык ScreenRecorder на рабочем столе?";
        if (trialRestricted) question += "\n\nЭта копия работает в пробном режиме.";
        if (MessageBox.Show(owner, question, "ScreenRecorder", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")!)!;
        dynamic link = shell.CreateShortcut(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ScreenRecorder.lnk"));
        link.TargetPath = Environment.ProcessPath;
        link.Save();
    }
}
