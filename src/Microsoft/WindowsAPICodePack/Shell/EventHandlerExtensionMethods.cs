/*
 * Extension methods that invoke an event delegate only when it has subscribers, passing
 * EventArgs.Empty when the caller gives no arguments. The EventHandler<EventArgs> overload
 * forwards to the generic one.
 */
namespace Microsoft.WindowsAPICodePack.Shell
{
    using System;

    public static class EventHandlerExtensionMethods
    {
        /// <summary>
        /// This can be called on a null event field, because an extension call passes the null
        /// delegate in as an argument instead of dereferencing it.
        /// </summary>
        public static void SafeRaise(this EventHandler eventHandler, object sender)
        {
            if (eventHandler != null)
                eventHandler(sender, System.EventArgs.Empty);
        }

        public static void SafeRaise<T>(this EventHandler<T> eventHandler,
                                        object sender, T args)
            where T : System.EventArgs
        {
            if (eventHandler != null)
                eventHandler(sender, args);
        }

        // Used by event handlers of type EventHandler<EventArgs>
        public static void SafeRaise(this EventHandler<EventArgs> eventHandler,
                                     object sender)
        {
            eventHandler.SafeRaise(sender, System.EventArgs.Empty);
        }
    }
}
