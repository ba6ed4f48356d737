/*
 * Serves as the application-wide static hub of this WPF client. It holds the display culture with
 * its date formatting helpers, one shared API object, the current application state and cached TLD
 * and webhosting lists. Static events let windows notify each other about connection, orders,
 * credit, selections and state changes. Each Fire method, the ChangeState method and the list
 * setters call their event's subscribers synchronously on the calling thread. Error and
 * confirmation dialogs are shown modally, and error dialogs are dispatched to the UI thread.
 */
using System;
using System.Windows;
using DorviLin.API.NetClient.Gui.Properties;
using DorviLin.API.NetClient.Gui.Common;
using System.Windows.Threading;
using NLog;
using System.Globalization;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Format string for durations in seconds: at most three decimals, with trailing zeros
        /// dropped, so 1.5 gives "1.5", 2.0 gives "2" and 0.12345 gives "0.123". The decimal
        /// separator follows whichever culture is passed when formatting.
        /// </summary>
        public const string SECONDS_DURATION_FORMAT = "0.###";
        public const string DEFAULT_TLD_NAME = "cz";

        /// <summary>
        /// Initialised from the locale name in the user settings when the class is first used.
        /// </summary>
        private static CultureInfo _cultureInfo = new CultureInfo(Settings.Default.DefaultDateTimeLocale);

        public static CultureInfo CultureInfo
        {
            get { return _cultureInfo;}
            // Assigning null restores the culture named in the settings, so the getter never
            // returns null after a reset.
            internal set
            {
                if (value == null)
                {
                    _cultureInfo = new CultureInfo(Settings.Default.DefaultDateTimeLocale);
                }
                else
                {
                    _cultureInfo = value;
                }
            }
        }

        public static String GetOnlyDate(DateTime dateTime)
        {
            return dateTime.ToString("d", CultureInfo);
        }

        public static String GetFullDateTime(DateTime dateTime)
        {
            // Joins the short date pattern "d" and the long time pattern "T" with a single space,
            // both taken from the current App culture.
            return dateTime.ToString("d", CultureInfo) + " " + dateTime.ToString("T", CultureInfo);
        }

        #region Connection notify

        /// <summary>
        /// The one API instance shared by all windows. Its IsDemo flag decides how the order
        /// confirmation dialogs behave below.
        /// </summary>
        public static SynchronizedAPI api = new SynchronizedAPI();

        public delegate void ConnectedDelegate(string apiUrl, string login, bool isDemo, CultureInfo cultureInfo);
        public static event ConnectedDelegate Connected;

        /// <summary>
        /// Called after a login succeeds, so that subscribers receive the endpoint, login, demo
        /// flag and culture together.
        /// </summary>
        public static void FireConnectedEvent(String apiUrl, String login, bool isDemo, CultureInfo cultureInfo)
        {
            ConnectedDelegate cb = Connected;
            cb(apiUrl, login, isDemo, cultureInfo);
        }

        #endregion

        #region Error notify


        public static void ShowError(String message)
        {
            App.ShowError(message, null, null);
        }

        /// <param name="message">Chybova message</param>
        /// <param name="exception">exception</param>
        public static void ShowError(String message, Exception exception)
        {
            App.ShowError(message, null, exception);
        }

        /// <summary>
        /// Zahlasi chybu pri zpracovani prikazu
        /// </summary>
        /// <param name="cmdResult">Vysledek prikazu</param>
        /// <param name="exception">Exception</param>
        public static void ShowError(CommandResult cmdResult, Exception exception)
        {
            // A 403 result is shown only in the Ready state; in every other state this overload
            // drops it without a dialog. A command that timed out waiting for another has no
            // result.
            if (State == AppState.Ready || cmdResult == null || cmdResult.Code != 403)
            {
                // Passes a null message, so the text comes from cmdResult or from the generic
                // fallback.
                App.ShowError(null, cmdResult, exception);
            }
        }

        /// <param name="message">Chybova message, pokud = null pak je plneno z cmdResult</param>
        /// <param name="cmdResult"></param>
        /// <param name="exception"></param>
        public static void ShowError(String message, CommandResult cmdResult, Exception exception)
        {
            // When the ErrorMessageBoxes setting is off, all error reporting through these
            // overloads is silent.
            if (Settings.Default.ErrorMessageBoxes)
            {
                // An explicit message takes precedence. A blank one is replaced by the command
                // result's message, or by a generic text when there is no result.
                if (String.IsNullOrWhiteSpace(message)) {
                    if (cmdResult == null)
                    {
                        message = "General error occured";
                    }
                    else
                    {
                        message = cmdResult.Message;
                    }
                }

                // Dispatcher.Invoke runs the window on the UI thread and blocks the caller until
                // the modal dialog closes. This lets worker threads report errors too.
                Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    Window errorWindow = null;
                    // A plain message with neither an exception nor a result gets the simple
                    // window. Anything with diagnostics gets the window that has a details area.
                    if (exception == null && cmdResult == null)
                    {
                        errorWindow = new SimpleErrorWindow()
                        {
                            Message = message
                        };
                    }
                    else
                    {
                        // The newline is added only when a result exists, because the conditional
                        // binds to the whole concatenation. With only an exception, Details is
                        // just the exception text. With both, it is the result text, a newline,
                        // then the exception text.
                        var m = cmdResult == null ? String.Empty : cmdResult.ToString() +
                            Environment.NewLine;
                        if (exception != null)
                        {
                            m = m + exception.ToString();
                        }

                        errorWindow = new ComplexErrorWindow()
                        {
                            Message = message,
                            Details = m
                        };
                    }

                    errorWindow.ShowDialog();
                }));
            }
        }

        #endregion

        #region Confirm dialogs

        public static void DemoWarning()
        {
            if (api.IsDemo)
            {
                MessageBox("Warning: In demo mode there will be created no order");
            }
        }

        /// <summary>
        /// Returns whether order creation should proceed. In demo mode the user sees a warning and
        /// the answer is always true. Otherwise the ConfirmOrder setting decides between asking the
        /// user and proceeding silently.
        /// </summary>
        public static bool UserConfirmOrder()
        {
            if (api.IsDemo)
            {
                DemoWarning();
                return true;
            }
            else
            {

                if (Settings.Default.ConfirmOrder)
                {
                    return ConfirmBox("Do you really want to create the order ?");
                }
                else
                {
                    return true;
                }
            }
        }

        public static bool ConfirmBox(string message)
        {
            var d = new ConfirmWindow() { Message = message };
            d.ShowDialog();
            // Read after ShowDialog returns, so it reflects how the user closed the window.
            return d.Confirmed;
        }
        
        public static void MessageBox(string message)
        {
            var d = new MessageWindow() { Message = message };
            d.ShowDialog();
        }

        #endregion

        #region Orders notify

        public delegate void OrdersChangedDelegate();
        public static event OrdersChangedDelegate OrdersChanged;

        /// <summary>
        /// Subscribers are expected to reload their order lists. The event carries no data.
        /// </summary>
        public static void FireOrdersChanged()
        {
            OrdersChangedDelegate cb = OrdersChanged;
            cb();
        }
        #endregion

        #region Credit notify

        public delegate void CreditMayChangedDelegate();
        public static event CreditMayChangedDelegate CreditMayChanged;

        /// <summary>
        /// Signals only that the credit might have changed. Listeners fetch it again, and the
        /// actual values arrive through CreditRetrieved.
        /// </summary>
        public static void FireCreditMayChanged()
        {
            CreditMayChangedDelegate cb = CreditMayChanged;
            cb();
        }

        /// <summary>
        /// The three amounts are passed as given by the caller. No relationship between them is
        /// checked here.
        /// </summary>
        public delegate void CreditRetrievedDelegate(decimal total, decimal reserved, decimal available);
        public static event CreditRetrievedDelegate CreditRetrieved;

        public static void FireCreditRetrieved(decimal total, decimal reserved, decimal available)
        {
            CreditRetrievedDelegate cb = CreditRetrieved;
            cb(total, reserved, available);
        }
        #endregion

        #region Tld notify

        private static string[] tldList = new string[0];
        public static string[] TldList
        {
            get
            {
                lock (tldList)
                {
                    return tldList;
                }
            }
            set
            {
                lock (tldList)
                {
                    // Stores the new array and then notifies the TldListLoaded subscribers with
                    // it. Both steps happen inside the lock, so the handlers finish before the
                    // setter returns.
                    tldList = value;
                    TldListLoadedDelegate cb = TldListLoaded;
                    cb(value);
                }
            }
        }

        public delegate void TldListLoadedDelegate(string[] tldList);
        public static event TldListLoadedDelegate TldListLoaded;

        public delegate void SelectedTldChangedDelegate(string newTldName);
        public static event SelectedTldChangedDelegate SelectedTldChanged;

        public static void FireSelectedTldChanged(string newTldName)
        {
            SelectedTldChangedDelegate cb = SelectedTldChanged;

            cb(newTldName);
        }
        #endregion

        #region Application states

        /// <summary>
        /// Lifecycle states of the client. The current state controls, for example, whether a 403
        /// command result is shown to the user.
        /// </summary>
        public enum AppState
        {
            Startup,
            Disconnected,
            Connecting,
            Ready,
            Cleanup
        };

        private static AppState _appState = AppState.Startup;

        public delegate void AppStateChangedDelegate(AppState oldState, AppState newState, string message);

        public static event AppStateChangedDelegate AppStateChanged;

        public static AppState State
        {
            get { return _appState; }
        }

        /// <summary>
        /// Records the previous state before overwriting it, so that subscribers receive both the
        /// old and new state along with the message.
        /// </summary>
        public static void ChangeState(AppState newState, string message)
        {
            AppState oldState = _appState;
            _appState = newState;

            AppStateChangedDelegate cb = AppStateChanged;

            cb(oldState, newState, message);
        }
        #endregion

        #region Webhosting notify

        private static Webhosting[] webhostingList = new Webhosting[0];

        public static Webhosting[] WebhostingList
        {
            get
            {
                lock (webhostingList)
                {
                    return webhostingList;
                }
            }
            set
            {
                lock (webhostingList)
                {
                    // Works like the TldList setter: it replaces the cached array and notifies
                    // WebhostingListLoaded subscribers inside the lock.
                    webhostingList = value;
                    WebhostingListLoadedDelegate cb = WebhostingListLoaded;
                    cb(value);
                }
            }
        }

        public delegate void WebhostingListLoadedDelegate(Webhosting[] webhostingList);
        public static event WebhostingListLoadedDelegate WebhostingListLoaded;

        public delegate void SelectedWebhostingChangedDelegate(string newDomain);
        public static event SelectedWebhostingChangedDelegate SelectedWebhostingChanged;

        /// <summary>
        /// Carries the selected webhosting's domain string to subscribers.
        /// </summary>
        public static void FireSelectedWebhostingChanged(string newDomain)
        {
            SelectedWebhostingChangedDelegate cb = SelectedWebhostingChanged;

            cb(newDomain);
        }
        #endregion
    }
}
