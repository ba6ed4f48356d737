using System.Windows;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// Interaction logic for ComplexErrorWindow.xaml: an error message with the command result and
    /// exception behind it as details.
    /// </summary>
    public partial class ComplexErrorWindow : Window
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

        public string Details
        {
            set
            {
                textBoxDetails.Text = value;
            }
            get
            {
                return textBoxDetails.Text;
            }
        }

        public ComplexErrorWindow()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
