/*
 * Implements ILogMessaging with methods that do nothing, giving ActionItem a default logger that
 * accepts calls without producing output.
 */
namespace ValriRen.NVR.ActionItems
{
    public class ActionItemLoggingShim : ValriRen.NVR.Logging.ILogMessaging
    {
        public void UIMessage(string message)
        {

        }

        public void UIMessage(int deviceid, string message)
        {

        }

        public void Message(LoggingBase.LogActivityType activity_type, string section, string message)
        {

        }

        public void Message(LoggingBase.LogActivityType activity_type, string category, string section, string message)
        {

        }

        /// <summary>
        /// Always reports that no cancellation was requested.
        /// </summary>
        public bool CancelRequest()
        {
            bool cancel = false;
            return cancel;
        }
    }
}
