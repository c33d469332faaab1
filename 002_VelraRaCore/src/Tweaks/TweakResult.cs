namespace VelraRa.Core.Tweaks;

/// <summary>
/// Outcome of one tweak run; WouldChange reports a pending change without applying it.
/// </summary>
public enum ResultKind
{
    Applied,
    Reverted,
    WouldChange,
    Unchanged,
    Skipped,
    Unsupported,
    Error
}

public record TweakResult(string TweakId, ResultKind Kind, string Message);
