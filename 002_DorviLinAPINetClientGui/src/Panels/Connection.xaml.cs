/*
 * Lets the user enter API connection parameters, keeps them in an XML section, and logs in on
 * background threads. BeginConnect applies the parameters to App.api under a lock, then starts
 * Connect and ConnectionMonitor. Connect sets LastKnown, logs in and stores Connected or
 * Disconnected under connStateLock, while ConnectionMonitor switches to Connecting only if no
 * result is stored yet. Each ConnState change redraws the panels through the dispatcher;
 * CancelConnect aborts both threads, and a 403 result while connected drops to Disconnected.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DorviLin.API.NetClient.Gui.Common;
using NLog;
using NLog.Config;
using System.Xml.Linq;
using System.Windows.Threading;

namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// Interaction logic for Connection.xaml
    /// </summary>    
    public partial class Connection: BasePanel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// LastKnown changes nothing on screen and reports no App state; it marks an attempt that
        /// has started but has no result yet.
        /// </summary>
        public enum ConnStateEnum
        {
            Connecting,
            Connected,
            Disconnected,
            LastKnown
        }
       
        /// <summary>
        /// True from BeginConnect until Connect's finally block; it blocks a second attempt and
        /// tells CancelConnect whether anything is running.
        /// </summary>
        public bool apiConnecting = false;
        /// <summary>
        /// Set by CancelConnect before aborting so that Connect's failure path skips the error
        /// dialog.
        /// </summary>
        public bool cancelPending = false;        

        private Thread connectionThread = null;
        private Thread connectionMonitorThread = null;
    
        private ConnStateEnum _connState = ConnStateEnum.Disconnected;
        /// <summary>
        /// Held while the connect thread sets its result and while the monitor thread checks and
        /// sets Connecting, so the monitor cannot overwrite Connected or Disconnected.
        /// </summary>
        private readonly object connStateLock = new object();

        /// <summary>
        /// The setter stores the value first, then updates the panels synchronously through
        /// Dispatcher.Invoke, so it can be called from the worker threads; Disconnected, Connecting
        /// and Connected each also report a matching App state.
        /// </summary>
        public ConnStateEnum ConnState
        {
            get { return _connState; }
            set
            {
                _connState = value;
                switch (value)
                {
                    case ConnStateEnum.Disconnected:
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            stackPanelDisconnected.Visibility = Visibility.Visible;
                            stackPanelConnecting.Visibility = Visibility.Collapsed;
                            stackPanelConnected.Visibility = Visibility.Collapsed;
                            buttonConnect.Visibility = Visibility.Visible;
                            buttonStop.Visibility = Visibility.Collapsed;
                        }));
                        App.ChangeState(App.AppState.Disconnected, "Disconnected");
                        break;
                    case ConnStateEnum.Connecting:
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            stackPanelDisconnected.Visibility = Visibility.Collapsed;
                            stackPanelConnecting.Visibility = Visibility.Visible;
                            stackPanelConnected.Visibility = Visibility.Collapsed;
                            buttonConnect.Visibility = Visibility.Collapsed;
                            buttonStop.Visibility = Visibility.Visible;
                        }));
                        App.ChangeState(App.AppState.Connecting, "Connecting...");
                        break;
                    case ConnStateEnum.Connected:
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            stackPanelDisconnected.Visibility = Visibility.Collapsed;
                            stackPanelConnecting.Visibility = Visibility.Collapsed;
                            stackPanelConnected.Visibility = Visibility.Visible;
                            buttonConnect.Visibility = Visibility.Visible;
                            buttonStop.Visibility = Visibility.Collapsed;
                        }));
                        App.ChangeState(App.AppState.Ready, "Succesfully connected");
                        break;
                    case ConnStateEnum.LastKnown:
                        break;
                    default:
                        // Nothing visible
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            stackPanelDisconnected.Visibility = Visibility.Collapsed;
                            stackPanelConnecting.Visibility = Visibility.Collapsed;
                            stackPanelConnected.Visibility = Visibility.Collapsed;
                            buttonConnect.Visibility = Visibility.Visible;
                            buttonStop.Visibility = Visibility.Collapsed;
                        }));
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribes to API command results, to notice a lost connection, and to app state
        /// changes, to cancel a running attempt on cleanup.
        /// </summary>
        public Connection()
        {
            InitializeComponent();

            // Register handlers
            App.api.CommandExecuted += new SynchronizedAPI.CommandExecutedDelegate(api_CommandExecuted);
            App.AppStateChanged += new App.AppStateChangedDelegate(App_AppStateChanged); 
        }

        /// <summary>
        /// Expects a connection element with apiurl, login, password, language and isdemo children;
        /// Element returns null for a missing one, so .Value then throws. Only the text "1" checks
        /// the demo box.
        /// </summary>
        public override void LoadState(XElement docRoot)
        {
            XElement xSection = docRoot.Element("connection");

            textBoxUrl.Text = xSection.Element("apiurl").Value;
            textBoxLogin.Text = xSection.Element("login").Value;
            // The password is stored encrypted for the current Windows user (see SaveState).
            passwordBox.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                Convert.FromBase64String(xSection.Element("password").Value), null, DataProtectionScope.CurrentUser));
            textBoxLanguage.Text = xSection.Element("language").Value;
            checkBoxDemo.IsChecked = xSection.Element("isdemo").Value == "1" ? true : false;          
        }

        /// <summary>
        /// Adds a fresh connection element on each call; LoadState reads the first connection
        /// element it finds.
        /// </summary>
        public override void SaveState(XElement docRoot)
        {
            XElement xSection = new XElement("connection");
            docRoot.Add(xSection);

            XElement xUrl = new XElement("apiurl");
            XElement xLogin = new XElement("login");
            XElement xPassword = new XElement("password");
            XElement xLanguage = new XElement("language");
            XElement xIsDemo = new XElement("isdemo");

            xUrl.Value = textBoxUrl.Text;
            xLogin.Value = textBoxLogin.Text;
            // CurrentUser scope ties the stored bytes to this Windows account; Base64 lets the
            // encrypted bytes sit in XML text.
            xPassword.Value = Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(passwordBox.Password), null, DataProtectionScope.CurrentUser));
            xLanguage.Value = textBoxLanguage.Text;
            xIsDemo.Value = checkBoxDemo.IsChecked == true ? "1" : "0"; 

            xSection.Add(xUrl,
                         xLogin,
                         xPassword,
                         xLanguage,
                         xIsDemo);
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            this.BeginConnect();
        }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            this.CancelConnect();
        }

        /// <summary>
        /// Cleanup while an attempt is running cancels it, aborting the worker threads.
        /// </summary>
        private void App_AppStateChanged(App.AppState oldState, App.AppState newState, string message)
        {
            if (newState == App.AppState.Cleanup && this.apiConnecting)
            {
                this.CancelConnect();
            }
        }

        /// <summary>
        /// Returns at once if an attempt is already running. cancelPending is cleared so a cancel
        /// from an earlier attempt cannot hide this attempt's error.
        /// </summary>
        public void BeginConnect()
        {
            if (this.apiConnecting)
                return;

            this.apiConnecting = true;
            this.cancelPending = false;          
           
            // App.api is locked while Reset applies the new parameters.
            lock (App.api)
            {
                // Set connection parameters
                App.api.Reset(
                    textBoxLogin.Text,
                    passwordBox.Password,
                    (bool) checkBoxDemo.IsChecked,
                    textBoxUrl.Text,
                    textBoxLanguage.Text);
            }

            // Spin background thread
            this.connectionThread = new Thread(this.Connect);
            this.connectionMonitorThread = new Thread(this.ConnectionMonitor);
                       
            this.connectionThread.Start();
            this.connectionMonitorThread.Start();            
        }

        /// <summary>
        /// Does nothing when no attempt is running. cancelPending is set first so that, when the
        /// abort lands inside Connect's try, its catch sets Disconnected without showing the error
        /// and its finally clears apiConnecting.
        /// </summary>
        public void CancelConnect()
        {
            if (this.apiConnecting == false)
                return;
            
            this.cancelPending = true;

            if (this.connectionMonitorThread != null && this.connectionMonitorThread.IsAlive)
                this.connectionMonitorThread.Abort();         

            if (this.connectionThread != null && this.connectionThread.IsAlive)
                this.connectionThread.Abort();           
        }

        /// <summary>
        /// Runs on connectionThread. Login blocks until it succeeds or throws; the API's culture is
        /// copied to the app before the state becomes Connected. Any exception, including the
        /// ThreadAbortException from CancelConnect, takes the catch path.
        /// </summary>
        public void Connect()
        {
            // Synchronize connection button states
            this.ConnState = ConnStateEnum.LastKnown;

            bool connected = false;
            CommandResult cmdResult = null;

            try
            {
                // Establish connection
                App.api.Login(out cmdResult, true);
                App.CultureInfo = App.api.CultureInfo;
                // Held so ConnectionMonitor cannot replace this result with Connecting.
                lock (this.connStateLock)
                    this.ConnState = ConnStateEnum.Connected;
                connected = true;
            }
            catch
            {
                lock (this.connStateLock)
                    this.ConnState = ConnStateEnum.Disconnected;

                // The error is shown only for failures the user did not cancel, and is marshalled
                // to the UI thread because this runs on the worker.
                if (cancelPending == false)
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            App.ShowError("Failed to establish connection with specified URL, login and password. " +
                                "Please check these connection parameters in the Connection panel (menu Window/Connection) " +
                                "or contact the service provider.");                            
                        }));
            }
            finally
            {
                // End
                this.apiConnecting = false;
                // Raised only after a successful login and after apiConnecting is cleared, still
                // on the worker thread; the credit panel's handler marshals its own UI updates.
                if (connected)
                    App.FireConnectedEvent(App.api.ApiUrl, App.api.UserLogin, App.api.IsDemo, App.api.CultureInfo);                
            }
        }

        /// <summary>
        /// Runs on connectionMonitorThread: under connStateLock it moves LastKnown to Connecting,
        /// showing the connecting panel and Stop button, and leaves a stored Connected or
        /// Disconnected alone. Exceptions, including an abort, are swallowed.
        /// </summary>
        public void ConnectionMonitor()
        {
            try
            {
                // Synchronize connection button states
                lock (this.connStateLock)
                    if (this.ConnState == ConnStateEnum.LastKnown)
                        this.ConnState = ConnStateEnum.Connecting;
            }
            catch                
            {                
            }
        }

        /// <summary>
        /// A 403 code while Connected is taken as a lost session and switches to Disconnected,
        /// which also reports the App state; other codes and states are ignored.
        /// </summary>
        void api_CommandExecuted(CommandResult cmd)
        {
            // Check for connection lost
            if (cmd.Code == 403 && this.ConnState == ConnStateEnum.Connected)
            {
                this.ConnState = ConnStateEnum.Disconnected;
            }
        }           
    }
}
