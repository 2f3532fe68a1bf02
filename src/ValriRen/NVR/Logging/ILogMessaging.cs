using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace ValriRen.NVR.Logging
{
    /// <summary>
    /// Both UIMessage overloads and both Message overloads are separated only by their parameter
    /// lists. In the Message pair, category, section and message are all strings, so arguments
    /// passed in the wrong order still compile and end up in the wrong field. The four-argument
    /// form puts category before section. UIMessage(int, string) routes to one device's panel,
    /// while UIMessage(string) targets the general message panel. CancelRequest returns a bool
    /// rather than void, so callers can see the result of the halt request.
    /// </summary>
    public interface ILogMessaging
    {
        /// <summary>
        /// For general UI Messages - Information, display a message to the operator using the Mesage Panel in 
        /// the UI.  This method is provided as a generic UI message interface since Message may throw an 
        /// exception.  Any thread can make this call, the UI handles the dispatch to the UI thread.
        /// </summary>
        void UIMessage(string message);

        /// <summary>
        /// Message the UI that is specific for a cart, the section of the bottom panel that is specific for
        /// one cart.  Currently each cart message panel shows up to three UI messages.  The UI messages
        /// shift to the next line and the last UI Message scrolls away.  As messages come it from anywhere
        /// it is routed to the next spot on the messaging panel.
        /// </summary>
        void UIMessage(int deviceid, string message);

        /// <summary>
        /// This method is the standard way of logging messages.
        /// 1) Debug messages for the Debug Log
        /// 2) Warning Messages that result in Flyover messages, and Messages in the Latest Events in the LogPanel
        /// 3) Error messages that result in a Message Dialog window to be inactively overlay (must be stopped using
        ///    'Clear All Dialogs' (Menu->Version->Clear All Dialogs)
        ///    
        /// 1 and 3 only get written to the Debug Log unless the Log Reader retrieves messages from the last time
        /// perid of time if the use has the debugging DEBUG Checkbox checked.  The Log Reader does not retrieve
        /// information stored in the locally cached file structure at every scan cycle because it is so large that
        /// it would require ditaching from the main repsonsibility of the CPU.  If the LogPanel is set to the time
        /// period between Today then it will retrieval the @ldebug table as well, because it is so small.  If it
        /// is other than Today, it will retrieve the @ldebug messages from the cahced file structure or from
        /// files still open and writting to.
        /// 
        /// The @lerror, @lwarning and @linformation messages are always written to the Database and are always
        /// retrieved at the repeated scan intervals.
        /// </summary>
        void Message(LoggingBase.LogActivityType activity_type, string section, string message);

        /// <summary>
        /// This method is a polymorphic version of the previously documented Message() method.
        /// This version takes a category field that is more granular that section.  It allows searches
        /// to be more finely executed to produce search results that are grouped only by category.
        /// </summary>
        void Message(LoggingBase.LogActivityType activity_type, string category, string section, string message);

        /// <summary>
        /// Called when something want to halt the check messages cycle.
        /// </summary>
        bool CancelRequest();
    }
}
