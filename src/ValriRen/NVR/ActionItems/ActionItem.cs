/*
 * Defines the base unit of work that can be configured, serialized and run on the thread pool.
 * Per-instance data lives in the State property bag, and serialized settings sit under its
 * "settings" key, which the generic dialog, SetSettings and GetSettings all share. DoAction stamps
 * the item's ID into the caller's bag and hands the bag to DoActionCallback, so DoActionCallback
 * must be assigned before DoAction runs. The runtime collaborators (callback, server settings
 * accessor, logger) are marked NonSerialized.
 */
using System;
using System.Windows;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML.Binary;
using System.Threading;
using System.Runtime.Serialization;
using ValriRen.NVR.ActionsEvents;
using ValriRen.NVR.Logging;
namespace ValriRen.NVR.ActionItems
{

    [DataContract]
    [System.Serializable]
    public class ActionItem
    {
        [NonSerialized]
        public Action<object> DoActionCallback = null;

        [NonSerialized]
        public IActionItemServerSettingsAccessor ServerSettingAccessor;

        [NonSerialized]
        public ILogMessaging ActionLogging;

        [DataMember]
        public BasicPropertyBag State { get { return _State; } set { _State = value; } }
        /// <summary>
        /// Starts as an empty bag. The setter can replace it with null, which the settings helpers
        /// check for.
        /// </summary>
        BasicPropertyBag _State = new BasicPropertyBag();

        /// <summary>
        /// id
        /// </summary>
        [DataMember]
        public string ID
        { get; set; }

        /// <summary>
        /// Has no DataMember, so data-contract serialization leaves Name out. The factories match
        /// items on it.
        /// </summary>
        public string Name
        { get; set; }

        [DataMember]
        public string Title
        { get; set; }

        [DataMember]
        public string Description
        { get; set; }

        [DataMember]
        public bool HasConfigutationDialog
        { get; set; }

        /// <summary>
        /// Each new item gets a fresh GUID ID and a logger that discards messages, so ActionLogging
        /// starts non-null.
        /// </summary>
        public ActionItem()
        {
            this.ID = Guid.NewGuid().ToString();
            this.ActionLogging = new ActionItemLoggingShim();
        }

        /// <summary>
        /// The state must be a BasicPropertyBag. Its "id" entry is overwritten with this item's ID
        /// before the callback is queued, and DoAction returns without waiting for the callback.
        /// </summary>
        public virtual void DoAction(object state)
        {
            ((BasicPropertyBag)state).Set("id", this.ID);
            if (string.IsNullOrEmpty(Title))
                Title = "Title Not Set";
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoActionCallback), state);
            
        }

        public virtual bool ShowConfigurationDialog(Window owner)
        {
            bool result = false;

            return result;
        }

        /// <summary>
        /// Round-trips T through State["settings"]. Existing bytes are deserialized; otherwise a
        /// default T is serialized and stored first, so the key exists even if the user cancels.
        /// The edited settings are written back only when the property grid dialog returns true,
        /// and that result is returned.
        /// </summary>
        protected bool ShowConfigurationDialog
            <T>(Window owner, ActionItem item)
            where T : ApplicationConfigurationObject, new()
        {
            bool result = false;
            string key = "settings";

            T data = new T();
            Serialize ser = new Serialize();

            if (item.State == null)
                item.State = new ValriRen.NVR.Utilities.BasicPropertyBag();

            byte[] data_byte = new byte[] { };

            data_byte = item.State.Get<byte[]>(key, new byte[] { });
            if (data_byte.Length != 0)
            {
                data = (T)ser.FromArray(data_byte);
            }
            else
            {
                item.State.Set(key, ser.ToArray(data));
            }

            WindowPropertyGrid win = new WindowPropertyGrid();
            win.ShowSearchBox = false;
            win.ApplicationSettings = data;
            win.Owner = owner;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // ShowDialog returns a nullable bool, and .Value reads it directly.
            result = win.ShowDialog().Value;
            if (result == true)
            {
                data_byte = ser.ToArray((T)win.ApplicationSettings);
                item.State.Set("settings", data_byte);

                result = true;
            }

            return result;
        }


        /// <summary>
        /// Does nothing when item.State is null. Otherwise it replaces the "settings" bytes with
        /// the serialized data.
        /// </summary>
        protected void SetSettings<T>(ActionItem item, T data) where T : ApplicationConfigurationObject, new()
        {
            var ser = new Serialize();
            if (item.State != null)
            {
                var data_Byte = ser.ToArray( data );
                item.State.Set("settings", data_Byte);
            }
        }

        /// <summary>
        /// Never returns null: a null State, a missing key or an empty byte array each give a
        /// freshly constructed T.
        /// </summary>
        protected T GetSettings<T>(ActionItem item) where T : ApplicationConfigurationObject, new()
        {
            string key = "settings";

            T data = new T();
            if (item.State != null && item.State.Exists(key))
            {
                var ser = new Serialize();
                var data_byte = item.State.Get<byte[]>(key, new byte[] { });
                if (data_byte.Length != 0)
                {
                    data = (T)ser.FromArray(data_byte);
                }
            }


            return data;
        }

        /// <summary>
        /// The base implementation does nothing; subclasses override it to react to deletion.
        /// </summary>
        public virtual void OnDelete()
        {

        }
    }
}
