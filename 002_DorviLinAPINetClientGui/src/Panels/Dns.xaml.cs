/*
 * Nsset panel for one TLD at a time. When the app publishes a TLD list, the TLD combo box is
 * filled and a saved or default TLD is selected, and each TLD selection reloads the nsset IDs from
 * App.api into NssetList. Picking an nsset fetches its details into the edit fields and nine
 * paired DNS-name and IP boxes. The check, auth-info, update, create and transfer buttons read
 * those fields back and call the matching App.api command. LoadState must run before the TLD list
 * arrives for the saved TLD to be chosen. Each API call is wrapped so its exception is logged and
 * passed to App.ShowError.
 */
using DorviLin.API.NetClient.Gui.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;


namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// nsset (DNS server set) panel.
    /// </summary>
    public partial class Dns : BasePanel
    {
        #region ---- Properties and variables ----

        /// <summary>
        /// Shared by all instances; every catch block logs the exception here before showing it.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rebuilt in full by App_TldListLoaded each time the app publishes a TLD list.
        /// </summary>
        public ObservableCollection<Tld> TldList { get; private set; }

        /// <summary>
        /// Null while nothing is selected in the combo box. The list, check and info handlers skip
        /// their API call in that case, while send-auth-info, update, create and transfer pass the
        /// null on.
        /// </summary>
        public string SelectedTldName
        {
            get
            {
                if (this.comboBoxTld.SelectedItem != null)
                    return ((Tld)this.comboBoxTld.SelectedItem).Name;
                else
                    return null;
            }
        }

        /// <summary>
        /// Nsset IDs of the selected TLD, cleared and refilled by NssetGetAll.
        /// </summary>
        public ObservableCollection<Nsset> NssetList { get; private set; }

        /// <summary>
        /// Parallel lists: index i of textBoxesDns and textBoxesIp form one server row of name and
        /// address, nine rows in all.
        /// </summary>
        List<TextBox> textBoxesDns = null;
        List<TextBox> textBoxesIp = null;
        /// <summary>
        /// TLD name read by LoadState and kept until the next TLD list arrives, so it can be
        /// selected then; null until LoadState runs.
        /// </summary>
        string desiredTldName = null;

        #endregion


        #region ---- Constructor ----

        /// <summary>
        ///  constructor.
        /// </summary>
        public Dns()
        {
            // Created before InitializeComponent so they already exist while the markup is built.
            this.TldList = new ObservableCollection<Tld>();
            this.NssetList = new ObservableCollection<Nsset>();
            InitializeComponent();

            this.textBoxesDns = new List<TextBox>();
            // The order fixes the row index: box 1 is row 0, up to box 9 as row 8.
            this.textBoxesDns.AddRange(new TextBox[] { this.textBoxDns1, this.textBoxDns2, this.textBoxDns3, this.textBoxDns4, this.textBoxDns5, this.textBoxDns6, this.textBoxDns7, this.textBoxDns8, this.textBoxDns9 });
            this.textBoxesIp = new List<TextBox>();
            this.textBoxesIp.AddRange(new TextBox[] { this.textBoxIp1, this.textBoxIp2, this.textBoxIp3, this.textBoxIp4, this.textBoxIp5, this.textBoxIp6, this.textBoxIp7, this.textBoxIp8, this.textBoxIp9 });

            // Static event: the handler keeps this panel reachable from App for as long as the
            // subscription stays.
            App.TldListLoaded += new App.TldListLoadedDelegate(App_TldListLoaded);
        }

        #endregion


        #region ---- Methods ----

        /// <summary>
        /// loads final settings from docRoot.
        /// </summary>
        /// <param name="docRoot"></param>
        public override void LoadState(XElement docRoot)
        {
            // Expects the dns element with selectedtld, expanderCheck, expanderInfo and
            // expanderTransfer children, as SaveState writes them.
            XElement element = docRoot.Element("dns");

            // Only stored here; App_TldListLoaded applies it. A child missing from the dns element
            // makes Element return null, and reading Value then throws NullReferenceException.
            this.desiredTldName = element.Element("selectedtld").Value;
            // Only the exact text "1" expands; any other value, such as "0", collapses.
            this.expanderCheck.IsExpanded = (element.Element("expanderCheck").Value == "1");
            this.expanderInfo.IsExpanded = (element.Element("expanderInfo").Value == "1");
            this.expanderTransfer.IsExpanded = (element.Element("expanderTransfer").Value == "1");
        }

        /// <summary>
        /// saves current settings to XML element.
        /// </summary>
        /// <param name="docRoot"></param>
        public override void SaveState(XElement docRoot)
        {
            XElement element = new XElement("dns");
            docRoot.Add(element);

            XElement e_selectedTld = new XElement("selectedtld");
            // The selected TLD name, read back by LoadState into desiredTldName.
            e_selectedTld.Value = Utils.NullToEmpty(this.SelectedTldName);
            XElement e_expanderCheck = new XElement("expanderCheck");
            // Expander states are written as "1" or "0", the values LoadState compares against.
            e_expanderCheck.Value = (this.expanderCheck.IsExpanded ? "1" : "0");
            XElement e_expanderInfo = new XElement("expanderInfo");
            e_expanderInfo.Value = (this.expanderInfo.IsExpanded ? "1" : "0");
            XElement e_expanderTransfer = new XElement("expanderTransfer");
            e_expanderTransfer.Value = (this.expanderTransfer.IsExpanded ? "1" : "0");
            element.Add(e_selectedTld, e_expanderCheck, e_expanderInfo, e_expanderTransfer);
        }

        void App_TldListLoaded(string[] newTldList)
        {
            // Invoke runs the rebuild on the panel's dispatcher thread and waits for it, so the
            // handler works whichever thread raises the event.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.TldList.Clear();
                Tld desired = null;
                Tld cz = null;
                foreach (string t in newTldList)
                {
                    Tld t_tld = new Tld() { Name = t };
                    this.TldList.Add(t_tld);
                    // If names repeat, the last match wins for both picks.
                    if (t == this.desiredTldName) desired = t_tld;
                    if (t == App.DEFAULT_TLD_NAME) cz = t_tld;
                }
                // Selection order is the saved TLD first, else App.DEFAULT_TLD_NAME, else no
                // selection. Example: list [a, b] with default a; saved b selects b, saved c
                // selects a.
                if (desired != null)
                {
                    this.comboBoxTld.SelectedValue = desired;
                }
                else if (cz != null)
                {
                    this.comboBoxTld.SelectedValue = cz;
                }
            }));
        }

        #endregion




        private void comboBoxTld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes false for the status-bar flag, unlike the refresh button, which passes true.
            NssetGetAll(false);
        }

        void NssetGetAll(bool statusBar)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Cleared before the TLD check, so with no TLD selected the list ends empty.
                this.NssetList.Clear();
            }));
            if (this.SelectedTldName != null)
            {
                // Declared outside try so the catch can hand ShowError whatever the call assigned
                // through out, or null if it threw before assigning.
                CommandResult result = null;
                try
                {
                    // The API call runs outside Invoke; only the list update is marshalled to the
                    // UI thread.
                    List<string> nssetList = App.api.DomainNssetGetAll(out result, statusBar, this.SelectedTldName);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (string t in nssetList)
                        {
                            Nsset t_nsset = new Nsset() { ID = t };
                            this.NssetList.Add(t_nsset);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                    App.ShowError(result, ex);
                }
            }
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            NssetGetAll(true);
        }

        private void buttonCheck_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedTldName != null)
            {
                CommandResult result = null;
                try
                {
                    // True means the ID is already taken: the failure icon shows for true, the
                    // success icon for false.
                    bool t_result = App.api.DomainNssetCheck(out result, true, this.textBoxCheckID.Text, this.SelectedTldName);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (t_result)
                        {
                            this.imageCheckSuccess.Visibility = Visibility.Collapsed;
                            this.imageCheckFailure.Visibility = Visibility.Visible;
                            this.textBlockCheckResult.Text = "Nsset ID is already taken";
                        }
                        else
                        {
                            this.imageCheckSuccess.Visibility = Visibility.Visible;
                            this.imageCheckFailure.Visibility = Visibility.Collapsed;
                            this.textBlockCheckResult.Text = "Nsset ID is free to take";
                        }
                        this.stackPanelCheckResult.Visibility = Visibility.Visible;
                    }));
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                    App.ShowError(result, ex);
                }
            }
        }

        private void textBoxCheckID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hidden, not Collapsed, keeps the result's layout space so the form does not shift;
            // any ID edit hides a stale result.
            this.stackPanelCheckResult.Visibility = Visibility.Hidden;
        }

        private void listViewNssets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SelectedTldName != null)
            {
                // A cleared selection (null) leaves the fields showing the last nsset.
                if (this.listViewNssets.SelectedItem != null)
                {
                    CommandResult result = null;
                    try
                    {
                        Nsset t_nsset = (Nsset)this.listViewNssets.SelectedItem;
                        DomainNssetInfoResult t_result = App.api.DomainNssetInfo(out result, false, t_nsset.ID, this.SelectedTldName);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.textBoxID.Text = t_result.ID;
                            // Copying the ID here raises TextChanged when the text differs, which
                            // hides any old check result.
                            this.textBoxCheckID.Text = t_result.ID;
                            this.textBoxTransferID.Text = t_result.ID;
                            this.textBoxTech.Text = t_result.Tech;

                            this.textBoxReportLevel.Text = t_result.ReportLevel.ToString();

                            List<DomainNssetDnsServer> t_dnsServers = t_result.DnsServers;
                            int i = 0;
                            // Fills one row per server. With more than nine servers, index nine
                            // exceeds the box lists and the indexer throws
                            // ArgumentOutOfRangeException.
                            for (; i < t_dnsServers.Count; i++)
                            {
                                this.textBoxesDns[i].Text = t_dnsServers[i].Name;
                                // A server without an address shows an empty IP box.
                                this.textBoxesIp[i].Text = (t_dnsServers[i].Address == null) ? String.Empty : t_dnsServers[i].Address.ToString();
                            }
                            // i continues from the server count and clears the remaining rows.
                            // Example: 3 servers fill rows 0 to 2, and rows 3 to 8 are emptied.
                            for (; i < this.textBoxesDns.Count; i++)
                            {
                                this.textBoxesDns[i].Text = String.Empty;
                                this.textBoxesIp[i].Text = String.Empty;
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(string.Empty, ex);
                        App.ShowError(result, ex);
                    }
                }
            }
        }

        private void buttonSendAuthInfo_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {
                // Uses whatever ID is in textBoxID and does not check for a selected TLD.
                App.api.DomainNssetSendAuthInfo(out result, true, this.textBoxID.Text, this.SelectedTldName);
                // The success message appears only when the ErrorMessageBoxes setting is true.
                if (Properties.Settings.Default.ErrorMessageBoxes)
                    App.MessageBox("Auth info was successfully sent to tech contact email.");
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(result, ex);
            }
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            int t_reportLevel = 0;
            // Text that does not parse leaves t_reportLevel at 0, since TryParse sets its out
            // value to 0 on failure.
            int.TryParse(this.textBoxReportLevel.Text, out t_reportLevel);

            List<DomainNssetDnsServer> t_dnsServers = new List<DomainNssetDnsServer>();
            for (int i = 0; i < this.textBoxesDns.Count; i++)
            {
                string t_dns = this.textBoxesDns[i].Text;
                // Rows are read until the first blank name, and filled rows after it are dropped.
                // Example: rows 1, 2 and 4 filled with row 3 blank sends two servers.
                if (String.IsNullOrWhiteSpace(t_dns)) break;
                else
                {
                    IPAddress t_address = null;
                    // An empty or invalid IP leaves t_address null, and the server is sent without
                    // an address.
                    IPAddress.TryParse(this.textBoxesIp[i].Text, out t_address);
                    t_dnsServers.Add(new DomainNssetDnsServer() { Name = t_dns, Address = t_address });
                }
            }
            
            CommandResult result = null;
            try
            {
                // The order is sent only after the user confirms, and FireOrdersChanged runs only
                // if the call returns without throwing.
                if(App.UserConfirmOrder())
                {
                    // Unlike create, update also sends textBoxAuthInfo.
                    App.api.DomainNssetUpdate(out result, true, this.textBoxID.Text, this.SelectedTldName, this.textBoxAuthInfo.Text, this.textBoxTech.Text, t_reportLevel, t_dnsServers);
                    App.FireOrdersChanged();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(result, ex);
            }
        }

        private void buttonCreate_Click(object sender, RoutedEventArgs e)
        {
            int t_reportLevel = 0;
            int.TryParse(this.textBoxReportLevel.Text, out t_reportLevel);

            List<DomainNssetDnsServer> t_dnsServers = new List<DomainNssetDnsServer>();
            for (int i = 0; i < this.textBoxesDns.Count; i++)
            {
                string t_dns = this.textBoxesDns[i].Text;
                // Same row rules as buttonUpdate_Click: stop at the first blank name, and use a
                // null address for an unparsable IP.
                if (String.IsNullOrWhiteSpace(t_dns)) break;
                else
                {
                    IPAddress t_address = null;
                    IPAddress.TryParse(this.textBoxesIp[i].Text, out t_address);
                    t_dnsServers.Add(new DomainNssetDnsServer() { Name = t_dns, Address = t_address });
                }
            }

            CommandResult result = null;
            try
            {
                if (App.UserConfirmOrder())
                {
                    // No auth info is passed on create.
                    App.api.DomainNssetCreate(out result, true, this.textBoxID.Text, this.SelectedTldName, this.textBoxTech.Text, t_reportLevel, t_dnsServers);
                    App.FireOrdersChanged();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(result, ex);
            }
        }

        private void buttonTransfer_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {
                if (App.UserConfirmOrder())
                {
                    // Transfer uses its own ID and auth-info boxes, not the edit fields.
                    App.api.DomainNssetTransfer(out result, true, this.textBoxTransferID.Text, this.SelectedTldName, textBoxTransferAuthInfo.Text);
                    App.FireOrdersChanged();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(result, ex);
            }
        }



        #region ---- Support classes ----
        /// <summary>
        /// one Nsset representation, acts as model for listview.
        /// </summary>
        public class Nsset
        {
            string id;
            public string ID { get { return id; } set { id = value; } }
        }
        #endregion
    }
}
