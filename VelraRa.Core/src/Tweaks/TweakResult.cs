namespace VelraRa.Core.Tweaks;

/// <summary>Outcome of one tweak run.</summary>
public record TweakResult(string TweakId, ResultKind Kind, string Message);
