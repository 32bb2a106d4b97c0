using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenRecorder.App.Services;
using ScreenRecorder.App.Views;
using ScreenRecorder.Core.Models;
using ScreenRecorder.Core.Native;
using ScreenRecorder.Core.Services;
using ScreenRecorder.Core.Trial;

namespace ScreenRecorder.App.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    private const string WholeScreenText = "Область: весь экран.";

    private readonly RecordingService _recorder = new();
    private ScreenRect? _region;

    public MainWindowViewModel()
    {
        // Stop ждёт фоновый поток в UI-потоке, поэтому сюда — без ожидания.
        _recorder.Completed += (_, result) => Application.Current.Dispatcher.InvokeAsync(() => OnRecordingCompleted(result.Path, result.Error));
    }

    public ObservableCollection<FileInfo> Recordings { get; } = new();

    [ObservableProperty]
    public partial string StatusText { get; set; } = WholeScreenText;

    public string RecordButtonText => _recorder.IsRecording ? "Стоп" : "Запись";

    public bool IsTrialRestricted => TrialService.Instance.Status.Kind is TrialStateKind.Trial or TrialStateKind.Expired;

    public async Task InitializeAsync()
    {
        string folder = SettingsService.Instance.OutputFolder;
        FileInfo[] files = await Task.Run(() => Directory.Exists(folder)
            ? new DirectoryInfo(folder).GetFiles("*.avi").OrderByDescending(f => f.LastWriteTimeUtc).ToArray()
            : Array.Empty<FileInfo>());
        foreach (FileInfo file in files) Recordings.Add(file);
    }

    public void AttachHotkeys(HotkeyManager hotkeys)
    {
        bool registered = hotkeys.Register(ModifierKeys.Control | ModifierKeys.Shift, Key.R, () =>
        {
            if (ToggleRecordCommand.CanExecute(null)) ToggleRecordCommand.Execute(null);
        });
        if (!registered) StatusText = "Сочетание Ctrl+Shift+R занято другой программой.";
    }

    [RelayCommand]
    private async Task ToggleRecordAsync()
    {
        if (_recorder.IsRecording)
        {
            _recorder.Stop();
            return;
        }

        TrialStatus status = TrialService.Instance.Status;
        if (status.Kind == TrialStateKind.Expired)
        {
            if (!ShowActivation()) return;
            status = TrialService.Instance.Status;
        }

        ScreenRect region = _region ?? NativeMethods.GetVirtualScreen();
        var settings = SettingsService.Instance;
        if (!await new CountdownWindow(settings.CountdownSeconds).ShowCountdownAsync()) return;

        Directory.CreateDirectory(settings.OutputFolder);
        string path = Path.Combine(settings.OutputFolder, $"Запись {DateTime.Now:yyyy-MM-dd HH-mm-ss}.avi");
        bool trial = status.Kind == TrialStateKind.Trial;
        _recorder.Start(region, path, trial, trial ? TrialService.RecordingLimit : null);

        StatusText = trial ? "Идёт запись (пробная версия: не дольше 60 секунд)…" : "Идёт запись…";
        OnPropertyChanged(nameof(RecordButtonText));
    }

    [RelayCommand]
    private void SelectRegion()
    {
        var selector = new RegionSelectorWindow(NativeMethods.GetVirtualScreen()) { Owner = Application.Current.MainWindow };
        _region = selector.ShowDialog() == true ? selector.SelectedRegion : null;
        StatusText = _region is { } r ? $"Область: {r.Width}×{r.Height} от точки ({r.X}, {r.Y})." : WholeScreenText;
    }

    [RelayCommand]
    private void Activate() => ShowActivation();

    public bool ConfirmClose()
    {
        if (!_recorder.IsRecording) return true;

        var answer = MessageBox.Show("Идёт запись. Остановить её и закрыть программу?", "ScreenRecorder",
            MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (answer != MessageBoxResult.Yes) return false;

        _recorder.Stop();
        return true;
    }

    public void Cleanup() => _recorder.Dispose();

    private bool ShowActivation()
    {
        bool activated = new ActivationWindow { Owner = Application.Current.MainWindow }.ShowActivation();
        OnPropertyChanged(nameof(IsTrialRestricted));
        return activated;
    }

    private void OnRecordingCompleted(string path, Exception? error)
    {
        if (File.Exists(path)) Recordings.Insert(0, new FileInfo(path));
        StatusText = error == null ? $"Запись сохранена: {Path.GetFileName(path)}" : $"Запись прервана: {error.Message}";
        OnPropertyChanged(nameof(RecordButtonText));
    }
}
