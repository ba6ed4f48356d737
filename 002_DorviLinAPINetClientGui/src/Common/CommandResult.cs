using System;

namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// The record of one API command, filled by SynchronizedAPI: what was sent, what came back and
    /// how long it took.
    /// </summary>
    public class CommandResult
    {
        public DateTime Started { get; set; }
        public DateTime Finished { get; set; }
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// True when the command's outcome is meant for the status bar.
        /// </summary>
        public bool StatusBar { get; set; }

        public string Command { get; set; }
        public string RequestUrl { get; set; }
        public string ResponseXml { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public bool Successful { get; set; }

        /// <summary>
        /// The details shown with an error: command, code, message, request and response.
        /// </summary>
        public override string ToString()
        {
            return "Command: " + this.Command + Environment.NewLine +
                "Code: " + this.Code + Environment.NewLine +
                "Message: " + this.Message + Environment.NewLine +
                "Request: " + this.RequestUrl + Environment.NewLine +
                "Response: " + this.ResponseXml;
        }
    }
}
