using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using ScreenRecorder.Core.Models;

namespace ScreenRecorder.Core.Services;

/// <summary>
/// Снимает область экрана в фоновом потоке, 10 кадров в секунду, в файл AVI (Motion-JPEG).
/// </summary>
public sealed class RecordingService : IDisposable
{
    public const int FramesPerSecond = 10;
    private const string WatermarkText = "ScreenRecorder — пробная версия";

    private readonly ManualResetEventSlim _stop = new();
    private Thread? _thread;

    public bool IsRecording => _thread != null;

    /// <summary>Запись закончилась (Stop, предел длительности или ошибка); аргумент — путь к файлу и ошибка, если была.</summary>
    public event EventHandler<(string Path, Exception? Error)>? Completed;

    public void Start(ScreenRect region, string path, bool watermark, TimeSpan? limit)
    {
        if (IsRecording) throw new InvalidOperationException("Запись уже идёт.");
        _stop.Reset();
        _thread = new Thread(() => Run(region, path, watermark, limit)) { IsBackground = true };
        _thread.Start();
    }

    /// <summary>Останавливает запись и возвращается, когда файл закрыт.</summary>
    public void Stop()
    {
        Thread? thread = _thread;
        if (thread == null) return;
        _stop.Set();
        thread.Join();
    }

    public void Dispose()
    {
        Stop();
        _stop.Dispose();
    }

    private void Run(ScreenRect region, string path, bool watermark, TimeSpan? limit)
    {
        Exception? error = null;
        try
        {
            using var writer = new MjpegAviWriter(path, region.Width, region.Height, FramesPerSecond);
            using var frame = new Bitmap(region.Width, region.Height);
            using var graphics = Graphics.FromImage(frame);
            int maxFrames = limit is { } l ? (int)(l.TotalSeconds * FramesPerSecond) : int.MaxValue;
            var clock = Stopwatch.StartNew();

            while (writer.FrameCount < maxFrames && !_stop.IsSet)
            {
                graphics.CopyFromScreen(region.X, region.Y, 0, 0, frame.Size);
                if (watermark) DrawWatermark(graphics, frame.Size);
                byte[] jpeg = Encode(frame);

                // Если съёмка отстала, повторяем последний кадр: длительность файла равна времени записи.
                int due = Math.Min(maxFrames, (int)(clock.Elapsed.TotalSeconds * FramesPerSecond) + 1);
                if (!writer.HasRoomFor(jpeg.Length)) break;
                do writer.WriteFrame(jpeg); while (writer.FrameCount < due && writer.HasRoomFor(jpeg.Length));

                TimeSpan wait = TimeSpan.FromSeconds((double)writer.FrameCount / FramesPerSecond) - clock.Elapsed;
                if (wait > TimeSpan.Zero) _stop.Wait(wait);
            }
        }
        catch (Exception e)
        {
            error = e;
        }
        finally
        {
            _thread = null;
            Completed?.Invoke(this, (path, error));
        }
    }

    private static void DrawWatermark(Graphics graphics, Size size)
    {
        using var font = new Font("Segoe UI", 14);
        SizeF text = graphics.MeasureString(WatermarkText, font);
        float x = size.Width - text.Width - 10, y = size.Height - text.Height - 10;
        using var shade = new SolidBrush(Color.FromArgb(128, Color.Black));
        graphics.FillRectangle(shade, x, y, text.Width, text.Height);
        graphics.DrawString(WatermarkText, font, Brushes.White, x, y);
    }

    private static byte[] Encode(Bitmap frame)
    {
        using var stream = new MemoryStream();
        frame.Save(stream, ImageFormat.Jpeg);
        return stream.ToArray();
    }
}
