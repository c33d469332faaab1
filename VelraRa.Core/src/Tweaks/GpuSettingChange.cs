using VelraRa.Core.Platform;

namespace VelraRa.Core.Tweaks;

/// <summary>
/// Sets one GPU setting for one vendor. There is one record per setting rather
/// than a bundle, because the available settings differ per vendor. Binding one
/// setting to each row is what lets us label what each one actually does.
///
/// Idempotent by nature: re-applying writes the same value.
///
/// HONESTY: these changes MAY NOT TAKE EFFECT for games that are already running.
/// Driver profile values are loaded at game start, so apply them before launch.
/// </summary>
public record GpuSettingChange(GpuVendor Vendor, string Setting, uint Value) : TweakAction;
