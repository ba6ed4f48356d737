/*
 * Edits the user settings: the constructor copies each stored value into its control, Save writes
 * them all back and persists them, and Cancel closes without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorviLin.API.NetClient.Gui.Common;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();      
        
        public SettingsWindow()
        {
            InitializeComponent();

            // Set controls with actual settings value
            checkBoxAutoConnect.IsChecked = Properties.Settings.Default.AutoConnect;
            checkBoxAutoRefreshCredit.IsChecked = Properties.Settings.Default.AutoRefreshCredit;
            checkBoxAutoRefreshOrders.IsChecked = Properties.Settings.Default.AutoRefreshOrders;
            checkBoxConfirmClose.IsChecked = Properties.Settings.Default.ConfirmClose;
            checkBoxConfirmOrder.IsChecked = Properties.Settings.Default.ConfirmOrder;
            checkBoxErrorMessageBoxes.IsChecked = Properties.Settings.Default.ErrorMessageBoxes;

            // Selects the combo item whose Value matches the stored locale; with no match it falls
            // back to the first item.
            string defaultLocale = Properties.Settings.Default.DefaultDateTimeLocale;

            foreach (ComboBoxItemValue item in comboBoxDateTimeLocale.Items)
            {
                if (item.Value == defaultLocale)
                {
                    comboBoxDateTimeLocale.SelectedItem = item;
                    break;
                }
            }

            if (comboBoxDateTimeLocale.SelectedItem == null)
                comboBoxDateTimeLocale.SelectedIndex = 0;            
        }
        
        /// <summary>
        /// Any exception while copying or saving is logged and reported, and the window closes
        /// either way; values already assigned to Settings.Default stay in memory unsaved.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so each cast needs a definite checked state.
                Properties.Settings.Default.AutoConnect = (bool)checkBoxAutoConnect.IsChecked;
                Properties.Settings.Default.AutoRefreshCredit = (bool)checkBoxAutoRefreshCredit.IsChecked;
                Properties.Settings.Default.AutoRefreshOrders = (bool)checkBoxAutoRefreshOrders.IsChecked;
                Properties.Settings.Default.ConfirmClose = (bool)checkBoxConfirmClose.IsChecked;
                Properties.Settings.Default.ConfirmOrder = (bool)checkBoxConfirmOrder.IsChecked;
                Properties.Settings.Default.ErrorMessageBoxes = (bool)checkBoxErrorMessageBoxes.IsChecked;
                Properties.Settings.Default.DefaultDateTimeLocale = comboBoxDateTimeLocale.SelectedValue.ToString();

                Properties.Settings.Default.Save();                
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                App.ShowError("Could not save user settings");
            }

            Close();            
        }
     
        /// <summary>
        /// Closes without touching Settings.Default, so the edits are dropped.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
