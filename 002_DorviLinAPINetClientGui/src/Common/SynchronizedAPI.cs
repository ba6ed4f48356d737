/*
 * Serializes calls to one API client object across threads and records each call as a
 * CommandResult. Reset builds the client from credentials and settings. Each command method then
 * takes a shared Mutex in BeginCommand, calls the matching API method, and in a finally block runs
 * CommitCommand. CommitCommand copies the client's last command, request URL, response XML, error
 * code and message into the result, times the call, sets success from the error code and releases
 * the Mutex. After that release, CommandExecuted receives the same result object the caller gets
 * through its out parameter.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;

namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// One instance owns one API object and one mutex. Calls through it from any number of threads
    /// therefore run one at a time, and the Last* values read at commit belong to the call that
    /// just ran.
    /// </summary>
    public class SynchronizedAPI
    {
        /// <summary>
        /// This is 10000 ms, or 10 seconds. It limits only the wait for the mutex before a command
        /// starts, not how long the API call itself may take once it is running.
        /// </summary>
        public const int WAIT_TIMEOUT_MS = 10000;

        /// <summary>
        /// Handlers get the finished CommandResult, including results whose error code marks a
        /// failure and results of calls whose API method threw.
        /// </summary>
        public delegate void CommandExecutedDelegate(CommandResult cmd);
        /// <summary>
        /// Raised on the thread that ran the command, after the mutex has been released. A handler
        /// may therefore start another command without blocking on this one.
        /// </summary>
        public event CommandExecutedDelegate CommandExecuted;

        /// <summary>
        /// Stays null until Reset runs. Only Reset assigns it, and always to a new object, so once
        /// set it never becomes null again.
        /// </summary>
        private API api = null;
        /// <summary>
        /// Each command owns this mutex from BeginCommand to CommitCommand. A Mutex must be
        /// released by the thread that acquired it. That holds here because both calls happen
        /// inside the same public method on the same thread. A thread that already owns it can
        /// acquire it again without blocking.
        /// </summary>
        private Mutex cmdMutex = new Mutex();

        /// <summary>
        /// Kept so that Login can build the culture from it. Reset changes it, but the culture
        /// itself is only rebuilt by Login.
        /// </summary>
        private string language = null;
        /// <summary>
        /// Null before the first Login, and null after any Login that ran while the language was
        /// null or empty.
        /// </summary>
        private CultureInfo culture = null;
        /// <summary>
        /// The password given to Reset is handed straight to the API constructor. Only the login
        /// name is kept on this object.
        /// </summary>
        private string login = null;

        private bool isdemo = false;
        private string apiurl = null;

        /// <summary>
        /// Replaces the API object with one built from these arguments and records the non-secret
        /// settings for the read-only properties. It does not touch the mutex and does not clear
        /// CultureInfo. The culture from an earlier Login stays in place until Login runs again.
        /// </summary>
        public void Reset(string login, string password, bool isDemo, string apiUrl, string language)
        {
            this.api = new API(login, password, isDemo, apiUrl, language);

            this.UserLogin = login;

            this.Language = language;
            this.IsDemo = isDemo;
            this.ApiUrl = apiUrl;
        }

        /// <summary>
        /// True once Reset has run at least once. Each command method dereferences the API object,
        /// so commands need Ready to be true.
        /// </summary>
        public bool Ready
        {
            get
            {
                return this.api != null;
            }
        }

        public string Language
        {
            get { return this.language; }
            private set { this.language = value; }
        }

        /// <summary>
        /// Rebuilt from Language only inside Login, after the API login call returns without
        /// throwing. If that call throws, the previous culture is left unchanged.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get { return this.culture; }
            private set { this.culture = value; }
        }

        public string UserLogin
        {
            get { return this.login; }
            private set { this.login = value; }
        }

        public bool IsDemo
        {
            get { return this.isdemo; }
            private set { this.isdemo = value; }
        }

        public string ApiUrl
        {
            get { return this.apiurl; }
            private set { this.apiurl = value; }
        }

        /// <summary>
        /// Every successful call must be paired with exactly one CommitCommand on the same thread.
        /// Otherwise the mutex stays owned and other threads time out after 10 seconds.
        /// </summary>
        private CommandResult BeginCommand()
        {
            // Blocks up to WAIT_TIMEOUT_MS while another thread's command holds the mutex. When the
            // wait runs out, the command is not run, committed nor announced. Started is taken
            // after the wait, so time spent waiting is not counted in Duration.
            if (!cmdMutex.WaitOne(WAIT_TIMEOUT_MS))
                throw new TimeoutException("Another command is still running.");

            CommandResult ret = new CommandResult();
            ret.Started = DateTime.Now;

            return ret;
        }

        /// <summary>
        /// StatusBar is only stored on the result here. Nothing in this class reads it; it travels
        /// to the caller and to CommandExecuted handlers.
        /// </summary>
        private CommandResult BeginCommand(bool statusBar)
        {
            CommandResult ret = BeginCommand();
            if (ret != null)
                ret.StatusBar = statusBar;

            return ret;
        }

        /// <summary>
        /// Runs while the mutex is still held, so the API object's Last* values cannot be
        /// overwritten by another command started through this wrapper. The release is the final
        /// step and happens whether or not a result was passed in.
        /// </summary>
        private void CommitCommand(CommandResult cmdResult)
        {
            if (cmdResult != null)
            {
                // These three values describe the API object's most recent request, taken as they
                // stand after the call returned or threw.
                cmdResult.Command = api.LastCommand;
                cmdResult.RequestUrl = api.LastRequest;
                cmdResult.ResponseXml = api.LastResponse;

                cmdResult.Code = api.LastErrorCode;
                cmdResult.Message = api.LastErrorMessage;

                // Duration is wall-clock time from after the mutex was acquired to this point. For
                // example, Started at 10:00:00.000 and Finished at 10:00:01.250 give 1.25 seconds.
                cmdResult.Finished = DateTime.Now;
                cmdResult.Duration = cmdResult.Finished.Subtract(cmdResult.Started);

                // Success is a half-open range: codes 1000 through 1999 count as successful. So
                // 1000 and 1999 give true, while 2000, 999 or 0 give false. The Code field still
                // keeps the exact value for callers that need more detail.
                if (this.api.LastErrorCode >= 1000 && this.api.LastErrorCode < 2000)
                {
                    cmdResult.Successful = true;
                }
                else
                {
                    cmdResult.Successful = false;
                }
            }

            // Releasing only after every field is filled keeps another thread from starting a
            // command that would change the API's Last* values before they are copied.
            this.cmdMutex.ReleaseMutex();
        }

        /// <summary>
        /// Unlike the other commands, this one also rebuilds CultureInfo after the remote login
        /// succeeds.
        /// </summary>
        public void Login(out CommandResult cmdResult, bool statusBar)
        {
            // Assigned before the try. The caller's variable therefore already refers to the
            // result when the login call throws, and after the finally it holds the committed
            // values.
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.Login();

                // A null or empty language leaves the culture null instead of using the invariant
                // culture. For a non-empty name, the CultureInfo constructor throws an
                // ArgumentException-derived exception if the name is unknown. That happens after
                // the API login already ran, and the finally block still commits and raises the
                // event.
                if (String.IsNullOrEmpty(this.Language))
                    this.CultureInfo = null;
                else
                    this.CultureInfo = new CultureInfo(this.Language);
            }
            finally
            {
                // The commit comes first so the mutex is free and the result complete before
                // handlers run. If a handler throws, C# finally semantics let that exception
                // replace the method's pending exception.
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// Each public command below follows the same Begin, call, Commit, raise-event shape. A
        /// change to that sequence has to be repeated in every one of them.
        /// </summary>
        public VersionResult Version(out CommandResult cmdResult, bool statusBar)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                // The return value is evaluated before the finally block runs. The result
                // therefore records the Last* values of this Version call, and the caller gets
                // both only after the event has been raised.
                return this.api.Version();
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public CreditInfoResult CreditInfo(out CommandResult cmdResult, bool statusBar)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.CreditInfo();
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public CreditPaymentDetailsResult CreditPaymentDetails(out CommandResult cmdResult, bool statusBar)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.CreditPaymentDetails();
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// count is passed to the API unchanged, including null. This class gives null no meaning
        /// of its own.
        /// </summary>
        public List<OrderGetTopItem> OrderGetTop(out CommandResult cmdResult, bool statusBar, int? count)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.OrderGetTop(count);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public OrderInfoResult OrderInfo(out CommandResult cmdResult, bool statusBar, int orderID)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.OrderInfo(orderID);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// The dictionary is whatever the API method returns; this wrapper neither copies nor
        /// re-sorts it.
        /// </summary>
        public SortedDictionary<string, DateTime> DomainGetAll(out CommandResult cmdResult, bool statusBar, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainGetAll(tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// The returned bool and cmdResult.Successful come from different sources. The bool is the
        /// API method's answer, while Successful comes only from the error-code range checked in
        /// CommitCommand.
        /// </summary>
        public bool DomainCheck(out CommandResult cmdResult, bool statusBar, string name, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainCheck(name, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public DomainInfoResult DomainInfo(out CommandResult cmdResult, bool statusBar, string name, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainInfo(name, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// This command returns nothing. The outcome reaches the caller only through cmdResult's
        /// Code, Message and Successful, or through an exception from the API call.
        /// </summary>
        public void DomainCreate(out CommandResult cmdResult, bool statusBar, string name, string tld, int years, string owner, string nsset, List<string> dnsServers, string admin)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainCreate(name, tld, years, owner, nsset, dnsServers, admin);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// expiration is forwarded as given. Its DateTime kind and time of day are not adjusted
        /// here.
        /// </summary>
        public void DomainRenew(out CommandResult cmdResult, bool statusBar, string name, string tld, DateTime expiration, int years)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainRenew(name, tld, expiration, years);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DomainSendAuthInfo(out CommandResult cmdResult, bool statusBar, string name, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainSendAuthInfo(name, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// authInfo comes before owner. Since all of these parameters are strings, a call that
        /// swaps two of them still compiles but sends the wrong values.
        /// </summary>
        public void DomainUpdate(out CommandResult cmdResult, bool statusBar, string name, string tld, string authInfo, string owner, string nsset, List<string> dnsServers, string admin)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainUpdate(name, tld, authInfo, owner, nsset, dnsServers, admin);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DomainTransfer(out CommandResult cmdResult, bool statusBar, string name, string tld, string authInfo)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainTransfer(name, tld, authInfo);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<string> DomainContactGetAll(out CommandResult cmdResult, bool statusBar, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainContactGetAll(tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public bool DomainContactCheck(out CommandResult cmdResult, bool statusBar, string id, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainContactCheck(id, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public DomainContactInfoResult DomainContactInfo(out CommandResult cmdResult, bool statusBar, string id, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainContactInfo(id, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// The many string parameters are passed positionally in exactly the order of the API
        /// method. Reordering them here or in the call compiles without error but mixes up the
        /// contact fields.
        /// </summary>
        public void DomainContactCreate(out CommandResult cmdResult, bool statusBar, string id, string tld, string name, string organization, string city, string street, string postalCode, string countryCode, string state, string email, string phone, string vat, string fax, string notifyEmail, string identType, string identValue, List<string> hideWhois)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainContactCreate(id, tld, name, organization, city, street, postalCode, countryCode, state, email, phone, vat, fax, notifyEmail, identType, identValue, hideWhois);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DomainContactSendAuthInfo(out CommandResult cmdResult, bool statusBar, string id, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainContactSendAuthInfo(id, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// Unlike DomainContactCreate, this takes authInfo and has no name or organization
        /// parameter. The positional string order must still match the API method exactly.
        /// </summary>
        public void DomainContactUpdate(out CommandResult cmdResult, bool statusBar, string id, string tld, string authInfo, string city, string street, string postalCode, string countryCode, string state, string email, string phone, string vat, string fax, string notifyEmail, string identType, string identValue, List<string> hideWhois)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainContactUpdate(id, tld, authInfo, city, street, postalCode, countryCode, state, email, phone, vat, fax, notifyEmail, identType, identValue, hideWhois);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DomainContactTransfer(out CommandResult cmdResult, bool statusBar, string id, string tld, string authInfo)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainContactTransfer(id, tld, authInfo);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<string> DomainNssetGetAll(out CommandResult cmdResult, bool statusBar, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainNssetGetAll(tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public bool DomainNssetCheck(out CommandResult cmdResult, bool statusBar, string id, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainNssetCheck(id, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public DomainNssetInfoResult DomainNssetInfo(out CommandResult cmdResult, bool statusBar, string id, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DomainNssetInfo(id, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// reportLevel and the server list are passed through without checks; any validation
        /// happens inside the API method.
        /// </summary>
        public void DomainNssetCreate(out CommandResult cmdResult, bool statusBar, string id, string tld, string tech, int reportLevel, List<DomainNssetDnsServer> dnsServers)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainNssetCreate(id, tld, tech, reportLevel, dnsServers);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DomainNssetSendAuthInfo(out CommandResult cmdResult, bool statusBar, string id, string tld)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainNssetSendAuthInfo(id, tld);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// Same argument order as DomainNssetCreate, with authInfo inserted after tld.
        /// </summary>
        public void DomainNssetUpdate(out CommandResult cmdResult, bool statusBar, string id, string tld, string authInfo, string tech, int reportLevel, List<DomainNssetDnsServer> dnsServers)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainNssetUpdate(id, tld, authInfo, tech, reportLevel, dnsServers);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DomainNssetTransfer(out CommandResult cmdResult, bool statusBar, string id, string tld, string authInfo)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DomainNssetTransfer(id, tld, authInfo);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<WebhostingInfoResult> WebhostingGetAll(out CommandResult cmdResult, bool statusBar)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.WebhostingGetAll();
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public WebhostingInfoResult WebhostingInfo(out CommandResult cmdResult, bool statusBar, string webhostingDomain)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.WebhostingInfo(webhostingDomain);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<string> WebhostingGetAllPlans(out CommandResult cmdResult, bool statusBar)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.WebhostingGetAllPlans();
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// period is a string here and is forwarded unchanged. This wrapper does not parse it or
        /// check it against the plans from WebhostingGetAllPlans.
        /// </summary>
        public void WebhostingCreate(out CommandResult cmdResult, bool statusBar, string domain, string plan, string period)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.WebhostingCreate(domain, plan, period);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<DatabaseInfoResult> DatabaseGetAll(out CommandResult cmdResult, bool statusBar, string domain)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DatabaseGetAll(domain);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// The password goes straight to the API call and is not kept on this object. The returned
        /// string is whatever the API method produces.
        /// </summary>
        public string DatabaseCreate(out CommandResult cmdResult, bool statusBar, string domain, string password)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DatabaseCreate(domain, password);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public DatabaseInfoResult DatabaseInfo(out CommandResult cmdResult, bool statusBar, string domain, string name)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DatabaseInfo(domain, name);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// Like DatabaseCreate, this returns the API's string result directly. The request URL,
        /// response XML and error code end up on cmdResult.
        /// </summary>
        public string DatabaseBackup(out CommandResult cmdResult, bool statusBar, string domain, string name)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.DatabaseBackup(domain, name);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void DatabaseChangePassword(out CommandResult cmdResult, bool statusBar, string domain, string name, string password)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.DatabaseChangePassword(domain, name, password);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<EmailInfoResult> EmailGetAll(out CommandResult cmdResult, bool statusBar, string domain)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.EmailGetAll(domain);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// admin is forwarded as is. EmailUpdate below takes the same parameters in the same order.
        /// </summary>
        public void EmailCreate(out CommandResult cmdResult, bool statusBar, string domain, string login, string password, bool admin)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.EmailCreate(domain, login, password, admin);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void EmailUpdate(out CommandResult cmdResult, bool statusBar, string domain, string login, string password, bool admin)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.EmailUpdate(domain, login, password, admin);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void EmailDelete(out CommandResult cmdResult, bool statusBar, string domain, string login)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.EmailDelete(domain, login);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public List<FtpInfoResult> FtpGetAll(out CommandResult cmdResult, bool statusBar, string domain)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                return this.api.FtpGetAll(domain);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// directory is the only parameter that differs from FtpUpdate. Both go through the same
        /// locking and commit path.
        /// </summary>
        public void FtpCreate(out CommandResult cmdResult, bool statusBar, string domain, string login, string password, string directory)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.FtpCreate(domain, login, password, directory);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        public void FtpUpdate(out CommandResult cmdResult, bool statusBar, string domain, string login, string password)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.FtpUpdate(domain, login, password);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }

        /// <summary>
        /// The last command follows the same Begin, call, Commit, raise-event order as the rest, so
        /// the mutex is released even when the delete throws.
        /// </summary>
        public void FtpDelete(out CommandResult cmdResult, bool statusBar, string domain, string login)
        {
            cmdResult = BeginCommand(statusBar);
            try
            {
                this.api.FtpDelete(domain, login);
            }
            finally
            {
                CommitCommand(cmdResult);

                if (CommandExecuted != null)
                    CommandExecuted(cmdResult);
            }
        }
    }
}
