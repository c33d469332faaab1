namespace VelraRa.Core.Licensing;

/// <summary>What the licence allows now, until when, on which plan, and why it ended if it did.</summary>
public record LicenseState(Access Access, DateTimeOffset? Expires, string? Plan, EndReason Reason);
