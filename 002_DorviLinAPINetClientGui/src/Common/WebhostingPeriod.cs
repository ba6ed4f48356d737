namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// The period a webhosting is paid for, as the API gives it (a number of months).
    /// </summary>
    public class WebhostingPeriod
    {
        public string Value { get; private set; }

        public WebhostingPeriod(string value)
        {
            this.Value = value;
        }

        public override string ToString()
        {
            return this.Value + (this.Value == "1" ? " month" : " months");
        }
    }
}
