using System;

namespace Utils.Presentation
{
    /// <summary>
    /// Runs actions on the thread that a context stands for.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// Runs the action and returns when it is done.
        /// </summary>
        void Invoke(Action action);

        /// <summary>
        /// Queues the action, unless the caller is already on the context.
        /// </summary>
        void InvokeAsync(Action action);
    }
}
