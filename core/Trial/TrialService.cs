using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace ScreenRecorder.Core.Trial;

/// <summary>
/// Пробный период и активация. Ключ — «имя владельца:подпись», где подпись — ECDSA P-256
/// над SHA-256 от UTF-8 байтов имени, сделанная закрытым ключом производителя.
/// </summary>
public sealed class TrialService
{
    public const int TrialDays = 14;
    public static readonly TimeSpan RecordingLimit = TimeSpan.FromSeconds(60);

    // Открытый ключ производителя (SubjectPublicKeyInfo); закрытого ключа в проекте нет.
    private const string MakerPublicKey =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEWRN5RKTZGsa1Wwj1wJ3IZFJyq5DigTkguAJDGdM3IiEHwcuQpQVj7xGOIZmyhTm0iBDjD//B6/Het8bpilOe/w==";

    public static TrialService Instance { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScreenRecorder"));

    private readonly string _dataFolder;
    private readonly Func<DateTime> _clock;

    public TrialService(string dataFolder, Func<DateTime>? clock = null)
    {
        _dataFolder = dataFolder;
        _clock = clock ?? (() => DateTime.Now);
    }

    private string FirstStartPath => Path.Combine(_dataFolder, "first-start.txt");
    private string LicensePath => Path.Combine(_dataFolder, "license.key");

    public TrialStatus Status
    {
        get
        {
            DateTime now = _clock();
            if (!File.Exists(FirstStartPath))
            {
                Directory.CreateDirectory(_dataFolder);
                File.WriteAllText(FirstStartPath, now.ToString("o", CultureInfo.InvariantCulture));
            }

            if (File.Exists(LicensePath) && Verify(File.ReadAllText(LicensePath)) is string owner)
                return new TrialStatus(TrialStateKind.Licensed, 0, TrialDays, owner);

            DateTime firstStart = DateTime.Parse(File.ReadAllText(FirstStartPath), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            int daysLeft = Math.Clamp(TrialDays - (int)(now - firstStart).TotalDays, 0, TrialDays);
            return new TrialStatus(daysLeft == 0 ? TrialStateKind.Expired : TrialStateKind.Trial, daysLeft, TrialDays, null);
        }
    }

    public bool TryActivate(string key, out string message)
    {
        key = key.Trim();
        if (key.Length == 0)
        {
            message = "Введите ключ активации.";
            return false;
        }

        string? owner = Verify(key);
        if (owner == null)
        {
            message = "Ключ не подошёл. Проверьте, что он введён полностью.";
            return false;
        }

        Directory.CreateDirectory(_dataFolder);
        File.WriteAllText(LicensePath, key);
        message = $"Ключ принят: {owner}.";
        return true;
    }

    /// <summary>Имя владельца, если подпись ключа верна; иначе null.</summary>
    private static string? Verify(string key)
    {
        int colon = key.LastIndexOf(':');
        if (colon <= 0) return null;

        string owner = key[..colon];
        try
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(MakerPublicKey), out _);
            byte[] signature = Convert.FromBase64String(key[(colon + 1)..]);
            return ecdsa.VerifyData(Encoding.UTF8.GetBytes(owner), signature, HashAlgorithmName.SHA256) ? owner : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
