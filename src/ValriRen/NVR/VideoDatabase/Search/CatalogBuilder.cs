/*
 * Catalogues a camera's recordings over a time span from data held in memory. A private
 * IVideoDatabaseAccess serves the supplied day table collection, day tables and references to a
 * VideoCatalogBuilder. Its progress events are re-raised from this object, and file information is
 * filled in once the catalogue is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase.Search
{
    /// <summary>
    /// Catalogues a camera's time span over in-memory day tables and data file references (a
    /// player's folder) the way VideoCatalogBuilder does over the database.
    /// </summary>
    public class CatalogBuilder
    {
        /// <summary>
        /// Adapts the caller's dictionaries to IVideoDatabaseAccess; all three properties are set
        /// in CreateCatalogIndex before the builder runs.
        /// </summary>
        private class ReferenceAccess : IVideoDatabaseAccess
        {
            public DayTableCollection Collection { get; set; }
            public Dictionary<long, DayTable> DayTables { get; set; }
            public Dictionary<long, DataFileReference> References { get; set; }

            public IOResult FindData(long dataid, out DatafileInfo datafileInfo)
            {
                datafileInfo = null;
                // Starts as an error, so a data id missing from References yields this error with
                // datafileInfo null.
                IOResult result = new IOResult(IOResult.DatabaseResult.Error, "Data file reference not found");
                DataFileReference reference;
                if (References.TryGetValue(dataid, out reference))
                {
                    datafileInfo = new DatafileInfo();
                    // Only the file name is kept here; the folder goes into the "datapath"
                    // property below.
                    datafileInfo.Datafilename = Path.GetFileName(reference.Filename);
                    datafileInfo.CameraNumber = reference.CameraID;
                    // A missing or empty index leaves the start time, end time and frame count
                    // unset. Otherwise the first and last index times bound the file, e.g. 250
                    // entries give TotalFrames 250.
                    if (reference.Index != null && reference.Index.TimeIndex.Count > 0)
                    {
                        datafileInfo.StartTime = reference.Index.TimeIndex[0];
                        datafileInfo.EndTime = reference.Index.TimeIndex[reference.Index.TimeIndex.Count - 1];
                        datafileInfo.TotalFrames = reference.Index.TimeIndex.Count;
                    }
                    result.Set(true);
                    result.Properties.Set("datapath", Path.GetDirectoryName(reference.Filename));
                }
                return result;
            }

            public DayTableCollection GetDayTableCollection()
            {
                return Collection;
            }

            public bool LoadDayTable(long id, out DayTable dt)
            {
                // False when the id is not among the supplied day tables.
                return DayTables.TryGetValue(id, out dt);
            }
        }

        public event EventHandler<VideoCatalogBuilder.CatalogProgressEventArgs> CatalogProgress;

        private string[] _locations;

        public CatalogBuilder(string[] locations)
        {
            _locations = locations;
        }

        /// <summary>
        /// daytable_collection, daytable_records and references are read directly by the access
        /// object, not copied.
        /// </summary>
        public bool CreateCatalogIndex(int camera_id, DateTime start, DateTime end, out Dictionary<long, CameraRecordCatalog> catalog, DayTableCollection daytable_collection, Dictionary<long, DayTable> daytable_records, Dictionary<long, DataFileReference> references)
        {
            // The access method given to this builder is replaced on the next line with
            // ReferenceAccess.
            VideoCatalogBuilder builder = new VideoCatalogBuilder(string.Empty, null);
            builder.DatabaseAccessMethod = new ReferenceAccess() { Collection = daytable_collection, DayTables = daytable_records, References = references };
            // Re-raises with this object as sender and the same args object, so any Cancel a
            // handler sets is on the args the inner builder raised.
            builder.CatalogProgress += (s, e) =>
            {
                // Copying the delegate first keeps the null check and the call on the same handler
                // list.
                EventHandler<VideoCatalogBuilder.CatalogProgressEventArgs> handler = CatalogProgress;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
            bool success = builder.CreateCatalogIndex(camera_id, start, end, out catalog);
            if (success)
            {
                // File information is gathered only for a catalogue that was built; a false from
                // either step is returned.
                success = builder.GetFileInformation(catalog);
            }
            return success;
        }
    }
}
