/*
 * Defines two routed UI commands, DockWindowShow and Settings, created once in the static
 * constructor; each carries its display text and has GuiCommands as owner type.
 */
using System.Windows.Input;

namespace DorviLin.API.NetClient.Gui.Common
{
    public static class GuiCommands
    {
        public static RoutedUICommand DockWindowShow { get; private set; }
        public static RoutedUICommand Settings { get; private set; }

        static GuiCommands()
        {
            DockWindowShow = new RoutedUICommand("Show/hide the window", "DockWindowShow", typeof(GuiCommands));
            Settings = new RoutedUICommand("Edit settings", "Settings", typeof(GuiCommands));
        }
    }
}
