/*
 * Reads and writes the datapath list of one database as a primary and a backup file in the master
 * record folder, each named with the database id in square brackets as a prefix. Load first tries
 * the current list format, then falls back to the legacy MasterIndex format and rewrites that in
 * the current format. Save passes both names to RedundantSerialize.
 */
using static ValriRen.NVR.Database.LowLevel.FileSystemIO;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR.Database.LowLevel
{
    public class MasterIndexReaderWriter : IMasterIndexReadWrite
    {
 
        #region Variables/Constructor
        Constants _constants = new Constants();

        public MasterIndexReaderWriter()
        {

        }


        public bool Load(string database_id, out List<DatapathInformation> datapaths)
        {
            datapaths = new List<DatapathInformation>();
            string fn = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_FILENAME);
            string bfn = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_BACKUPFILENAME);

            bool result = false;
            if (!RedundantSerialize.LoadData<List<DatapathInformation>>(fn, bfn, out datapaths))
            { }
                // Success is judged by whether a list came back, not by the LoadData return value.
                result = datapaths != null;
      
            if (!result)
            {
                result=_LoadLegacy(database_id, out datapaths);
                if(result)
                {
                    // Rewriting a legacy index under the same names means the next Load reads it
                    // in the current format; a failed save here does not change the result.
                    Save(database_id, datapaths);
                }
            }

            if (result)
            {
                foreach (var item in datapaths)
                {
                    // Every loaded path starts as NotSet, so GetNext in MasterIndexCache treats it
                    // as usable.
                    item.LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
                }
            }
            else
            {
                // On failure the caller always gets an empty list, never null.
                if (!result) datapaths = new List<DatapathInformation>();
            }

            return result;
        }

        bool _LoadLegacy(string database_id, out List<DatapathInformation> datapaths)
        {
            bool result = false;
            datapaths = new List<DatapathInformation>();
            MasterIndexIO.MasterIndex masterindex = null;
            string fn = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_FILENAME);
            string bfn = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_BACKUPFILENAME);

            // The same files are read again as a MasterIndex object, and a null result counts as
            // failure.
            if (!RedundantSerialize.LoadData<MasterIndexIO.MasterIndex>(fn, bfn, out masterindex))
            { }

            result = masterindex != null;

            if (result)
            {
                datapaths = masterindex.GetDatapaths();
            }


            if (!result)
            {

                masterindex = new MasterIndexIO.MasterIndex();

            }

            return result;
        }

        public bool Save(string database_id, List<DatapathInformation> datapaths)
        {
            bool result = false;

            // A blank id writes nothing and returns false.
            if (!string.IsNullOrWhiteSpace(database_id))
            {
                string fn = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_FILENAME);
                string bfn = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_BACKUPFILENAME);

                result = RedundantSerialize.SaveData(fn, bfn, datapaths);
            }
            else
            {

            }

            return result;


        }

        string _CreateFilenamePrefix(string database_id)
        {
            // For id "CAM01" the prefix is "[CAM01]", which is placed before the configured file
            // name.
            string result = "[" + database_id + "]";
            return result;

        }
        #endregion
    }
}
