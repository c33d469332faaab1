using Microsoft.Win32;

namespace VelraRa.Core.Tweaks;

/// <summary>
/// A change VelraRa makes to the PC — the domain's vocabulary for what the UI Read/Write/Delete
/// facets turn into. Every kind knows how to read its own current state, how to apply itself and
/// how to restore a snapshot taken with the same kind, which is what gives VelraRa both guaranteed
/// revert and the truthful applied/not-applied verdict.
/// </summary>
public abstract record TweakAction;

/// <summary>A single registry value: a path, a name, a value and how to store it.</summary>
public record RegValue(string Path, string Name, object Value, RegistryValueKind Kind);

/// <summary>Registry values to apply (the facets' Keys, flattened ordered).</summary>
public record RegistryChange(IReadOnlyList<RegValue> Values) : TweakAction;

/// <summary>
/// A flag inside a REG_MULTI_SZ, e.g. "-disable" in HKEY_LOCAL_MACHINE\...NetBT\Parameters\Interfaces.
/// </summary>
public record ListFlagChange(string Path, string Name, string Flag, string FlagValue) : TweakAction;


/// <summary>A Windows service VelraRa stops and disables (originals restored with StartType).</summary>
public record ServiceChange(string ServiceName) : TweakAction;
