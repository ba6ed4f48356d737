using System;

namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// A webhosting of the account, as the webhosting combo shows it.
    /// </summary>
    public class Webhosting : ICloneable
    {
        public string Domain { get; set; }
        public string Plan { get; set; }
        public WebhostingPeriod Period { get; set; }
        public DateTime Created { get; set; }
        public DateTime PaidTo { get; set; }
        public string Server { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
