/*
 * Two enums sent with index requests: RequestAction picks the operation, and RequestPriority picks
 * the request's place in the queue.
 */
namespace ValriRen.NVR.Database.LowLevel
{
    /// <summary>
    /// What an IndexIORequest asks the IndexIORequestHandler to do.
    /// </summary>
    public enum RequestAction
    {
        /// <summary>
        /// Values come from position, starting with Unknown at 0, so inserting a member renumbers
        /// every member after it.
        /// </summary>
        Unknown,
        AddDataFile,
        BeginAddDataFile,
        EndAddDataFile,
        CloseDataPath,
        OpenDataPath,
        CreateDataPath,
        DeleteDataPath,
        FindDataFile,
        DeleteDataFile,
        QueueCount,
        FreeSpaceCheck,
        OnlineStatus,
        DataFileSystemInfo,
        GetDataFileList,
        DateExistsInDB,
        GetDataFileListFromLegacyIndex,
        SetDatapathMaximumSize,
        IncreaseDatapathMaximumSize,
        GetDataFileByNameFromLegacyIndex,
        GetDataPathIndexFile,
        UpdateDataFileSystemInfoProperties,
        UpdateDataPathIndexFileDatapathID,
        UpdateDatabaseID,
        ForceReloadSystemTable,
        UpgradeLegacyDatafile,
        TEST,
        UpdateSystemTableUnchecked
    }

    /// <summary>
    /// Queue position of a request, see IndexIORequestHandler.AddRequest.
    /// </summary>
    public enum RequestPriority
    {
        /// <summary>
        /// Normal is 0, the default value, so a priority left unset means Normal.
        /// </summary>
        Normal,
        High,
        Elevated
    }
}
