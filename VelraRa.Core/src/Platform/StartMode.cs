/*
 * Defines three start modes: automatic, manual or disabled.
 */
namespace VelraRa.Core.Platform;

public enum StartMode { Automatic, Manual, Disabled }
