/*
 * Modal dialog for entering an activation key: it describes the current trial status and its
 * limits, cleans pasted key text, and passes the key to TrialService. ShowActivation returns true
 * only when TryActivate succeeds. A failure leaves the dialog open and shows the service's message
 * as a warning.
 */
using System.Windows;
using System.Windows.Controls;
using ScreenRecorder.App.Services;
using ScreenRecorder.Core.Trial;

namespace ScreenRecorder.App.Views;

public partial class ActivationWindow : Window
{
    private readonly TrialService _trialService;

    public ActivationWindow(TrialService? trialService = null)
    {
        // Without an injected service, the shared TrialService instance is used.
        _trialService = trialService ?? TrialService.Instance;

        InitializeComponent();

        Loaded += (_, _) => KeyBox.Focus();
        ShowStatus();
    }

    /// <summary>
    /// Показывает окно модально; возвращает true, если активация прошла.
    /// </summary>
    public bool ShowActivation()
    {
        // The status text is rebuilt here as well as in the constructor, so a reused dialog shows
        // the current state.
        ShowStatus();
        bool? result = ShowDialog();
        return result == true;
    }

    /// <summary>
    /// Объясняет простыми словами текущее состояние и действующие ограничения.
    /// Текст собирается заново при каждом показе.
    /// </summary>
    private void ShowStatus()
    {
        TrialStatus status = _trialService.Status;

        // The default branch covers Trial and any other kind not listed.
        SituationText.Text = status.Kind switch
        {
            TrialStateKind.Licensed =>
                $"Ключ активации принят: {status.LicenseName}. Ограничений нет.",
            TrialStateKind.Full =>
                "Это полная редакция: ограничений нет.",
            TrialStateKind.Expired =>
                "Пробный период закончился — запись приостановлена. Введите ключ активации, чтобы продолжить.",
            _ =>
                $"Пробный период идёт: осталось {FormatDays(status.DaysLeft)} из {status.TrialDays}.",
        };

        // Full and any unlisted kind get an empty limits line.
        LimitsText.Text = status.Kind switch
        {
            TrialStateKind.Trial =>
                "В пробном режиме запись ограничена 60 секундами "
                + "и идёт с водяным знаком в углу кадра. Полная версия снимает оба ограничения.",
            TrialStateKind.Expired =>
                "Полная версия снимает ограничение длительности и водяной знак.",
            TrialStateKind.Licensed =>
                "Запись без водяного знака и без ограничения длительности.",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Picks the Russian noun form by count: 1 gives the singular, 2 to 4 the second form, and
    /// everything else, such as 0 or 5, the third.
    /// </summary>
    private static string FormatDays(int daysLeft) => daysLeft switch
    {
        1 => "1 день",
        >= 2 and <= 4 => $"{daysLeft} дня",
        _ => $"{daysLeft} дней",
    };

    // Ключ не содержит пробелов и переносов — срезаем случайную вставку в обрамлении.
    private void OnKeyTextChanged(object sender, TextChangedEventArgs e)
    {
        // Line breaks are removed anywhere in the text, other whitespace only at the ends.
        // Reassigning Text raises this handler again, but the second pass finds nothing to change,
        // so it stops.
        string cleaned = KeyBox.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
        if (cleaned != KeyBox.Text)
        {
            int caret = KeyBox.CaretIndex;
            KeyBox.Text = cleaned;
            // The caret stays where it was unless the shorter text no longer reaches it.
            KeyBox.CaretIndex = Math.Min(caret, cleaned.Length);
        }
    }

    private void OnActivateClick(object sender, RoutedEventArgs e)
    {
        if (_trialService.TryActivate(KeyBox.Text, out string message))
        {
            DialogResult = true;
            Close();
            return;
        }

        ResultText.Text = message;
        ResultText.Foreground = (System.Windows.Media.Brush)FindResource("WarningBrush");
    }

    private void OnBuyClick(object sender, RoutedEventArgs e)
    {
        PurchasePage.Open();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
