using ScreenRecorder.Core.Trial;

namespace ScreenRecorder.Core.Tests;

public class TrialServiceTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private DateTime _now = new(2026, 3, 1, 12, 0, 0);

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    private TrialService NewService() => new(_folder, () => _now);

    [Fact]
    public void TrialCountsDownByTheClockAndExpires()
    {
        Assert.Equal(new TrialStatus(TrialStateKind.Trial, 14, 14, null), NewService().Status);

        _now = _now.AddDays(13.5);
        Assert.Equal(new TrialStatus(TrialStateKind.Trial, 1, 14, null), NewService().Status);

        _now = _now.AddDays(1);
        Assert.Equal(new TrialStatus(TrialStateKind.Expired, 0, 14, null), NewService().Status);
    }

    [Theory]
    [InlineData("", "Введите ключ активации.")]
    [InlineData("Иван Петров:MEUCIQDkZ2F0ZXdheQ==", "Ключ не подошёл. Проверьте, что он введён полностью.")]
    [InlineData("Иван Петров:не base64", "Ключ не подошёл. Проверьте, что он введён полностью.")]
    public void TryActivateRefusesEmptyAndForgedKeys(string key, string expected)
    {
        var service = NewService();
        TrialStatus before = service.Status;

        Assert.False(service.TryActivate(key, out string message));
        Assert.Equal(expected, message);
        Assert.Equal(before, service.Status);
    }

    [Fact]
    public void ForgedKeyInTheDataFolderDoesNotLicense()
    {
        Directory.CreateDirectory(_folder);
        string forged = "Иван Петров:" + Convert.ToBase64String(new byte[64]);
        File.WriteAllText(Path.Combine(_folder, "license.key"), forged);

        Assert.Equal(TrialStateKind.Trial, NewService().Status.Kind);
    }
}
