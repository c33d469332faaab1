// Stand-in for the running processes (WinProcesses), for the tests: a list of RunningProcess.
using VelraRa.Core.Boost;

namespace VelraRa.Stubs;

public class MemoryProcesses : IProcesses
{
    private int _nextId = 1000;

    public List<RunningProcess> Running { get; } = [];

    public IReadOnlyList<RunningProcess> List() => [.. Running];

    public int CountAll() => Running.Count;

    public void Kill(int id)
    {
        if (Running.RemoveAll(p => p.Id == id) == 0) throw new InvalidOperationException($"No process {id}.");
    }

    public void Launch(string path) =>
        Running.Add(new RunningProcess(++_nextId, Path.GetFileNameWithoutExtension(path), path, false));
}
