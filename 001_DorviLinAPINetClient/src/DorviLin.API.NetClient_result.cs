/*
 * Plain data holders with public fields and no logic, filled and read directly by callers; nested
 * results link through typed fields such as order items, domain owner details and name-server
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace DorviLin.API.NetClient
{

public class FtpInfoResult {
	public string Login;
	public string Directory;
}

public class VersionResult {
	public string Version;
	public List<string> Commands;
	public List<string> Languages;
	/// <summary>
	/// SortedDictionary enumerates Results in ascending int key order, and adding a key already
	/// present throws.
	/// </summary>
	public SortedDictionary<int, string> Results;
	public List<string> Tlds;
}

public class OrderGetTopItem {
	public int ID;
	public string Status;
	public DateTime DateCreated;
}

public class OrderInfoResult {
	public int ID;
	public bool IsPaidService;
	public string Status;
	public DateTime DateCreated;
	/// <summary>
	/// No constructor creates this list, so Items stays null until assigned; check before
	/// enumerating.
	/// </summary>
	public List<OrderInfoResultItem> Items;
}

public class DomainNssetInfoResult {
	public string ID;
	public string Tld;
	public string Tech;
	public int ReportLevel;
	public List<DomainNssetDnsServer> DnsServers;
}

public class CreditInfoResult {
	/// <summary>
	/// Total, Reserved and Available are set independently; nothing here enforces any sum between
	/// them.
	/// </summary>
	public decimal Total;
	public decimal Reserved;
	public decimal Available;
}

public class CreditPaymentDetailsResult {
	public string VariableSymbol;
	public string BankName;
	public string AccountNumber;
	public string Iban;
	public string Swift;
}

public class OrderInfoResultItem {
	public string Description;
	public bool Finished;
	public bool Successful;
	public string ErrorMessage;
	public string Output;
	/// <summary>
	/// An unassigned DateTime field keeps its default, DateTime.MinValue.
	/// </summary>
	public DateTime DateFinished;
}

public class DomainInfoResult {
	public string Name;
	public string Tld;
	public string Status;
	public DateTime Expiration;
	public string OwnerID;
	/// <summary>
	/// The owner's contact details, filled for TLDs other than cz.
	/// </summary>
	public DomainContactInfoResult Owner;
	public List<string> Admins;
	public string Nsset;
	/// <summary>
	/// Like Admins, this list is null until assigned.
	/// </summary>
	public List<string> DnsServers;
}

public class DomainContactInfoResult {
	public string ID;
	public string Name;
	public string Organization;
	public string City;
	public string Street;
	public string PostalCode;
	public string CountryCode;
	public string Email;
	public string Phone;
	public string Vat;
	public string Fax;
	public string NotifyEmail;
	public string IdentType;
	public string IdentValue;
	public List<string> HideWhois;
}

public class DomainNssetDnsServer {
	public string Name;
	/// <summary>
	/// IPAddress holds either an IPv4 or an IPv6 address; the field is null if never set.
	/// </summary>
	public IPAddress Address;
}

public class WebhostingInfoResult {
	public string Domain;
	public string Plan;
	public string Period;
	public DateTime Created;
	public DateTime PaidTo;
	public string Server;
}

public class DatabaseInfoResult {
	public string Name;
}

public class EmailInfoResult {
	public string Login;
	public bool Admin;
}

}
