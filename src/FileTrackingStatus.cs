namespace Brimerel.Xcalibur.Service.Contracts.Constants
{
    /// <summary>
    /// The status of a tracked file, stored as a long in its file tracking record.
    /// </summary>
    public enum FileTrackingStatus
    {
        Created,
        Modified,
        Deleted
    }
}
