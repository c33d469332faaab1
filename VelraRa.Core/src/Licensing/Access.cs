/*
 * Defines three access levels and the reasons access can end.
 */
namespace VelraRa.Core.Licensing;

public enum Access { Free, Trial, Pro }

public enum EndReason { None, TrialEnded, NeedsReconnect }
