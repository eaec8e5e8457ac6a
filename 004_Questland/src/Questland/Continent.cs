/*
 * Maps a region code to one of the game's continent buckets with a single static lookup. The input
 * is upper-cased using invariant rules. It is then matched against a fixed table of two-letter
 * country codes and three-digit UN M49 region codes, the two forms a BCP 47 region subtag can
 * take. Each listed code returns exactly one continent, and anything not in the table returns
 * ContinentType.Unknown. No state is kept, so the method can be called from anywhere and in any
 * order.
 */
namespace Questland
{
	using System;
	using Tornelia.Stone.Network;

	/// <summary>
	/// Holds no instance data; its only member is static, so callers use the class name and never
	/// need an instance.
	/// </summary>
	public class Continent
	{
		/// <summary>
		/// Returns the continent for a code such as "de", "DE" or "419". Matching ignores letter
		/// case but nothing else, so surrounding spaces or a three-letter code like "DEU" give
		/// Unknown. A null argument throws on the upper-casing call before the switch is reached,
		/// rather than returning Unknown, so a caller holding a possibly missing code must check it
		/// first.
		/// </summary>
		public static ContinentType GetContinentBasedOnCountryCode(string countryCode)
		{
			countryCode = countryCode.ToUpperInvariant();

			// Every case label is a distinct literal, and C# rejects duplicate labels at build
			// time, so a code can belong to only one continent. To move a code, edit its existing
			// line rather than adding another.
			switch (countryCode)
			{
				// Codes are grouped by first letter only for reading; order has no effect on the
				// result. AC is one of the reserved codes listed alongside the assigned ones, and
				// it returns Africa.
				case "AC": return ContinentType.Africa;
				case "AD": return ContinentType.Europe;
				case "AE": return ContinentType.Asia;
				case "AF": return ContinentType.Asia;
				case "AG": return ContinentType.Americas;
				case "AI": return ContinentType.Americas;
				case "AL": return ContinentType.Europe;
				// Transcontinental countries each get one bucket: AM, AZ and GE return Asia, as do
				// CY and TR below, while RU returns Europe.
				case "AM": return ContinentType.Asia;
				case "AO": return ContinentType.Africa;
				// AQ is one of just two codes that return Antarctica; the other is TF further
				// down, and no numeric region code does.
				case "AQ": return ContinentType.Antarctica;
				case "AR": return ContinentType.Americas;
				case "AS": return ContinentType.Oceania;
				case "AT": return ContinentType.Europe;
				case "AU": return ContinentType.Oceania;
				case "AW": return ContinentType.Americas;
				case "AX": return ContinentType.Europe;
				case "AZ": return ContinentType.Asia;

				case "BA": return ContinentType.Europe;
				case "BB": return ContinentType.Americas;
				case "BD": return ContinentType.Asia;
				case "BE": return ContinentType.Europe;
				case "BF": return ContinentType.Africa;
				case "BG": return ContinentType.Europe;
				case "BH": return ContinentType.Asia;
				case "BI": return ContinentType.Africa;
				case "BJ": return ContinentType.Africa;
				case "BL": return ContinentType.Americas;
				case "BM": return ContinentType.Americas;
				case "BN": return ContinentType.Asia;
				case "BO": return ContinentType.Americas;
				case "BQ": return ContinentType.Americas;
				case "BR": return ContinentType.Americas;
				case "BS": return ContinentType.Americas;
				case "BT": return ContinentType.Asia;
				case "BV": return ContinentType.Africa;
				case "BW": return ContinentType.Africa;
				case "BY": return ContinentType.Europe;
				case "BZ": return ContinentType.Americas;

				// The Americas bucket covers North, Central and South America and the Caribbean
				// alike, so CA, CR, BR and CU all give the same value; this table makes no finer
				// split.
				case "CA": return ContinentType.Americas;
				case "CC": return ContinentType.Oceania;
				case "CD": return ContinentType.Africa;
				case "CF": return ContinentType.Africa;
				case "CG": return ContinentType.Africa;
				case "CH": return ContinentType.Europe;
				case "CI": return ContinentType.Africa;
				case "CK": return ContinentType.Oceania;
				case "CL": return ContinentType.Americas;
				case "CM": return ContinentType.Africa;
				case "CN": return ContinentType.Asia;
				case "CO": return ContinentType.Americas;
				case "CP": return ContinentType.Americas;
				case "CR": return ContinentType.Americas;
				case "CU": return ContinentType.Americas;
				case "CV": return ContinentType.Africa;
				case "CW": return ContinentType.Americas;
				case "CX": return ContinentType.Oceania;
				case "CY": return ContinentType.Asia;
				case "CZ": return ContinentType.Europe;

				case "DE": return ContinentType.Europe;
				case "DG": return ContinentType.Asia;
				case "DJ": return ContinentType.Africa;
				case "DK": return ContinentType.Europe;
				case "DM": return ContinentType.Americas;
				case "DO": return ContinentType.Americas;
				case "DZ": return ContinentType.Africa;

				// EA and IC are reserved codes rather than assigned ones, and both return Europe,
				// the same as ES.
				case "EA": return ContinentType.Europe;
				case "EC": return ContinentType.Americas;
				case "EE": return ContinentType.Europe;
				case "EG": return ContinentType.Africa;
				case "EH": return ContinentType.Africa;
				case "ER": return ContinentType.Africa;
				case "ES": return ContinentType.Europe;
				case "ET": return ContinentType.Africa;

				case "FI": return ContinentType.Europe;
				case "FJ": return ContinentType.Oceania;
				case "FK": return ContinentType.Americas;
				case "FM": return ContinentType.Oceania;
				case "FO": return ContinentType.Europe;
				case "FR": return ContinentType.Europe;

				case "GA": return ContinentType.Africa;
				// Only GB is listed for the United Kingdom, so an input of "UK" falls to the
				// default and returns Unknown.
				case "GB": return ContinentType.Europe;
				case "GD": return ContinentType.Americas;
				case "GE": return ContinentType.Asia;
				case "GF": return ContinentType.Americas;
				case "GG": return ContinentType.Europe;
				case "GH": return ContinentType.Africa;
				case "GI": return ContinentType.Europe;
				case "GL": return ContinentType.Americas;
				case "GM": return ContinentType.Africa;
				case "GN": return ContinentType.Africa;
				case "GP": return ContinentType.Americas;
				case "GQ": return ContinentType.Africa;
				case "GR": return ContinentType.Europe;
				case "GS": return ContinentType.Americas;
				case "GT": return ContinentType.Americas;
				case "GU": return ContinentType.Oceania;
				case "GW": return ContinentType.Africa;
				case "GY": return ContinentType.Americas;

				// HK, MO and TW each have their own key and return Asia, the same as CN.
				case "HK": return ContinentType.Asia;
				case "HM": return ContinentType.Americas;
				case "HN": return ContinentType.Americas;
				case "HR": return ContinentType.Europe;
				case "HT": return ContinentType.Americas;
				case "HU": return ContinentType.Europe;

				case "IC": return ContinentType.Europe;
				case "ID": return ContinentType.Asia;
				case "IE": return ContinentType.Europe;
				case "IL": return ContinentType.Asia;
				case "IM": return ContinentType.Europe;
				case "IN": return ContinentType.Asia;
				case "IO": return ContinentType.Asia;
				case "IQ": return ContinentType.Asia;
				case "IR": return ContinentType.Asia;
				case "IS": return ContinentType.Europe;
				case "IT": return ContinentType.Europe;

				case "JE": return ContinentType.Europe;
				case "JM": return ContinentType.Americas;
				case "JO": return ContinentType.Asia;
				case "JP": return ContinentType.Asia;

				case "KE": return ContinentType.Africa;
				case "KG": return ContinentType.Asia;
				case "KH": return ContinentType.Asia;
				case "KI": return ContinentType.Oceania;
				case "KM": return ContinentType.Africa;
				case "KN": return ContinentType.Americas;
				case "KP": return ContinentType.Asia;
				case "KR": return ContinentType.Asia;
				case "KW": return ContinentType.Asia;
				case "KY": return ContinentType.Americas;
				case "KZ": return ContinentType.Asia;

				case "LA": return ContinentType.Asia;
				case "LB": return ContinentType.Asia;
				case "LC": return ContinentType.Americas;
				case "LI": return ContinentType.Europe;
				case "LK": return ContinentType.Asia;
				case "LR": return ContinentType.Africa;
				case "LS": return ContinentType.Africa;
				case "LT": return ContinentType.Europe;
				case "LU": return ContinentType.Europe;
				case "LV": return ContinentType.Europe;
				case "LY": return ContinentType.Africa;

				case "MA": return ContinentType.Africa;
				case "MC": return ContinentType.Europe;
				case "MD": return ContinentType.Europe;
				case "ME": return ContinentType.Europe;
				case "MF": return ContinentType.Americas;
				case "MG": return ContinentType.Africa;
				case "MH": return ContinentType.Oceania;
				case "MK": return ContinentType.Europe;
				case "ML": return ContinentType.Africa;
				case "MM": return ContinentType.Asia;
				case "MN": return ContinentType.Asia;
				case "MO": return ContinentType.Asia;
				case "MP": return ContinentType.Oceania;
				case "MQ": return ContinentType.Americas;
				case "MR": return ContinentType.Africa;
				case "MS": return ContinentType.Americas;
				case "MT": return ContinentType.Europe;
				case "MU": return ContinentType.Africa;
				case "MV": return ContinentType.Asia;
				case "MW": return ContinentType.Africa;
				case "MX": return ContinentType.Americas;
				case "MY": return ContinentType.Asia;
				case "MZ": return ContinentType.Africa;

				// NA here is a country code that returns Africa; it is not read as North America,
				// whose region code is 003.
				case "NA": return ContinentType.Africa;
				case "NC": return ContinentType.Oceania;
				case "NE": return ContinentType.Africa;
				case "NF": return ContinentType.Oceania;
				case "NG": return ContinentType.Africa;
				case "NI": return ContinentType.Americas;
				case "NL": return ContinentType.Europe;
				case "NO": return ContinentType.Europe;
				case "NP": return ContinentType.Asia;
				case "NR": return ContinentType.Oceania;
				case "NU": return ContinentType.Oceania;
				case "NZ": return ContinentType.Oceania;

				case "OM": return ContinentType.Asia;
				
				case "PA": return ContinentType.Americas;
				case "PE": return ContinentType.Americas;
				case "PF": return ContinentType.Oceania;
				case "PG": return ContinentType.Oceania;
				case "PH": return ContinentType.Asia;
				case "PK": return ContinentType.Asia;
				case "PL": return ContinentType.Europe;
				case "PM": return ContinentType.Americas;
				case "PN": return ContinentType.Oceania;
				case "PR": return ContinentType.Americas;
				case "PS": return ContinentType.Asia;
				case "PT": return ContinentType.Europe;
				case "PW": return ContinentType.Oceania;
				case "PY": return ContinentType.Americas;

				case "QA": return ContinentType.Asia;

				case "RE": return ContinentType.Africa;
				case "RO": return ContinentType.Europe;
				case "RS": return ContinentType.Europe;
				case "RU": return ContinentType.Europe;
				case "RW": return ContinentType.Africa;

				case "SA": return ContinentType.Asia;
				case "SB": return ContinentType.Oceania;
				case "SC": return ContinentType.Africa;
				case "SD": return ContinentType.Africa;
				case "SE": return ContinentType.Europe;
				case "SG": return ContinentType.Asia;
				case "SH": return ContinentType.Africa;
				case "SI": return ContinentType.Europe;
				case "SJ": return ContinentType.Europe;
				case "SK": return ContinentType.Europe;
				case "SL": return ContinentType.Africa;
				case "SM": return ContinentType.Europe;
				case "SN": return ContinentType.Africa;
				case "SO": return ContinentType.Africa;
				case "SR": return ContinentType.Americas;
				case "SS": return ContinentType.Africa;
				case "ST": return ContinentType.Africa;
				case "SV": return ContinentType.Americas;
				case "SX": return ContinentType.Americas;
				case "SY": return ContinentType.Asia;
				case "SZ": return ContinentType.Africa;

				case "TA": return ContinentType.Africa;
				case "TC": return ContinentType.Americas;
				case "TD": return ContinentType.Africa;
				case "TF": return ContinentType.Antarctica;
				case "TG": return ContinentType.Africa;
				case "TH": return ContinentType.Asia;
				case "TJ": return ContinentType.Asia;
				case "TK": return ContinentType.Oceania;
				case "TL": return ContinentType.Asia;
				case "TM": return ContinentType.Asia;
				case "TN": return ContinentType.Africa;
				case "TO": return ContinentType.Oceania;
				case "TR": return ContinentType.Asia;
				case "TT": return ContinentType.Americas;
				case "TV": return ContinentType.Oceania;
				case "TW": return ContinentType.Asia;
				case "TZ": return ContinentType.Africa;

				case "UA": return ContinentType.Europe;
				case "UG": return ContinentType.Africa;
				case "UM": return ContinentType.Americas;
				case "US": return ContinentType.Americas;
				case "UY": return ContinentType.Americas;
				case "UZ": return ContinentType.Asia;

				case "VA": return ContinentType.Europe;
				case "VC": return ContinentType.Americas;
				case "VE": return ContinentType.Americas;
				case "VG": return ContinentType.Americas;
				case "VI": return ContinentType.Americas;
				case "VN": return ContinentType.Asia;
				case "VU": return ContinentType.Oceania;

				case "WF": return ContinentType.Oceania;
				case "WS": return ContinentType.Oceania;
				
				// XK is not in the ISO assigned list, but it is matched like any other two-letter
				// key and returns Europe.
				case "XK": return ContinentType.Europe;
				
				case "YE": return ContinentType.Asia;
				case "YT": return ContinentType.Africa;
				
				case "ZA": return ContinentType.Africa;
				case "ZM": return ContinentType.Africa;
				case "ZW": return ContinentType.Africa;
				
				case "001": return ContinentType.Americas; // World
				
				// Numeric codes must match all three digits, including leading zeros: "002"
				// returns Africa, but "2" or "02" are not listed and return Unknown.
				case "002": return ContinentType.Africa; // Africa
				case "015": return ContinentType.Africa; // Northern Africa
				case "014": return ContinentType.Africa; // Eastern Africa
				case "017": return ContinentType.Africa; // Middle Africa
				case "018": return ContinentType.Africa; // Southern Africa
				case "011": return ContinentType.Africa; // Western Africa
				
				// Overlapping regions, such as 003 and 021 or 019 and 419, all map to Americas, so
				// any of them gives the same result.
				case "019": return ContinentType.Americas; // The Americas
				case "419": return ContinentType.Americas; // Latin America and the Caribbean
				case "029": return ContinentType.Americas; // Caribbean
				case "013": return ContinentType.Americas; // Central America
				case "005": return ContinentType.Americas; // South America
				case "003": return ContinentType.Americas; // North America
				case "021": return ContinentType.Americas; // Northern America
				
				// The Asia group includes 145, Western Asia, which matches how single countries
				// there, such as SA or IL, also return Asia.
				case "142": return ContinentType.Asia; // Asia
				case "143": return ContinentType.Asia; // Central Asia
				case "030": return ContinentType.Asia; // Eastern Asia
				case "034": return ContinentType.Asia; // Southern Asia
				case "035": return ContinentType.Asia; // South-Eastern Asia
				case "145": return ContinentType.Asia; // Western Asia
				
				// European region codes use the same bucket as the countries they contain, for
				// example 154 alongside SE and FI.
				case "150": return ContinentType.Europe; // Europe
				case "151": return ContinentType.Europe; // Eastern Europe
				case "154": return ContinentType.Europe; // Northern Europe
				case "039": return ContinentType.Europe; // Southern Europe
				case "155": return ContinentType.Europe; // Western Europe
				
				// The Oceania codes include 053, which covers AU and NZ; both of those also return
				// Oceania above.
				case "009": return ContinentType.Oceania; // Oceania
				case "053": return ContinentType.Oceania; // Australia and New Zealand
				case "054": return ContinentType.Oceania; // Melanesia
				case "057": return ContinentType.Oceania; // Micronesia
				case "061": return ContinentType.Oceania; // Polynesia

				// Any code not listed lands here, including whitespace-padded codes, alpha-3 codes
				// and unknown two-letter pairs, so callers get Unknown instead of an exception.
				default: return ContinentType.Unknown;
			}
		}
	}
}
