using System;
using System.Threading;

namespace Utils.Presentation
{
    /// <summary>
    /// Keeps the SynchronizationContext of the thread that created it. Without one, or when the
    /// caller is already on it, actions run at once.
    /// </summary>
    internal class SynchronizationContextAdapter : IContext
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        private bool IsCurrent
        {
            get { return _synchronizationContext == null || _synchronizationContext == SynchronizationContext.Current; }
        }

        public void Invoke(Action action)
        {
            if (IsCurrent)
                action();
            else
                _synchronizationContext.Send(_ => action(), null);
        }

        public void InvokeAsync(Action action)
        {
            if (IsCurrent)
                action();
            else
                _synchronizationContext.Post(_ => action(), null);
        }
    }
}
