using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// index of buffered video datafiles kept only as files in the cached locations; records are
    /// found by datafile name and DBID in each location
    /// </summary>
    public class FileNameIndexedVideoBuffering : IVideoBufferTable
    {
        Constants _constants = new Constants();

        /// <summary>
        /// used to register a datafile described by the image properties:
        /// the datafile is renamed to the next datafile name in its location
        /// and the location is added to the cached buffer paths
        /// </summary>
        /// <param name="image_properties">image properties which determine the datafile to be registered</param>
        /// <returns>DBID of the datafile, 0 if the properties could not be converted</returns>
        public long Add(BasicPropertyBag image_properties) {
            // stays 0 when the properties cannot be converted, so 0 means nothing was registered
            long db_id = 0;
            DatafileInfo info;
            var convert_ok = VideoDatabase.VideoDatabaseHandler.ConvertToDataFileInfo(image_properties, out info);
            if (convert_ok) {
                var current_path = Path.GetDirectoryName(info.Datafilename);
                var original_name = Path.GetFileName(info.Datafilename);
                FileSystemIO IO = new FileSystemIO();
                // get the next datafilename (renaming if needed) to fit inside our batch size
                info.Datafilename = Path.Combine(current_path, IO.GetNextDataFileName(current_path, info));
                // used for the correct DBID
                db_id = info.DBRecordID;
                // Rename
                image_properties.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, info.Datafilename);
                // the output filename is set in the bag before the move, so it carries the new
                // name whether or not the move succeeds
                try {
                    File.Move(Path.Combine(current_path, original_name), info.Datafilename);
                } catch (Exception ) {
                    // errors if the file already exists
                }
                
                // cache localated paths
                VideoBufferPathsCache.AddPath(current_path);
            }
            return db_id;
        }

        /// <summary>
        /// delete a specific datafile from the first known indexed location which contains its DBID record
        /// </summary>
        /// <param name="key">datafile DBID (or ObjectID V3)</param>
        public void Delete(long key) {
            // a key outside the int range makes Convert.ToInt32 throw; that is caught per
            // location, so every location is tried and nothing is deleted
            List<string> paths = VideoBufferPathsCache.GetPaths();
            var format = new V2DataFileFormat();
            foreach (var path_entry in paths) {
                var filename = string.Empty;
                try {
                    filename = format.FindDataFile(path_entry, Convert.ToInt32(key));
                    if (!string.IsNullOrEmpty(filename)) {
                        string filenamePath = Path.Combine(path_entry, filename);
                        File.Delete(filenamePath);
                    }
                } catch (Exception ) {
                    // cant delete it, skip it
                }
                // found and deleted, quit
                if (!string.IsNullOrEmpty(filename)) {
                    // the name is set before File.Delete, so the search also stops when the file
                    // was found but could not be deleted
                    break;
                }
            }
        }

        /// <summary>
        /// used to find an image with all its properties sorted and filtered and return via a reference the
        /// correct record in a BasicPropertyBag
        /// </summary>
        /// <returns>reference with type BasicPropertyBag with valid data</returns>
        public BasicPropertyBag FindNext() {
            // stays empty when no location holds a datafile after the last find
            var return_property_bag = new BasicPropertyBag();
            List<string> paths_list = VideoBufferPathsCache.GetPaths();
            V2DataFileFormat format_writer = new V2DataFileFormat();
            DatafileInfo datafilename = null;
            

            // locations are tried in cache order and the first one that yields a datafile wins
            foreach (var path in paths_list) {
                // get the first datafile after _last_find from each path 
                bool success = format_writer.GetFirstDataFile(
                    path,
                    DatafileTypes.Video,
                    out datafilename,
                    VideoBufferPathsCache.GetLastFind());
                if (success) {
                    // advance the last find before returning so the next call moves past this
                    // datafile
                    VideoBufferPathsCache.SetLastFind(datafilename.Datafilename);
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, (Int64)datafilename.DBRecordID );
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, Path.Combine(path, datafilename.Datafilename) );
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.STARTTIME, datafilename.StartTime);
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.ENDTIME, datafilename.EndTime);
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, datafilename.TotalFrames);
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.RESOLUTION, datafilename.FrameSize);
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.CAMERAID, datafilename.CameraNumber);
                    // any codec other than MPEG4 is reported as H264
                    return_property_bag.Set(_constants.DATABASE.VIDEO_BUFFERING.CODEC, ((datafilename.Codec == DatafileCodecs.MPEG4) ? "MPEG4" : "H264") );
                    break;
                }
            }
            return return_property_bag;
        }

        /// <summary>
        /// used to determine the count of records in the conceptual database
        /// </summary>
        /// <returns></returns>
        public Int64 GetRecordCount() {
            // sums the datafiles of every cached location
            Int64 total_record_count = 0;
            List<string> paths_list = VideoBufferPathsCache.GetPaths();
            V2DataFileFormat format_writer = new V2DataFileFormat();

            foreach (string path in paths_list) {
                total_record_count += format_writer.FindDataFileBFI(path).Count;
            }
            return total_record_count;
        }
    }
}
