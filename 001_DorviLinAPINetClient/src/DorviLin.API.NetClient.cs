/*
 * Implements a registrar API client in which every public method passes a command name and flat
 * name/value pairs to Execute. Execute adds the session id, builds the URL with
 * ProtocolFunctions.BuildQuery, sends a blocking GET, parses the XML reply and records the outcome
 * in the Last* members. It then throws APIException or returns the data element, which callers
 * read with ProtocolFunctions.Read or by hand. Login has to run first: until it does, sessionId is
 * null and BuildQuery leaves sessionid out of every request. The Last* members describe only the
 * most recent command.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Linq;
using DorviLin.API.NetClient.Functions;

namespace DorviLin.API.NetClient
{
    /// <summary>
    /// Thrown by every API command whose response code is outside 1000-1999, and when the HTTP
    /// call itself fails (Code 0).
    /// </summary>
    public class APIException : Exception
    {
        /// <summary>
        /// The code element of the response, or 0 when the request, the reading of the body or the
        /// parsing of the XML failed.
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// Execute passes null as innerException for an error code the API returned, and the caught
        /// exception for a failed call.
        /// </summary>
        public APIException(int code, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Code = code;
        }
    }

    /// <summary>
    /// Client of the registrar's XML API. Each command is one HTTP GET of the API URL with the
    /// command and its parameters in the query string; the outcome of the last command stays in
    /// the Last* members, also when the command throws.
    /// </summary>
    public class API
    {
        /// <summary>
        /// Static, so one HttpClient serves all API instances; no per-instance headers are set on
        /// it.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        private readonly string login;
        private readonly string password;
        private readonly bool isDemo;
        private readonly string apiUrl;
        private readonly string language;

        /// <summary>
        /// Null until Login stores the returned sessionid; a null value is skipped by BuildQuery,
        /// so no sessionid pair is sent at all.
        /// </summary>
        private string sessionId = null;

        /// <summary>
        /// Execute sets LastCommand and LastRequest before sending and clears the other three, so
        /// no value from an earlier command survives a failure.
        /// </summary>
        public string LastCommand { get; private set; }
        public string LastRequest { get; private set; }
        public string LastResponse { get; private set; }
        public int LastErrorCode { get; private set; }
        public string LastErrorMessage { get; private set; }

        /// <summary>
        /// Only stores the settings; nothing is sent until Login or another command runs.
        /// </summary>
        public API(string login, string password, bool isDemo, string apiUrl, string language)
        {
            this.login = login;
            this.password = password;
            this.isDemo = isDemo;
            // May already contain a query string; Execute then joins the command with "&" instead
            // of "?".
            this.apiUrl = apiUrl;
            this.language = language;
        }

        /// <summary>
        /// Sends the command with its name/value pairs and returns the response's data element
        /// (empty when the response has none).
        /// </summary>
        private XElement Execute(string command, params object[] parameters)
        {
            // Every command except login gets the pair sessionid/id prepended. For example,
            // Execute("order-info", "orderid", 5) sends the pairs sessionid, id, orderid, 5 in
            // that order.
            if (command != "login")
            {
                object[] withSession = new object[parameters.Length + 2];
                withSession[0] = "sessionid";
                withSession[1] = this.sessionId;
                parameters.CopyTo(withSession, 2);
                parameters = withSession;
            }

            this.LastCommand = command;
            // An apiUrl without "?" gives apiUrl + "?command=order-info&sessionid=...&orderid=5";
            // one that already has a query gets "&command=..." appended.
            this.LastRequest = this.apiUrl + (this.apiUrl.Contains("?") ? "&" : "?") + ProtocolFunctions.BuildQuery(command, parameters);
            this.LastResponse = null;
            this.LastErrorCode = 0;
            this.LastErrorMessage = null;

            XElement response;
            try
            {
                // Blocks the calling thread until the whole response has been read; no timeout is
                // set here beyond the HttpClient default.
                using (HttpResponseMessage httpResponse = httpClient.GetAsync(this.LastRequest).GetAwaiter().GetResult())
                {
                    // A status outside 2xx throws HttpRequestException, which the catch below
                    // turns into an APIException with code 0.
                    httpResponse.EnsureSuccessStatusCode();
                    this.LastResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }

                // A body that is not XML, or a missing code element (casting a null XElement to
                // int throws ArgumentNullException), also ends in the catch with code 0.
                // LastResponse keeps the text that was read.
                response = XElement.Parse(this.LastResponse);
                this.LastErrorCode = (int)response.Element("code");
                this.LastErrorMessage = (string)response.Element("message");
            }
            catch (Exception ex)
            {
                // Overwrites any code already parsed, so a failure inside the block always reports
                // code 0 with the exception's message.
                this.LastErrorCode = 0;
                this.LastErrorMessage = ex.Message;
                throw new APIException(0, ex.Message, ex);
            }

            // Only 1000 to 1999 counts as success. For example, 1000 returns the data and 2001
            // throws with the response's message and no inner exception.
            if (this.LastErrorCode < 1000 || this.LastErrorCode >= 2000)
                throw new APIException(this.LastErrorCode, this.LastErrorMessage, null);

            // A successful reply without a data element yields an empty one, so callers' Element
            // lookups return null and Read gives defaults instead of failing.
            return response.Element("data") ?? new XElement("data");
        }

        /// <summary>
        /// Builds the id/tld pairs followed by one dns/ip pair per server; a null list adds no
        /// servers. Servers ns1 with an address and ns2 without it give
        /// dns=ns1&amp;ip=&lt;address&gt;&amp;dns=ns2&amp;ip=. The empty string is not null, so
        /// BuildQuery keeps it and each dns stays paired with its ip.
        /// </summary>
        private static List<object> DnsServerParameters(string id, string tld, List<DomainNssetDnsServer> dnsServers)
        {
            List<object> parameters = new List<object>() { "id", id, "tld", tld };
            if (dnsServers != null)
            {
                // Each server sends a dns and an ip, the ip empty where the server has no address.
                foreach (DomainNssetDnsServer server in dnsServers)
                {
                    parameters.AddRange(new object[] { "dns", server.Name, "ip", server.Address == null ? string.Empty : server.Address.ToString() });
                }
            }

            return parameters;
        }

        #region Session, version and credit

        /// <summary>
        /// Must succeed before other commands can carry a session. If the reply has no sessionid
        /// element, sessionId becomes null again.
        /// </summary>
        public void Login()
        {
            // The demo flag is sent as 1 or 0 by FormatValue.
            XElement data = Execute("login", "login", this.login, "password", this.password, "lang", this.language, "demo", this.isDemo);
            this.sessionId = (string)data.Element("sessionid");
        }

        /// <summary>
        /// Read fills the public fields of VersionResult from data. The results element is then
        /// walked by hand, and each child adds its code and message to Results.
        /// </summary>
        public VersionResult Version()
        {
            XElement data = Execute("version");
            VersionResult result = ProtocolFunctions.Read<VersionResult>(data);
            foreach (XElement item in data.Elements("results").Elements())
            {
                result.Results.Add((int)item.Element("code"), (string)item.Element("message"));
            }

            return result;
        }

        public CreditInfoResult CreditInfo()
        {
            return ProtocolFunctions.Read<CreditInfoResult>(Execute("credit-info"));
        }

        public CreditPaymentDetailsResult CreditPaymentDetails()
        {
            return ProtocolFunctions.Read<CreditPaymentDetailsResult>(Execute("credit-payment-details"));
        }

        #endregion

        #region Orders

        public List<OrderGetTopItem> OrderGetTop(int? count)
        {
            // A null count is left out of the query entirely.
            return ProtocolFunctions.Read<List<OrderGetTopItem>>(Execute("order-get-top", "count", count));
        }

        public OrderInfoResult OrderInfo(int orderID)
        {
            return ProtocolFunctions.Read<OrderInfoResult>(Execute("order-info", "orderid", orderID));
        }

        #endregion

        #region Domains

        /// <summary>
        /// Sorted by domain name. A repeated name makes SortedDictionary.Add throw
        /// ArgumentException, and a missing expiration element gives default(DateTime).
        /// </summary>
        public SortedDictionary<string, DateTime> DomainGetAll(string tld)
        {
            SortedDictionary<string, DateTime> result = new SortedDictionary<string, DateTime>();
            foreach (XElement domain in Execute("domain-get-all", "tld", tld).Elements())
            {
                result.Add((string)domain.Element("name"), ProtocolFunctions.Read<DateTime>(domain.Element("expiration")));
            }

            return result;
        }

        /// <summary>
        /// True when the domain exists, i.e. is taken.
        /// </summary>
        public bool DomainCheck(string name, string tld)
        {
            // Read gives true only for the text "1"; any other text, or a missing exists element,
            // gives false.
            return ProtocolFunctions.Read<bool>(Execute("domain-check", "name", name, "tld", tld).Element("exists"));
        }

        public DomainInfoResult DomainInfo(string name, string tld)
        {
            return ProtocolFunctions.Read<DomainInfoResult>(Execute("domain-info", "name", name, "tld", tld));
        }

        /// <summary>
        /// Each entry of dnsServers becomes its own dnsservers pair, in list order. Null arguments,
        /// such as nsset or admin, are omitted from the request.
        /// </summary>
        public void DomainCreate(string name, string tld, int years, string owner, string nsset, List<string> dnsServers, string admin)
        {
            Execute("domain-create", "name", name, "tld", tld, "years", years, "owner", owner, "nsset", nsset, "dnsservers", dnsServers, "admin", admin);
        }

        public void DomainRenew(string name, string tld, DateTime expiration, int years)
        {
            // The expiration is sent as yyyy-MM-dd in the invariant culture.
            Execute("domain-renew", "name", name, "tld", tld, "expiration", expiration, "years", years);
        }

        public void DomainSendAuthInfo(string name, string tld)
        {
            Execute("domain-send-auth-info", "name", name, "tld", tld);
        }

        public void DomainUpdate(string name, string tld, string authInfo, string owner, string nsset, List<string> dnsServers, string admin)
        {
            Execute("domain-update", "name", name, "tld", tld, "authinfo", authInfo, "owner", owner, "nsset", nsset, "dnsservers", dnsServers, "admin", admin);
        }

        public void DomainTransfer(string name, string tld, string authInfo)
        {
            Execute("domain-transfer", "name", name, "tld", tld, "authinfo", authInfo);
        }

        #endregion

        #region Contacts

        /// <summary>
        /// Each child element of data becomes one string, its text.
        /// </summary>
        public List<string> DomainContactGetAll(string tld)
        {
            return ProtocolFunctions.Read<List<string>>(Execute("domain-contact-get-all", "tld", tld));
        }

        public bool DomainContactCheck(string id, string tld)
        {
            return ProtocolFunctions.Read<bool>(Execute("domain-contact-check", "id", id, "tld", tld).Element("exists"));
        }

        public DomainContactInfoResult DomainContactInfo(string id, string tld)
        {
            return ProtocolFunctions.Read<DomainContactInfoResult>(Execute("domain-contact-info", "id", id, "tld", tld));
        }

        public void DomainContactCreate(string id, string tld, string name, string organization, string city, string street, string postalCode, string countryCode, string state, string email, string phone, string vat, string fax, string notifyEmail, string identType, string identValue, List<string> hideWhois)
        {
            // hideWhois repeats the hidewhois parameter once per item; any null argument is left
            // out, so only the given fields are sent.
            Execute("domain-contact-create", "id", id, "tld", tld, "name", name, "organization", organization, "city", city, "street", street,
                "postalcode", postalCode, "countrycode", countryCode, "state", state, "email", email, "phone", phone, "vat", vat, "fax", fax,
                "notifyemail", notifyEmail, "identtype", identType, "identvalue", identValue, "hidewhois", hideWhois);
        }

        public void DomainContactSendAuthInfo(string id, string tld)
        {
            Execute("domain-contact-send-auth-info", "id", id, "tld", tld);
        }

        public void DomainContactUpdate(string id, string tld, string authInfo, string city, string street, string postalCode, string countryCode, string state, string email, string phone, string vat, string fax, string notifyEmail, string identType, string identValue, List<string> hideWhois)
        {
            // Same pairs as create, minus name and organization, plus authinfo; null fields are
            // not sent.
            Execute("domain-contact-update", "id", id, "tld", tld, "authinfo", authInfo, "city", city, "street", street,
                "postalcode", postalCode, "countrycode", countryCode, "state", state, "email", email, "phone", phone, "vat", vat, "fax", fax,
                "notifyemail", notifyEmail, "identtype", identType, "identvalue", identValue, "hidewhois", hideWhois);
        }

        public void DomainContactTransfer(string id, string tld, string authInfo)
        {
            Execute("domain-contact-transfer", "id", id, "tld", tld, "authinfo", authInfo);
        }

        #endregion

        #region Nssets

        public List<string> DomainNssetGetAll(string tld)
        {
            return ProtocolFunctions.Read<List<string>>(Execute("domain-nsset-get-all", "tld", tld));
        }

        public bool DomainNssetCheck(string id, string tld)
        {
            return ProtocolFunctions.Read<bool>(Execute("domain-nsset-check", "id", id, "tld", tld).Element("exists"));
        }

        public DomainNssetInfoResult DomainNssetInfo(string id, string tld)
        {
            return ProtocolFunctions.Read<DomainNssetInfoResult>(Execute("domain-nsset-info", "id", id, "tld", tld));
        }

        public void DomainNssetCreate(string id, string tld, string tech, int reportLevel, List<DomainNssetDnsServer> dnsServers)
        {
            // The pairs are sent as id, tld, the dns/ip pairs, then tech and reportlevel.
            List<object> parameters = DnsServerParameters(id, tld, dnsServers);
            parameters.AddRange(new object[] { "tech", tech, "reportlevel", reportLevel });
            Execute("domain-nsset-create", parameters.ToArray());
        }

        public void DomainNssetSendAuthInfo(string id, string tld)
        {
            Execute("domain-nsset-send-auth-info", "id", id, "tld", tld);
        }

        public void DomainNssetUpdate(string id, string tld, string authInfo, string tech, int reportLevel, List<DomainNssetDnsServer> dnsServers)
        {
            List<object> parameters = DnsServerParameters(id, tld, dnsServers);
            // authinfo, tech and reportlevel follow the server pairs; a null authInfo is left out.
            parameters.AddRange(new object[] { "authinfo", authInfo, "tech", tech, "reportlevel", reportLevel });
            Execute("domain-nsset-update", parameters.ToArray());
        }

        public void DomainNssetTransfer(string id, string tld, string authInfo)
        {
            Execute("domain-nsset-transfer", "id", id, "tld", tld, "authinfo", authInfo);
        }

        #endregion

        #region Webhostings

        public List<WebhostingInfoResult> WebhostingGetAll()
        {
            // Each child element of data is read into one WebhostingInfoResult by its lower-case
            // field names.
            return ProtocolFunctions.Read<List<WebhostingInfoResult>>(Execute("webhosting-get-all"));
        }

        public WebhostingInfoResult WebhostingInfo(string webhostingDomain)
        {
            return ProtocolFunctions.Read<WebhostingInfoResult>(Execute("webhosting-info", "webhostingdomain", webhostingDomain));
        }

        public List<string> WebhostingGetAllPlans()
        {
            return ProtocolFunctions.Read<List<string>>(Execute("webhosting-get-all-plans"));
        }

        public void WebhostingCreate(string domain, string plan, string period)
        {
            Execute("webhosting-create", "domain", domain, "plan", plan, "period", period);
        }

        #endregion

        #region Databases

        public List<DatabaseInfoResult> DatabaseGetAll(string domain)
        {
            return ProtocolFunctions.Read<List<DatabaseInfoResult>>(Execute("database-get-all", "domain", domain));
        }

        /// <summary>
        /// Returns the name of the new database.
        /// </summary>
        public string DatabaseCreate(string domain, string password)
        {
            // Null when the reply carries no name element, since Execute substitutes an empty data
            // element.
            return (string)Execute("database-create", "domain", domain, "password", password).Element("name");
        }

        public DatabaseInfoResult DatabaseInfo(string domain, string name)
        {
            return ProtocolFunctions.Read<DatabaseInfoResult>(Execute("database-info", "domain", domain, "name", name));
        }

        /// <summary>
        /// Returns the name of the backup made.
        /// </summary>
        public string DatabaseBackup(string domain, string name)
        {
            // Null when the reply has no name element.
            return (string)Execute("database-backup", "domain", domain, "name", name).Element("name");
        }

        public void DatabaseChangePassword(string domain, string name, string password)
        {
            Execute("database-change-password", "domain", domain, "name", name, "password", password);
        }

        #endregion

        #region E-mail and FTP logins

        public List<EmailInfoResult> EmailGetAll(string domain)
        {
            return ProtocolFunctions.Read<List<EmailInfoResult>>(Execute("email-get-all", "domain", domain));
        }

        public void EmailCreate(string domain, string login, string password, bool admin)
        {
            // admin is sent as 1 or 0.
            Execute("email-create", "domain", domain, "login", login, "password", password, "admin", admin);
        }

        public void EmailUpdate(string domain, string login, string password, bool admin)
        {
            Execute("email-update", "domain", domain, "login", login, "password", password, "admin", admin);
        }

        public void EmailDelete(string domain, string login)
        {
            Execute("email-delete", "domain", domain, "login", login);
        }

        public List<FtpInfoResult> FtpGetAll(string domain)
        {
            return ProtocolFunctions.Read<List<FtpInfoResult>>(Execute("ftp-get-all", "domain", domain));
        }

        public void FtpCreate(string domain, string login, string password, string directory)
        {
            Execute("ftp-create", "domain", domain, "login", login, "password", password, "directory", directory);
        }

        public void FtpUpdate(string domain, string login, string password)
        {
            Execute("ftp-update", "domain", domain, "login", login, "password", password);
        }

        public void FtpDelete(string domain, string login)
        {
            Execute("ftp-delete", "domain", domain, "login", login);
        }

        #endregion
    }
}
