using System.Windows.Controls;

namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// The button of every window and panel.
    /// </summary>
    public class ButtonWithIcon : Button
    {
    }
}
