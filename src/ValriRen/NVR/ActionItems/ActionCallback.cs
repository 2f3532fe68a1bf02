/*
 * Provides a base for callbacks that run with a BasicPropertyBag state. The helpers read the
 * "action", "source" and "settings" entries from that bag, matching the keys that
 * EventItem.DoAction and the settings helpers write. A busy flag lets a subclass keep one run of
 * its callback body at a time per instance: CanEnterCallback claims the flag, and
 * BeforeExitCallback must be called afterwards to release it.
 */
using ValriRen.NVR.Utilities;
using System.Threading;
namespace ValriRen.NVR.ActionItems
{
    public abstract class ActionCallback
    {
        /// <summary>
        /// 0 when free and 1 while a callback body holds it. CanEnterCallback sets it atomically,
        /// and BeforeExitCallback resets it.
        /// </summary>
        private int _is_busy = 0;

        public string Name
        { get; set; }
       

        /// <summary>
        /// Receives the raw state object; the helpers below read it as a BasicPropertyBag.
        /// </summary>
        public abstract void ActionCB(object state);


        protected ActionItem GetEventAction(object state)
        {
            var item = GetState(state).Get<ActionItem>("action", null);
            return item;
        }

        protected ActionItem GetSourceAction(object state)
        {
            var item = GetState(state).Get<ActionItem>("source", null);
            return item;
        }

        /// <summary>
        /// A null state yields a new empty bag, so the Get calls fall back to their defaults. A
        /// non-null state that is not a BasicPropertyBag makes the cast throw.
        /// </summary>
        protected BasicPropertyBag GetState(object state)
        {
            var p = new BasicPropertyBag();
            if (state != null)
                p = (BasicPropertyBag)state;
            return p;
        }

        /// <summary>
        /// Returns default(T), which is null for classes, when the bag has no "settings" bytes or
        /// an empty array. Otherwise it deserializes the bytes and casts the result to T.
        /// </summary>
        protected T GetSettings<T>(object state)
        {
            T sconfig = default(T);

            byte[] setting = GetState(state).Get<byte[]>("settings", new byte[] { });
            if (setting.Length != 0)
            {
                var ser = new ValriRen.Utilities.XML.Binary.Serialize();
                sconfig = (T)ser.FromArray(setting);
                
            }

            return sconfig;
        }

        /// <summary>
        /// Example: two threads call this while the flag is 0. Only the one whose CompareExchange
        /// swaps 0 to 1 gets true. The other gets false until BeforeExitCallback sets the flag back
        /// to 0.
        /// </summary>
        protected bool CanEnterCallback()
        {
            return Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0;
        }

        protected void BeforeExitCallback()
        {
            _is_busy = 0;
        }

        /// <summary>
        /// Needs a "source" ActionItem in the state, as EventItem.DoAction sets. The message joins
        /// the callback Name and the source Title with a comma.
        /// </summary>
        protected void LogActionStarted(object state)
        {
            GetSourceAction(state).ActionLogging.Message(LoggingBase.LogActivityType.Application, "Action Started", this.Name + ", " + GetSourceAction(state).Title);
        }

        protected void LogEventTripped(object state)
        {
            GetSourceAction(state).ActionLogging.Message(LoggingBase.LogActivityType.Application, "Event Tripped", this.Name + ", " + GetSourceAction(state).Title);
        }
    }
}
