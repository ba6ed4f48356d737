/*
 * Shows a text in a window whose OK button closes it. Message reads and writes the XAML text block
 * directly, so it works only after InitializeComponent has run in the constructor.
 */
using System.Windows;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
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

        public MessageWindow()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
