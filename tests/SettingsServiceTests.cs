using ScreenRecorder.Core.Services;

namespace ScreenRecorder.Core.Tests;

public class SettingsServiceTests
{
    [Fact]
    public void SavedSettingsAreReadBackByANewService()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
        var saved = new SettingsService(path) { CountdownSeconds = 7, OutputFolder = "/tmp/записи", ShortcutOffered = true };
        saved.Save();

        var loaded = new SettingsService(path);
        Directory.Delete(Path.GetDirectoryName(path)!, true);

        Assert.Equal((7, "/tmp/записи", true), (loaded.CountdownSeconds, loaded.OutputFolder, loaded.ShortcutOffered));
    }

    [Fact]
    public void BrokenSettingsFileGivesTheDefaults()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "{\"CountdownSeconds\": 7, \"OutputFol");

        var loaded = new SettingsService(path);
        File.Delete(path);

        Assert.Equal((3, new SettingsService("нет такого файла").OutputFolder), (loaded.CountdownSeconds, loaded.OutputFolder));
    }
}
