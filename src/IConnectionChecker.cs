using System;

namespace Utils
{
    /// <summary>
    ///     Checks if connection is still able connect
    /// </summary>
    public interface IConnectionChecker
    {
        ConnectionStatus CurrentStatus { get; }

        event EventHandler<EventArgs<ConnectionStatus>> StatusChanged;

        /// <summary>
        /// checkingPeriod is the interval between checks; StatusChanged carries the new status.
        /// </summary>
        void StartChecking(TimeSpan checkingPeriod);
        void StopChecking();
    }

    public enum ConnectionStatus
    {
        Online,
        Offline
    }
}
