using System;
using System.ServiceModel;
using ValriRen.NVR.VideoDatabase;
using ValriRen.WCF;

namespace ValriRen.NVR.Networking
{
    /// <summary>
    /// Only members marked OperationContract are exposed to remote callers. A method added here
    /// without that attribute cannot be called over the wire. StartProcessing returns bool, so it
    /// cannot be one-way: the caller waits for the reply. By the flow above, true only acknowledges
    /// that the destination has accepted the job. Unpacking the media and writing to the bookmarks
    /// and timeline_thumbnails tables continue afterwards on background threads. Success or failure
    /// arrives later as a separate message to the Sync Manager. A false or missing reply sends the
    /// task to another destination. VideoBookmark crosses the service boundary as the sole
    /// argument, so it must stay serializable by the WCF contract serializer. Any field left
    /// unserialized arrives at the remote side with its default value.
    /// </summary>
    [ServiceContract]
    public interface IBookmarkTransfer : IServiceContractBase
    {
        /// <summary>
        /// This call is made out of the Bookmark Sysnc Manager during its task processing.
        /// The sync manager has packed up all the relevant data that the remote destination
        /// needs and is ready to transport the data to the remote destination.  The ValriRen 
        /// Service starts by responding with StartProcessing = true.  Then the Service Manager
        /// sends the bookmark and begins an asynchronous process to unpack the raw video/audio/
        /// metadata thumbnail files and copy them to the local storage. When the background 
        /// thread processing completes to write the synchronized bookmark to the local database
        /// the client side can disonnect from the server connection.
        /// 
        /// Sub-Process
        /// 1) Bookmark Sysnc Manager assigns the task to one of several ValriRen Service rotational 
        /// devices.  This particular task has two options to try to assign to the same device tha
        /// t handles the corresponding data clips.
        /// 
        /// 2) A process mutex is issued to prevent any other system process from trying to work the 
        /// same job.
        /// 
        /// 3) Bookmark Sync Manager retrieves all the associated timelines from the ValriRen database
        /// that are within the configured grooming limit time.  A local copy of all the associated 
        /// DateTime video and audio files is made in a temporary staging area.  The associated metadata 
        /// traffic event thumbnails and snapshot thumbnails are made in the temporary local staging area.
        /// NOTE: If this file copy to the temporary staging area is not completed within 30 seconds or
        /// responds with an acknowledement that the file copy cannot be completed in that time, the 
        /// proposed destination will be abandoned, and an attempt will be made to invoke the process
        /// against an alternative remote destination.
        /// 
        /// 4) After creating the temporary staging folder and copying the grooming-limit-time media to 
        /// the staging area, the Sync Manager makes a remote procedure call to the proposed Valriren 
        /// service.
        /// 
        /// 5) The remote procedure call will reply whether the remote messaged server can perform the 
        /// requested task.  If intead of a response, the messaging server does not reply, the time
        /// out period is extended, but up to 30 seconds, no longer.
        /// 
        /// 6) When the time out for making a connection has expired with no response seen from the 
        /// corresponding internal messaged client to handle unpacking the staging folder, the funtion
        /// returns to reassigning the tasking to another remote destination, if any are available.
        /// 
        /// 7) But as soon as the Sync Manager receives the response to initiat the request, it 
        /// halts any further time-out alarms and sends the staging folder that has been prepared with
        /// the file copy of all the relevant media to the remote destination.
        /// 
        /// 8) The remote destination processing assigns a background thread to unzip all the media and
        /// copy it only if the media does not exist into the local hearabchy of the PlayBack Database.
        /// 
        /// 9) When the move of all the media has been verified to be completed, a background thread is
        /// assigned to make the addition to the @bookmarks and @timeline_thumbnails tables of the local
        /// database.
        /// 
        /// 10) The remote destinataion in the backgruond thread to update the local database sends
        /// an message to the Sync Manager in the remote Primary Valriren Serer to confirm the
        /// success of failure of the backgroudn thread processing.
        /// 
        /// 11) The Sync Manager queues all the successful and failed replies into the sync-queue
        /// table and will update the @sync-job-result table with the success and failure counts,
        /// and the start and final end times for the entire synchronization more.
        /// 
        /// </summary>
        [OperationContract]
        bool StartProcessing(VideoBookmark bookmark);
    }
}
