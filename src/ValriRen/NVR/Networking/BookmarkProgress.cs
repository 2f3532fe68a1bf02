/*
 * Holds the state of one bookmark job as a WCF data contract: an ID, a status message, an integer
 * progress value, flags for scheduled, busy, completed and exported data, and the current and
 * previous bookmark hashes. Every property is marked DataMember, so all nine values are
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.Networking {
     [DataContract]
    public class BookmarkProgress {
         private string _ID = String.Empty;
         private string _StatusMessage = String.Empty;
         private int _Progress = 0;
         private bool _IsScheduled = false;
         private bool _IsBusy = false;
         private bool _IsCompleted = false;
         private string _BookmarkHash = String.Empty;
         private string _PreviousBookmarkHash = String.Empty;
         private bool _ExportedDataExists = false;

         [DataMember]
         public string ID { get { return _ID; } set { _ID = value; } }
         [DataMember]
         public string StatusMessage { get { return _StatusMessage; } set { _StatusMessage = value; } }
         /// <summary>
         /// No range is enforced; any int value is stored as given.
         /// </summary>
         [DataMember]
         public int Progress { get { return _Progress; } set { _Progress = value; } }
         [DataMember]
         public bool IsScheduled { get { return _IsScheduled; } set { _IsScheduled = value; } }
         [DataMember]
         public bool IsBusy { get { return _IsBusy; } set { _IsBusy = value; } }
         [DataMember]
         public bool IsCompleted { get { return _IsCompleted; } set { _IsCompleted = value; } }
         [DataMember]
         public string BookmarkHash { get { return _BookmarkHash; } set { _BookmarkHash = value; } }
         [DataMember]
         public string PreviousBookmarkHash { get { return _PreviousBookmarkHash; } set { _PreviousBookmarkHash = value; } }
         [DataMember]
         public bool ExportedDataExists { get { return _ExportedDataExists; } set { _ExportedDataExists = value; } }

        /// <summary>
        /// Re-applies the defaults the field initializers already set. The two hash fields are not
        /// touched here and keep their initializer value of an empty string.
        /// </summary>
        public BookmarkProgress() {
            _ID = String.Empty;
            _StatusMessage = String.Empty;
            _Progress = 0;
            _IsScheduled = false;
            _IsBusy = false;
            _IsCompleted = false;
            _ExportedDataExists = false;
        }
    }
}
