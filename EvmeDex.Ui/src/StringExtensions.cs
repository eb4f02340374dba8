/*
 * Supplies a string extension that rewrites each "\n" or "\r\n" line break to Environment.NewLine.
 */
using System;
using System.Text.RegularExpressions;

namespace EvmeDex.Ui
{
	public static class StringExtensions
	{
		/// <summary>
		/// Example: "a\nb\r\nc" on Windows becomes "a\r\nb\r\nc"; a lone "\r" stays unchanged.
		/// </summary>
		public static string NormalizeNewLineCharacters(this string @string)
		{
			return Regex.Replace(@string, @"\r?\n", Environment.NewLine);
		}
	}
}
