/*
 * Holds a fixed lookup table from two-letter country codes to display names and answers the GUI's
 * queries against it. The static constructor fills a private sorted dictionary once, before any
 * member is first used, and no member writes to it afterwards, so every query sees the same data.
 * Callers can test whether a code is known, look up a code's name, get all codes as a list, or get
 * code-name pairs wrapped in Country objects inside an observable collection. Every result that
 * lists entries comes back ordered by code, not by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// Every member is static and reads the one shared table, and the class keeps no per-instance
    /// state.
    /// </summary>
    public class CountryCodes
    {
        /// <summary>
        /// Maps each code (the key) to its display name (the value). Because it is a
        /// SortedDictionary with the default string comparer, keys stay in sorted order and lookups
        /// are case-sensitive, so "AF" matches and "af" does not. This collection rejects null keys
        /// with an ArgumentNullException.
        /// </summary>
        private static SortedDictionary<string, string> countries;

        /// <summary>
        /// Runs once, the first time the class is touched. Each Add throws ArgumentException on a
        /// key already present, so repeating a code in the list below would make this constructor
        /// fail. The class would then stay unusable for the rest of the process, and every later
        /// call would raise TypeInitializationException.
        /// </summary>
        static CountryCodes()
        {
            countries = new SortedDictionary<string, string>();
            // Entries are written here in order of name, but the dictionary reorders them by code,
            // so callers never see this order. For example, Ascension Island ("AC") is listed
            // after Aruba, yet it comes out first of all keys, ahead of Andorra ("AD") and the
            // United Arab Emirates ("AE").
            countries.Add("AF", "Afghanistan");
            countries.Add("AL", "Albania");
            countries.Add("DZ", "Algeria");
            countries.Add("AS", "American Samoa");
            countries.Add("AD", "Andorra");
            countries.Add("AO", "Angola");
            countries.Add("AI", "Anguilla");
            countries.Add("AQ", "Antarctica");
            countries.Add("AG", "Antigua and Barbuda");
            countries.Add("AR", "Argentina");
            countries.Add("AM", "Armenia");
            countries.Add("AW", "Aruba");
            countries.Add("AC", "Ascension Island");
            countries.Add("AU", "Australia");
            countries.Add("AT", "Austria");
            countries.Add("AZ", "Azerbaijan");
            countries.Add("BS", "Bahamas");
            countries.Add("BH", "Bahrain");
            countries.Add("BD", "Bangladesh");
            countries.Add("BB", "Barbados");
            countries.Add("BY", "Belarus");
            countries.Add("BE", "Belgium");
            countries.Add("BZ", "Belize");
            countries.Add("BJ", "Benin");
            countries.Add("BM", "Bermuda");
            countries.Add("BT", "Bhutan");
            countries.Add("BO", "Bolivia");
            countries.Add("BA", "Bosnia and Herzegovina");
            countries.Add("BW", "Botswana");
            countries.Add("BV", "Bouvet Island");
            countries.Add("BR", "Brazil");
            countries.Add("IO", "British Indian Ocean Territory");
            countries.Add("BN", "Brunei Darussalam");
            countries.Add("BG", "Bulgaria");
            countries.Add("BF", "Burkina Faso");
            countries.Add("BI", "Burundi");
            countries.Add("KH", "Cambodia");
            countries.Add("CM", "Cameroon");
            countries.Add("CA", "Canada");
            countries.Add("CV", "Cap Verde");
            countries.Add("KY", "Cayman Islands");
            countries.Add("CF", "Central African Republic");
            countries.Add("TD", "Chad");
            countries.Add("CL", "Chile");
            countries.Add("CN", "China");
            countries.Add("CX", "Christmas Island");
            countries.Add("CC", "Cocos (Keeling) Islands");
            countries.Add("CO", "Colombia");
            countries.Add("KM", "Comoros");
            countries.Add("CD", "Congo, Democratic Republic of the");
            countries.Add("CG", "Congo, Republic of");
            countries.Add("CK", "Cook Islands");
            countries.Add("CR", "Costa Rica");
            countries.Add("CI", "Cote d'Ivoire");
            countries.Add("HR", "Croatia/Hrvatska");
            countries.Add("CU", "Cuba");
            countries.Add("CY", "Cyprus");
            countries.Add("CZ", "Czech Republic");
            countries.Add("DK", "Denmark");
            countries.Add("DJ", "Djibouti");
            countries.Add("DM", "Dominica");
            countries.Add("DO", "Dominican Republic");
            countries.Add("TP", "East Timor");
            countries.Add("EC", "Ecuador");
            countries.Add("EG", "Egypt");
            countries.Add("SV", "El Salvador");
            countries.Add("GQ", "Equatorial Guinea");
            countries.Add("ER", "Eritrea");
            countries.Add("EE", "Estonia");
            countries.Add("ET", "Ethiopia");
            countries.Add("FK", "Falkland Islands (Malvina)");
            countries.Add("FO", "Faroe Islands");
            countries.Add("FJ", "Fiji");
            countries.Add("FI", "Finland");
            countries.Add("FR", "France");
            countries.Add("GF", "French Guiana");
            countries.Add("PF", "French Polynesia");
            countries.Add("TF", "French Southern Territories");
            countries.Add("GA", "Gabon");
            countries.Add("GB", "Great Britain");
            countries.Add("GM", "Gambia");
            countries.Add("GE", "Georgia");
            countries.Add("DE", "Germany");
            countries.Add("GH", "Ghana");
            countries.Add("GI", "Gibraltar");
            countries.Add("GR", "Greece");
            countries.Add("GL", "Greenland");
            countries.Add("GD", "Grenada");
            countries.Add("GP", "Guadeloupe");
            countries.Add("GU", "Guam");
            countries.Add("GT", "Guatemala");
            countries.Add("GG", "Guernsey");
            countries.Add("GN", "Guinea");
            countries.Add("GW", "Guinea-Bissau");
            countries.Add("GY", "Guyana");
            countries.Add("HT", "Haiti");
            countries.Add("HM", "Heard and McDonald Islands");
            countries.Add("VA", "Holy See (City Vatican State)");
            countries.Add("HN", "Honduras");
            countries.Add("HK", "Hong Kong");
            countries.Add("HU", "Hungary");
            countries.Add("IS", "Iceland");
            countries.Add("IN", "India");
            countries.Add("ID", "Indonesia");
            countries.Add("IR", "Iran (Islamic Republic of)");
            countries.Add("IQ", "Iraq");
            countries.Add("IE", "Ireland");
            countries.Add("IM", "Isle of Man");
            countries.Add("IL", "Israel");
            countries.Add("IT", "Italy");
            countries.Add("JM", "Jamaica");
            countries.Add("JP", "Japan");
            countries.Add("JE", "Jersey");
            countries.Add("JO", "Jordan");
            countries.Add("KZ", "Kazakhstan");
            countries.Add("KE", "Kenya");
            countries.Add("KI", "Kiribati");
            countries.Add("KP", "Korea, Democratic People's Republic");
            countries.Add("KR", "Korea, Republic of");
            countries.Add("KW", "Kuwait");
            countries.Add("KG", "Kyrgyzstan");
            countries.Add("LA", "Lao People's Democratic Republic");
            countries.Add("LV", "Latvia");
            countries.Add("LB", "Lebanon");
            countries.Add("LS", "Lesotho");
            countries.Add("LR", "Liberia");
            countries.Add("LY", "Libyan Arab Jamahiriya");
            countries.Add("LI", "Liechtenstein");
            countries.Add("LT", "Lithuania");
            countries.Add("LU", "Luxembourg");
            countries.Add("MO", "Macau");
            countries.Add("MK", "Macedonia, Former Yugoslav Republic");
            countries.Add("MG", "Madagascar");
            countries.Add("MW", "Malawi");
            countries.Add("MY", "Malaysia");
            countries.Add("MV", "Maldives");
            countries.Add("ML", "Mali");
            countries.Add("MT", "Malta");
            countries.Add("MH", "Marshall Islands");
            countries.Add("MQ", "Martinique");
            countries.Add("MR", "Mauritania");
            countries.Add("MU", "Mauritius");
            countries.Add("YT", "Mayotte");
            countries.Add("MX", "Mexico");
            countries.Add("FM", "Micronesia, Federal State of");
            countries.Add("MD", "Moldova, Republic of");
            countries.Add("MC", "Monaco");
            countries.Add("MN", "Mongolia");
            countries.Add("MS", "Montserrat");
            countries.Add("MA", "Morocco");
            countries.Add("MZ", "Mozambique");
            countries.Add("MM", "Myanmar");
            countries.Add("NA", "Namibia");
            countries.Add("NR", "Nauru");
            countries.Add("NP", "Nepal");
            countries.Add("NL", "Netherlands");
            // Although this entry sits among the N names, "AN" is enumerated between Armenia
            // ("AM") and Angola ("AO").
            countries.Add("AN", "Netherlands Antilles");
            countries.Add("NC", "New Caledonia");
            countries.Add("NZ", "New Zealand");
            countries.Add("NI", "Nicaragua");
            countries.Add("NE", "Niger");
            countries.Add("NG", "Nigeria");
            countries.Add("NU", "Niue");
            countries.Add("NF", "Norfolk Island");
            countries.Add("MP", "Northern Mariana Islands");
            countries.Add("NO", "Norway");
            countries.Add("OM", "Oman");
            countries.Add("PK", "Pakistan");
            countries.Add("PW", "Palau");
            countries.Add("PS", "Palestinian Territories");
            countries.Add("PA", "Panama");
            countries.Add("PG", "Papua New Guinea");
            countries.Add("PY", "Paraguay");
            countries.Add("PE", "Peru");
            countries.Add("PH", "Philippines");
            countries.Add("PN", "Pitcairn Island");
            countries.Add("PL", "Poland");
            countries.Add("PT", "Portugal");
            countries.Add("PR", "Puerto Rico");
            countries.Add("QA", "Qatar");
            countries.Add("RE", "Reunion Island");
            countries.Add("RO", "Romania");
            countries.Add("RU", "Russian Federation");
            countries.Add("RW", "Rwanda");
            countries.Add("KN", "Saint Kitts and Nevis");
            countries.Add("LC", "Saint Lucia");
            countries.Add("VC", "Saint Vincent and the Grenadines");
            countries.Add("SM", "San Marino");
            countries.Add("ST", "Sao Tome and Principe");
            countries.Add("SA", "Saudi Arabia");
            countries.Add("SN", "Senegal");
            countries.Add("SC", "Seychelles");
            countries.Add("SL", "Sierra Leone");
            countries.Add("SG", "Singapore");
            countries.Add("SK", "Slovak Republic");
            countries.Add("SI", "Slovenia");
            countries.Add("SB", "Solomon Islands");
            countries.Add("SO", "Somalia");
            countries.Add("ZA", "South Africa");
            countries.Add("GS", "South Georgia and the South Sandwich Islands");
            countries.Add("ES", "Spain");
            countries.Add("LK", "Sri Lanka");
            countries.Add("SH", "St. Helena");
            countries.Add("PM", "St. Pierre and Miquelon");
            countries.Add("SD", "Sudan");
            countries.Add("SR", "Suriname");
            countries.Add("SJ", "Svalbard and Jan Mayen Islands");
            countries.Add("SZ", "Swaziland");
            countries.Add("SE", "Sweden");
            countries.Add("CH", "Switzerland");
            countries.Add("SY", "Syrian Arab Republic");
            countries.Add("TW", "Taiwan");
            countries.Add("TJ", "Tajikistan");
            countries.Add("TZ", "Tanzania");
            countries.Add("TH", "Thailand");
            countries.Add("TG", "Togo");
            countries.Add("TK", "Tokelau");
            countries.Add("TO", "Tonga");
            countries.Add("TT", "Trinidad and Tobago");
            countries.Add("TN", "Tunisia");
            countries.Add("TR", "Turkey");
            countries.Add("TM", "Turkmenistan");
            countries.Add("TC", "Turks and Caicos Islands");
            countries.Add("TV", "Tuvalu");
            countries.Add("UG", "Uganda");
            countries.Add("UA", "Ukraine");
            // Listed under U by name, but "AE" sorts among the A codes, so it appears near the
            // start of every listing.
            countries.Add("AE", "United Arab Emirates");
            countries.Add("US", "United States");
            countries.Add("UY", "Uruguay");
            countries.Add("UM", "US Minor Outlying Islands");
            countries.Add("UZ", "Uzbekistan");
            countries.Add("VU", "Vanuatu");
            countries.Add("VE", "Venezuela");
            countries.Add("VN", "Vietnam");
            countries.Add("VG", "Virgin Islands (British)");
            countries.Add("VI", "Virgin Islands (USA)");
            countries.Add("WF", "Wallis and Futuna Islands");
            countries.Add("EH", "Western Sahara");
            countries.Add("WS", "Western Samoa");
            countries.Add("YE", "Yemen");
            countries.Add("YU", "Yugoslavia");
            countries.Add("ZM", "Zambia");
            countries.Add("ZW", "Zimbabwe");
        }

        /// <summary>
        /// Works by key lookup alone, so the code text must match exactly, including case.
        /// Lowercase letters or surrounding spaces make it return false. A null argument throws
        /// instead of returning false, because the dictionary rejects null keys.
        /// </summary>
        public static bool IsSupported(string countryCode)
        {
            return countries.ContainsKey(countryCode);
        }

        /// <summary>
        /// Copies the keys into a new list on every call, in sorted code order ("AC", "AD", "AE",
        /// ...), so changing the returned list leaves the table untouched.
        /// </summary>
        public static List<string> GetCodes()
        {
            return countries.Keys.ToList();
        }

        /// <summary>
        /// Returns the display name for an exact code match and null for any unknown code, so
        /// callers must check the result before using it. For example, GetName("AC") gives
        /// "Ascension Island" while GetName("ac") gives null. A null code throws
        /// ArgumentNullException from ContainsKey rather than returning null. The table is keyed
        /// only by code, so going from a name back to its code would need a scan of all entries.
        /// </summary>
        public static String GetName(String code)
        {
            // Checks first and then indexes, which costs two lookups. The check is what turns a
            // missing key into a null return instead of the KeyNotFoundException that the indexer
            // throws.
            if (countries.ContainsKey(code))
            {
                return countries[code];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a fresh collection on each call, with one new Country per entry whose Code and
        /// Name are copied from the pair. Adding or removing items raises change notifications for
        /// any views bound to the collection but never alters the table. Separate calls share no
        /// Country objects.
        /// </summary>
        public static ObservableCollection<Country> GetObservableCollection()
        {
            ObservableCollection<Country> collection = new ObservableCollection<Country>();
            // Enumerating a SortedDictionary yields its pairs in ascending key order, so the items
            // follow the same code order as GetCodes.
            foreach (var item in countries)
            {
                collection.Add(new Country { Code = item.Key, Name = item.Value });
            }
            
            return collection;
        }
    }
}
