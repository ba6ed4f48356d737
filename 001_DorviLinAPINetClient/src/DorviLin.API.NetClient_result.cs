using System;
using System.Collections.Generic;

namespace DorviLin.API.NetClient
{

public class FtpInfoResult {
	public string Login;
	public string Directory;
}

public class VersionResult {
	public string Version;
	/// <summary>
	/// None of these collections is created here, so each stays null until the code that fills the
	/// result assigns it.
	/// </summary>
	public List<string> Commands;
	public List<string> Languages;
	/// <summary>
	/// SortedDictionary enumerates entries in ascending key order, and adding a duplicate key
	/// throws.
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
	/// Decimal holds base-ten amounts exactly, unlike double.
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

}
