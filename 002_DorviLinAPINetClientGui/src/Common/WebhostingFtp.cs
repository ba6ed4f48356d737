namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// An FTP login of a webhosting, a row of the Ftps panel.
    /// </summary>
    public class WebhostingFtp
    {
        public string Login { get; set; }
        public string Directory { get; set; }
    }
}
