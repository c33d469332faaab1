/*
 * Abstracts listing, counting, killing by id and launching processes by path.
 */
namespace VelraRa.Core.Boost;

public interface IProcesses
{
    IReadOnlyList<RunningProcess> List();
    int CountAll();
    void Kill(int id);
    void Launch(string path);
}
