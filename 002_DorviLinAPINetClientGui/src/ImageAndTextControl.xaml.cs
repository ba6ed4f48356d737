using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorviLin.API.NetClient.Gui {
    /// <summary>
    /// Interaction logic for ImageAndTextControl.xaml
    /// </summary>
    public partial class ImageAndTextControl : UserControl {
        /// <summary>
        /// Reference to the Image control.
        /// </summary>
        public Image Image {
            // The accessors expose the named XAML elements, which are null until
            // InitializeComponent has run.
            get {
                return image;
            }
        }

        /// <summary>
        /// Reference to the TextControl.
        /// </summary>
        public TextBlock TextBlock {
            get {
                return textBlock;
            }
        }

        /// <summary>
        /// Text value shortcut (reference to textBlock.Text)
        /// </summary>
        public string Text {
            // Text and ImageSource are plain CLR wrappers, not dependency properties. They can be
            // set from code but cannot be targets of bindings or styles.
            get {
                return textBlock.Text;
            }
            set {
                textBlock.Text = value;
            }
        }

        /// <summary>
        /// Image source (reference to image.Source)
        /// </summary>
        public ImageSource ImageSource {
            get {
                return image.Source;
            }
            set {
                image.Source = value;
            }
        }

        public ImageAndTextControl() {
            InitializeComponent();
        }
    }
}
