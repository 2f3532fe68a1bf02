/*
 * Builds an index request handler for one database id and answers its create-data-file and
 * delete-data-file events by creating or deleting the files on disk, reporting back through
 * e.Success. If the id is null or whitespace, no handler is created, an error is logged, and
 * DatapathIndexRequestHandler stays null.
 */
using System;
using System.IO;

using ValriRen.NVR.Utilities;

// Description
// A group of request handler for read and write operations to the database.
//
namespace ValriRen.NVR.Database
{
    public class IORequestGroup : LoggingBase {
        #region constructors
        /// <summary>
        /// The raw id is kept for DatabaseID, but the handler gets it trimmed and upper-cased; "
        /// cam01 " is returned as " cam01 " while the handler receives "CAM01".
        /// </summary>
        public IORequestGroup(string databaseid) {

            _databaseid = string.Empty;
            if (string.IsNullOrWhiteSpace(databaseid) == false) {
                _databaseid = databaseid;
                databaseid = databaseid.Trim().ToUpper();

                DatapathIndexRequestHandler = new LowLevel.IndexIORequestHandler(databaseid);
                DatapathIndexRequestHandler.DeleteDataFile += DatapathIndexRequestHandler_DeleteDataFile;
                DatapathIndexRequestHandler.CreateDataFile += DatapathIndexRequestHandler_CreateDataFile;
            } else {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "Invaid Database ID, Database ID is null or empty.");
            }
        }
        #endregion constructors

        #region private properties

        LowLevel.FileSystemIO _filesystem_io = new LowLevel.FileSystemIO();
        string _databaseid;
        #endregion

        #region publicproperties
        public LowLevel.IndexIORequestHandler DatapathIndexRequestHandler { get; set; }
        public string DatabaseID {
            get {
                string id = _databaseid;
                return id;
            }
        }
        #endregion 

        #region private methods
        Constants _constants = new Constants();
        /// <summary>
        /// Only placeholder files are created here. A placeholder with no name first gets default
        /// fields and a generated name, and the empty file is then created at DataPath plus that
        /// name. For other types e.Success is left as the handler set it and is only logged if
        /// false.
        /// </summary>
        private void DatapathIndexRequestHandler_CreateDataFile(object sender, LowLevel.IndexIORequestHandler.FileIODataFileEventArgs e) {
            if (e.DataFileInformation.FileType == DatafileTypes.Placeholder) {
                if (string.IsNullOrEmpty(e.DataFileInformation.Datafilename) == true) {
                    e.DataFileInformation.FileType   = DatafileTypes.Placeholder;
                    e.DataFileInformation.Codec      = 0;
                    e.DataFileInformation.Datafilename = string.Empty;
                    e.DataFileInformation.StartTime        = new DateTime(1900, 1, 1, 0, 0, 1);
                    e.DataFileInformation.FileSize   = _constants.DATABASE.DATA_FILESIZE;
                    e.DataFileInformation.   FrameSize     = "NA";
                    e.DataFileInformation.TotalFrames = 0;
                    e.DataFileInformation.EndTime    = new DateTime(1900, 1, 1, 0, 0, 1);
                    string filename = _filesystem_io.GetNextDataFileName(e.DataPath, e.DataFileInformation);
                    e.DataFileInformation.Datafilename = filename;
                }

                // The path is built from the existing name, or from the one just generated above.
                string af = Path.Combine(e.DataPath, e.DataFileInformation.Datafilename);
                e.Success = _filesystem_io.CreateEmptyDataFile(af);
            }

            if (e.Success == false) {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "CreateDataPath", "Failed to create data file  name :" + e.DataFileInformation.Datafilename);
            }
        }

        /// <summary>
        /// Deletes the file at DataPath plus Datafilename and logs the result at Information or
        /// Error level.
        /// </summary>
        private void DatapathIndexRequestHandler_DeleteDataFile(object sender, LowLevel.IndexIORequestHandler.FileIODataFileEventArgs e) {
            e.Success = _filesystem_io.DeleteFile(Path.Combine(e.DataPath, e.DataFileInformation.Datafilename));
            _WriteToLog(e.Success == true ? LoggingBase.LogActivityType.Information : LoggingBase.LogActivityType.Error, "index_io_request_DeleteDataFile", "name : " + e.DataFileInformation.Datafilename + ", type : " + e.DataFileInformation.FileType.ToString() + ", result : " + e.Success.ToString());
        }

        #endregion private methods
    }
}
