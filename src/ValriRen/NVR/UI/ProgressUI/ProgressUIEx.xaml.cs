/*
 * Runs a caller-supplied callback with progress-dialog settings and reports a boolean result. With
 * no owner window, ShowDialog runs the callback on a new thread and blocks the calling thread on
 * an AutoResetEvent until the callback finishes. With an owner, it hands the settings to a
 * SelectionMenu window shown modally and returns that window's dialog result. The other overloads
 * only build or complete a ProgressDialogInitArgs before delegating.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ProgressUI
{
    public class ProgressDialogInitArgs
    {
        public object State { get; set; }
        public ProgressCallbackDelegate Callback { get; set; }
        public Window Owner { get; set; }
        public WindowStartupLocation StartupLocation { get; set; }
        public Size WindowSize { get; set; }
        public String TopMessage { get; set; }
        public String BottomMessage { get; set; }
        public String FailureMessage { get; set; }
        public String SuccessMessage { get; set; }
        public String CancellationMessage { get; set; }
        public bool SupportsCancellation { get; set; }
        public bool DisplayFailureMessage { get; set; }
        public bool DisplayCancellationMessage { get; set; }
        public bool DisplaySuccessMessage { get; set; }
        /// <summary>
        /// Created by ShowDialog for the windowless path and signalled by the worker thread once
        /// the callback returns.
        /// </summary>
        public System.Threading.AutoResetEvent AutoReset { get; set; }

        /// <summary>
        /// Defaults: centred on the owner, 280 by 340, with failure and cancellation messages shown
        /// and the success message hidden.
        /// </summary>
        public ProgressDialogInitArgs()
        {
            StartupLocation = WindowStartupLocation.CenterOwner;
            TopMessage = string.Empty;
            BottomMessage = string.Empty;
            FailureMessage = "Action Failed.";
            CancellationMessage = "Action Cancelled.";
            SuccessMessage = "Action Successful";
            SupportsCancellation = false;
            WindowSize = new Size(280, 340);
            DisplayCancellationMessage = true;
            DisplayFailureMessage = true;
            DisplaySuccessMessage = false;
        }
    }

    public class AsyncProgressDialog
    {
        public static bool ShowDialog(ProgressDialogInitArgs args)
        {
            bool b = false;
            if (args.Owner == null)
            {
                args.AutoReset = new System.Threading.AutoResetEvent(false);

                System.Threading.Thread th = new System.Threading.Thread(_cb_no_window);
                th.Start(args);
                // The worker thread stores the callback's result in SupportsCancellation before
                // setting the event, so after WaitOne that property holds the result rather than
                // the caller's setting.
                args.AutoReset.WaitOne();
                b = args.SupportsCancellation;
            }
            else
            {
                var obj = new SelectionMenu();
                obj.DialogArgs = args;
                // Value reads the nullable dialog result, which must be true or false here.
                b = obj.ShowDialog().Value;
            }

            return b;
        }

        public static void Show(ProgressDialogInitArgs args)
        {


        }

        static void _cb_no_window(object state)
        {
            var args = (ProgressDialogInitArgs)state;
            // The callback receives the state object and _test, and its return value is cast to
            // bool.
            args.SupportsCancellation = (bool)args.Callback(args.State, _test);

            args.AutoReset.Set();
        }
        /// <summary>
        /// Message handler handed to the callback; whatever the message, it answers false.
        /// </summary>
        static bool _test(string message)
        {
            bool continue_process = false;


            return continue_process;

        }

        public static bool ShowDialog(System.Windows.Window owner, ProgressCallbackDelegate cb, object state)
        {
            ProgressDialogInitArgs args = new ProgressDialogInitArgs();
            args.Owner = owner;
            args.Callback = cb.Invoke;
            args.State = state;
            bool ret = ShowDialog(args);
            return ret;
        }

        public static bool ShowDialog(System.Windows.Window owner, ProgressCallbackDelegate cb, ProgressDialogInitArgs args, object state)
        {
            // Values already present in args win; the parameters only fill those left null.
            if (args.Owner == null) args.Owner = owner;
            if (args.Callback == null) args.Callback = cb.Invoke;
            if (args.State == null) args.State = state;

            bool ret = ShowDialog(args);
            return ret;
        }

        public static bool ShowDialog(System.Windows.Window owner, ProgressCallbackDelegate cb, object state, string top_message, string bottom_message)
        {
            ProgressDialogInitArgs args = new ProgressDialogInitArgs();
            args.Owner = owner;
            args.Callback = cb.Invoke;
            args.State = state;
            args.TopMessage = top_message;
            args.BottomMessage = bottom_message;
            bool ret = ShowDialog(args);
            return ret;
        }


    }
}
