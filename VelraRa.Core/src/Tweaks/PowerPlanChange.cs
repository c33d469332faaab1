namespace VelraRa.Core.Tweaks;

/// <summary>
/// Switches the active Windows power plan; the target plan's tunings carry it.
/// Idempotent (re-activating the active plan writes the same result).
/// </summary>
public record PowerPlanChange(Guid Plan) : TweakAction;
