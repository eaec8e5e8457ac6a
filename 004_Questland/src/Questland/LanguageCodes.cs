/*
 * Holds the language codes the game uses as string constants, one per supported language;
 * traditional Chinese uses "cm", so it never equals simplified Chinese's "zh".
 */
namespace Questland
{
	public class LanguageCodes
	{
		public const string ENGLISH				= "en";
		public const string GERMAN				= "de";
		public const string CHINESE_SIMPLIFIED	= "zh";
		public const string CHINESE_TRADITIONAL	= "cm";
		public const string RUSSIAN				= "ru";
		public const string ITALIAN				= "it";
		public const string SPANISH				= "es";
		public const string PORTUGUESE			= "pt";
		public const string POLISH				= "pl";
		public const string FRENCH				= "fr";
	}
}
