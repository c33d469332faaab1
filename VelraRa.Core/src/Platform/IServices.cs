namespace VelraRa.Core.Platform;

/// <summary>How a service starts, and whether it runs right now.</summary>
public record ServiceState(StartMode Mode, bool Delayed, bool Running);

public interface IServices
{
    /// <summary>Installed services whose name starts with the prefix, such as per-user instances.</summary>
    IReadOnlyList<string> Find(string prefix);

    /// <summary>Null when the service is not on this PC.</summary>
    ServiceState? Get(string name);
    void Stop(string name);
    void Start(string name);
    void SetStart(string name, StartMode mode, bool delayed);
}
