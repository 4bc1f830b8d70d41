namespace Challenger
{
    /// <summary>
    /// Snapshot kinds, in order: Alone, MySelf, Challenge and Complete, numbered 0 to 3.
    /// </summary>
    public enum SnapshotType
    {
        Alone,
        MySelf,
        Challenge,
        Complete
    }
}
