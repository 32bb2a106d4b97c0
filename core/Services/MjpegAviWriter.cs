using System.Text;

namespace ScreenRecorder.Core.Services;

/// <summary>
/// Пишет файл AVI 1.0 с одним видеопотоком Motion-JPEG. Заголовки пишутся сразу
/// с нулевыми размерами; Dispose дописывает индекс idx1 и проставляет размеры и число кадров.
/// </summary>
public sealed class MjpegAviWriter : IDisposable
{
    // Смещения полей в заголовке постоянной длины, который пишет конструктор.
    private const int AvihTotalFramesOffset = 48;
    private const int StrhLengthOffset = 140;
    private const int MoviSizeOffset = 216;
    private const int MoviStart = 220;
    private const int KeyFrameFlag = 0x10;

    private readonly BinaryWriter _writer;
    private readonly List<(int Offset, int Size)> _index = new();
    private bool _disposed;

    public MjpegAviWriter(string path, int width, int height, int framesPerSecond)
    {
        _writer = new BinaryWriter(File.Create(path));
        Write("RIFF", 0, "AVI ");
        Write("LIST", 192, "hdrl", "avih", 56);
        // avih: мкс на кадр, поток байт, выравнивание, флаги (AVIF_HASINDEX), кадров, начальных, потоков, буфер, размер, резерв.
        Write(1_000_000 / framesPerSecond, 0, 0, 0x10, 0, 0, 1, 0, width, height, 0, 0, 0, 0);
        Write("LIST", 116, "strl", "strh", 56, "vids", "MJPG");
        // strh: флаги, приоритет и язык, начальных, scale, rate, start, length, буфер, качество, размер выборки, rcFrame.
        Write(0, 0, 0, 1, framesPerSecond, 0, 0, 0, -1, 0, 0, (height << 16) | width);
        // strf: BITMAPINFOHEADER.
        Write("strf", 40, 40, width, height, (24 << 16) | 1, "MJPG", width * height * 3, 0, 0, 0, 0);
        Write("LIST", 0, "movi");
    }

    public int FrameCount => _index.Count;

    /// <summary>
    /// Уместится ли ещё кадр такой длины с его строкой в idx1: размеры и смещения в AVI 1.0 32-битные,
    /// поэтому файл не должен перейти 2 ГБ.
    /// </summary>
    public bool HasRoomFor(int jpegLength) =>
        _writer.BaseStream.Position + 8 + jpegLength + 1 + 8 + 16L * (_index.Count + 1) <= int.MaxValue;

    public void WriteFrame(byte[] jpeg)
    {
        _index.Add(((int)_writer.BaseStream.Position - MoviStart, jpeg.Length));
        Write("00dc", jpeg.Length);
        _writer.Write(jpeg);
        if (jpeg.Length % 2 == 1) _writer.Write((byte)0);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        int moviEnd = (int)_writer.BaseStream.Position;
        Write("idx1", _index.Count * 16);
        foreach (var (offset, size) in _index) Write("00dc", KeyFrameFlag, offset, size);

        Patch(4, (int)_writer.BaseStream.Position - 8);
        Patch(AvihTotalFramesOffset, _index.Count);
        Patch(StrhLengthOffset, _index.Count);
        Patch(MoviSizeOffset, moviEnd - MoviStart);
        _writer.Dispose();
    }

    // Строки пишутся как FourCC, числа — как 32-битные little-endian.
    private void Write(params object[] fields)
    {
        foreach (object field in fields)
        {
            if (field is string fourCc) _writer.Write(Encoding.ASCII.GetBytes(fourCc));
            else _writer.Write((int)field);
        }
    }

    private void Patch(int offset, int value)
    {
        _writer.Seek(offset, SeekOrigin.Begin);
        _writer.Write(value);
    }
}
