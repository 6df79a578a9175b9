namespace Moodle
{
    /// <summary>
    /// Whether a cohort or enrolment has been sent to the platform yet.
    /// </summary>
    public enum VEnumSyncState
    {
        NotSync,
        SyncFromDB
    }
}
