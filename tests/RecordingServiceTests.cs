using ScreenRecorder.Core.Models;
using ScreenRecorder.Core.Services;

namespace ScreenRecorder.Core.Tests;

public class RecordingServiceTests
{
    [Fact]
    public void FileThatCannotBeCreatedEndsTheRecordingWithTheError()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "запись.avi");
        using var recorder = new RecordingService();
        var completed = new TaskCompletionSource<(string Path, Exception? Error)>();
        recorder.Completed += (_, result) => completed.SetResult(result);

        recorder.Start(new ScreenRect(0, 0, 64, 48), path, false, null);

        Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(path, completed.Task.Result.Path);
        Assert.IsType<DirectoryNotFoundException>(completed.Task.Result.Error);
        Assert.False(recorder.IsRecording);
    }
}
