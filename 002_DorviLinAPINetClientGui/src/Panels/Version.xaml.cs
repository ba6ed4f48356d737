/*
 * Fills the version panel each time the app reports a connection. It asks App.api for version data
 * and shows the version, TLDs, commands and languages, one entry per line. It lists the return
 * codes with their messages in ReturnValues and then stores the TLDs in App.TldList. Mouse-wheel
 * turns over the return-code list are forwarded to the surrounding scroll viewer.
 */
using DorviLin.API.NetClient.Gui.Common;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;


namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// Panel displaying API version information.
    /// </summary>
    public partial class Version : BasePanel
    {
        #region ---- properties and variables ----

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Code and message pairs for the return-code list, cleared and refilled on each
        /// connection.
        /// </summary>
        public ObservableCollection<ReturnValue> ReturnValues { get; private set; }

        #endregion


        #region ---- constructor ----

        /// <summary>
        /// constructor.
        /// </summary>
        public Version()
        {
            this.ReturnValues = new ObservableCollection<ReturnValue>();
            InitializeComponent();

            // Static event subscription, so every connection refreshes the panel.
            App.Connected += new App.ConnectedDelegate(App_Connected);
        }

        #endregion



        /// <summary>
        /// The connection arguments are not read here.
        /// </summary>
        void App_Connected(string apiUrl, string login, bool isDemo, System.Globalization.CultureInfo cultureInfo)
        {
            CommandResult commandResult = null;
            try
            {
                VersionResult versionResult = App.api.Version(out commandResult, false);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.textBoxVersion.Text = versionResult.Version;
                    // Tlds, Commands and Languages are each joined into one line per entry.
                    this.textBoxTlds.Text = String.Join(Environment.NewLine, versionResult.Tlds);
                    this.textBoxCommands.Text = String.Join(Environment.NewLine, versionResult.Commands);
                    this.textBoxLanguages.Text = String.Join(Environment.NewLine, versionResult.Languages);
                    this.ReturnValues.Clear();
                    // Rows follow the key enumeration order of Results.
                    foreach (int k in versionResult.Results.Keys)
                    {
                        this.ReturnValues.Add(new ReturnValue() { Code = k, Message = versionResult.Results[k] });
                    }
                }));
                // Set after the UI update, and only when neither the call nor the update threw.
                App.TldList = versionResult.Tlds.ToArray();
            }
            catch (Exception ex)
            {
                logger.ErrorException("", ex);
                App.ShowError(commandResult, ex);
            }
        }

        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The ListView marks wheel events handled, so handledEventsToo must be true for this
            // handler to run. Loaded fires again each time the panel is shown, so the handler is
            // removed first to keep it added once.
            this.listViewCodes.RemoveHandler(MouseWheelEvent, new RoutedEventHandler(listViewCodes_MouseWheel));
            this.listViewCodes.AddHandler(MouseWheelEvent, new RoutedEventHandler(listViewCodes_MouseWheel), true);
        }

        private void listViewCodes_MouseWheel(object sender, RoutedEventArgs e)
        {
            MouseWheelEventArgs t_args = (MouseWheelEventArgs)e;
            // Delta is positive when the wheel turns up, so subtracting it scrolls up. Example:
            // offset 300 and delta 120 give 180.
            this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset - t_args.Delta);
        }



        #region ---- Support classes ----
        /// <summary>
        /// return value class, acts as model for listview.
        /// </summary>
        public class ReturnValue
        {
            int _Code;
            string _Message;
            public int Code { get { return _Code; } set { _Code = value; } }
            public string Message { get { return _Message; } set { _Message = value; } }
        }

        #endregion
    }
}
