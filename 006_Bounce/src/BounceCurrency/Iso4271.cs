/*
 * Looks up a display symbol for a three-letter currency code in a fixed static table. The table is
 * built once, when the class is first used, and is only read afterwards. TryGetCurrencySymbol is
 * the sole way in.
 */
using System.Collections.Generic;

namespace BounceCurrency
{
	/// <summary>
	/// The table is private, so entries can be added only by editing its initializer.
	/// </summary>
	public static class Iso4271
	{
		/// <summary>
		/// Keys use the default case-sensitive string comparer, so "usd" finds nothing. Many codes
		/// share a symbol such as "$", so the symbol alone does not identify a currency.
		/// </summary>
		private static Dictionary<string, string> _symbolsIso4217 = new Dictionary<string, string>()
		{
			{ "USD", "$" }, { "EUR", "€" }, { "AED", "د.إ" }, { "AFN", "؋" }, { "ALL", "L" }, { "AMD", "֏" },
			{ "ANG", "ƒ" }, { "AOA", "Kz" }, { "ARS", "$" }, { "AUD", "$" }, { "AWG", "ƒ" }, { "AZN", "₼" },
			{ "BAM", "KM" }, { "BBD", "$" }, { "BDT", "৳" }, { "BGN", "лв." }, { "BHD", ".د.ب" }, { "BIF", "Fr" },
			{ "BMD", "$" }, { "BND", "$" }, { "BOB", "Bs." }, { "BRL", "R$" }, { "BSD", "$" }, { "BTN", "Nu." },
			{ "BWP", "P" }, { "BYN", "Br" }, { "BZD", "$" }, { "CAD", "$" }, { "CDF", "Fr" }, { "CHF", "Fr." },
			{ "CLP", "$" }, { "CNY", "¥" }, { "COP", "$" }, { "CRC", "₡" }, { "CUP", "$" }, { "CVE", "$" },
			{ "CZK", "Kč" }, { "DJF", "Fr" }, { "DKK", "kr" }, { "DOP", "RD$" }, { "DZD", "د.ج" }, { "EGP", "£" },
			{ "ERN", "Nfk" }, { "ETB", "Br" }, { "FJD", "$" }, { "FKP", "£" }, { "GBP", "£" }, { "GEL", "₾" },
			{ "GHS", "₵" }, { "GIP", "£" }, { "GMD", "D" }, { "GNF", "Fr" }, { "GTQ", "Q" }, { "GYD", "$" },
			{ "HKD", "$" }, { "HNL", "L" }, { "HRK", "kn" }, { "HTG", "G" }, { "HUF", "Ft" }, { "IDR", "Rp" },
			{ "ILS", "₪" }, { "INR", "₹" }, { "IQD", "ع.د" }, { "IRR", "﷼" }, { "ISK", "kr" }, { "JMD", "$" },
			{ "JOD", "د.ا" }, { "JPY", "¥" }, { "KES", "Sh" }, { "KGS", "с" }, { "KHR", "៛" }, { "KMF", "Fr" },
			{ "KPW", "₩" }, { "KRW", "₩" }, { "KWD", "د.ك" }, { "KYD", "$" }, { "KZT", "₸" }, { "LAK", "₭" },
			{ "LBP", "ل.ل" }, { "LKR", "Rs" }, { "LRD", "$" }, { "LSL", "L" }, { "LYD", "ل.د" }, { "MAD", "د.م." },
			{ "MDL", "L" }, { "MGA", "Ar" }, { "MKD", "ден" }, { "MMK", "Ks" }, { "MNT", "₮" }, { "MOP", "MOP$" },
			{ "MRU", "UM" }, { "MUR", "₨" }, { "MVR", ".ރ" }, { "MWK", "MK" }, { "MXN", "$" }, { "MYR", "RM" },
			{ "MZN", "MT" }, { "NAD", "$" }, { "NGN", "₦" }, { "NIO", "C$" }, { "NOK", "kr" }, { "NPR", "रू" },
			{ "NZD", "$" }, { "OMR", "ر.ع." }, { "PAB", "B/." }, { "PEN", "S/." }, { "PGK", "K" }, { "PHP", "₱" },
			{ "PKR", "₨" }, { "PLN", "zł" }, { "PYG", "₲" }, { "QAR", "ر.ق" }, { "RON", "lei" }, { "RSD", "дин." },
			{ "RUB", "₽" }, { "RWF", "Fr" }, { "SAR", "﷼" }, { "SBD", "$" }, { "SCR", "₨" }, { "SDG", "ج.س." },
			{ "SEK", "kr" }, { "SGD", "$" }, { "SHP", "£" }, { "SLL", "Le" }, { "SOS", "Sh" }, { "SRD", "$" },
			{ "SSP", "£" }, { "STN", "Db" }, { "SYP", "£" }, { "SZL", "L" }, { "THB", "฿" }, { "TJS", "с." },
			{ "TMT", "m." }, { "TND", "د.ت" }, { "TOP", "T$" }, { "TRY", "₺" }, { "TTD", "$" }, { "TWD", "$" },
			{ "TZS", "Sh" }, { "UAH", "₴" }, { "UGX", "Sh" }, { "UYU", "$" }, { "UZS", "Sʻ" }, { "VES", "Bs." },
			{ "VND", "₫" }, { "VUV", "Vt" }, { "WST", "T" }, { "XAF", "Fr" }, { "XCD", "$" }, { "XOF", "Fr" },
			{ "XPF", "₣" }, { "YER", "﷼" }, { "ZAR", "R" }, { "ZMW", "ZK" }, { "ZWL", "$" }
		};

		/// <summary>
		/// Returns false and sets symbol to null for any code not in the table. A null code makes
		/// Dictionary.TryGetValue throw ArgumentNullException rather than return false. For
		/// example, "JPY" gives "¥", while "XYZ" gives false.
		/// </summary>
		public static bool TryGetCurrencySymbol(string code, out string symbol)
		{
			return _symbolsIso4217.TryGetValue(code, out symbol);
		}
	}
}
