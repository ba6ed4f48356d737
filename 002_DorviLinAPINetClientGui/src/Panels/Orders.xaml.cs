using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorviLin.API.NetClient.Gui.Common;
using NLog;
using DorviLin.API.NetClient.Gui.Properties;
using System.Globalization;
using System.Windows.Input;
using System.Collections.Generic;

namespace DorviLin.API.NetClient.Gui.Panels {
    /// <summary>
    /// Interaction logic for Orders.xaml
    /// </summary>
    public partial class Orders : BasePanel {
        #region Constants

        /// <summary>
        /// Passed to OrderGetTop as the number of recent orders to request on every refresh.
        /// </summary>
        private const int GET_TOP_COUNT = 50;

        #endregion

        #region Static fields
        private static Logger logger = LogManager.GetCurrentClassLogger();

        //A little bit darker transparent green.
        static Brush successfulOrderItemBrush = new LinearGradientBrush(Colors.White, new Color(){A = 80, G = 151}, 90.0);

        //A little bit darker transparent red.
        static Brush errorOrderItemBrush = new LinearGradientBrush(Colors.White, new Color(){A = 80, R = 255}, 90.0);

        //Dictionary of brushes for status column background
        static Dictionary<string, Brush> statusBrushes = new Dictionary<string, Brush>();

        /// <summary>
        /// Fills brushes for each order status code.
        /// </summary>
        static Orders() {
            // Keys must match the server's status codes exactly; the default comparer is
            // case-sensitive. An unknown code falls back to a transparent background, and a
            // repeated Add throws.
            statusBrushes.Add("ok", new LinearGradientBrush(Colors.Transparent, new Color(){A = 192, G = 151}, 90.0));
            statusBrushes.Add("pr", new LinearGradientBrush(Colors.Transparent, new Color(){A = 192, R = 220, G = 74, B = 14}, 90.0));
            statusBrushes.Add("rm", new LinearGradientBrush(Colors.Transparent, new Color(){A = 192, R = 40, G = 40, B = 40}, 90.0));
            statusBrushes.Add("wc", new LinearGradientBrush(Colors.Transparent, new Color(){A = 192, R = 151, B = 151}, 90.0));
            statusBrushes.Add("er", new LinearGradientBrush(Colors.Transparent, new Color(){A = 192, R = 255}, 90.0));
        }

        #endregion

        #region Public bindings

        /// <summary>
        /// Both collections are assigned in the constructor before InitializeComponent, so the XAML
        /// bindings find them non-null. The setters raise no change notification, so a later
        /// reassignment would not reach the bound views.
        /// </summary>
        private ObservableCollection<Order> ordersList;
        /// <summary>
        /// Collection of orders.
        /// </summary>
        public ObservableCollection<Order> OrdersList {
            get {
                return ordersList;
            }
            private set {
                ordersList = value;
            }
        }

        private ObservableCollection<OrderItem> orderItems;
        /// <summary>
        /// Collection of order items.
        /// </summary>
        public ObservableCollection<OrderItem> OrderItems {
            get {
                return orderItems;
            }
            private set {
                orderItems = value;
            }
        }

        #endregion

        #region Class order and orderitem

        /// <summary>
        /// Only Status raises change notifications. ID and Created are read once when the row is
        /// bound, and later changes to them are not shown.
        /// </summary>
        public class Order : INotifyPropertyChanged {
            #region Member fields

            private int id;
            /// <summary>
            /// Writing this field directly skips the setter, so no notification is raised and the
            /// row keeps its old text and colour.
            /// </summary>
            public string _status = null;
            private DateTime created;

            #endregion

            #region Public bindings

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// ID of order.
            /// </summary>
            public int ID {
                get {
                    return id;
                }
                set {
                    id = value;
                }
            }

            /// <summary>
            /// Text value of order status.
            /// </summary>
            public string Status {
                get {
                    return _status;
                }
                set {
                    _status = value;

                    // StatusBackground is derived from Status, so it is announced too. This keeps
                    // the cell colour in step with the text.
                    if (PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                        PropertyChanged(this, new PropertyChangedEventArgs("StatusBackground"));
                    }
                }
            }

            /// <summary>
            /// Date created.
            /// </summary>
            public DateTime Created {
                get {
                    return created;
                }
                set {
                    created = value;
                }
            }

            /// <summary>
            /// Human readable date created.
            /// </summary>
            public string CreatedString {
                get {
                    return App.GetFullDateTime(Created);
                }
            }

            /// <summary>
            /// Background brush.
            /// </summary>
            public Brush StatusBackground {
                get {
                    // Status must not be null here, because a null key makes the dictionary lookup
                    // throw.
                    if (Orders.statusBrushes.ContainsKey(Status)) {
                        return Orders.statusBrushes[Status];
                    } else {
                        return Brushes.Transparent;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Plain data holder with no change notification. Values are set once through the
        /// initializer, and every string property is derived from them on each read.
        /// </summary>
        public class OrderItem {
            #region Member fields

            private int id;
            private string description;
            private bool finished;
            private bool successful;
            /// <summary>
            /// Defaults are empty rather than null, so Message and ErrorMessage return empty text
            /// for fields that were never set.
            /// </summary>
            private string _errorMessage = string.Empty;
            private string _output = string.Empty;
            private DateTime dateFinished;

            #endregion

            #region Public bindings

            /// <summary>
            /// Order item ID.
            /// </summary>
            public int ID {
                get {
                    return id;
                }
                set {
                    id = value;
                }
            }

            /// <summary>
            /// Order item description.
            /// </summary>
            public string Description {
                get {
                    return description;
                }
                set {
                    description = value;
                }
            }

            /// <summary>
            /// True, if order process is finished.
            /// </summary>
            public bool Finished {
                get {
                    return finished;
                }
                set {
                    finished = value;
                }
            }

            /// <summary>
            /// "Yes" or "No", if order item is finished or not.
            /// </summary>
            public string FinishedString {
                get {
                    return this.Finished ? "Yes" : "No";
                }
            }

            /// <summary>
            /// True, if order item finished successfully.
            /// </summary>
            public bool Successful {
                get {
                    return successful;
                }
                set {
                    successful = value;
                }
            }

            /// <summary>
            /// "Yes" or "No", if order item finished successfully.
            /// </summary>
            public string SuccessfulString {
                get {
                    return this.Successful ? "Yes" : "No";
                }
            }

            /// <summary>
            /// "Success", "Error" or "Not finished", depending on order item finish status.
            /// </summary>
            public string State {
                get {
                    if (this.Finished) {
                        if (this.Successful) {
                            return "Success";
                        } else {
                            return "Error";
                        }
                    } else {
                        return "Not finished";
                    }
                }
            }

            /// <summary>
            /// Error message.
            /// </summary>
            public string ErrorMessage {
                get {
                    // The label is added on read. For example, a stored "timeout" is returned as
                    // "Error message: timeout".
                    if (!string.IsNullOrEmpty(_errorMessage)) {
                        return "Error message: " + _errorMessage;
                    } else {
                        return string.Empty;
                    }
                }
                set {
                    _errorMessage = value;
                }
            }

            /// <summary>
            /// Message by the server.
            /// </summary>
            public string Output {
                get {
                    return _output;
                }
                set {
                    _output = value;
                }
            }

            /// <summary>
            /// Error message if exists, otherwise output.
            /// </summary>
            public string Message {
                get {
                    // ErrorMessage is non-empty exactly when a raw error text exists, so an error
                    // always takes precedence over Output.
                    if (!string.IsNullOrEmpty(this.ErrorMessage)) {
                        return this.ErrorMessage;
                    } else {
                        return this.Output;
                    }
                }
            }

            /// <summary>
            /// Date finished.
            /// </summary>
            public DateTime DateFinished {
                get {
                    return dateFinished;
                }
                set {
                    dateFinished = value;
                }
            }

            /// <summary>
            /// If finished, then returns the finish date, otherwise empty.
            /// </summary>
            public string DateFinishedString {
                get {
                    if (Finished) {
                        // DateFinished is ignored for unfinished items, whatever value it holds.
                        return "FinishedDate: " + App.GetFullDateTime(DateFinished);
                    } else {
                        return string.Empty;
                    }
                }
            }

            /// <summary>
            /// Color of the row, depending if item is finished and successful.
            /// </summary>
            public Brush SuccessfulBackground {
                get {
                    // Unfinished rows stay transparent whatever Successful says.
                    if (Finished) {
                        if (Successful) {
                            return successfulOrderItemBrush;
                        } else {
                            return errorOrderItemBrush;
                        }
                    } else {
                        return Brushes.Transparent;
                    }
                }
            }

        #endregion
    }

        #endregion

        #region Class constructor
        /// <summary>
        /// We initialize order content, call initialize component and bind App state to functions.
        /// </summary>
        public Orders() {
            OrdersList = new ObservableCollection<Order>();
            OrderItems = new ObservableCollection<OrderItem>();

            InitializeComponent();

            //On new login, we load order list.
            App.Connected += new App.ConnectedDelegate(App_Connected);
            //On Orders change, we also reload order list.
            App.OrdersChanged += new App.OrdersChangedDelegate(App_OrdersChanged);
        }
        #endregion
        /// <summary>
        /// App connection is established/changed, this function will show/hide the demo
        /// warning and trigger a list refresh.
        /// </summary>
        private void App_Connected(string apiUrl, string login, bool isDemo, System.Globalization.CultureInfo cultureInfo) {
            //Do we use demo server?
            if (isDemo) {
                //Show warning.
                this.Dispatcher.Invoke(new Action(delegate {
                    textBlockDemoWarning.Visibility = Visibility.Visible;
                }));
            } else {
                //If not, hide warning.
                this.Dispatcher.Invoke(new Action(delegate {
                    textBlockDemoWarning.Visibility = Visibility.Collapsed;
                }));

            }

            //Reload orders.
            RefreshOrders(false);
        }
        /// <summary>
        /// App informs us, that there is new order - so we reload order list.
        /// </summary>
        private void App_OrdersChanged() {
            //Ask credit to refresh.
            App.FireCreditMayChanged();

            // The credit refresh always happens, but reloading the list depends on the user
            // setting.
            if (Settings.Default.AutoRefreshOrders) {
                //Reload orders.
                RefreshOrders(false);
            }
        }

        private void listViewOrders_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            //Refresh selected order.
            RefreshSelectedOrder(false);
        }

        /// <summary>
        /// Reloads order list, and sets it to table.
        /// </summary>
        /// <param name="statusBar">True, if we want to show status bar (during process fill it with notification messages).</param>
        private void RefreshOrders(bool statusBar) {
            // Starts as null so the catch block can pass it on even when the call throws before
            // the out value is set.
            CommandResult xmlApiResult = null;
            try {
                // The server call runs on the calling thread. Only the collection update is
                // marshalled, because a bound ObservableCollection must be changed on the UI
                // thread.
                List<OrderGetTopItem> result = App.api.OrderGetTop(out xmlApiResult, statusBar, GET_TOP_COUNT);

                this.Dispatcher.Invoke(new Action(delegate {
                    // Clearing removes the selected row. That raises SelectionChanged with no
                    // selection, which RefreshSelectedOrder handles by returning early.
                    this.OrdersList.Clear();
                    Order order;
                    //Through every items
                    foreach (OrderGetTopItem c in result) {
                        //Create GUI order item.
                        order = new Order() {
                            ID = c.ID,
                            Status = c.Status,
                            Created = c.DateCreated
                        };

                        OrdersList.Add(order);
                    }
                }));
            } catch (Exception ex) {
                // Dispatcher.Invoke rethrows exceptions from the delegate, so a failure while
                // filling also lands here and can leave the list partly filled.
                logger.ErrorException(string.Empty, ex);
                App.ShowError(xmlApiResult, ex);
            }
        }
        
        /// <summary>
        /// Refreshes currently selected order.
        /// </summary>
        /// <param name="statusBar">If true, status bar will show notification messages.</param>
        private void RefreshSelectedOrder(bool statusBar) {
            //If there is no selected order...
            if (listViewOrders.SelectedItem == null) {
                // With nothing selected, no request is made and the items table keeps its previous
                // contents.
                return;
            }

            CommandResult xmlApiResult = null;
            try {
                App.FireCreditMayChanged();
                // SelectedItem is read outside the Dispatcher, so this method must be called on
                // the UI thread. Both callers are UI event handlers.
                Order selectedOrder = (Order)listViewOrders.SelectedItem;
                OrderInfoResult result = App.api.OrderInfo(out xmlApiResult, statusBar, selectedOrder.ID);

                this.Dispatcher.Invoke(new Action(delegate {
                    //First, change order status (in order list).
                    selectedOrder.Status = result.Status;

                    OrderItems.Clear();
                    // Item numbers are positions in the server result, starting at 1, not server
                    // IDs. Three items are shown as 1, 2, 3.
                    int counter = 0;
                    OrderItem orderItem;
                    foreach (OrderInfoResultItem oiri in result.Items) {
                        //Count items.
                        counter++;

                        //Create GUI order item.
                        orderItem = new OrderItem() {
                            Description = oiri.Description,
                            DateFinished = oiri.DateFinished,
                            Finished = oiri.Finished,
                            Successful = oiri.Successful,
                            ErrorMessage = oiri.ErrorMessage,
                            Output = oiri.Output,
                            ID = counter,
                        };

                        OrderItems.Add(orderItem);
                    }

                    //Update user interface - show order items table,
                    //and set each column width, to fit the data.

                    textBlockItems.Visibility = Visibility.Visible;
                    // These become visible after the first successful load and are never hidden
                    // again.
                    buttonRefreshOrder.Visibility = Visibility.Visible;
                    scrollViewerItems.Visibility = Visibility.Visible;

                    GridView gv = listViewItems.View as GridView;
                    if (gv != null) {
                        foreach (var c in gv.Columns) {
                            // An auto-sized GridView column only measures itself on first display.
                            // Setting a concrete width and then NaN forces a re-measure so the
                            // columns fit the new rows. Assigning NaN alone is no change when the
                            // width is already NaN.
                            c.Width = c.ActualWidth;
                            c.Width = double.NaN;
                        }
                    }
                }));
            } catch (Exception ex) {
                logger.ErrorException(string.Empty, ex);
                App.ShowError(xmlApiResult, ex);
            }
        }
        /// <summary>
        /// Refreshes order list, with status bar.
        /// </summary>
        private void buttonRefresh_Click(object sender, RoutedEventArgs e) {
            //Ask credit to refresh.
            App.FireCreditMayChanged();

            //Reload orders.
            RefreshOrders(true);
        }

        private void buttonRefreshOrder_Click(object sender, RoutedEventArgs e) {
            //Refresh selected order.
            RefreshSelectedOrder(true);
        }

        /// <summary>
        /// Handles copying of TextBlock text, into clipboard.
        /// </summary>
        private void CopyCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            // The parameter is the TextBlock that opened the context menu. Any other parameter
            // makes "as" return null and the Text access throw.
            Clipboard.SetText((e.Parameter as TextBlock).Text);
        }

        /// <summary>
        /// Command can execute always.
        /// </summary>
        private void CopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Copy stays enabled even when the message is empty.
            e.CanExecute = true;
        }
    }
}
