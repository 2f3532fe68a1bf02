/*
 * Declares the operations of this WCF service contract. WebInvoke without a Method means each
 * operation accepts HTTP POST on a web endpoint. The Wrapped body style puts each parameter under
 * an element named after it, and wraps the return value and any out parameters in one response
 * element, so operation and parameter names are part of the wire format. No operation sets
 * IsOneWay, so void operations still wait for a reply and return faults to the caller. Values
 * travel through the data contract serializer by value, and enums such as PTZDirection are sent by
 * member name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using ValriRen.NVR.ActionItems;
using static ValriRen.NVR.DeviceDiscovery.PTZCommands;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.EventItems;
using ValriRen.NVR.LogReader;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.UI.FileFolderBrowser;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.WCF;

namespace ValriRen.NVR.Networking
{
    /// <summary>
    /// The WCF contract of DataRequest, the NVR server's service: one operation per public method
    /// of DataRequest, in its order. Every operation is wrapped so that it also works over REST.
    /// </summary>
    [ServiceContract]
    public interface IDataRequest : IServiceContractBase
    {
        /// <summary>
        /// mode, resolution, camera_id and last_packet_id are plain ints; nothing in the contract
        /// limits their range or ties them to each other.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FrameData GetNextFrame(int mode, int resolution, int camera_id, int last_packet_id);

        /// <summary>
        /// Unlike GetNextFrame, this takes a list of camera ids and a split value, yet it still
        /// returns a single FrameData.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FrameData GetNextFrames(int mode, int split, int resolution, List<int> camera_id, int last_packet_id);

        /// <summary>
        /// The header comes back as one opaque byte array; its layout is agreed between the two
        /// ends, not set by the contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetHeader(int camera_id, int resolution);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        UserInformation GetUser(string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool AddUser(UserInformation user);

        /// <summary>
        /// The given username is the one left out of the check.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsAnyAdminUserLeft(string ignore_this_username);

        /// <summary>
        /// The user to change is found by find_username, which is passed apart from the
        /// UserInformation carrying the new values.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool UpdateUser(string find_username, UserInformation user);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void RemoveUser(String username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<UserInformation> GetUsers();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void ReloadCurrentUserAtServer();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int GetMaximumSupportedCameras();

        /// <summary>
        /// devices_to_discover is a plain int, so the contract does not fix which values are valid.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StartDeviceDiscovery(int devices_to_discover);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StopDeviceDiscovery();

        /// <summary>
        /// Discovered devices come back as a byte array, so WCF sees only bytes and both ends must
        /// use the same serialization for them.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetDiscoveredDevices();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsDiscovering();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<KeyValuePair<string, string>> GetPreviousONVIFUserPass();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist);

        /// <summary>
        /// The device goes in and its streams come out as byte arrays, so the same format must be
        /// read and written on both sides.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetONVIFDeviceStreams(byte[] serialized_device);

        /// <summary>
        /// Devices are loaded and saved as byte arrays here too, with the same format agreement.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] LoadDevices();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SaveDevices(byte[] serialized_devices);

        /// <summary>
        /// A list of ids lets one call restart several devices.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void RestartCapture(List<int> device_ids_to_restart);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<int> GetActiveCameraNumbers();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetMotionHighlighting(int camera_number, bool enable);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetHighlightedMotionFrame(int camera_number);

        /// <summary>
        /// Point here is System.Windows.Point, imported above, whose X and Y are doubles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<Point> GetMotionPoints(int camera_number);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetMotionPoints(int camera_number, List<Point> points);

        /// <summary>
        /// GetDays, GetHours and GetMinutes return bool arrays, keyed by an int in GetHours; the
        /// contract does not fix their lengths.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool[] GetDays(string username, DateTime date);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool[] GetMinutes(string username, int camera_number, DateTime date);

        /// <summary>
        /// The parameter name becomes the element name of the wrapped request, so renaming it
        /// breaks REST callers that send the current name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<int, string> GetNames(string usernme);

        /// <summary>
        /// PlaySingleForward and PlaySingleReverse take the same connection_id and speed, and each
        /// returns one SearchImage.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SearchImage PlaySingleForward(int connection_id, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SearchImage PlaySingleReverse(int connection_id, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SearchImage GetStartImage(int connection_id, int camera_id, DateTime selected_date);

        /// <summary>
        /// Resolution travels as a string here, while the frame operations take an int resolution.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetLastSearchImageResolution(int connection_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetRemoteViewingResolution(int connection_id, string resolution);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<VideoBookmark> GetBookmarks(string username);

        /// <summary>
        /// SaveBookmarks takes a whole list, SaveBookmark takes one item, and DeleteBookmark takes
        /// only the id string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SaveBookmarks(List<VideoBookmark> bookmarks);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SaveBookmark(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void DeleteBookmark(string bookmark_id);

        /// <summary>
        /// Devices come back as a dictionary, so each int key appears only once.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<int, int> GetActiveDevices();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string QueueBookmarkForCreateVideoClip(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<BookmarkProgress> GetBookmarksInProgress(string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void CancelClipCreate(string bookmark_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetBookmarkOutputFolder(bool private_folder);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetBookmarkFilenameOnDisk(string bookmark_id);

        /// <summary>
        /// This has the same parameters and result type as BinaryFileTransfer.ReadFirst, where a
        /// null or empty id is replaced by a new GUID reported in FindID.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FindFirstInformation ReadFileFirst(string filename, string optional_fileid);

        /// <summary>
        /// This takes an expected size, like BinaryFileTransfer.IsWriteComplete, which compares
        /// that size with the byte count kept for the id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsReadComplete(string fileid, long file_size);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        long GetReadLength(string fileid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void CloseRead(string fileid);

        /// <summary>
        /// This takes a chunk_position, whereas BinaryFileTransfer.ReadNext has no position and
        /// reads chunks only in order.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FindNextInformation ReadFileNextByChunk(int chunk_position, string fileid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetFileTransferBufferSize(string fileid, int buffer_size);

        /// <summary>
        /// This adds file_size to the parameters of BinaryFileTransfer.WriteFirst.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FindFirstInformation WriteFileFirst(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FindNextInformation WriteFileNext(string find_id, byte[] data);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsWriteComplete(string fileid, long file_size);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        long GetWriteLength(string fileid);

        /// <summary>
        /// This has a delete flag that BinaryFileTransfer.CloseWrite does not take.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void CloseWrite(string fileid, bool delete);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string ExecuteFile(string filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void ShutDownApplication();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void RestartApplication();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void RestartMachine();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        BookmarkProgress GetBookmarkProgress(string bookmark_id);

        /// <summary>
        /// Both authorization checks take a username and password and return a string rather than a
        /// bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string IsAuthorizedRemoteView(string username, string password);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string IsAuthorizedRemoteSearch(string username, string password);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<int> GetAuthorizedDevices(string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        ServerGeneralSettings GetServerSettings();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetServerSettings(ServerGeneralSettings settings);

        /// <summary>
        /// The id parameter is a list, so one call can name several devices.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StopCapture(List<int> id);

        /// <summary>
        /// Templates come back keyed by string name, each as a byte array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<string, byte[]> GetQuickSetupTemplates();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<SearchDeviceInformation> GetSearchDevices(string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        VideoBookmark GetLiveViewCaptionLayout();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetLiveViewCaptionLayout(VideoBookmark bookmark);

        /// <summary>
        /// Each PTZ operation from here to PTZGetFreePresetNumber takes the device id as its first
        /// parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool PTZStartSession(int device_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZEndSession(int device_id);

        /// <summary>
        /// The same PTZDirection enum carries the move direction here and the zoom and focus
        /// choices in the next two calls. Because it is sent by member name, renaming a member
        /// changes what clients must send.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZMoveContinous(int device_id, PTZDirection direction, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZZoomContinous(int device_id, PTZDirection zoom, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZFocusContinous(int device_id, PTZDirection focus, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZStop(int device_id);

        /// <summary>
        /// A preset is passed both by number and by name, together with a speed.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZGotoPreset(int device_id, int preset_number, string preset_name, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<int, string> PTZLoadPresets(int device_id);

        /// <summary>
        /// Presets travel as a dictionary from number to name, so each number appears once.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZSavePresets(int device_id, Dictionary<int, string> presets);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZDeletePreset(int device_id, int preset_number);

        /// <summary>
        /// This returns an int, unlike PTZSavePresets and PTZDeletePreset, which return nothing.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int PTZSetPreset(int device_id, string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<int> PTZGetMinMaxDefaultSpeed(int device_id);

        /// <summary>
        /// The caller's presets dictionary is passed in alongside the device id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int PTZGetFreePresetNumber(int device_id, Dictionary<int, string> presets);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetVersion();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FrameData GetSampleImage(int camera_id, int resolution);

        /// <summary>
        /// offset_hours is a double, so fractional hours can be passed.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsRecording(double offset_hours);

        /// <summary>
        /// Each Routed operation takes a ConnectionInformation first. RoutedGetSampleImage also
        /// takes the camera_id and resolution of GetSampleImage.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string RoutedLogin(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<int, int> RoutedGetActiveDevices(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] RoutedGetActiveDeviceList(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<int, string> RoutedGetNames(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        FrameData RoutedGetSampleImage(ConnectionInformation connection, int camera_id, int resolution);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        ServerGeneralSettings RoutedGetServerSettings(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<FolderInfo> GetApplicationLogFolderInfo();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<FolderInfo> GetDebugLogFolderInfo();

        /// <summary>
        /// This takes a full file name and returns parsed LogActivity entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<int> GetVideoLoss();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Monitor.DeviceInformation GetSystemInformation();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetDeviceDiscoveryCache(int devices_to_get);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetONVIFDeviceStreamsCache(byte[] device);

        /// <summary>
        /// camera_id is a string here, unlike the int camera ids elsewhere in the contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<string, string> GetChannelStatistics(string camera_id);

        /// <summary>
        /// Camera id maps to position in a single dictionary, so each camera id can appear only
        /// once.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SwapCameraPositions(Dictionary<int, int> cameraid_to_position);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int GetTightVNCPort();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<FileBrowserDataItem> GetItems(int item_type, string path);

        /// <summary>
        /// The out message comes back inside the wrapped response together with the bool result, as
        /// it also does for CreateFolder and Rename.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool Delete(string path, out string message);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool CreateFolder(string path, string name, out string message);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool Rename(string path, string new_name, out string message);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetFirstAvailableNonOSFixedDrive();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        long GetFreeSpace(string path);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetDatabaseID();

        /// <summary>
        /// DatapathInformation is fully qualified because only IndexIO's nested types, such as
        /// SystemTable in the next operation, are imported through using static.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<ValriRen.NVR.Database.LowLevel.DatapathInformation> GetDatapaths();

        /// <summary>
        /// The error string returns as an out value next to the SystemTable.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SystemTable GetSystemTable(string datapath, out string error);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        long GetMinimumStorageSpaceRequired();

        /// <summary>
        /// The new datapath and any error both return as out values. The share of free space is an
        /// int percentage here but an absolute long in BeginExpandDataPath.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool BeginExpandDataPath(string datapath, long freespace_to_use, out string error);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool DeleteDatapath(string datapath);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsValidDatapath(string datapath);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<string, string> GetDBStatusInfo();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string PTZGetTemplate(string filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool PTZSetTemplate(string filename, string template);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetMaskAreas(int camera_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetMaskAreas(int camera_id, string mask_command);

        /// <summary>
        /// filter is keyed by bool, so it holds at most two lists, one under true and one under
        /// false. page_index and page_size pick a page of the results.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<LoggingBase.LogDataModel> ReadSQLiteLogs(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int GetBookmarksVersion();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<string> GetV2BookmarkIDs(string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        BookmarkProgress GetV2BookmarkProgress(string id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        VideoBookmark GetV2Bookmark(string bookmark_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void AddV2Bookmark(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkEndTime(string target_bookmark_id, VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<int> GetAllCameraIDsFromDatabase(string username);

        /// <summary>
        /// Properties travel as a BasicPropertyBag, so its contents must pass through the data
        /// contract serializer.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkProperties(string bookmark_id, BasicPropertyBag properties);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StartV2Bookmark(string bookmark_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StopV2Bookmark(string bookmark_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string CloneV2Bookmark(string bookmark_id, string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void RemoveV2Bookmark(string bookmark_id, bool delete_data);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkHandlerType(string bookmark_id, string handler_type);

        /// <summary>
        /// The operation name is part of the SOAP action and the default URI template, so it stays
        /// exactly as written, as GetAuxRecodingFolder does.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkImageLayoutParamerters(string bookmark_id, bool user_custom_layout, byte[] ilp);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkNotes(string bookmark_id, string notes);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string StartReverseTightVNC(string host, int port);

        /// <summary>
        /// The audio operations identify the client by a sessionid string, with a camera id in
        /// every call after this one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        WavePlayerSpecifications GetWavePlayerSpecs(string sessionid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool ToggleAudio(string sessionid, int cameraid, bool turn_on_server_audio);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] GetNextSample(string sessionid, int cameraid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool CanSupportLiveAudio(string sessionid, int cameraid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StartAuxRecording(int cameraid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void StopAuxRecording(int cameraid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool IsAuxRecording(int cameraid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetAuxRecodingFolder();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<int> GetAuxRecordingDeviceIDs();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void RestartServerListener();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int GetServerListeningPort();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<DateTime> GetDates(string username);

        /// <summary>
        /// This returns a string, not nothing like the other setters, and takes all names as one
        /// id-to-name dictionary.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string SetCameraNames(string username, Dictionary<int, string> cameraid_to_names);

        /// <summary>
        /// Image settings are loaded and saved as opaque byte arrays per camera.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] LoadImageSettings(int camera_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool SaveImageSettings(int camera_id, byte[] data);

        /// <summary>
        /// EventItem and ActionItem are serialized by value, so a client edits copies, and changes
        /// reach the server only through calls such as ScheduleAddJob.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void ScheduleAddJob(EventItem item);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        ActionItem ScheduleCreateAction(string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        EventItem ScheduleCreateEvent(string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<string> ScheduleGetActionNames();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<string> ScheduleGetEventNames();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void ScheduleRemoveJob(string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<EventItem> ScheduleGetExistingEvents();
    }
}
