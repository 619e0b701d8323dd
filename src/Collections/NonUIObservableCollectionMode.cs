namespace Utils.Collections
{
    /// <summary>
    /// How NonUIObservableCollection publishes the changes buffered while notifications were
    /// suppressed.
    /// </summary>
    public enum NonUIObservableCollectionMode
    {
        /// <summary>
        /// On resume, one Reset stands for all buffered changes.
        /// </summary>
        Refreshable,

        /// <summary>
        /// On resume, each buffered Add and Remove is raised again in order.
        /// </summary>
        AddRemoveReplayable
    }
}
