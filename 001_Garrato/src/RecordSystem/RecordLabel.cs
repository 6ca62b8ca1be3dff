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
        Moved
    }
}
