namespace Utils.IO
{
    /// <summary>
    /// What DirectorySynchronization does to the right side of a file or folder pair.
    /// </summary>
    public enum SyncAction
    {
        None,
        Transfer,
        Delete
    }
}
