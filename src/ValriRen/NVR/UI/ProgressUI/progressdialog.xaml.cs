/*
 * Shows a modal progress dialog that runs a caller-supplied callback on a BackgroundWorker while a
 * counter-rotating circles animation spins. The caller assigns DialogArgs after construction and
 * before showing; the Loaded handler then sizes the window, builds the animation and starts the
 * worker. The callback receives the caller's state and ProcessUIinfo, through which it posts
 * status text to the bottom label and learns whether cancellation was requested. When the worker
 * finishes, the completion handler picks success, cancelled or failure UI. It then either closes
 * at once through DialogResult or turns the single button into Close, whose Tag carries the result
 * returned on the next click.
 */
namespace ValriRen.NVR.UI.ProgressUI
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for progressdialog.xaml
    /// </summary>
    public partial class SelectionMenu : Window
    {
        /// <summary>
        /// Set only by the Cancel click; it makes a finished run count as cancelled even if the
        /// callback returned true.
        /// </summary>
        private bool _usercancelled;
        private ProgressDialogInitArgs _DialogArgs;
        private ProgressCallbackDelegate _callback;
        private object _state;
        private CounterRotatingCircles CircularProgress1;
        // Must match the button's XAML content.
        private const string BUTTON_TEXT_CANCEL = "Cancel";
        /// <summary>
        /// Close is set only in code; buttonCancel_Click compares the button content with both
        /// constants to choose between cancelling the work and closing with the stored result.
        /// </summary>
        private const string BUTTON_TEXT_CLOSE = "Close";

        public BackgroundWorker BWorker { get; set; }

        // Property to get, set the ProgressDialogInitArgs.
        public ProgressDialogInitArgs DialogArgs
        {
            get { return this._DialogArgs; }
            // Copies the callback and state and applies owner, startup location, messages and
            // cancel-button state at once; value must not be null, and it must be assigned before
            // the window is shown for the startup location to apply.
            set
            {
                this._DialogArgs = value;
                this._callback = _DialogArgs.Callback;
                this._state = _DialogArgs.State;
                this.Owner = _DialogArgs.Owner;
                this.WindowStartupLocation = _DialogArgs.StartupLocation;
                this.labelTop.Content = _DialogArgs.TopMessage;
                this.labelBottom.Content = _DialogArgs.BottomMessage;
                this.buttonCancel.IsEnabled = _DialogArgs.SupportsCancellation;
            }
        }

        public SelectionMenu()
		{
            this._usercancelled = false;
            this._DialogArgs = new ProgressDialogInitArgs();
			this.InitializeComponent();
            // Cancel stays disabled until DialogArgs enables it through SupportsCancellation.
            this.buttonCancel.IsEnabled = false;
            this.buttonCancel.Click += new RoutedEventHandler(this.buttonCancel_Click);
            Loaded                  += new RoutedEventHandler(WindowProgress_Loaded);
		}

        private void WindowProgress_Loaded(object sender, RoutedEventArgs e)
        {
            // do other Init stuff.
            this.Height = _DialogArgs.WindowSize.Height;
            this.Width = _DialogArgs.WindowSize.Width;
            CounterRotatingCircles.CounterRotatingCirclesParams counterRotatingCirclesParams =
                new CounterRotatingCircles.CounterRotatingCirclesParams(canvasProgressImage, new Point(30, 30));
            counterRotatingCirclesParams.Opacity = 0.7;
            counterRotatingCirclesParams.Scale = 0.3;
            this.CircularProgress1 = new CounterRotatingCircles(counterRotatingCirclesParams);
            // A new worker is created and started on load, so DialogArgs and its Callback must be
            // set before the window is shown.
            this.BWorker = new BackgroundWorker();
            // Cancellation support follows the same flag that enables the Cancel button.
            BWorker.WorkerSupportsCancellation = DialogArgs.SupportsCancellation;
            BWorker.DoWork += new DoWorkEventHandler(BWorker_DoWork);
            BWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BWorker_RunWorkerCompleted);
            BWorker.RunWorkerAsync();
        }

        private void BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The callback's bool result decides success, but a user cancel overrides it, so a
            // callback that still returns true after Cancel is reported as cancelled.
            bool _success = (bool)e.Result;

            if (_usercancelled) _success = false;

            if (_success)
            {
                CircularProgress1.ChangeColour(System.Windows.Media.Brushes.ForestGreen);
                CircularProgress1.ChangeOpacity(1);
                CircularProgress1.Stop();
                this.labelBottom.Content = _DialogArgs.SuccessMessage;

                // With DisplaySuccessMessage false the dialog closes at once with true; otherwise
                // the success message stays visible and the button becomes Close, returning true
                // through its Tag.
                if (!_DialogArgs.DisplaySuccessMessage)
                {
                    this.DialogResult = _success;
                }
                else
                {
                    this.buttonCancel.Content   = BUTTON_TEXT_CLOSE;
                    this.buttonCancel.IsEnabled = true;
                    this.buttonCancel.Tag       = _success;
                }
            }
            else
            {
                if (_usercancelled)
                {
                    // A non-empty cancellation message replaces the failure message on the top
                    // label.
                    this._DisplayErrorUI(this._DialogArgs.CancellationMessage);
                    if (!_DialogArgs.DisplayCancellationMessage)
                    {
                        this.DialogResult = false;
                    }
                    else
                    {
                        this.buttonCancel.IsEnabled = true;
                        this.buttonCancel.Tag       = _success;
                    }
                }
                else
                {
                    this._DisplayErrorUI();

                    if (!_DialogArgs.DisplayFailureMessage)
                    {
                        this.DialogResult = false;
                    }
                    else
                    {
                        this.buttonCancel.IsEnabled = true;
                        this.buttonCancel.Tag       = _success;
                    }
                }
            }
        }

        private void BWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the callback's return value becomes e.Result, which the
            // completion handler casts to bool, so the callback must produce a bool.
            e.Result = this._callback(_DialogArgs.State, new ProgressUIUpdateCallbackDelegate(ProcessUIinfo));
        }

        /// <summary>
        /// Called by the callback on the worker thread; null or empty messages leave the label
        /// unchanged, and the return value tells the callback whether Cancel was pressed so it can
        /// stop early.
        /// </summary>
        private bool ProcessUIinfo(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                _UpdateStatusMessage(message);
            }
            return BWorker.CancellationPending;
        }

        private delegate void _UpdateStatusMessageDelegate(string message);

        private void _UpdateStatusMessage(string message)
        {
            // Calls from the worker thread are posted to the UI thread with BeginInvoke, which
            // returns without waiting, so the callback is not held up by the label update.
            if(!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new _UpdateStatusMessageDelegate(this._UpdateStatusMessage), message);
            }
            else
            {
                this.labelBottom.Content = message;
                this.labelBottom.UpdateLayout();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // While the content reads Cancel, a click requests cancellation and disables the
            // button against repeat clicks; once it reads Close, a click closes the dialog with
            // the result stored in Tag.
            if ((string)this.buttonCancel.Content == BUTTON_TEXT_CANCEL)
            {
                this._usercancelled         = true;
                this.buttonCancel.IsEnabled = false;
                BWorker.CancelAsync();
            }
            else if((string)this.buttonCancel.Content == BUTTON_TEXT_CLOSE)
            {
                this.DialogResult = (bool)this.buttonCancel.Tag;
            }
        }

        public void SetTopMessage(string message)
        {
            this.labelTop.Content = message;
        }

        public void SetBottomMessage(string message)
        {
            this.labelBottom.Content = message;
        }

        private void _DisplayErrorUI()
        {
            _DisplayErrorUI(string.Empty);
        }

        private void _DisplayErrorUI(string message)
        {
            CircularProgress1.ChangeColour(System.Windows.Media.Brushes.Red);
            CircularProgress1.ChangeOpacity(1);
            CircularProgress1.Stop();
            // The top label shows FailureMessage unless a non-empty message overrides it, and the
            // button then becomes an enabled Close.
            this.labelTop.Content = this._DialogArgs.FailureMessage;
            if (!string.IsNullOrEmpty(message))
            {
                this.labelTop.Content = message;
            }
            this.buttonCancel.Content   = BUTTON_TEXT_CLOSE;
            this.buttonCancel.IsEnabled = true;
        }
    }
}
