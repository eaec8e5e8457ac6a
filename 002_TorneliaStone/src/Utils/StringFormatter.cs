using System.Text;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// The framework's text forms. (The game's label formats are its own StringFormatter.)
	/// </summary>
	public static class StringFormatter
	{
		/// <summary>
		/// Spells a number in letters the way spreadsheet columns are named: 1 is A, 26 is Z,
		/// 27 is AA, 404 is ON. Zero and negative numbers give "-" and the letters of their size.
		/// Report tools that blank out digits still tell such codes apart.
		/// </summary>
		public static string ToAlphaText(int number)
		{
			if (number == 0)
				return "-";
			var sb = new StringBuilder();
			long n = number < 0 ? -(long)number : number;
			while (n > 0)
			{
				n--;
				sb.Insert(0, (char)('A' + (int)(n % 26)));
				n /= 26;
			}
			if (number < 0)
				sb.Insert(0, '-');
			return sb.ToString();
		}
	}
}
