/*
 * A latency reading in milliseconds, a revision counter, and a request for a fresh sample.
 */
namespace TacticsFootball.Game
{
    public interface ILatencyProbe
    {
        int CurrentLatencyMs { get; }

        int LatencySampleRevision { get; }

        void RequestLatencySample();
    }
}
