using System.Text;
using ScreenRecorder.Core.Services;

namespace ScreenRecorder.Core.Tests;

public class MjpegAviWriterTests
{
    [Fact]
    public void FileSizesCountsAndIndexMatchTheFramesWritten()
    {
        string path = Path.GetTempFileName();
        int[] lengths = { 5, 6, 7 };
        using (var writer = new MjpegAviWriter(path, 32, 16, 10))
        {
            foreach (int length in lengths) writer.WriteFrame(Enumerable.Repeat((byte)length, length).ToArray());
        }

        byte[] file = File.ReadAllBytes(path);
        File.Delete(path);
        string FourCc(int at) => Encoding.ASCII.GetString(file, at, 4);
        int Int(int at) => BitConverter.ToInt32(file, at);

        Assert.Equal("RIFF", FourCc(0));
        Assert.Equal(file.Length - 8, Int(4));
        Assert.Equal(3, Int(48));               // avih: кадров
        Assert.Equal(("vids", "MJPG"), (FourCc(108), FourCc(112)));
        Assert.Equal(3, Int(140));              // strh: длина потока

        Assert.Equal("movi", FourCc(220));
        int at = 224;
        var chunks = new List<(int Offset, int Size)>();
        foreach (int length in lengths)
        {
            Assert.Equal("00dc", FourCc(at));
            Assert.Equal(length, Int(at + 4));
            Assert.All(file.Skip(at + 8).Take(length), b => Assert.Equal(length, b));
            chunks.Add((at - 220, length));
            at += 8 + length + length % 2;
        }
        Assert.Equal(at - 220, Int(216));       // размер LIST movi

        Assert.Equal("idx1", FourCc(at));
        Assert.Equal(16 * lengths.Length, Int(at + 4));
        for (int i = 0; i < chunks.Count; i++)
        {
            int entry = at + 8 + 16 * i;
            Assert.Equal("00dc", FourCc(entry));
            Assert.Equal((0x10, chunks[i].Offset, chunks[i].Size), (Int(entry + 4), Int(entry + 8), Int(entry + 12)));
        }
        Assert.Equal(file.Length, at + 8 + 16 * lengths.Length);
    }
}
