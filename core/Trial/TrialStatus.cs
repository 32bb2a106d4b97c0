namespace ScreenRecorder.Core.Trial;

public record TrialStatus(TrialStateKind Kind, int DaysLeft, int TrialDays, string? LicenseName);
