using System;

namespace Challenger
{
    /// <summary>
    /// Pedometer contract: Start and Stop counting, read the step total and the time of the last
    /// update.
    /// </summary>
    public interface IPedometer
    {
        void Start();
        void Stop();
        int Steps { get; }

        DateTime LastUpdate { get; }
    }
}
