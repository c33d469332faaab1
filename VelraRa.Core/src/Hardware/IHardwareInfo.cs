/*
 * Declares a single-call PC specs reader and a three-level Tier.
 */
namespace VelraRa.Core.Hardware;

public interface IHardwareInfo { PcSpecs Read(); }

public enum Tier { Low, Mid, High }
