/*
 * Changes system settings for tweaks and can put them back later, using a backup store as the
 * record of what this app changed. Apply reads the current state through ReadOriginal, saves it
 * under the tweak id, then calls Change. If Change throws, Restore writes the in-memory original
 * back and the entry is dropped. Undo reads the saved JSON, rebuilds a typed original with
 * Deserialize, passes it to Restore and removes the entry. Each action kind has its own case in
 * ReadOriginal, Change, Restore and Deserialize, and Restore only accepts the original record that
 * matches the kind.
 */
using System.Text.Json;
using VelraRa.Core.Backup;
using VelraRa.Core.Platform;

namespace VelraRa.Core.Tweaks;

/// <summary>Applies and undoes tweaks. Records each original before changing it.</summary>
public class TweakEngine
{
    private readonly IRegistry _registry;
    private readonly IServices _services;
    private readonly IPowerPlans _power;
    /// <summary>
    /// Optional. When null, graphics tweaks fail in ReadGpu before anything is saved, and in
    /// Restore they throw.
    /// </summary>
    private readonly IGpuSettings? _gpu;
    /// <summary>
    /// Whether an id is present here is all that IsApplied, UnknownBackupIds and the skip check in
    /// Apply go by.
    /// </summary>
    private readonly BackupStore _backup;

    public TweakEngine(IRegistry registry, IServices services, IPowerPlans power,
        BackupStore backup, IGpuSettings? gpu = null)
    {
        _registry = registry;
        _services = services;
        _power = power;
        _backup = backup;
        _gpu = gpu;
    }

    /// <summary>Tweaks this app added that are no longer in the catalog.</summary>
    public IReadOnlyList<string> UnknownBackupIds(IEnumerable<Tweak> known)
        => _backup.Ids.Except(known.Select(t => t.Id)).ToList();

    /// <summary>Whether this app changed the tweak. Not whether it actually succeeded.</summary>
    public bool IsApplied(Tweak t) => _backup.Has(t.Id);

    /// <summary>Applies the tweak. Skips if VelraRa already changed it this way.</summary>
    // Puts the original back if the change fails partway.
    public TweakResult Apply(Tweak t)
    {
        // This check stops a second Apply from replacing the first saved original with the
        // already-changed value.
        if (_backup.Has(t.Id))
            return new TweakResult(t.Id, ResultKind.Skipped, "Already applied by VelraRa.");

        object original;
        try
        {
            // Any read failure, including NotSupportedException for an unknown action, returns
            // Skipped before anything is saved.
            original = ReadOriginal(t);
        }
        catch (Exception ex)
        {
            // Nothing has been changed yet, so there's nothing to put back.
            return new TweakResult(t.Id, ResultKind.Skipped, ex.Message);
        }
        // The original is saved before Change runs, so if the change stops partway a record is
        // already there for Undo.
        _backup.Save(t.Id, original);
        try
        {
            Change(t);
            return new TweakResult(t.Id, ResultKind.Applied, "Applied.");
        }
        catch (Exception ex)
        {
            try
            {
                // The original object from ReadOriginal is used directly here, without going
                // through JSON.
                Restore(t, original);
                _backup.Remove(t.Id);   // the change never took hold, so don't claim it did
                return new TweakResult(t.Id, ResultKind.FailedReverted, "Could not apply, so it was put back. " + ex.Message);
            }
            catch (Exception restoreEx)
            {
                // Kept, so Undo can still try.
                return new TweakResult(t.Id, ResultKind.FailedNeedsUndo,
                    $"Could not apply: {ex.Message} Putting it back also failed: {restoreEx.Message} Use Undo to try again.");
            }
        }
    }

    /// <summary>Restores the value VelraRa changed. Leaves anything set elsewhere.</summary>
    public TweakResult Undo(Tweak t)
    {
        var saved = _backup.Get(t.Id);
        if (saved == null)
            return new TweakResult(t.Id, ResultKind.Skipped, "Not applied by VelraRa.");
        try
        {
            // Deserialize picks the record shape from the tweak's current action type. If that
            // shape does not match the saved data, Restore's default case throws and the result is
            // UndoFailed.
            Restore(t, Deserialize(t, saved.Value));
            // The entry is removed only after Restore returns, so a failed Undo keeps it and can
            // be tried again.
            _backup.Remove(t.Id);
            return new TweakResult(t.Id, ResultKind.Undone, "Restored.");
        }
        catch (Exception ex)
        {
            return new TweakResult(t.Id, ResultKind.UndoFailed, ex.Message);
        }
    }

    /// <summary>
    /// Each RegistryChange value is read in catalog order, so saved item i belongs to Values[i] in
    /// Restore. ListFlagChange saves exactly one item.
    /// </summary>
    private object ReadOriginal(Tweak t) => t.Action switch
    {
        RegistryChange r => new RegistryOriginal(r.Values.Select(v => _registry.Read(v.Path, v.Name)).ToList()),
        ListFlagChange l => new RegistryOriginal(new List<SavedValue> { _registry.Read(l.Path, l.Name) }),
        ServiceChange s => new ServiceOriginal(_services.Get(s.ServiceName)
            ?? throw new InvalidOperationException("This service is not on this PC.")),
        PowerPlanChange => new PowerOriginal(_power.GetActive()),
        PowerSettingChange p => ReadPowerSetting(p),
        KeyGroupChange k => ReadKeyGroup(k),
        GpuSettingChange g => ReadGpu(g),
        _ => throw new NotSupportedException()
    };

    private GpuOriginal ReadGpu(GpuSettingChange g)
    {
        if (_gpu == null)
            throw new InvalidOperationException("Graphics settings can't be changed here.");
        string? reason = _gpu.Unavailable(g.Vendor);
        if (reason != null)
            throw new InvalidOperationException(reason);
        uint? old = _gpu.Get(g.Vendor, g.Setting);
        // Existed separates a setting that was absent from one set to 0, so Restore can call Reset
        // instead of writing 0.
        return new GpuOriginal(old != null, old ?? 0);
    }

    private KeyGroupOriginal ReadKeyGroup(KeyGroupChange k)
    {
        // The keys are looked up here and looked up again in Change, so the two sets can differ if
        // adapters change in between.
        var keys = KeyGroups.Find(k.Group, _registry);
        if (keys.Count == 0)
            throw new InvalidOperationException(
                k.Group == KeyGroup.ConnectedInterfaces
                    ? "No connected network was found on this PC. Connect to the internet and try again."
                    : "No network adapter was found on this PC.");
        // For each key this holds one SavedValue per entry of k.Values, in the same order. Restore
        // pairs them by index.
        return new KeyGroupOriginal(keys.Select(p => new KeyOriginal(p,
            k.Values.Select(v => _registry.Read(p, v.Name)).ToList())).ToList());
    }

    private PowerSettingOriginal ReadPowerSetting(PowerSettingChange s)
    {
        // The plan id is stored so that Restore writes back to this plan.
        var plan = _power.GetActive();
        var (ac, dc) = _power.GetSetting(plan, s.Subgroup, s.Setting);
        return new PowerSettingOriginal(plan, ac, dc);
    }

    private void Change(Tweak t)
    {
        switch (t.Action)
        {
            case RegistryChange r:
                foreach (var v in r.Values) _registry.Write(v.Path, v.Name, v.Value, v.Kind);
                break;
            case ListFlagChange l:
                var cur = _registry.Read(l.Path, l.Name);
                // A value that is missing or not a string is treated as an empty list, so
                // ListFlag.Set starts from nothing.
                string? curText = cur.Existed && cur.Kind == Microsoft.Win32.RegistryValueKind.String ? cur.Text : null;
                _registry.Write(l.Path, l.Name, ListFlag.Set(curText, l.Flag, l.FlagValue),
                                Microsoft.Win32.RegistryValueKind.String);
                break;
            case ServiceChange s:
                // The service is stopped first and then set to Disabled with the delayed flag
                // false. Restore puts back the saved mode and delay.
                _services.Stop(s.ServiceName);
                _services.SetStart(s.ServiceName, StartMode.Disabled, false);
                break;
            case PowerPlanChange p:
                _power.SetActive(p.Plan);
                break;
            case PowerSettingChange s:
                // AC and DC both get s.Value, on whichever plan is active at the moment of the
                // change.
                _power.SetSetting(_power.GetActive(), s.Subgroup, s.Setting, s.Value, s.Value);
                break;
            case KeyGroupChange k:
                // Every key in the group, written to the same value; a null value is deleted.
                foreach (string path in KeyGroups.Find(k.Group, _registry))
                    foreach (var v in k.Values)
                        if (v.Value is null) _registry.Delete(path, v.Name);
                        else _registry.Write(path, v.Name, v.Value, v.Kind);
                break;
            case GpuSettingChange g:
                // _gpu is not null here: Change runs only after ReadOriginal succeeded, and
                // ReadGpu throws when _gpu is null.
                _gpu!.Set(g.Vendor, g.Setting, g.Value);
                break;
        }
    }

    private void Restore(Tweak t, object original)
    {
        switch (t.Action)
        {
            // Each case has a when guard on the original's type. A mismatched pair falls through
            // to default and throws.
            case RegistryChange r when original is RegistryOriginal ro:
                // If the saved list is shorter than Values, ElementAtOrDefault gives null, and
                // RestoreValue then deletes that value.
                for (int i = 0; i < r.Values.Count; i++)
                    RestoreValue(r.Values[i].Path, r.Values[i].Name, ro.Items.ElementAtOrDefault(i));
                break;
            case ListFlagChange l when original is RegistryOriginal ro:
                RestoreFlag(l, ro.Items.FirstOrDefault());
                break;
            case KeyGroupChange k when original is KeyGroupOriginal ko:
                // A machine that lost a network keeps the value it had.
                foreach (var key in ko.Keys.Where(key => KeyGroups.IsInside(k.Group, key.Path)))
                    for (int i = 0; i < k.Values.Count; i++)
                        RestoreValue(key.Path, k.Values[i].Name, key.Items.ElementAtOrDefault(i));
                break;
            case ServiceChange s when original is ServiceOriginal so:
                _services.SetStart(s.ServiceName, so.State.Mode, so.State.Delayed);
                // The service is started only if it was running when saved. A service that was
                // stopped then stays stopped.
                if (so.State.Running) _services.Start(s.ServiceName);
                break;
            case PowerPlanChange p when original is PowerOriginal po:
                _power.SetActive(po.Plan);
                break;
            case PowerSettingChange s when original is PowerSettingOriginal so:
                // The plan that was active when applied, even if another is active now.
                _power.SetSetting(so.Plan, s.Subgroup, s.Setting, so.Ac, so.Dc);
                break;
            case GpuSettingChange g when original is GpuOriginal go:
                if (_gpu == null)
                    throw new InvalidOperationException("Graphics settings can't be changed here.");
                // If the setting existed, its saved number is written back. Otherwise Reset is
                // called so no explicit 0 is left behind.
                if (go.Existed) _gpu.Set(g.Vendor, g.Setting, go.Value);
                else _gpu.Reset(g.Vendor, g.Setting);
                break;
            default:
                throw new InvalidOperationException("The saved settings for this tweak don't match it.");
        }
    }

    // Shared setting can't just be deleted: some other program may also use it,
    // and its own value would be lost. Puts back only this flag's old value, or removes the flag.
    private void RestoreFlag(ListFlagChange f, SavedValue? old)
    {
        // val is this flag's entry from the saved text. It is null when the value did not exist
        // then, and in that case the flag is removed from the current text.
        string? val = old?.Existed == true ? ListFlag.Get(old!.Text, f.Flag) : null;
        // The current text is read again, so flags that other programs added after Apply are kept.
        var cur = _registry.Read(f.Path, f.Name);
        string? curText = cur.Existed && cur.Kind == Microsoft.Win32.RegistryValueKind.String ? cur.Text : null;
        string next = val != null ? ListFlag.Set(curText, f.Flag, val) : ListFlag.Remove(curText, f.Flag);
        // An empty result deletes the whole value rather than leaving an empty string.
        if (next.Length == 0)
            _registry.Delete(f.Path, f.Name);
        else
            _registry.Write(f.Path, f.Name, next, Microsoft.Win32.RegistryValueKind.String);
    }

    private void RestoreValue(string path, string name, SavedValue? old)
    {
        // A null old value, meaning no saved item for that index, is handled the same as one that
        // did not exist: the value is deleted.
        if (old != null && old.Existed)
            _registry.Write(path, name, old.ToValue(), old.Kind);
        else
            _registry.Delete(path, name);
    }

    /// <summary>
    /// Deserialize reads these records by their property names (Items, Keys, Path), so renaming a
    /// property stops saved entries from being read.
    /// </summary>
    private record RegistryOriginal(List<SavedValue> Items);
    private record ServiceOriginal(ServiceState State);
    private record PowerOriginal(Guid Plan);
    private record PowerSettingOriginal(Guid Plan, uint Ac, uint Dc);
    private record KeyOriginal(string Path, List<SavedValue> Items);
    private record KeyGroupOriginal(List<KeyOriginal> Keys);
    private record GpuOriginal(bool Existed, uint Value);

    /// <summary>
    /// For services, an entry with a StartMode string is mapped by hand from Auto, Manual or
    /// Disabled, with Delayed false and Running taken from the entry. Any other string throws,
    /// which Undo reports as UndoFailed. Entries without StartMode are read as the ServiceOriginal
    /// shape.
    /// </summary>
    private static object Deserialize(Tweak t, JsonElement e) => t.Action switch
    {
        RegistryChange or ListFlagChange => new RegistryOriginal(e.GetProperty("Items").EnumerateArray().Select(ReadSavedValue).ToList()),
        ServiceChange => e.TryGetProperty("StartMode", out var start)
            ? new ServiceOriginal(new ServiceState(
                start.GetString() switch { "Auto" => StartMode.Automatic, "Manual" => StartMode.Manual,
                                           "Disabled" => StartMode.Disabled,
                                           var s => throw new InvalidOperationException($"Unknown saved start type '{s}'.") },
                false,
                e.GetProperty("Running").GetBoolean()))
            : JsonSerializer.Deserialize<ServiceOriginal>(e)!,
        PowerPlanChange => JsonSerializer.Deserialize<PowerOriginal>(e)!,
        PowerSettingChange => JsonSerializer.Deserialize<PowerSettingOriginal>(e)!,
        GpuSettingChange => JsonSerializer.Deserialize<GpuOriginal>(e)!,
        KeyGroupChange => new KeyGroupOriginal(e.GetProperty("Keys").EnumerateArray()
            .Select(k => new KeyOriginal(k.GetProperty("Path").GetString()!,
                k.GetProperty("Items").EnumerateArray().Select(ReadSavedValue).ToList())).ToList()),
        _ => throw new NotSupportedException()
    };

    private static SavedValue ReadSavedValue(JsonElement item)
    {
        // An entry marked as not existing becomes SavedValue.Missing whatever its other fields
        // hold, and RestoreValue deletes it.
        if (!item.GetProperty("Existed").GetBoolean()) return SavedValue.Missing;
        // Typed path: writes with real types so DWORDs stay DWORD.
        if (item.TryGetProperty("Value", out var vEl))
        {
            // Kind is parsed ignoring case. For DWord and QWord the number may be stored as JSON
            // text or as a number, so "42" and 42 both give 42. Kinds other than the four listed
            // throw.
            var kind = Enum.Parse<Microsoft.Win32.RegistryValueKind>(item.GetProperty("Kind").GetString()!, true);
            object val = kind switch
            {
                Microsoft.Win32.RegistryValueKind.DWord => vEl.ValueKind == JsonValueKind.String
                    ? int.Parse(vEl.GetString()!) : vEl.GetInt32(),
                Microsoft.Win32.RegistryValueKind.QWord => vEl.ValueKind == JsonValueKind.String
                    ? long.Parse(vEl.GetString()!) : vEl.GetInt64(),
                Microsoft.Win32.RegistryValueKind.String or Microsoft.Win32.RegistryValueKind.ExpandString => vEl.GetString()!,
                _ => throw new InvalidOperationException($"The old prototype saved a {kind} value VelraRa can't restore.")
            };
            return SavedValue.From(val, kind);
        }
        // Entries without a typed value.
        return JsonSerializer.Deserialize<SavedValue>(item)!;
    }
}
