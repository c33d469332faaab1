using VelraRa.Core.Platform;

namespace VelraRa.Core.Tweaks;

/// <summary>
/// Sets one value index for one setting in one power subgroup.
///
/// Idempotent: re-applying writes the same value.
/// </summary>
public record PowerSettingChange(Guid Subgroup, Guid Setting, uint Value) : TweakAction;
