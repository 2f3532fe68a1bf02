/*
 * Holds a datapath's name, numeric ID (0 until set) and last IO result, with a copy helper and a
 * one-line text form. Only the name and ID are data members, so data contract serialization leaves
 * LastResult out.
 */
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.Database.LowLevel
{
    [Serializable]
    [DataContract]
    public class DatapathInformation
    {
        [DataMember]
        public string DatapathName { get; set; }

        public IOResult LastResult { get; set; }

        [DataMember]
        public int ID { get; set; }

        public DatapathInformation(string datapath)
        {
            this.LastResult = new IOResult();
            this.DatapathName = datapath;
            this.ID = 0;
        }

        public DatapathInformation Copy()
        {
            DatapathInformation l_new = new DatapathInformation(this.DatapathName);
            l_new.ID = this.ID;
            l_new.LastResult = this.LastResult;
            return l_new;
        }

        public override string ToString()
        {
            // A null LastResult prints as an empty result text.
            return "ID : " + ID.ToString() + ", " + DatapathName + ", Last Result : " + (LastResult == null ? string.Empty : LastResult.Result.ToString());
        }
    }
}
