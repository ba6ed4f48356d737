using System.Windows.Controls;
using System.Xml.Linq;

namespace DorviLin.API.NetClient.Gui.Panels
{
    /// <summary>
    /// The base of every panel of the main window. The main window saves each panel's state into
    /// one layout document on closing and hands it back at the next start.
    /// </summary>
    public class BasePanel : UserControl
    {
        /// <summary>
        /// Restores the panel from its section of the layout document.
        /// </summary>
        public virtual void LoadState(XElement docRoot)
        {
        }

        /// <summary>
        /// Adds the panel's section to the layout document.
        /// </summary>
        public virtual void SaveState(XElement docRoot)
        {
        }
    }
}
