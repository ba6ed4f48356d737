namespace DorviLin.API.NetClient.Gui
{
    /// <summary>
    /// An error with nothing more to show than its message.
    /// </summary>
    public class SimpleErrorWindow : MessageWindow
    {
        public SimpleErrorWindow()
        {
            this.Title = "Error";
        }
    }
}
