namespace VelraRa.Core.Benchmarks;

/// <summary>One benchmark: what number it made, what game it recorded, what was switched on at the time.</summary>
public record BenchmarkResult(DateTime When, string Game, int Seconds,
    double AvgFps, double Low1Fps, int Frames, int TweaksOn);
