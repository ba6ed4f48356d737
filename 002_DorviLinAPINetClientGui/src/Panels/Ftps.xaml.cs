/*
 * Lists the FTP logins of a chosen webhosting and lets the user create, update or delete them
 * through App.api. When App raises Connected, LoadWebhostings fetches every webhosting and
 * publishes the result to App.WebhostingList. App_WebhostingListLoaded refills the combo's
 * WebhostingList from the array it is handed. A combo selection announces the domain through App
 * and reloads FtpList. App_SelectedWebhostingChanged moves the combo to a domain chosen elsewhere.
 * Both collections are refilled inside Dispatcher.Invoke, so their updates run on the panel's UI
 * thread.
 */
using DorviLin.API.NetClient;
using DorviLin.API.NetClient.Gui.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using NLog;

namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// Interaction logic for Ftps.xaml
    /// </summary>
    public partial class Ftps : BasePanel
    {
        #region Fields
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Properties
        public ObservableCollection<Common.Webhosting> WebhostingList { get; private set; }
        /// <summary>
        /// Null while the combo has no selection; otherwise the selected item cast to
        /// Common.Webhosting.
        /// </summary>
        public Common.Webhosting SelectedWebhosting
        {
            get
            {
                if (this.comboCurrentWebhosting.SelectedItem == null)
                    return null;

                return (Common.Webhosting)this.comboCurrentWebhosting.SelectedItem;
            }
        }
        public ObservableCollection<Common.WebhostingFtp> FtpList { get; private set; }
        /// <summary>
        /// Null while the list has no selection; otherwise the selected item cast to
        /// Common.WebhostingFtp.
        /// </summary>
        public Common.WebhostingFtp SelectedFtp
        {
            get
            {
                if (this.listFtps.SelectedItem == null)
                    return null;

                return (Common.WebhostingFtp)this.listFtps.SelectedItem;
            }
        }
        #endregion

        #region C-tor
        public Ftps()
        {
            // Both collections are created before InitializeComponent and never replaced, because
            // their setters are private, so the same instances stay in place for the panel's
            // lifetime.
            this.WebhostingList = new ObservableCollection<Common.Webhosting>();
            this.FtpList = new ObservableCollection<Common.WebhostingFtp>();

            InitializeComponent();

            App.Connected += new App.ConnectedDelegate(App_Connected);
            App.WebhostingListLoaded += new App.WebhostingListLoadedDelegate(App_WebhostingListLoaded);
            App.SelectedWebhostingChanged += new App.SelectedWebhostingChangedDelegate(App_SelectedWebhostingChanged);
        }
        #endregion

        #region Methods
        public override void LoadState(XElement docRoot)
        {
        }

        /// <summary>
        /// Adds an empty "ftps" element under docRoot; LoadState reads nothing back.
        /// </summary>
        public override void SaveState(XElement docRoot)
        {
            // SETTINGS //
            XElement ftpsElem = new XElement("ftps");

            docRoot.Add(ftpsElem);
        }

        private void App_Connected(string apiUrl, string login, bool isDemo, System.Globalization.CultureInfo cultureInfo)
        {
            this.LoadWebhostings(false);
        }

        private void App_WebhostingListLoaded(Webhosting[] webhostingList)
        {
            // Invoke runs the refill on the UI thread and waits for it, whichever thread raised
            // the event.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.WebhostingList.Clear();
                foreach (var webhosting in webhostingList)
                {
                    // Adds what Clone returns for each entry rather than the entries of the array
                    // it was handed.
                    this.WebhostingList.Add((Webhosting)webhosting.Clone());
                }
            }));
        }

        private void App_SelectedWebhostingChanged(string newDomain)
        {
            // Does nothing when the combo already shows newDomain. If that event comes back to
            // this panel after the combo changes, this check ends the loop at the second pass.
            if (this.SelectedWebhosting == null || this.SelectedWebhosting.Domain != newDomain)
            {
                var newWebhosting = this.WebhostingList.Where(webhosting => webhosting.Domain == newDomain).FirstOrDefault();
                // A domain that is not in WebhostingList leaves the current selection as it is.
                if (newWebhosting != null)
                {
                    this.Dispatcher.Invoke(new System.Action(() => this.comboCurrentWebhosting.SelectedItem = newWebhosting));
                }
            }
        }

        private void LoadWebhostings(bool statusBar)
        {
            CommandResult cmdResult = null;
            try
            {
                var result = App.api.WebhostingGetAll(out cmdResult, statusBar);
                List<Webhosting> webhostings = new List<Webhosting>();
                foreach (var webhostingInfo in result)
                {
                    Webhosting webhosting = new Webhosting();
                    webhosting.Domain = webhostingInfo.Domain;
                    webhosting.Plan = webhostingInfo.Plan;
                    // The raw period value is wrapped in a WebhostingPeriod, unlike the other
                    // fields, which are copied as they are.
                    webhosting.Period = new WebhostingPeriod(webhostingInfo.Period);
                    webhosting.Created = webhostingInfo.Created;
                    webhosting.PaidTo = webhostingInfo.PaidTo;
                    webhosting.Server = webhostingInfo.Server;
                    webhostings.Add(webhosting);
                }
                // The whole list is replaced, so the combo never shows domains from an earlier
                // load: App_WebhostingListLoaded refills it from the published list.
                App.WebhostingList = webhostings.ToArray();
            }
            catch (Exception ex)
            {
                // cmdResult may still be null here if the call threw before it set the out value,
                // so ShowError receives whatever was set.
                logger.ErrorException(string.Empty, ex);
                App.ShowError(cmdResult, ex);
            }
        }

        private void comboCurrentWebhosting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SelectedWebhosting != null)
                App.FireSelectedWebhostingChanged(this.SelectedWebhosting.Domain);
            // Runs even when the selection became null; LoadFtps then only clears FtpList.
            LoadFtps(false);
        }

        private void LoadFtps(bool statusBar)
        {
            // Stays null when no webhosting is selected or FtpGetAll throws, so the list below
            // ends up empty.
            List<FtpInfoResult> ftps = null;
            Common.Webhosting webhosting = this.SelectedWebhosting;
            if (webhosting != null)
            {
                CommandResult cmdResult = null;
                try
                {
                    // statusBar is passed through unchanged; only the Refresh button passes true.
                    ftps = App.api.FtpGetAll(out cmdResult, statusBar, webhosting.Domain);
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                    App.ShowError(cmdResult, ex);
                }
            }

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.FtpList.Clear();
                if (ftps != null)
                {
                    foreach (var ftpInfo in ftps)
                    {
                        WebhostingFtp ftp = new WebhostingFtp() { Login = ftpInfo.Login, Directory = ftpInfo.Directory };
                        this.FtpList.Add(ftp);
                    }
                }
            }));
        }

        private void buttonRefreshFtps_Click(object sender, RoutedEventArgs e)
        {
            this.LoadFtps(true);
        }

        // When Ftp selection was changed, copy data about ftp login from selected item
        private void listFtps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SelectedWebhosting == null || this.SelectedFtp == null)
            {
                textFtpLogin.Text = string.Empty;
                textFtpDirectory.Text = string.Empty;
            }
            else
            {
                var ftp = this.SelectedFtp;
                // Trims the domain prefix and the one character after it. For example, with domain
                // "example.com", login "example.com_web" shows as "web", login "example.com" shows
                // as "example.com", and "other_web" shows unchanged.
                if (ftp.Login.StartsWith(this.SelectedWebhosting.Domain))
                {
                    if (ftp.Login.Length == this.SelectedWebhosting.Domain.Length)
                    {
                        textFtpLogin.Text = this.SelectedWebhosting.Domain;
                    }
                    else
                    {
                        textFtpLogin.Text = ftp.Login.Substring(this.SelectedWebhosting.Domain.Length + 1);
                    }
                }
                else
                {
                    textFtpLogin.Text = ftp.Login;
                }

                // The leading slash is dropped for editing, so "/www" shows as "www";
                // buttonFtpCreate_Click puts it back.
                textFtpDirectory.Text = ftp.Directory.StartsWith("/") ? ftp.Directory.Substring(1) : ftp.Directory;
            }
        }
        private void buttonFtpCreate_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedWebhosting != null)
            {
                App.DemoWarning();
                CommandResult cmdResult = null;
                try
                {
                    // Sends the short login from the text box, not the full one; the directory
                    // gets "/" prepended again, so "www" is sent as "/www".
                    App.api.FtpCreate(out cmdResult, true, this.SelectedWebhosting.Domain, textFtpLogin.Text, passwordFtp.Password, "/" + textFtpDirectory.Text);
                    // Only builds the text of the success message, joining the domain and the
                    // short login with "_".
                    var login = string.Format("{0}_{1}", this.SelectedWebhosting.Domain, textFtpLogin.Text);
                    // Reloads the list so the new login appears, then confirms.
                    this.LoadFtps(false);
                    App.MessageBox(string.Format("Ftp login {0} was successfully created", login));
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                    App.ShowError(cmdResult, ex);
                }
            }
            else
                App.ShowError("You must select webhosting first");
        }

        private void buttonFtpUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedWebhosting != null && this.SelectedFtp != null)
            {
                App.DemoWarning();
                CommandResult cmdResult = null;
                try
                {
                    // Sends the full stored login, not the text box value, and only changes the
                    // password. The list is not reloaded, because login and directory stay the
                    // same.
                    App.api.FtpUpdate(out cmdResult, true, this.SelectedWebhosting.Domain, this.SelectedFtp.Login, passwordFtp.Password);
                    App.MessageBox(string.Format("Ftp login {0} was successfully updated", this.SelectedFtp.Login));
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                    App.ShowError(cmdResult, ex);
                }
            }
            else
                App.ShowError("You must select webhosting and its ftp first");
        }

        private void buttonFtpDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedWebhosting != null && this.SelectedFtp != null)
            {
                App.DemoWarning();
                CommandResult cmdResult = null;
                try
                {
                    // Sends the full stored login of the selected item, ignoring the text boxes.
                    App.api.FtpDelete(out cmdResult, true, this.SelectedWebhosting.Domain, this.SelectedFtp.Login);
                    // Taken before LoadFtps, because clearing the list fires
                    // listFtps_SelectionChanged and clears the selection.
                    var login = this.SelectedFtp.Login;
                    this.LoadFtps(false);
                    App.MessageBox(string.Format("Ftp login {0} was successfully deleted", login));
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                    App.ShowError(cmdResult, ex);
                }
            }
            else
                App.ShowError("You must select webhosting and its ftp first");
        }
        #endregion

    }
}
