// Заглушка: магазин — внешний платёжный сервис, не часть этого проекта.
// Адрес ниже — подставной (example.com), настоящий адрес магазина сюда не входит.
using System.Diagnostics;

namespace ScreenRecorder.App.Services;

public static class PurchasePage
{
    public const string Url = "https://shop.example.com/screenrecorder/buy";

    public static void Open() => Process.Start(new ProcessStartInfo(Url) { UseShellExecute = true });
}
