namespace Utils.Presentation
{
    public static class Execute
    {
        /// <summary>
        /// A new context bound to the synchronization context of the calling thread, so a
        /// collection made on the UI thread runs its changes there.
        /// </summary>
        public static IContext Context
        {
            get { return new SynchronizationContextAdapter(); }
        }
    }
}
