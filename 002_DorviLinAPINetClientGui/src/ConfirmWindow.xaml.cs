/*
 * A yes/no prompt: the caller sets Message, shows the window and reads Confirmed once it has
 * closed.
 */
using System.Windows;
using DorviLin.API.NetClient.Gui.Common;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// Interaction logic for ConfirmWindow.xaml
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        /// <summary>
        /// Reads and writes the message text block directly, so the text can be set any time after
        /// construction.
        /// </summary>
        public string Message
        {            
            set
            {
                textBlockMessage.Text = value;
            }
            get
            {
                return textBlockMessage.Text;
            }
        }

        bool confirmed;
        public bool Confirmed
        {
            get { return this.confirmed; }
            private set { this.confirmed = value; }
        }
        
        public ConfirmWindow()
        {
            InitializeComponent();

            this.Confirmed = false;            
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            // Confirmed turns true only here; the No button or closing the window any other way
            // leaves the false set in the constructor.
            this.Confirmed = true;
            this.Close();            
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
