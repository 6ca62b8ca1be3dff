namespace Garrato.RecordSystem
{
    /// <summary>
    /// Edit status of a record; None is the unchanged default.
    /// </summary>
    public enum RecordLabel
    {
        None,
        Added,
        Modified,
        Removed,
        Moved,
        /// <summary>
        /// Same value as None: a record nothing has changed yet.
        /// </summary>
        Empty = None
    }
}
