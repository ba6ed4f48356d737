namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// An item of the TLD combo boxes.
    /// </summary>
    public class Tld
    {
        public string Name { get; set; }
    }
}
