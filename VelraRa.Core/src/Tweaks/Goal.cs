/*
 * Fps and Input are separate bits, so they can combine; Balanced is zero.
 */
namespace VelraRa.Core.Tweaks;

public enum Goal
{
    Balanced = 0,
    Fps      = 1 << 0,
    Input    = 1 << 1
}
