/*
 * Finds data-file records for one datapath. GetDataFile asks V2DataFileFormat first and searches
 * the legacy index only when that lookup fails. GetDataFileInfoFromLegacyIndex and
 * GetDataFileByNameFromLegacyIndex search only the legacy index and return their rows in an
 * IOResult under RESULT.DATA, with the success flag passed to Set. Each legacy search goes through
 * _FindInLegacyIndex, which opens the index with _BeginFind, runs one Find on the
 * TBL_DATAPATHFILEINFO table for a single field and value, and converts the rows it gets back.
 */
using System.Collections.Generic;
using System.Data;
using ValriRen.Database;

namespace ValriRen.NVR.Database.LowLevel
{
    /// <summary>
    /// Lookups of single data files: V2 file names first, then the legacy index of the datapath.
    /// </summary>
    public partial class IndexIO
    {
        /// <summary>
        /// True when the lookup ran; datafile_info stays null when no file or row has the id. A
        /// datapath without a legacy index has nothing more to look in.
        /// </summary>
        public bool GetDataFile(string data_pathname, int datafile_dbrecordid, out DatafileInfo datafile_info)
        {
            // A true result from the V2 lookup is returned unchanged, together with its
            // datafile_info; the legacy index is searched only when this returns false.
            bool ret = new V2DataFileFormat().FindDataFile(data_pathname, datafile_dbrecordid, out datafile_info);
            if (!ret)
            {
                datafile_info = null;
                // The negation makes a missing index count as a finished lookup that found nothing
                // (true). When the index exists, ret starts as false and is replaced by the search
                // result below.
                ret = !DataPathIndexDBFileExists(data_pathname);
                if (!ret)
                {
                    DatafileInfo[] found;
                    ret = _FindInLegacyIndex(data_pathname, _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID, datafile_dbrecordid, out found);
                    // found is never null, because _FindInLegacyIndex always assigns an array;
                    // when several rows carry the id, the first one is taken.
                    if (found.Length > 0)
                    {
                        datafile_info = found[0];
                    }
                }
            }
            return ret;
        }
        public IOResult GetDataFileInfoFromLegacyIndex(string data_pathname, DatafileTypes[] datafiletypes)
        {
            IOResult ioresult = new IOResult();
            List<DatafileInfo> all_datafile_info = new List<DatafileInfo>();
            bool ret = true;
            // Runs one query per type and appends the results in the order of datafiletypes, so
            // [Video, Picture] queries type 1 and then type 3. An empty array gives success with
            // no rows.
            foreach (DatafileTypes type in datafiletypes)
            {
                DatafileInfo[] found;
                // The cast matches the one-byte type value stored in the index.
                ret = _FindInLegacyIndex(data_pathname, _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE, (byte)type, out found);
                // The first failed query ends the loop, but rows from earlier types are still
                // returned alongside the false result.
                if (!ret)
                {
                    break;
                }
                all_datafile_info.AddRange(found);
            }
            ioresult.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, all_datafile_info.ToArray());
            ioresult.Set(ret);
            return ioresult;
        }
        public IOResult GetDataFileByNameFromLegacyIndex(string data_pathname, string datafile_name)
        {
            IOResult ioresult = new IOResult();
            DatafileInfo[] found;
            ioresult.Set(_FindInLegacyIndex(data_pathname, _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME, datafile_name, out found));
            // The array is stored even when the search fails; in that case it is empty, not null.
            ioresult.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, found);
            return ioresult;
        }
        /// <summary>
        /// Rows whose fields do not convert are left out.
        /// </summary>
        bool _FindInLegacyIndex(string data_pathname, string field, object value, out DatafileInfo[] datafile_info)
        {
            List<DatafileInfo> rows = new List<DatafileInfo>();
            OleDbWrapperEx db;
            // When _BeginFind fails, no query runs and nothing is logged here; the caller gets
            // false and an empty array.
            bool ret = _BeginFind(ref data_pathname, out db);
            if (ret)
            {
                DataTable dt;
                ret = db.Find(_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME, field, value, out dt);
                if (ret)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        DatafileInfo info;
                        if (_ConvertFromDataRow(dr, out info))
                        {
                            rows.Add(info);
                        }
                    }
                }
                else
                {
                    _WriteToLog(LogActivityType.Error, "_FindInLegacyIndex, DB Error, " + db.ErrorMessage);
                }
            }
            datafile_info = rows.ToArray();
            return ret;
        }
    }
}
