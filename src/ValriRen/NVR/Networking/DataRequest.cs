/*
 * Exposes a WCF service in which each operation passes its arguments to a public event and returns
 * that event's result to the remote caller. The class holds no data of its own. The host
 * subscribes handlers to the events, and all real work, validation and per-caller state (playback
 * connections, file transfer ids, audio sessions) lives in those handlers. Control runs from the
 * WCF dispatcher into a public method, through the event's delegate, and back out as the reply or
 * as a fault. The nested delegate types near the end set the signature each subscriber must match,
 * and each event needs a handler before its operation is called.
 */
namespace ValriRen.NVR.Networking
{
    using System.Runtime.CompilerServices;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using static Monitor;
    using ValriRen.NVR.ActionItems;
    using static ValriRen.NVR.DeviceDiscovery.PTZCommands;
    using static ValriRen.NVR.Database.LowLevel.IndexIO;
    using ValriRen.NVR.EventItems;
    using LogReader;
    using ValriRen.WCF;
    using ValriRen.NVR.UserAccess;
    using ValriRen.NVR.UI.FileFolderBrowser;
    using ValriRen.NVR.Utilities;
    using ValriRen.NVR.VideoDatabase;
    using System.Windows;
    using System.Threading.Tasks;

    /// <summary>
    /// InstanceContextMode.Single makes WCF send every client's calls to one object, so the
    /// handlers attached to this instance's events serve all clients.
    /// IncludeExceptionDetailInFaults puts a handler's exception details into the fault returned to
    /// the client. AddressFilterMode.Any lets the endpoint accept messages whatever To address they
    /// carry. No ConcurrencyMode is set here, so the attribute's default applies, and under it the
    /// single instance runs one call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, AddressFilterMode = AddressFilterMode.Any)]
    public class DataRequest : IDataRequest, IServiceContractBase, Logging.ILogSQLReader
    {
        /// <summary>
        /// Read by GetUser and by AsyncGetUserEvent. Neither checks for null, so a handler must be
        /// subscribed before either runs, or the invocation throws NullReferenceException.
        /// </summary>
        public event GetUserDelegate GetUserEvent;
        /// <summary>
        /// Wraps the synchronous handler in Task.Run, so an awaiting caller is not blocked while
        /// the lookup runs on a pool thread. An exception from the handler, including the one
        /// raised when no handler is attached, is stored in the task and rethrown at the await.
        /// </summary>
        async Task<UserInformation> AsyncGetUserEvent(string username)
        {
            return await Task.Run(() => GetUserEvent(username));
        }

        /// <summary>
        /// Each event here is raised by the operation of the same name further down. The delegate
        /// types are nested in this class near its end, so code outside must qualify them, as in
        /// DataRequest.AddUserDelegate.
        /// </summary>
        public event AddUserDelegate AddUserEvent;
        public event IsAnyAdminUserLeftDelegate IsAnyAdminUserLeftEvent;
        public event UpdateUserDelegate UpdateUserEvent;
        public event RemoveUserDelegate RemoveUserEvent;
        public event GetUsersDelegate GetUsersEvent;
        public event ReloadCurrentUserAtServerDelegate ReloadCurrentUserAtServerEvent;
        public event StartDeviceDiscoveryDelegate StartDeviceDiscoveryEvent;
        public event StopDeviceDiscoveryDelegate StopDeviceDiscoveryEvent;
        public event GetDiscoveredDevicesDelegate GetDiscoveredDevicesEvent;
        public event IsDiscoveringDelegate IsDiscoveringEvent;
        public event GetPreviousONVIFUserPassDelegate GetPreviousONVIFUserPassEvent;
        public event SetPreviousONVIFUserPassDelegate SetPreviousONVIFUserPassEvent;
        public event GetONVIFDeviceStreamsDelegate GetONVIFDeviceStreamsEvent;
        /// <summary>
        /// Device configuration moves as a raw byte array in both LoadDevices and SaveDevices, so
        /// the serialized format is set by the subscribed handlers and this class never inspects
        /// it.
        /// </summary>
        public event LoadDevicesDelegate LoadDevicesEvent;
        public event SaveDevicesDelegate SaveDevicesEvent;
        public event RestartCaptureDelegate RestartCaptureEvent;
        public event GetActiveCameraNumbersDelegate GetActiveCameraNumbersEvent;
        public event SetMotionHighlightingDelegate SetMotionHighlightingEvent;
        public event GetHighlightedMotionFrameDelegate GetHighlightedMotionFrameEvent;
        public event GetMotionPointsDelegate GetMotionPointsEvent;
        public event SetMotionPointsDelegate SetMotionPointsEvent;
        public event GetDaysDelegate GetDaysEvent;
        public event GetHoursDelegate GetHoursEvent;
        public event GetMinutesDelegate GetMinutesEvent;
        public event GetNamesDelegate GetNamesEvent;
        public event GetBookmarksDelegate GetBookmarksEvent;
        public event SaveBookmarksDelegate SaveBookmarksEvent;
        public event SaveBookmarkDelegate SaveBookmarkEvent;
        public event DeleteBookmarkDelegate DeleteBookmarkEvent;
        public event GetActiveDevicesDelegate GetActiveDevicesEvent;
        public event QueueBookmarkForCreateVideoClipDelegate QueueBookmarkForCreateVideoClipEvent;
        public event GetBookmarksInProgressDelegate GetBookmarksInProgressEvent;
        public event CancelClipCreateDelegate CancelClipCreateEvent;
        public event GetBookmarkOutputFolderDelegate GetBookmarkOutputFolderEvent;
        public event GetBookmarkFilenameOnDiskDelegate GetBookmarkFilenameOnDiskEvent;

        #region Get next frame, get next frames, get header

        /// <summary>
        /// Raised only by GetNextFrame. The four integers reach the handler unchanged and in the
        /// same order.
        /// </summary>
        public event GetNextFrameDelegate GetNextFrameEvent;

        /// <summary>
        /// Returns whatever FrameData the handler produces, null included, and WCF serializes it
        /// into the reply. last_packet_id is passed through untouched. Any comparison with earlier
        /// packets happens in the handler, because this shared instance keeps no per-caller
        /// position.
        /// </summary>
        public FrameData GetNextFrame(int mode, int resolution, int camera_id, int last_packet_id)
        {
            var frame_data = GetNextFrameEvent(mode, resolution, camera_id, last_packet_id);

            return frame_data;
        }

        public event GetNextFramesDelegate GetNextFramesEvent;
        /// <summary>
        /// Takes a list of camera ids instead of a single id. The list WCF built from the request
        /// goes to the handler as it is, and an empty or null list is not rejected here.
        /// </summary>
        public FrameData GetNextFrames(int mode, int split, int resolution, List<int> camera_id, int last_packet_id)
        {
            var frame_data = GetNextFramesEvent(mode, split, resolution, camera_id, last_packet_id);

            return frame_data;       
        }

        public event GetHeaderDelegate GetHeaderEvent;
        /// <summary>
        /// The header comes back as raw bytes from the handler. camera_id comes before resolution
        /// here, while GetNextFrame takes resolution before camera_id, so callers must keep the
        /// order that each method uses.
        /// </summary>
        public byte[] GetHeader(int camera_id, int resolution)
        {
            var header = GetHeaderEvent(camera_id, resolution);

            return header;
        }

        /// <summary>
        /// Returns at once without touching any event. A successful call therefore only shows that
        /// a request reached this service and a reply came back; it needs no subscriber and has
        /// nothing here that can fail.
        /// </summary>
        public void Ping()
        {
            // Do nothing
        }

        #endregion

        #region User based authentication

        /// <summary>
        /// Synchronous counterpart of AsyncGetUserEvent: it runs the handler on the WCF thread and
        /// returns the UserInformation it yields, null included.
        /// </summary>
        public UserInformation GetUser(string username)
        {
            var u = GetUserEvent(username);

            return u;
        }

        /// <summary>
        /// If more than one handler is subscribed, C# runs them all in order but only the last
        /// one's bool reaches the caller. The result is only meaningful when the event has a single
        /// handler.
        /// </summary>
        public bool AddUser(UserInformation user)
        {
            var result = AddUserEvent(user);

            return result;
        }

        /// <summary>
        /// The username is passed straight to the handler. How it is used to leave an account out
        /// of the check is decided there, not here.
        /// </summary>
        public bool IsAnyAdminUserLeft(string ignore_this_username)
        {
            var result = IsAnyAdminUserLeftEvent(ignore_this_username);

            return result;
        }

        /// <summary>
        /// find_username and user travel as separate arguments, so the handler receives the key to
        /// look up independently of the values carried in user.
        /// </summary>
        public bool UpdateUser(string find_username, UserInformation user)
        {
            var result = UpdateUserEvent(find_username, user);

            return result;
        }

        /// <summary>
        /// Returns nothing, so an unknown username produces no result here. Only an exception from
        /// the handler reaches the caller, as a fault.
        /// </summary>
        public void RemoveUser(String username)
        {
            RemoveUserEvent(username);
        }

        /// <summary>
        /// The handler's list goes back as it is. An empty list and null are both possible replies,
        /// and this method does not tell them apart.
        /// </summary>
        public List<UserInformation> GetUsers()
        {
            var users = GetUsersEvent();

            return users;
        }

        /// <summary>
        /// Takes no arguments, so which user counts as current is known only to the handler; this
        /// class tracks no caller identity.
        /// </summary>
        public void ReloadCurrentUserAtServer()
        {
            ReloadCurrentUserAtServerEvent();
        }

        #endregion

        #region Device Discovery

        /// <summary>
        /// Declared inside the Device Discovery region rather than with the events grouped at the
        /// top of the class. It is raised only by GetMaximumSupportedCameras.
        /// </summary>
        public event GetMaximumSupportedCamerasDelegate GetMaximumSupportedCamerasEvent;

        /// <summary>
        /// Returns the handler's int unchanged. No bound is applied here, so zero or a negative
        /// value reaches the client as it is.
        /// </summary>
        public int GetMaximumSupportedCameras()
        {
            var max_cams = GetMaximumSupportedCamerasEvent();

            return max_cams;
        }

        /// <summary>
        /// devices_to_discover is forwarded without a range check, so zero or a negative count
        /// reaches the handler unchanged.
        /// </summary>
        public void StartDeviceDiscovery(int devices_to_discover)
        {
            StartDeviceDiscoveryEvent(devices_to_discover);
        }

        /// <summary>
        /// Carries no caller or run identifier, so it cannot single out one client's discovery; the
        /// handler decides what to stop.
        /// </summary>
        public void StopDeviceDiscovery()
        {
            StopDeviceDiscoveryEvent();
        }

        /// <summary>
        /// Discovery results cross the wire as an opaque byte array. Deserializing them is left to
        /// the client, which must use the format the handler chose.
        /// </summary>
        public byte[] GetDiscoveredDevices()
        {
            var devices = GetDiscoveredDevicesEvent();

            return devices;
        }

        /// <summary>
        /// The handler is asked on every call rather than the answer being cached, so callers that
        /// poll always see its current answer.
        /// </summary>
        public bool IsDiscovering()
        {
            var is_discovering = IsDiscoveringEvent();

            return is_discovering;
        }

        /// <summary>
        /// A list of key-value pairs, unlike a Dictionary, keeps its order and allows the same key
        /// more than once. Two entries with the same first string both reach the caller.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPreviousONVIFUserPass()
        {
            var results = GetPreviousONVIFUserPassEvent();

            return results;
        }

        /// <summary>
        /// The caller's list is handed to the handler. Whether it replaces earlier entries or
        /// merges with them is up to the handler.
        /// </summary>
        public void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist)
        {
            SetPreviousONVIFUserPassEvent(userpasslist);
        }

        /// <summary>
        /// Takes one device in serialized form and returns its streams, also serialized. Both byte
        /// arrays pass through without inspection.
        /// </summary>
        public byte[] GetONVIFDeviceStreams(byte[] serialized_device)
        {
            var streams = GetONVIFDeviceStreamsEvent(serialized_device);

            return streams;
        }

        #endregion Device Discovery

        #region Devices

        /// <summary>
        /// Returns the handler's serialized device data. It pairs with SaveDevices, whose handler
        /// receives the same kind of byte array.
        /// </summary>
        public byte[] LoadDevices()
        {
            var data = LoadDevicesEvent();

            return data;
        }

        /// <summary>
        /// The parameter is named serialized_devices here and data in SaveDevicesDelegate. Only
        /// position matters when the event is invoked.
        /// </summary>
        public void SaveDevices(byte[] serialized_devices)
        {
            SaveDevicesEvent(serialized_devices);
        }

        /// <summary>
        /// The id list goes to the handler unchanged. Duplicates and unknown ids are not filtered
        /// here.
        /// </summary>
        public void RestartCapture(List<int> device_ids_to_restart)
        {
            RestartCaptureEvent(device_ids_to_restart);
        }

        #endregion Devices (Add, edit, remove)

        #region Motion detection and highlighting

        /// <summary>
        /// Returns the handler's list of camera numbers; its order and any duplicates are whatever
        /// the handler builds.
        /// </summary>
        public List<int> GetActiveCameraNumbers()
        {
            var camera_numbers = GetActiveCameraNumbersEvent();

            return camera_numbers;
        }

        /// <summary>
        /// enable is a plain flag, so turning it on twice or off twice is forwarded each time.
        /// Whether a repeated call has any effect is up to the handler.
        /// </summary>
        public void SetMotionHighlighting(int camera_number, bool enable)
        {
            SetMotionHighlightingEvent(camera_number, enable);
        }

        /// <summary>
        /// The frame comes back as a byte array chosen by the handler. This method neither encodes
        /// nor checks it.
        /// </summary>
        public byte[] GetHighlightedMotionFrame(int camera_number)
        {
            var frame_png_data = GetHighlightedMotionFrameEvent(camera_number);

            return frame_png_data;
        }

        /// <summary>
        /// Returns the handler's point list unchanged. It pairs with SetMotionPoints, which sends a
        /// list of the same type back.
        /// </summary>
        public List<Point> GetMotionPoints(int camera_number)
        {
            var points = GetMotionPointsEvent(camera_number);

            return points;
        }

        /// <summary>
        /// Passes the camera number and the whole list in one call. A null or empty list is not
        /// rejected here.
        /// </summary>
        public void SetMotionPoints(int camera_number, List<Point> points)
        {
            SetMotionPointsEvent(camera_number, points);
        }

        #endregion Motion detection and highlighting

        #region Query for records played back

        /// <summary>
        /// Returns a bool array whose length, and the meaning of each index, are set by the
        /// handler. username is forwarded, so any per-user filtering happens in the handler.
        /// </summary>
        public bool[] GetDays(string username, DateTime date)
        {
            var b_array = GetDaysEvent(username, date);

            return b_array;
        }

        /// <summary>
        /// The returned dictionary maps int keys to their own bool arrays, and the whole map comes
        /// from a single handler call.
        /// </summary>
        public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            var hours = GetHoursEvent(username, camera_number, date);

            return hours;
        }

        /// <summary>
        /// Same return shape as GetDays, with camera_number also passed. The array is returned
        /// without a length check.
        /// </summary>
        public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            var availible_minutes = GetMinutesEvent(username, camera_number, date);

            return availible_minutes;
        }

        // get device names available: name and assigned device id
        public Dictionary<int, string> GetNames(string usernme)
        {
            // The handler's map of ids to names is returned as built. A user with no devices may
            // get an empty map or null, depending on the handler.
            var names = GetNamesEvent(usernme);

            return names;
        }

        #endregion Query

        #region Remote playback

        /// <summary>
        /// Raised by PlaySingleForward. PlaySingleReverseEvent has the same signature but is a
        /// separate event, so the two directions can have different handlers.
        /// </summary>
        public event PlaySingleForwardDelegate PlaySingleForwardEvent;
        /// <summary>
        /// One instance of this class serves every client and stores nothing, so connection_id is
        /// the only value tying this call to a caller's playback, and the handler must keep that
        /// state. speed is forwarded without a range check.
        /// </summary>
        public SearchImage PlaySingleForward(int connection_id, int speed)
        {
            SearchImage si = PlaySingleForwardEvent(connection_id, speed);

            return si;
        }

        public event PlaySingleReverseDelegate PlaySingleReverseEvent;
        public SearchImage PlaySingleReverse(int connection_id, int speed)
        {
            SearchImage si = PlaySingleReverseEvent(connection_id, speed);

            return si;
        }

        public event GetStartImageDelegate GetStartImageEvent;
        /// <summary>
        /// Passes connection_id, camera_id and selected_date to the handler. The DateTime keeps
        /// whatever Kind WCF gave it when deserializing, so time zone handling is left to the
        /// handler.
        /// </summary>
        public SearchImage GetStartImage(int connection_id, int camera_id, DateTime selected_date)
        {
            SearchImage si = GetStartImageEvent(connection_id, camera_id, selected_date);

            return si;
        }

        public event GetLastSearchImageResolutionDelegate GetLastSearchImageResolutionEvent;
        /// <summary>
        /// Resolution travels as a string in both directions. This class neither parses nor
        /// validates it.
        /// </summary>
        public string GetLastSearchImageResolution(int connection_id)
        {
            string resolution = GetLastSearchImageResolutionEvent(connection_id);

            return resolution;
        }

        public event SetRemoteViewingResolutionDelegate SetRemoteViewingResolutionEvent;
        /// <summary>
        /// Returns nothing, so the caller learns that a resolution string was refused only if the
        /// handler throws.
        /// </summary>
        public void SetRemoteViewingResolution(int connection_id, string resolution)
        {
            SetRemoteViewingResolutionEvent(connection_id, resolution);
        }
        #endregion

        #region Bookmarks

        /// <summary>
        /// Bookmarks are requested per username, and the handler's list is returned without further
        /// filtering.
        /// </summary>
        public List<VideoBookmark> GetBookmarks(string username)
        {
            var bookmarks = GetBookmarksEvent(username);

            return bookmarks;
        }

        /// <summary>
        /// Sends the whole list in one call, while SaveBookmark sends a single bookmark. Each
        /// raises its own event, so the two may have different handlers.
        /// </summary>
        public void SaveBookmarks(List<VideoBookmark> bookmarks)
        {
            SaveBookmarksEvent(bookmarks);
        }

        public void SaveBookmark(VideoBookmark bookmark)
        {
            SaveBookmarkEvent(bookmark);
        }

        /// <summary>
        /// The bookmark id is a string that only the handler interprets; this method does not check
        /// its format.
        /// </summary>
        public void DeleteBookmark(string bookmark_id)
        {
            DeleteBookmarkEvent(bookmark_id);
        }

        #endregion Bookmarks

        #region Create/Backup bookmark videos

        /// <summary>
        /// Returns an int-to-int map from the handler. RoutedGetActiveDevices returns the same
        /// shape for a ConnectionInformation argument.
        /// </summary>
        public Dictionary<int, int> GetActiveDevices()
        {
            var devices = GetActiveDevicesEvent();

            return devices;
        }

        /// <summary>
        /// Returns the handler's string for the queued bookmark unchanged. This class does not keep
        /// it, so a caller that needs it later must hold on to it.
        /// </summary>
        public string QueueBookmarkForCreateVideoClip(VideoBookmark bookmark)
        {
            var guid = QueueBookmarkForCreateVideoClipEvent(bookmark);

            return guid;
        }

        /// <summary>
        /// Progress records are requested per username; the method itself holds no queue.
        /// </summary>
        public List<BookmarkProgress> GetBookmarksInProgress(string username)
        {
            var bookmarks = GetBookmarksInProgressEvent(username);

            return bookmarks;
        }

        /// <summary>
        /// Like DeleteBookmark, this takes only a string id and returns nothing, so an unknown id
        /// passes silently unless the handler throws.
        /// </summary>
        public void CancelClipCreate(string bookmark_id)
        {
            CancelClipCreateEvent(bookmark_id);
        }

        /// <summary>
        /// private_folder is forwarded as it is. The two flag values may map to different folders,
        /// as the handler decides.
        /// </summary>
        public string GetBookmarkOutputFolder(bool private_folder)
        {
            var folder = GetBookmarkOutputFolderEvent(private_folder);

            return folder;
        }

        /// <summary>
        /// Returns the handler's string. A null or empty result for an unknown id is possible and
        /// is not checked here.
        /// </summary>
        public string GetBookmarkFilenameOnDisk(string bookmark_id)
        {
            var filename = GetBookmarkFilenameOnDiskEvent(bookmark_id);

            return filename;
        }

        #endregion Create bookmark videos

        #region File transfer

        /// <summary>
        /// The file transfer events from here on each pass a file id string to their handler. This
        /// class keeps no record of which ids are open.
        /// </summary>
        public event ReadFileFirstDelegate ReadFileFirstEvent;
        /// <summary>
        /// optional_fileid is forwarded even when it is null or empty, and choosing or reusing an
        /// id is left to the handler.
        /// </summary>
        public FindFirstInformation ReadFileFirst(string filename, string optional_fileid)
        {
            var read_information = ReadFileFirstEvent(filename, optional_fileid);

            return read_information;
        }

        public event IsReadCompleteDelegate IsReadCompleteEvent;
        /// <summary>
        /// file_size comes from the caller and is passed through, so a wrong size reaches the
        /// handler unchanged.
        /// </summary>
        public bool IsReadComplete(string fileid, long file_size)
        {
            var complete = IsReadCompleteEvent(fileid, file_size);

            return complete;
        }

        public event GetReadLengthDelegate GetReadLengthEvent;
        /// <summary>
        /// Returns a long, so lengths above int.MaxValue (2,147,483,647) can be represented end to
        /// end.
        /// </summary>
        public long GetReadLength(string fileid)
        {
            var length = GetReadLengthEvent(fileid);

            return length;
        }

        public event CloseReadDelegate CloseReadEvent;
        /// <summary>
        /// Nothing here checks that CloseRead follows the reads or is called only once. Repeated or
        /// early calls go straight to the handler.
        /// </summary>
        public void CloseRead(string fileid)
        {
            CloseReadEvent(fileid);
        }

        public event ReadFileNextByChunkDelegate ReadFileNextByChunkEvent;
        /// <summary>
        /// chunk_position comes before fileid here, while the other read calls put fileid first.
        /// The integer is not range-checked.
        /// </summary>
        public FindNextInformation ReadFileNextByChunk(int chunk_position, string fileid)
        {
            var found_data = ReadFileNextByChunkEvent(chunk_position, fileid);

            return found_data;
        }

        public event SetFileTransferBufferSizeDelegate SetFileTransferBufferSizeEvent;
        /// <summary>
        /// buffer_size is forwarded without bounds, so zero or a negative size reaches the handler.
        /// </summary>
        public void SetFileTransferBufferSize(string fileid, int buffer_size)
        {
            SetFileTransferBufferSizeEvent(fileid, buffer_size);
        }

        public event WriteFileFirstDelegate WriteFileFirstEvent;
        /// <summary>
        /// The first write carries data together with overwrite, optional_fileid and the expected
        /// total file_size, so one call can both open a transfer and send its first bytes.
        /// </summary>
        public FindFirstInformation WriteFileFirst(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size)
        {
            var write_information = WriteFileFirstEvent(filename, data, overwrite, optional_fileid, file_size);

            return write_information;
        }

        public event WriteFileNextDelegate WriteFileNextEvent;
        /// <summary>
        /// Later writes pass only an id and the next byte array. This class does not check that the
        /// id came from an earlier WriteFileFirst.
        /// </summary>
        public FindNextInformation WriteFileNext(string find_id, byte[] data)
        {
            var continued_write_information = WriteFileNextEvent(find_id, data);

            return continued_write_information;
        }

        public event IsWriteCompleteDelegate IsWriteCompleteEvent;
        /// <summary>
        /// Mirrors IsReadComplete for writes: the caller's expected size goes to the handler, which
        /// gives the bool answer.
        /// </summary>
        public bool IsWriteComplete(string fileid, long file_size)
        {
            var complete = IsWriteCompleteEvent(fileid, file_size);

            return complete;
        }

        public event GetWriteLengthDelegate GetWriteLengthEvent;
        /// <summary>
        /// Returns a long like GetReadLength, so sizes past the int range survive the round trip.
        /// </summary>
        public long GetWriteLength(string fileid)
        {
            var length = GetWriteLengthEvent(fileid);

            return length;
        }

        public event CloseWriteDelegate CloseWriteEvent;
        /// <summary>
        /// The delete flag travels with the id in the same call, so the handler gets both when the
        /// write is closed.
        /// </summary>
        public void CloseWrite(string fileid, bool delete)
        {
            CloseWriteEvent(fileid, delete);
        }

        public event ExecuteFileDelegate ExecuteFileEvent;
        /// <summary>
        /// Returns the handler's status string. The file name is forwarded with no checks here.
        /// </summary>
        public string ExecuteFile(string filename)
        {
            var status = ExecuteFileEvent(filename);

            return status;
        }
        #endregion File transfer

        #region Admin functions

        public event ShutDownApplicationDelegate ShutDownApplicationEvent;
        /// <summary>
        /// Takes no arguments. The handler alone decides when and how the application stops, and
        /// this method does nothing after the handler returns.
        /// </summary>
        public void ShutDownApplication()
        {
            ShutDownApplicationEvent();
        }

        public event RestartApplicationDelegate RestartApplicationEvent;
        /// <summary>
        /// Same shape as ShutDownApplication but raised through a separate event, so the two can be
        /// handled differently.
        /// </summary>
        public void RestartApplication()
        {
            RestartApplicationEvent();
        }

        public event RestartMachineDelegate RestartMachineEvent;
        /// <summary>
        /// Takes no arguments, like the other admin calls, and applies no permission check of its
        /// own.
        /// </summary>
        public void RestartMachine()
        {
            RestartMachineEvent();
        }

        #endregion Admin functions

        #region Remote login and search

        public event GetBookmarkProgressDelegate GetBookmarkProgressEvent;
        /// <summary>
        /// Same signature as GetV2BookmarkProgress but raised through a different event, so the two
        /// may be answered by different handlers.
        /// </summary>
        public BookmarkProgress GetBookmarkProgress(string bookmark_id)
        {
            var progress = GetBookmarkProgressEvent(bookmark_id);

            return progress;
        }

        public event IsAuthorizedRemoteViewDelegate IsAuthorizedRemoteViewEvent;
        /// <summary>
        /// Returns the handler's string unchanged. The credentials are forwarded as received and
        /// are not stored by this class.
        /// </summary>
        public string IsAuthorizedRemoteView(string username, string password)
        {
            var security_token = IsAuthorizedRemoteViewEvent(username, password);

            return security_token;
        }

        public event IsAuthorizedRemoteSearchDelegate IsAuthorizedRemoteSearchEvent;
        /// <summary>
        /// Same signature as IsAuthorizedRemoteView but raised through its own event, so the two
        /// checks can differ.
        /// </summary>
        public string IsAuthorizedRemoteSearch(string username, string password)
        {
            var security_token = IsAuthorizedRemoteSearchEvent(username, password);

            return security_token;
        }

        public event GetAuthorizedDevicesDelegate GetAuthorizedDevicesEvent;
        /// <summary>
        /// Returns the handler's device id list for username without further filtering.
        /// </summary>
        public List<int> GetAuthorizedDevices(string username)
        {
            var device_ids = GetAuthorizedDevicesEvent(username);

            return device_ids;
        }

        #endregion Remote login and search

        #region Server general settings

        public event GetServerSettingsDelegate GetServerSettingsEvent;
        /// <summary>
        /// Read side of the general settings; SetServerSettings sends the same type back.
        /// </summary>
        public ServerGeneralSettings GetServerSettings()
        {
            var settings = GetServerSettingsEvent();

            return settings;
        }

        public event SetServerSettingsDelegate SetServerSettingsEvent;
        /// <summary>
        /// The whole settings object is forwarded in one call. Nothing here merges it with the
        /// current settings.
        /// </summary>
        public void SetServerSettings(ServerGeneralSettings settings)
        {
            SetServerSettingsEvent(settings);
        }

        #endregion

        /// <summary>
        /// The whole id list goes to the handler in one call. The event is separate from
        /// RestartCaptureEvent, so stopping and restarting can be handled apart.
        /// </summary>
        public event StopCaptureDelegate StopCaptureEvent;
        public void StopCapture(List<int> id)
        {
            StopCaptureEvent(id);
        }

        #region Quick setup templates

        public event GetQuickSetupTemplatesDelegate GetQuickSetupTemplatesEvent;
        /// <summary>
        /// Returns a map from string keys to raw bytes. The byte content is never read here.
        /// </summary>
        public Dictionary<string, byte[]> GetQuickSetupTemplates()
        {
            var templates = GetQuickSetupTemplatesEvent();

            return templates;
        }

        #endregion Quick setup templates

        public event GetSearchDevicesDelegate GetSearchDevicesEvent;
        /// <summary>
        /// Device information is requested per username; each SearchDeviceInformation is built by
        /// the handler.
        /// </summary>
        public List<SearchDeviceInformation> GetSearchDevices(string username)
        {
            var devices = GetSearchDevicesEvent(username);

            return devices;            
        }

        public event GetLiveViewCaptionLayoutDelegate GetLiveViewCaptionLayoutEvent;
        /// <summary>
        /// Returns a VideoBookmark as the caption layout record, and SetLiveViewCaptionLayout sends
        /// one back, so both directions use that type.
        /// </summary>
        public VideoBookmark GetLiveViewCaptionLayout()
        {
            var bookmark = GetLiveViewCaptionLayoutEvent();

            return bookmark;
        }

        public event SetLiveViewCaptionLayoutDelegate SetLiveViewCaptionLayoutEvent;
        public void SetLiveViewCaptionLayout(VideoBookmark bookmark)
        {
            SetLiveViewCaptionLayoutEvent(bookmark);
        }

        #region PTZ commands

        /// <summary>
        /// Each PTZ call from here takes a device id first. This class keeps no session table, so
        /// matching PTZStartSession with PTZEndSession is left to callers and handlers.
        /// </summary>
        public event PTZStartSessionDelegate PTZStartSessionEvent;
        /// <summary>
        /// Returns the handler's bool. Nothing here prevents a second start for the same device.
        /// </summary>
        public bool PTZStartSession(int device_id)
        {
            var result = PTZStartSessionEvent(device_id);

            return result;
        }

        public event PTZEndSessionDelegate PTZEndSessionEvent;
        public void PTZEndSession(int device_id)
        {
            PTZEndSessionEvent(device_id);
        }

        public event PTZMoveContinousDelegate PTZMoveContinousEvent;
        /// <summary>
        /// direction and speed go to the handler unchanged. speed is not clamped to the values
        /// PTZGetMinMaxDefaultSpeed reports.
        /// </summary>
        public void PTZMoveContinous(int device_id, PTZDirection direction, int speed)
        {
            PTZMoveContinousEvent(device_id, direction, speed);
        }

        public event PTZZoomContinousDelegate PTZZoomContinousEvent;
        /// <summary>
        /// Zoom and focus reuse the PTZDirection type that the move call uses, and each value is
        /// passed exactly as given.
        /// </summary>
        public void PTZZoomContinous(int device_id, PTZDirection zoom, int speed)
        {
            PTZZoomContinousEvent(device_id, zoom, speed);
        }

        public event PTZFocusContinousDelegate PTZFocusContinousEvent;
        public void PTZFocusContinous(int device_id, PTZDirection focus, int speed)
        {
            PTZFocusContinousEvent(device_id, focus, speed);
        }

        public event PTZStopDelegate PTZStopEvent;
        /// <summary>
        /// Takes only the device id; no direction or speed accompanies a stop.
        /// </summary>
        public void PTZStop(int device_id)
        {
            PTZStopEvent(device_id);
        }

        public event PTZGotoPresetDelegate PTZGotoPresetEvent;
        /// <summary>
        /// Both preset_number and preset_name are forwarded. Which one the handler uses to find the
        /// preset is its choice.
        /// </summary>
        public void PTZGotoPreset(int device_id, int preset_number, string preset_name, int speed)
        {
            PTZGotoPresetEvent(device_id, preset_number, preset_name, speed);
        }

        public event PTZLoadPresetsDelegate PTZLoadPresetsEvent;
        /// <summary>
        /// Presets come back as a number-to-name map, so each number appears at most once while
        /// names may repeat.
        /// </summary>
        public Dictionary<int, string> PTZLoadPresets(int device_id)
        {
            var presets = PTZLoadPresetsEvent(device_id);

            return presets;
        }

        public event PTZSavePresetsDelegate PTZSavePresetsEvent;
        /// <summary>
        /// Sends the device's full number-to-name map. Keys are unique by the Dictionary rule, so
        /// one number cannot carry two names.
        /// </summary>
        public void PTZSavePresets(int device_id, Dictionary<int, string> presets)
        {
            PTZSavePresetsEvent(device_id, presets);
        }

        public event PTZDeletePresetDelegate PTZDeletePresetEvent;
        /// <summary>
        /// Deletes by number alone, which is enough to identify one entry because numbers are the
        /// keys of the preset map.
        /// </summary>
        public void PTZDeletePreset(int device_id, int preset_number)
        {
            PTZDeletePresetEvent(device_id, preset_number);
        }

        public event PTZSetPresetDelegate PTZSetPresetEvent;
        /// <summary>
        /// Returns the handler's int for a preset saved under the given name.
        /// </summary>
        public int PTZSetPreset(int device_id, string name)
        {
            var result = PTZSetPresetEvent(device_id, name);

            return result;
        }

        public event PTZPTZGetMinMaxDefaultSpeedDelegate PTZGetMinMaxDefaultSpeedEvent;
        /// <summary>
        /// The event is named PTZGetMinMaxDefaultSpeedEvent, but its delegate type is
        /// PTZPTZGetMinMaxDefaultSpeedDelegate, so a search for one name will not find the other.
        /// The handler sets the length and order of the returned list.
        /// </summary>
        public List<int> PTZGetMinMaxDefaultSpeed(int device_id)
        {
            var result = PTZGetMinMaxDefaultSpeedEvent(device_id);

            return result;
        }

        public event PTZGetFreePresetNumberDelegate PTZGetFreePresetNumberEvent;
        /// <summary>
        /// The caller supplies its current preset map along with the device id, so the handler
        /// receives the caller's view of the presets.
        /// </summary>
        public int PTZGetFreePresetNumber(int device_id, Dictionary<int, string> presets)
        {
            var result = PTZGetFreePresetNumberEvent(device_id, presets);

            return result;
        }

        #endregion PTZ commands

        public event GetVersionDelegate GetVersionEvent;
        /// <summary>
        /// Returns the handler's version string unchanged.
        /// </summary>
        public string GetVersion()
        {
            var dll_version = GetVersionEvent();

            return dll_version;
        }

        public event GetSampleImageDelegate GetSampleImageEvent;
        /// <summary>
        /// Takes camera_id, then resolution, in the same order as GetHeader, and returns a
        /// FrameData like GetNextFrame.
        /// </summary>
        public FrameData GetSampleImage(int camera_id, int resolution)
        {
            var image = GetSampleImageEvent(camera_id, resolution);

            return image;
        }

        public event IsRecordingDelegate IsRecordingEvent;
        /// <summary>
        /// offset_hours is a double, so a fractional offset such as 5.5 passes through without
        /// rounding.
        /// </summary>
        public bool IsRecording(double offset_hours)
        {
            var is_recording = IsRecordingEvent(offset_hours);

            return is_recording;
        }

        public event RoutedLoginDelegate RoutedLoginEvent;
        /// <summary>
        /// The routed calls pass a ConnectionInformation to the handler in place of the ids used by
        /// the direct calls. The returned string is not kept here.
        /// </summary>
        public string RoutedLogin(ConnectionInformation connection)
        {
            var security_token = RoutedLoginEvent(connection);

            return security_token;
        }

        public event RoutedGetActiveDevicesDelegate RoutedGetActiveDevicesEvent;
        public Dictionary<int, int> RoutedGetActiveDevices(ConnectionInformation connection)
        {
            var active_devices = RoutedGetActiveDevicesEvent(connection);

            return active_devices;
        }

        public event RoutedGetActiveDeviceListDelegate RoutedGetActiveDeviceListEvent;
        /// <summary>
        /// Returns raw bytes, while RoutedGetActiveDevices returns an int map; each has its own
        /// event.
        /// </summary>
        public byte[] RoutedGetActiveDeviceList(ConnectionInformation connection)
        {
            var devices = RoutedGetActiveDeviceListEvent(connection);

            return devices;
        }

        public event RoutedGetNamesDelegate RoutedGetNamesEvent;
        public Dictionary<int, string> RoutedGetNames(ConnectionInformation connection)
        {
            var name_device_list = RoutedGetNamesEvent(connection);

            return name_device_list;
        }

        public event RoutedGetSampleImageDelegate RoutedGetSampleImageEvent;
        /// <summary>
        /// Routed form of GetSampleImage: the connection comes first, then camera_id and resolution
        /// in the same order.
        /// </summary>
        public FrameData RoutedGetSampleImage(ConnectionInformation connection, int camera_id, int resolution)
        {
            var image = RoutedGetSampleImageEvent(connection, camera_id, resolution);

            return image;
        }

        public event RoutedGetServerSettingsDelegate RoutedGetServerSettingsEvent;
        /// <summary>
        /// Routed form of GetServerSettings, differing only by the connection argument.
        /// </summary>
        public ServerGeneralSettings RoutedGetServerSettings(ConnectionInformation connection)
        {
            var settings = RoutedGetServerSettingsEvent(connection);

            return settings;
        }

        #region Log reader viewer

        public event GetApplicationLogFolderInfoDelegate GetApplicationLogFolderInfoEvent;
        /// <summary>
        /// Returns folder information from the handler. GetDebugLogFolderInfo returns the same list
        /// type through a separate event.
        /// </summary>
        public List<FolderInfo> GetApplicationLogFolderInfo()
        {
            var information = GetApplicationLogFolderInfoEvent();

            return information;
        }

        public event GetDebugLogFolderInfoDelegate GetDebugLogFolderInfoEvent;
        public List<FolderInfo> GetDebugLogFolderInfo()
        {
            var information = GetDebugLogFolderInfoEvent();

            return information;
        }

        public event ReadParseLogFileDelegate ReadParseLogFileEvent;
        /// <summary>
        /// The full file name goes to the handler, which returns the parsed entries. No path checks
        /// happen here.
        /// </summary>
        public List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename)
        {
            var contents = ReadParseLogFileEvent(full_filename);

            return contents;
        }

        #endregion Log reader viewer

        public event GetVideoLossDelegate GetVideoLossEvent;
        /// <summary>
        /// Returns the handler's int list. An empty list and null are not told apart here.
        /// </summary>
        public List<int> GetVideoLoss()
        {
            var loss = GetVideoLossEvent();

            return loss;
        }

        public event GetSystemInformationDelegate GetSystemInformationEvent;
        /// <summary>
        /// The handler is asked on every call, so the answer is only as current as the handler
        /// makes it.
        /// </summary>
        public DeviceInformation GetSystemInformation()
        {
            var information = GetSystemInformationEvent();

            return information;
        }

        public event GetDeviceDiscoveryCacheDelegate GetDeviceDiscoveryCacheEvent;
        /// <summary>
        /// Like GetDiscoveredDevices but with a count, which is forwarded without bounds.
        /// </summary>
        public byte[] GetDeviceDiscoveryCache(int devices_to_get)
        {
            var devices = GetDeviceDiscoveryCacheEvent(devices_to_get);

            return devices;
        }

        public event GetONVIFDeviceStreamsCacheDelegate GetONVIFDeviceStreamsCacheEvent;
        /// <summary>
        /// Uses the same byte-array shapes as GetONVIFDeviceStreams, through a separate event.
        /// </summary>
        public byte[] GetONVIFDeviceStreamsCache(byte[] device)
        {
            var streams = GetONVIFDeviceStreamsCacheEvent(device);

            return streams;
        }

        public event GetChannelStatisticsDelegate GetChannelStatisticsEvent;
        /// <summary>
        /// camera_id is a string here, unlike the int ids of most other calls, and is passed on as
        /// given.
        /// </summary>
        public Dictionary<string, string> GetChannelStatistics(string camera_id)
        {
            var statistics = GetChannelStatisticsEvent(camera_id);

            return statistics;
        }

        public event SwapCameraPositionsDelegate SwapCameraPositionsEvent;
        /// <summary>
        /// The map is forwarded whole. Whether two cameras may be given the same position is not
        /// checked here.
        /// </summary>
        public void SwapCameraPositions(Dictionary<int, int> cameraid_to_position)
        {
            SwapCameraPositionsEvent(cameraid_to_position);
        }

        public event GetTightVNCPortDelegate GetTightVNCPortEvent;
        /// <summary>
        /// Returns a port number as an int, with no check that it lies between 0 and 65535.
        /// </summary>
        public int GetTightVNCPort()
        {
            var port = GetTightVNCPortEvent();

            return port;
        }

        public event GetItemsDelegate GetItemsEvent;
        /// <summary>
        /// item_type is an int passed through unchanged, so the meaning of its values is defined by
        /// the handler.
        /// </summary>
        public List<FileBrowserDataItem> GetItems(int item_type, string path)
        {
            var items = GetItemsEvent(item_type, path);

            return items;
        }

        public event DeleteDelegate DeleteEvent;
        /// <summary>
        /// The out message is assigned by the handler, since C# requires any method bound to the
        /// delegate to set it before returning. When several handlers run, only the last one's
        /// message and bool reach the caller.
        /// </summary>
        public bool Delete(string path, out string message)
        {
            var result = DeleteEvent(path, out message);

            return result;
        }

        public event CreateFolderDelegate CreateFolderEvent;
        /// <summary>
        /// Follows the same out-message pattern as Delete: the bool comes back as the result and
        /// message carries the handler's text to the client.
        /// </summary>
        public bool CreateFolder(string path, string name, out string message)
        {
            var result = CreateFolderEvent(path, name, out message);

            return result;
        }

        public event RenameDelegate RenameEvent;
        /// <summary>
        /// Same pattern again, with the new name passed separately from the path.
        /// </summary>
        public bool Rename(string path, string new_name, out string message)
        {
            var result = RenameEvent(path, new_name, out message);

            return result;
        }

        public event GetFirstAvailableNonOSFixedDriveDelegate GetFirstAvailableNonOSFixedDriveEvent;
        /// <summary>
        /// Returns a drive string. A null or empty result is possible and is not handled here.
        /// </summary>
        public string GetFirstAvailableNonOSFixedDrive()
        {
            var drive = GetFirstAvailableNonOSFixedDriveEvent();

            return drive;
        }

        public event GetFreeSpaceDelegate GetFreeSpaceEvent;
        /// <summary>
        /// Free space is returned as a long in the handler's units, so large values fit.
        /// </summary>
        public long GetFreeSpace(string path)
        {
            var free_space = GetFreeSpaceEvent(path);

            return free_space;
        }

        public event GetDatabaseIDDelegate GetDatabaseIDEvent;
        public string GetDatabaseID()
        {
            var id = GetDatabaseIDEvent();

            return id;
        }

        public event GetDatapathsDelegate GetDatapathsEvent;
        /// <summary>
        /// Uses the fully qualified DatapathInformation type from the low-level database namespace,
        /// both here and in its delegate.
        /// </summary>
        public List<ValriRen.NVR.Database.LowLevel.DatapathInformation> GetDatapaths()
        {
            var paths = GetDatapathsEvent();

            return paths;
        }

        public event GetSystemTableDelegate GetSystemTableEvent;
        /// <summary>
        /// error is an out string set by the handler and returned alongside the SystemTable.
        /// </summary>
        public SystemTable GetSystemTable(string datapath, out string error)
        {
            var system_table = GetSystemTableEvent(datapath, out error);

            return system_table;
        }

        public event GetMinimumStorageSpaceRequiredDelegate GetMinimumStorageSpaceRequiredEvent;
        /// <summary>
        /// Returned as a long straight from the handler, with no unit conversion here.
        /// </summary>
        public long GetMinimumStorageSpaceRequired()
        {
            var bits = GetMinimumStorageSpaceRequiredEvent();

            return bits;
        }

        public event BeginCreateDataPathDelegate BeginCreateDataPathEvent;
        /// <summary>
        /// Two out values come back, datapath and error. percentage_of_freespace is forwarded
        /// without a 0 to 100 check, so 150 or -1 reaches the handler as it is.
        /// </summary>
        public bool BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error)
        {
            var result = BeginCreateDataPathEvent(location, percentage_of_freespace, out datapath, out error);

            return result;
        }

        public event BeginExpandDataPathDelegate BeginExpandDataPathEvent;
        /// <summary>
        /// freespace_to_use is a long, so large amounts fit. Only error comes back as an out value.
        /// </summary>
        public bool BeginExpandDataPath(string datapath, long freespace_to_use, out string error)
        {
            var result = BeginExpandDataPathEvent(datapath, freespace_to_use, out error);

            return result;
        }

        public event DeleteDatapathDelegate DeleteDatapathEvent;
        /// <summary>
        /// Returns the handler's bool. The datapath string is not validated here; IsValidDatapath
        /// is a separate call.
        /// </summary>
        public bool DeleteDatapath(string datapath)
        {
            var result = DeleteDatapathEvent(datapath);

            return result;
        }

        public event IsValidDatapathDelegate IsValidDatapathEvent;
        /// <summary>
        /// Passes the string to the handler, which alone decides validity.
        /// </summary>
        public bool IsValidDatapath(string datapath)
        {
            var valid = IsValidDatapathEvent(datapath);

            return valid;
        }

        public event GetDBStatusInfoDelegate GetDBStatusInfoEvent;
        /// <summary>
        /// Returns key-value strings from the handler unchanged.
        /// </summary>
        public Dictionary<string, string> GetDBStatusInfo()
        {
            var result = GetDBStatusInfoEvent();

            return result;
        }

        public event PTZGetTemplateDelegate PTZGetTemplateEvent;
        /// <summary>
        /// The template travels as a string in both directions, keyed by a file name the handler
        /// resolves.
        /// </summary>
        public string PTZGetTemplate(string filename)
        {
            var template = PTZGetTemplateEvent(filename);

            return template;
        }

        public event PTZSetTemplateDelegate PTZSetTemplateEvent;
        /// <summary>
        /// Returns the handler's bool. The template text is not parsed here.
        /// </summary>
        public bool PTZSetTemplate(string filename, string template)
        {
            var result = PTZSetTemplateEvent(filename, template);

            return result;
        }

        public event GetMaskAreasDelegate GetMaskAreasEvent;
        /// <summary>
        /// Mask areas come back as a single string. SetMaskAreas sends a string the other way.
        /// </summary>
        public string GetMaskAreas(int camera_id)
        {
            var mask_areas = GetMaskAreasEvent(camera_id);

            return mask_areas;
        }

        public event SetMaskAreasDelegate SetMaskAreasEvent;
        /// <summary>
        /// mask_command is forwarded verbatim, and any parsing belongs to the handler.
        /// </summary>
        public void SetMaskAreas(int camera_id, string mask_command)
        {
            SetMaskAreasEvent(camera_id, mask_command);
        }

        public event ReadSQLiteLogsDelegate ReadSQLiteLogsEvent;
        /// <summary>
        /// filter is keyed by bool, so it holds at most two entries, one for true and one for
        /// false. Every argument, including custom_query and the paging values, is forwarded
        /// unchanged.
        /// </summary>
        public List<LoggingBase.LogDataModel> ReadSQLiteLogs(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size)
        {
            var logs = ReadSQLiteLogsEvent(start_time, end_time, order_direction, field, filter, custom_query, page_index, page_size);

            return logs;
        }

        /// <summary>
        /// Explicit implementation of the log reader interface. Code holding this object as an
        /// ILogSQLReader calls Find, which runs ReadSQLiteLogs and so the same event, giving both
        /// entry points one handler.
        /// </summary>
        List<LoggingBase.LogDataModel> Logging.ILogSQLReader.Find(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size)
        {
            return ReadSQLiteLogs(start_time, end_time, order_direction, field, filter, custom_query, page_index, page_size);
        }

        #region V2 Network API

        public event GetBookmarksVersionDelegate GetBookmarksVersionEvent;
        /// <summary>
        /// Returns an int from the handler. Nothing here compares it with any value the client
        /// holds.
        /// </summary>
        public int GetBookmarksVersion()
        {
            var version = GetBookmarksVersionEvent();

            return version;
        }

        public event GetV2BookmarkIDsDelegate GetV2BookmarkIDsEvent;
        public List<string> GetV2BookmarkIDs(string username)
        {
            var bookmark_ids = GetV2BookmarkIDsEvent(username);

            return bookmark_ids;
        }

        public event GetV2BookmarkProgressDelegate GetV2BookmarkProgressEvent;
        /// <summary>
        /// Takes the bookmark id under the name id but otherwise matches GetBookmarkProgress. Each
        /// raises its own event.
        /// </summary>
        public BookmarkProgress GetV2BookmarkProgress(string id)
        {
            var progress = GetV2BookmarkProgressEvent(id);

            return progress;
        }

        public event GetV2BookmarkDelegate GetV2BookmarkEvent;
        public VideoBookmark GetV2Bookmark(string bookmark_id)
        {
            var bookmark = GetV2BookmarkEvent(bookmark_id);

            return bookmark;
        }

        public event AddV2BookmarkDelegate AddV2BookmarkEvent;
        /// <summary>
        /// Returns nothing, so the caller gets no id back, unlike CloneV2Bookmark, which returns a
        /// string.
        /// </summary>
        public void AddV2Bookmark(VideoBookmark bookmark)
        {
            AddV2BookmarkEvent(bookmark);
        }

        public event UpdateV2BookmarkEndTimeDelegate UpdateV2BookmarkEndTimeEvent;
        /// <summary>
        /// Takes the target id separately from the bookmark object, so the handler receives both
        /// the id to update and a bookmark holding the new values.
        /// </summary>
        public void UpdateV2BookmarkEndTime(string target_bookmark_id, VideoBookmark bookmark)
        {
            UpdateV2BookmarkEndTimeEvent(target_bookmark_id, bookmark);
        }

        public event GetAllCameraIDsFromDatabaseDelegate GetAllCameraIDsFromDatabaseEvent;
        public List<int> GetAllCameraIDsFromDatabase(string username)
        {
            var ids = GetAllCameraIDsFromDatabaseEvent(username);

            return ids;
        }

        public event UpdateV2BookmarkPropertiesDelegate UpdateV2BookmarkPropertiesEvent;
        /// <summary>
        /// The property bag is forwarded whole and is not inspected here.
        /// </summary>
        public void UpdateV2BookmarkProperties(string bookmark_id, BasicPropertyBag properties)
        {
            UpdateV2BookmarkPropertiesEvent(bookmark_id, properties);
        }

        public event StartV2BookmarkDelegate StartV2BookmarkEvent;
        /// <summary>
        /// Start and stop take only an id. This class keeps no running state, so repeated starts or
        /// stops go straight to the handlers.
        /// </summary>
        public void StartV2Bookmark(string bookmark_id)
        {
            StartV2BookmarkEvent(bookmark_id);
        }

        public event StopV2BookmarkDelegate StopV2BookmarkEvent;
        public void StopV2Bookmark(string bookmark_id)
        {
            StopV2BookmarkEvent(bookmark_id);
        }

        public event CloneV2BookmarkDelegate CloneV2BookmarkEvent;
        /// <summary>
        /// Returns the handler's string unchanged. username travels with the source bookmark id.
        /// </summary>
        public string CloneV2Bookmark(string bookmark_id, string username)
        {
            var cloned_bookmark_id = CloneV2BookmarkEvent(bookmark_id, username);

            return cloned_bookmark_id;
        }

        public event RemoveV2BookmarkDelegate RemoveV2BookmarkEvent;
        /// <summary>
        /// delete_data is forwarded alongside the id; what is removed when it is true or false is
        /// the handler's decision.
        /// </summary>
        public void RemoveV2Bookmark(string bookmark_id, bool delete_data)
        {
            RemoveV2BookmarkEvent(bookmark_id, delete_data);
        }

        public event UpdateV2BookmarkHandlerTypeDelegate UpdateV2BookmarkHandlerTypeEvent;
        public void UpdateV2BookmarkHandlerType(string bookmark_id, string handler_type)
        {
            UpdateV2BookmarkHandlerTypeEvent(bookmark_id, handler_type);
        }

        public event UpdateV2BookmarkImageLayoutParamertersDelegate UpdateV2BookmarkImageLayoutParamertersEvent;
        /// <summary>
        /// ilp is an opaque byte array, forwarded with the user_custom_layout flag and never read
        /// here.
        /// </summary>
        public void UpdateV2BookmarkImageLayoutParamerters(string bookmark_id, bool user_custom_layout, byte[] ilp)
        {
            UpdateV2BookmarkImageLayoutParamertersEvent(bookmark_id, user_custom_layout, ilp);
        }

        public event UpdateV2BookmarkNotesDelegate UpdateV2BookmarkNotesEvent;
        public void UpdateV2BookmarkNotes(string bookmark_id, string notes)
        {
            UpdateV2BookmarkNotesEvent(bookmark_id, notes);
        }

        public event StartReverseTightVNCDelegate StartReverseTightVNCEvent;
        /// <summary>
        /// host and port are forwarded without checks, and the handler's returned string goes back
        /// unchanged.
        /// </summary>
        public string StartReverseTightVNC(string host, int port)
        {
            var args = StartReverseTightVNCEvent(host, port);

            return args;
        }

        #endregion

        public event GetWavePlayerSpecsDelegate GetWavePlayerSpecsEvent;
        /// <summary>
        /// The audio calls from here take a sessionid string. This class stores no sessions, so
        /// each id means something only to the handlers.
        /// </summary>
        public WavePlayerSpecifications GetWavePlayerSpecs(string sessionid)
        {
            var specs = GetWavePlayerSpecsEvent(sessionid);

            return specs;
        }

        public event ToggleAudioDelegate ToggleAudioEvent;
        /// <summary>
        /// Returns the handler's bool for the request. turn_on_server_audio is passed on as given.
        /// </summary>
        public bool ToggleAudio(string sessionid, int cameraid, bool turn_on_server_audio)
        {
            var is_listening = ToggleAudioEvent(sessionid, cameraid, turn_on_server_audio);

            return is_listening;
        }

        public event GetNextSampleDelegate GetNextSampleEvent;
        /// <summary>
        /// Returns one byte array per call, so a caller wanting continuous audio must call again
        /// and again. Null or empty results are passed back as they are.
        /// </summary>
        public byte[] GetNextSample(string sessionid, int cameraid)
        {
            var sample = GetNextSampleEvent(sessionid, cameraid);

            return sample;
        }

        public event CanSupportLiveAudioDelegate CanSupportLiveAudioEvent;
        public bool CanSupportLiveAudio(string sessionid, int cameraid)
        {
            var can_support_live_audio = CanSupportLiveAudioEvent(sessionid, cameraid);

            return can_support_live_audio;
        }

        public event StartAuxRecordingDelegate StartAuxRecordingEvent;
        /// <summary>
        /// Start and stop take only a camera id and return nothing. IsAuxRecording is the way to
        /// learn the resulting state.
        /// </summary>
        public void StartAuxRecording(int cameraid)
        {
            StartAuxRecordingEvent(cameraid);
        }

        public event StopAuxRecordingDelegate StopAuxRecordingEvent;
        public void StopAuxRecording(int cameraid)
        {
            StopAuxRecordingEvent(cameraid);
        }

        public event IsAuxRecordingDelegate IsAuxRecordingEvent;
        /// <summary>
        /// Returns the handler's bool. Nothing is cached, so each call asks again.
        /// </summary>
        public bool IsAuxRecording(int cameraid)
        {
            var is_aux_recording = IsAuxRecordingEvent(cameraid);

            return is_aux_recording;
        }

        public event GetAuxRecodingFolderDelegate GetAuxRecodingFolderEvent;
        /// <summary>
        /// Returns the handler's folder string unchanged.
        /// </summary>
        public string GetAuxRecodingFolder()
        {
            var folder = GetAuxRecodingFolderEvent();

            return folder;
        }

        public event GetAuxRecordingDeviceIDsDelegate GetAuxRecordingDeviceIDsEvent;
        public List<int> GetAuxRecordingDeviceIDs()
        {
            var deviceids = GetAuxRecordingDeviceIDsEvent();

            return deviceids;
        }

        public event RestartServerListenerDelegate RestartServerListenerEvent;
        /// <summary>
        /// Takes no arguments; what is restarted, and when, is decided by the handler.
        /// </summary>
        public void RestartServerListener()
        {
            RestartServerListenerEvent();
        }

        public event GetServerListeningPortDelegate GetServerListeningPortEvent;
        public int GetServerListeningPort()
        {
            var port = GetServerListeningPortEvent();

            return port;
        }

        public event GetDatesDelegate GetDatesEvent;
        /// <summary>
        /// Dates are requested per username, and the list is returned with whatever DateTime Kind
        /// the handler sets.
        /// </summary>
        public List<DateTime> GetDates(string username)
        {
            var dates = GetDatesEvent(username);

            return dates;
        }

        public event SetCameraNamesDelegate SetCameraNamesEvent;
        /// <summary>
        /// The whole id-to-name map goes in one call, and one result string comes back for the
        /// batch.
        /// </summary>
        public string SetCameraNames(string username, Dictionary<int, string> cameraid_to_names)
        {
            var results = SetCameraNamesEvent(username, cameraid_to_names);

            return results;
        }

        public event LoadImageSettingsDelegate LoadImageSettingsEvent;
        /// <summary>
        /// Image settings travel as raw bytes per camera. SaveImageSettings takes the same kind of
        /// array back.
        /// </summary>
        public byte[] LoadImageSettings(int camera_id)
        {
            var data = LoadImageSettingsEvent(camera_id);

            return data;
        }

        public event SaveImageSettingsDelegate SaveImageSettingsEvent;
        /// <summary>
        /// Returns the handler's bool. The byte array is not checked here.
        /// </summary>
        public bool SaveImageSettings(int camera_id, byte[] data)
        {
            var result = SaveImageSettingsEvent(camera_id, data);

            return result;
        }

        #region Schedule and Event API

        /// <summary>
        /// The EventItem is forwarded whole and nothing is returned, so the caller learns of a
        /// refused job only through a fault.
        /// </summary>
        public event ScheduleAddJobDelegate ScheduleAddJobEvent;
        public void ScheduleAddJob(EventItem item)
        {
            ScheduleAddJobEvent(item);
        }

        public event ScheduleCreateActionDelegate ScheduleCreateActionEvent;
        /// <summary>
        /// Creates an item by name through the handler and returns what it builds.
        /// ScheduleCreateEvent does the same for EventItem.
        /// </summary>
        public ActionItem ScheduleCreateAction(string name)
        {
            var action_item = ScheduleCreateActionEvent(name);

            return action_item;
        }

        public event ScheduleCreateEventDelegate ScheduleCreateEventEvent;
        public EventItem ScheduleCreateEvent(string name)
        {
            var event_item = ScheduleCreateEventEvent(name);

            return event_item;
        }

        public event ScheduleGetActionNamesDelegate ScheduleGetActionNamesEvent;
        public List<string> ScheduleGetActionNames()
        {
            var names = ScheduleGetActionNamesEvent();

            return names;
        }

        public event ScheduleGetEventNamesDelegate ScheduleGetEventNamesEvent;
        public List<string> ScheduleGetEventNames()
        {
            var names = ScheduleGetEventNamesEvent();

            return names;
        }

        public event ScheduleRemoveJobDelegate ScheduleRemoveJobEvent;
        /// <summary>
        /// Removes by name alone, and the name string goes to the handler unchanged.
        /// </summary>
        public void ScheduleRemoveJob(string name)
        {
            ScheduleRemoveJobEvent(name);
        }

        public event ScheduleGetExistingEventsDelegate ScheduleGetExistingEventsEvent;
        public List<EventItem> ScheduleGetExistingEvents()
        {
            var items = ScheduleGetExistingEventsEvent();

            return items;
        }

        #endregion Schedule and Event API

        #region EVENT Declarations and Delegates

        /// <summary>
        /// Each nested delegate sets the exact signature a subscriber must match for its event.
        /// Most keep the parameter names of the method that raises them.
        /// </summary>
        public delegate bool AddUserDelegate(UserInformation user);
        public delegate void AddV2BookmarkDelegate(VideoBookmark bookmark);
        /// <summary>
        /// Delegates with out parameters require every subscribed method to assign those parameters
        /// before returning, as for any C# method.
        /// </summary>
        public delegate bool BeginCreateDataPathDelegate(string location, int percentage_of_freespace, out string datapath, out string error);
        public delegate bool BeginExpandDataPathDelegate(string datapath, long freespace_to_use, out string error);
        public delegate bool CanSupportLiveAudioDelegate(string sessionid, int cameraid);
        public delegate void CancelClipCreateDelegate(string bookmark_id);
        public delegate string CloneV2BookmarkDelegate(string bookmark_id, string username);
        public delegate void CloseReadDelegate(string fileid);
        public delegate void CloseWriteDelegate(string fileid, bool delete);
        public delegate bool CreateFolderDelegate(string path, string name, out string message);
        public delegate void DeleteBookmarkDelegate(string bookmark_id);
        public delegate bool DeleteDatapathDelegate(string datapath);
        public delegate bool DeleteDelegate(string path, out string message);
        public delegate string ExecuteFileDelegate(string filename);
        public delegate List<int> GetActiveCameraNumbersDelegate();
        public delegate Dictionary<int, int> GetActiveDevicesDelegate();
        public delegate List<int> GetAllCameraIDsFromDatabaseDelegate(string username);
        public delegate List<FolderInfo> GetApplicationLogFolderInfoDelegate();
        public delegate List<int> GetAuthorizedDevicesDelegate(string username);
        public delegate string GetAuxRecodingFolderDelegate();
        public delegate List<int> GetAuxRecordingDeviceIDsDelegate();
        public delegate string GetBookmarkFilenameOnDiskDelegate(string bookmark_id);
        public delegate string GetBookmarkOutputFolderDelegate(bool private_folder);
        public delegate BookmarkProgress GetBookmarkProgressDelegate(string bookmark_id);
        public delegate List<VideoBookmark> GetBookmarksDelegate(string username);
        public delegate List<BookmarkProgress> GetBookmarksInProgressDelegate(string username);
        public delegate int GetBookmarksVersionDelegate();
        public delegate Dictionary<string, string> GetChannelStatisticsDelegate(string camera_id);
        public delegate Dictionary<string, string> GetDBStatusInfoDelegate();
        public delegate string GetDatabaseIDDelegate();
        public delegate List<ValriRen.NVR.Database.LowLevel.DatapathInformation> GetDatapathsDelegate();
        public delegate List<DateTime> GetDatesDelegate(string username);
        public delegate bool[] GetDaysDelegate(string username, DateTime date);
        public delegate List<FolderInfo> GetDebugLogFolderInfoDelegate();
        public delegate byte[] GetDeviceDiscoveryCacheDelegate(int devices_to_get);
        public delegate byte[] GetDiscoveredDevicesDelegate();
        public delegate string GetFirstAvailableNonOSFixedDriveDelegate();
        public delegate long GetFreeSpaceDelegate(string path);
        public delegate byte[] GetHeaderDelegate(int camera_id, int resolution);
        public delegate byte[] GetHighlightedMotionFrameDelegate(int camera_number);
        public delegate Dictionary<int, bool[]> GetHoursDelegate(string username, int camera_number, DateTime date);
        public delegate List<FileBrowserDataItem> GetItemsDelegate(int item_type, string path);
        public delegate string GetLastSearchImageResolutionDelegate(int connection_id);
        public delegate VideoBookmark GetLiveViewCaptionLayoutDelegate();
        public delegate string GetMaskAreasDelegate(int camera_id);
        public delegate int GetMaximumSupportedCamerasDelegate();
        public delegate long GetMinimumStorageSpaceRequiredDelegate();
        public delegate bool[] GetMinutesDelegate(string username, int camera_number, DateTime date);
        public delegate List<Point> GetMotionPointsDelegate(int camera_number);
        public delegate Dictionary<int, string> GetNamesDelegate(string usernme);
        public delegate FrameData GetNextFrameDelegate(int mode, int resolution, int camera_id, int last_packet_id);
        public delegate FrameData GetNextFramesDelegate(int mode, int split, int resolution, List<int> camera_id, int last_packet_id);
        public delegate byte[] GetNextSampleDelegate(string sessionid, int cameraid);
        public delegate byte[] GetONVIFDeviceStreamsCacheDelegate(byte[] device);
        public delegate byte[] GetONVIFDeviceStreamsDelegate(byte[] serialized_device);
        public delegate List<KeyValuePair<string, string>> GetPreviousONVIFUserPassDelegate();
        public delegate Dictionary<string, byte[]> GetQuickSetupTemplatesDelegate();
        public delegate long GetReadLengthDelegate(string fileid);
        public delegate FrameData GetSampleImageDelegate(int camera_id, int resolution);
        public delegate List<SearchDeviceInformation> GetSearchDevicesDelegate(string username);
        public delegate int GetServerListeningPortDelegate();
        public delegate ServerGeneralSettings GetServerSettingsDelegate();
        public delegate SearchImage GetStartImageDelegate(int connection_id, int camera_id, DateTime selected_date);
        public delegate DeviceInformation GetSystemInformationDelegate();
        public delegate SystemTable GetSystemTableDelegate(string datapath, out string error);
        public delegate int GetTightVNCPortDelegate();
        public delegate UserInformation GetUserDelegate(string username);
        public delegate List<UserInformation> GetUsersDelegate();
        public delegate VideoBookmark GetV2BookmarkDelegate(string bookmark_id);
        public delegate List<string> GetV2BookmarkIDsDelegate(string username);
        public delegate BookmarkProgress GetV2BookmarkProgressDelegate(string id);
        public delegate string GetVersionDelegate();
        public delegate List<int> GetVideoLossDelegate();
        public delegate WavePlayerSpecifications GetWavePlayerSpecsDelegate(string sessionid);
        public delegate long GetWriteLengthDelegate(string fileid);
        public delegate bool IsAnyAdminUserLeftDelegate(string ignore_this_username);
        public delegate string IsAuthorizedRemoteSearchDelegate(string username, string password);
        public delegate string IsAuthorizedRemoteViewDelegate(string username, string password);
        public delegate bool IsAuxRecordingDelegate(int cameraid);
        public delegate bool IsDiscoveringDelegate();
        public delegate bool IsReadCompleteDelegate(string fileid, long file_size);
        public delegate bool IsRecordingDelegate(double offset_hours);
        public delegate bool IsValidDatapathDelegate(string datapath);
        public delegate bool IsWriteCompleteDelegate(string fileid, long file_size);
        public delegate byte[] LoadDevicesDelegate();
        public delegate byte[] LoadImageSettingsDelegate(int camera_id);
        public delegate void PTZDeletePresetDelegate(int device_id, int preset_number);
        public delegate void PTZEndSessionDelegate(int device_id);
        public delegate void PTZFocusContinousDelegate(int device_id, PTZDirection focus, int speed);
        public delegate int PTZGetFreePresetNumberDelegate(int device_id, Dictionary<int, string> presets);
        public delegate string PTZGetTemplateDelegate(string filename);
        public delegate void PTZGotoPresetDelegate(int device_id, int preset_number, string preset_name, int speed);
        public delegate Dictionary<int, string> PTZLoadPresetsDelegate(int device_id);
        public delegate void PTZMoveContinousDelegate(int device_id, PTZDirection direction, int speed);
        public delegate List<int> PTZPTZGetMinMaxDefaultSpeedDelegate(int device_id);
        public delegate void PTZSavePresetsDelegate(int device_id, Dictionary<int, string> presets);
        public delegate int PTZSetPresetDelegate(int device_id, string name);
        public delegate bool PTZSetTemplateDelegate(string filename, string template);
        public delegate bool PTZStartSessionDelegate(int device_id);
        public delegate void PTZStopDelegate(int device_id);
        public delegate void PTZZoomContinousDelegate(int device_id, PTZDirection zoom, int speed);
        public delegate SearchImage PlaySingleForwardDelegate(int connection_id, int speed);
        public delegate SearchImage PlaySingleReverseDelegate(int connection_id, int speed);
        public delegate string QueueBookmarkForCreateVideoClipDelegate(VideoBookmark bookmark);
        public delegate FindFirstInformation ReadFileFirstDelegate(string filename, string optional_fileid);
        public delegate FindNextInformation ReadFileNextByChunkDelegate(int chunk_position, string fileid);
        public delegate List<LoggingBase.LogActivity> ReadParseLogFileDelegate(string full_filename);
        /// <summary>
        /// Mirrors ReadSQLiteLogs exactly, so a handler for this event also serves
        /// Logging.ILogSQLReader.Find through that method.
        /// </summary>
        public delegate List<LoggingBase.LogDataModel> ReadSQLiteLogsDelegate(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size);
        public delegate void ReloadCurrentUserAtServerDelegate();
        public delegate void RemoveUserDelegate(string username);
        public delegate void RemoveV2BookmarkDelegate(string bookmark_id, bool delete_data);
        public delegate bool RenameDelegate(string path, string new_name, out string message);
        public delegate void RestartApplicationDelegate();
        public delegate void RestartCaptureDelegate(List<int> device_ids_to_restart);
        public delegate void RestartMachineDelegate();
        public delegate void RestartServerListenerDelegate();
        public delegate byte[] RoutedGetActiveDeviceListDelegate(ConnectionInformation connection);
        public delegate Dictionary<int, int> RoutedGetActiveDevicesDelegate(ConnectionInformation connection);
        public delegate Dictionary<int, string> RoutedGetNamesDelegate(ConnectionInformation connection);
        public delegate FrameData RoutedGetSampleImageDelegate(ConnectionInformation connection, int camera_id, int resolution);
        public delegate ServerGeneralSettings RoutedGetServerSettingsDelegate(ConnectionInformation connection);
        public delegate string RoutedLoginDelegate(ConnectionInformation connection);
        public delegate void SaveBookmarkDelegate(VideoBookmark bookmark);
        public delegate void SaveBookmarksDelegate(List<VideoBookmark> bookmarks);
        public delegate void SaveDevicesDelegate(byte[] data);
        public delegate bool SaveImageSettingsDelegate(int camera_id, byte[] data);
        public delegate void ScheduleAddJobDelegate(EventItem item);
        public delegate ActionItem ScheduleCreateActionDelegate(string name);
        public delegate EventItem ScheduleCreateEventDelegate(string name);
        public delegate List<string> ScheduleGetActionNamesDelegate();
        public delegate List<string> ScheduleGetEventNamesDelegate();
        public delegate List<EventItem> ScheduleGetExistingEventsDelegate();
        public delegate void ScheduleRemoveJobDelegate(string name);
        public delegate string SetCameraNamesDelegate(string username, Dictionary<int, string> cameraid_to_names);
        public delegate void SetFileTransferBufferSizeDelegate(string fileid, int buffer_size);
        public delegate void SetLiveViewCaptionLayoutDelegate(VideoBookmark bookmark);
        public delegate void SetMaskAreasDelegate(int camera_id, string mask_command);
        public delegate void SetMotionHighlightingDelegate(int camera_number, bool enable);
        public delegate void SetMotionPointsDelegate(int camera_number, List<Point> points);
        public delegate void SetPreviousONVIFUserPassDelegate(List<KeyValuePair<string, string>> userpasslist);
        public delegate void SetRemoteViewingResolutionDelegate(int connection_id, string resolution);
        public delegate void SetServerSettingsDelegate(ServerGeneralSettings settings);
        public delegate void ShutDownApplicationDelegate();
        public delegate void StartAuxRecordingDelegate(int cameraid);
        public delegate void StartDeviceDiscoveryDelegate(int devices_to_discover);
        public delegate string StartReverseTightVNCDelegate(string host, int port);
        public delegate void StartV2BookmarkDelegate(string bookmark_id);
        public delegate void StopAuxRecordingDelegate(int cameraid);
        public delegate void StopCaptureDelegate(List<int> id);
        public delegate void StopDeviceDiscoveryDelegate();
        public delegate void StopV2BookmarkDelegate(string bookmark_id);
        public delegate void SwapCameraPositionsDelegate(Dictionary<int, int> cameraid_to_position);
        public delegate bool ToggleAudioDelegate(string sessionid, int cameraid, bool turn_on_server_audio);
        public delegate bool UpdateUserDelegate(string find_username, UserInformation user);
        public delegate void UpdateV2BookmarkEndTimeDelegate(string target_bookmark_id, VideoBookmark bookmark);
        public delegate void UpdateV2BookmarkHandlerTypeDelegate(string bookmark_id, string handler_type);
        public delegate void UpdateV2BookmarkImageLayoutParamertersDelegate(string bookmark_id, bool user_custom_layout, byte[] ilp);
        public delegate void UpdateV2BookmarkNotesDelegate(string bookmark_id, string notes);
        public delegate void UpdateV2BookmarkPropertiesDelegate(string bookmark_id, BasicPropertyBag properties);
        public delegate FindFirstInformation WriteFileFirstDelegate(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size);
        public delegate FindNextInformation WriteFileNextDelegate(string find_id, byte[] data);

        #endregion EVENT Declarations and Delegates
    }
}
