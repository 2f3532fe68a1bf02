/*
 * Defines MasterIndex, the serializable record of an older index format, which
 * MasterIndexReaderWriter reads only to migrate legacy files; the MasterIndexIO constructor does
 * nothing with its argument.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.Database.LowLevel
{
    public class MasterIndexIO : LoggingBase
    {
        #region Variables/Constructor
        [Serializable]
        public class MasterIndex : LoggingBase
        {
            public string DatabaseIdentification { get; set; }
            public DatapathInformation SelectedDatapath { get; set; }
            List<DatapathInformation> _datapaths = new List<DatapathInformation>();

            public MasterIndex()
            {
                this.DatabaseIdentification = string.Empty;
            }

            public List<DatapathInformation> GetDatapaths()
            {
                // Returns the internal list itself, so changes made by the caller show up in this
                // object.
                var result = _datapaths;
                return result;
            }

        }

        public MasterIndexIO(string database_id)
        {


        }


        #endregion




    }


}
