using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using DorviLin.API.NetClient.Gui.Common;
using DorviLin.API.NetClient.Gui.Panels;
using DorviLin.API.NetClient.Gui.Properties;
using NLog;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: one tab per panel, the Window menu, and the status
    /// bar with the application state, the last command and the credit.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The panels' state saved at the last close, in the user's application data.
        /// </summary>
        private static readonly string layoutFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorviLin", "layout.xml");

        private BasePanel[] panels;

        public MainWindow()
        {
            InitializeComponent();

            this.panels = new BasePanel[] { panelConnection, panelVersion, panelCredit, panelOrders, panelDomains, panelContacts, panelDns, panelFtps };
            this.EnablePanels();

            // Register handlers
            App.AppStateChanged += new App.AppStateChangedDelegate(App_AppStateChanged);
            App.api.CommandExecuted += new SynchronizedAPI.CommandExecutedDelegate(api_CommandExecuted);
            App.CreditRetrieved += new App.CreditRetrievedDelegate(App_CreditRetrieved);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (File.Exists(layoutFile))
            {
                try
                {
                    XElement docRoot = XElement.Load(layoutFile);
                    foreach (BasePanel panel in this.panels)
                    {
                        panel.LoadState(docRoot);
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Could not load the layout", ex);
                }
            }

            if (Settings.Default.AutoConnect)
                panelConnection.BeginConnect();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Settings.Default.ConfirmClose && !App.ConfirmBox("Do you really want to close the application?"))
            {
                e.Cancel = true;
                return;
            }

            App.ChangeState(App.AppState.Cleanup, "Closing");

            try
            {
                XElement docRoot = new XElement("layout");
                foreach (BasePanel panel in this.panels)
                {
                    panel.SaveState(docRoot);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(layoutFile));
                docRoot.Save(layoutFile);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Could not save the layout", ex);
            }
        }

        /// <summary>
        /// Shows or hides the panel's tab named by the menu item's parameter.
        /// </summary>
        private void DockWindowShow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TabItem tab = (TabItem)e.Parameter;
            if (tab.Visibility == Visibility.Visible)
            {
                tab.Visibility = Visibility.Collapsed;
            }
            else
            {
                tab.Visibility = Visibility.Visible;
                tab.IsSelected = true;
            }
        }

        private void Settings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new SettingsWindow() { Owner = this }.ShowDialog();
        }

        // The handlers below may run on worker threads; the status bar is changed on the UI thread.

        private void App_AppStateChanged(App.AppState oldState, App.AppState newState, string message)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                textBlockState.Text = message;
                this.EnablePanels();
            }));
        }

        /// <summary>
        /// Every command calls through the API that SynchronizedAPI.Reset creates, so the panels
        /// other than Connection stay disabled until the Connection panel has called Reset.
        /// </summary>
        private void EnablePanels()
        {
            foreach (BasePanel panel in this.panels)
            {
                if (panel != panelConnection)
                    panel.IsEnabled = App.api.Ready;
            }
        }

        private void api_CommandExecuted(CommandResult cmd)
        {
            if (cmd.StatusBar)
            {
                string text = cmd.Command + ": " + cmd.Message + " (" +
                    cmd.Duration.TotalSeconds.ToString(App.SECONDS_DURATION_FORMAT, App.CultureInfo) + " s)";
                this.Dispatcher.BeginInvoke(new Action(() => textBlockCommand.Text = text));
            }
        }

        private void App_CreditRetrieved(decimal total, decimal reserved, decimal available)
        {
            this.Dispatcher.BeginInvoke(new Action(() => textBlockCredit.Text = "Credit: " + available.ToString(App.CultureInfo)));
        }
    }
}
