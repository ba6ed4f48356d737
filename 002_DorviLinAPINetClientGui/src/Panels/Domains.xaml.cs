/*
 * Backs the domains panel: it keeps the list of TLDs and the domains registered under the selected
 * one, and turns button clicks into calls on App.api. When App raises TldListLoaded, the combo box
 * is filled and a TLD is picked, which raises SelectionChanged. That handler records the choice,
 * broadcasts it through App.FireSelectedTldChanged, adjusts the form layout and reloads
 * DomainsList. Picking a domain in the list calls DomainInfo and copies its details into the
 * check, update, renew and transfer forms, which the order buttons then read back. UI changes go
 * through Dispatcher.Invoke, and each API call sits in a try block that logs the error and shows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DorviLin.API.NetClient.Gui.Common;
using System.Collections.ObjectModel;
using DorviLin.API.NetClient.Gui.Properties;
using NLog;
using System.Xml.Linq;
using DorviLin.API.NetClient.Functions;

namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// Interakční logika pro Domains.xaml
    /// </summary>
    public partial class Domains : BasePanel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Items offered by comboBoxTld; cleared and rebuilt on each TldListLoaded event.
        /// </summary>
        public ObservableCollection<Tld> TldList
        {
            get;
            private set;
        }

        /// <summary>
        /// Name of the Tld selected in comboBoxTld, or null when nothing is selected; the handlers
        /// below read it at call time instead of keeping a copy.
        /// </summary>
        public string SelectedTldName
        {
            get
            {
                if (comboBoxTld.SelectedItem == null)
                    return null;
                else
                    return ((Tld)comboBoxTld.SelectedItem).Name;
            }
        }

        /// <summary>
        /// Rows shown in the domain list; cleared and refilled by DomainGetAll.
        /// </summary>
        public ObservableCollection<Domain> DomainsList
        {
            get;
            private set;
        }

        /// <summary>
        /// TLD to select when the list next loads. LoadState sets it from saved state and each
        /// selection change sets it again, so a reloaded list keeps the previous choice.
        /// </summary>
        private string desiredTldName = null;

        public Domains()
        {
            // Both collections are created before InitializeComponent, so they already exist while
            // the markup is loaded.
            TldList = new ObservableCollection<Tld>();
            DomainsList = new ObservableCollection<Domain>();
            InitializeComponent();

            // Handlers on static App events: the TLD list and the selected TLD are both driven
            // from outside this panel.
            App.TldListLoaded += new App.TldListLoadedDelegate(App_TldListLoaded);
            App.SelectedTldChanged += new App.SelectedTldChangedDelegate(App_SelectedTldChanged);
        }

        public override void LoadState(XElement docRoot)
        {
            // Reads the domains element written by SaveState, and each of its six children must be
            // present. Only the text 1 opens an expander; any other value leaves it closed. The
            // TLD name is only remembered here and takes effect when App_TldListLoaded next runs.
            XElement domainsElement = docRoot.Element("domains");
            desiredTldName = domainsElement.Element("selectedtld").Value;
            expanderCheck.IsExpanded = domainsElement.Element("expanderCheck").Value == "1";
            expanderInfo.IsExpanded = domainsElement.Element("expanderInfo").Value == "1";
            expanderOwnerInfo.IsExpanded = domainsElement.Element("expanderOwnerInfo").Value == "1";
            expanderTransfer.IsExpanded = domainsElement.Element("expanderTransfer").Value == "1";
            expanderRenewal.IsExpanded = domainsElement.Element("expanderRenewal").Value == "1";
        }

        public override void SaveState(XElement docRoot)
        {
            // Writes one domains element holding the selected TLD name and a 1 or 0 for each
            // expander. The children are in a different order than LoadState reads them, which
            // works because LoadState finds them by name.
            XElement domainsElement = new XElement("domains");
            docRoot.Add(domainsElement);

            XElement selectedTld = new XElement("selectedtld");
            // SelectedTldName is null when nothing is selected, so it goes through
            // Utils.NullToEmpty before being stored.
            selectedTld.Value = Utils.NullToEmpty(SelectedTldName);

            XElement expandCheck = new XElement("expanderCheck");
            expandCheck.Value = expanderCheck.IsExpanded ? "1" : "0";
            
            XElement expandInfo = new XElement("expanderInfo");
            expandInfo.Value = expanderInfo.IsExpanded ? "1" : "0";

            XElement expandOwnerInfo = new XElement("expanderOwnerInfo");
            expandOwnerInfo.Value = expanderOwnerInfo.IsExpanded ? "1" : "0";

            XElement expandTransfer = new XElement("expanderTransfer");
            expandTransfer.Value = expanderTransfer.IsExpanded ? "1" : "0";

            XElement expandRenewal = new XElement("expanderRenewal");
            expandRenewal.Value = expanderRenewal.IsExpanded ? "1" : "0";

            domainsElement.Add(selectedTld, expandCheck, expandInfo, expandOwnerInfo, expandRenewal, expandTransfer);
        }

        private void App_TldListLoaded(string[] newTldList)
        {
            // Dispatcher.Invoke runs the delegate on the UI thread and waits for it, so this event
            // may be raised from any thread.
            Dispatcher.Invoke(new Action(delegate()
            {
                TldList.Clear();

                Tld newTld = null;
                Tld czTld = null;
                // A single pass fills the list and looks for both the remembered name and
                // App.DEFAULT_TLD_NAME; if a name occurs twice, the later entry is the one kept.
                foreach (string tldName in newTldList)
                {
                    Tld tld = new Tld() { Name = tldName };  
                    TldList.Add(tld);
                    if (tldName == desiredTldName)
                        newTld = tld;

                    if (tldName == App.DEFAULT_TLD_NAME)
                        czTld = tld;
                }

                // The remembered TLD wins over the default one, and if neither is in the list,
                // nothing is selected. For example, with list [cz, sk], a saved "sk" selects sk,
                // while a saved "de" falls back to whichever entry equals App.DEFAULT_TLD_NAME.
                // Setting the value raises comboBoxTld_SelectionChanged, which loads the domains.
                if (newTld != null)
                    comboBoxTld.SelectedValue = newTld;
                else if(czTld != null)
                    comboBoxTld.SelectedValue = czTld;
            }));
        }

        /// <summary>
        /// Runs for selections made by the user and by code alike.
        /// </summary>
        private void comboBoxTld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxTld.SelectedValue != null)
            {
                // Stored first so that a later TldListLoaded reselects this TLD. The broadcast
                // also reaches App_SelectedTldChanged in this panel, which ignores it because the
                // name already matches.
                desiredTldName = SelectedTldName;
                App.FireSelectedTldChanged(SelectedTldName);
            }

            // Layout and list are refreshed even when the selection becomes null; DomainGetAll
            // then only empties the list. false is passed for statusBar here, whereas the refresh
            // button passes true.
            ShowHideFormFields();
            DomainGetAll(false);
        }

        /// <summary>
        /// Follows a TLD chosen elsewhere in the app. The comparison ends the loop that a broadcast
        /// from this panel would start: setting SelectedItem raises SelectionChanged, which fires
        /// the event again, but with the same name it stops here.
        /// </summary>
        private void App_SelectedTldChanged(string newTldName)
        {
            if (newTldName != SelectedTldName)
            {
                Tld newTld = TldList.Where(tld => tld.Name == newTldName).First();
                if (newTld != null)
                {
                    Dispatcher.Invoke(new Action(delegate()
                    {
                        comboBoxTld.SelectedItem = newTld;
                    }));
                }
            }
        }

        private void ShowHideFormFields()
        {
            // The name is read before Invoke and captured by the delegate. For cz, the auth info
            // row gets Auto height, the update button sits in grid row 4 and the owner info
            // expander is collapsed. For any other TLD, null included, the row gets height 0, the
            // button moves to row 3 and owner info is shown. The check expander and the form are
            // made visible in both cases.
            string tld = SelectedTldName;
            Dispatcher.Invoke(new Action(delegate()
            {
                GridLength height;
                if (tld == "cz")
                { 
                    height = GridLength.Auto;
                    Grid.SetRow(buttonUpdate, 4);
                    expanderCheck.Visibility = System.Windows.Visibility.Visible;
                    expanderOwnerInfo.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    height = new GridLength(0);
                    Grid.SetRow(buttonUpdate, 3);
                    expanderCheck.Visibility = System.Windows.Visibility.Visible;
                    expanderOwnerInfo.Visibility = System.Windows.Visibility.Visible;
                }

                rowAuthInfo.Height = height;
                stackPanelForm.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        /// <summary>
        /// One row of DomainsList, built from one entry of the dictionary that DomainGetAll
        /// receives.
        /// </summary>
        public class Domain
        {
            public string Name { get; set; }
            public DateTime Expiration { get; set; }

            public string ExpirationString
            {
                get
                {
                    // Short date ("d" pattern) in App.CultureInfo, so the shown form follows that
                    // culture rather than the thread's culture.
                    return Expiration.ToString("d", App.CultureInfo);
                }
            }
        }

        private void DomainGetAll(bool statusBar)
        {
            // The list is emptied first, so the previous TLD's domains never stay on screen, even
            // when no TLD is selected or the API call fails.
            Dispatcher.Invoke(new Action(delegate()
            {
                DomainsList.Clear();
            }));
            if (SelectedTldName != null)
            {
                // Declared before try so the catch can pass ShowError whatever the API wrote into
                // it; it stays null if nothing was written.
                CommandResult result = null;
                try
                {
                    SortedDictionary<String, DateTime> domains = App.api.DomainGetAll(out result, statusBar, SelectedTldName);

                    Dispatcher.Invoke(new Action(delegate()
                    {
                        // The result is a SortedDictionary, so rows are added in key order by
                        // domain name. The name column is resized once, after all rows are in.
                        foreach (string key in domains.Keys)
                        {
                            Domain domain = new Domain()
                            {
                                Name = key,
                                Expiration = domains[key]
                            };

                            DomainsList.Add(domain);
                        }
                        Utils.AutoSizeColumn(gridViewColumnName);
                    }));
                }
                catch (Exception exc) // unknown message
                {
                    logger.ErrorException(string.Empty, exc);
                    App.ShowError(result, exc);
                }
            }
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Same load as on a TLD change, but with statusBar set to true.
            DomainGetAll(true);
        }

        private void buttonCheck_Click(object sender, RoutedEventArgs e)
        {
            // With no TLD selected the click does nothing.
            if (SelectedTldName != null)
            {
                CommandResult result = null;
                try
                {
                    bool taken = App.api.DomainCheck(out result, true, textBoxCheckName.Text, SelectedTldName);

                    Dispatcher.Invoke(new Action(delegate()
                    {
                        // true means the name is taken, so the failure icon is shown; false shows
                        // the success icon instead.
                        if (taken == true)
                        {
                            imageCheckSuccess.Visibility = System.Windows.Visibility.Collapsed;
                            imageCheckFailure.Visibility = System.Windows.Visibility.Visible;
                            textBlockCheckResult.Text = "Domain is already taken";
                        }
                        else
                        {
                            imageCheckSuccess.Visibility = System.Windows.Visibility.Visible;
                            imageCheckFailure.Visibility = System.Windows.Visibility.Collapsed;
                            textBlockCheckResult.Text = "Domain is free to register";
                        }

                        stackPanelCheckResult.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
                catch (Exception exc) // unknown message
                {
                    logger.ErrorException(string.Empty, exc);
                    App.ShowError(result, exc);
                }
            }
        }

        private void textBoxCheckName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hidden rather than Collapsed, so the result area keeps its space; any edit hides a
            // result that belonged to the previous name.
            stackPanelCheckResult.Visibility = System.Windows.Visibility.Hidden;
        }
      
        private void listViewDomains_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedTldName != null)
            {
                if (listViewDomains.SelectedItem != null)
                {
                    CommandResult result = null;
                    try
                    {
                        Domain domain = (Domain)listViewDomains.SelectedItem;
                        // Passes false as the second argument, whereas the order buttons pass
                        // true.
                        DomainInfoResult info = App.api.DomainInfo(out result, false, domain.Name, SelectedTldName);

                        Dispatcher.Invoke(new Action(delegate()
                            {
                                textBoxName.Text = info.Name;
                                // Admins are joined with ;, the same text that buttonUpdate_Click
                                // and buttonCreate_Click later send unchanged.
                                textBoxAdmin.Text = String.Join(";", info.Admins);
                                textBoxExpiration.Text = App.GetOnlyDate(info.Expiration);
                                textBoxStatus.Text = info.Status;

                                // used for quick check and copy
                                textBoxCheckName.Text = info.Name;

                                // always at least last detail page is loaded, so the remaining fields are copied...
                                textBoxRenewName.Text = info.Name;
                                textBoxTransferName.Text = info.Name;
                                textBoxRenewExpiration.Text = App.GetOnlyDate(info.Expiration);

                                // A null owner ID clears the box, so a value from the previously
                                // selected domain does not linger.
                                if (info.OwnerID == null)
                                    textBoxOwner.Text = String.Empty;
                                else
                                    textBoxOwner.Text = info.OwnerID;

                                // For cz, the DNS box holds the nsset and the owner form is left
                                // untouched. For other TLDs, it holds the DNS server names joined
                                // with ; and the owner form is filled from info.Owner. This
                                // matches the two branches in buttonUpdate_Click and
                                // buttonCreate_Click.
                                if (info.Tld == "cz")
                                {
                                    textBoxDns.Text = info.Nsset;
                                }
                                else
                                {
                                    textBoxDns.Text = String.Join(";", info.DnsServers);

                                    textBoxOwnerDomainName.Text = info.Name;
                                    textBoxOwnerName.Text = info.Owner.Name;
                                    textBoxOwnerOrganization.Text = info.Owner.Organization;
                                    textBoxOwnerCity.Text = info.Owner.City;
                                    textBoxOwnerStreet.Text = info.Owner.Street;
                                    textBoxOwnerPostalCode.Text = info.Owner.PostalCode;
                                    textBoxOwnerCountry.Text = info.Owner.CountryCode;
                                    textBoxOwnerEmail.Text = info.Owner.Email;
                                    textBoxOwnerPhone.Text = info.Owner.Phone;
                                }
                            }));
                    }
                    catch (Exception exc) // unknown message
                    {
                        logger.ErrorException(string.Empty, exc);
                        App.ShowError(result, exc);
                    }
                }

            }
        }

        private void buttonSendAuthInfo_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {
                // Uses the name in textBoxName, which is filled by selecting a domain or by
                // typing. The confirmation box appears only when
                // Settings.Default.ErrorMessageBoxes is set; failures reach the catch either way.
                App.api.DomainSendAuthInfo(out result, true, textBoxName.Text, SelectedTldName);
                if (Settings.Default.ErrorMessageBoxes)
                {
                    App.MessageBox("Auth info was successfully sent to owner email.");
                }
            }
            catch (Exception exc) // unknown message
            {
                logger.ErrorException(string.Empty, exc);
                App.ShowError(result, exc);
            }
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {
                // Nothing is sent unless the user confirms, and if they refuse, FireOrdersChanged
                // is not raised either.
                if (App.UserConfirmOrder()) 
                {
                    // For cz, auth info, owner ID and the DNS box text (as nsset) are sent. Other
                    // TLDs send those as null and pass a list of DNS servers instead.
                    if (SelectedTldName == "cz")
                    {
                        App.api.DomainUpdate(out result,
                            true,
                            textBoxName.Text,
                            SelectedTldName,
                            textBoxAuthInfo.Text,
                            textBoxOwner.Text,
                            textBoxDns.Text,
                            null, //dnsServers
                            textBoxAdmin.Text
                            );
                    }
                    else
                    {
                        // The DNS box is split on ; and each part is trimmed and lowercased; for
                        // example "NS1.A.b ; ns2.c" becomes ["ns1.a.b", "ns2.c"].
                        string[] stringArray = textBoxDns.Text.Split(';');

                        List<string> valueList = new List<string>();
                        foreach (string s in stringArray)
                            valueList.Add(s.Trim().ToLower());

                        App.api.DomainUpdate(out result,
                            true,
                            textBoxName.Text,
                            SelectedTldName,
                            null, //authInfo
                            null, //ownerID
                            null, //nsset
                            valueList,
                            textBoxAdmin.Text
                            );
                    }

                    // Raised only after DomainUpdate returns; an exception jumps to the catch and
                    // skips it.
                    App.FireOrdersChanged();
                }

            }
            catch (Exception exc) // unknown message
            {
                logger.ErrorException(string.Empty, exc);
                App.ShowError(result, exc);
            }
        }

        private void buttonCreate_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {
                int years = 0;
                // TryParse sets years to 0 when the text is not a whole number: "2" gives 2, while
                // "two" or an empty box gives 0, and that value is sent as it is.
                int.TryParse(textBoxYears.Text, out years);

                if (App.UserConfirmOrder())
                {
                    // Same TLD split as buttonUpdate_Click, but the owner ID is sent for every TLD
                    // and no auth info is sent.
                    if (SelectedTldName == "cz")
                    {
                        App.api.DomainCreate(out result,
                            true,
                            textBoxName.Text,
                            SelectedTldName,
                            years,
                            textBoxOwner.Text,
                            textBoxDns.Text,
                            null, //dnsServers
                            textBoxAdmin.Text
                            );
                    }
                    else
                    {
                        string[] stringArray = textBoxDns.Text.Split(';');

                        List<string> valueList = new List<string>();
                        foreach (string s in stringArray)
                            valueList.Add(s.Trim().ToLower());

                        App.api.DomainCreate(out result,
                            true,
                            textBoxName.Text,
                            SelectedTldName,
                            years,
                            textBoxOwner.Text,
                            null, //nsset
                            valueList,
                            textBoxAdmin.Text
                            );
                    }

                    // Raised only when DomainCreate returned without throwing.
                    App.FireOrdersChanged();
                }

            }
            catch (Exception exc) // unknown message
            {
                logger.ErrorException(string.Empty, exc);
                App.ShowError(result, exc);
            }
        }

        private void buttonTransfer_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {
                if (App.UserConfirmOrder())
                {
                    // Uses its own name and auth info boxes; the name box is prefilled when a
                    // domain is selected in the list.
                    App.api.DomainTransfer(out result,
                        true,
                        textBoxTransferName.Text,
                        SelectedTldName,
                        textBoxTransferAuthInfo.Text);

                    App.FireOrdersChanged();
                }
            }
            catch (Exception exc) // unknown message
            {
                logger.ErrorException(string.Empty, exc);
                App.ShowError(result, exc);
            }
        }

        private void buttonRenew_Click(object sender, RoutedEventArgs e)
        {
            CommandResult result = null;
            try
            {

                // Both values are parsed before the confirmation. A failed parse leaves years at 0
                // and expiration at DateTime.MinValue, and those values are sent.
                int years = 0;
                int.TryParse(textBoxRenewYears.Text, out years);

                DateTime expiration = DateTime.MinValue;
                // The text, prefilled through App.GetOnlyDate, is read back with App.CultureInfo;
                // AssumeLocal makes a date without an offset count as local time.
                DateTime.TryParse(textBoxRenewExpiration.Text, App.CultureInfo, 
                    System.Globalization.DateTimeStyles.AssumeLocal, out expiration);

                if (App.UserConfirmOrder())
                {
                    App.api.DomainRenew(out result,
                        true,
                        textBoxRenewName.Text,
                        SelectedTldName,
                        expiration,
                        years);

                    // As with the other orders, raised only after the call succeeds.
                    App.FireOrdersChanged();
                }
            }
            catch (Exception exc) // unknown message
            {
                logger.ErrorException(string.Empty, exc);
                App.ShowError(result, exc);
            }

        }

    }
}
