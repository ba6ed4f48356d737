/*
 * Shows the account's credit totals and payment details and saves the two expanders' open state.
 * On connect it fetches credit info, then payment details; credit is fetched again on the refresh
 * button and, when AutoRefreshCredit is on, whenever the app signals that credit may have changed.
 * API calls run on the calling thread, and only the text box updates go through the dispatcher.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DorviLin.API.NetClient.Gui.Common;
using System.Xml.Linq;

namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// Interaction logic for Credit.xaml
    /// </summary>
    public partial class Credit: BasePanel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();      
        
        public Credit()
        {
            InitializeComponent();

            // Register handlers
            App.Connected += new App.ConnectedDelegate(App_Connected);
            App.CreditMayChanged += new App.CreditMayChangedDelegate(App_CreditMayChanged);   
        }

        public override void LoadState(XElement docRoot)
        {
            XElement xSection = docRoot.Element("credit");
        
            // Only "1" opens an expander; a missing credit element or child makes .Value throw.
            expanderSummary.IsExpanded   = xSection.Element("expanderSummary").Value == "1" ? true : false;
            expanderPayment.IsExpanded   = xSection.Element("expanderPayment").Value == "1" ? true : false;
        }

        public override void SaveState(XElement docRoot)
        {
            XElement xSection = new XElement("credit");
            docRoot.Add(xSection);

            XElement xExpanderSummary = new XElement("expanderSummary");
            XElement xExpanderPayment = new XElement("expanderPayment");
            
            xExpanderSummary.Value = expanderSummary.IsExpanded ? "1" : "0";
            xExpanderPayment.Value = expanderPayment.IsExpanded ? "1" : "0";

            xSection.Add(xExpanderSummary,
                         xExpanderPayment);            
        }

        /// <summary>
        /// statusBar is passed through to CreditInfo: true from the refresh button, false for
        /// automatic refreshes. CreditRetrieved fires only after a successful call. If the call
        /// throws before assigning cmdResult, ShowError receives null.
        /// </summary>
        private void RefreshCredit(bool statusBar)
        {
            CommandResult cmdResult = null;
            
            try
            {
                CreditInfoResult result = App.api.CreditInfo(out cmdResult, statusBar);
                Dispatcher.Invoke((Action) delegate
                {
                    textBoxTotal.Text = result.Total.ToString();
                    textBoxReserved.Text = result.Reserved.ToString();
                    textBoxAvailable.Text = result.Available.ToString();
                });           
                           
                // fire get credit event
                App.FireCreditRetrieved(result.Total, result.Reserved, result.Available);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(cmdResult, ex);
            }    
        }      

        /// <summary>
        /// The two requests are handled separately: a credit failure is already caught inside
        /// RefreshCredit, so payment details still load.
        /// </summary>
        private void App_Connected(string apiUrl, string login, bool isDemo, CultureInfo cultureInfo)
        {
            this.RefreshCredit(false);

            CommandResult cmdResult = null;

            try
            {
                CreditPaymentDetailsResult result = App.api.CreditPaymentDetails(out cmdResult, false);
                Dispatcher.Invoke((Action)delegate
                {
                    textBoxVariableSymbol.Text = result.VariableSymbol;
                    textBoxBankName.Text = result.BankName;
                    textBoxAccountNumber.Text = result.AccountNumber;
                    textBoxIban.Text = result.Iban;
                    textBoxSwift.Text = result.Swift;
                });      
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(cmdResult, ex);
            }  
        }

        private void buttonRefreshCredit_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshCredit(true);
        }
            
        private void App_CreditMayChanged()
        {
            // Refreshes only when the user turned on AutoRefreshCredit in settings.
            if (Properties.Settings.Default.AutoRefreshCredit)
                this.RefreshCredit(false);           
        }
    }
}
