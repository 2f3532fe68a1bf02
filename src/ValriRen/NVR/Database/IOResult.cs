/*
 * Carries a request outcome: a DatabaseResult status, a message that is never null, and a property
 * bag for extra values such as "data", "cancel" or "copyerror". A new instance starts as NotSet,
 * and Set(bool) maps only to Success or Error.
 */
using System;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    [Serializable]
    public class IOResult
    {
        public enum DatabaseResult { Success, Error, InsufficientSpace, NotSet }

        #region properites

        public DatabaseResult Result { get; set; }
        public string         Message { get; set; }
        public BasicPropertyBag Properties { get; set; }
        public bool IsSuccess {
            get {
                bool success = (Result == DatabaseResult.Success);
                return success;
            }
        }
        /// <summary>
        /// Lets callers treat a request that was queued but not awaited as not failed, as
        /// DeleteDataFile does.
        /// </summary>
        public bool IsSuccessOrNotSet {
            get {
                bool success = (Result == DatabaseResult.Success) || (Result == DatabaseResult.NotSet);
                return success;
            }
        }
        #endregion properites

        #region methods

        public IOResult() {
            Result    = DatabaseResult.NotSet;
            Message   = string.Empty;
            Properties = new BasicPropertyBag();
        }
        /// <summary>
        /// A null message is stored as an empty string, so Message is never null after
        /// construction.
        /// </summary>
        public IOResult(DatabaseResult result, string message) {
            if (string.IsNullOrEmpty(message) == true) {
                message = string.Empty;
            }

            Message = message;
            Result  = result;
            Properties = new BasicPropertyBag();
        }

        public override string ToString() {
            string result = this.Result.ToString();
            return result;
        }

        /// <summary>
        /// Set(false) yields Error and overwrites any earlier InsufficientSpace or NotSet.
        /// </summary>
        public void Set(bool success) {
            Result = success == true ? DatabaseResult.Success : DatabaseResult.Error;
        }

        /// <summary>
        /// Reads the "data" key written by SetDataProperty, passing default_value through to the
        /// bag's Get.
        /// </summary>
        public T GetDataProperty<T>(T default_value) {
            T data = Properties.Get<T>("data", default_value);
            return data;
        }
        public void SetDataProperty(object value) {
            Properties.Set("data", value);
        }
        #endregion methods
    }
}
