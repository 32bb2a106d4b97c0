namespace ScreenRecorder.Core.Trial;

public enum TrialStateKind
{
    Trial,
    Expired,
    Licensed,
    /// <summary>Полная редакция производителя; эта редакция его не выдаёт.</summary>
    Full,
}
