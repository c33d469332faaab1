using VelraRa.Core.Hardware;

namespace VelraRa.Core.Tweaks;

/// <summary>
/// One catalog entry as the GUI shows it: what the user sees and the action
/// behind it.
///
/// Recommended marks the rows that may be pre-ticked for the user (see
/// TweakPicker).
/// </summary>
public record Tweak(
    string Id,
    TweakTab Tab,
    Goal Goal,
    bool Recommended,
    string Name,
    string Effect,
    string TradeOff,
    TweakAction Action,
    // Gates only in the Recommended pick — see TweakPicker.Recommended.
    bool SkipOnLaptop = false);
