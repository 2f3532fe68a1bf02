/*
 * Declares adding frames described by property bags to the video database, and a video buffer
 * record whose entries are added with an id, counted, read next and removed.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.Database;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    public interface IVideoDatabaseHandler
    {
        Int32 RetryAttempts { get; set; }
        bool ForceDaytableCollectionRebuild { get; set; }
        DayTableCollection DayTableCollection { get; }
        IOResult Add(BasicPropertyBag image_properties);
        Boolean LoadDayTable(Int64 id, out DayTable daytable);
        List<int> GetAllCameraIDs();
        IOResult AddToDatabase(BasicPropertyBag image_properties);
        /// <summary>
        /// Returns a long that RemoveFromVideoBufferRecord takes back.
        /// </summary>
        long AddToVideBufferRecord(BasicPropertyBag image_properties);
        void RemoveFromVideoBufferRecord(long id);
        long GetVideoBufferRecordCount();
        BasicPropertyBag GetNextFromVideoBuffer();
    }
}
