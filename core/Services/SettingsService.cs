using System.Text.Json;

namespace ScreenRecorder.Core.Services;

/// <summary>Настройки программы в settings.json; Save сохраняет их.</summary>
public sealed class SettingsService
{
    public static SettingsService Instance { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScreenRecorder", "settings.json"));

    private readonly string _path;

    public SettingsService(string path)
    {
        _path = path;
        if (!File.Exists(path)) return;

        Values? saved;
        try { saved = JsonSerializer.Deserialize<Values>(File.ReadAllText(path)); }
        catch (JsonException) { return; } // испорченный файл: остаются настройки по умолчанию
        if (saved == null) return;
        CountdownSeconds = saved.CountdownSeconds;
        OutputFolder = saved.OutputFolder;
        ShortcutOffered = saved.ShortcutOffered;
    }

    public int CountdownSeconds { get; set; } = 3;

    public string OutputFolder { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "ScreenRecorder");

    public bool ShortcutOffered { get; set; }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(new Values(CountdownSeconds, OutputFolder, ShortcutOffered)));
    }

    private sealed record Values(int CountdownSeconds, string OutputFolder, bool ShortcutOffered);
}
